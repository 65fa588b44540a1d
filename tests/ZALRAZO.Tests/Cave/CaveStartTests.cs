using System;
using System.Linq;
using System.Reflection;
using CaveDevices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Launcher.UI.Settings;
using ZALRAZO.Tests.Launcher;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using PowerStatus = ZALRAZO.PJLink.Commands.PowerCommand.PowerStatus;
using Target = ZALRAZO.Launcher.Target;

namespace ZALRAZO.Tests.Cave
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another, so these tests never overlap on
	/// the shared static PlayerLoop, Screen and scene state.
	/// </summary>
	[Collection("PlayerLoop")]
	public class CaveStartTests : LauncherEnv, IDisposable
	{
		/// <summary>
		/// Resets every static these tests touch: the build scene list, the overlay screens and a
		/// windowed 1920x1080 resolution. IsCAVE runs after SetResolution so that it re-reads the
		/// smaller screen and later tests do not see a CAVE.
		/// </summary>
		public new void Dispose()
		{
			SceneManager.scenesInBuild.Clear();
			OverlayCaveScreen.instances.Clear();
			Screen.SetResolution(1920, 1080, false);
			XREnvironment.IsCAVE();
			base.Dispose();
		}

		// The launcher scene as the Player builds it, on a CAVE's desktop.
		static void StartCaveLauncher()
		{
			// A width of 7680 is above the 6000-pixel CAVE threshold, so the launcher starts in
			// CAVE mode.
			Screen.SetResolution(7680, 1080, true);
			// Reads the Player's private static scene table by reflection, so the test loads the
			// same scenes the Player builds and not a hand-made copy.
			var scenes = ((string name, Action build)[])Assembly.Load("Player").GetType("Program").GetField("Scenes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			SceneManager.scenesInBuild.AddRange(scenes);
			// The initializers run once with true before the Launcher scene loads and once with
			// false after it. Swapping these two calls changes what sees the scene.
			PlayerLoop.RunInitializers(typeof(LauncherRoot).Assembly, true);
			SceneManager.LoadNow("Launcher", 1, LoadSceneMode.Single);
			PlayerLoop.RunInitializers(typeof(LauncherRoot).Assembly, false);
		}

		[Fact]
		public void CaveControlsOfTheLauncherOpenTheirScreensAndOfferTheCaveBuilds()
		{
			CacheCatalogue();
			Install("Cave", "demoapp");
			StartCaveLauncher();
			// Waits until the root, the async init manager and the main UI have all finished,
			// because the asserts below read state those inits set up.
			RunUntil(() => LauncherRoot.instance.asyncInitDone && !AsyncInitializerManager.instance.needInit && LauncherRoot.instance.mainUI.asyncInitDone, 60);

			// The system menu has a Cave entry, so an installed CAVE build makes Cave the current target.
			Assert.Equal(Target.Cave, LauncherRoot.instance.mainUI.currentTarget);

			// The settings menu's CAVE entries open their popups.
			GameObject holder = new GameObject("menu");
			// The holder stays inactive, so the menu's Awake and OnEnable never run. The private
			// click handlers are then called directly.
			holder.SetActive(false);
			SettingsContextMenu menu = holder.AddComponent<SettingsContextMenu>();
			typeof(SettingsContextMenu).GetMethod("OnClickCAVEProjectors", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { null, null });
			Assert.True(LauncherRoot.GetPopupFromType<ProjectorsPopup>().visible);
			typeof(SettingsContextMenu).GetMethod("OnClickCAVEHomography", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { null, null });
			HomographyPopup homography = LauncherRoot.GetPopupFromType<HomographyPopup>();
			Assert.True(homography.visible);
			// The label is the French text the popup shows, so a wording change fails this assert.
			Assert.Equal("Télécharger et installer l'homographie", homography.GetComponentsInChildren<Button>(true).First(b => b.name == "HomographyApp").GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text);

			// The settings button pressed with left Shift held shows the CAVE settings entry in the settings menu it opened, which opens its screen.
			LauncherCaveSettingsScreen caveSettings = LauncherRoot.GetPopupFromType<LauncherCaveSettingsScreen>();
			// The finally releases Shift even if the click throws, so the held key cannot leak
			// into later tests through the shared keyboard.
			Keyboard.current.leftShiftKey.SetPressed(true);
			try { LauncherRoot.instance.header.settingsButton.OnPointerClick(new PointerEventData(null)); }
			finally { Keyboard.current.leftShiftKey.SetPressed(false); }
			// The CAVE entry must be inside the SettingsContextMenu that the Shift-click opened.
			Assert.NotNull(caveSettings.settingsButton.GetComponentInParent<SettingsContextMenu>());
			AssertShown(caveSettings.settingsButton);
			caveSettings.settingsButton.onClick.Invoke();
			Assert.True(caveSettings.visible);

			// A message box with one empty label hides that button and shows the other.
			Assert.True(LauncherMessageBox.ShowMessageBox("Homographie", "Erreur", null, null, null, "OK", ""));
			LauncherMessageBox box = LauncherRoot.GetPopupFromType<LauncherMessageBox>();
			Assert.True(box.visible);
			Assert.False(ProjectorsTests.Field<Button>(box, "_closeButton").gameObject.activeSelf);
			Assert.Equal("OK", ProjectorsTests.Field<Button>(box, "_okButton").GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text);
		}

		[Fact]
		public void LauncherSceneOnACaveScreenBringsUpTheCaveAndPollsTheProjectors()
		{
			string[] ids = { "left", "front", "right", "down" };
			PJLinkProjector[] devices = ids.Select(id => new PJLinkProjector { name = id }).ToArray();
			try
			{
				// The settings file names the projectors; the screen is a CAVE's desktop.
				LauncherOptionsSettings.projectorIPs.Clear();
				// The fake devices are named after their ids, so a projector whose name equals its
				// id has read that name from its device.
				for (int i = 0; i < ids.Length; i++) LauncherOptionsSettings.projectorIPs[ids[i]] = devices[i].address;
				LauncherSettingsFile.Save();
				// The in-memory map is emptied after saving, so the launcher can only get the
				// addresses by reading the settings file back at start.
				LauncherOptionsSettings.projectorIPs.Clear();
				StartCaveLauncher();

				Assert.True(XREnvironment.isCave);
				// A CAVE desktop start creates five overlay screens.
				Assert.Equal(5, OverlayCaveScreen.instances.Count);
				ProjectorsPopup popup = null;
				// The lambda keeps the last popup it fetched, so the asserts below check the same
				// popup the wait saw.
				RunUntil(() => LauncherRoot.instance.asyncInitDone && !AsyncInitializerManager.instance.needInit && (popup = LauncherRoot.GetPopupFromType<ProjectorsPopup>()).projectors.projectors.All(p => p.name == p.id), 60);
				Assert.All(popup.projectors.projectors, p => Assert.Equal(p.id, p.name));
				Assert.All(popup.projectors.projectors, p => Assert.Equal(PowerStatus.Off, p.powerStatus));
			}
			finally
			{
				// The devices are disposed in finally, so they are released even when an assert
				// fails.
				foreach (PJLinkProjector d in devices) d.Dispose();
			}
		}
	}
}
