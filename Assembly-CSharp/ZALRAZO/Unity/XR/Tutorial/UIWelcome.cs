/*
 * Drives the welcome window for the active user: a greeting, a main screen with video, discovery
 * and collaboration buttons, and a video screen filled from a remote JSON list. AsyncInit wires
 * every button, fills the texts and starts the background video download. Only on the first run in
 * the process does it show the window and hide the classic main menu. Later runs hide the window
 * and leave DoUpdate to clear the user's main-menu flag once the async initializer manager has
 * finished. OnClickVideo and OnClickBack swap the two screens, and HideAndResumeGame is the common
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Diagnostics;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.Network;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR.Tutorial
{
    [ZALRAZOCustomEditor()]
    public class UIWelcome : UIWindow
    {
        public const string WELCOME_VR = "welcome_vr";
        public const string WELCOME_CLASSIC = "welcome_classic";
        public const string COLLAB_MODE = "collabMode";

        /// <summary>
        /// Static, so it outlives each instance: only the first AsyncInit in the process takes the
        /// show-on-start branch.
        /// </summary>
        private static bool _alreadyShown = false;

        /// <summary>
        /// Set when the window starts hidden; DoUpdate consumes it once to clear the user's
        /// main-menu flag after async initialisation ends.
        /// </summary>
        private bool _needMainMenuHide = false;

        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _title = null;

        [SerializeField, Required]
        private Button _backButton = null;

        [SerializeField, Required]
        private Button _exitButton = null;

        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _welcomeMessage = null;

        [SerializeField, Required]
        private GameObject _mainSelectionScreen = null;
        [SerializeField, Required]
        private Button _videoButton = null;
        [SerializeField, Required]
        private Button _discoveryModeButton = null;
        [SerializeField, Required]
        private Button _collabModeButton = null;
        [SerializeField, Required]
        private UISliderButton _enableLena = null;

        [SerializeField, Required]
        private GameObject _videoScreen = null;
        [SerializeField, Required]
        private Transform _videoButtonsContainer = null;
        [SerializeField, Required]
        private GameObject _videoDataPrefab = null;

        /// <summary>
        /// Holds only entries whose URL answered the reachability check and whose Init completed;
        /// its count decides whether the video button is shown.
        /// </summary>
        private readonly List<UIWelcomeItemData> _videoData = new();

        /// <summary>
        /// True while the video screen was opened through ShowVideos; it stops HideAndResumeGame
        /// from clearing the main-menu flag and is reset on every exit.
        /// </summary>
        private bool _displayingVideosFromSettings = false;

        public static UIWelcome instance
        {
            get; private set;
        }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

        /// <summary>
        /// Keeps a single live window: the first one to wake registers itself and runs the base
        /// setup, and any later one destroys its own GameObject without initialising.
        /// </summary>
        public override void Awake()
        {
            if (instance.IsDestroyed())
            {
                instance = this;
                base.Awake();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Clears the shared reference only when it points at this window, so a destroyed duplicate
        /// leaves the registered one in place.
        /// </summary>
        public override void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }

            base.OnDestroy();
        }

        public override IEnumerator AsyncInit()
        {
            yield return base.AsyncInit();

            // Marks the window as still initialising until the end of this method, where the flag
            // is set back to true.
            asyncInitDone = false;

            // Waits one frame before touching the UI.
            yield return null;

            _enableLena.SetValue(true, false);
            _enableLena.OnValueChanged += OnLenaValueChanged;

            UserManifest.Data data = (NotifyManager.instance.activeUser as UserBase).manifestData;

            (_title as ITextMeshProUGUI_Wrapper).text = $"Bienvenue {data.firstname} {data.lastname}";

            // The application name comes from the manifest file when it exists; otherwise a
            // generic welcome text without the name is used.
            Manifest.Data manifest = new();
            string path = XREnvironment.manifestFile;
            if (File.Exists(path))
            {
                manifest.Load(path);
                (_welcomeMessage as ITextMeshProUGUI_Wrapper).text = $"Bienvenue dans l'application \"<b>{manifest.applicationName}</b>\"\n\nTu peux ici consulter des ressources vidéos d'aide ou choisir de démarrer le mode découverte.";
            }
            else
            {
                (_welcomeMessage as ITextMeshProUGUI_Wrapper).text = "Bienvenue\n\nTu peux ici consulter des ressources vidéos d'aide ou choisir de démarrer le mode découverte.";
            }

            _videoButton.onClick.AddListener(OnClickVideo);

            // Both the discovery and collaboration handlers start dialogs on this panel, so
            // without it those buttons get no listener and are made non-interactable.
            UserHelpHUD hudHelp = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
            // The collaboration button is visible only when a collaborative user is assigned,
            // whatever the panel lookup returns.
            _collabModeButton.gameObject.SetActive(NotifyManager.isCollaborativeUserAssigned);

            if (hudHelp != null)
            {
                _discoveryModeButton.onClick.AddListener(OnClickDiscoveryMode);
                _collabModeButton.onClick.AddListener(OnClickCollabMode);
            }
            else
            {
                _discoveryModeButton.interactable = false;
                _collabModeButton.interactable = false;
            }

            _mainSelectionScreen.SetActive(true);
            _videoScreen.SetActive(false);
            _backButton.gameObject.SetActive(false);

            _backButton.onClick.AddListener(OnClickBack);
            _exitButton.onClick.AddListener(HideAndResumeGame);

            // Not awaited: the list is fetched in the background while this method continues, and
            // the video button stays disabled until that finishes.
            CreateVideoButtons();

            // First run: shows the window, marks the user as being in the main-menu view and hides
            // the classic main menu when that view exists.
            if (!_alreadyShown)
            {
                OnLenaValueChanged(true);
                NotifyManager.instance.activeUser.mainMenuView = true;
                Show();

                if (UIClassicView.instance.IsNotNull())
                {
                    UIClassicView.instance.mainMenu.Hide();
                }

                // The Python check is skipped on Android and WebGL; elsewhere, a missing
                // executable at the configured path brings up a yes/no box offering the download.
                if (!XREnvironment.isAndroidOrWebGLPlatform && !File.Exists(XREnvironment.pythonExePath))
                {
                    ZALRAZO.Unity.UI.MessageBox.instance.ShowMessageBox(
                        "L'outil Python permettant de générer les rapports d'activité n'est pas présent sur votre ordinateur. " +
                        "Il se peut que le chemin spécifié dans les options soit invalide, ou que l'outil ne soit pas installé.\n" +
                        "Voulez-vous télécharger et installer l'outil ?",
                        "Outils \"Python\" manquant", null, MessageBoxButtons.yesNo, OnPythonInstallPopupValidated);
                }

                RebuildLayoutAsync();
                _alreadyShown = true;
            }
            else
            {
                // Later runs start hidden; the main-menu flag is cleared in DoUpdate instead, once
                // the async initializer manager no longer needs init.
                Hide(false);

                _needMainMenuHide = true;
            }

            asyncInitDone = true;
        }

        private void OnPythonInstallPopupValidated(DialogResult result)
        {
            if (result == DialogResult.yes)
            {
                UnityEngine.Application.OpenURL(ZALRAZOPaths.pythonInstallLocation);
            }
        }

        /// <summary>
        /// Pushes the slider state to the static flag on UserHelpHUD; it is also called directly
        /// with true on the first show, and it always returns true.
        /// </summary>
        private bool OnLenaValueChanged(bool value)
        {
            UserHelpHUD.enableLena = value;

            return true;
        }

        /// <summary>
        /// Returns from the video screen to the main screen and restores the personal greeting that
        /// the video screen replaced.
        /// </summary>
        private void OnClickBack()
        {
            UserManifest.Data data = (NotifyManager.instance.activeUser as UserBase).manifestData;

            (_title as ITextMeshProUGUI_Wrapper).text = $"Bienvenue {data.firstname} {data.lastname}";

            _backButton.gameObject.SetActive(false);

            _videoScreen.SetActive(false);
            _mainSelectionScreen.SetActive(true);

            RebuildLayout();
        }

        /// <summary>
        /// Calls Show because it is also reached from ShowVideos while the window may be hidden.
        /// </summary>
        private void OnClickVideo()
        {
            (_title as ITextMeshProUGUI_Wrapper).text = "Tutoriels vidéo";

            _videoScreen.SetActive(true);
            _mainSelectionScreen.SetActive(false);
            _backButton.gameObject.SetActive(true);

            Show();
        }

        /// <summary>
        /// Picks the dialog by user type: Classic users get WELCOME_CLASSIC, every other type gets
        /// WELCOME_VR. The window closes only when StartDialog reports success, so a refused dialog
        /// leaves it open.
        /// </summary>
        private void OnClickDiscoveryMode()
        {
            UserHelpHUD hudHelp = UserHUD.instance.GetHUDPanel<UserHelpHUD>();

            string dialog = WELCOME_VR;
            if(NotifyManager.instance.activeUser.userType == UserType.Classic)
            {
                dialog = WELCOME_CLASSIC;
            }

            if (hudHelp.StartDialog(dialog))
            {
                HideAndResumeGame();
            }
        }

        /// <summary>
        /// Hides without going through HideAndResumeGame, so the main-menu flag and the ShowVideos
        /// flag are left as they are.
        /// </summary>
        private void OnClickCollabMode()
        {
            UserHUD.instance.GetHUDPanel<UserHelpHUD>().StartDialog(COLLAB_MODE);

            Hide(false);
        }

        /// <summary>
        /// Checks that the video list URL answers, downloads the list to a temporary JSON file and
        /// builds one item per kept entry of its videos array. The URL of each kept entry is
        /// checked in turn, one await after another, before its item is initialised.
        /// </summary>
        private async void CreateVideoButtons()
        {
            _videoButton.interactable = false;

            var videosURLData = new Network.URLData(ZALRAZOPaths.videoLinks);
            await Network.CheckForInternetConnectionTaskAsync(videosURLData, false);

            if (videosURLData.isReachable)
            {
                videosURLData = new Network.URLData(ZALRAZOPaths.videoLinks, RequestType.GET);
                string destination = PathEx.GetTempJSONFileName();

                await Network.GetFileTask(videosURLData, destination);

                if (File.Exists(destination))
                {
                    string content = File.ReadAllText(destination);
                    if (!string.IsNullOrEmpty(content))
                    {
                        JSONNode data = JSON.Parse(content);
                        JSONNode videosNode = data["videos"].AsArray;
                        for (int i = 0; i < videosNode.count; ++i)
                        {
                            JSONNode child = videosNode[i].AsObject;
                            string appRef = (string)child["appRef"];
                            // An entry is kept when its appRef matches the short product name
                            // ignoring case, or is empty; for example, an empty appRef lists the
                            // video in every application.
                            if (appRef.Equals(XREnvironment.shortProductName, StringComparison.OrdinalIgnoreCase) 
                                || string.IsNullOrEmpty(appRef))
                            {
                                // The item object is created under the container before its URL is
                                // checked.
                                GameObject createdGO = Instantiate(_videoDataPrefab, _videoButtonsContainer);
                                // The resource type is read as an integer and narrowed to a byte
                                // before the enum cast.
                                var newData = new UIWelcomeItemData(createdGO)
                                {
                                    name = (string)child["name"],
                                    resourceType = (ResourceType)(byte)child["type"].GetInt(),
                                    appRef = appRef,
                                    url = (string)child["url"],
                                    spriteUrl = (string)child["spriteUrl"],
                                    qrCodeUrl = (string)child["qrCodeUrl"],
                                    allowDownload = child["allowDownload"].AsBool
                                };

                                // Entries with an empty URL are not added; the others are added
                                // only when their URL answers and Init has completed.
                                if (!string.IsNullOrEmpty(newData.url))
                                {
                                    var urlData = new Network.URLData(newData.url);
                                    await Network.CheckForInternetConnectionTaskAsync(urlData, false);
                                    if (urlData.isReachable)
                                    {
                                        await newData.Init();
                                        _videoData.Add(newData);
                                    }
                                    else
                                    {
                                        Debug.LogErrorFormat("The video {0} doesn't have a valid url {1}", newData.name, newData.url);
                                    }
                                }
                            }
                        }

                        // Re-enabled only after a non-empty file was parsed, and then shown only
                        // when at least one video was kept; a missing or empty download leaves the
                        // button disabled.
                        _videoButton.interactable = true;
                        _videoButton.gameObject.SetActive(_videoData.Count > 0);

                        RebuildLayout();
                    }
                }
            }
            else
            {
                // An unreachable list is only logged, and the video button stays disabled.
                Debug.LogErrorFormat("Cannot reach the file {0}", ZALRAZOPaths.videoLinks);
            }
        }

        /// <summary>
        /// Opens the video screen on top of its sibling windows with the back button hidden, so the
        /// exit button is the only way out.
        /// </summary>
        internal void ShowVideos()
        {
            _displayingVideosFromSettings = true;
            transform.SetAsLastSibling();
            OnClickVideo();
            _backButton.gameObject.SetActive(false);

            RebuildLayoutAsync();
        }

        /// <summary>
        /// Hides the window and clears the user's main-menu flag only when a classic view exists
        /// and the screen was not opened through ShowVideos; the ShowVideos flag is reset in every
        /// case.
        /// </summary>
        private void HideAndResumeGame()
        {
            Hide(false);
            if (UIClassicView.instance.IsNotNull() && !_displayingVideosFromSettings)
            {
                NotifyManager.instance.activeUser.mainMenuView = false;
            }

            _displayingVideosFromSettings = false;
        }

        /// <summary>
        /// Waits until the async initializer manager exists and no longer needs init, then clears
        /// the main-menu flag at most once for a window that started hidden.
        /// </summary>
        public override void DoUpdate()
        {
            base.DoUpdate();

            if (AsyncInitializerManager.instance.IsNotNull() && !AsyncInitializerManager.instance.needInit)
            {
                if (_needMainMenuHide)
                {
                    _needMainMenuHide = false;

                    if (UIClassicView.instance.IsNotNull())
                    {
                        NotifyManager.instance.activeUser.mainMenuView = false;
                    }
                }
            }
        }
    }
}
