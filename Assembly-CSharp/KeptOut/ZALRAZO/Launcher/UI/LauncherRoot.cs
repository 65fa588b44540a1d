/*
 * Boots the launcher UI and runs its staged start-up. Awake loads settings, puts a multifacer data
 * file in place, sets up CAVE overlay cameras, tunes HTTP connection limits and registers with
 * AsyncInitializerManager, which later runs the AsyncInit coroutine. AsyncInit checks
 * connectivity, updates the proxy, computes hardware and session IDs on a worker thread, logs in,
 * prepares projectors and back screens in CAVE mode, then waits for GetOdooData to download the
 * manifest. Once asyncInitDone is set, Update handles per-frame UI and, in CAVE mode, a single
 * automatic warp. Update and CheckLastStartup share launchData.json, whose boot, warp and app
 * timestamps decide whether warping or a restart happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using ZALRAZO.Encryption;
using ZALRAZO.Launcher.Cave;
using ZALRAZO.Launcher.Cave.Warping;
using ZALRAZO.Launcher.Download;
using ZALRAZO.Launcher.License;
using ZALRAZO.Launcher.UI.Settings;
using ZALRAZO.License;
using ZALRAZO.PJLink.Commands;
using ZALRAZO.Unity;
using ZALRAZO.Unity.License;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Stereo;
using ZALRAZO.Unity.XR.Tutorial;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Cache;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.Logs;
using ZALRAZO.Utils.Network;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Application = UnityEngine.Application;
using GameObject = UnityEngine.GameObject;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;
using LogType = UnityEngine.LogType;
using Object = UnityEngine.Object;
using Screen = UnityEngine.Device.Screen;
using StringContent = System.Net.Http.StringContent;
using Toggle = UnityEngine.UI.Toggle;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Update does no work until asyncInitDone is set at the very end of AsyncInit and the
    /// initializer manager no longer needs initialisation.
    /// </summary>
    public class LauncherRoot : MonoBehaviour, IAsyncInitable
    {
        #region Variables

        [SerializeField] [Required] private Camera _camera;

        private CollaborativeUser _collaborativeUser;

        [SerializeField] [Required] private PJLink _pjLink;

        [SerializeField] [Required] private PJLegacy _pjLegacy;

        [SerializeField] [Required] private Warping _warping;

        [SerializeField] [Required] private Projectors _projectors;

        [SerializeField] [Required] private LauncherHomographyScreen _launcherHomographyScreen;

        /// <summary>
        /// Set once the automatic warp has been attempted, has succeeded or failed, or was skipped
        /// with a modifier key, so Update tries it at most once per session.
        /// </summary>
        private bool _warpDone;

        [SerializeField] [Required] private GameObject _caveBackScreenBlue;
        [SerializeField] [Required] private GameObject _caveBackScreenWhite;

        [SerializeField] [Required] private GameObject _multifacerPrefab;


        /// <summary>
        /// Lets Update turn Application.runInBackground off only on the first frame after
        /// initialisation, so later changes made elsewhere are not overridden.
        /// </summary>
        private bool _runInBackgroundForced;

        /// <summary>
        /// Handshake between AsyncInit and the async GetOdooData. It is set true before the call,
        /// and GetOdooData clears it on every path, exceptions included, so the coroutine's
        /// WaitUntil can resume.
        /// </summary>
        private bool _waitToFetchOdoo;

        #endregion Variables

        #region Sync

        public string asyncInitFamily => "500_LOADING_SETTINGS";
        public bool asyncInitDone { get; private set; }

        #endregion Sync

        #region MonoBehaviour

        /// <summary>
        /// Order matters here. CheckMultifacerFile runs before SetupCaveOverlayCameras, so a
        /// fallback multifacer.json is already in place when MultiFacer.LoadType is called.
        /// Registration comes last, after the loading screens and user references are set up.
        /// </summary>
        public void Awake()
        {
            LauncherOptionsSettings.Load();
            LauncherHomographyScreen.CheckHomographyFile();
            CheckMultifacerFile();

            XREnvironment.IsCAVE(); // just to call the static constructor
            SetupCaveOverlayCameras();
            XREnvironment.applicationReference = "e-space ZALRAZO";
            // The delegate is evaluated whenever the loader asks for a canvas parent, so it always
            // returns this object's current parent transform.
            AsyncSceneLoader.masterInstance.getCanvasParent = () => transform.parent;
            (AsyncSceneLoader.masterInstance as AsyncSceneLoader).SetupUsersReferences(); // update all the associated users
            AsyncSceneLoader.masterInstance.FinalizeLoadingScreens(); // show all relevant screens and hide all relevant values
            // Allows up to 10 concurrent connections to each of these two hosts and no limit
            // elsewhere. An idle time of 0 ms lets idle service points be released immediately
            // instead of kept alive.
            ServicePointManager.FindServicePoint(new Uri("https://erp.vendor.example")).ConnectionLimit = 10;
            ServicePointManager.FindServicePoint(new Uri("https://support.vendor.example")).ConnectionLimit = 10;
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            ServicePointManager.MaxServicePoints = int.MaxValue;
            ServicePointManager.MaxServicePointIdleTime = 0;
            LicensesActivation.Reset();
            // From here on, AsyncInitializerManager drives AsyncInit. The French string is the
            // loading label shown for this step.
            AsyncInitializerManager.Register(this, true, "Chargement des paramètres");
        }

        public void OnDestroy()
        {
            // If the component is destroyed while a proxy test is still running, the Proxy
            // registry value is overwritten with an empty string, so the proxy under test does not
            // stay stored.
            if (LauncherStatic.isProxyTestInProgress)
            {
                Registry.WriteToRegistry("Network", "Proxy", string.Empty);
            }

            // Network statistics are exported before unregistering from the initializer manager.
            Network.ExportAllStatistics();
            AsyncInitializerManager.Unregister(this);
        }

        private void Update()
        {
            if (!AsyncInitializerManager.instance.needInit && asyncInitDone)
            {
                if (!_runInBackgroundForced)
                {
                    Application.runInBackground = false;
                    _runInBackgroundForced = true;
                }

                UIExtensions.ProcessTabFieldSwitch();
                // Outside a CAVE, when the collaborative user exists but is inactive,
                // collaborativeView is re-enabled on the active user every frame.
                if (!XREnvironment.isCave)
                {
                    if (!IGameObjectHelper.IsDestroyed(_collaborativeUser) && !IGameObjectHelper.IsDestroyed(NotifyManager.instance.activeUser) &&
                        _collaborativeUser.active == false)
                    {
                        NotifyManager.instance.activeUser.collaborativeView = true;
                    }
                }
                else
                {
                    // The half-second delay after level load leaves room for a modifier key.
                    // Holding left Shift, Alt or Ctrl at that moment cancels the automatic warp
                    // for the whole session.
                    if (!_warpDone && Time.timeSinceLevelLoad > .5f)
                    {
                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftControl))
                        {
                            _warpDone = true;
                        }
                        else
                        {
                            // If the checkbox is off or the projectors are not ready, _warpDone
                            // stays false and the check runs again on the next frame.
                            if (_launcherHomographyScreen.autoWarpCheckbox.isOn && IsAllProjectorsOn())
                            {
                                // launchData.json is a relative path, so it resolves against the
                                // working directory. Its values are DateTime ticks. If the file is
                                // missing or the boot is not newer than the last warp, nothing is
                                // set and the file is checked again next frame.
                                if (File.Exists("launchData.json"))
                                {
                                    var node = JSONNode.Parse(File.ReadAllText("launchData.json"));
                                    var lastWarpDateTime = new DateTime(node["lastWarpDateTime"].GetLong());
                                    var lastBootTime = new DateTime(node["lastBootTime"].GetLong());
                                    // Warps once per boot. With lastBootTime = 100 ticks and
                                    // lastWarpDateTime = 90, the warp runs. After success,
                                    // lastWarpDateTime becomes Now, which is later than the boot,
                                    // so launches before the next reboot skip it.
                                    if (lastBootTime.CompareTo(lastWarpDateTime) > 0)
                                    {
                                        string debuglogmessage = "Starting warping...";
                                        var value = _warping.Warp();
                                        // Warp returns a non-negative value on success; a negative
                                        // value is an error that Warping.GetErrorCode turns into a
                                        // Warper.ErrorCode.
                                        if (value >= 0)
                                        {
                                            debuglogmessage += $"warp done with result={value}";
                                            // Called with the default doRestart = true, so a
                                            // successful warp can lead into the restart prompt
                                            // when the app timestamp is older than the boot.
                                            CheckLastStartup();
                                            _warpDone = true;
                                            lastWarpDateTime = DateTime.Now;
                                            node["lastWarpDateTime"].AsLong = lastWarpDateTime.Ticks;
                                            File.WriteAllText("launchData.json", node.ToString(JSONFormat.PrettyPrint));
                                        }
                                        else
                                        {
                                            // On failure the stored warp time is not updated, so
                                            // the next launch after the same boot tries again.
                                            // _warpDone still blocks retries in this session.
                                            var code = Warping.GetErrorCode(value);
                                            string errorMessage = $"Code d'erreur : <b>{code.ToString()}</b>\n";
                                            if (code == Warper.ErrorCode.NVAPI_ACCESS_DENIED)
                                            {
                                                errorMessage += "Le pilote NVidia n'est pas accessible, il s'agit d'un problème lié à Windows. Veuillez redémarrer ou éteindre puis rallumer l'ordinateur.";
                                            }

                                            LauncherMessageBox.instance.Show("Calibration des écrans",
                                                "La calibration des écrans (<i>warp</i>) ne s'est pas effectué correctement, pour des raisons de sécurité, la calibration automatique a été désactivé pour cette session. Si vous souhaitez lancer le processus de calibration, vous pouvez le faire depuis les options , puis dans le menu homographie.",
                                                errorMessage, closeTxt: "Fermer");
                                            _warpDone = true;
                                            debuglogmessage += $"warping failed with error code {value} ({Warping.GetErrorCode(value).ToString()})";
                                        }

                                        // A single log line records both the start and the outcome
                                        // of the warp.
                                        Debug.Log(debuglogmessage);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread started by AsyncInit. hardwareID is assigned before sessionID,
        /// and AsyncInit resumes as soon as sessionID is non-empty, so this order keeps hardwareID
        /// ready first.
        /// </summary>
        public static void GetHardwareIDAsync()
        {
            var dt = DateTime.Now;

            bool dongle = false;
            LauncherStatic.hardwareID = LicenseBase.GetHardwareIdentifier(ref dongle);
            // The hash mixes the hardware ID, the dongle flag and the current ticks, so the
            // session ID changes on every launch. "X8" formats it as at least eight uppercase hex
            // digits.
            LauncherStatic.sessionID = HashFunctions
                                       .ComputeGenericHash(LauncherStatic.hardwareID, dongle, DateTime.Now.Ticks).ToString("X8");
            Debug.LogFormat("Hardware ID [{1} DONGLE={2}] fetched in {0} seconds",
                (DateTime.Now - dt).TotalSeconds, LauncherStatic.hardwareID, dongle);
        }

        /// <summary>
        /// Steps run in sequence across frames: connectivity and proxy, hardware and session IDs,
        /// login, environment setup, manifest download, then the startup check. asyncInitDone is
        /// set only at the end.
        /// </summary>
        public IEnumerator AsyncInit()
        {
            Network.ClearNetworkLogFile();
            NotifyManager.SendMessage(this, "set_cache_folder", LauncherStatic.cacheFolder);
            LauncherOptionsSettings.OptionsChanged();
            NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", "Chargement du proxy");
            // The reachability of the support host decides the proxy update: the second argument
            // is true when the direct request could not reach it.
            var testUrl = new Network.URLData("https://support.vendor.example", RequestType.Get);
            Network.CheckForInternetConnectionTaskAsync(testUrl);
            yield return testUrl.WaitForValidation();
            yield return Proxy.UpdateWebProxyCoroutine(true, !testUrl.isReachable);
            NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", "Initialisation des variables système");
            LicensesActivation.cacheFolder = LauncherStatic.cacheFolder;

            NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", "Récupération de l'identifiant matériel");
            new Thread(delegate () { GetHardwareIDAsync(); }).Start();
            // WaitUntil polls each frame until the worker thread has written the session ID.
            yield return new WaitUntil(() => !String.IsNullOrEmpty(LauncherStatic.sessionID));
            NotifyManager.SendMessage(this, "start_session", LauncherStatic.sessionID);
            yield return null;
            NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", "Connexion au réseau");

            yield return UserOdooLogin.instance.Init();
            // Purging only happens when LauncherStatic.globalInternetState is true after the login
            // step.
            if (LauncherStatic.globalInternetState)
            {
                LauncherStatic.PurgeUnzippedAndOtherFiles();
            }

            if (UITutorial.instance != null)
            {
                UITutorial.instance.alwaysHide = true;
            }

            if (NotifyManager.instance.activeUser is CaveUser)
            {
                (NotifyManager.instance.activeUser as CaveUser).multiFacer.stereo = false;
            }

            DownloadManager.isCave = XREnvironment.isCave;

            GetComponent<UIStretchToParent>().Stretch();

            // Both projector controllers start disabled and are re-enabled only in CAVE mode.
            _pjLink.enabled = false;
            _pjLegacy.enabled = false;

            if (XREnvironment.isCave)
            {
                _pjLink.enabled = true;
                _pjLink.ready = true;
                _pjLegacy.enabled = true;
                ProjectionScreen[] projectionScreens;
                // Screens come from the active user's hierarchy. If that user is destroyed, they
                // come from a fresh instance of the multifacer prefab instead.
                if (!NotifyManager.instance.activeUser.IsDestroyed())
                {
                    projectionScreens = NotifyManager.instance.activeUser.transform.GetComponentsInChildren<ProjectionScreen>(true);
                }
                else
                {
                    var tmpMultifacerPrefab = Instantiate(_multifacerPrefab);
                    projectionScreens = tmpMultifacerPrefab.GetComponentsInChildren<ProjectionScreen>(true);
                }

                if (projectionScreens != null)
                {
                    // Each projection screen gets one back-screen child, blue for the screen named
                    // "Front" and white for every other.
                    for (int screenId = 0; screenId < projectionScreens.Length; screenId++)
                    {                    
                        GameObject pb = null;
                        if(projectionScreens[screenId].name == "Front") // Front the Blue one since the image is blurred
                        {
                            pb = Instantiate(_caveBackScreenBlue );
                        }
                        else
                        {
                            pb = Instantiate(_caveBackScreenWhite);
                        }

                        pb.transform.SetParentResetLocals(projectionScreens[screenId].transform);
                    }                    
                }
            }

            // Sets the handshake flag before starting the async download, then waits for
            // GetOdooData to clear it.
            yield return null;
            _waitToFetchOdoo = true;
            GetOdooData(); // wait for results
            yield return new WaitUntil(() => !_waitToFetchOdoo);

            NotifyManager.SendMessage(null, "loading_hide_button");
            UIHighlightInformationPopupManager.collaborativeInstance.parentCanvas = GetComponent<Canvas>();

            // With doRestart false, the external process still runs and launchData.json is read,
            // but no restart is requested and lastAppDateTime is left unchanged.
            CheckLastStartup(false);

            asyncInitDone = true;
        }

        #endregion MonoBehaviour

        #region Functions

        /// <summary>
        /// Has an effect only in CAVE mode. Overlay cameras whose ID is at or above displayCount
        /// are deactivated, and the rest receive the settings. When no settings load, Cave7
        /// defaults are used.
        /// </summary>
        private void SetupCaveOverlayCameras()
        {
            if (XREnvironment.isCave)
            {
                OverlayCaveScreen.instances = new List<OverlayCaveScreen>(6);
                var overlayCameras = Instantiate(Pool<GameObject>.Get("CaveOverlayCamera", typeof(PrefabPool)), _camera.transform.parent).GetComponentsInChildren<OverlayCaveScreen>(); // cave setup overlay
                MultiFacer.Type type;
                MultiFacer.CaveSettings caveSettings;
                MultiFacer.LoadType(out type, out caveSettings);
                if (caveSettings == null)
                {
                    caveSettings = new MultiFacer.CaveSettings();
                    caveSettings.Sync(MultiFacer.Type.Cave7);
                }

                for (int j = 0; j < overlayCameras.Length; j++)
                {
                    if (overlayCameras[j].ID >= caveSettings.displayCount)
                    {
                        overlayCameras[j].SetActive(false);
                    }
                    else
                    {
                        overlayCameras[j].Init(caveSettings);
                    }
                }

                // The main camera takes the leftmost 1/displayCount of the window. For example,
                // with displayCount = 5 it covers x from 0 to 0.2 at full height.
                _camera.rect = new Rect(0, 0, 1f / caveSettings.displayCount, 1);
                _camera.Render(); // render once to insure that we see the window
            }
        }

        /// <summary>
        /// Shows a box whose button calls DoRestart, then calls DoRestart after 20 seconds in any
        /// case.
        /// </summary>
        private IEnumerator RequestRestart()
        {
            LauncherMessageBox.instance.Show("Redémarrage requis", "Suite à l'allumage des projecteurs, un redémarrage de l'e-space ZALRAZO est requis.",
                                             "e-space ZALRAZO doit charger le contexte 3D, l'application va redémarrer dans 20 secondes.", DoRestart,
                                             positiveBtnTxt: "Redémarrer maintenant");
            yield return new WaitForSeconds(20);
            DoRestart();
        }

        /// <summary>
        /// Starts the process at lastLaunchProcessPath, relative to the executable folder, with the
        /// argument "RESTART". It then sets bypassCacheDownload and quits this application.
        /// </summary>
        private void DoRestart()
        {
            string fname = PathEx.Normalize(Path.Combine(XREnvironment.appExePath, LauncherStatic.lastLaunchProcessPath));
            Process.Start(new ProcessStartInfo
                                      {
                                          Arguments = "RESTART",
                                          FileName = fname,
                                          CreateNoWindow = true,
                                          WindowStyle = ProcessWindowStyle.Normal,
                                          UseShellExecute = false,
                                          ErrorDialog = false,
                                          RedirectStandardOutput = true,
                                          RedirectStandardError = true
                                      });
            LauncherStatic.bypassCacheDownload = true;
            NotifyManager.instance.Quit();
        }

        /// <summary>
        /// First posts an empty JSON object to the Images manifest endpoint, and only when the
        /// server is marked reachable and offline mode is not chosen. Any exception, including
        /// cancellation, leads to one retry against the lighter Manifest endpoint without a
        /// cancellation token, unless offline mode has been chosen by then.
        /// </summary>
        private async void GetOdooData()
        {
            try
            {
                NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", "Téléchargement des données de cache");
                string url = "https://erp.vendor.example/api/launcher/v1/Manifest/Images";
                var urlData = new Network.URLData(url, RequestType.Post);
                Network.PrepareRequest(urlData, RequestType.Post);
                HttpContent content = new StringContent("{}", Encoding.UTF8, "application/json");

                HttpResponseMessage manifestDataResponse = null;

                try
                {
                   if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                   {
                        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                        // Clicking "Mode hors ligne" sets the skip flag, cancels the token and the
                        // client's pending requests, and hides the button. Because the flag is set
                        // before the catch runs, the fallback request is not attempted.
                        EmptyEvent onSkip = () =>
                                            {
                                                LauncherStatic.skipInternetCheckWhenLoading = true;
                                                cancellationTokenSource.Cancel();
                                                SoftwareLicenseApi.client.CancelPendingRequests();
                                                NotifyManager.SendMessage(null, "loading_hide_button");
                                            };
                        NotifyManager.SendMessage(null, "loading_show_button", "Mode hors ligne",
                                                  onSkip);
                        // Creates the shared HTTP client with the configured timeout if none
                        // exists yet.
                        if (SoftwareLicenseApi.client == null)
                        {
                            SoftwareLicenseApi.GetHttpClient(LauncherOptionsSettings.httpTimeout, false);
                        }

                        if (SoftwareLicenseApi.client != null && cancellationTokenSource != null)
                        {
                            manifestDataResponse =
                                await SoftwareLicenseApi.client.PostAsync(url, content, cancellationTokenSource.Token);
                        }
                   }
                }
                catch (Exception e)
                {
                    NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT",
                                              "Téléchargement des données de cache...\nErreur de réseau. Nouvelle tentative avec une requête plus légère");
                    Debug.LogException(e);
                    Debug.LogError("Attempting to load limited URL");
                    urlData.statistic.error = e.Message;
                    if (e is TimeoutException)
                    {
                        urlData.statistic.timeout = true;
                    }

                    Network.FinalizeOperation(urlData);
                    manifestDataResponse = null;

                    if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                    {
                        url = "https://erp.vendor.example/api/launcher/v1/Manifest";
                        urlData = new Network.URLData(url, RequestType.Post);
                        Network.PrepareRequest(urlData, RequestType.Post);

                        try
                        {
                           manifestDataResponse = await SoftwareLicenseApi.client.PostAsync("https://erp.vendor.example/api/launcher/v1/Manifest", content);
                        }
                        catch (Exception ex)
                        {
                            urlData.statistic.error = ex.Message;
                            if (ex is TimeoutException)
                            {
                                urlData.statistic.timeout = true;
                            }

                            Debug.LogException(ex);
                        }
                    }
                }

                // Failure paths finalize the statistic here. The success path finalizes it after
                // recording the response size.
                if (urlData.statistic.error != null || manifestDataResponse == null)
                {
                    Network.FinalizeOperation(urlData);
                }

                NotifyManager.SendMessage(null, "loading_hide_button");

                if (manifestDataResponse != null)
                {
                    // EnsureSuccessStatusCode throws on a non-success status. The outer catch then
                    // clears the flag and logs, and no file is written.
                    manifestDataResponse.EnsureSuccessStatusCode();
                    NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT",
                                              "Téléchargement des données de cache...OK...Récupération des résultats");
                    urlData.statistic.fileSize = manifestDataResponse.Content.Headers.ContentLength.GetValueOrDefault();
                    Network.FinalizeOperation(urlData);
                    string manifestData = await manifestDataResponse.Content.ReadAsStringAsync();
                    NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT",
                                              "Téléchargement des données de cache...OK...Récupération des résultats...OK");
                    // The response body is written to applicationCustomDataFile, replacing what
                    // was there.
                    await File.WriteAllTextAsync(LauncherStatic.applicationCustomDataFile, manifestData);
                    NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", "Téléchargement des données de cache...Terminé");
                }

                _waitToFetchOdoo = false;
            }
            catch (Exception e)
            {
                _waitToFetchOdoo = false;
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Returns true when every projector reports On or every projector reports WarmingOut, and
        /// false when the component or its list is missing. An empty list also returns true,
        /// because the loop never runs and allHasWarmingOut stays true.
        /// </summary>
        private bool IsAllProjectorsOn()
        {
            bool result = true;
            if (_projectors != null && _projectors.projectors != null)
            {
                bool allHasWarmingOut = true;
                // Examples: [On, On] returns true; [On, Standby] returns false and stops at index
                // 1; [WarmingOut, On] returns false, because the second projector clears
                // allHasWarmingOut; [WarmingOut, WarmingOut] returns true.
                for (int i = 0; i < _projectors.projectors.Count; i++)
                {
                    if (_projectors.projectors[i].powerStatus != PowerCommand.PowerStatus.WarmingOut)
                    {
                        allHasWarmingOut = false;
                    }

                    if (_projectors.projectors[i].powerStatus != PowerCommand.PowerStatus.On)
                    {
                        result = false;
                        // The loop stops at the first projector that is not On, unless every
                        // projector so far was WarmingOut. allHasWarmingOut is therefore only still
                        // true when every projector was checked and each one was WarmingOut.
                        if (!allHasWarmingOut)
                        {
                            break;
                        }
                    }
                }

                if (allHasWarmingOut) // if all had WarmingOut than force it automatically since no change were returned since it was minimized
                {
                    result = true;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Runs the process at lastLaunchProcessPath with no arguments and logs its output. It then
        /// compares lastBootTime with lastAppDateTime in launchData.json. A restart is requested
        /// only when the boot is newer and doRestart is true.
        /// </summary>
        private void CheckLastStartup(bool doRestart=true)
        {
            string fname = PathEx.Normalize(Path.Combine(XREnvironment.appExePath, LauncherStatic.lastLaunchProcessPath));

            using (Process p = Process.Start(new ProcessStartInfo { FileName = fname, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Normal, UseShellExecute = false, ErrorDialog = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Stderr is read asynchronously while stdout is read to the end, so neither
                // redirected pipe can fill up and stall the child process before WaitForExit.
                var stderrorTask = p.StandardError.ReadToEndAsync();
                string stdout = p.StandardOutput.ReadToEnd();
                string stderror = stderrorTask.Result;
                p.WaitForExit();
                if (!string.IsNullOrEmpty(stdout))
                {
                    Debug.Log(stdout);
                }

                if (!string.IsNullOrEmpty(stderror))
                {
                    Debug.LogError(stderror);
                }

                string filePath = "launchData.json";
                if (File.Exists(filePath))
                {
                    try
                    {
                        var node = JSONNode.Parse(File.ReadAllText(filePath));
                        var lastAppDateTime = new DateTime(node["lastAppDateTime"].GetLong());
                        var lastBootTime = new DateTime(node["lastBootTime"].GetLong());
                        if (lastBootTime.CompareTo(lastAppDateTime) > 0)
                        {
                            // lastAppDateTime is stamped before the restart coroutine starts, so
                            // the restart is requested only once per boot.
                            if (doRestart)
                            {
                                lastAppDateTime = DateTime.Now;;
                                node["lastAppDateTime"].AsLong = lastAppDateTime.Ticks;
                                File.WriteAllText("launchData.json", node.ToString(JSONFormat.PrettyPrint));
                                StartCoroutine(RequestRestart());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        File.Delete(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Copies ZALRAZO/multifacer.json from the executable folder to the MultiFacer data path
        /// only when the data file is absent, so an existing file is never overwritten.
        /// </summary>
        private static void CheckMultifacerFile()
        {
            var filePath = MultiFacer.GetDataFilePath();
            if (!File.Exists(filePath))
            {
                var multiFacerFile = PathEx.Normalize(Path.Combine(XREnvironment.appExePath, "ZALRAZO/multifacer.json"));
                if (File.Exists(multiFacerFile))
                {
                    File.Copy(multiFacerFile, filePath);
                }
            }
        }



        #endregion Functions
    }
}
