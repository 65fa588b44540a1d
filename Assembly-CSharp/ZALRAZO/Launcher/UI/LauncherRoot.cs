/*
 * Acts as the single root of the launcher UI. Awake claims a static singleton and hooks up the
 * scene loader. AsyncInit then runs the startup sequence as a coroutine, showing a loading text
 * before each stage. That sequence loads cursors, derives a session ID on a worker thread, loads
 * settings, checks connectivity, may download cached data into a file, and instantiates popup
 * prefabs into _popups. Update does nothing until asyncInitDone is set at the end of AsyncInit;
 * after that it drives the cave helper, a periodic connectivity check, and the header and main UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

using UnityEngine;
using UnityEngine.InputSystem;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.UI;

using ZALRAZO.Core.Events;
using ZALRAZO.Core.Utils.Network;

using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;

using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;

using Network = ZALRAZO.Core.Utils.Network.Network;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Launcher.UI
{
    [ZALRAZOCustomEditor]
    public class LauncherRoot : ZALRAZO.Core.Unity.AsyncInit.SimpleAsyncInitable
    {
        /// <summary>
        /// Returned as a string by OnGetProjectTag, which AsyncInit registers on
        /// OdooTicketMetaData.OnGetProjectTag.
        /// </summary>
        public const int LAUNCHER_PROJECT_ID = 998;

        #region -----  STATIC  -----
        /// <summary>
        /// Set by the LauncherRoot that passes the check in Awake and cleared in its OnDestroy;
        /// GetPopupFromType reads it statically.
        /// </summary>
        public static LauncherRoot instance { get; private set; }
        #endregion

        /// <summary>
        /// header, mainUI and modal stay null until AsyncInit has passed the data download, so
        /// Update touches them only once asyncInitDone is true.
        /// </summary>
        public LauncherHeader header { get; private set; }
        public LauncherMainUI mainUI { get; private set; }
        public ModalScreen modal { get; private set; }

        public float width { get { return (transform as RectTransform).sizeDelta.x; } }
        public override string asyncInitFamily { get { return LauncherAsyncInitFamiliesData.LAUNCHER_BASE_CORE; } }

        /// <summary>
        /// Filled only by SetupAllPopups, in creation order, which is the order GetPopupFromType
        /// scans.
        /// </summary>
        private List<UIWindow> _popups = new List<UIWindow>(20);
        /// <summary>
        /// Time.time at or after which Update starts the next connectivity check; the initial -1
        /// makes the first check run on the first frame after init.
        /// </summary>
        private float _nextInternetCheckupEvent = -1f;

        [SerializeField]
        private LauncherRootCave _launcherRootCave;

        /// <summary>
        /// Makes Update set Application.runInBackground to false once, on the first frame after
        /// initialisation, rather than every frame.
        /// </summary>
        private bool _runInBackgroundForced;
        /// <summary>
        /// True while the CheckInternetConnection coroutine runs, so Update never starts a second
        /// one in parallel.
        /// </summary>
        private bool _internetCheckupInProgress;
        /// <summary>
        /// Set before GetOdooData starts and cleared by it on every exit path, including
        /// exceptions; AsyncInit waits on it.
        /// </summary>
        private bool _waitToFetchOdoo;

        #region -----  EVENTS  -----
        public override void Awake()
        {
            // A second LauncherRoot that fails this check destroys its own GameObject instead, so
            // the setup below runs for one object only.
            if (IGameObjectHelper.IsDestroyed(instance))
            {
                instance = this;

                XREnvironment.applicationReference = "e-space ZALRAZO";

                // Loading screens get this object's parent as their canvas parent.
                AsyncSceneLoaderBase.masterInstance.GetCanvasParent += () => { return transform.parent; };
                (AsyncSceneLoaderBase.masterInstance as AsyncSceneLoader).SetupUsersReferences(null, null);
                AsyncSceneLoaderBase.masterInstance.FinalizeLoadingScreens(null);

                _launcherRootCave.Init(this);

                LicensesActivation.Reset();

                base.Awake();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public override IEnumerator AsyncInit()
        {
            LauncherStatic.UpdateLoadingTexts("Chargement des curseurs");
            CursorManager.Init();
            // Polls every frame until the cursor manager reports that it has finished loading.
            yield return new WaitUntil(() => { return CursorManager.loading == CursorManager.LoadingState.loaded; });

            Network.ClearNetworkLogFile();

            LauncherStatic.UpdateLoadingTexts("Initialisation des variables système");
            // Removing each handler before adding it keeps a single subscription if AsyncInit runs
            // again.
            OdooTicketMetaData.AppendSoftwareInfo -= OdooTicketXRPlayerData.AppendApplicationData;
            OdooTicketMetaData.AppendSoftwareInfo += OdooTicketXRPlayerData.AppendApplicationData;
            OdooTicketMetaData.OnGetProjectTag -= OnGetProjectTag;
            OdooTicketMetaData.OnGetProjectTag += OnGetProjectTag;
            LicensesActivation.cacheFolder = LauncherStatic.cacheFolder;

            LauncherStatic.UpdateLoadingTexts("Récupération de l'identifiant matériel");
            // The hardware ID is read on a separate thread so the coroutine keeps yielding frames;
            // the WaitUntil below polls sessionID, which GetHardwareIDAsync sets after hardwareID.
            Thread generateHardwareID = new Thread(() =>
            {
                GetHardwareIDAsync();
            });
            generateHardwareID.Start();

            yield return new WaitUntil(() => { return !string.IsNullOrEmpty(LauncherStatic.sessionID); });

            // Add the new session ID to the server logs
            NotifyManager.SendMessage(this, Statistics.StatisticsMessages.START_SESSION, LauncherStatic.sessionID);

            if (!Application.isEditor)
            {
                XREnvironment.loadedSettings.eSpaceZALRAZOInstallFolder = System.Environment.CurrentDirectory;
            }
            else
            {
                Debug.Log(System.Environment.CurrentDirectory);
            }

            LauncherSettingsFile.Load();
            (AsyncSceneLoaderBase.masterInstance as AsyncSceneLoader).loadingScreen.ShowLoadingButton("Mode hors-ligne", SwitchToOfflineMode);
            // While this check and the later steps run, the offline button registered just above
            // can call SwitchToOfflineMode, which sets skipInternetCheckWhenLoading and cancels
            // pending requests.
            yield return LauncherStatic.CheckInternetConnection();

            // Unzipped and other cached files are purged only when the connectivity check found a
            // connection.
            if (LauncherStatic.globalInternetState)
            {
                LauncherStatic.PurgeUnzippedAndOtherFiles();
            }

            yield return UserOdooLogin.StaticInit();
            GetComponent<UIStretchToParent>().Stretch();

            yield return null;

            // The download is skipped when the server is unreachable, offline mode was chosen, or
            // login left no client.
            if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading && UserOdooLogin.client != null)
            {
                _waitToFetchOdoo = true;
                GetOdooData();

                // GetOdooData is async void and cannot be yielded on, so this flag is the only
                // signal that it has finished, successfully or not.
                yield return new WaitUntil(() => { return !_waitToFetchOdoo; });
            }

            UIHighlightInformationPopupManager.collaborativeInstance.parentCanvas = GetComponent<Canvas>();
            header = GetComponentInChildren<LauncherHeader>();
            mainUI = GetComponentInChildren<LauncherMainUI>();
            modal = new ModalScreen(transform);

            yield return SetupAllPopups();

            // Cave-Specific Init (window occluders, cave manager reference, etc...)
            _launcherRootCave.AsyncInit();
            _launcherRootCave.CheckLastStartup(false);

            // Setting this last is what lets Update start driving the cave helper, the
            // connectivity checks, the header and the main UI.
            asyncInitDone = true;
        }

        public override void OnDestroy()
        {
            // Only the registered singleton cleans up; a duplicate destroyed in Awake goes
            // straight to the base call.
            if (instance == this)
            {
                Network.CancelAsync();
                UserOdooLogin.client?.CancelPendingRequests();
                LauncherSettingsFile.Save();
                instance = null;
                Network.ExportAllStatistics();
            }

            base.OnDestroy();
        }

        private void OnApplicationQuit()
        {
            NotifyManager.SendMessage(this, Statistics.StatisticsMessages.SEND_TO_SERVER);

            Debug.LogFormat("Application Quit : TIME={0} FRAME={1}", Time.time, Time.frameCount);
        }

        private void Update()
        {
            // While focus is lost, neither input nor any UI update is processed.
            if (!LauncherStatic.isFocusLost)
            {
                InputSystem.Update();
                UIUtils.ProcessTabFieldSwitch();

                // Call CursorManager, in case there is a custom cursor
                CursorManager.ProcessCursor();
                if (!AsyncInitializerManager.instance.needInit && asyncInitDone)
                {
                    if (!_runInBackgroundForced)
                    {
                        Application.runInBackground = false;
                        _runInBackgroundForced = true;
                    }

                    _launcherRootCave.Update();

                    // Because CheckInternetConnection schedules the next run 20 s after it
                    // finishes, checks repeat about every 20 s plus the duration of each check.
                    if (!_internetCheckupInProgress && Time.time >= _nextInternetCheckupEvent)
                    {
                        StartCoroutine(CheckInternetConnection());
                    }

                    header.DoUpdate();
                    mainUI.DoUpdate();
                }
            }
        }
        private string OnGetProjectTag() { return LAUNCHER_PROJECT_ID.ToString(); }
        #endregion

        #region -----  PUBLIC  -----

        /// <summary>
        /// Sets the flag that AsyncInit and GetOdooData read, cancels network and client requests,
        /// and hides the offline button if the loading screen still exists.
        /// </summary>
        internal static void SwitchToOfflineMode()
        {
            LauncherStatic.skipInternetCheckWhenLoading = true;
            Network.CancelAsync();
            UserOdooLogin.client?.CancelPendingRequests();
            if (!IGameObjectHelper.IsDestroyed((AsyncSceneLoaderBase.masterInstance as AsyncSceneLoader).loadingScreen))
            {
                (AsyncSceneLoaderBase.masterInstance as AsyncSceneLoader).loadingScreen.HideLoadingButton();
            }
        }
        /// <summary>
        /// Matches on the exact runtime type, so a popup whose class derives from T is not found;
        /// with no instance or no match, popup stays null when it is converted.
        /// </summary>
        public static T GetPopupFromType<T>()
        {
            object popup = null;

            Type typ = typeof(T);
            if (!IGameObjectHelper.IsDestroyed(instance))
            {
                for (int p = 0; p < instance._popups.Count; p++)
                {
                    if (instance._popups[p].GetType() == typ)
                    {
                        popup = instance._popups[p];
                        break;
                    }
                }
            }
            else
            {
                Debug.LogWarningFormat("Cannot get the popup of type {0} because the LauncherRoot instance is not setup", typ.Name);
            }

            return (T)Convert.ChangeType(popup, typeof(T));
        }
        /// <summary>
        /// Runs on the worker thread started by AsyncInit. The hash mixes the hardware ID with
        /// DateTime.Now.Ticks, so each launch on the same machine gets a different ID, written as
        /// upper-case hex padded to at least 8 digits.
        /// </summary>
        public static void GetHardwareIDAsync()
        {
            LauncherStatic.hardwareID = HardwareInformation.GetHardwareIdentifier();
            LauncherStatic.sessionID = HashFunctions.ComputeGenericHash(LauncherStatic.hardwareID, DateTime.Now.Ticks).ToString("X8");
        }

        #endregion

        #region -----  PRIVATE  -----
        private IEnumerator SetupAllPopups()
        {
            LauncherStatic.UpdateLoadingTexts("Création des interfaces");

            List<GameObject> popupPrefabs = new List<GameObject>(20);

            // Prefabs labelled launcherPopup and then the VideoPlayer prefab are gathered into one
            // list.
            yield return AddressablesUtils.LoadAllAddressablesWithLabel<GameObject>("launcherPopup", (result) =>
            {
                popupPrefabs.Add(result);
            });

            yield return AddressablesUtils.LoadAddressable<GameObject>("VideoPlayer", (result) =>
            {
                popupPrefabs.Add(result);
            });

            for (int p = 0; p < popupPrefabs.Count; p++)
            {
                UIWindow window;
                // Prefabs without a UIWindow are skipped without any message.
                if (popupPrefabs[p].TryGetComponent(out window))
                {
                    // Do not instantiate the popup if we're not in a Cave environment (for certains popups only)
                    if (XREnvironment.isCave || !popupPrefabs[p].TryGetComponent(out PopupBase popupBase) || !popupBase.isCave)
                    {
                        // The count includes skipped prefabs: with 5 prefabs, the third shows 3/5
                        // even if an earlier one was skipped.
                        LauncherStatic.UpdateLoadingTexts(string.Format("Création des interfaces... {0}/{1}", p + 1, popupPrefabs.Count));

                        GameObject o = Instantiate(popupPrefabs[p], transform);
                        o.transform.ResetLocal();

                        UIWindow uiWindow;
                        if (o.TryGetComponent(out uiWindow))
                        {
                            _popups.Add(uiWindow);
                        }

                        // Waits one frame per created popup, so instantiation is spread across
                        // frames.
                        yield return null;
                    }
                }
            }
        }

        // The Async part of Odoo Data loading
        private async void GetOdooData()
        {
            // Exceptions that escape the inner handlers, including a failed status code, land in
            // the outer catch, so _waitToFetchOdoo is cleared either way.
            try
            {
                LauncherStatic.UpdateLoadingTexts("Téléchargement des données de cache");

                string url = OdooLinks.manifestDataWithImages;
                Network.URLData data = new Network.URLData(url);
                Network.PrepareRequest(data);
                // The same empty JSON body is posted to both URLs.
                HttpContent content = new StringContent("{}", Encoding.UTF8, "application/json");

                HttpResponseMessage manifestDataResponse = null;
                try
                {
                    var source = Network.GetNewCancellationTokenSource();
                    manifestDataResponse = await UserOdooLogin.client.PostAsync(url, content, source.Token);
                    Network.ReleaseCancellationToken(source);
                }
                catch (Exception e)
                {
                    // After any failure of the first request, its error and timeout flag are
                    // stored and finalized, and a lighter request without images is tried.
                    LauncherStatic.UpdateLoadingTexts("Téléchargement des données de cache...\nErreur de réseau. Nouvelle tentative avec une requête plus légère");
                    Debug.LogException(e);
                    Debug.LogError("Attempting to load limited URL");

                    data.statistic.error = e.Message;
                    if (e is TimeoutException)
                    {
                        data.statistic.timeout = true;
                    }

                    Network.FinalizeOperation(data);

                    manifestDataResponse = null;

                    // The retry is skipped if the server has become unreachable or offline mode
                    // was chosen in the meantime.
                    if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                    {
                        url = OdooLinks.manifestDataWithoutImages;
                        data = new Network.URLData(url);

                        Network.PrepareRequest(data);
                        try
                        {
                            var source = Network.GetNewCancellationTokenSource();
                            manifestDataResponse = await UserOdooLogin.client.PostAsync(url, content);
                            Network.ReleaseCancellationToken(source);
                        }
                        catch (Exception eInner)
                        {
                            data.statistic.error = eInner.Message;
                            if (eInner is TimeoutException)
                            {
                                data.statistic.timeout = true;
                            }

                            manifestDataResponse = null;
                            Debug.LogException(eInner);
                        }
                    }
                }

                // Without a response, the last attempt's statistic is finalized here; with one, it
                // is finalized below, once the size is known.
                if (data.statistic.error != null || manifestDataResponse == null)
                {
                    Network.FinalizeOperation(data);
                }

                if (manifestDataResponse != null)
                {
                    // A non-success status throws into the outer catch, which clears the wait flag
                    // without writing the file.
                    manifestDataResponse.EnsureSuccessStatusCode();
                    LauncherStatic.UpdateLoadingTexts("Téléchargement des données de cache...OK...Récupération des résultats");

                    // A missing Content-Length header records a size of 0.
                    data.statistic.fileSize = manifestDataResponse.Content.Headers.ContentLength ?? 0;
                    Network.FinalizeOperation(data);

                    string responseBody = await manifestDataResponse.Content.ReadAsStringAsync();
                    LauncherStatic.UpdateLoadingTexts("Téléchargement des données de cache...OK...Récupération des résultats...OK");

                    // Overwrites applicationCustomDataFile with the raw response body.
                    await File.WriteAllTextAsync(LauncherStatic.applicationCustomDataFile, responseBody);
                    LauncherStatic.UpdateLoadingTexts("Téléchargement des données de cache...Terminé");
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
        /// The next check is scheduled 20 seconds after this one finishes, not after it starts.
        /// </summary>
        private IEnumerator CheckInternetConnection()
        {
            _internetCheckupInProgress = true;
            yield return LauncherStatic.CheckInternetConnection();
            _nextInternetCheckupEvent = Time.time + 20f;
            _internetCheckupInProgress = false;
        }
        #endregion
    }
}
