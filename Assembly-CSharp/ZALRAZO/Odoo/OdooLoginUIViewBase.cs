/*
 * A serializable login panel that signs a user in to the server, then runs a licence activation
 * step that subclasses supply. The owner must call Init before anything else, because Init stores
 * the HttpClient, wires every listener, resets the display and starts loading any saved
 * credentials. A login starts from the button or from Enter, which is checked in Update.
 * OnClickLogin locks the inputs, awaits OdooLogin.Login, then awaits RunNetworkActivation and
 * reports the outcome through LoginDone. Session restore is split in two: the static LoadSession
 * fetches a user, and FinalizeLoadSession applies it to an instance. Errors, state text and the
 * button blink all share the same widgets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Http;
using DOTween = DG.Tweening.DOTween;
using DG.Tweening;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using System.Threading.Tasks;
using System.Diagnostics;

namespace ZALRAZO.Odoo
{
    /// <summary>
    /// This is a plain class, not a component, so its fields are filled through whichever component
    /// serializes it, and Update and Destroy run only when that owner calls them.
    /// </summary>
    [System.Serializable]
    public abstract class OdooLoginUIViewBase
    {
        protected const string __LOGIN_ERROR_MSG = "Vérifiez vos identifiants ou votre connexion internet. Si cela ne fonctionne toujours pas, cliquez sur le bouton <b>Mot de passe oublié</b> ou connectez-vous via le portail en ligne. Vous pouvez également demander un mot de passe temporaire qui vous sera envoyé par mail en cliquant sur le bouton <b>Recevoir un mot de passe temporaire</b>";
        protected const string __SESSION_LOAD_ERROR_MSG = "Impossible de charger la session";

        /// <summary>
        /// The root is optional: SetActive checks it with IsComponentDestroyed before toggling it,
        /// and still selects the login input when it is missing.
        /// </summary>
        [SerializeField, Optional] private GameObject _root = null;
        [SerializeField, Required] private Button _forgotPsswdBtn = null;
        [SerializeField, Required] private Button _loginBtn = null;
        /// <summary>
        /// Shown by SetUIInteractable(false) while a request runs; any edit to the inputs hides it
        /// again.
        /// </summary>
        [SerializeField, Optional] private GameObject _loginBtnLoadingImage = null;
        [SerializeField, Required] private Button _magicCodeBtn = null;
        [SerializeField, Required] private Button _contactBtn = null;
        [SerializeField, Required] private UISliderButton _keepCredentials = null;
        /// <summary>
        /// Each of these fields is an Object constrained to a wrapper interface, and every use
        /// casts it with `as`, so an object that lacks the interface yields null at first access.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProInputField_Wrapper))] private UnityEngine.Object _loginInput = null;
        [SerializeField, Required, Interface(typeof(ITextMeshProInputField_Wrapper))] private UnityEngine.Object _passwordInput = null;
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _stateMessage = null;
        [SerializeField, Required] private GameObject _errorContainer = null;
        /// <summary>
        /// Init replaces this serialized reference with the first Button found under
        /// _errorContainer, including inactive children.
        /// </summary>
        [SerializeField, Required] private Button _moreInformationButton = null;
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _errorMessage = null;
        [SerializeField, Required, Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _errorAdvanced = null;

        /// <summary>
        /// Only FinalizeLoadSession (for a non-null user) and OnClickLogin (for a non-null returned
        /// user) assign this, and nothing here resets it to null.
        /// </summary>
        public OdooUser currentUser { get; private set; } = null;
        protected HttpClient _client = null;

        public event EmptyEvent ForgotPasswordClicked;
        public event EmptyEvent LoginStarted;
        public event BoolEvent LoginDone;
        /// <summary>
        /// The running blink sequence, or null when none is running; CancelBlink and the sequence's
        /// OnComplete both clear it.
        /// </summary>
        private Sequence _blink = null;
        /// <summary>
        /// Holds the handlers passed to Init and fires after changes that alter what the panel
        /// shows: login end, magic-code request, session failure and the details toggle.
        /// </summary>
        private event EmptyEvent _rebuildEvent;

        /// <summary>
        /// Call once: a second call would add every listener and the rebuild handler again, so each
        /// click would fire twice.
        /// </summary>
        public void Init(HttpClient client, EmptyEvent rebuildEvent)
        {
            _rebuildEvent += rebuildEvent;
            _client = client;
            _moreInformationButton = _errorContainer.GetComponentInChildren<Button>(true);
            _moreInformationButton.onClick.AddListener(OnClickMoreInformation);
            (_loginInput as ITextMeshProInputField_Wrapper).onValueChanged.AddListener(OnInputValueChanged);
            (_passwordInput as ITextMeshProInputField_Wrapper).onValueChanged.AddListener(OnInputValueChanged);
            _forgotPsswdBtn.onClick.AddListener(OnClickForgotPassword);
            _loginBtn.onClick.AddListener(OnClickLogin);
            _magicCodeBtn.onClick.AddListener(OnClickMagicCode);
            _contactBtn.onClick.AddListener(OnClickContact);

            // SetUIInteractable(true) runs OnInputValueChanged, so with both fields still empty
            // the login and magic-code buttons start disabled.
            SetError(string.Empty, string.Empty);
            SetActive(false);
            SetUIInteractable(true);
            UpdateStateText(string.Empty);
            (_errorAdvanced as ITextMeshProUGUI_Wrapper).gameObject.SetActive(false);

            // LoadCredentials is async void, so Init returns before the fields are filled.
            LoadCredentials();
        }
        /// <summary>
        /// Each saved value is decrypted only when present, otherwise the field is cleared. For
        /// example, a saved login with no saved password fills the email and blanks the password.
        /// </summary>
        public async void LoadCredentials()
        {
            Tuple<string, string> savedText = await OdooLogin.TryGetSavedCredentials();
            if (string.IsNullOrEmpty(savedText.Item1))
            {
                (_loginInput as ITextMeshProInputField_Wrapper).text = string.Empty;
            }
            else
            {
                (_loginInput as ITextMeshProInputField_Wrapper).text = OdooLogin.DecryptLogin(savedText.Item1);
            }
            if (string.IsNullOrEmpty(savedText.Item2))
            {
                (_passwordInput as ITextMeshProInputField_Wrapper).text = string.Empty;
            }
            else
            {
                (_passwordInput as ITextMeshProInputField_Wrapper).text = OdooLogin.DecryptPassword(savedText.Item2);
            }
        }

        /// <summary>
        /// It is static, so it can run before any view exists; its result goes to
        /// FinalizeLoadSession.
        /// </summary>
        public static async Task<OdooUser> LoadSession()
        {
            return await OdooLogin.TryLoadOdooSession();
        }
        /// <summary>
        /// Returns true exactly when the session failed to load. In that case it also fires
        /// _rebuildEvent itself. A null user leaves currentUser unchanged.
        /// </summary>
        public bool FinalizeLoadSession(OdooUser loadedUser)
        {
            bool triggerRebuild = false;
            bool sessionLoadFail = false;
            JSONNode serverError = null;
            if (loadedUser != null)
            {
                currentUser = loadedUser;
                if (currentUser.isLogged)
                {
                    SetError(string.Empty, string.Empty);
                    UpdateStateText(string.Empty);
                }
                else
                {
                    sessionLoadFail = true;
                    serverError = currentUser.serverError;
                }
            }
            else
            {
                sessionLoadFail = true;
            }

            if (sessionLoadFail)
            {
                // The server error counts only when it is non-null with at least one child.
                // Otherwise a generic message is shown with no details, and SetError then hides
                // the More information button.
                bool hasServerError = serverError != null && serverError.count > 0;
                string errMessage;
                string errAdvanced = string.Empty;
                if (hasServerError)
                {
                    errMessage = __SESSION_LOAD_ERROR_MSG;
                    // The "data" child supplies the exception name and message. The four lines use
                    // TextMeshPro rich-text indent and colour tags.
                    JSONClass error = serverError["data"].AsObject;
                    errAdvanced = $"<indent=10%>Code=<b><color=#FFEF6B>{serverError["code"].value}</color></b></indent>\n" +
                        $"<indent=10%>Message=<b><color=#FFEF6B>{serverError["message"].value}</color></b></indent>\n" +
                        $"<indent=10%>Exception=<color=#FFEF6B>{error["name"].value}</color></indent>\n" +
                        $"<indent=10%>Exception message=<color=#FFEF6B>{error["message"].value}</color></indent>";
                }
                else
                {
                    errMessage = $"Impossible de charger les informations du compte e-space ZALRAZO !";
                }
                SetError(errMessage, errAdvanced);
                UpdateStateText(string.Empty);
                DoBlink();
                _rebuildEvent?.Invoke();
                triggerRebuild = true;
            }
            return triggerRebuild;
        }

        public void SetActive(bool value)
        {
            if (_root.IsComponentDestroyed() == false)
            {
                _root.SetActive(value);
            }
            if (value)
            {
                (_loginInput as ITextMeshProInputField_Wrapper).Select();
            }
        }

        /// <summary>
        /// The argument is ignored, and both fields are read fresh. With an email of "a@b" and an
        /// empty password, login is disabled and magic code stays enabled.
        /// </summary>
        private void OnInputValueChanged(string newValue)
        {
            string email = (_loginInput as ITextMeshProInputField_Wrapper).text;
            string password = (_passwordInput as ITextMeshProInputField_Wrapper).text;
            _loginBtn.interactable = !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password);
            if (_loginBtnLoadingImage.IsComponentDestroyed() == false)
            {
                _loginBtnLoadingImage.SetActive(false);
            }
            _magicCodeBtn.interactable = !string.IsNullOrEmpty(email);
        }
        /// <summary>
        /// Enter triggers a login only while the login button is interactable.
        /// SetUIInteractable(false) clears that flag during a login, so holding Enter cannot start
        /// a second request.
        /// </summary>
        public void Update()
        {
            if (UIUtils.enterKeyPressedThisFrame || UIUtils.numpadEnterKeyPressedThisFrame)
            {
                if (_loginBtn.interactable)
                {
                    OnClickLogin();
                }
            }
        }

        /// <summary>
        /// Runs only after an error-free login; true means activation succeeded and the login
        /// counts as done.
        /// </summary>
        abstract protected Task<bool> RunNetworkActivation();
        /// <summary>
        /// This is async void, so exceptions from the awaited calls do not reach any caller.
        /// </summary>
        private async void OnClickLogin()
        {
            SetError(string.Empty, string.Empty);
            UpdateStateText("Connexion en cours...");
            LoginStarted?.Invoke();

            string email = (_loginInput as ITextMeshProInputField_Wrapper).text;
            string password = (_passwordInput as ITextMeshProInputField_Wrapper).text;
            SetUIInteractable(false);

            // The credentials are remembered by default when the slider has been destroyed.
            bool rememberLogin = true;
            if (_keepCredentials.IsDestroyed() == false)
            {
                rememberLogin = _keepCredentials.value;
            }

            (JSONNode result, OdooUser loggedUser) = await OdooLogin.Login(_client, email, password, rememberLogin, UpdateStateText);
            // A returned user is stored even when the response also carries an error.
            if (loggedUser != null)
            {
                currentUser = loggedUser;
            }
            
            bool loginResult = false;
            if (result != null)
            {
                // An absent or empty "error" object means success; any entry turns this into a
                // failed login that shows the server's details.
                JSONNode error = result["error"].AsObject;
                if (error == null || error.count <= 0)
                {
                    // If activation fails, loginResult stays false, so LoginDone(false) fires even
                    // though the server accepted the credentials.
                    if (await RunNetworkActivation())
                    {
                        loginResult = true;
                    }
                    else
                    {
                        SetError("Échec de l'activation des licences", string.Empty);
                    }
                }
                else
                {
                    string errMessage = __LOGIN_ERROR_MSG;
                    JSONClass errorParams = error["data"].AsObject;
                    string errAdvanced = $"<indent=10%>Code=<b><color=#FFEF6B>{error["code"].value}</color></b></indent>\n" +
                        $"<indent=10%>Message=<b><color=#FFEF6B>{error["message"].value}</color></b></indent>\n" +
                        $"<indent=10%>Exception=<color=#FFEF6B>{errorParams["name"].value}</color></indent>\n" +
                        $"<indent=10%>Exception message=<color=#FFEF6B>{errorParams["message"].value}</color></indent>";
                    SetError(errMessage, errAdvanced);
                }
            }
            else
            {
                SetError("Impossible de contacter le serveur", string.Empty);
            }

            // The UI is restored whatever the outcome. LoginDone receives true only when both the
            // login and the activation succeeded.
            SetUIInteractable(true);
            LoginDone?.Invoke(loginResult);
            UpdateStateText("En attente...");
            _rebuildEvent?.Invoke();
        }
        /// <summary>
        /// An empty hook; subclasses override it to release their own subscriptions.
        /// </summary>
        internal virtual void Destroy()
        {
        }

        protected virtual void SetUIInteractable(bool state)
        {
            (_loginInput as ITextMeshProInputField_Wrapper).interactable = state;
            (_passwordInput as ITextMeshProInputField_Wrapper).interactable = state;
            // Order matters here. This call recomputes the login button from the field contents
            // and hides the loading image. The next lines then AND in the state and show the image
            // when locked, so re-enabling turns login on only if both fields are filled.
            OnInputValueChanged(string.Empty);
            _loginBtn.interactable = _loginBtn.interactable && state;
            if (_loginBtnLoadingImage.IsComponentDestroyed() == false)
            {
                _loginBtnLoadingImage.SetActive(!state);
            }
            _forgotPsswdBtn.interactable = state;
            _contactBtn.interactable = state;
        }

        /// <summary>
        /// Opens the page first, then raises ForgotPasswordClicked.
        /// </summary>
        protected void OnClickForgotPassword()
        {
            UnityEngine.Application.OpenURL(OdooLinks.forgotPasswordURL);
            ForgotPasswordClicked?.Invoke();
        }

        protected async void OnClickMagicCode()
        {
            UpdateStateText("Préparation...");
            SetError(string.Empty, string.Empty);
            string insertedEmail = (_loginInput as ITextMeshProInputField_Wrapper).text;
            SetUIInteractable(false);
            _rebuildEvent?.Invoke();
            // The static response-error hook is subscribed only around this request, so server
            // errors reach this view's error display just during the magic-code send.
            OdooLogin.OnJSONResponseError += SendError;
            await OdooLogin.SendMagicCode(_client, insertedEmail, UpdateStateText);
            OdooLogin.OnJSONResponseError -= SendError;
            SetUIInteractable(true);
            _rebuildEvent?.Invoke();
        }
        /// <summary>
        /// The node is ignored, and a fixed message with no details is shown.
        /// </summary>
        private void SendError(JSONNode serverErrorNode)
        {
            SetError($"Échec de le requête, vérifiez votre connexion Internet ou le mail renseigné", string.Empty);
        }
        /// <summary>
        /// Visibility flips based on activeInHierarchy, so the details stay hidden while the error
        /// container itself is inactive.
        /// </summary>
        private void OnClickMoreInformation()
        {
            (_errorAdvanced as ITextMeshProUGUI_Wrapper).gameObject.SetActive(!(_errorAdvanced as ITextMeshProUGUI_Wrapper).gameObject.activeInHierarchy);
            _rebuildEvent?.Invoke();
        }

        protected void OnClickContact()
        {
            // The contact window opens only if the ticket singleton still exists.
            if (UIOdooTicket.instance.IsDestroyed() == false)
            {
                UIOdooTicket.instance.ShowWindow(OdooTicket.OdooTicketData.TicketType.contact);
            }
        }

        /// <summary>
        /// A null or empty message hides the state text object.
        /// </summary>
        public void UpdateStateText(string message)
        {
            (_stateMessage as ITextMeshProUGUI_Wrapper).gameObject.SetActive(!string.IsNullOrEmpty(message));
            (_stateMessage as ITextMeshProUGUI_Wrapper).text = message;
        }
        /// <summary>
        /// The container shows when either message is non-empty, and the details button shows only
        /// with advanced text. The advanced text object's visibility is left to
        /// OnClickMoreInformation. For example, SetError("x", "") shows the container and message
        /// but no button.
        /// </summary>
        public void SetError(string simpleErrorMsg, string advancedErrorMsg)
        {
            _errorContainer.SetActive(!string.IsNullOrEmpty(advancedErrorMsg) || !string.IsNullOrEmpty(simpleErrorMsg));
            (_errorMessage as ITextMeshProUGUI_Wrapper).gameObject.SetActive(!string.IsNullOrEmpty(simpleErrorMsg));
            (_errorMessage as ITextMeshProUGUI_Wrapper).text = simpleErrorMsg;
            _moreInformationButton.gameObject.SetActive(!string.IsNullOrEmpty(advancedErrorMsg));
            (_errorAdvanced as ITextMeshProUGUI_Wrapper).text = advancedErrorMsg;
        }

        public void CancelBlink()
        {
            if (_blink != null)
            {
                // Kill(false) stops the sequence without completing it, so OnComplete does not
                // run; the resting colours are therefore restored here by hand.
                _blink.Kill(false);
                _forgotPsswdBtn.image.color = new Color(0,162/255f,1,1);
                _magicCodeBtn.image.color = new Color(0, 162 / 255f, 1, 1);

                _blink = null;
            }
        }

        /// <summary>
        /// Each loop fades both buttons together (Join) to the highlight colour, then back to the
        /// resting colour. With the defaults, 5 loops × 2 × 0.5 s = 5 s.
        /// </summary>
        public void DoBlink(float singleBlink = 0.5f, Ease inEase = Ease.InOutQuad, Ease outEase = Ease.InOutQuad, int loops = 5)
        {
            // Only one blink runs at a time: this kills any previous sequence and resets the
            // colours first.
            CancelBlink();

            Sequence seq = DOTween.Sequence();

            seq.Append(_forgotPsswdBtn.image.DOColor(new Color(255/255f, 0.611f, 0/255f, 1), singleBlink).SetEase(inEase));
            seq.Join(_magicCodeBtn.image.DOColor(new Color(255 / 255f, 0.611f, 0 / 255f, 1), singleBlink).SetEase(inEase));
            seq.Append(_forgotPsswdBtn.image.DOColor(new Color(0 / 255f, 162 / 255f, 1, 1), singleBlink).SetEase(outEase));
            seq.Join(_magicCodeBtn.image.DOColor(new Color(0 / 255f, 162 / 255f, 1, 1), singleBlink).SetEase(outEase));
            seq.SetLoops(loops);
            // On natural completion the resting colours are reapplied and _blink is cleared, so a
            // later CancelBlink does nothing.
            seq.OnComplete(() =>
            {
                _forgotPsswdBtn.image.color = new Color(0, 162 / 255f, 1, 1);
                _magicCodeBtn.image.color = new Color(0, 162 / 255f, 1, 1);
                _blink = null;
            });
            _blink = seq;
        }
    }
}
