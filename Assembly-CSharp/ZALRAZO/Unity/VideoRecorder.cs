/*
 * Records a camera's image to a video file by running an external ffmpeg process fed from the
 * UnityCapture component, either standalone or in a collaborative mode that shares the capture
 * with the camera streamer. StartRecording checks that ffmpeg exists and starts a coroutine that
 * builds the command, stops any earlier recording, prepares the capture and launches the process.
 * StopRecording sends ffmpeg its quit command but keeps the process reference, so Update can see
 * the exit and then move a file written to the fallback folder into the active user's session
 * path. Update also reports an unrequested exit through the error callback.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.IO;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using XR = ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity
{
  public class VideoRecorder :
    MonoBehaviour, IVideoRecorder
  {
    UnityCapture _unityCapture = null;
    Process _process;
    Action _errorAction;
    /// <summary>
    /// Set only when the output went to the fallback Videos folder; an empty value makes MoveFile
    /// skip the move.
    /// </summary>
    string _videoFile = string.Empty;

    /// <summary>
    /// Tells Update that the next process exit is a requested stop to finish with MoveFile, not an
    /// error.
    /// </summary>
    bool _requestStop = false;
    bool _isRecording = false;

    #region Properties
    public bool isCollaborative { get; set; }
    public int frameRate { get; set; } = 60;
    public string codec { get; set; }
    public string resolution { get; set; }
    /// <summary>
    /// In collaborative mode the state lives in the shared VideoSettings flag that the streamer
    /// also reads; otherwise it lives in the local field.
    /// </summary>
    public bool recording
    {
      get
      {
        return
          (!isCollaborative ?
            _isRecording :
            VideoSettings.isCollaborativeRecording)
        ;
      }
      private set
      {
        if (isCollaborative)
        {
          VideoSettings.isCollaborativeRecording = value;
        }
        else
        {
          _isRecording = value;
        }//if
      }
    }
    #endregion

    #region PUBLIC_METHODS
    public bool StartRecording(Camera camera, string directoryName, string fileName, bool downScaleImage, Action errorAction)
    {
      bool result = false;

      if (File.Exists(XR.XREnvironment.ffmpegExePath))
      {
        // The coroutine's StopRecording runs before this line, so the callback is stored only
        // after it has been cleared.
        StartCoroutine(StartRecording_Coroutine(camera, directoryName, fileName, downScaleImage));

        _errorAction = errorAction;
        result = true;
      }//if

      return result;
    }

    IEnumerator StartRecording_Coroutine(Camera camera, string directoryName, string fileName, bool downScaleImage)
    {
      if (_unityCapture == null)
      {
        _unityCapture = camera.GetComponent<UnityCapture>();
      }//if
      // A collaborative stream that already drives the capture sets the frame rate, and any rate
      // below 30 is raised to 30, e.g. 24 becomes 30.
      if (isCollaborative && VideoSettings.isCollaborativeStreaming && _unityCapture != null)
      {
        frameRate = _unityCapture.TargetFrameRate;
      }//if
      if (frameRate < 30)
      {
        frameRate = 30;
      }//if

      string input = "-f dshow -rtbufsize 500M -framerate " + frameRate + " " + resolution + " -i video=\"Unity Video Capture\"";
      string videoFile = LongPathEx.Combine(directoryName, fileName); videoFile = PathEx.Normalize(videoFile);
      // A combined path over 250 characters is replaced by Videos/fileName under userRootPath, and
      // that folder is created if missing.
      if (videoFile.Length > 250)
      {
        videoFile = Path.Combine(XR.XREnvironment.userRootPath, "Videos");
        if(!Directory.Exists(videoFile))
        {
          Directory.CreateDirectory(videoFile);
        }//if
        videoFile = Path.Combine(videoFile, fileName); videoFile = PathEx.Normalize(videoFile);
        _videoFile = videoFile;
      }
      else
      {
        _videoFile = string.Empty;
      }//if
      // The output path is quoted so that spaces in folder or file names stay within one argument.
      string command = string.Format("{0} -r {1} {2} \"{3}\"", input, frameRate, codec, videoFile);
      UnityEngine.Debug.Log(command);

      // Must run before recording is set true, since StopRecording resets recording, _errorAction
      // and the capture state.
      StopRecording();

      yield return null;

      if (_unityCapture == null)
      {
        _unityCapture = camera.gameObject.AddComponent<UnityCapture>();

        _unityCapture.DoubleBuffering = true;
        _unityCapture.TargetFrameRate = frameRate;
        if(camera.targetTexture != null)
        {
          _unityCapture.test = camera;
        }//if
      }
      else if(!isCollaborative || (isCollaborative && !VideoSettings.isCollaborativeStreaming))
      {
        _unityCapture.active = true;
      }//if
      _unityCapture.ResizeMode = downScaleImage? UnityCapture.EResizeMode.LANDSCAPE : UnityCapture.EResizeMode.DISABLED;

      recording = true;

      // Cleared after StopRecording set it, so that this process's exit is not taken for a
      // requested stop.
      _requestStop = false;
      _process = new Process();
      _process.StartInfo.FileName = XR.XREnvironment.ffmpegExePath;
      _process.StartInfo.Arguments = command;
      _process.StartInfo.RedirectStandardInput = true;
      _process.StartInfo.UseShellExecute = false;
      _process.StartInfo.CreateNoWindow = !Application.isEditor;
      _process.Start();
    }

    public bool StopRecording()
    {
      bool result = false;
      _requestStop = true;
      if (_process != null && !(_process.HasExited) && (_process.StandardInput != null))
      {
        UnityEngine.Debug.LogFormat("{0}", Time.frameCount);
        // "q" makes ffmpeg finish and close the file; _process stays set so Update can see when it
        // has exited.
        _process.StandardInput.WriteLine("q");
        result = true;
      }//if

      if (_unityCapture != null)
      {
        if (!isCollaborative || (isCollaborative && !VideoSettings.isCollaborativeStreaming))
        {
          _unityCapture.active = false;
        }//if
      }//if

      recording = false;
      _errorAction = null;

      return result;
    }

    void MoveFile()
    {
      if (!string.IsNullOrEmpty(_videoFile) && File.Exists(_videoFile))
      {
        UnityEngine.Debug.Log(_videoFile);
        // The destination is the active user's session folder, keeping the file name; a failed
        // move is logged and the file stays in the fallback folder.
        string targetFile = LongPathEx.Combine(XR.NotifyManager.instance.activeUser.GetSessionPath(false), Path.GetFileName(_videoFile));
        UnityEngine.Debug.Log(targetFile);
        try
        {
          LongPathEx.MoveFile(_videoFile, targetFile);
        }
        catch(Exception e)
        {
          UnityEngine.Debug.LogException(e);
        }//catch
      }//if
    }
    #endregion

    #region BUILT-IN
    void OnDestroy()
    {
      StopRecording();
    }
    void Update()
    {
      // This check runs before the error check and nulls _process, so a requested stop never
      // raises the callback. If ffmpeg exits on its own, the second block fires, its StopRecording
      // sets _requestStop, and the next frame moves the file.
      if(_requestStop && _process != null && _process.HasExited)
      {
        _process = null;
        MoveFile();
      }//if
      if (recording && _process != null && _process.HasExited)
      {
        try
        {
          _errorAction?.Invoke();
        }
        catch (Exception e)
        {
          UnityEngine.Debug.LogException(e);
        }//catch
        StopRecording();
      }//if
    }
    #endregion
  }
}
