using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using Network = ZALRAZO.Core.Utils.Network.Network;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// The library: loads the catalogue, installed manifests and favourites, shows one tile per application of the
    /// chosen target (filtered by favourites and selected tags) and runs the download, start and update requests.
    /// </summary>
    public class LauncherMainUI : SimpleAsyncInitable
    {
        /// <summary>
        /// PlayerPrefs flag so the welcome popup appears once per machine.
        /// </summary>
        private const string __WELCOME_KEY = "launcherWelcomeShown";

        [SerializeField, Required] private Transform _gridViewParent;
        [SerializeField, Required] private GameObject _gridViewPrefab;
        [SerializeField, Required] private UIAppButton _appButtonPrefab;

        /// <summary>
        /// Keyed by application id only, for every target. A null value means no override.
        /// </summary>
        private readonly Dictionary<int, ApplicationLicenseState?> _licenseOverrides = new Dictionary<int, ApplicationLicenseState?>();

        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_MAIN_UI;

        public event Action OnReload;

        internal ManifestsManager manifestsManager { get; private set; }
        internal FavoritesManager favoritesManager { get; private set; }
        internal LauncherGridView gridView { get; private set; }
        internal List<UIAppButton> appButtons { get; } = new List<UIAppButton>();
        internal Target currentTarget { get; private set; } = Target.Classic;
        internal ApplicationState applicationState { get; private set; } = ApplicationState.All;

        public override IEnumerator AsyncInit()
        {
            manifestsManager = new ManifestsManager(LauncherStatic.UpdateLoadingTexts);
            favoritesManager = new FavoritesManager(LauncherStatic.UpdateLoadingTexts);
            // The catalogue and manifests must be loaded before the grids and header handlers use
            // them.
            yield return LoadData();

            gridView = new LauncherGridView(_gridViewParent, _gridViewPrefab, OnClickDownloadAllApps);
            LauncherHeader header = LauncherRoot.instance.header;
            header.OnChangeTarget += ChangeTarget;
            header.OnChangeApplicationsState += state => { applicationState = state; Refresh(); };
            header.OnClickRefresh += () => StartCoroutine(Reload());
            NotifyManager.instance.OnMessage += OnMessage;

            // The header starts on the target with the most installed applications.
            header.OnClickChangeSystem(manifestsManager.FindTargetWithMostInstalledApps());
            Refresh();
            // Marked done before PostInit, so images, update checks and popups do not delay the
            // launcher's init.
            asyncInitDone = true;

            StartCoroutine(PostInit());
        }

        /// <summary>
        /// Catalogue (from the content server when the sign-in server did not give it), installed manifests,
        /// favourites, partner data and tags.
        /// </summary>
        private IEnumerator LoadData()
        {
            // The catalogue comes from the content server only when that server is reachable and
            // the check was not skipped. It is also needed that the sign-in server is unreachable
            // or no client is signed in.
            if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading && (!LauncherStatic.isODOOReachable || UserOdooLogin.client == null))
            {
                LauncherStatic.UpdateLoadingTexts("Téléchargement du catalogue");
                var download = Network.GetFileTask(new Network.URLData(LauncherPaths.appCustomData), LauncherStatic.applicationCustomDataFile);
                yield return new WaitUntil(() => download.IsCompleted);
            }

            yield return manifestsManager.Init();
            yield return favoritesManager.Init();
            if (PartnershipManager.instance != null)
            {
                yield return PartnershipManager.instance.AsyncInit();
                var logo = PartnershipManager.LoadCurrentPartnerLogo();
                yield return new WaitUntil(() => logo.IsCompleted);
            }

            // Tags are rebuilt from scratch on every load.
            LauncherTagsManager.instance.ClearTags();
            foreach (var entry in LauncherStatic.applicationCustomData.applications)
            {
                LauncherTagsManager.instance.ShowTags(entry);
            }

            LauncherRoot.instance.header.systemContextMenu.RefreshButtonsVisibility(manifestsManager);
        }

        private IEnumerator PostInit()
        {
            yield return manifestsManager.LoadSecondaryImages();
            yield return LauncherStatic.applicationCustomData.CheckLinks();

            SystemButton[] systemButtons = LauncherRoot.instance.header.systemContextMenu.systemButtons;
            if (LauncherOptionsSettings.checkForUpdates)
            {
                var updates = manifestsManager.CheckForUpdates();
                if (updates.Count > 0)
                {
                    // The library reloads when the prompt is done, whatever its outcome.
                    LauncherUpdatePrompt.ShowUpdatePrompt(updates, systemButtons, done => StartCoroutine(Reload()));
                }
            }

            var vrTools = LauncherRoot.GetPopupFromType<VRToolsPopup>();
            if (vrTools != null)
            {
                manifestsManager.CheckForTools(vrTools, systemButtons);
            }

            var launcherManifest = new Manifest.Data();
            if (launcherManifest.Load(XREnvironment.manifestFile))
            {
                SelfUpdatePopup.Show(launcherManifest.applicationVersion);
            }

            // The flag is saved before showing, so the welcome appears once even if the popup is
            // absent.
            if (PlayerPrefs.GetInt(__WELCOME_KEY, 0) == 0)
            {
                PlayerPrefs.SetInt(__WELCOME_KEY, 1);
                LauncherRoot.GetPopupFromType<LauncherWelcomePopup>()?.Show(true);
            }
        }

        internal IEnumerator Reload()
        {
            yield return LoadData();
            Refresh();
            OnReload?.Invoke();
        }

        internal void DoUpdate()
        {
            for (int i = 0; i < appButtons.Count; i++)
            {
                appButtons[i].DoUpdate();
            }
        }

        /// <summary>
        /// A licence state given here (null clears it) replaces the one read from the licence cache.
        /// </summary>
        internal void UpdateAppLicense(int applicationID, Target target, ApplicationLicenseState? state)
        {
            // target is not used: the override applies to every target of this application.
            _licenseOverrides[applicationID] = state;
        }

        internal ApplicationLicenseState GetLicenseState(ApplicationCustomData.Entry entry, Target target)
        {
            // A stored null falls through to the licence cache.
            if (_licenseOverrides.TryGetValue(entry.applicationID, out var state) && state.HasValue)
            {
                return state.Value;
            }

            // An application still to come is never activated: its details say it is not available yet.
            if (!entry.isSoon && (!entry.needLicense || LicensesActivation.CheckLicenseActivated(entry.applicationID, target.ToString().ToUpper())))
            {
                // Activation is checked with the target name in upper case, e.g. Classic as
                // "CLASSIC".
                return ApplicationLicenseState.activated;
            }

            // Not activated: a licence that exists but is not active differs from no licence at
            // all.
            return LicensesActivation.CheckLicenseExists(entry.applicationID) ? ApplicationLicenseState.exists : ApplicationLicenseState.noLicense;
        }

        internal bool ChangeTarget(Target target)
        {
            currentTarget = target;
            Refresh();
            return true;
        }

        /// <summary>
        /// Rebuilds the tiles of the current target: installed, available and coming soon, keeping only favourites
        /// in the favourites view and only applications of a selected tag when tags are selected.
        /// </summary>
        internal void Refresh()
        {
            // Every tile is destroyed and rebuilt, and its handlers go with it.
            foreach (var button in appButtons)
            {
                Destroy(button.gameObject);
            }

            appButtons.Clear();
            manifestsManager.installedManifests.TryGetValue(currentTarget, out var installed);
            manifestsManager.allManifests.TryGetValue(currentTarget, out var all);
            LauncherStatic.favorites.TryGetValue(currentTarget, out var favorites);
            bool tagFilter = LauncherTagsManager.instance.HasActivatedTag();

            // Catalogue references first, then installed ones. Duplicates are dropped ignoring
            // case, so an installed application missing from the catalogue list still gets a tile.
            var references = (all ?? new List<string>()).Concat(installed ?? new List<string>()).Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (string reference in references)
            {
                var entry = LauncherStatic.GetApplicationCustomEntry(reference);
                bool favorite = favorites != null && favorites.Any(f => string.Equals(f.productName, reference, StringComparison.OrdinalIgnoreCase));
                // Skipped when the reference has no catalogue entry, or when it fails the
                // favourites view or the tag filter.
                if (entry == null || (applicationState == ApplicationState.MyFavorites && !favorite) || (tagFilter && !LauncherTagsManager.instance.IsEnabled(entry.reference)))
                {
                    continue;
                }

                bool isInstalled = installed != null && installed.Contains(reference, StringComparer.OrdinalIgnoreCase);
                // Installed beats coming soon, which beats available.
                UIGridView grid = isInstalled ? gridView.installedAppGridView : entry.isSoon ? gridView.soonAppGridView : gridView.notInstalledAppGridView;
                UIAppButton button = Instantiate(_appButtonPrefab, grid.contentParent);
                button.Init(entry, currentTarget, isInstalled, favorite);
                button.OnClick += OnClickApp;
                button.OnFavoriteChanged += OnFavoriteChanged;
                button.downloadData.OnApplicationInstalled += OnInstallChanged;
                button.downloadData.OnApplicationUninstalled += OnInstallChanged;
                appButtons.Add(button);
            }

            gridView.RefreshGrids(currentTarget);
            gridView.SetVisibility();
        }

        private void OnClickApp(UIAppButton button)
        {
            LauncherRoot.GetPopupFromType<LauncherApplicationInformation>().Show(button.entry, button.target, GetLicenseState(button.entry, button.target), !button.downloadData.isInstalled, button.downloadData.isInstalled);
        }

        private void OnFavoriteChanged(UIAppButton button, bool favorite)
        {
            if (!LauncherStatic.favorites.TryGetValue(button.target, out var list))
            {
                LauncherStatic.favorites.Add(button.target, list = new List<FavoriteItem>());
            }

            // Removed first so a product is never listed twice for one target.
            list.RemoveAll(f => string.Equals(f.productName, button.entry.reference, StringComparison.OrdinalIgnoreCase));
            if (favorite)
            {
                list.Add(new FavoriteItem(button.target, button.entry.reference));
            }

            SaveFavorites();
            NotifyManager.SendMessage(this, Statistics.StatisticsMessages.FAVORITE_STATE_CHANGED, button.entry.reference, favorite);
            if (applicationState == ApplicationState.MyFavorites)
            {
                // In the favourites view a tile that loses its favourite must disappear.
                Refresh();
            }
        }

        internal static void SaveFavorites()
        {
            JSONClass root = new JSONClass();
            JSONArray array = new JSONArray();
            // Favourites of every target go into one array. Each item writes under "entry" of a
            // wrapper, and only that node is kept.
            foreach (var item in LauncherStatic.favorites.Values.SelectMany(l => l))
            {
                JSONClass wrapper = new JSONClass();
                item.ToJSON(wrapper);
                array.Add(wrapper["entry"]);
            }

            root["favorites"] = array;
            File.WriteAllText(LauncherStatic.favoritesFile, root.ToString());
        }

        /// <summary>
        /// The tiles are rebuilt once the download queue is done, so the tiles of the downloads still queued get their
        /// callbacks.
        /// </summary>
        private void OnInstallChanged(ApplicationEntryBase entry, Target target)
        {
            StartCoroutine(RefreshWhenDownloadsDone());
        }

        private IEnumerator RefreshWhenDownloadsDone()
        {
            // Waits for the whole download queue, not just this job.
            yield return new WaitWhile(() => Download.DownloadManager.isProcessing);
            manifestsManager.GetInstalledManifests();
            Refresh();
        }

        private void OnClickDownloadAllApps()
        {
            // Skips installed, downloading and coming-soon applications.
            foreach (var button in appButtons.Where(b => !b.downloadData.isInstalled && !b.downloadData.isDownloading && !b.entry.isSoon))
            {
                RequestDownload(button.entry, button.target);
            }
        }

        private void RequestDownload(ApplicationCustomData.Entry entry, Target target)
        {
            var button = appButtons.FirstOrDefault(b => b.entry == entry && b.target == target);
            // Nothing happens without a tile for that target or without a non-empty download URL.
            if (button != null && entry.latestVersions.TryGetValue(target, out Release release) && !string.IsNullOrEmpty(release.downloadURL))
            {
                button.downloadData.AddDownload(release.downloadURL);
            }
        }

        /// <summary>
        /// Starts an installed application; the launcher closes afterwards when autoCloseLauncher is set.
        /// </summary>
        internal bool StartApplication(ApplicationCustomData.Entry entry, Target target)
        {
            int result = LauncherStatic.StartApplication(entry.reference, target, out Process process);
            // process is null unless result is 0, so the short-circuit keeps Start from being
            // called on null.
            if (result == 0 && process.Start())
            {
                NotifyManager.SendMessage(this, Statistics.StatisticsMessages.LOG_LAUNCH, LauncherStatic.GetProductFullName(entry.reference));
                if (LauncherOptionsSettings.autoCloseLauncher)
                {
                    Application.Quit();
                }

                return true;
            }

            // When Start returns false the code shown is 0.
            LauncherMessageBox.ShowMessageBox("Lancement impossible", string.Format("L'application \"<b>{0}</b>\" n'a pas pu être lancée (code {1}).", entry.name, result), null);
            return false;
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            switch (message)
            {
                case "REQUEST_DOWNLOAD_APP":
                    // Parameters are the entry, then the target; a non-Target second value throws
                    // on the cast.
                    RequestDownload(parameters[0] as ApplicationCustomData.Entry, (Target)parameters[1]);
                    break;
                case "REQUEST_START_APP":
                    StartApplication(parameters[0] as ApplicationCustomData.Entry, (Target)parameters[1]);
                    break;
                case "REQUEST_RELOAD_LICENSES":
                    // Overrides are dropped before the reload so the licence cache is read again.
                    _licenseOverrides.Clear();
                    StartCoroutine(Reload());
                    break;
                case "TAG_EVENT":
                    Refresh();
                    break;
            }
        }

        public override void OnDestroy()
        {
            // Unsubscribes only if the manager still exists at teardown.
            if (NotifyManager.instance != null)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }

            base.OnDestroy();
        }
    }
}
