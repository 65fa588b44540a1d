using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Unity.Corporate;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Collection("PlayerLoop")]
	public class IntroManagerTests : IDisposable
	{
		/// <summary>
		/// At 0.5 s per frame, the frame counts below turn into seconds against the 2 s loadDelay.
		/// </summary>
		public IntroManagerTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.5f; }
		/// <summary>
		/// scenesInBuild is shared, so it is cleared for the next test.
		/// </summary>
		public void Dispose() { SceneManager.scenesInBuild.Clear(); PlayerLoop.frameDelta = 0f; PlayerLoop.Reset(); }

		[Fact]
		public void IntroClearsTheShaderCacheFadesAndLoadsTheNextScene()
		{
			string cache = Path.Combine(Application.persistentDataPath, "Unity", "ShaderCache");
			Directory.CreateDirectory(cache);
			SceneManager.scenesInBuild.Add(("Intro", () => PlayerLoop.CreateSceneObject(typeof(IntroManager))));
			SceneManager.scenesInBuild.Add(("Launcher", () => new GameObject("LauncherRoot")));
			SceneManager.LoadNow("Intro", 0, LoadSceneMode.Single);
			IntroManager intro = UnityEngine.Object.FindObjectOfType<IntroManager>();
			intro.loadDelay = 2f;

			// 1.5 s is still under the 2 s delay, so Intro stays active while the skybox fades.
			PlayerLoop.RunFrames(3);
			Assert.False(Directory.Exists(cache));
			Assert.Equal("Intro", SceneManager.GetActiveScene().name);
			Assert.True(RenderSettings.skybox.GetFloat("_Exposure") < 1f);

			PlayerLoop.RunFrames(6);
			Assert.Equal(("Launcher", 1), (SceneManager.GetActiveScene().name, SceneManager.GetActiveScene().buildIndex));
			Assert.NotNull(GameObject.Find("LauncherRoot"));
			// Unity's overloaded == reports the destroyed IntroManager as null after the
			// single-mode load.
			Assert.True(intro == null);
		}
	}
}
