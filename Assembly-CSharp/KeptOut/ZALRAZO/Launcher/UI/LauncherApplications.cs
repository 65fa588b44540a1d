/*
 * Builds and keeps the launcher's grids of application, tool, documentation and video buttons for
 * the target system currently selected in the header. Startup runs as the AsyncInit coroutine in a
 * fixed order: it reads the stored catalogue and favourites, indexes catalogue references by
 * target in _allManifests, scans install folders (and optionally a connected headset) into
 * _installedManifests, activates licences, and then hands an initial target to the header.
 * UpdateButtons reuses one growing pool of UIAppButton objects, handing them out by a running
 * index and hiding whatever the current pass did not assign. The _contentBusy and
 * _waitToActivateLicenses flags are shared guards that stop refreshes, target switches and
 * message-driven rebuilds from starting while content is being rebuilt or licences are checked.
 * After startup, NotifyManager messages, header events and button download events drive every
 * later rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.Cave;
using ZALRAZO.Launcher.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Utils.Extensions;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.Network;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using LicenseState = ZALRAZO.Launcher.License.LicenseState;
using Task = System.Threading.Tasks.Task;
using NotifyManager = ZALRAZO.Unity.XR.NotifyManager;
using TMPro;
using Vector3 = UnityEngine.Vector3;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Registered with the async initializer in Awake; Update does nothing until AsyncInit has
    /// finished, because it checks asyncInitDone first.
    /// </summary>
    public class LauncherApplications : MonoBehaviour, IAsyncInitable
    {
        [SerializeField, Required] private Transform _gridViewParent;
        [SerializeField, Required] private GameObject _gridViewPrefab;
        /// <summary>
        /// Created at the start of AsyncInit rather than at declaration, so CreateNewGridView and
        /// UpdateButtons must not run before AsyncInit has resumed once; UpdateButtons finds each
        /// grid here by its tag.
        /// </summary>
        private List<UIGridView> _gridViews;

        /// <summary>
        /// Instantiated once for each new pooled button in GetOrCreateUIAppButton; pooled buttons
        /// are re-parented afterwards, never destroyed.
        /// </summary>
        [SerializeField, Required] private GameObject _applicationPrefab;

        [SerializeField, Required] private LauncherHeader _launcherHeader;

        [SerializeField, Required] private Canvas _appFadeCanvas;
        [SerializeField, Required] private TextMeshProUGUI _appFadeText;

        [SerializeField, Required] private GameObject _focusPopup;

        /// <summary>
        /// Handed to every button the pool creates, before that button's Init call.
        /// </summary>
        [SerializeField, Required] private Execute _execute;

        [SerializeField, Required] private GameObject _loadingObject;
        [SerializeField, Required] private TextMeshProUGUI _loadingText;

        /// <summary>
        /// Logo for the single action button on the not-installed grid, which starts
        /// OnClickDownloadAllApps.
        /// </summary>
        [SerializeField, Required] private Sprite _downloadLogo;

        /// <summary>
        /// Keyed by target. Values come from LoadInstalledManifest as licence application names,
        /// and from the headset scan as catalogue references under Target.Quest. Cleared and
        /// rebuilt on every GetInstalledManifests run.
        /// </summary>
        private Dictionary<Target, List<string>> _installedManifests = new Dictionary<Target, List<string>>(10);
        /// <summary>
        /// Every catalogue reference grouped by target: an APP goes under each target it has a
        /// latest version for, a soon APP with no versions goes under every Target value, and
        /// RESOURCE or TOOL entries go under Target.Resources.
        /// </summary>
        private Dictionary<Target, List<string>> _allManifests = new Dictionary<Target, List<string>>(50);
        /// <summary>
        /// Button pool. Its position in this list is the cache index UpdateButtons hands out;
        /// entries past the index reached in the current pass are reset and hidden rather than
        /// removed.
        /// </summary>
        private List<UIAppButton> _cachedButtons = new List<UIAppButton>(50);

        /// <summary>
        /// Either all applications or favourites only; set to All in AsyncInit and changed only
        /// through OnChangeApplicationsState while content is not busy.
        /// </summary>
        private ApplicationState _applicationState;
        /// <summary>
        /// Taken from the first child in AsyncInit and stretched again after each layout change in
        /// UpdateButtons.
        /// </summary>
        private IUIStretch _stretchComponent;

        /// <summary>
        /// UpdateButtons and InstallAllLicenses copy this at their start, so a later change does
        /// not mix two targets within one pass.
        /// </summary>
        private Target _target;

        /// <summary>
        /// Static colour used by GoToVideosGrid for the glow effect on video buttons.
        /// </summary>
        public static Color __ZALRAZO_COLOR { get; private set; } = new Color(0f, 0.635f, 1f, 1f);

        /// <summary>
        /// True when no pooled button reports manifestUpdating; an empty pool also gives true.
        /// </summary>
        public bool allButtonManifestsUpdated
        {
            get
            {
                // Stops at the first button still updating, since one is enough to make the result
                // false.
                bool test = true;

                for (int i = 0; i < _cachedButtons.Count; i++)
                {
                    if (_cachedButtons[i].manifestUpdating)
                    {
                        test = false;
                        break;
                    }
                }

                return test;
            }
        }

        public Target target
        {
            get => _target;
            set => _target = value;
        }

        /// <summary>
        /// Family name under which this component reports its async initialisation.
        /// </summary>
        public string asyncInitFamily => "502_LOADING_MANIFESTS";
        /// <summary>
        /// Set only on the last line of AsyncInit. It gates Update and makes CheckForUpdates
        /// compare installed versions without being forced.
        /// </summary>
        public bool asyncInitDone { get; private set; }

        /// <summary>
        /// While true, UpdateButtons yields a frame after every second button to spread creation
        /// over several frames; the end of the first UpdateButtons pass clears it.
        /// </summary>
        private bool _firstLoading = true;

        /// <summary>
        /// Held true while content is rebuilt, during a refresh or licence refresh, and while any
        /// download runs. Refresh, header changes, tag events and favourite events do nothing while
        /// it is set; they are dropped, not queued.
        /// </summary>
        private bool _contentBusy = false;

        public void Awake()
        {
            // Registering is what causes AsyncInit to run; the subscription lets other components
            // reach OnMessage with refresh, licence and launch requests.
            AsyncInitializerManager.Register(this, 1, null);
            NotifyManager.instance.OnMessage += OnMessage;
        }

        public void OnDestroy()
        {
            // Clears static state shared through LauncherStatic and UIAppButton, so a later
            // instance starts with no catalogue and no launched tools.
            LauncherStatic.applicationCustomData = null;
            UIAppButton._launchedTools.Clear();
            AsyncInitializerManager.Unregister(this);
        }

        private void Update()
        {
            // isFocusLost is set by the focus handler installed in AsyncInit, so all per-frame
            // work stops while the window is unfocused.
            if (asyncInitDone && !LauncherStatic.isFocusLost)
            {
                // The header and the visible buttons are updated from here; buttons not active in
                // the hierarchy are skipped.
                _launcherHeader.DoUpdate();

                for (int i = 0; i < _cachedButtons.Count; i++)
                {
                    if (_cachedButtons[i].gameObject.activeInHierarchy)
                    {
                        _cachedButtons[i].DoUpdate();
                    }
                }

                // Escape toggles the exit confirmation, but only while the app-fade canvas is
                // disabled, meaning no launched application is being covered.
                if (!_appFadeCanvas.enabled && Input.GetKeyDown(KeyCode.Escape))
                {
                    //Quit the application
                    if (!ExitPopup.isVisible)
                    {
                        EmptyEvent ac = () =>
                        {
                            NotifyManager.instance.Quit();
                        };
                        ExitPopup.Show(ac);
                    }
                    else
                    {
                        ExitPopup.Hide();
                    }
                }

                // Runs at most until it succeeds once per component, and waits while a message box
                // is visible so that this warning is not shown over it.
                if (!_updateTimeChecked && !LauncherMessageBox.instance.visible)
                {
                    // The registry value holds DateTime ticks written at the end of
                    // CheckForUpdates; the "-1" default means it was never written, and then
                    // nothing is shown.
                    var lup = LauncherStatic.ReadStringFromRegistry("lastUpdate", "-1");
                    if (!String.IsNullOrEmpty(lup) && lup != "-1" && long.TryParse(lup, out long result))
                    {
                        DateTime d = new DateTime(result);
                        // Example: with the last check stored as 11 days ago, TotalDays is about
                        // 11 and the warning appears; at 10 days or less nothing is shown, and in
                        // both cases the flag below stops further checks.
                        if ((DateTime.Now - d).TotalDays > 10)
                        {
                            LauncherMessageBox.instance.Show("Vérifiez les mises à jour",
                                "Il semble que vous n'ayez pas vérifié les mises à jour depuis un certain temps. Nous vous conseillons de connecter l'ordinateur à internet ou de vérifier manuellement les mises à jour dans le cas d'une connexion limitée (fonction gérée dans les options).",
                                $"Dernière vérification des mises à jour : {d.ToString("F", Culture.fr)}", null, null,
                                null, "Non");
                        }

                        _updateTimeChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Startup sequence. The catalogue must be loaded before GetAllManifests reads its
        /// applications; GetAllManifests must come before GetInstalledManifests, whose headset scan
        /// searches _allManifests; both must come before CheckAllLicenses, which registers products
        /// from _allManifests and calls CheckForTools on _installedManifests.
        /// </summary>
        public IEnumerator AsyncInit()
        {
            // Waits one frame before doing any work.
            yield return null;

            _gridViews = new List<UIGridView>();

            ((DefaultTime)ReplayManager.preDefaultTime).delegateEvents.OnApplicationFocus += (value) =>
            {
                // The handler only acts when the player does not run in the background. Losing
                // focus then pauses Update through isFocusLost and, outside the editor, swaps the
                // grids for the focus popup.
                if (!Application.runInBackground)
                {
                    UIHighlightInformationPopupManager.active = value;

                    LauncherStatic.isFocusLost = !value;

                    if (!Application.isEditor)
                    {
                        if (value)
                        {
                            _gridViewParent.gameObject.ShowElement();
                            _focusPopup.HideElement();
                        }
                        else
                        {
                            _gridViewParent.gameObject.HideElement();
                            _focusPopup.ShowElement();

                            // The popup's layout is fixed a frame after it is shown: the stretch
                            // runs on the now-active popup, and a frame later the manual layout
                            // two levels down is rebuilt. That child path follows the popup
                            // prefab's hierarchy.
                            StartCoroutine(FixLayout());

                            IEnumerator FixLayout()
                            {
                                yield return null;

                                var stret = _focusPopup.GetComponent<IUIStretch>();
                                stret.Stretch();

                                yield return null;

                                var t = _focusPopup.transform.GetChild(0).GetChild(1).GetComponent<IUIManualLayout>();
                                t.Rebuild();
                            }
                        }
                    }
                }
            };

            // Assumes the first child carries the IUIStretch that sizes the content; the stretch
            // is run again after every content change.
            _stretchComponent = transform.GetChild(0).GetComponent<IUIStretch>();

            if (!NotifyManager.instance.collaborativeUser.IsDestroyed())
                NotifyManager.instance.collaborativeUser.locked = true;

            // The catalogue is read first because every later stage looks entries up through
            // LauncherStatic.GetApplicationCustomEntry.
            yield return DownloadApplicationManifests();

            //Getting tag partnership
            yield return PartnershipManager.instance.AsyncInit();

            yield return GetAllManifests();


            //-------------------------------------------------------------------
            //INSTALLED MANIFESTS
            //-------------------------------------------------------------------
            yield return GetInstalledManifests();

            //-------------------------------------------------------------------
            //SETUP LICENSEES
            //-------------------------------------------------------------------
            UpdateLoadingTexts("Vérification des licences");

            // CheckAllLicenses is async void and returns at its first await, so the WaitUntil
            // below is what actually waits for licence activation to finish.
            CheckAllLicenses(false, true);

            yield return new WaitUntil(() => !_waitToActivateLicenses);

            //-------------------------------------------------------------------
            //END INIT
            //-------------------------------------------------------------------

            _launcherHeader.OnChangeTarget += OnChangeHeaderTarget;
            // Header events are subscribed only after manifests and licences are ready, so header
            // clicks made during loading cannot start a rebuild.
            _launcherHeader.OnChangeApplicationsState += OnChangeApplicationsState;
            // The refresh button also asks for news to reload; Refresh ignores the request while
            // content is busy or licences are pending.
            _launcherHeader.OnClickRefresh += (() =>
            {
                NotifyManager.SendMessage(this, "REQUEST_RELOAD_NEWS");
                Refresh();
            });

            _applicationState = ApplicationState.All;

            // Picked from what was installed or licensed during the stages above; with nothing
            // installed or licensed it falls back to Target.Classic.
            Target t = FindTargetWithMostInstalledApps();

            yield return null;

            // asyncInitDone is still false here, so CheckForUpdates runs its
            // installed-versus-latest comparison without needing force.
            if (LauncherOptionsSettings.checkForUpdates)
            {
                UpdateLoadingTexts("Vérification des mises à jour");

                CheckForUpdates();
            }

            _stretchComponent.Stretch();

            // AsyncInit never calls UpdateButtons directly; the first grid is built after the
            // header receives this target.
            _launcherHeader.OnClickChangeSystem(t);

            // When the chosen target is Target.Vive and the named link application is installed,
            // the header is switched to that variant.
            if (t == Target.Vive && LauncherStatic.HasInstalledApplication("Pico Link"))
            {
                _launcherHeader.SwitchToPico(t);
            }

            yield return null;

            _appFadeCanvas.gameObject.SetActive(true);

            //So we force the update, this is why we activate the canvas for just 1 frame
            _appFadeCanvas.ShowElement();
            yield return null;
            _appFadeCanvas.HideElement();
            yield return null;

            // The focus popup gets the same one-frame show and hide as the fade canvas, so both
            // are laid out before they are first needed.
            _focusPopup.SetActive(true);
            _focusPopup.ShowElement();
            yield return null;
            _focusPopup.HideElement();
            yield return null;

            // Set last, which lets Update start its per-frame work and makes later CheckForUpdates
            // calls require force.
            asyncInitDone = true;
        }

        /// <summary>
        /// Handles broadcast messages. The parameter layout depends on each message, and every case
        /// that rebuilds content checks the busy guards, directly or through Refresh.
        /// </summary>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            switch (message)
            {
                // Only download completions sent by a UIAppButton refresh the lists, and they skip
                // the licence reload.
                case "DOWNLOAD_APP_OVER" when sender is UIAppButton:
                    Refresh(false);
                    break;

                // parameters[0] is the catalogue entry and parameters[1] the target. Once an app
                // is uninstalled, its entry is reloaded from the manifest kept in
                // applicationsFolder so the button keeps catalogue data.
                case "APP_UNINSTALLED":
                {
                    var t = (Target)parameters[1];
                    var e = parameters[0] as ApplicationCustomData.Entry;

                    //search for a manifest saved in the original location
                    var mfFile = Path.Combine(LauncherStatic.applicationsFolder,
                        Path.GetFileName(e.manifestFiles[t]));

                    //The file does not exists, let's search for it in the directories
                    if (!File.Exists(mfFile))
                    {
                        // Fallback: each .json in the folder is loaded and the first whose
                        // applicationID equals the entry's ID as a string is used; if none
                        // matches, the entry is left unchanged.
                        var files = Directory.GetFiles(LauncherStatic.applicationsFolder, "*.json");
                        foreach (var f in files)
                        {
                            var m = new Manifest.Data();
                            if (m.Load(f))
                            {
                                if (m.applicationID == e.applicationID.ToString())
                                {
                                    e.LoadDataFromManifest(m, t);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        var m = new Manifest.Data();
                        m.Load(mfFile);
                        e.LoadDataFromManifest(m, t);
                    }

                    break;
                }

                // Parameters are target, reference and the new favourite state. Only an
                // unfavourite while the favourites view is shown needs a rebuild, because only a
                // removal changes what that filter shows.
                case "FAVORITE_STATE_CHANGED":
                {
                    var tag = (Target)parameters[0];
                    var m = (string)parameters[1];
                    var f = (bool)parameters[2];
                    LauncherApplicationTooltip.instance.UpdateFavoriteState(f);
                    if ((_applicationState == ApplicationState.MyFavorites) & !f)
                    {
                        if (!_contentBusy)
                        {
                            LauncherApplicationTooltip.instance.Hide();
                            StartCoroutine(UpdateButtons());
                        }
                    }

                    break;
                }

                // Tag changes rebuild the grid unless content is busy; an event that arrives while
                // busy is dropped.
                case "TAG_EVENT":
                    if (!_contentBusy)
                    {
                        StartCoroutine(UpdateButtons());
                    }

                    break;

                // The optional first parameter decides whether licences reload; without it this
                // message passes false, while Refresh's own default is true.
                case "REQUEST_RELOAD_LICENSES":
                {
                    bool need = false;
                    if (parameters.Length > 0)
                    {
                        need = (bool)parameters[0];
                    }

                    Refresh(need);
                    break;
                }

                case "REQUEST_INSTALL_ALL":
                    StartCoroutine(InstallAllLicenses());
                    break;

                // parameters[0] is the application ID and parameters[1] the target. Only the first
                // visible button matching both is updated, and the loop then stops.
                case "UPDATE_APP_LICENSE":
                    var id = (int)parameters[0];
                    var tg = (Target)parameters[1];
                    for (int i = 0; i < _cachedButtons.Count; i++)
                    {
                        if (_cachedButtons[i].gameObject.activeInHierarchy &&
                            _cachedButtons[i].currentApplicationEntryBase.applicationID == id &&
                            tg == _cachedButtons[i].currentTarget)
                        {
                            // With a third parameter the given state is applied directly, and an
                            // active licence on an app that is not installed starts that button's
                            // download check; otherwise the button revalidates its own licence.
                            if (parameters.Length == 3)
                            {
                                _cachedButtons[i].licenseState = (LicenseState)parameters[2];
                                if (_cachedButtons[i].licenseState == LicenseState.Active &&
                                    !_cachedButtons[i].isInstalled)
                                {
                                    StartCoroutine(_cachedButtons[i].CheckDownload());
                                }
                            }
                            else
                            {
                                _cachedButtons[i].ValidateLicense();
                            }

                            break;
                        }
                    }

                    break;

                // Both requests go through the first visible button matching the entry's ID and
                // target, taking the same path as a user click on it.
                case "REQUEST_START_APP" or "REQUEST_DOWNLOAD_APP":
                {
                    var fi = parameters[0] as ApplicationCustomData.Entry;
                    var tar = (Target)parameters[1];
                    for (int i = 0; i < _cachedButtons.Count; i++)
                    {
                        if (_cachedButtons[i].gameObject.activeInHierarchy &&
                            _cachedButtons[i].currentApplicationEntryBase.applicationID == fi.applicationID &&
                            tar == _cachedButtons[i].currentTarget)
                        {
                            _cachedButtons[i].OnClickButton();
                            break;
                        }
                    }

                    break;
                }

                case "UPDATE_LOADING_TEXT":
                    UpdateLoadingTexts(parameters[0].ToString());
                    break;
            }
        }

        /// <summary>
        /// Hand-off between the async file read and the coroutine: the read stores the text here
        /// and then sets the flag below, which the coroutine polls.
        /// </summary>
        private string _applicationManifestFileContent = String.Empty;
        private bool _applicationManifestFileReadOver = false;

        /// <summary>
        /// Reads only local files: the catalogue file into LauncherStatic.applicationCustomData,
        /// then favourites.json from the cache folder into LauncherStatic.favorites.
        /// </summary>
        private IEnumerator DownloadApplicationManifests()
        {
            var destination = LauncherStatic.applicationCustomDataFile;

            if (File.Exists(destination))
            {
                UpdateLoadingTexts("Création du cache...Ouverture du fichier");


                _applicationManifestFileReadOver = false;

                // The read is awaited inside an async void local function; the coroutine cannot
                // await it, so it waits on the flag set after the text is stored.
                async void TaskF()
                {
                    var d = await File.ReadAllTextAsync(destination);
                    _applicationManifestFileContent = d;
                    _applicationManifestFileReadOver = true;
                }

                TaskF();

                yield return new WaitUntil(() => _applicationManifestFileReadOver);

                var jsonString = _applicationManifestFileContent;

                if (!String.IsNullOrEmpty(jsonString))
                {
                    UpdateLoadingTexts("Création du cache...Lecture du fichier");

                    var json = JSONNode.Parse(jsonString);

                    // Parsing, conversion and image loading are split by yields so that loading a
                    // large catalogue does not block one frame.
                    yield return null;

                    LauncherStatic.applicationCustomData = ApplicationCustomData.FromJSON(json);

                    yield return null;

                    if (LauncherStatic.applicationCustomData != null)
                    {
                        UpdateLoadingTexts("Création du cache...Chargement des images");
                        yield return LauncherStatic.applicationCustomData.LoadImages();
                    }
                    else
                    {
                        Debug.LogError("LauncherStatic.applicationCustomData is null ! This should not happen");
                        // Replaced with an empty catalogue so later stages still have an object to
                        // iterate.
                        LauncherStatic.applicationCustomData = new ApplicationCustomData();
                    }

                    // Frees the raw text and the parsed tree once the catalogue has been built
                    // from them.
                    _applicationManifestFileContent = null;
                    json = null;
                }
            }
            else
            {
                Debug.LogError("The application custom data file does not exit");
                LauncherStatic.applicationCustomData = new ApplicationCustomData();
            }


            destination = Path.Combine(LauncherStatic.cacheFolder, "favorites.json");

            //Check if the file exists
            if (File.Exists(destination))
            {
                UpdateLoadingTexts("Chargement des favoris");

                //Deserialize the list
                var jsonString = File.ReadAllText(destination);

                if (!String.IsNullOrEmpty(jsonString))
                {
                    // Favourites are cleared only when the file has content, so an empty file
                    // leaves the current favourites in place.
                    LauncherStatic.favorites.Clear();

                    var json = JSONNode.Parse(jsonString)["favorites"].AsArray;

                    // The raw favourites array is broadcast before it is grouped by target below.
                    NotifyManager.SendMessage(this, "load_favorites", json);

                    for (int i = 0; i < json.count; i++)
                    {
                        var f = new FavoriteItem(json[i].AsObject);
                        // Items without a product name are skipped; the rest are grouped into one
                        // list per target, and a list is created on a target's first item.
                        if (!String.IsNullOrEmpty(f.productName))
                        {
                            if (LauncherStatic.favorites.ContainsKey(f.target))
                            {
                                LauncherStatic.favorites[f.target].Add(f);
                            }
                            else
                            {
                                LauncherStatic.favorites.Add(f.target, new List<FavoriteItem>() { f });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills _allManifests from the loaded catalogue only. Example: an APP with latest versions
        /// for Classic and Vive is listed under both; a soon APP with no versions is listed under
        /// every Target, Resources and Universal included; a non-soon APP with no versions is not
        /// listed at all.
        /// </summary>
        private IEnumerator GetAllManifests()
        {
            UpdateLoadingTexts("Récupération des manifestes sur le réseau");

            _allManifests.Clear();

            List<WebClient> webClients = new List<WebClient>();

            var currentCount = 0;

            foreach (ApplicationCustomData.Entry ace in LauncherStatic.applicationCustomData.applications)
            {
                // The progress shows the count before the increment, so N entries display 0 / N
                // through N-1 / N.
                UpdateLoadingTexts($"Récupération des manifestes : {currentCount} / {LauncherStatic.applicationCustomData.applications.Count}");
                currentCount++;

                if (ace.type == Manifest.Data.Type.APP)
                {
                    if (ace.latestVersions != null && ace.latestVersions.Count > 0)
                    {
                        foreach (KeyValuePair<Target, Release> kp in ace.latestVersions)
                        {
                            if (!_allManifests.TryGetValue(kp.Key, out var list))
                            {
                                _allManifests.Add(kp.Key, new List<string>(10) { ace.reference });
                            }
                            else
                            {
                                list.Add(ace.reference);
                            }
                        }
                    }
                    else
                    {
                        if (ace.isSoon)
                        {
                            foreach (object target in Enum.GetValues(typeof(Target)))
                            {
                                if (!_allManifests.TryGetValue((Target)target, out var list))
                                {
                                    _allManifests.Add((Target)target, new List<string>(10) { ace.reference });
                                }
                                else
                                {
                                    list.Add(ace.reference);
                                }
                            }
                        }
                    }
                }
                else if (ace.type == Manifest.Data.Type.RESOURCE || ace.type == Manifest.Data.Type.TOOL)
                {
                    if (!_allManifests.TryGetValue(Target.Resources, out var list))
                    {
                        _allManifests.Add(Target.Resources, new List<string>(10) { ace.reference });
                    }
                    else
                    {
                        list.Add(ace.reference);
                    }
                }

                // Yields once per catalogue entry.
                yield return null;
            }


            UpdateLoadingTexts("Récupération des manifestes sur le réseau : Finalisation");

            yield return new WaitUntil(() => webClients.Count == 0);
        }

        /// <summary>
        /// Rebuilds _installedManifests from disk. The roots scanned are the app root's subfolders
        /// in name order, the tool root itself, and any install path not already listed; each
        /// root's subfolders are treated as one package each.
        /// </summary>
        private IEnumerator GetInstalledManifests()
        {
            UpdateLoadingTexts("Récupération des manifestes installés");

            _installedManifests.Clear();

            List<string> dirs = new List<string>();
            if (Directory.Exists(XREnvironment.appRootPath))
            {
                // Sorting by path keeps the scan order the same from one run to the next.
                dirs.AddRange(Directory.GetDirectories(XREnvironment.appRootPath).OrderBy(f => f));
            }

            if (Directory.Exists(XREnvironment.toolRootPath))
            {
                dirs.Add(XREnvironment.toolRootPath);
            }

            // Must run before installPaths is read below.
            LauncherStatic.SetupInstallPaths();

            for (int i = 0; i < LauncherStatic.installPaths.Count; i++)
            {
                if (!dirs.Contains(LauncherStatic.installPaths[i]))
                {
                    dirs.Add(LauncherStatic.installPaths[i]);
                }
            }

            foreach (var rtd in dirs)
            {
                // The root folder's name picks the default target, case-insensitively. Example: a
                // root ending in "Vive" gives Target.Vive, while an unrecognised name keeps
                // Target.Universal; LoadInstalledManifest can still override this from the
                // manifest type.
                var target = Path.GetFileName(rtd);

                Target manifestTarget = Target.Universal;

                if (!String.IsNullOrEmpty(target))
                {
                    switch (target.ToLower())
                    {
                        case "classic":
                            manifestTarget = Target.Classic;
                            break;
                        case "rift":
                            manifestTarget = Target.Rift;
                            break;
                        case "quest":
                            manifestTarget = Target.Quest;
                            break;
                        case "vive":
                            manifestTarget = Target.Vive;
                            break;
                        case "cave":
                            manifestTarget = Target.Cave;
                            break;
                        case "resources":
                            manifestTarget = Target.Resources;
                            break;
                    }
                }


                string[] subFolders = null;

                // A root that cannot be listed is logged and skipped, and the scan goes on with
                // the next root.
                try
                {
                    subFolders = Directory.GetDirectories(rtd);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (subFolders == null)
                {
                    continue;
                }

                foreach (var f in subFolders)
                {
                    bool loaded = false;
                    string[] manifestFile = null;
                    try
                    {
                        manifestFile = Directory.GetFiles(f, "manifest.json");
                    }
                    catch (Exception e)
                    {
                        manifestFile = null;
                        Debug.LogException(e);
                    }

                    if (manifestFile != null && manifestFile.Length > 0) //Only for E-SPACE ZALRAZO packages
                    {
                        for (int j = 0; j < manifestFile.Length; j++)
                        {
                            loaded = LoadInstalledManifest(manifestFile[j], manifestTarget, target);
                        }
                    }

                    // When no manifest.json was loaded, every .json in the package folder is
                    // tried; the loop does not stop at a success and yields after each file.
                    if (!loaded)
                    {
                        try
                        {
                            manifestFile = Directory.GetFiles(f, "*.json");
                        }
                        catch (Exception e)
                        {
                            manifestFile = null;
                            Debug.LogException(e);
                        }

                        if (manifestFile != null && manifestFile.Length > 0)
                        {
                            foreach (var file in manifestFile)
                            {
                                LoadInstalledManifest(file, manifestTarget, target);
                                yield return null;
                            }
                        }
                    }
                }
            }

            //QUEST
            if (!XREnvironment.isCave && LauncherOptionsSettings.checkAutonomousHeadset)
            {
                // The headset scan runs only outside cave mode and when the option to check a
                // standalone headset is on.
                UpdateLoadingTexts("Vérification de la présence d'un casque autonome");
                bool waitForADBRequest = true;

                var adbResult = String.Empty;
                var adbError = String.Empty;

                // Lists third-party packages over adb. The callback receives standard output in
                // results[0] and errors in results[1], and clearing waitForADBRequest there
                // releases the WaitUntil below.
                LauncherStatic.DoADBRequest("shell sh -c 'cmd package list packages -3'",
                    (results) =>
                    {
                        waitForADBRequest = false;
                        adbResult = results[0];
                        adbError = results[1];
                    });

                yield return new WaitUntil(() => !waitForADBRequest);

                UpdateLoadingTexts("Vérification de la présence d'un casque autonome... OK !");

                // The adb process is ended after each query.
                LauncherStatic.KillProcess("adb");


                if (!String.IsNullOrEmpty(adbError))
                {
                    Debug.LogError($"Error : {adbError}");
                }
                else
                {
                    // Newlines are removed and the text is split on carriage returns. Example:
                    // "package:a\r\npackage:b\r\n" becomes "package:a", "package:b" and a trailing
                    // empty string, which the regex does not match.
                    var endLine = adbResult.Replace("\n", "").Split('\r');

                    foreach (var line in endLine)
                    {
                        // The captured value is everything after "com.ZALRAZO.". It is compared
                        // against "ZALRAZO.Unity.{reference}.QUEST" for each known entry.
                        var matches = Regex.Match(line, "package:com\\.ZALRAZO\\.(?<val>[a-zA-Z0-9].*)");

                        if (matches.Success)
                        {
                            var val = matches.Groups["val"].Value;
                            //Check if this id is listed in the launcher
                            foreach (KeyValuePair<Target, List<string>> kp in _allManifests)
                            {
                                bool found = false;
                                for (int i = 0; i < kp.Value.Count; i++)
                                {
                                    var ent = LauncherStatic.GetApplicationCustomEntry(kp.Value[i]);

                                    if (ent != null &&
                                        $"ZALRAZO.Unity.{ent.reference}.QUEST" == val)
                                    {
                                        found = true;
                                        if (_installedManifests.ContainsKey(Target.Quest))
                                        {
                                            _installedManifests[Target.Quest].Add(kp.Value[i]);
                                        }
                                        else
                                        {
                                            _installedManifests.Add(Target.Quest, new List<string>() { kp.Value[i] });
                                        }

                                        break;
                                    }
                                }

                                if (found)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs its comparison only during startup or when forced. For each installed entry and
        /// each target with an installed version, the reference is queued under that target when
        /// CompareVersions of the installed version against the latest version returns -1.
        /// </summary>
        public void CheckForUpdates(bool force = false)
        {
            if ((!asyncInitDone) | force)
            {
                UpdateLoadingTexts("Vérification des mises à jour");

                Dictionary<Target, List<string>> needUpdate = new Dictionary<Target, List<string>>(_allManifests.Count);

                //Check for updates if any applications need update
                //Compare installed applications with what we have in the marketplace
                foreach (var kp in _installedManifests)
                {
                    for (int j = 0; j < kp.Value.Count; j++)
                    {
                        var ace = LauncherStatic.GetApplicationCustomEntry(kp.Value[j]);

                        if (ace != null)
                        {
                            foreach (var appVersion in ace.installedVersions)
                            {
                                if (ace.latestVersions.ContainsKey(appVersion.Key) &&
                                    LauncherStatic.CompareVersions(appVersion.Value,
                                        ace.latestVersions[appVersion.Key].version) == -1)
                                {
                                    if (ace.latestVersions.ContainsKey(appVersion.Key))
                                    {
                                        if (needUpdate.ContainsKey(appVersion.Key))
                                        {
                                            needUpdate[appVersion.Key].Add(kp.Value[j]);
                                        }
                                        else
                                        {
                                            needUpdate.Add(appVersion.Key, new List<string>() { kp.Value[j] });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The update prompt needs at least one outdated app, a reachable support service
                // and no skipped internet check; Refresh is passed in for the prompt to call.
                if (needUpdate.Count > 0 && LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                {
                    BoolEvent refresh = Refresh;
                    LauncherUpdatePrompt.ShowUpdatePrompt(needUpdate,
                        _launcherHeader.systemButtons, refresh);
                }
            }


            //SELF-UPDATER

            Manifest.Data rootManifest = new Manifest.Data();

            // The self-update part runs on every call, forced or not, and starts from the
            // launcher's own manifest.
            rootManifest.Load(XREnvironment.manifestFile);

            if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
            {
                SelfUpdatePopup.Show(rootManifest.applicationVersion);
            }
            else
            {
                // Offline, the current and remote launcher versions are recorded in the popup's
                // ticket data from catalogue entry 998's Classic release instead of showing the
                // popup.
                var lch = LauncherStatic.GetApplicationCustomEntry(998);

                if (lch != null)
                {
                    var remote = lch.latestVersions[Target.Classic].version;
                    SelfUpdatePopup.instance.odooTicket.currentAppVersion = rootManifest.applicationVersion;
                    SelfUpdatePopup.instance.odooTicket.remoteAppVersion = remote;
                }
            }

            // Stamped whether or not anything was checked online; Update reads this value for its
            // 10-day warning.
            LauncherStatic.WriteToRegistry("lastUpdate",
                DateTime.Now.Ticks.ToString());
        }

        /// <summary>
        /// Locks tags, login and header, rescans installed manifests, optionally restarts the
        /// licence check, waits for it to end, and then rebuilds the buttons, which unlock the UI
        /// at their end.
        /// </summary>
        private IEnumerator RefreshCoroutine(bool needLicenseRefresh)
        {
            _contentBusy = true;
            LauncherTagsManager.instance.interactable = false;
            UserOdooLogin.instance.lockLoginButton = true;
            _launcherHeader.locked = true;
            _launcherHeader.SetButtonsState(false, false);
            _loadingObject.ShowElement();

            yield return GetInstalledManifests();

            if (needLicenseRefresh)
            {
                RefreshLicenses();
            }

            // Waits for the async licence check. The refresh branch of CheckAllLicenses clears
            // _contentBusy before this resumes, and UpdateButtons sets it again.
            yield return new WaitUntil(() => !_waitToActivateLicenses);

            yield return UpdateButtons();
        }

        /// <summary>
        /// Rebuilds every grid for the current target. Pool slots are handed out in order:
        /// installed apps, then not-installed and soon apps, then documentation and resources when
        /// the target is Resources, then system videos. After that the pool is sorted, filtered and
        /// shown, and manifests update one button per frame.
        /// </summary>
        private IEnumerator UpdateButtons()
        {
            // Copied once so that a target change during the yields below does not split this pass
            // between two targets.
            Target currentTarget = target;

            LauncherTagsManager.instance.interactable = false;
            _contentBusy = true;

            // Each grid is created only the first time its tag is missing from _gridViews; later
            // passes reuse it and only retitle it.
            var installedAppGridView = _gridViews.FirstOrDefault(x => x.tag == "installed");
            if (installedAppGridView == null)
            {
                installedAppGridView = CreateNewGridView("installed", "Applications installées", null, null, null,
                    Pool<Sprite>.Get("picto_app", typeof(SpritePool)));
            }

            // Titles switch between application and tool wording depending on whether the
            // Resources target is shown.
            installedAppGridView.title.text = currentTarget == Target.Resources ? "Outils installés" : "Applications installées";

            var notInstalledAppGridView = _gridViews.FirstOrDefault(x => x.tag == "notInstalled");
            if (notInstalledAppGridView == null)
            {
                notInstalledAppGridView = CreateNewGridView("notInstalled", "Applications non installées",
                    OnClickDownloadAllApps, "Télécharger toutes les applications disponibles", _downloadLogo,
                    Pool<Sprite>.Get("picto_app", typeof(SpritePool)));
            }

            notInstalledAppGridView.title.text = currentTarget == Target.Resources ? "Outils non installés" : "Applications non installées";

            var soonAppGridView = _gridViews.FirstOrDefault(x => x.tag == "soon");
            if (soonAppGridView == null)
            {
                soonAppGridView = CreateNewGridView("soon", "Applications à venir", null, null, null,
                    Pool<Sprite>.Get("picto_app", typeof(SpritePool)));
            }

            soonAppGridView.title.text = currentTarget == Target.Resources ? "Outils à venir" : "Applications à venir";

            var appDocumentationGridView = _gridViews.FirstOrDefault(x => x.tag == "documentation");
            if (appDocumentationGridView == null)
            {
                appDocumentationGridView = CreateNewGridView("documentation", "Documentations des applications", null, null, null,
                    Pool<Sprite>.Get("picto_docs", typeof(SpritePool)));
            }

            var systemVideosGridView = _gridViews.FirstOrDefault(x => x.tag == "systemVideo");
            if (systemVideosGridView == null)
            {
                systemVideosGridView = CreateNewGridView("systemVideo", "Vidéos du système", null, null, null,
                    Pool<Sprite>.Get("picto_video", typeof(SpritePool)));
            }

            var soonSystemVideosGridView = _gridViews.FirstOrDefault(x => x.tag == "soonSystemVideo");
            if (soonSystemVideosGridView == null)
            {
                soonSystemVideosGridView = CreateNewGridView("soonSystemVideo", "Vidéos à venir", null, null, null,
                    Pool<Sprite>.Get("picto_video", typeof(SpritePool)));
            }

            var systemDocumentationsGridView = _gridViews.FirstOrDefault(x => x.tag == "systemDocumentations");
            if (systemDocumentationsGridView == null)
            {
                systemDocumentationsGridView = CreateNewGridView("systemDocumentations", "Documentations des systèmes", null, null, null,
                    Pool<Sprite>.Get("picto_docs", typeof(SpritePool)));
            }

            var otherDocumentationGridView = _gridViews.FirstOrDefault(x => x.tag == "otherDocumentation");
            if (otherDocumentationGridView == null)
            {
                otherDocumentationGridView = CreateNewGridView("otherDocumentation", "Autres ressources", null, null, null, null);
            }

            installedAppGridView.gameObject.SetActive(true);
            notInstalledAppGridView.gameObject.SetActive(true);
            soonAppGridView.gameObject.SetActive(true);
            appDocumentationGridView.gameObject.SetActive(true);
            systemVideosGridView.gameObject.SetActive(true);
            soonSystemVideosGridView.gameObject.SetActive(true);
            systemDocumentationsGridView.gameObject.SetActive(true);

            LauncherTagsManager.instance.SetTagLockState(true);
            _launcherHeader.locked = true;
            _launcherHeader.SetButtonsState(false, false);
            _loadingObject.ShowElement();

            UpdateLoadingTexts("Chargement du contenu");

            for (int i = 0; i < _cachedButtons.Count; i++)
            {
                // Every pooled button is told to stop its coroutines before it may be handed to
                // another entry.
                _cachedButtons[i].RequestStopCoroutines();
                StopCoroutine(_cachedButtons[i].UpdateManifest());
            }

            // Running pool position; each shown entry takes the next slot, so the pool is filled
            // from index 0 with no gaps.
            int cacheIndex = 0;

            //Installed applications
            if (_installedManifests.ContainsKey(currentTarget))
            {
                var installedManifests = _installedManifests[currentTarget];
                for (int i = 0; i < installedManifests.Count; i++)
                {
                    var installedEntry = LauncherStatic.GetApplicationCustomEntry(installedManifests[i]);
                    if (installedEntry == null)
                        continue;

                    // In the Resources view only RESOURCE entries go in the installed grid; tools
                    // are skipped here.
                    if (currentTarget == Target.Resources && installedEntry.type != Manifest.Data.Type.RESOURCE)
                        continue;

                    // An entry that needs a licence is shown only if the licence is activated for
                    // this target (Target.Vive becomes "VIVE") or a licence for it exists at all;
                    // otherwise it gets no slot.
                    if (installedEntry.needLicense)
                    {
                        bool activated = LicensesActivation.CheckLicenseActivated(installedEntry.applicationID, currentTarget.ToString().ToUpper());
                        bool exists = LicensesActivation.CheckLicenseExists(installedEntry.applicationID);
                        if (!activated && !exists)
                            continue;
                    }

                    UpdateLoadingTexts($"Chargement des applications installées\n{i} / {installedManifests.Count}");

                    var installedButton = GetOrCreateUIAppButton(cacheIndex, installedAppGridView);
                    if (!installedButton.gameObject.activeInHierarchy)
                    {
                        installedButton.gameObject.SetActive(true);
                    }

                    installedButton.PrepareUpdate(installedEntry, true, currentTarget);
                    cacheIndex++;

                    // During the first load the coroutine yields when i is even, so 0, 2 and 4
                    // each yield; i also counts skipped entries.
                    if (_firstLoading && i % 2 == 0)
                    {
                        yield return null;
                    }
                }
            }

            //Not installed applications
            if (_allManifests.ContainsKey(currentTarget))
            {
                int addedCount = 0;
                for (int c = 0; c < _allManifests[currentTarget].Count; c++)
                {
                    var applicationCustomDataEntry = LauncherStatic.GetApplicationCustomEntry(_allManifests[currentTarget][c]);
                    if (applicationCustomDataEntry == null)
                        continue;

                    if (currentTarget == Target.Resources && applicationCustomDataEntry.type != Manifest.Data.Type.RESOURCE)
                        continue;

                    UpdateLoadingTexts($"Chargement des applications depuis le cache\n{c} / {_allManifests[currentTarget].Count}");

                    // References already installed for this target are skipped, so an app shows in
                    // only one of the installed and not-installed grids.
                    if (_installedManifests.ContainsKey(currentTarget) &&
                        _installedManifests[currentTarget].Any(m => m == applicationCustomDataEntry.reference))
                        continue;

                    var cachedEntry = LauncherStatic.GetApplicationCustomEntry(applicationCustomDataEntry.reference);

                    if (cachedEntry.needLicense)
                    {
                        bool activated = LicensesActivation.CheckLicenseActivated(cachedEntry.applicationID, currentTarget.ToString().ToUpper());
                        bool exists = LicensesActivation.CheckLicenseExists(cachedEntry.applicationID);
                        if (!activated && !exists)
                            continue;
                    }

                    var notInstalledButton = GetOrCreateUIAppButton(cacheIndex, notInstalledAppGridView);
                    if (!notInstalledButton.gameObject.activeInHierarchy)
                    {
                        notInstalledButton.gameObject.SetActive(true);
                    }

                    // Non-tool entries move to the soon grid or the not-installed grid depending
                    // on isSoon; tools stay where GetOrCreateUIAppButton placed them.
                    if (applicationCustomDataEntry.type != Manifest.Data.Type.TOOL)
                    {
                        if (cachedEntry != null && cachedEntry.isSoon)
                        {
                            notInstalledButton.transform.SetParent(soonAppGridView.contentParent);
                        }
                        else
                        {
                            notInstalledButton.transform.SetParent(notInstalledAppGridView.contentParent);
                        }
                    }

                    notInstalledButton.PrepareUpdate(applicationCustomDataEntry, false, currentTarget);
                    cacheIndex++;

                    // Unlike the installed loop, this counts only buttons actually added, so
                    // skipped entries do not change the yield pattern.
                    if (_firstLoading && addedCount % 2 == 0)
                    {
                        yield return null;
                    }

                    addedCount++;
                }

                //Documentations and other resources
                if (currentTarget == Target.Resources)
                {
                    // Only for Resources: documentation is gathered from every target, and
                    // listedReferences keeps a reference from showing twice when several targets
                    // list it.
                    UpdateLoadingTexts("Chargement des autres ressources...");

                    var listedReferences = new List<string>();

                    foreach (KeyValuePair<Target, List<string>> kp in _allManifests)
                    {
                        if (kp.Key != Target.Resources)
                        {
                            for (int c = 0; c < kp.Value.Count; c++)
                            {
                                var documentationEntry = LauncherStatic.GetApplicationCustomEntry(kp.Value[c]);
                                if (documentationEntry != null && !listedReferences.Contains(documentationEntry.reference))
                                {
                                    listedReferences.Add(documentationEntry.reference);

                                    // Entries from app targets appear in the application
                                    // documentation grid only when they carry at least one
                                    // resource.
                                    if (documentationEntry.resources.Count > 0)
                                    {
                                        var documentationButton = GetOrCreateUIAppButton(cacheIndex, appDocumentationGridView);
                                        if (!documentationButton.gameObject.activeInHierarchy)
                                        {
                                            documentationButton.gameObject.SetActive(true);
                                        }

                                        documentationButton.PrepareUpdate(documentationEntry, true, currentTarget);
                                        cacheIndex++;

                                        if (_firstLoading && c % 2 == 0)
                                        {
                                            yield return null;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int c = 0; c < kp.Value.Count; c++)
                            {
                                var resourceEntry = LauncherStatic.GetApplicationCustomEntry(kp.Value[c]);
                                // Under Target.Resources only non-RESOURCE entries, meaning tools,
                                // are taken here; RESOURCE entries were already placed in the
                                // loops above.
                                if (resourceEntry != null && resourceEntry.type != Manifest.Data.Type.RESOURCE &&
                                    !listedReferences.Contains(resourceEntry.reference))
                                {
                                    listedReferences.Add(resourceEntry.reference);

                                    if (resourceEntry.resources.Count > 0)
                                    {
                                        var parentGridView = otherDocumentationGridView;
                                        // Example: reference "SysVive" lowers to "sysvive",
                                        // matches "^sys" and goes to the system documentation
                                        // grid; any other reference goes to the other-resources
                                        // grid.
                                        if (Regex.Match(resourceEntry.reference.ToLower(), "^sys").Success)
                                        {
                                            parentGridView = systemDocumentationsGridView;
                                        }

                                        var resourceButton = GetOrCreateUIAppButton(cacheIndex, parentGridView);
                                        if (!resourceButton.gameObject.activeInHierarchy)
                                        {
                                            resourceButton.gameObject.SetActive(true);
                                        }

                                        resourceButton.PrepareUpdate(resourceEntry, true, currentTarget);
                                        cacheIndex++;

                                        if (_firstLoading && c % 2 == 0)
                                        {
                                            yield return null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //System videos
            for (int i = 0; i < LauncherStatic.applicationCustomData.resources.Count; i++)
            {
                // Catalogue videos are added for whichever target matches their system field; soon
                // videos go to their own grid.
                ResourceItem resource = LauncherStatic.applicationCustomData.resources[i];
                if (resource != null && resource.system == currentTarget)
                {
                    var videoGridView = resource.isSoon ? soonSystemVideosGridView : systemVideosGridView;

                    var videoButton = GetOrCreateUIAppButton(cacheIndex, videoGridView);
                    if (!videoButton.gameObject.activeInHierarchy)
                    {
                        videoButton.gameObject.SetActive(true);
                    }

                    videoButton.PrepareUpdate(resource, true, currentTarget);
                    cacheIndex++;

                    if (_firstLoading && i % 2 == 0)
                    {
                        yield return null;
                    }
                }
            }

            bool hasActivatedTag = LauncherTagsManager.instance.HasActivatedTag();

            // Installed buttons come first because false sorts before true, then buttons are
            // ordered by name; buttons without an entry sort by an empty name.
            var sortedButtons = _cachedButtons
                .OrderBy(btn => !btn.isInstalled)
                .ThenBy(btn => btn.currentApplicationEntryBase != null ? btn.currentApplicationEntryBase.name : String.Empty)
                .ToList();

            for (int k = 0; k < sortedButtons.Count; k++)
            {
                var button = sortedButtons[k];
                // Pool entries from another system, or not assigned this pass, are reset and hidden.
                if (button.currentTarget == currentTarget && button.currentApplicationEntryBase != null &&
                    _cachedButtons.IndexOf(button) < cacheIndex)
                {
                    bool visible = true;

                    // In the favourites view a button stays visible only if the target's
                    // favourites contain an item equal to one built from this target and
                    // reference; a target with no favourites list hides everything.
                    if (_applicationState == ApplicationState.MyFavorites)
                    {
                        if (LauncherStatic.favorites.ContainsKey(currentTarget))
                        {
                            var favoriteItem = new FavoriteItem(currentTarget, button.currentApplicationEntryBase.reference);
                            visible = LauncherStatic.favorites[currentTarget].Any(fi => fi.Equals(favoriteItem));
                        }
                        else
                        {
                            visible = false;
                        }
                    }

                    if (visible)
                    {
                        // When any tag is active, the tag manager decides per reference; with no
                        // tag active every remaining button is shown.
                        if (hasActivatedTag)
                        {
                            bool enabledByTag = LauncherTagsManager.instance.IsEnabled(button.currentApplicationEntryBase.reference);
                            button.gameObject.SetActive(enabledByTag);
                        }
                        else
                        {
                            button.gameObject.SetActive(true);
                        }

                        // The position in the sorted pool becomes the sibling index, so inside
                        // each grid children follow the installed-then-name order.
                        button.transform.SetSiblingIndex(k);
                    }
                    else
                    {
                        button.ResetAndHide();
                    }
                }
                else
                {
                    button.ResetAndHide();
                }
            }

            // Each grid sets its own visibility from its children once the children's active
            // states are final.
            installedAppGridView.SetVisibilityFromChilds();
            notInstalledAppGridView.SetVisibilityFromChilds();
            soonAppGridView.SetVisibilityFromChilds();
            appDocumentationGridView.SetVisibilityFromChilds();
            systemDocumentationsGridView.SetVisibilityFromChilds();
            systemVideosGridView.SetVisibilityFromChilds();
            soonSystemVideosGridView.SetVisibilityFromChilds();
            otherDocumentationGridView.SetVisibilityFromChilds();

            yield return null;

            _stretchComponent.Stretch();

            // Manifest updates start for every active button, one per frame, as coroutines on this
            // component; the progress counts the whole pool, hidden buttons included.
            for (int i = 0; i < _cachedButtons.Count; i++)
            {
                UpdateLoadingTexts($"Chargement des manifestes\n{i} / {_cachedButtons.Count}");

                if (_cachedButtons[i].gameObject.activeSelf)
                {
                    StartCoroutine(_cachedButtons[i].UpdateManifest());
                    yield return null;
                }
            }

            yield return null;

            _stretchComponent.Stretch();

            // Undoes the locks taken at the start of this pass and by RefreshCoroutine, and ends
            // first-load frame spreading.
            _launcherHeader.SetButtonsState(true, false);
            _loadingObject.HideElement();
            LauncherTagsManager.instance.interactable = true;
            LauncherTagsManager.instance.SetTagLockState(false);
            _contentBusy = false;
            _launcherHeader.locked = false;
            UserOdooLogin.instance.lockLoginButton = false;
            _firstLoading = false;
        }

        /// <summary>
        /// Queues downloads for the current target's visible, non-soon buttons that have an active
        /// licence and are neither installed nor downloading, one reachable download URL each.
        /// </summary>
        private IEnumerator InstallAllLicenses()
        {
            Target currentTarget = target;

            for (int i = 0; i < _cachedButtons.Count; i++)
            {
                var button = _cachedButtons[i];

                if (!button.currentApplicationEntryBase.isSoon &&
                    button.currentTarget == currentTarget &&
                    button.gameObject.activeSelf &&
                    button.licenseState == LicenseState.Active &&
                    !button.isInstalled &&
                    !button.isDownloading)
                {
                    button.ContainsValidURL(out string url);

                    if (!String.IsNullOrEmpty(url))
                    {
                        var urlData = new Network.URLData(url);

                        // The URL is validated only while globalInternetState is true; otherwise
                        // the decision rests on isReachable as URLData was constructed.
                        if (LauncherStatic.globalInternetState)
                        {
                            Network.CheckForInternetConnectionTaskAsync(urlData);
                            yield return urlData.WaitForValidation();
                        }

                        if (urlData.isReachable)
                        {
                            button.AddDownload(url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// async void; callers wait on _waitToActivateLicenses, which is set on the first line and
        /// cleared on the last. Registers every catalogue product for licensing, optionally fetches
        /// licences online, falls back to cached validation, and on first launch sets each pooled
        /// button's licence state.
        /// </summary>
        private async void CheckAllLicenses(bool isFromRefresh = false, bool isFirstLaunch = false)
        {
            _waitToActivateLicenses = true;

            if (isFromRefresh)
            {
                _contentBusy = true;
                LauncherTagsManager.instance.interactable = false;
                _launcherHeader.SetButtonsState(false, false);
            }

            UpdateLoadingTexts("Activation des licences");

            int total = 0;
            if (_allManifests.Count > 0)
            {
                // Example: lists of 3 and 5 references give a total of 8, and the progress text
                // runs from 0 / 8 to 7 / 8.
                total = _allManifests.Values.Sum(list => list.Count);
            }

            int current = 0;

            foreach (KeyValuePair<Target, List<string>> kp in _allManifests)
            {
                for (int i = 0; i < kp.Value.Count; i++)
                {
                    UpdateLoadingTexts($"Activation des licences : {current} / {total}");
                    current++;

                    var entry = LauncherStatic.GetApplicationCustomEntry(kp.Value[i]);
                    if (entry != null)
                    {
                        string fullName = LauncherStatic.GetProductFullName(entry.reference, true);
                        // Every non-Resources entry is registered; among Resources only the two
                        // named references are.
                        if (kp.Key != Target.Resources)
                        {
                            LicensesActivation.AddProduct(fullName, entry.applicationID);
                        }
                        else if (entry.reference == "xr 1-1" || entry.reference == "apphmgrph")
                        {
                            LicensesActivation.AddProduct(fullName, entry.applicationID);
                        }
                    }
                }
            }

            CheckForTools();

            string result = "Error";

            DateTime lastLicenseCheck = LauncherOptionsSettings.lastLicenseCheck;

            Debug.LogFormat("The last license check was {0} hours ago", (DateTime.Now - lastLicenseCheck).TotalHours);

            // Example: a last check 1.5 hours ago without a refresh gives false; more than 2 hours
            // ago, or any refresh call, gives true.
            bool needCheck = (DateTime.Now - lastLicenseCheck).TotalHours > 2 | isFromRefresh;

            try
            {
                if (needCheck && !LauncherStatic.skipInternetCheckWhenLoading)
                {
                    if (UserOdooLogin.instance.currentUser != null && UserOdooLogin.instance.currentUser.isLogged)
                    {
                        UpdateLoadingTexts("Activation des licences : Récupération");

                        // An empty result is treated as success here and stamps the time of the
                        // last licence check.
                        result = await LicensesActivation.GetLicenses();

                        if (String.IsNullOrEmpty(result))
                        {
                            LauncherOptionsSettings.lastLicenseCheck = DateTime.Now;
                        }
                    }
                    else
                    {
                        Debug.LogWarningFormat("Unable to start the license activation process : USER={0} => LOGGIN STATE={1}",
                            UserOdooLogin.instance.currentUser != null,
                            UserOdooLogin.instance.currentUser != null ? (object)UserOdooLogin.instance.currentUser.isLogged : "FALSE");
                    }
                }
            }
            catch (Exception e)
            {
                result = "Error";
                Debug.LogException(e);
            }

            // result starts as "Error", so the cache path runs whenever no fetch was made, the
            // fetch failed, or the machine is offline; a revalidation is then attempted when
            // online.
            if (!String.IsNullOrEmpty(result) || !LauncherStatic.globalInternetState)
            {
                Debug.LogFormat("Loading data from cache. INTERNET={0} | hasErrors={1} | lastLicenseCheck={2}",
                    LauncherStatic.globalInternetState, !String.IsNullOrEmpty(result), DateTime.Now - lastLicenseCheck);

                await LicensesActivation.ValidateLicencesFromCache();

                if (LauncherStatic.globalInternetState)
                {
                    result = await CheckIfLicenseRevalidationNeeded();
                }
            }
            else if (isFirstLaunch)
            {
                // Reached only after an error-free online fetch on first launch: revalidation runs
                // and each pooled button is set to Active, Inactive or None from its licence.
                await CheckIfLicenseRevalidationNeeded();

                for (int i = 0; i < _cachedButtons.Count; i++)
                {
                    if (LicensesActivation.CheckLicenseActivated(_cachedButtons[i].currentApplicationEntryBase.applicationID,
                            _cachedButtons[i].currentTarget.ToString().ToUpper()))
                    {
                        _cachedButtons[i].licenseState = LicenseState.Active;
                    }
                    else if (LicensesActivation.CheckLicenseExists(_cachedButtons[i].currentApplicationEntryBase.applicationID))
                    {
                        _cachedButtons[i].licenseState = LicenseState.Inactive;
                    }
                    else
                    {
                        _cachedButtons[i].licenseState = LicenseState.None;
                    }
                }

                UserOdooLogin.instance.RequestShow(result);
            }

            // The refresh branch restores the header buttons and tags before the waiting flag is
            // cleared on the last line.
            if (isFromRefresh)
            {
                _launcherHeader.SetButtonsState(true, false);
                _contentBusy = false;
                LauncherTagsManager.instance.interactable = true;
                Refresh(true);
            }

            _waitToActivateLicenses = false;
        }

        /// <summary>
        /// Fetches again only when at least one licence needs revalidation, falling back to cached
        /// validation on error or offline; with nothing to revalidate it returns "Error" without
        /// any fetch.
        /// </summary>
        private async Task<string> CheckIfLicenseRevalidationNeeded()
        {
            string result = "Error";

            if (LicensesActivation.NeedAtLeastOneRevalidation())
            {
                try
                {
                    UpdateLoadingTexts("Activation des licences : Récupération");

                    result = await LicensesActivation.GetLicenses();

                    if (String.IsNullOrEmpty(result))
                    {
                        LauncherOptionsSettings.lastLicenseCheck = DateTime.Now;
                    }
                }
                catch (Exception e)
                {
                    result = "Error";
                    Debug.LogException(e);
                }

                if (!String.IsNullOrEmpty(result) || !LauncherStatic.globalInternetState)
                {
                    await LicensesActivation.ValidateLicencesFromCache();
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the same text to the shared loading display and to this component's loading
        /// label.
        /// </summary>
        private void UpdateLoadingTexts(string text)
        {
            LauncherStatic.UpdateLoadingTexts(text);
            _loadingText.text = text;
        }

        /// <summary>
        /// manifestTarget is a local copy: RESOURCE and TOOL manifests force Target.Resources, DOCO
        /// manifests are rejected, and others map the folder name as GetInstalledManifests does.
        /// Entries below are registered whether or not loaded was set, and an exception leaves
        /// loaded as it was when the exception was thrown.
        /// </summary>
        private bool LoadInstalledManifest(string file, Target manifestTarget, string target)
        {
            bool loaded = false;
            var m = new Manifest.Data();
            try
            {
                if (m.Load(file))
                {
                    if (m.type == Manifest.Data.Type.RESOURCE)
                    {
                        loaded = true;
                        manifestTarget = Target.Resources;
                    }
                    else if (m.type == Manifest.Data.Type.TOOL)
                    {
                        loaded = true;
                        manifestTarget = Target.Resources;
                    }
                    else if (m.type == Manifest.Data.Type.DOCO)
                    {
                        return false;
                    }
                    else
                    {
                        // Other manifest types count as loaded only when the folder name is not
                        // empty.
                        if (!String.IsNullOrEmpty(target))
                        {
                            loaded = true;
                            switch (target.ToLower())
                            {
                                case "classic":
                                    manifestTarget = Target.Classic;
                                    break;
                                case "rift":
                                    manifestTarget = Target.Rift;
                                    break;
                                case "quest":
                                    manifestTarget = Target.Quest;
                                    break;
                                case "vive":
                                    manifestTarget = Target.Vive;
                                    break;
                                case "cave":
                                    manifestTarget = Target.Cave;
                                    break;
                            }
                        }
                    }
                    
                    // The catalogue entry matching the manifest is refreshed from it, or a new
                    // entry is created when none exists.
                    var data = LauncherStatic.GetApplicationCustomEntry(m);

                    if (data != null)
                    {
                        data.LoadDataFromManifest(m, manifestTarget);
                    }
                    else
                    {
                        data = LauncherStatic.CreateApplicationCustomEntry(m, manifestTarget);
                    }

                    // Download URLs are built for this target from the installed manifest's
                    // version.
                    data.SetupDownloadURLs(manifestTarget, m.applicationVersion);


                    // The licence application name, not the raw reference, is stored, and
                    // CheckForTools and CheckForUpdates look entries up by that stored value.
                    if (!_installedManifests.TryGetValue(manifestTarget, out var list))
                    {
                        _installedManifests.Add(manifestTarget, new List<string>(10)
                        {
                            LauncherStatic.GetLicenseApplicationName(data.reference)
                        });
                    }
                    else
                    {
                        list.Add(LauncherStatic.GetLicenseApplicationName(data.reference));
                    }

                    // Products with an ID of 0 or below are not registered for licensing;
                    // Resources products register only for the two named references, the second
                    // compared in lower case.
                    if (data.applicationID > 0)
                    {
                        string f = LauncherStatic.GetProductFullName(data.reference, true);
                        if (manifestTarget != Target.Resources)
                        {
                            LicensesActivation.AddProduct(f, data.applicationID);
                        }
                        else if (data.reference == "xr 1-1" || data.reference.ToLower() == "apphmgrph")
                        {
                            LicensesActivation.AddProduct(f, data.applicationID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return loaded;
        }

        /// <summary>
        /// Becomes true once Update has found and evaluated a stored update time, and stays true
        /// for this component's lifetime.
        /// </summary>
        private bool _updateTimeChecked = false;
        
        /// <summary>
        /// True from the start of CheckAllLicenses until its last line; Refresh refuses to start
        /// while it is set.
        /// </summary>
        private bool _waitToActivateLicenses = false;

        /// <summary>
        /// A refresh requested while content is busy or licences are pending is dropped, not
        /// queued.
        /// </summary>
        private void Refresh(bool needLicenseRefresh = true)
        {
            if (!_contentBusy && !_waitToActivateLicenses)
                StartCoroutine(RefreshCoroutine(needLicenseRefresh));
        }

        /// <summary>
        /// Runs only until the tools popup has been shown once and only when Resources items are
        /// installed. It collects, for each target that has an installed product whose full name
        /// matches a licence, the matching installed tools, and then shows them all in one popup.
        /// </summary>
        private void CheckForTools()
        {
            if (!VRToolsPopup.instance.shownOnce)
            {
                if (_installedManifests.ContainsKey(Target.Resources))
                {
                    List<Target> tools = new List<Target>();

                    List<string> toolRef = new List<string>();

                    // Caches one product full name per installed name, so the nested loop below
                    // does not recompute it for every licence.
                    var cachedFullProductNames = new Dictionary<string, string>(LicensesActivation.licenseStates.Count);

                    foreach (KeyValuePair<Target, List<string>> kp in _installedManifests)
                    {
                        for (int i = 0; i < kp.Value.Count; i++)
                        {
                            if (!cachedFullProductNames.ContainsKey(kp.Value[i]))
                            {
                                cachedFullProductNames.Add(kp.Value[i],
                                    LauncherStatic.GetProductFullName(kp.Value[i], true));
                            }
                        }
                    }

                    for (int i = 0; i < LicensesActivation.licenseStates.Count; i++)
                    {
                        foreach (KeyValuePair<Target, List<string>> kp in _installedManifests)
                        {
                            if (!String.IsNullOrEmpty(kp.Value.FirstOrDefault(m =>
                                    cachedFullProductNames[m] ==
                                    LicensesActivation.licenseStates[i].fullProductName)))
                            {
                                // tools stops the same target from being processed twice; a target
                                // that matched no installed tool is not added, so it may be
                                // checked again for the next licence.
                                if (!tools.Contains(kp.Key))
                                {
                                    switch (kp.Key)
                                    {
                                        case Target.Cave:
                                            // This continue applies to the foreach over
                                            // _installedManifests, so outside cave mode the Cave
                                            // target is skipped.
                                            if (!XREnvironment.isCave)
                                                continue;
                                            AppendToolManifest("motive", kp.Key, ref tools, ref toolRef);
                                            break;

                                        case Target.Rift:
                                            AppendToolManifest("oculusclient", kp.Key, ref tools, ref toolRef);
                                            break;

                                        case Target.Vive:
                                            AppendToolManifest("vrmonitor", kp.Key, ref tools, ref toolRef);
                                            AppendToolManifest("vivewireless", kp.Key, ref tools, ref toolRef);
                                            AppendToolManifest("pico link", kp.Key, ref tools, ref toolRef);
                                            AppendToolManifest("rrconsole", kp.Key, ref tools, ref toolRef);
                                            AppendToolManifest("htcconnectionutility", kp.Key, ref tools, ref toolRef);
                                            break;
                                    }
                                }
                            }
                        }
                    }

                    if (tools.Count > 0)
                    {
                        VRToolsPopup.instance.Show(tools.ToArray(), _launcherHeader.systemButtons, toolRef.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Parallel lists: each target added pairs with the tool reference at the same position.
        /// productName is compared with the lower-cased reference, so callers pass lower-case
        /// names.
        /// </summary>
        private void AppendToolManifest(string productName, Target target,
            ref List<Target> targets, ref List<string> toolReferences)
        {
            for (int i = 0; i < _installedManifests[Target.Resources].Count; i++)
            {
                var entry = LauncherStatic.GetApplicationCustomEntry(_installedManifests[Target.Resources][i]);
                if (entry != null && entry.reference.ToLower() == productName)
                {
                    //Check if already installed
                    if (!File.Exists(entry.applicationPath))
                    {
                        break;
                    }

                    targets.Add(target);
                    toolReferences.Add(_installedManifests[Target.Resources][i]);
                    break;
                }
            }
        }

        /// <summary>
        /// Locks tags and header and shows the loading view before starting the async licence check
        /// in its refresh mode.
        /// </summary>
        public void RefreshLicenses()
        {
            _contentBusy = true;
            LauncherTagsManager.instance.interactable = false;
            _launcherHeader.locked = true;
            _launcherHeader.SetButtonsState(false, false);
            _loadingObject.ShowElement();

            UpdateLoadingTexts("Activation des licences");
            CheckAllLicenses(true);
        }

        /// <summary>
        /// Picks the non-Resources, non-Universal target with the most installed entries; with a
        /// strict comparison a tie keeps the first target found. With nothing installed it counts
        /// licensed systems instead, and it falls back to Target.Classic.
        /// </summary>
        private Target FindTargetWithMostInstalledApps()
        {
            Target bestTarget = Target.Classic;
            int bestCount = 0;

            foreach (KeyValuePair<Target, List<string>> kp in _installedManifests)
            {
                if (kp.Key != Target.Resources && kp.Key != Target.Universal && kp.Value.Count > bestCount)
                {
                    bestTarget = kp.Key;
                    bestCount = kp.Value.Count;
                }
            }

            if (bestCount == 0)
            {
                try
                {
                    // Only licences that have at least one serial, and no serial in the None
                    // state, count toward the fallback.
                    List<LicenseData> licenses = LicensesActivation.licenseStates
                        .Where(x => x.serials.Count > 0 && !x.serials.Any(y => y.licenseState == LicenseState.None))
                        .ToList();

                    var systemCounts = new Dictionary<Target, int>();

                    for (int i = 0; i < licenses.Count; i++)
                    {
                        for (int j = 0; j < licenses[i].serials.Count; j++)
                        {
                            for (int k = 0; k < licenses[i].serials[j].systems.Count; k++)
                            {
                                var system = licenses[i].serials[j].systems[k];

                                // System names are parsed case-insensitively; Resources and
                                // Universal are excluded by comparison with their upper-case
                                // names.
                                if (Enum.TryParse(system, true, out Target parsedTarget))
                                {
                                    if (system != Target.Resources.ToString().ToUpper() &&
                                        system != Target.Universal.ToString().ToUpper())
                                    {
                                        if (systemCounts.ContainsKey(parsedTarget))
                                        {
                                            systemCounts[parsedTarget]++;
                                        }
                                        else
                                        {
                                            systemCounts.Add(parsedTarget, 1);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (systemCounts.Count > 0)
                    {
                        // Takes the last entry with the highest count. Example: counts Vive 3,
                        // Cave 3, Classic 1 give the later of Vive and Cave in the dictionary's
                        // enumeration; bestCount is 0 here, so any counted system replaces the
                        // default.
                        Target mostLicensed = systemCounts.LastOrDefault(x => x.Value == systemCounts.Values.Max()).Key;
                        if (bestCount < systemCounts[mostLicensed])
                        {
                            bestTarget = mostLicensed;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return bestTarget;
        }

        /// <summary>
        /// An index at or past the pool's end creates a new button under the grid, wires its events
        /// and appends it; callers pass consecutive indices from 0, so with 5 pooled buttons, index
        /// 5 creates the sixth. Otherwise the existing button is re-parented to the grid.
        /// </summary>
        private UIAppButton GetOrCreateUIAppButton(int cacheIndex, UIGridView parentGridView)
        {
            UIAppButton button;

            if (cacheIndex >= _cachedButtons.Count)
            {
                button = Instantiate(_applicationPrefab, parentGridView.contentParent).GetComponent<UIAppButton>();
                button.execute = _execute;
                button.Init();
                button.OnAppLaunched += OnAppLaunched;
                button.OnAppExited += OnAppExited;
                button.OnDownloadStarted += OnDownloadStarted;
                button.OnDownloadFinished += OnDownloadFinished;
                _cachedButtons.Add(button);
            }
            else
            {
                button = _cachedButtons[cacheIndex];
                button.transform.SetParent(parentGridView.contentParent);
            }

            return button;
        }

        /// <summary>
        /// The grid object is named after its tag and the view is added to _gridViews, where
        /// UpdateButtons finds it by tag on later passes; the action button is shown and wired only
        /// when an action is given.
        /// </summary>
        private UIGridView CreateNewGridView(string tag, string title, EmptyEvent actionEvent = null,
            string buttonLabel = null, Sprite buttonLogo = null, Sprite titleLogoSprite = null)
        {
            var gridObject = Instantiate(_gridViewPrefab);
            gridObject.transform.SetParentResetLocals(_gridViewParent);
            gridObject.name = tag;

            var gridView = new UIGridView(tag, gridObject, buttonLogo, titleLogoSprite);
            gridView.title.text = title;
            gridView.actionButton.gameObject.SetActive(actionEvent != null);
            gridView.actionButtonText.text = buttonLabel;

            if (actionEvent != null)
            {
                gridView.actionButton.onClick.AddListener(() =>
                {
                    actionEvent.Invoke();
                });
            }

            _gridViews.Add(gridView);
            return gridView;
        }

        /// <summary>
        /// Locks content on every download start; OnDownloadFinished unlocks only once no pooled
        /// button is still downloading.
        /// </summary>
        private void OnDownloadStarted()
        {
            _contentBusy = true;
            LauncherTagsManager.instance.interactable = false;
            UserOdooLogin.instance.lockLoginButton = true;
            _launcherHeader.SetButtonsState(false, false);
        }

        private void OnDownloadFinished()
        {
            bool allFinished = true;

            for (int i = 0; i < _cachedButtons.Count; i++)
            {
                if (_cachedButtons[i].isDownloading)
                {
                    allFinished = false;
                    break;
                }
            }

            if (allFinished)
            {
                _contentBusy = false;
                LauncherTagsManager.instance.interactable = true;
                _launcherHeader.SetButtonsState(true, true);
            }
        }

        /// <summary>
        /// Returns false to refuse the change while content is busy; otherwise it stores the target
        /// and rebuilds.
        /// </summary>
        private bool OnChangeHeaderTarget(Target target)
        {
            bool changed = !_contentBusy;

            if (!_contentBusy)
            {
                this.target = target;
                StartCoroutine(UpdateButtons());
            }

            return changed;
        }

        /// <summary>
        /// A state change made while busy is ignored and the current filter is kept.
        /// </summary>
        private void OnChangeApplicationsState(ApplicationState applicationState)
        {
            if (!_contentBusy)
            {
                _applicationState = applicationState;
                StartCoroutine(UpdateButtons());
            }
        }

        /// <summary>
        /// Only APP entries are handled: the launch is broadcast with the current target, the
        /// launcher may quit when the auto-close option is on, and the fade canvas shows the
        /// application's name.
        /// </summary>
        private void OnAppLaunched(ApplicationCustomData.Entry applicationCustomDataEntry)
        {
            if (applicationCustomDataEntry.type == Manifest.Data.Type.APP)
            {
                NotifyManager.SendMessage(this, "app_started", applicationCustomDataEntry.reference, target);

                if (LauncherOptionsSettings.autoCloseLauncher)
                {
                    NotifyManager.instance.Quit();
                }

                _appFadeCanvas.ShowElement();
                _appFadeText.text = string.Format(
                    "L'application <b><color=#00A2FF>{0}</color></b> est en cours d'utilisation ou de lancement. Il se peut que cette dernière se soit lancée en arrière-plan ou mette quelques secondes à démarrer. Auquel cas, faites <b>ALT+TAB</b> pour l'afficher.\nPour pouvoir utiliser e-space ZALRAZO, fermez l'application en cours d'utilisation.",
                    applicationCustomDataEntry.name);
                UIStretchToParent.PropagateToChildren(_appFadeCanvas.transform, null);
            }
        }

        /// <summary>
        /// Kills only the first pooled button's running process and stops there.
        /// </summary>
        public void OnClickAppFadeQuit()
        {
            for (int i = 0; i < _cachedButtons.Count; i++)
            {
                if (_cachedButtons[i].currentAppProcess != null)
                {
                    _cachedButtons[i].currentAppProcess.Kill();
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the fade canvas only for APP entries, matching what OnAppLaunched shows.
        /// </summary>
        private void OnAppExited(ApplicationCustomData.Entry applicationCustomDataEntry)
        {
            if (applicationCustomDataEntry.type == Manifest.Data.Type.APP)
            {
                NotifyManager.SendMessage(this, "app_exited", applicationCustomDataEntry.reference, target);
                _appFadeCanvas.HideElement();
            }
        }

        /// <summary>
        /// Asks for confirmation first; only the yes answer reaches OnValidateDownloadAll.
        /// </summary>
        private void OnClickDownloadAllApps()
        {
            LauncherMessageBox.instance.Show("Téléchargement des applications", "Voulez-vous poursuivre ?",
                "Cette action aura pour effet de démarrer le téléchargement de toutes les applications non-installées possédant une licence valide pour le système actuellement sélectionné.",
                OnValidateDownloadAll, null, "Oui", "Non");
        }

        private void OnValidateDownloadAll()
        {
            StartCoroutine(InstallAllLicenses());
        }

        /// <summary>
        /// Unlike OnClickAppFadeQuit, this brings every button's running process window forward,
        /// not just the first.
        /// </summary>
        public void OnClickAPPFadePopup()
        {
            for (int i = 0; i < _cachedButtons.Count; i++)
            {
                if (_cachedButtons[i] != null && _cachedButtons[i].currentAppProcess != null)
                {
                    LauncherStatic.SwitchToThisWindow(_cachedButtons[i].currentAppProcess.Handle, true);
                }
            }
        }

        public void OnClickFocusPopup()
        {
            _focusPopup.HideElement();
        }

        /// <summary>
        /// Resets the scrollbar and makes buttons glow when their entry carries the "systemVideo"
        /// tag, using the shared launcher colour.
        /// </summary>
        internal void GoToVideosGrid()
        {
            GetComponent<ManualScrollRect>().verticalScrollbar.value = 0f;

            for (int i = 0; i < _cachedButtons.Count; i++)
            {
                if (_cachedButtons[i].currentApplicationEntryBase.tags.Any(x => x.tag == "systemVideo"))
                {
                    _cachedButtons[i].DoGlowEffect(__ZALRAZO_COLOR, 0.5f, Ease.OutBounce, Ease.InBounce, 5);
                }
            }
        }

        /// <summary>
        /// Asks listeners to send their data to the server before the application quits.
        /// </summary>
        private void OnApplicationQuit()
        {
            NotifyManager.SendMessage(this, "send_to_server");
            Debug.LogFormat("Application Quit : TIME={0} FRAME={1}", Time.time, Time.frameCount);
        }
    }
}
