/*
 * Streams a camera's image over RTP by running an external ffmpeg process that reads the
 * UnityCapture output through the DirectShow device named in the input arguments. StartStreaming
 * checks that the ffmpeg executable exists and starts a coroutine that ends any earlier stream,
 * prepares the camera's UnityCapture and launches the process. The static VideoSettings flags are
 * shared with the recorder, so one UnityCapture serves both and neither deactivates it while the
 * other uses it. Update reports an unexpected ffmpeg exit through the error callback.
 */
using ZALRAZO.Core.Unity;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Unity
{
  public class CollaborativeCameraStreamer : MonoBehaviour, ICameraStreamer
  {
    UnityCapture _unityCapture = null;
    Process _process;
    Action _errorAction;

    /// <summary>
    /// When set, Start removes every command buffer from the Camera on this GameObject.
    /// </summary>
    [SerializeField]
    bool _disableAllBuffers = false;

    public string ip { get; set; }
    public string port { get; set; }
    public string codec { get; set; }
    public string fps { get; set; }
    public string resolution { get; set; }

    #region BUILT-IN
    void Start()
    {
      Camera camera = GetComponent<Camera>();

      if (_disableAllBuffers)
      {
        camera.RemoveAllCommandBuffers();
      }//if
    }
    #endregion

    #region PUBLIC_METHODS
    public bool StartStreaming(Camera camera, bool downScaleImage, Action errorAction)
    {
      bool result = false;

      if (File.Exists(XR.XREnvironment.ffmpegExePath))
      {
        // StartCoroutine runs the coroutine at once up to its first yield, so its StopStreaming
        // call clears _errorAction before the next line stores the new callback; storing it first
        // would lose it.
        StartCoroutine(StartStreaming_Coroutine(camera, downScaleImage));

        _errorAction = errorAction;
        result = true;
      }//if

      return result;
    }

    IEnumerator StartStreaming_Coroutine(Camera camera, bool downScaleImage)
    {
      if (_unityCapture == null)
      {
        _unityCapture = camera.GetComponent<UnityCapture>();
      }//if
      // While a collaborative recording runs, the stream takes that capture's frame rate so both
      // ffmpeg processes use one rate, e.g. TargetFrameRate 30 gives fps "30".
      if (VideoSettings.isCollaborativeRecording && _unityCapture != null)
      {
        fps = _unityCapture.TargetFrameRate.ToString();
      }//if

      string input = "-f dshow -rtbufsize 500M -framerate " + fps + " " + resolution + " -i video=\"Unity Video Capture\"";
      string command = "-re " + input + " -r " + fps + " " + codec + " -f rtp_mpegts rtp://" + ip + ":" + port;

      // Ends any earlier stream and resets the shared flag before the new process starts; the
      // yield then waits one frame.
      StopStreaming();

      yield return null;

      if (_unityCapture == null)
      {
        _unityCapture = camera.gameObject.AddComponent<UnityCapture>();

        _unityCapture.DoubleBuffering = true;
        // int.Parse throws if fps is null or not a whole number, and the coroutine then ends
        // without starting ffmpeg.
        _unityCapture.TargetFrameRate = int.Parse(fps);
      }
      else if(!VideoSettings.isCollaborativeRecording)
      {
        // An existing capture is re-activated only when no recording owns it, since a running
        // recording already keeps it active.
        _unityCapture.active = true;
      }//if
      _unityCapture.ResizeMode = downScaleImage? UnityCapture.EResizeMode.LANDSCAPE : UnityCapture.EResizeMode.DISABLED;

      VideoSettings.isCollaborativeStreaming = true;

      _process = new Process();
      _process.StartInfo.FileName = XR.XREnvironment.ffmpegExePath;
      _process.StartInfo.Arguments = command;
      _process.StartInfo.RedirectStandardInput = true;
      _process.StartInfo.UseShellExecute = false;
      _process.StartInfo.CreateNoWindow = !Application.isEditor;
      _process.Start();
    }

    public bool StopStreaming()
    {
      bool result = false;

      if (_process != null && !(_process.HasExited))
      {
        // Writing "q" to standard input is ffmpeg's quit command, so it can close the stream on
        // its own.
        _process.StandardInput.WriteLine("q");
        _process = null;

        result = true;
      }//if

      // The capture stays active while a collaborative recording still reads from it.
      if (_unityCapture != null && !VideoSettings.isCollaborativeRecording)
      {
        _unityCapture.active = false;
      }//if

      VideoSettings.isCollaborativeStreaming = false;
      _errorAction = null;

      return result;
    }
    #endregion

    #region BUILT-IN
    void OnDestroy()
    {
      StopStreaming();
    }
    void Update()
    {
      // An exit counts as an error only while the flag is still set; StopStreaming clears both the
      // flag and the process reference.
      if (VideoSettings.isCollaborativeStreaming && _process != null && _process.HasExited)
      {
        try
        {
          _errorAction?.Invoke();
        }
        catch (Exception e)
        {
          UnityEngine.Debug.LogException(e);
        }//catch
        StopStreaming();
      }//if
    }
    #endregion
  }
}
