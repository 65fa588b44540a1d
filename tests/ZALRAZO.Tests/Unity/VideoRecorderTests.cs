using System;
using System.IO;
using System.Threading;
using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Collection("PlayerLoop")]
	public class VideoRecorderTests : IDisposable
	{
		/// <summary>
		/// One temporary folder per test instance, deleted with everything in it by Dispose.
		/// </summary>
		readonly string _dir = Directory.CreateTempSubdirectory("zalrazo-video").FullName;

		public VideoRecorderTests()
		{
			PlayerLoop.Reset();
			// ffmpeg as the program finds it: <tools>/Video/ffmpeg.exe (here the stand-in for ffmpeg with the UnityCapture camera).
			string script = Path.Combine(AppContext.BaseDirectory, "stubs", "UnityCaptureDevice", "ffmpeg.exe");
			// Walks up from the base directory until stubs/UnityCaptureDevice/ffmpeg.exe is found.
			for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); !File.Exists(script); d = d.Parent)
				script = Path.Combine(d.Parent.FullName, "stubs", "UnityCaptureDevice", "ffmpeg.exe");
			// Copied to <_dir>/Video/ffmpeg.exe, and toolsDataFolder is set to _dir, so the
			// program looks there.
			string ffmpeg = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "Video")).FullName, "ffmpeg.exe");
			File.Copy(script, ffmpeg);
			// The copy needs the execute bit to be started as a process on Unix.
			File.SetUnixFileMode(ffmpeg, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			XREnvironment.loadedSettings.toolsDataFolder = _dir;
		}

		public void Dispose() { PlayerLoop.Reset(); Directory.Delete(_dir, true); }

		static void Wait(float seconds)
		{
			// ffmpeg runs as its own process, so time passes for real: each frame sleeps 50 ms, so
			// 1.5 s is 30 frames.
			for (float t = 0; t < seconds; t += 0.05f) { PlayerLoop.RunFrame(); Thread.Sleep(50); }
		}

		[Fact]
		public void RecordingWritesTheVideoFile()
		{
			Camera camera = new GameObject("camera").AddComponent<Camera>();
			VideoRecorder recorder = new GameObject("recorder").AddComponent<VideoRecorder>();
			recorder.codec = "-c:v mpeg4";
			recorder.resolution = "-video_size 160x120";
			bool failed = false;

			Assert.True(recorder.StartRecording(camera, _dir, "take.mp4", false, () => failed = true));
			Wait(1.5f);
			Assert.True(recorder.recording);
			// Either flag shows the capture component was set up on the camera.
			Assert.True(camera.GetComponent<UnityCapture>().active || camera.GetComponent<UnityCapture>().DoubleBuffering);
			Assert.True(recorder.StopRecording());
			Wait(1f);

			Assert.False(failed || recorder.recording);
			Assert.True(new FileInfo(Path.Combine(_dir, "take.mp4")).Length > 1000);
		}

		[Fact]
		public void FfmpegFailingWhileRecordingCallsTheErrorAction()
		{
			VideoRecorder recorder = new GameObject("recorder").AddComponent<VideoRecorder>();
			// An unknown codec makes ffmpeg fail after the start call has already returned true.
			recorder.codec = "-c:v no_such_codec";
			bool failed = false;

			Assert.True(recorder.StartRecording(new GameObject("camera").AddComponent<Camera>(), _dir, "take.mp4", false, () => failed = true));
			Wait(1.5f);

			// That failure must reach the error action and stop the recording.
			Assert.True(failed);
			Assert.False(recorder.recording);
		}
	}
}
