using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class SceneLoaderTests : IDisposable
	{
		/// <summary>
		/// Each RunFrame advances simulated time by 0.1 s.
		/// </summary>
		public SceneLoaderTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.1f; }
		/// <summary>
		/// scenesInBuild is static, so it is cleared to keep scenes from leaking into other tests.
		/// </summary>
		public void Dispose() { SceneManager.scenesInBuild.Clear(); PlayerLoop.Reset(); }

		/// <summary>
		/// The owner type is passed because GetField on a derived type does not return private
		/// fields declared in a base class.
		/// </summary>
		static void Set(object o, Type owner, string field, object value) => owner.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

		// A main scene whose master loader loads subScene, behind the launcher's loading screen or with none.
		static void AddMainScene(string subScene, bool withLoadingScreen)
		{
			SceneManager.scenesInBuild.Add(("Main", () => {
				PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager));
				PlayerLoop.CreateSceneObject(typeof(NotifyManager));
				SimpleSceneLoader master = PlayerLoop.CreateSceneObject(typeof(SimpleSceneLoader)).GetComponent<SimpleSceneLoader>();
				// Marks this loader as the master, which the tests then reach through
				// masterInstance.
				Set(master, typeof(AsyncSceneLoaderBase), "isMaster", true);
				Set(master, typeof(AsyncSceneLoaderBase), "_scenes", new[] { subScene });
				// The loader's own screen is destroyed immediately, so only the launcher's screen,
				// or none, is left.
				UnityEngine.Object.DestroyImmediate(master.loadingScreen.gameObject);
				Set(master, typeof(AsyncSceneLoader), "_loadingScreen", withLoadingScreen ? UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("LauncherLoadingScreen").WaitForCompletion(), master.transform).GetComponent<LoadingScreen>() : null);
			}));
		}

		[Fact]
		public void MasterLoaderLoadsASceneAdditivelyBehindItsLoadingScreen()
		{
			GameObject extraRoot = null;
			AddMainScene("Extra", true);
			SceneManager.scenesInBuild.Add(("Extra", () => extraRoot = PlayerLoop.CreateSceneObject(typeof(SimpleSceneLoader))));
			SceneManager.LoadNow("Main", 0, LoadSceneMode.Single);
			AsyncSceneLoader loader = (AsyncSceneLoader)AsyncSceneLoaderBase.masterInstance;
			GameObject screen = loader.loadingScreen.gameObject;
			PlayerLoop.RunFrame();

			loader.SetupUsersReferences(null, null);
			loader.FinalizeLoadingScreens(null);
			// The loop is capped at 200 frames, so a loader that never finishes fails the
			// assertion instead of hanging the run.
			for (int i = 0; i < 200 && !loader.loadingDone; i++) PlayerLoop.RunFrame();

			Assert.True(loader.loadingDone);
			Assert.NotNull(extraRoot);
			Assert.Equal("Main", SceneManager.GetActiveScene().name);
			Assert.Equal(SceneManager.GetActiveScene(), extraRoot.scene); // the extra scene's loader moves into the main scene
			// Unity's overloaded == is needed here, because Assert.Null would not see a destroyed
			// object as null.
			Assert.True(screen == null); // the loading screen is gone once loading is done
		}

		[Fact]
		public void MasterLoaderWithoutALoadingScreenLoadsAndItsLookupsFindNothingBeforeOrAfterASceneWithoutLoader()
		{
			AddMainScene("Props", false); // the loading screen is optional
			SceneManager.scenesInBuild.Add(("Props", () => PlayerLoop.CreateSceneObject(typeof(Light))));
			SceneManager.LoadNow("Main", 0, LoadSceneMode.Single);
			AsyncSceneLoader loader = (AsyncSceneLoader)AsyncSceneLoaderBase.masterInstance;
			PlayerLoop.RunFrame();

			Assert.Null(loader.GetLinkedComponentOfType<Camera>()); // before loading starts
			loader.SetupUsersReferences(null, null);
			loader.FinalizeLoadingScreens(null);
			for (int i = 0; i < 200 && !loader.loadingDone; i++) PlayerLoop.RunFrame();

			Assert.True(loader.loadingDone);
			// With no loader in the loaded scene, every lookup below finds nothing.
			Assert.Null(loader.GetAsyncHandlerOfType<SimpleSceneLoader>());
			Assert.Null(loader.GetLinkedComponentOfType<Camera>());
			Assert.Null(loader.GetLinkedCollectionOfType<List<int>>());
		}

		[Fact]
		public void LoadingButtonShownAgainRunsOnlyItsNewCallback()
		{
			LoadingScreen screen = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("LauncherLoadingScreen").WaitForCompletion()).GetComponent<LoadingScreen>();
			int first = 0, second = 0;
			screen.ShowLoadingButton("Mode hors-ligne", () => first++);
			// Showing the button again replaces the first callback rather than adding a second
			// one.
			screen.ShowLoadingButton("Mode hors-ligne", () => second++);

			((UnityEngine.UI.Button)typeof(LoadingScreen).GetField("_loadingButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen)).onClick.Invoke();

			// One click runs only the callback from the latest call.
			Assert.Equal(0, first);
			Assert.Equal(1, second);
		}
	}
}
