using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.Cave;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Launcher.Cave.Warping;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Cave
{
	[Collection("PlayerLoop")]
	public class WarpingTests : CaveFileTestBase
	{
		/// <summary>
		/// The base class is given the homography file path, which this class uses as _file.
		/// </summary>
		public WarpingTests() : base(XREnvironment.homographyFile) { }

		/// <summary>
		/// Runs done only after the routine and every routine it yields have ended.
		/// </summary>
		static IEnumerator Then(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		// A launcher popup as LauncherRoot makes it: created, then its async init run to the end.
		internal static T CreatePopup<T>(params Type[] components) where T : MonoBehaviour, IAsyncInitable
		{
			GameObject go = PlayerLoop.CreateSceneObject(typeof(T));
			foreach (Type c in components) go.AddComponent(c);
			T popup = go.GetComponent<T>();
			bool done = false;
			popup.StartCoroutine(Then(popup.AsyncInit(), () => done = true));
			// Allows 5 seconds. RunUntil does not throw on timeout, so the Assert.True below is
			// what fails a stalled init.
			ProjectorsTests.RunUntil(() => done, 5);
			Assert.True(done);
			return popup;
		}

		[Fact]
		public void ManualWarpAndUnwarpUseTheHomographyFile()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, "{\"homography\":[[1.02,0,-12],[0,0.98,4],[0,0,1]]}");
			HomographyPopup popup = CreatePopup<HomographyPopup>(typeof(AudioSource), typeof(Warping));
			ITextMeshProUGUI_Wrapper output = ProjectorsTests.Field<UnityEngine.Object>(popup, "_outputText") as ITextMeshProUGUI_Wrapper;

			popup.UIWarp();
			// Warping stores the file's text exactly as read, so the whole file must match.
			Assert.Equal(File.ReadAllText(_file), Warper.homography);
			Assert.Contains("OK !", output.text);

			popup.UIUnwarp();
			Assert.Null(Warper.homography);
			Assert.Contains("OK !", output.text);

			// Without a homography file the warp fails and says why.
			File.Delete(_file);
			popup.UIWarp();
			Assert.Null(Warper.homography);
			Assert.Contains(Warper.ErrorCode.WARP_CONFIG_FILE_NOT_FOUND.ToString(), output.text);
		}

		[Fact]
		public void TheHomographyFileOfTheOldXRFolderIsFoundOnceTheFolderMovesToSettings()
		{
			string kept = XREnvironment.loadedSettings.applicationDataFolder;
			string data = Path.Combine(Path.GetTempPath(), "xr-data-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(data, "XR"));
			// The file is written only under the old XR folder, yet homographyFile must still find
			// it once settingsPath points at Settings.
			File.WriteAllText(Path.Combine(data, "XR", XREnvironment.HOMOGRAPHY_FILE), "{\"homography\":[[1,0,8],[0,1,0],[0,0,1]]}");
			XREnvironment.loadedSettings.applicationDataFolder = data;
			try
			{
				Assert.Equal(PathEx.CombineAndNormalize(data, "Settings"), XREnvironment.settingsPath);
				Assert.True(File.Exists(XREnvironment.homographyFile));
			}
			finally
			{
				// Restores the folder before deleting the temporary data, so other tests never
				// point at a deleted directory.
				XREnvironment.loadedSettings.applicationDataFolder = kept;
				Directory.Delete(data, true);
			}
		}

		// The launcher's CAVE part as LauncherRoot starts it, with its popups made.
		static LauncherRootCave StartCave()
		{
			GameObject rootObject = new GameObject("LauncherRoot");
			// The root stays inactive, so LauncherRoot's own Awake never runs. The test sets
			// instance and the popups itself.
			rootObject.SetActive(false);
			LauncherRoot root = rootObject.AddComponent<LauncherRoot>();
			typeof(LauncherRoot).GetProperty("instance").SetValue(null, root);
			// The popups go into the root's private list, where LauncherRoot keeps its windows.
			List<UIWindow> popups = ProjectorsTests.Field<List<UIWindow>>(root, "_popups");
			popups.Add(CreatePopup<HomographyPopup>(typeof(AudioSource), typeof(Warping)));
			popups.Add(CreatePopup<ProjectorsPopup>(typeof(Projectors)));
			popups.Add(CreatePopup<LauncherMessageBox>());
			LauncherRootCave cave = new LauncherRootCave();
			// Nothing wires _launcherRoot here, so it is set by reflection before AsyncInit runs.
			typeof(LauncherRootCave).GetField("_launcherRoot", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(cave, root);
			cave.AsyncInit();
			return cave;
		}

		[Fact]
		public void AutoWarpRunsOncePerBoot()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, "{\"homography\":[[1,0,8],[0,1,0],[0,0,1]]}");
			// The boot is one hour ago and the last warp one day ago, so no warp has happened
			// since boot and one is due.
			long boot = DateTime.Now.AddHours(-1).Ticks;
			File.WriteAllText("launchData.json", "{\"lastBootTime\":" + boot + ",\"lastWarpDateTime\":" + DateTime.Now.AddDays(-1).Ticks + ",\"lastAppDateTime\":" + DateTime.Now.Ticks + "}");
			try
			{
				LauncherRootCave cave = StartCave();
				ProjectorsTests.RunUntil(() => { cave.Update(); return Warper.homography != null; });
				Assert.Equal(File.ReadAllText(_file), Warper.homography);
				// After the warp, lastWarpDateTime must be later than the boot time.
				Assert.True(JSONNode.Parse(File.ReadAllText("launchData.json"))["lastWarpDateTime"].AsLong > boot);

				// The next start in the same boot does not warp again.
				Warper.Unwarp();
				// This start falls in the same boot, and lastWarpDateTime is now after the boot
				// time, so 1.5 seconds of updates must not warp.
				cave = StartCave();
				ProjectorsTests.RunUntil(() => { cave.Update(); return false; }, 1.5);
				Assert.Null(Warper.homography);
			}
			finally
			{
				// launchData.json sits in the working directory, so it is removed even when an
				// assert fails.
				File.Delete("launchData.json");
			}
		}
	}
}
