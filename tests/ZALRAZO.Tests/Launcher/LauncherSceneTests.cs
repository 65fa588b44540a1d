using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ExitPopup = ZALRAZO.Launcher.UI.ExitPopup;
using Target = ZALRAZO.Launcher.Target;

namespace ZALRAZO.Tests.Launcher
{
	/// <summary>The launcher scene as the Player builds it, started through all its async-init families.</summary>
	[Collection("PlayerLoop")]
	public class LauncherSceneTests : LauncherEnv
	{
		/// <summary>
		/// GetField on the runtime type does not return private fields declared on base classes, so
		/// this finds only fields of the object's own class.
		/// </summary>
		static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		/// <summary>
		/// The event data needs EventSystem.current, which exists only after BuildLauncher has
		/// created an EventSystem.
		/// </summary>
		static void Click(ZALRAZO.Core.Unity.UI.UIAdvancedButton button) => button.OnPointerClick(new PointerEventData(EventSystem.current));

		static void BuildLauncher()
		{
			// The managers are created before the loader and the launcher root they serve.
			foreach (System.Type root in new[] { typeof(AsyncInitializerManager), typeof(NotifyManager), typeof(EventSystem), typeof(UIHighlightInformationPopupManager) })
				PlayerLoop.CreateSceneObject(root);
			SimpleSceneLoader loader = PlayerLoop.CreateSceneObject(typeof(SimpleSceneLoader)).GetComponent<SimpleSceneLoader>();
			// isMaster is private to the grandparent class, so the lookup starts two base types
			// up. The loading screen field sits one level up.
			loader.GetType().BaseType.BaseType.GetField("isMaster", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loader, true);
			FieldInfo screen = loader.GetType().BaseType.GetField("_loadingScreen", BindingFlags.Instance | BindingFlags.NonPublic);
			// The built-in loading screen is destroyed and replaced by the "LauncherLoadingScreen"
			// prefab. GetComponent(FieldType) returns the component of the exact type the field
			// declares.
			Object.DestroyImmediate(((Component)screen.GetValue(loader)).gameObject);
			screen.SetValue(loader, Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("LauncherLoadingScreen").WaitForCompletion(), loader.transform).GetComponent(screen.FieldType));
			GameObject launcher = PlayerLoop.CreateSceneObject(typeof(LauncherRoot), typeof(RectTransform), typeof(Canvas), typeof(UIStretchToParent));
			// Each prefab load blocks through WaitForCompletion, and the parts are parented under
			// the launcher in this order.
			foreach (string part in new[] { "LauncherHeader", "LauncherMainUI", "LauncherTagsManager", "LauncherNews" })
				Object.Instantiate(Addressables.LoadAssetAsync<GameObject>(part).WaitForCompletion(), launcher.transform);
			PlayerLoop.CreateSceneObject(typeof(LauncherDarkColorMode), typeof(RectTransform)).transform.SetParent(launcher.transform, false);
			PlayerLoop.CreateSceneObject(typeof(PartnershipManager), typeof(RectTransform)).transform.SetParent(launcher.transform, false);
		}

		LauncherRoot StartLauncher()
		{
			SceneManager.scenesInBuild.Clear();
			// The scene list holds only the launcher while it loads. It is cleared afterwards so
			// that later tests start from an empty list.
			SceneManager.scenesInBuild.Add(("Launcher", BuildLauncher));
			// The initializers run in two passes: the true pass before the scene exists, the false
			// pass after it is loaded.
			PlayerLoop.RunInitializers(typeof(LauncherRoot).Assembly, true);
			SceneManager.LoadNow("Launcher", 0, LoadSceneMode.Single);
			PlayerLoop.RunInitializers(typeof(LauncherRoot).Assembly, false);
			// Startup is done only when the root, the manager's pending initializers and the main
			// UI have all finished their async init.
			RunUntil(() => LauncherRoot.instance != null && LauncherRoot.instance.asyncInitDone && !AsyncInitializerManager.instance.needInit && LauncherRoot.instance.mainUI.asyncInitDone, 30);
			SceneManager.scenesInBuild.Clear();
			Assert.True(LauncherRoot.instance.mainUI.asyncInitDone);
			return LauncherRoot.instance;
		}

		[Fact]
		public void StartShowsTheWelcomeOnceInDarkModeWithTheVideoPopup()
		{
			LauncherRoot root = StartLauncher();

			LauncherWelcomePopup welcome = LauncherRoot.GetPopupFromType<LauncherWelcomePopup>();
			Assert.True(welcome.visible && welcome.gameObject.activeInHierarchy);
			// The welcome popup is recorded as shown in PlayerPrefs, so it is not shown again at
			// the next start.
			Assert.Equal(1, PlayerPrefs.GetInt("launcherWelcomeShown"));
			EventTrigger backdrop = welcome.GetComponentInChildren<EventTrigger>();
			Assert.True(backdrop.gameObject.activeInHierarchy);
			backdrop.OnPointerClick(new PointerEventData(EventSystem.current));
			Assert.False(welcome.visible);
			TMPro.TMP_InputField search = root.header.GetComponentInChildren<TMPro.TMP_InputField>();
			// Dark mode gives the search field a near-black background (0.08 grey) and white text.
			Assert.Equal(new Color(0.08f, 0.08f, 0.08f, 1), search.colors.normalColor);
			Assert.Equal(Color.white, search.textComponent.color);
			Assert.True(CollaborativeVideoPlayer.instance.asyncInitDone);
			Assert.Equal("Non connecté, mode invité", root.header.transform.Find("OdooUser").GetComponent<TextMeshProUGUI_Wrapper>().text);
		}

		[Fact]
		public void SearchSuggestsTagsAndTheChosenTagFiltersTheLibrary()
		{
			LauncherRoot root = StartLauncher();
			// Typing "chim" makes "chimie" the first suggestion.
			root.header.GetComponentInChildren<TMPro.TMP_InputField>().text = "chim";
			SearchResult first = Field<List<SearchResult>>(root.header, "_searchResults")[0];
			Assert.True(first.gameObject.activeSelf);
			Assert.Equal("chimie", first.text);

			first.button.onClick.Invoke();
			RunUntil(() => LauncherTagsManager.instance.HasActivatedTag(), 5);
			// The catalogue used here gives the chosen tag to demoapp but not to licensedapp.
			Assert.True(LauncherTagsManager.instance.IsEnabled("demoapp"));
			Assert.False(LauncherTagsManager.instance.IsEnabled("licensedapp"));
		}

		[Fact]
		public void TagsShownAgainAfterAReload()
		{
			LauncherRoot root = StartLauncher();
			Run(root.mainUI.Reload());
			Assert.Contains(LauncherTagsManager.instance.tags, t => t.tag == "chimie");
			// After a reload, every primary tag is active again. Secondary tags are not checked.
			Assert.All(LauncherTagsManager.instance.tags.Where(t => !t.isSecondary), t => Assert.True(t.gameObject.activeSelf, t.tag));
		}

		[Fact]
		public void AnUnreadableNewsFileStillLetsTheNewsPanelStart()
		{
			CacheCatalogue();
			// The news file ends partway through its array and cannot be parsed. The news panel
			// must still finish its async init.
			File.WriteAllText(LauncherStatic.newsFile, "{\"news\": [");
			LauncherStatic.skipInternetCheckWhenLoading = true;
			StartLauncher();
			Assert.True(Object.FindObjectOfType<LauncherNews>().asyncInitDone);
		}

		[Fact]
		public void ClickingAnApplicationShowsItsDetails()
		{
			LauncherRoot root = StartLauncher();
			// The tiles are looked up under the Classic target.
			root.mainUI.ChangeTarget(Target.Classic);
			UIAppButton app = root.mainUI.appButtons.First(b => b.entry.reference == "licensedapp");
			Field<Button>(app, "_button").onClick.Invoke();

			LauncherApplicationInformation details = LauncherRoot.GetPopupFromType<LauncherApplicationInformation>();
			Assert.True(details.visible && details.gameObject.activeInHierarchy);
			Assert.Equal("Pas de licence disponible", Field<ITextMeshProUGUI_Wrapper>(details, "_mainTitleText").text);
			Assert.Contains("Licensed App", Field<ITextMeshProUGUI_Wrapper>(details, "_headerTitleText").text);

			// The backdrop closes the popup. The same popup instance is then reused for the next
			// application.
			details.GetComponentInChildren<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));
			Assert.False(details.visible);
			Field<Button>(root.mainUI.appButtons.First(b => b.entry.reference == "futureapp"), "_button").onClick.Invoke();
			Assert.Contains("n'est pas encore disponible", Field<ITextMeshProUGUI_Wrapper>(details, "_headerTitleText").text);
			Assert.Equal("Coming soon.", Field<ITextMeshProUGUI_Wrapper>(details, "_description").text);
		}

		[Fact]
		public void AFreeApplicationShowsItsDetailsWithItsDownload()
		{
			LauncherRoot root = StartLauncher();
			root.mainUI.ChangeTarget(Target.Classic);
			Field<Button>(root.mainUI.appButtons.First(b => b.entry.reference == "demoapp"), "_button").onClick.Invoke();

			LauncherApplicationInformation details = LauncherRoot.GetPopupFromType<LauncherApplicationInformation>();
			Assert.True(details.visible);
			Assert.Equal("Demo App", Field<ITextMeshProUGUI_Wrapper>(details, "_mainTitleText").text);
			Assert.True(Field<Button>(details, "_downloadButton").gameObject.activeInHierarchy);
			Assert.True(Field<Button>(details, "_downloadButton").interactable);

			Field<Button[]>(details, "_closeButtons")[0].onClick.Invoke();
			Assert.False(details.visible);
			Field<Button>(root.mainUI.appButtons.First(b => b.entry.reference == "licensedapp"), "_button").onClick.Invoke();
			Assert.True(details.visible);
			// An application without a licence shows neither a download button nor a launch
			// button.
			Assert.False(Field<Button>(details, "_downloadButton").gameObject.activeInHierarchy || Field<Button>(details, "_launchButton").gameObject.activeInHierarchy);
		}

		[Fact]
		public void TheDownloadButtonsOfTwoTilesInstallBothUnderTheirTarget()
		{
			LauncherRoot root = StartLauncher();
			root.mainUI.ChangeTarget(Target.Classic);
			foreach (string reference in new[] { "demoapp", "licensedapp" })
			{
				// Each tile's download button is private to its downloadData.
				GameObject download = Field<GameObject>(root.mainUI.appButtons.First(b => b.entry.reference == reference).downloadData, "_downloadButton");
				download.GetComponent<Button>().onClick.Invoke();
			}

			// Both downloads are started before waiting. The test passes only once both are
			// installed, within the limit of 30.
			RunUntil(() => root.mainUI.appButtons.Count(b => b.downloadData.isInstalled) == 2, 30);
			Assert.Equal(new[] { "demoapp", "licensedapp" }, root.mainUI.appButtons.Where(b => b.downloadData.isInstalled).Select(b => b.entry.reference).OrderBy(r => r));
			Assert.True(File.Exists(Path.Combine(XREnvironment.appRootPath, "Classic", "demoapp", "manifest.json")));
			Assert.True(File.Exists(Path.Combine(XREnvironment.appRootPath, "Classic", "licensedapp", "manifest.json")));
		}

		[Fact]
		public void TheUninstallButtonOfAnInstalledTileRemovesTheApplication()
		{
			// The application is installed before the launcher starts. Uninstalling goes through a
			// yes/no message box.
			string folder = Install("Classic", "demoapp");
			LauncherRoot root = StartLauncher();
			root.mainUI.ChangeTarget(Target.Classic);
			Field<GameObject>(root.mainUI.appButtons.First(b => b.entry.reference == "demoapp"), "_uninstallButton").GetComponent<Button>().onClick.Invoke();
			LauncherRoot.GetPopupFromType<LauncherMessageBox>().OnClickYes();

			// Waiting for the download manager to go idle as well keeps the folder check from
			// running during the removal.
			RunUntil(() => !ZALRAZO.Launcher.Download.DownloadManager.isProcessing && !root.mainUI.appButtons.First(b => b.entry.reference == "demoapp").downloadData.isInstalled, 10);
			Assert.False(Directory.Exists(folder));
			Assert.False(root.mainUI.appButtons.First(b => b.entry.reference == "demoapp").downloadData.isInstalled);
		}

		[Fact]
		public void TheUpdatePromptUpdatesAnOlderApplicationInItsFolder()
		{
			// Installed at 1.0.0, so the catalogue's 1.1.0 makes the update prompt appear. After
			// the update, the manifest holds "1.1.0".
			string manifest = Path.Combine(Install("Classic", "demoapp", "1.0.0"), "manifest.json");
			StartLauncher();
			RunUntil(() => LauncherUpdatePrompt.instance.visible, 10);
			// "Update all" is switched on before the update button is clicked.
			Field<ZALRAZO.Unity.UI.UISliderButton>(LauncherUpdatePrompt.instance, "_updateAll").SetValue(true);
			Field<Button>(LauncherUpdatePrompt.instance, "_doUpdateButton").onClick.Invoke();

			RunUntil(() => !LauncherUpdatePrompt.instance.visible, 20);
			Assert.Contains("\"1.1.0\"", File.ReadAllText(manifest));
		}

		[Fact]
		public void ExitAsksFirstAndMessageBoxAnswersItsCaller()
		{
			StartLauncher();
			ExitPopup.StaticShow(() => NotifyManager.instance.Quit());
			Assert.True(ExitPopup.isVisible);
			// Quitting is held back until the exit popup is answered with yes.
			Assert.False(NotifyManager.instance.isQuitting);
			ExitPopup.instance.OnClickYes();
			Assert.True(NotifyManager.instance.isQuitting);

			bool ok = false;
			// ShowMessageBox returns true when the box is shown. Answering yes runs the callback
			// and hides the box.
			Assert.True(LauncherMessageBox.ShowMessageBox("Titre", "Contenu", null, () => ok = true));
			LauncherMessageBox box = LauncherRoot.GetPopupFromType<LauncherMessageBox>();
			Assert.True(box.visible);
			box.OnClickYes();
			Assert.True(ok);
			Assert.False(box.visible);
		}

		[Fact]
		public void HeaderHelpListsTheTutorialsAndPlaysTheVideo()
		{
			LauncherRoot root = StartLauncher();
			Click(Field<ZALRAZO.Core.Unity.UI.UIAdvancedButton>(root.header, "_espaceZALRAZOHelpButton"));
			LauncherHelpScreen help = LauncherRoot.GetPopupFromType<LauncherHelpScreen>();
			Assert.True(help.visible);
			List<object> sent = new List<object>();
			// Only the arguments of "resource_started" messages are recorded: the resource id,
			// then its type.
			NotifyManager.instance.OnMessage += (sender, message, args) => { if (message == "resource_started") sent.AddRange(args); };
			UIWelcomeItemData video = Field<List<UIWelcomeItemData>>(help, "_pool").Single(i => i.resourceType == ResourceType.Video);
			video.gameObject.GetComponent<Button>().onClick.Invoke();
			RunUntil(() => CollaborativeVideoPlayer.instance.visible, 2);

			Assert.Equal(new object[] { "demovideo", ResourceType.Video }, sent);
			// An item given no picture (a "false" image in the catalogue) shows the next one again.
			video.sprite = null;
			video.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			Assert.True(video.gameObject.transform.GetChild(0).GetChild(0).gameObject.activeSelf);

			Assert.True(CollaborativeVideoPlayer.instance.visible);
			Assert.EndsWith("/launcher-v2/docs/demo-video.mp4", Field<UnityEngine.Video.VideoPlayer>(CollaborativeVideoPlayer.instance, "_videoPlayer").url);
		}

		[Fact]
		public void SettingsMenuEntriesOpenTheirScreensAndExitQuits()
		{
			LauncherRoot root = StartLauncher();
			Click(root.header.settingsButton);
			SettingsContextMenu menu = Assert.IsType<SettingsContextMenu>(UIContextMenu.focusedMenu);
			foreach (string entry in new[] { "_options", "_contact", "_exit" })
				AssertShown(Field<ZALRAZO.Core.Unity.UI.UIAdvancedButton>(menu, entry));
			Click(Field<ZALRAZO.Core.Unity.UI.UIAdvancedButton>(menu, "_options"));
			Assert.True(LauncherRoot.GetPopupFromType<UISettingsPanel>().visible);
			Click(Field<ZALRAZO.Core.Unity.UI.UIAdvancedButton>(menu, "_contact"));
			Assert.True(LauncherRoot.GetPopupFromType<ZALRAZO.Odoo.UIOdooTicket>().visible);

			Click(Field<ZALRAZO.Core.Unity.UI.UIAdvancedButton>(menu, "_exit"));
			Assert.True(ExitPopup.isVisible);
			ExitPopup.instance.OnClickYes();
			Assert.True(NotifyManager.instance.isQuitting);
		}

		[Fact]
		public void SettingsScreenChangeIsSavedAndReadBackAtTheNextStart()
		{
			LauncherRoot root = StartLauncher();
			UISettingsPanel panel = LauncherRoot.GetPopupFromType<UISettingsPanel>();
			panel.Show();
			bool before = LauncherOptionsSettings.autoStartVRTools;
			UISettingsPanelLauncherView view = panel.GetComponentInChildren<UISettingsPanelLauncherView>();
			view.transform.Find("AutoStartVRTools").GetComponent<Button>().onClick.Invoke();
			Assert.Equal(!before, LauncherOptionsSettings.autoStartVRTools);
			// The server's partners are offered, and "Lancer au démarrage de Windows" hands the startup register the value chosen.
			TMPro.TMP_Dropdown partners = view.transform.Find("Partner").GetComponent<TMPro.TMP_Dropdown>();
			partners.value = partners.options.FindIndex(o => o.text == "Acme");
			Assert.Equal("Acme", LauncherOptionsSettings.partner);
			// The original data root is restored in finally even if the click throws.
			string dataRoot = PlayerLoop.dataRoot, register = Path.Combine(this.root, "windowsStartupRegister.exe");
			PlayerLoop.dataRoot = this.root; // the register runs from beside the launcher (XREnvironment.appExePath)
			File.WriteAllText(register, "#!/bin/sh\necho \"$1\" > \"$0.args\"\n");
			File.SetUnixFileMode(register, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			try { view.transform.Find("LaunchOnStart").GetComponent<Button>().onClick.Invoke(); }
			finally { PlayerLoop.dataRoot = dataRoot; }
			Assert.Equal(LauncherOptionsSettings.launchOnStart.ToString(), File.ReadAllText(register + ".args").Trim());

			Object.DestroyImmediate(root.gameObject);
			// The flag is put back in memory, so only the settings file can bring back the flipped
			// value.
			LauncherOptionsSettings.autoStartVRTools = before;
			LauncherSettingsFile.Load();
			Assert.Equal(!before, LauncherOptionsSettings.autoStartVRTools);
			// The chosen partner is cleared so that later tests do not start with it.
			LauncherOptionsSettings.partner = string.Empty;
		}

		[Fact]
		public void TheWpadSwitchShowsItsAddressField()
		{
			StartLauncher();
			UISettingsPanel panel = LauncherRoot.GetPopupFromType<UISettingsPanel>();
			panel.ShowPanelOfType<UISettingsPanelNetworkView>();
			Transform view = panel.GetComponentInChildren<UISettingsPanelNetworkView>().transform;
			view.Find("Wpad").GetComponent<Button>().onClick.Invoke();
			Assert.True(view.Find("WpadUrl").Find("Input").gameObject.activeInHierarchy);
		}

		[Fact]
		public void HeadsetMenuSavesTheChosenHeadset()
		{
			LauncherRoot root = StartLauncher();
			Click(root.header.systemButton);
			// The OpenXR system is chosen first. Its header text then reads "Open XR".
			Button openXR = root.header.systemContextMenu.systemButtons.Single(b => b.target == Target.OpenXR).button;
			AssertShown(openXR);
			openXR.onClick.Invoke();
			Assert.Equal("Open XR", Field<TMPro.TextMeshProUGUI>(root.header, "_systemText").text);
			Click(root.header.headsetButton);
			HeadsetContextMenu menu = Assert.IsType<HeadsetContextMenu>(UIContextMenu.focusedMenu);
			Button quest3 = menu.headsetButtons.Single(b => b.headset == UserBase.ControllerType.Quest3).button;
			AssertShown(quest3);
			quest3.onClick.Invoke();

			// The headset is saved as the enum's integer value.
			Assert.Equal((int)UserBase.ControllerType.Quest3, XREnvironment.loadedSettings.headsetType);
			Assert.Equal("Meta Quest 3", Field<TMPro.TextMeshProUGUI>(root.header, "_headsetText").text);
		}

		[Fact]
		public void SlowInternetShowsTheHeaderButtonThatOpensItsWindow()
		{
			LauncherRoot root = StartLauncher();
			Button slow = Field<Button>(root.header, "_slowInternetButton");
			InternetSlowWindow.isSlow = true;
			RunUntil(() => slow.gameObject.activeSelf, 2);
			slow.onClick.Invoke();
			// isSlow is static and is cleared straight after the click, so later tests do not see
			// a slow connection.
			InternetSlowWindow.isSlow = false;
			Assert.True(LauncherRoot.GetPopupFromType<InternetSlowWindow>().visible);
		}

		[Fact]
		public void SelfUpdateOffersTheNewerLauncherAndDownloadsItsInstaller()
		{
			StartLauncher();
			// The version shown is the installed one, 1.0.0. The title also names the newer 9.9.0.
			SelfUpdatePopup.Show("1.0.0");
			Assert.True(SelfUpdatePopup.instance.visible);
			Assert.Contains("v1.0.0", Field<ITextMeshProUGUI_Wrapper>(SelfUpdatePopup.instance, "_titleText").text);
			Assert.Contains("v9.9.0", Field<ITextMeshProUGUI_Wrapper>(SelfUpdatePopup.instance, "_titleText").text);

			SelfUpdatePopup.instance.OnClickYes();
			string ran = Path.Combine(LauncherStatic.cacheFolder, "installer-ran.txt");
			RunUntil(() => File.Exists(ran), 10);
			// The installer is run with silent flags and writes the arguments it received to
			// installer-ran.txt in the cache folder.
			Assert.Equal("e-space ZALRAZO installer /SILENT /SUPPRESSMSGBOXES", File.ReadAllText(ran).Trim());
		}

		[Fact]
		public void MissingInternalToolsAreOfferedAndInstalled()
		{
			StartLauncher();
			ZALRAZOSystemTools tools = LauncherRoot.GetPopupFromType<ZALRAZOSystemTools>();
			// The login window is closed first. Only then can the system tools popup become
			// visible.
			UserOdooLogin.instance.transform.Find("Close").GetComponent<Button>().onClick.Invoke();
			RunUntil(() => tools.visible, 10);
			Assert.True(tools.visible);

			Field<Button>(tools, "_startDownloadButton").onClick.Invoke();
			RunUntil(() => !tools.visible, 20);
			string outils = Path.Combine(root, "Outils");
			// Each tool is installed in its own folder under root/Outils.
			Assert.True(File.Exists(Path.Combine(outils, "Python", "installed.txt")));
			Assert.True(File.Exists(Path.Combine(outils, "Video", "installed.txt")));
		}
	}
}
