/*
 * Runs the launcher's account popup, covering sign-in, sign-out and restoring a saved web session.
 * Init runs once: it awaits a first connectivity check, wires the header and logout buttons,
 * resolves the text components, then starts LoadSession, which reads saved session files, checks
 * the session with the server, and either marks currentUser as logged in or sets requestShow so
 * that Update opens the login form. Show picks the login form or the logout confirmation from
 * currentUser.isLogged. A successful OnClickLoginInternal saves the session to disk, can store
 * encrypted credentials, signs into GitLab, then fetches and activates licenses; logout clears
 * cookies, deactivates licenses and deletes license and session files. Update drives the
 * requestShow polling, a connectivity recheck every 20 seconds, Enter-key login and a timed hiding
 * of the status message.
 */
using ZALRAZO.Encryption;
using ZALRAZO.License;
using ZALRAZO.Launcher.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.License;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.JSON;
using DG.Tweening;
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using TextMeshProUGUI = ZALRAZO.Unity.ITextMeshProUGUI_Wrapper;
using TextMeshProInputField = ZALRAZO.Unity.ITextMeshProInputField_Wrapper;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Singleton popup reached through instance. Init must finish before Show, the button handlers
    /// or Update's timers do real work, because the wrapped text and input fields they use stay
    /// null until Init resolves them from the serialized transforms.
    /// </summary>
    public class UserOdooLogin : PopupBase
    {
        #region Constants, Fields and Properties

        private const string __LOGIN = "Se connecter";
        private const string __LOGOUT = "Se déconnecter";
        private const string __GUEST = "Invité";
        /// <summary>
        /// Registry keys for the encrypted login and password. Show prefills the form only when
        /// both exist; if only one exists, Show deletes both so they stay paired.
        /// </summary>
        private const string __LOGIN_KEY = "launcherOdooLogin";
        private const string __LOGIN_PASSWORD = "launcherOdooPassword";
        /// <summary>
        /// Passphrases passed to Encrypter. Encrypt in OnClickLoginInternal and Decrypt in Show
        /// must use the same passphrase for each value, or the prefill in Show falls into its catch
        /// and leaves the fields blank.
        /// </summary>
        private const string __PASS_PHRASE_LOGIN = "odooLoginCredentials";
        private const string __PASS_PHRASE_PASS = "odooPasswordCredentials";
        /// <summary>
        /// Shown in the simple error label whenever the server replies with a non-empty error
        /// object, both when a restored session is rejected in LoadSession and when a login is
        /// rejected.
        /// </summary>
        private const string __LOGIN_ERROR_MSG = "Vérifiez vos identifiants ou votre connexion internet. Si cela ne fonctionne toujours pas, cliquez sur le bouton <b>Mot de passe oublié</b> ou connectez-vous via le portail en ligne. Vous pouvez également demander un mot de passe temporaire qui vous sera envoyé par mail en cliquant sur le bouton <b>Recevoir un mot de passe temporaire</b>";

        /// <summary>
        /// The serialized transforms are only anchors; the matching wrapper fields below are filled
        /// by Init with GetComponent or GetComponentInChildren.
        /// </summary>
        [SerializeField, Required] private Transform _loginTransform;
        private TextMeshProInputField _login;
        [SerializeField, Required] private Transform _passwordTransform;
        private TextMeshProInputField _password;
        [SerializeField, Required] private Transform _errorLabelTransform;
        [SerializeField, Required] private Transform _errorSimpleTransform;
        private TextMeshProUGUI _errorSimple;
        [SerializeField, Required] private Transform _errorAdvancedTransform;
        private TextMeshProUGUI _errorAdvanced;
        [SerializeField, Required] private Button _moreInformationButton;
        [SerializeField, Required] private Button _forgotPsswdButton;
        [SerializeField, Required] private Transform _loginMessageTransform;
        private TextMeshProUGUI _loginMessage;
        [SerializeField, Required] private Transform _odooLoginTransform;
        [SerializeField, Required] private Button _odooLoginButton;
        [SerializeField, Required] private Transform _odooLoginUserTransform;
        /// <summary>
        /// Set only at the end of Init's first run. It makes Init run once, turns on Update's
        /// header refresh, polling and message timeout, and lets CheckOdooConnection refresh the
        /// header. That refresh is skipped on the first check, which Init itself awaits.
        /// </summary>
        private bool _loadingDone = false;

        private TextMeshProUGUI _odooLoginUserText;
        private TextMeshProUGUI _odooLoginButtonText;

        [SerializeField, Required] private Button _loginButton;
        [SerializeField, Required] private Button _createAccountButton;
        [SerializeField, Required] private Button _getTemporaryPasswordButton;
        [SerializeField, Required] private Button _closeButton;

        [SerializeField, Required] private SimplePopup _logoutPopup;
        [SerializeField, Required] private Transform _logoutPopupMessageTransform;
        private TextMeshProUGUI _logoutPopupMessage;
        [SerializeField, Required] private Button _logoutValidateButton;
        [SerializeField, Required] private Button _logoutCloseButton;
        private UISliderButton _logoutDeleteCredentials;
        [SerializeField, Required] private Button _doNotLogout;

        /// <summary>
        /// Time.time at which Update starts the next connectivity check. It stays -1 until Init
        /// sets it to now plus 20 seconds, and Update only reads it after _loadingDone is true.
        /// </summary>
        private float _nextEvent = -1f;
        /// <summary>
        /// True while a CheckOdooConnection coroutine runs, so Update never starts a second check
        /// on top of it.
        /// </summary>
        private bool _internetCheckupInProgress = false;

        [SerializeField, Required] private UISliderButton _keepCredentials;
        /// <summary>
        /// The running DOTween blink sequence, or null when idle. CancelBlink and the sequence's
        /// own OnComplete both reset it to null.
        /// </summary>
        private Sequence _blink;
        /// <summary>
        /// Time.time after which Update hides the login message, or -1 when nothing is pending.
        /// Only SendMagicCode sets it, to now plus 5 seconds.
        /// </summary>
        private float _fadeOutMessageEvent = -1f;

        public static UserOdooLogin instance { get; private set; }
        /// <summary>
        /// Inverts the header button's interactable flag. While the lock is on, Update stops
        /// passing the button to SetOnlineButtonState, so the lock is not undone by the per-frame
        /// online-state refresh.
        /// </summary>
        public bool lockLoginButton
        {
            get => !_odooLoginButton.interactable;
            set => _odooLoginButton.interactable = !value;
        }
        public Button odooLoginUserButton { get; private set; }
        public bool autoActivateLicensesRequested { get; set; }
        /// <summary>
        /// Starts as an empty User so isLogged and name can be read before any session is restored.
        /// </summary>
        internal User currentUser { get; private set; } = new User();
        /// <summary>
        /// While true, Update calls Show every frame. Show clears it only when it actually opens a
        /// popup, so a queued request waits until the server is reachable.
        /// </summary>
        public bool requestShow { get; private set; }
        /// <summary>
        /// Family name under which the async initializer groups this popup.
        /// </summary>
        public override string asyncInitFamily => "003_XR_UI";

        #endregion

        #region Static and Instancied Methods

        /// <summary>
        /// Registers the singleton before the base popup's Awake runs.
        /// </summary>
        public override void Awake()
        {
            instance = this;
            base.Awake();
        }

        /// <summary>
        /// Only yields one frame. The real setup lives in Init, which callers must run on their
        /// own.
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            yield return null;
        }

        /// <summary>
        /// Runs once, guarded by _loadingDone. The first connectivity check is awaited before
        /// LoadSession, so LoadSession sees a fresh isODOOReachable value.
        /// </summary>
        public IEnumerator Init()
        {
            if (!_loadingDone)
            {
                EventTrigger eventTrigger = GetComponentInChildren<EventTrigger>();
                if (eventTrigger != null)
                {
                    Destroy(eventTrigger);
                }

                LauncherStatic.UpdateLoadingTexts("Vérification des paramètres réseau : 0/2");
                yield return CheckOdooConnection();

                // Schedules the first periodic recheck 20 seconds after this initial check.
                _nextEvent = Time.time + 20f;

                // includeInactive is true because the slider sits inside the logout popup, which
                // can be inactive; the popup is hidden right after.
                _logoutDeleteCredentials = _logoutPopup.GetComponentInChildren<UISliderButton>(true);
                _logoutPopup.Hide(true);
                // Logout confirm. It disables the popup's click trigger and both buttons so the
                // popup can't be closed during logout; DeactivateAllLicenses turns them back on
                // when it finishes. Browser cookies are cleared before anything else.
                _logoutValidateButton.onClick.AddListener(() =>
                {
                    _logoutPopup.transform.GetChild(0).GetComponent<EventTrigger>().enabled = false;
                    _logoutCloseButton.interactable = false;
                    _logoutValidateButton.interactable = false;

                    (UIWebBrowserInstance.instance.cookieManager as ZenFulcrum.EmbeddedBrowser.CookieManager).ClearAll();

                    // Stored credentials are deleted only when the user turns the slider on. Show
                    // resets the slider to off each time the popup opens, so deletion is opt-in.
                    if (_logoutDeleteCredentials.value)
                    {
                        try
                        {
                            LauncherStatic.DeleteValue(__LOGIN_KEY);
                            LauncherStatic.DeleteValue(__LOGIN_PASSWORD);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }

                    // DeactivateAllLicenses is async void, so this listener returns at once while
                    // logout continues in the background.
                    DeactivateAllLicenses();
                });
                _doNotLogout.onClick.AddListener(() =>
                {
                    _logoutPopup.Hide(false);
                });
                _login = _loginTransform.GetComponent<TextMeshProInputField>();
                _password = _passwordTransform.GetComponent<TextMeshProInputField>();

                _errorSimple = _errorSimpleTransform.GetComponentInChildren<TextMeshProUGUI>();
                _errorAdvanced = _errorAdvancedTransform.GetComponentInChildren<TextMeshProUGUI>();

                _loginMessage = _loginMessageTransform.GetComponentInChildren<TextMeshProUGUI>();

                _odooLoginUserText = _odooLoginUserTransform.GetComponent<TextMeshProUGUI>();

                // Child index 1 of the login, logout-validate and magic-code buttons is their
                // spinner. The same index is toggled everywhere a request starts or ends.
                _loginButton.transform.GetChild(1).gameObject.SetActive(false); // Hide spinner

                _odooLoginButtonText = _odooLoginButton.GetComponentInChildren<TextMeshProUGUI>();
                // The header button always opens Show, which decides between the login form and
                // the logout confirmation.
                _odooLoginButton.onClick.AddListener(Show);

                odooLoginUserButton = _odooLoginUserText.transform.GetComponent<Button>();
                // Clicking the user name in the header opens the license portal. OnClickMyLicenses
                // ignores the click when nobody is logged in.
                odooLoginUserButton.onClick.AddListener(() =>
                {
                    OnClickMyLicenses();
                });

                _errorLabelTransform.gameObject.SetActive(false);
                _errorSimpleTransform.gameObject.SetActive(false);
                _errorAdvancedTransform.gameObject.SetActive(false);
                _moreInformationButton.gameObject.SetActive(false);
                _loginMessageTransform.gameObject.SetActive(false);

                _logoutPopupMessage = _logoutPopupMessageTransform.GetComponent<TextMeshProUGUI>();

                // LoadSession is async void: Init returns and _loadingDone becomes true before the
                // saved session has been checked.
                LoadSession();

                _loadingDone = true;
            }
        }

        /// <summary>
        /// Remove-then-add keeps exactly one OnMessage subscription, even though Update can call
        /// Show on many frames in a row while requestShow is set.
        /// </summary>
        public void Show()
        {
            NotifyManager.instance.OnMessage -= OnMessage;
            NotifyManager.instance.OnMessage += OnMessage;
            // Logged in: shows the logout confirmation with its spinner hidden and both buttons
            // enabled.
            if (currentUser.isLogged)
            {
                requestShow = false;
                _logoutPopupMessage.text = "En attente...";
                _logoutValidateButton.transform.GetChild(1).gameObject.SetActive(false); // Hide spinner
                _logoutCloseButton.interactable = true;
                _logoutValidateButton.interactable = true;

                try
                {
                    // The delete-credentials row appears only when both registry values exist. If
                    // reading the registry throws, the row is shown anyway so the user can still
                    // choose.
                    _logoutDeleteCredentials.transform.parent.gameObject.SetActive(LauncherStatic.HasValue(__LOGIN_KEY) && LauncherStatic.HasValue(__LOGIN_PASSWORD));
                }
                catch (Exception e)
                {
                    _logoutDeleteCredentials.transform.parent.gameObject.SetActive(true);
                    Debug.LogException(e);
                }
                // Resets the slider to off each time, so stored credentials survive a logout
                // unless the user asks otherwise.
                _logoutDeleteCredentials.SetValue(false, true, true, false);

                StartCoroutine(_logoutPopup.FinalizeShowCoroutine());


                LauncherStatic.SelectUIComponent(_login.transform.GetComponentInChildren<TMPro.TMP_InputField>());
            }
            else
            {

                // Logged out: the form opens only when the server is reachable and the internet
                // check isn't skipped. Otherwise nothing opens and requestShow keeps its value.
                if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                {
                    _errorLabelTransform.gameObject.SetActive(false);
                    _errorSimpleTransform.gameObject.SetActive(false);
                    _errorAdvancedTransform.gameObject.SetActive(false);
                    _moreInformationButton.gameObject.SetActive(false);
                    _loginMessageTransform.gameObject.SetActive(false);

                    requestShow = false;

                    try
                    {
                        // Prefills from the registry only when both values are present; a lone
                        // value is removed together with its missing partner.
                        if (LauncherStatic.HasValue(__LOGIN_KEY) && LauncherStatic.HasValue(__LOGIN_PASSWORD))
                        {
                            var rawLogin = LauncherStatic.ReadStringFromRegistry(__LOGIN_KEY, "");
                            var rawPassword = LauncherStatic.ReadStringFromRegistry(__LOGIN_PASSWORD, "");
                            _login.text = Encrypter.Decrypt(rawLogin, __PASS_PHRASE_LOGIN);
                            _password.text = Encrypter.Decrypt(rawPassword, __PASS_PHRASE_PASS);
                        }
                        else
                        {
                            LauncherStatic.DeleteValue(__LOGIN_KEY);
                            LauncherStatic.DeleteValue(__LOGIN_PASSWORD);
                            _login.text = string.Empty;
                            _password.text = string.Empty;
                        }

                        _login.Select();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        _login.text = string.Empty;
                        _password.text = string.Empty;
                    }

                    // Keep-credentials is switched back on each time the login form opens.
                    _keepCredentials.SetValue(true, true, true, false);



                    StartCoroutine(FinalizeShowCoroutine());


                    LauncherStatic.SelectUIComponent(_login.transform.GetComponentInChildren<TMPro.TMP_InputField>());

                }
            }
        }

        /// <summary>
        /// Both fields must be non-empty; blank input is ignored without any message. Update also
        /// calls this on Enter.
        /// </summary>
        public void OnClickLogin()
        {
            if (!string.IsNullOrEmpty(_login.text) && !string.IsNullOrEmpty(_password.text))
            {
                OnClickLoginInternal();
            }
        }

        /// <summary>
        /// The result of the check is read back through LauncherStatic.isODOOReachable, both by the
        /// callers and by InternetStateChanged.
        /// </summary>
        private IEnumerator CheckOdooConnection()
        {
            _internetCheckupInProgress = true;

            yield return LauncherStatic.CheckInternetConnection();
            // On Init's first call _loadingDone is still false, so the header is not touched here;
            // LoadSession updates it instead.
            if (_loadingDone)
            {
                InternetStateChanged();
            }
            _internetCheckupInProgress = false;
        }

        /// <summary>
        /// Restores the GitLab cookie first, then the license-server session. The session file
        /// written by OnClickLoginInternal holds baseAddress, staging, currentUser and a cookies
        /// object.
        /// </summary>
        private async void LoadSession()
        {
            if (System.IO.File.Exists(LauncherStatic.gitLabSessionFile))
            {
                var sessionFileStr = await System.IO.File.ReadAllTextAsync(LauncherStatic.gitLabSessionFile);

                // The GitLab file holds cookies._gitlab_session, written by LoginGitLab. That
                // value is replayed into the embedded browser as a secure, http-only cookie.
                var json = JSON.Parse(sessionFileStr)["cookies"].AsObject;
                new ZenFulcrum.EmbeddedBrowser.Cookie(UIWebBrowserInstance.instance.cookieManager as ZenFulcrum.EmbeddedBrowser.CookieManager)
                {
                    creation = DateTime.Now,
                    name = "_gitlab_session",
                    value = json["_gitlab_session"],
                    domain = "gitlab.vendor.example",
                    httpOnly = true,
                    secure = true
                }.Update();
            }

            if (System.IO.File.Exists(LauncherStatic.odooSessionFile))
            {
                var sessionFileStr = await System.IO.File.ReadAllTextAsync(LauncherStatic.odooSessionFile);

                var json = JSON.Parse(sessionFileStr);

                var baseAddress = new Uri(json["baseAddress"].AsString);

                var jsCookies = json["cookies"].AsObject;
                // If the browser instance is destroyed, the saved cookies are added to neither the
                // HTTP cookie store nor the browser, because both adds are inside this check.
                if (!UIWebBrowserInstance.instance.IsDestroyed())
                {
                    var cookieManager = UIWebBrowserInstance.instance.cookieManager as ZenFulcrum.EmbeddedBrowser.CookieManager;
                    foreach (string cookieName in jsCookies.Items)
                    {
                        SoftwareLicenseApi.cookies.Add(baseAddress, new System.Net.Cookie(cookieName, jsCookies[cookieName]));
                        new ZenFulcrum.EmbeddedBrowser.Cookie(cookieManager)
                        {
                            name = cookieName,
                            value = jsCookies[cookieName],
                            domain = "odoo.vendor.example"
                        }.Update();
                    }
                }

                // The HTTP client is set up with the saved staging flag before the session-info
                // request below is posted.
                SoftwareLicenseApi.GetHttpClient(LauncherOptionsSettings.httpTimeout, json["staging"].AsBool);

                const string infoEndpoint = "/web/session/get_session_info";
                System.Net.Http.HttpResponseMessage response = null;
                try
                {
                    // When the server is unreachable or the check is skipped, no request is made.
                    // response stays null and the cached-user branch runs.
                    if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                    {
                        response = await SoftwareLicenseApi.PostAsync(infoEndpoint, "{}");
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                if (response != null)
                {
                    var body = await response.Content.ReadAsStringAsync();
                    json = JSON.Parse(body);
                    var error = json["error"].AsObject;
                    // A missing or empty error object means the saved session is still valid.
                    if (error == null || error.count <= 0)
                    {
                        _errorLabelTransform.gameObject.SetActive(false);
                        _errorSimpleTransform.gameObject.SetActive(false);
                        _errorAdvancedTransform.gameObject.SetActive(false);
                        _loginMessageTransform.gameObject.SetActive(false);
                        _moreInformationButton.gameObject.SetActive(false);

                        var data = json["result"].AsObject;
                        currentUser.name = data["name"].value;
                        currentUser.userName = data["userName"].value;
                        currentUser.partnerDisplayName = data["partner_display_name"].value;
                        currentUser.partnerID = data["partner_id"].value;
                        // The session id comes from the cookies saved in the file, not from the
                        // response.
                        currentUser.sessionID = jsCookies["session_id"].value;

                        currentUser.isLogged = true;

                        _odooLoginButtonText.text = __LOGOUT;

                        UpdateHeaderText(false);
                    }
                    else
                    {
                        // The server rejected the session: the error and its details are prepared
                        // and the help buttons blink. requestShow is set so that Update opens the
                        // login form on the next frame.
                        _errorLabelTransform.gameObject.SetActive(true);
                        _moreInformationButton.gameObject.SetActive(true);
                        _errorSimpleTransform.gameObject.SetActive(true);
                        _errorAdvancedTransform.gameObject.SetActive(false);
                        _loginMessageTransform.gameObject.SetActive(false);

                        var advancedError = error["data"].AsObject;
                        // Builds four indented lines: the error code and message, then the
                        // exception name and message taken from error.data.
                        var errorString = string.Format("<indent=10%>Code=<b><color=#FFEF6B>{0}</color></b></indent>\n<indent=10%>Message=<b><color=#FFEF6B>{1}</color></b></indent>\n<indent=10%>Exception=<color=#FFEF6B>{2}</color></indent>\n<indent=10%>Exception message=<color=#FFEF6B>{3}</color></indent>", error["code"].value, error["message"].value, advancedError["name"].value, advancedError["message"].value);
                        _errorAdvanced.text = errorString;
                        _errorSimple.text = __LOGIN_ERROR_MSG;
                        Debug.LogError(errorString);
                        DoBlink();
                        _odooLoginButtonText.text = __LOGIN;
                        UpdateOdooUserText();
                        UpdateHeaderText(true);

                        requestShow = true;
                    }
                }
                else
                {
                    // No server answer: the user cached in the session file is loaded, and a
                    // cannot-reach-server error is prepared. requestShow is not set, so the popup
                    // does not open by itself.
                    currentUser.FromJSON(json["currentUser"].AsObject);

                    _errorLabelTransform.gameObject.SetActive(true);
                    _moreInformationButton.gameObject.SetActive(false);
                    _errorSimpleTransform.gameObject.SetActive(true);
                    _errorAdvancedTransform.gameObject.SetActive(false);
                    _loginMessageTransform.gameObject.SetActive(false);
                    _errorSimple.text = string.Format("Impossible de contacter le serveur !");

                    _odooLoginButtonText.text = __LOGIN;
                    UpdateOdooUserText();
                    UpdateHeaderText(true);
                }

                RebuildLayout();
            }
            else
            {
                // No session file: the client is created without the staging argument.
                SoftwareLicenseApi.GetHttpClient(LauncherOptionsSettings.httpTimeout);

                // Reachable: queues the login form through requestShow. Otherwise an error is
                // prepared and the header group is hidden when the server is unreachable.
                if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)
                {
                    _odooLoginButtonText.text = __LOGIN;
                    UpdateOdooUserText();
                    UpdateHeaderText(true);
                    requestShow = true;
                }
                else
                {
                    _errorLabelTransform.gameObject.SetActive(true);
                    _moreInformationButton.gameObject.SetActive(false);
                    _errorSimpleTransform.gameObject.SetActive(true);
                    _errorAdvancedTransform.gameObject.SetActive(false);
                    _loginMessageTransform.gameObject.SetActive(false);
                    _errorSimple.text = string.Format("Impossible de contacter le serveur !");
                    _odooLoginButtonText.text = __LOGIN;
                    _odooLoginTransform.gameObject.SetActive(LauncherStatic.isODOOReachable);
                    UpdateOdooUserText();
                    UpdateHeaderText(true);
                    RebuildLayout();
                }
            }
        }

        /// <summary>
        /// Falls back to the guest label when the user has no name, for example after
        /// currentUser.Clear.
        /// </summary>
        private void UpdateOdooUserText()
        {
            if (!string.IsNullOrEmpty(currentUser.name))
            {
                _odooLoginUserText.text = currentUser.name;
            }
            else
            {
                _odooLoginUserText.text = __GUEST;
            }
        }

        /// <summary>
        /// Locks the form and shows the spinner, then authenticates. Every path ends in the shared
        /// tail that unlocks the form, including success, where the popup has already been hidden.
        /// </summary>
        private async void OnClickLoginInternal()
        {
            _getTemporaryPasswordButton.interactable = false;
            _loginButton.interactable = false;
            _loginButton.transform.GetChild(1).gameObject.SetActive(true); // Show spinner
            _closeButton.interactable = false;
            _createAccountButton.interactable = false;
            _forgotPsswdButton.interactable = false;
            _loginMessageTransform.gameObject.SetActive(true);
            _loginMessage.text = "Connexion au serveur...";
            RebuildLayout();

            var body = new JSONClass();
            // The database name is a constant returned by GetDatabaseName.
            body["db"].AsString = GetDatabaseName();
            body["login"].AsString = _login.text;
            body["password"].AsString = _password.text;
            const string endpoint = "web/session/authenticate";
            System.Net.Http.HttpResponseMessage response = null;
            try
            {
                _loginMessage.text = "Envoi de la requête...";
                // An exception leaves response null, which leads to the cannot-contact-server
                // branch below.
                response = await SoftwareLicenseApi.PostAsync(endpoint, body.ToString());
                _loginMessage.text = "Envoi de la requête... OK !";
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            if (response != null)
            {
                _loginMessage.text = "Lecture de la réponse du serveur...";
                var json = JSON.Parse(await response.Content.ReadAsStringAsync());
                var error = json["error"].AsObject;
                if (error == null || error.count <= 0)
                {
                    _errorLabelTransform.gameObject.SetActive(false);
                    _errorSimpleTransform.gameObject.SetActive(false);
                    _errorAdvancedTransform.gameObject.SetActive(false);
                    _moreInformationButton.gameObject.SetActive(false);
                    RebuildLayout();

                    var data = json["result"].AsObject;
                    currentUser.name = data["name"].value;
                    currentUser.userName = data["userName"].value;
                    currentUser.partnerDisplayName = data["partner_display_name"].value;
                    currentUser.partnerID = data["partner_id"].value;

                    currentUser.isLogged = true;

                    // Save to file

                    var jsonObj = new JSONClass();
                    jsonObj["baseAddress"].AsString = SoftwareLicenseApi.client.BaseAddress.ToString();
                    jsonObj["staging"].AsBool = false;
                    currentUser.ToJSON(jsonObj["currentUser"].AsObject);
                    var jsCookies = jsonObj["cookies"].AsObject;
                    // When the browser is gone, the cookies object stays empty in the saved file
                    // too, since copying happens only inside this check.
                    if (!UIWebBrowserInstance.instance.IsDestroyed())
                    {
                        var cookieManager = UIWebBrowserInstance.instance.cookieManager as ZenFulcrum.EmbeddedBrowser.CookieManager;
                        foreach (System.Net.Cookie cookie in SoftwareLicenseApi.cookies.GetCookies(SoftwareLicenseApi.client.BaseAddress).Cast<System.Net.Cookie>())
                        {
                            jsCookies[cookie.Name].AsString = cookie.Value;
                            new ZenFulcrum.EmbeddedBrowser.Cookie(cookieManager)
                            {
                                name = cookie.Name,
                                value = cookie.Value,
                                domain = cookie.Domain
                            }.Update();
                        }
                    }
                    else
                    {
                        Debug.LogError("Unable to find the web browser !");
                    }

                    try
                    {
                        // A failed write is only logged, and the login flow continues.
                        await System.IO.File.WriteAllTextAsync(LauncherStatic.odooSessionFile, jsonObj.ToString(JSONFormat.PrettyPrint));
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }

                    // Suffix appended to each later progress message when the password was not
                    // stored.
                    var notSavedPsswd = string.Empty;
                    try
                    {
                        if (_keepCredentials.value)
                        {
                            var encryptedLogin = Encrypter.Encrypt(_login.text, __PASS_PHRASE_LOGIN);
                            LauncherStatic.WriteToRegistry(__LOGIN_KEY, encryptedLogin);

                            // Passwords of 6 characters or fewer are treated as temporary codes. A
                            // 7-character password is encrypted and stored, while a 6-character
                            // one is not stored and any older stored password is deleted. The
                            // login alone is kept, so Show later finds only one value and deletes
                            // both.
                            if (_password.text.Length > 6)
                            {
                                var encryptedPassword = Encrypter.Encrypt(_password.text, __PASS_PHRASE_PASS);
                                LauncherStatic.WriteToRegistry(__LOGIN_PASSWORD, encryptedPassword);
                            }
                            else
                            {
                                notSavedPsswd = "\n<i>Vous utilisez un code de connexion temporaire, celui-ci ne sera pas mémorisé</i>";
                                LauncherStatic.DeleteValue(__LOGIN_PASSWORD);
                            }
                        }
                        else
                        {
                            LauncherStatic.DeleteValue(__LOGIN_KEY);
                            LauncherStatic.DeleteValue(__LOGIN_PASSWORD);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }

                    // Taken from the cookies collected above; the cookies object stays empty if
                    // the browser was missing.
                    currentUser.sessionID = jsCookies["session_id"].value;

                    // The order is GitLab sign-in, license fetch, header update, automatic
                    // activation, hide the popup, PIN setup, then a broadcast asking for a license
                    // reload. The flow goes on whatever LoginGitLab returns.
                    await LoginGitLab();
                    _loginMessage.text = string.Format("Récupération des licences...{0}", notSavedPsswd);
                    await GetLicenses();
                    _loginMessage.text = string.Format("Récupération des licences... OK !{0}", notSavedPsswd);
                    UpdateHeaderText(false);
                    _loginMessage.text = string.Format("Activation automatique des licences...{0}", notSavedPsswd);
                    await LicensesActivation.ActivateAllLicenses();
                    _loginMessage.text = string.Format("Activation automatique des licences... OK !{0}", notSavedPsswd);
                    _loginMessageTransform.gameObject.SetActive(false);

                    Hide();

                    PinCodePopup.ShowPinCodeEdit();

                    NotifyManager.SendMessage(this, "REQUEST_RELOAD_LICENSES", false);
                }
                else
                {
                    // Rejected credentials: the form stays open, the advanced details are ready
                    // behind the more-information button, and the recovery buttons blink.
                    _errorLabelTransform.gameObject.SetActive(true);
                    _loginMessageTransform.gameObject.SetActive(false);
                    _errorSimpleTransform.gameObject.SetActive(true);
                    _errorAdvancedTransform.gameObject.SetActive(false);
                    _moreInformationButton.gameObject.SetActive(true);

                    var advancedError = error["data"].AsObject;
                    var errorString = string.Format("<indent=10%>Code=<b><color=#FFEF6B>{0}</color></b></indent>\n<indent=10%>Message=<b><color=#FFEF6B>{1}</color></b></indent>\n<indent=10%>Exception=<color=#FFEF6B>{2}</color></indent>\n<indent=10%>Exception message=<color=#FFEF6B>{3}</color></indent>", error["code"].value, error["message"].value, advancedError["name"].value, advancedError["message"].value);
                    _errorAdvanced.text = errorString;
                    _errorSimple.text = __LOGIN_ERROR_MSG;
                    Debug.LogError(errorString);
                    DoBlink();
                }
            }
            else
            {
                _errorLabelTransform.gameObject.SetActive(true);
                _loginMessageTransform.gameObject.SetActive(false);
                _errorSimpleTransform.gameObject.SetActive(true);
                _errorAdvancedTransform.gameObject.SetActive(false);
                _moreInformationButton.gameObject.SetActive(false);
                _errorSimple.text = "Impossible de contacter le serveur !";
            }

            // Shared tail for every outcome: hides the progress message and re-enables the
            // controls locked at the start.
            _loginMessageTransform.gameObject.SetActive(false);
            RebuildLayout();
            _getTemporaryPasswordButton.interactable = true;
            _loginButton.interactable = true;
            _loginButton.transform.GetChild(1).gameObject.SetActive(false); // Hide spinner
            _closeButton.interactable = true;
            _forgotPsswdButton.interactable = true;
            _createAccountButton.interactable = true;
        }

        /// <summary>
        /// Posts the same login and password to the GitLab connector. The result field carries the
        /// session cookie, or the literal "false". It returns true only after the cookie is set in
        /// the browser and written to the GitLab session file in the layout LoadSession reads. A
        /// failed file write throws to the caller, since it is not inside a try.
        /// </summary>
        private async Task<bool> LoginGitLab()
        {
            bool result = false;

            var body = new JSONClass();
            body["login"].AsString = _login.text;
            body["password"].AsString = _password.text;
            const string endpoint = "api/connector_gitlab/v1/SignIn";
            System.Net.Http.HttpResponseMessage response = null;
            try
            {
                _loginMessage.text = "Envoi de la requête...";
                response = await SoftwareLicenseApi.PostAsync(endpoint, body.ToString());
                _loginMessage.text = "Envoi de la requête... OK !";
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            if (response != null)
            {
                _loginMessage.text = "Lecture de la réponse du serveur...";
                var json = JSON.Parse(await response.Content.ReadAsStringAsync());
                var error = json["error"].AsObject;
                var cookieString = json["result"].value;
                if ((error == null || error.count <= 0) && cookieString != "false")
                {
                    // Save to file

                    var jsonObj = new JSONClass();
                    jsonObj["baseAddress"].AsString = "gitlab.vendor.example";
                    var jsCookies = jsonObj["cookies"].AsObject;

                    var cookieManager = UIWebBrowserInstance.instance.cookieManager as ZenFulcrum.EmbeddedBrowser.CookieManager;
                    jsCookies["_gitlab_session"].AsString = cookieString;
                    new ZenFulcrum.EmbeddedBrowser.Cookie(cookieManager)
                    {
                        creation = DateTime.Now,
                        name = "_gitlab_session",
                        value = cookieString,
                        domain = "gitlab.vendor.example",
                        httpOnly = true,
                        secure = true
                    }.Update();

                    await System.IO.File.WriteAllTextAsync(LauncherStatic.gitLabSessionFile, jsonObj.ToString(JSONFormat.PrettyPrint));
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// LicensesActivation.GetLicenses returns an empty string on success, or a message that is
        /// shown in the simple error label. Exceptions are logged and not rethrown.
        /// </summary>
        public async Task GetLicenses()
        {
            try
            {
                var result = await LicensesActivation.GetLicenses();
                if (!string.IsNullOrEmpty(result))
                {
                    _errorSimpleTransform.gameObject.SetActive(true);
                    _errorAdvancedTransform.gameObject.SetActive(false);
                    _moreInformationButton.gameObject.SetActive(false);
                    _errorSimple.text = result;
                    RebuildLayout();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Takes the result of a license fetch. An empty result hides every error and cancels any
        /// pending show. A non-empty result is displayed and sets requestShow, so Update opens the
        /// popup on the next frame.
        /// </summary>
        public void RequestShow(string getLicenseResult)
        {
            if (string.IsNullOrEmpty(getLicenseResult))
            {
                _errorLabelTransform.gameObject.SetActive(false);
                _errorSimpleTransform.gameObject.SetActive(false);
                _errorAdvancedTransform.gameObject.SetActive(false);
                _moreInformationButton.gameObject.SetActive(false);
                _loginMessageTransform.gameObject.SetActive(false);

                requestShow = false;
            }
            else
            {
                _errorLabelTransform.gameObject.SetActive(true);
                _errorSimpleTransform.gameObject.SetActive(true);
                _errorAdvancedTransform.gameObject.SetActive(false);
                _moreInformationButton.gameObject.SetActive(false);
                _loginMessageTransform.gameObject.SetActive(false);
                _errorSimple.text = getLicenseResult;


                requestShow = true;
            }
            RebuildLayout();
        }

        /// <summary>
        /// Per-frame work, in order: a pending show request, the header button online state,
        /// Enter-key login, connectivity polling, then the message timeout.
        /// </summary>
        private void Update()
        {
            if (requestShow)
            {
                Show();
            }

            if (_loadingDone && !lockLoginButton)
            {
                LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, _odooLoginButton);

                if (odooLoginUserButton != null)
                {
                    LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, odooLoginUserButton);
                }
            }

            // Enter counts only when the popup is visible and the login button is interactable.
            // That button is off during a request, so holding Enter cannot start a second login.
            if (asyncInitDone && visible && _loginButton.interactable && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            {
                OnClickLogin();
            }

            // Polling and the message timeout both stop while the internet check is skipped.
            if (_loadingDone && !LauncherStatic.skipInternetCheckWhenLoading)
            {
                // While async initialization is pending, the next check keeps being pushed to 20
                // seconds ahead.
                if (AsyncInitializerManager.instance.needInit)
                {
                    _nextEvent = Time.time + 20f;
                }
                else
                {
                    var time = Time.time;
                    // For example, a check started at t=100 sets the next one for t=120. If the
                    // earlier check is still running at 120, Update waits for a later frame.
                    if (time >= _nextEvent && !_internetCheckupInProgress)
                    {
                        _nextEvent = time + 20f;
                        StartCoroutine(CheckOdooConnection());
                    }
                }

                // SendMagicCode sets the timer to 5 seconds after its request, for example 12 to
                // 17; the message hides on the first frame after 17, and the timer goes back to
                // -1.
                if (_fadeOutMessageEvent > 0 && Time.time > _fadeOutMessageEvent)
                {
                    _loginMessageTransform.gameObject.SetActive(false);
                    RebuildLayout();
                    _fadeOutMessageEvent = -1;
                }
            }
        }

        /// <summary>
        /// The header login group is visible only while the server is reachable.
        /// </summary>
        private void InternetStateChanged()
        {
            _odooLoginTransform.gameObject.SetActive(LauncherStatic.isODOOReachable);
            UpdateOdooUserText();
        }

        private string GetDatabaseName()
        {
            return "zalrazo";
        }

        /// <summary>
        /// Only active while the popup is shown: Show subscribes and Hide unsubscribes. The first
        /// parameter's text goes to both the login and the logout progress labels.
        /// </summary>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            switch (message)
            {
                case "UPDATE_LOADING_TEXT":
                    _loginMessage.text = parameters[0].ToString();
                    _logoutPopupMessage.text = parameters[0].ToString();
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes first so progress messages stop reaching hidden labels. The header text is
        /// refreshed only while the server is reachable.
        /// </summary>
        public void Hide()
        {
            NotifyManager.instance.OnMessage -= OnMessage;


            if (LauncherStatic.isODOOReachable && !LauncherStatic.skipInternetCheckWhenLoading)
            {
                if (!currentUser.isLogged)
                {
                    _odooLoginButtonText.text = __LOGIN;
                    UpdateOdooUserText();
                }
                else
                {
                    _odooLoginButtonText.text = __LOGOUT;
                }
            }

            Hide(true);
        }

        /// <summary>
        /// Passing true skips the name refresh. Either way the stretch-to-parent layout is re-run
        /// on the header's parent.
        /// </summary>
        private void UpdateHeaderText(bool hide)
        {
            if (!hide)
            {
                UpdateOdooUserText();
            }

            UIStretchToParent.PropagateToChildren(_odooLoginTransform.parent);
        }

        /// <summary>
        /// Clears the user and resets the header before awaiting the server, so the UI shows logged
        /// out at once. It then deactivates and clears licenses, deletes every file in the license
        /// folder and both session files, broadcasts a reload, restores the popup controls and
        /// hides it. If a delete throws, the remaining files are left in place and the error is
        /// logged.
        /// </summary>
        private async void DeactivateAllLicenses()
        {
            _logoutValidateButton.transform.GetChild(1).gameObject.SetActive(true); // Show spinner
            _logoutPopupMessage.text = "Déconnexion en cours...";

            currentUser.Clear();
            _odooLoginButtonText.text = __LOGIN;
            UpdateOdooUserText();

            _logoutPopupMessage.text = "Désactivation des licences...";
            await LicensesActivation.DeactivateAllLicenses();

            _logoutPopupMessage.text = "Nettoyage des licences...";
            LicensesActivation.ClearLicenseStates();

            try
            {
                var licenses = System.IO.Directory.GetFiles(LicenseBase.licenseFolder);
                foreach (string license in licenses)
                {
                    System.IO.File.Delete(license);
                }

                if (System.IO.File.Exists(LauncherStatic.odooSessionFile))
                {
                    System.IO.File.Delete(LauncherStatic.odooSessionFile);
                }

                if (System.IO.File.Exists(LauncherStatic.gitLabSessionFile))
                {
                    System.IO.File.Delete(LauncherStatic.gitLabSessionFile);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            _logoutPopupMessage.text = "Déconnexion... OK !";
            NotifyManager.SendMessage(this, "REQUEST_RELOAD_LICENSES");
            _logoutCloseButton.interactable = true;
            _logoutValidateButton.interactable = true;
            _logoutValidateButton.transform.GetChild(1).gameObject.SetActive(false); // Hide spinner
            _logoutPopup.transform.GetChild(0).GetComponent<EventTrigger>().enabled = true;

            _logoutPopup.Hide(true);
        }

        /// <summary>
        /// Toggles the advanced error details and re-lays out the popup.
        /// </summary>
        public void OnClickMoreInformation()
        {
            _errorAdvancedTransform.gameObject.SetActive(!_errorAdvancedTransform.gameObject.activeInHierarchy);
            RebuildLayout();
        }

        /// <summary>
        /// Does nothing when logged out. When a PIN is required, the portal opens only through the
        /// PIN confirmation callback.
        /// </summary>
        public void OnClickMyLicenses()
        {
            if (currentUser.isLogged)
            {
                if (PinCodePopup.needToAskForPIN)
                {
                    PinCodePopup.ShowPinCodeConfirmation(new EmptyEvent(OpenLicensesScreenInternal));
                }
                else
                {
                    OpenLicensesScreenInternal();
                }
            }
        }

        /// <summary>
        /// The login field is sent as the email address, so it must not be empty.
        /// </summary>
        public void OnClickMagicCode()
        {
            if (!string.IsNullOrEmpty(_login.text))
            {
                SendMagicCode();
            }
        }

        /// <summary>
        /// Posts to an absolute endpoint and shows the server's result value as the status message.
        /// It sets the 5-second hiding timer even when no response arrived; in that case the last
        /// progress text is what gets hidden.
        /// </summary>
        private async void SendMagicCode()
        {
            _getTemporaryPasswordButton.interactable = false;
            _loginButton.interactable = false;
            _loginButton.transform.GetChild(1).gameObject.SetActive(true); // Show spinner
            _closeButton.interactable = false;
            _createAccountButton.interactable = false;
            _forgotPsswdButton.interactable = false;
            _loginMessageTransform.gameObject.SetActive(true);
            _loginMessage.text = "Connexion au serveur...";
            RebuildLayout();

            const string endpoint = "https://odoo.vendor.example/api/auth_unique_link/v1/SendLink";
            var body = new JSONClass();
            body["basic"].AsBool = true;
            body["email"].AsString = _login.text;
            System.Net.Http.HttpResponseMessage response = null;
            try
            {
                _loginMessage.text = "Envoi de la requête...";
                response = await SoftwareLicenseApi.PostAsync(endpoint, body.ToString());
                _loginMessage.text = "Envoi de la requête... OK !";
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            if (response != null)
            {
                _loginMessage.text = "Lecture de la réponse du serveur...";
                var json = JSON.Parse(await response.Content.ReadAsStringAsync());
                var result = json["result"];
                _loginMessage.text = result;
            }

            _fadeOutMessageEvent = Time.time + 5;

            RebuildLayout();
            _getTemporaryPasswordButton.interactable = true;
            _loginButton.interactable = true;
            _loginButton.transform.GetChild(1).gameObject.SetActive(false); // Hide spinner
            _closeButton.interactable = true;
            _forgotPsswdButton.interactable = true;
            _createAccountButton.interactable = true;

        }

        /// <summary>
        /// If any serial in any license state is a pack, the passes page opens; otherwise the
        /// licenses page opens. For example, with no license states at all, the licenses page is
        /// used.
        /// </summary>
        private void OpenLicensesScreenInternal()
        {
            if (currentUser.isLogged)
            {
                var needOldUI = true;
                foreach (var state in LicensesActivation.licenseStates)
                {
                    if (state.serials.Any(x => x.isPack))
                    {
                        needOldUI = false;
                        break;
                    }
                }

                if (needOldUI)
                {
                    UIWebBrowserInstance.instance.Open("Portail de gestion des licences", "https://odoo.vendor.example/my/licenses");
                }
                else
                {
                    UIWebBrowserInstance.instance.Open("Portail de gestion des licences", "https://odoo.vendor.example/my/passes");
                }
            }
        }

        public void OnClickForgotPassword()
        {
            UIWebBrowserInstance.instance.Open("Mot de passe oublié", "https://odoo.vendor.example/web/reset_password");
        }

        /// <summary>
        /// Kills any running blink and puts both buttons back to the resting color that DoBlink
        /// also returns to.
        /// </summary>
        private void CancelBlink()
        {
            if (_blink != null)
            {
                _blink.Kill();
                _forgotPsswdButton.image.color = new Color(0, 162f / 255f, 1, 1);
                _getTemporaryPasswordButton.image.color = new Color(0, 162f / 255f, 1, 1);
                _blink = null;
            }
        }

        /// <summary>
        /// Each loop fades both buttons to the highlight color over singleBlink seconds, then back
        /// over the same time; Join keeps the two buttons in step. With the defaults, 5 loops of
        /// 0.5 plus 0.5 seconds last 5 seconds. Any previous blink is cancelled first.
        /// </summary>
        private void DoBlink(float singleBlink = 0.5f, Ease inEase = Ease.InOutQuad, Ease outEase = Ease.InOutQuad, int loops = 5)
        {
            CancelBlink();

            var blink = DOTween.Sequence();
            blink.Append(_forgotPsswdButton.image.DOColor(new Color(1, 0.611f, 0, 1), singleBlink).SetEase(inEase));
            blink.Join(_getTemporaryPasswordButton.image.DOColor(new Color(1, 0.611f, 0, 1), singleBlink).SetEase(inEase));
            blink.Append(_forgotPsswdButton.image.DOColor(new Color(0, 162f / 255f, 1, 1), singleBlink).SetEase(outEase));
            blink.Join(_getTemporaryPasswordButton.image.DOColor(new Color(0, 162f / 255f, 1, 1), singleBlink).SetEase(outEase));
            blink.SetLoops(loops);
            blink.OnComplete(() =>
            {
                _forgotPsswdButton.image.color = new Color(0, 162f / 255f, 1, 1);
                _getTemporaryPasswordButton.image.color = new Color(0, 162f / 255f, 1, 1);
                _blink = null;
            });

            // Kept so that the next DoBlink or CancelBlink can kill this sequence.
            _blink = blink;
        }
                
        #endregion
    }
}
