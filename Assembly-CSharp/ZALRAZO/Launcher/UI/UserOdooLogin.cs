/*
 * Popup that signs the user in through an embedded login view and keeps the header's login button
 * and user line in step with the session. StaticInit must run first: it points license lookups at
 * the data folder, loads the saved session asynchronously, waits for it and builds the shared
 * HttpClient. InternalInit then gives that client to the view and finalizes the loaded user, which
 * may set requestShow. LinkHeaderComponents wires the header controls, and DoUpdate acts each
 * frame on requestShow, internet state and the message timeout. A logged-in user who clicks the
 * header button gets the logout popup, whose confirmation runs OnStartLogout.
 */
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Utils.IO;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.UI.Interfaces;
using ZALRAZO.Odoo.License;
using ZALRAZO.Odoo;
using System.Diagnostics;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using UnityEngine.EventSystems;
using System.Net.Http;
using System.Collections;
using System;
using System.Threading;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Launcher.UI
{
    public class UserOdooLogin : PopupBase
    {
        #region inspector
        [SerializeField]
        private UIOdooLoginView _loginView = null;
        [SerializeField]
        [Core.Unity.Validator.Required]
        private Button _createAccountButton = null;
        [SerializeField]
        [Core.Unity.Validator.Required]
        private Button _closeButton = null;
        #endregion // inspector

        #region events / delegates
        /// <summary>
        /// Raised only after a successful login, once the popup has already been hidden.
        /// </summary>
        public event EmptyEvent OnUserLogged;
        #endregion // events / delegates

        #region fields
        private const string __LOGIN = "Se connecter";
        private const string __LOGOUT = "Se déconnecter";
        private const string __GUEST =  "Non connecté, mode invité";

        /// <summary>
        /// Static so that the async LoadSession can report progress to the wait in StaticInit;
        /// _loadedUser likewise carries the loaded session into this instance's InternalInit.
        /// </summary>
        private static bool _sessionLoading = false;
        private List<System.Threading.CancellationTokenSource> _cancellationTokensPool;

        /// <summary>
        /// Time.time deadline for clearing the view's state message. Any value at or below zero
        /// means no pending clear, and DoUpdate resets it to -1 after clearing.
        /// </summary>
        private float _fadeOutMessageEvent = -1f;

        private UIAdvancedButton _odooLoginButton;
        private ITextMeshProUGUI_Wrapper _odooLoginButtonText;
        private ITextMeshProUGUI_Wrapper _odooLoginUserText;
        private static OdooUser _loadedUser = null;
        #endregion // fields

        #region public
        public static UserOdooLogin instance { get; private set; }
        /// <summary>
        /// Reading true means the header login button is not interactable. With no button, or a
        /// destroyed one, it reads false and assignments are ignored. DoUpdate skips the
        /// online-state updates while it is true.
        /// </summary>
        public bool lockLoginButton
        {
            get
            {
                bool value = false;
                if (!IGameObjectHelper.IsComponentDestroyed( _odooLoginButton))
                {
                    value = !_odooLoginButton.interactable;
                }
                return value;
            }

            set
            {
                if (!IGameObjectHelper.IsComponentDestroyed(_odooLoginButton))
                {
                    _odooLoginButton.interactable = !value;
                }
            }
        }
        public UIAdvancedButton odooUserLicensesPortalButton { get; private set; }
        public bool autoActivateLicensesRequested { get; set; } = false;
        /// <summary>
        /// Null until the view holds a user; Show, the header texts, the licenses link and logout
        /// all branch on it.
        /// </summary>
        internal OdooUser currentUser => _loginView.currentUser;
        /// <summary>
        /// Set from the view's FinalizeLoadSession in InternalInit and consumed by DoUpdate, which
        /// either opens the popup once or drops the request.
        /// </summary>
        public bool requestShow { get; private set; } = false;
        #endregion // public

        #region static properties
        /// <summary>
        /// Created in StaticInit after the session has loaded and passed to the login view in
        /// InternalInit.
        /// </summary>
        public static HttpClient client { get; set; }
        #endregion // static properties

        #region override
        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.ODOO_LOGIN_UI;
        public override void Awake()
        {
            // Only a popup arriving while no live instance exists becomes the instance and runs
            // base.Awake; a duplicate destroys its own GameObject.
            if (IGameObjectHelper.IsDestroyed(instance))
            {
                instance = this;
                base.Awake();
            }
            else
                Destroy(gameObject);
        }
        protected override IEnumerator InternalInit()
        {
            // GetComponentInChildren also searches this GameObject, and only the first
            // EventTrigger found is removed.
            EventTrigger eventTrigger = GetComponentInChildren<EventTrigger>();
            if (eventTrigger != null)
                Destroy(eventTrigger);
            LauncherStatic.OnInternetStateChanged += InternetStateChanged;

            _loginView.Init(client, RebuildLayout);
            _loginView.LoginStarted += OnClickLogin;
            _loginView.LoginDone += OnLoginDone;

            // Reads _loadedUser and uses the client passed above, so StaticInit has to have
            // completed before this runs.
            requestShow = _loginView.FinalizeLoadSession(_loadedUser);
            UpdateOdooUserText();

            yield return null;
        }
        #endregion // override

        #region init
        // static init
        internal static IEnumerator StaticInit()
        {
            // setup path function to retreive the licence folder
            // to check if it exists
            LicensePaths.OnGetLicenseFolder += delegate
            {
                // The license folder resolves to Licenses under the application data folder, and
                // the settings are read again each time the delegate runs.
                return PathEx.CombinePaths(
                     XREnvironment.loadedSettings.applicationDataFolder,
                     "Licenses");
            };
            // LoadSession sets _sessionLoading to true before its first await, so the WaitUntil
            // that follows already sees the flag and resumes only once the user has been loaded.
            LicensesActivation.cacheFolder = LauncherStatic.cacheFolder;
            // load saved session
            LoadSession();
            // wait for the load session routine to end
            yield return new WaitUntil(() => { return !_sessionLoading; });
            // initialize client
            client = OdooRequests.GetHttpClient(OdooRequests.TIMEOUT, OdooRequests.DEFAULT_DATABASE, false, null);
        }
        #endregion // init

        #region methods
        /// <summary>
        /// Called with the header's button and user text; until then, UpdateOdooUserText has no
        /// user line to update. The final label is the logout constant only when no show is
        /// requested and a user is logged in. Every other case uses the login constant, and this
        /// overwrites whatever label UpdateOdooUserText set along the way.
        /// </summary>
        internal void LinkHeaderComponents(UIAdvancedButton odooLoginButton, ITextMeshProUGUI_Wrapper odooLoginText)
        {
            // setup login button
            _odooLoginButton = odooLoginButton;
            _odooLoginButtonText = _odooLoginButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            _odooLoginButton.OnClick += delegate { Show(); };

            // setup txt text
            _odooLoginUserText = odooLoginText;
            // The portal button is the component on the same object as the user text, and its
            // clicks open the licenses page.
            odooUserLicensesPortalButton = _odooLoginUserText.transform.GetComponent<UIAdvancedButton>();
            odooUserLicensesPortalButton.OnClick += delegate { OnClickMyLicenses(); };

            // update header text
            string text = __LOGIN;
            if (!requestShow)
            {
                if (_loginView.currentUser != null)
                {
                    if (_loginView.currentUser.isLogged)
                    {
                        text = __LOGOUT;
                        UpdateHeaderText();
                    }
                    else
                        UpdateOdooUserText();
                }
                else
                    UpdateOdooUserText();
            }
            else
            {
                UpdateOdooUserText();
                // Passing the true requestShow makes UpdateHeaderText do nothing, so the user text
                // comes only from the call above.
                UpdateHeaderText(requestShow);
            }
            // login button label
            if (!IGameObjectHelper.IsDestroyed(_odooLoginButtonText))
                _odooLoginButtonText.text = text;
            else
                Debug.LogWarning("The object _odooLoginButtonText is null");
        }

        #region show / hide
        /// <summary>
        /// A missing or logged-out user gets the login view with the close button enabled. A
        /// logged-in user gets the logout popup instead, and this popup stays hidden.
        /// </summary>
        public override void Show(bool rebuildLayout = true)
        {
            if (currentUser == null || !currentUser.isLogged)
            {
                _closeButton.interactable = true;

                _loginView.SetActive(true);
                base.Show(rebuildLayout);
            }
            else
            {
                logoutPopup.Show();
            }
        }

        /// <summary>
        /// Deactivates the login view before the base hide with the given result.
        /// </summary>
        public override void Hide(bool result = true)
        {
            _loginView.SetActive(false);
            base.Hide(result);
        }
        #endregion // show / hide

        #region methods
        #region buttons actions
        /// <summary>
        /// The close and create-account buttons stay disabled while the view logs in; OnLoginDone
        /// re-enables them only on failure.
        /// </summary>
        private void OnClickLogin()
        {
            _closeButton.interactable = false;
            _createAccountButton.interactable = false;

            RebuildLayout();
        }

        /// <summary>
        /// On success, the parameterless Hide runs, which sets the header label before hiding, and
        /// then subscribers are notified. On failure, the layout is rebuilt and the buttons become
        /// usable again.
        /// </summary>
        private void OnLoginDone(bool result)
        {
            // mettre a jour les deux textes
            UpdateOdooUserText();

            if (result)
            {
                Hide();

                OnUserLogged?.Invoke();
            }
            else
            {
                RebuildLayout();

                _closeButton.interactable = true;
                _createAccountButton.interactable = true;
            }
        }
        #endregion // buttons actions
        #region session
        /// <summary>
        /// Being async void, it cannot be awaited by its caller, so StaticInit polls
        /// _sessionLoading instead; the loaded user is kept in _loadedUser for InternalInit.
        /// </summary>
        private static async void LoadSession()
        {
            _sessionLoading = true;

            LauncherStatic.UpdateLoadingTexts("Chargement de la session utilisateur");
            _loadedUser = await UIOdooLoginView.LoadSession();

            _sessionLoading = false;
        }
        #endregion // session
        /// <summary>
        /// update text des "connecter en tant que ..." et du label du bouton de connexion
        /// </summary>
        private void UpdateOdooUserText()
        {
            // There are three states. A logged-in user shows the current name and enables the
            // portal button. A known but logged-out user shows the previous name. No user, or an
            // empty name, shows guest mode. The portal button is usable only in the first state.
            if (_odooLoginUserText != null)
            {
                if (currentUser != null && !string.IsNullOrEmpty(currentUser.name))
                {
                    if (currentUser.isLogged)
                    {
                        _odooLoginUserText.text = "Actuellement connecté en tant que " + currentUser.name;
                        odooUserLicensesPortalButton.interactable = true;
                    }
                    else
                    {
                        _odooLoginUserText.text = "Précédemment connecté en tant que " + currentUser.name;
                        odooUserLicensesPortalButton.interactable = false;
                    }
                }
                else
                {
                    _odooLoginUserText.text = __GUEST;
                    odooUserLicensesPortalButton.interactable = false;
                }
            }

            // logout
            string text = __LOGIN;
            // The label becomes the translated logout text, falling back to the constant, only for
            // a logged-in user; otherwise the untranslated login constant is used.
            if (_loginView.currentUser != null && _loginView.currentUser.isLogged)
                CultureManager.TryGetValue(LauncherCulture.GetButtonLangKey("logout"), out text, __LOGOUT);

            if (!IGameObjectHelper.IsDestroyed(_odooLoginButtonText))
                _odooLoginButtonText.text = text;
        }

        /// <summary>
        /// Nothing runs while focus is lost, including the base update.
        /// </summary>
        public override void DoUpdate()
        {
            if (LauncherStatic.isFocusLost)
                return;
            base.DoUpdate();
            
            // A pending show is dropped when the internet check is skipped, hiding the popup if it
            // is visible. Otherwise the popup opens once if hidden; if it is already visible, the
            // request stays set.
            if (requestShow)
            {
                if (LauncherStatic.skipInternetCheckWhenLoading)
                {
                    requestShow = false;
                    if (visible)
                        Hide();
                }
                else if (!visible)
                {
                    Show();
                    requestShow = false;
                }
            }

            // Both header buttons follow the global internet state, except while the login button
            // is locked.
            if (!lockLoginButton)
            {
                LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, _odooLoginButton);
                if (odooUserLicensesPortalButton != null)
                    LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, odooUserLicensesPortalButton);
            }

            // The login view is updated only while the popup is visible.
            if (visible)
                _loginView.Update();

            // Clears the view's message once the deadline has passed, unless the internet check is
            // skipped.
            if (!LauncherStatic.skipInternetCheckWhenLoading && _fadeOutMessageEvent > 0f && Time.time > _fadeOutMessageEvent)
            {
                _loginView.UpdateStateText(string.Empty);
                RebuildLayout();
                _fadeOutMessageEvent = -1f;
            }
        }

        private void InternetStateChanged()
        {
            // The header button's parent is shown only while the reachability flag is true.
            _odooLoginButton.transform.parent.gameObject.SetActive(LauncherStatic.isODOOReachable);
            // update account display and label
            UpdateOdooUserText();
        }
        #endregion // methods

        #region overrides
        /// <summary>
        /// Calls to Hide() with no arguments resolve here, because C# prefers an overload without
        /// optional parameters. When the server is reachable and the check is not skipped, it sets
        /// the login or logout label first. In every case it ends with Hide(true).
        /// </summary>
        public void Hide()
        {
            if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)// if there is internet connection
            {
                if (currentUser == null || !currentUser.isLogged)// if there is no user connected
                {
                    if (!IGameObjectHelper.IsDestroyed(_odooLoginButtonText))
                    {
                        CultureManager.TryGetValue(LauncherCulture.GetButtonLangKey("login"), out string text, __LOGIN);
                        _odooLoginButtonText.text = text;
                    }
                    // update account display and label
                    UpdateOdooUserText();
                }
                else // if there is an user connected, change the login button to a logout button
                {
                    if (!IGameObjectHelper.IsDestroyed(_odooLoginButtonText))
                    {
                        CultureManager.TryGetValue(LauncherCulture.GetButtonLangKey("logout"), out string text, __LOGOUT);
                        _odooLoginButtonText.text = text;
                    }
                }
            }
            Hide(true);
        }
        #endregion // overrides

        #region header
        /// <summary>
        /// True suppresses the refresh; false is the same as calling UpdateOdooUserText.
        /// </summary>
        private void UpdateHeaderText(bool hide = false)
        {
            if (!hide)
            {
                UpdateOdooUserText();
            }
        }
        #endregion // header

        #region My licenses
        private void OnClickMyLicenses()
        {
            OpenLicensesScreenInternal();
        }

        /// <summary>
        /// Opens the licenses page only for a logged-in user; UpdateOdooUserText also disables the
        /// portal button in every other state.
        /// </summary>
        private void OpenLicensesScreenInternal()
        {
            if (currentUser.isLogged)
            {
                UnityEngine.Application.OpenURL(OdooLinks.licensesPortal);
            }
        }
        #endregion // My licenses

        #region logout popup

        /// <summary>
        /// Fetched lazily from LauncherRoot when unset or destroyed, and each fetch subscribes
        /// OnStartLogout once on the newly fetched popup.
        /// </summary>
        internal LogoutPopup logoutPopup
        {
            get
            {
                if (IGameObjectHelper.IsDestroyed(_logoutPopup))
                {
                    _logoutPopup = LauncherRoot.GetPopupFromType<LogoutPopup>();
                    _logoutPopup.OnStartLogout += OnStartLogout;
                }
                return _logoutPopup;
            }
        }
        private LogoutPopup _logoutPopup;

        /// <summary>
        /// invoked by the logout popup to perform the logout
        /// </summary>
        private void OnStartLogout()
        {
            // The user is cleared first, so the text refresh at the end shows the logged-out or
            // guest state.
            currentUser.Clear();

            // Either the session file is deleted and the view reloads its credentials, with any
            // error only logged, or the cleared user is flushed to the saved session.
            if (logoutPopup.logoutDeleteCredentials)
            {
                try
                {
                    OdooLogin.DeleteSessionFile();
                    _loginView.LoadCredentials();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
                OdooLogin.FlushSavedSession(currentUser);

            UpdateOdooUserText();
        }
        #endregion // logout popup
        #endregion // methods
    }
}
