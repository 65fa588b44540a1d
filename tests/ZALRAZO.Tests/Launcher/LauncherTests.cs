using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.Download;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using Network = ZALRAZO.Core.Utils.Network.Network;
using Target = ZALRAZO.Launcher.Target;

namespace ZALRAZO.Tests.Launcher
{
	[Collection("PlayerLoop")]
	public class LauncherTests : LauncherEnv
	{
		[Fact]
		public void LibraryListsTheApplicationsOfEachTarget()
		{
			CacheCatalogue();
			Install("Classic", "demoapp");
			ManifestsManager manifests = LoadManifests();

			Assert.Contains("demoapp", manifests.allManifests[Target.Classic]);
			Assert.Contains("licensedapp", manifests.allManifests[Target.OpenXR]);
			Assert.DoesNotContain("demoapp", manifests.allManifests[Target.OpenXR]);
			Assert.Contains("futureapp", manifests.allManifests[Target.Cave]);
			Assert.Equal(new[] { "demoapp" }, manifests.installedManifests[Target.Classic]);
			Assert.Equal(Target.Classic, manifests.FindTargetWithMostInstalledApps());
		}

		[Fact]
		public void UpdatePromptListsInstalledApplicationsWithANewerRelease()
		{
			CacheCatalogue();
			Install("Classic", "demoapp", "1.0.0");
			Assert.Equal(new[] { "demoapp" }, LoadManifests().CheckForUpdates()[Target.Classic]);

			Install("Classic", "demoapp", "1.1.0");
			Assert.Empty(LoadManifests().CheckForUpdates());
		}

		[Fact]
		public void FavouritesAreSavedAndReadBack()
		{
			LauncherStatic.favorites[Target.Classic] = new List<FavoriteItem> { new FavoriteItem(Target.Classic, "demoapp") };
			LauncherMainUI.SaveFavorites();
			Assert.Contains("\"Classic\"", File.ReadAllText(LauncherStatic.favoritesFile));
			LauncherStatic.favorites.Clear();

			Run(new FavoritesManager(text => { }).Init());

			Assert.Equal("demoapp", LauncherStatic.favorites[Target.Classic].Single().productName);
		}

		[Fact]
		public void DownloadInstallsTheApplicationAndItsUninstallerRemovesIt()
		{
			string folder = Path.Combine(XREnvironment.appRootPath, "Classic", "demoapp");
			bool installed = false, uninstalled = false, ok = false;
			DownloadManager.RegisterForDownload(ZALRAZOPaths.zalrazoServer + "/app-v2/Classic/demoapp.zip", "ZALRAZO.Unity.demoapp", folder, null, (name, result) => ok = result, name => installed = true);
			RunUntil(() => installed);

			Assert.True(ok);
			Assert.True(File.Exists(Path.Combine(folder, "manifest.json")));
			Assert.False(DownloadManager.isProcessing);

			DownloadManager.RegisterForUninstall(Path.Combine(folder, "unins000.exe"), "ZALRAZO.Unity.demoapp", name => uninstalled = true);
			RunUntil(() => uninstalled);
			Assert.False(Directory.Exists(folder));
		}

		[Fact]
		public void AFailedDownloadIsReportedAndNothingInstalled()
		{
			string folder = Path.Combine(XREnvironment.appRootPath, "Classic", "missing");
			bool finished = false, ok = true;
			DownloadManager.RegisterForDownload(ZALRAZOPaths.zalrazoServer + "/app-v2/Classic/missing.zip", "ZALRAZO.Unity.missing", folder, null, (name, result) => ok = result, name => finished = true);
			RunUntil(() => finished);

			Assert.False(ok);
			Assert.False(Directory.Exists(folder));
		}

		[Fact]
		public void StartApplicationRunsTheInstalledProgram()
		{
			CacheCatalogue();
			string folder = Install("Classic", "demoapp");
			LoadManifests();

			Assert.Equal(0, LauncherStatic.StartApplication("demoapp", Target.Classic, out Process process));
			Assert.True(process.Start());
			process.WaitForExit();
			Assert.Contains("Demo App running", File.ReadAllText(Path.Combine(folder, "started.txt")));

			Assert.Equal(2, LauncherStatic.StartApplication("licensedapp", Target.Classic, out _));
			Assert.Equal(1, LauncherStatic.StartApplication("unknown", Target.Classic, out _));
		}

		[Fact]
		public void HelpScreenDocumentsComeFromTheApplicationResources()
		{
			CacheCatalogue();
			LoadManifests();

			ApplicationCustomData.Entry demo = LauncherStatic.GetApplicationCustomEntry("demoapp");
			ResourceItem guide = LauncherStatic.applicationCustomData.resources.Single(r => r.reference == demo.resources[0]);
			Assert.Equal(ResourceType.Documentation, guide.resourceType);
			Assert.EndsWith("/launcher-v2/docs/demo-guide.txt", guide.latestVersions[Target.All].downloadURL);
			Assert.Equal(ResourceType.Video, LauncherStatic.applicationCustomData.resources.Single(r => r.reference == demo.resources[1]).resourceType);
		}

		[Fact]
		public void NewsAreReadFromTheContentServer()
		{
			bool done = false;
			_ = Network.GetFileTask(new Network.URLData(LauncherPaths.newsJSON_URL), LauncherStatic.newsFile, s => done = true);
			RunUntil(() => done);

			JSONNode news = JSONNode.Parse(File.ReadAllText(LauncherStatic.newsFile))["news"];
			NewsData first = NewsData.ReadFromJSON(news[0]);
			Assert.Equal("Bienvenue", first.title);
			Assert.Equal(ZALRAZOPaths.zalrazoServer + "/launcher-v2/news/news1.png", first.imageURL);
		}

		[Fact]
		public void PartnerBrandingIsLoadedFromTheContentServer()
		{
			PartnershipManager partners = new GameObject("partners").AddComponent<PartnershipManager>();
			Run(partners.AsyncInit());
			LauncherOptionsSettings.partner = "Acme";

			Assert.True(PartnershipManager.ContainsElements("contactMail", "contactPhone"));
			Assert.Equal("contact@acme.example", PartnershipManager.GetTextData("contactMail"));
			Assert.False(PartnershipManager.IsZALRAZO());
			LauncherOptionsSettings.partner = string.Empty;
		}

		[Fact]
		public void SettingsAreSavedToTheSettingsFile()
		{
			LauncherOptionsSettings.autoCloseLauncher = true;
			LauncherOptionsSettings.vrTools = "Editor,/opt/editor,1";
			LauncherSettingsFile.Save();
			LauncherOptionsSettings.Reset();

			LauncherSettingsFile.Load();

			Assert.True(LauncherOptionsSettings.autoCloseLauncher);
			Assert.Equal("Editor", LauncherVRToolsData.ParseMultiple(LauncherOptionsSettings.vrTools).Single().name);
			LauncherOptionsSettings.Reset();
		}

		[Fact]
		public void OfflineModeReportsNoServerAndOnlineFindsTheContentServer()
		{
			int changes = 0;
			System.Action changed = () => changes++;
			LauncherStatic.OnInternetStateChanged += changed;
			LauncherStatic.skipInternetCheckWhenLoading = true;
			Run(LauncherStatic.CheckInternetConnection());
			Assert.False(LauncherStatic.globalInternetState);
			Assert.False(LauncherStatic.isZALRAZOSupportReachable);

			LauncherStatic.skipInternetCheckWhenLoading = false;
			Run(LauncherStatic.CheckInternetConnection());
			LauncherStatic.OnInternetStateChanged -= changed;

			Assert.True(LauncherStatic.isZALRAZOSupportReachable);
			Assert.False(LauncherStatic.isODOOReachable);
			Assert.True(LauncherStatic.globalInternetState);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void VRToolsAreKeptInTheSettingsAndStartedForTheirTargets()
		{
			string tool = Path.Combine(root, "tool.sh");
			File.WriteAllText(tool, "#!/bin/sh\ntouch \"$(dirname \"$0\")/tool-ran\"\n");
			File.SetUnixFileMode(tool, (UnixFileMode)0x1ED);
			LauncherOptionsSettings.vrTools = $"Tool,{tool},{(byte)Target.OpenXR}";
			VRToolsPopup popup = PlayerLoop.CreateSceneObject(typeof(VRToolsPopup)).GetComponent<VRToolsPopup>();
			Run(popup.AsyncInit());

			popup.AddVRToolData();
			Assert.True(popup.RemoveVRToolData(popup.availableTools[1]));
			popup.ApplySettings();
			Assert.Equal($"Tool,{tool},{(byte)Target.OpenXR}", LauncherOptionsSettings.vrTools);

			popup.TryShow(new[] { Target.Classic });
			Assert.False(File.Exists(Path.Combine(root, "tool-ran")));
			popup.TryShow(new[] { Target.OpenXR });
			RunUntil(() => File.Exists(Path.Combine(root, "tool-ran")), 5);
			Assert.True(File.Exists(Path.Combine(root, "tool-ran")));
			LauncherOptionsSettings.Reset();
		}

		[Fact]
		public void LauncherTextsFollowTheChosenLanguage()
		{
			CultureManager.currentLanguage = Language.EN;
			Assert.Equal("Login", CultureManager.GetValue(LauncherCulture.GetButtonLangKey("login")));
			Assert.Equal("Loading news", new LauncherAsyncInitFamiliesData().GetAsyncInitFamilies().First(f => f.id == LauncherAsyncInitFamiliesData.LAUNCHER_NEWS).loadingText);
			CultureManager.currentLanguage = Language.FR;
			Assert.Equal("Se connecter", CultureManager.GetValue(LauncherCulture.GetButtonLangKey("login")));
			Assert.Equal("Chargement des actualités", CultureManager.GetValue(LauncherCulture.GetLoadingLangKey("news")));
		}

		[Fact]
		public void SelfUpdateComparesVersionsNumerically()
		{
			Assert.Equal(-1, LauncherStatic.CompareVersions("1.2.0", "1.10.0"));
			Assert.Equal(1, LauncherStatic.CompareVersions("v2.0", "1.9.9"));
			Assert.Equal(0, LauncherStatic.CompareVersions("3.1", "3.1.0"));
			Assert.Equal(-1, LauncherStatic.CompareVersions(null, "0.0.1"));
		}
	}
}
