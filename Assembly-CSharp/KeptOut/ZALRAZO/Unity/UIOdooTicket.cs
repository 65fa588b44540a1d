/*
 * Drives a support-ticket form window. AsyncInit resolves the input wrappers, and ShowWindow then
 * resets the form and opens it for a chosen ticket type. Input changes toggle the send button, and
 * Send validates the form, builds a JSON payload and posts it as a JSON-RPC request. The
 * description combines the HTML-escaped message with HTML tables of contact, hardware and software
 * details. The response's error or result object decides whether an error panel or the ticket
 * number is shown, while SetLockState hides inputs behind the loading screen during the request.
 * AsyncInit must finish before ShowWindow or Send, since both use the wrappers it resolves.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ZALRAZO.Unity.License;
using ZALRAZO.Unity.Events;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.Network;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SystemInfo = ZALRAZO.Unity.ThreadSafe.SystemInfo;

namespace ZALRAZO.Unity
{
    public class UIOdooTicket : MonoBehaviour, IAsyncInitable
    {
        /// <summary>
        /// The same endpoint serves as the POST target in Send and as the client's BaseAddress in
        /// GetHttpClient.
        /// </summary>
        private const string __URL = "https://tickets.example/api/helpdesk/v1/Ticket/New";

        /// <summary>
        /// The numeric values double as dropdown option indices: InternalShow and
        /// DropdownValueChanged cast between the two directly, and ShowWindow(int) relies on the
        /// same mapping.
        /// </summary>
        public enum TicketType
        {
            bugReport = 0,
            contact = 1,
            other = 2,
            accountCreation = 3,
        };

        /// <summary>
        /// Set by InternalShow and by the dropdown; read when building the payload, choosing the
        /// project tag and deciding on the version warning.
        /// </summary>
        TicketType _ticketType = TicketType.bugReport;
        [SerializeField, Required]
        Transform _ticketTypeTransform = null;
        /// <summary>
        /// Each wrapper field is resolved from its serialized transform in AsyncInit and stays null
        /// until then.
        /// </summary>
        ITextMeshProDropdown_Wrapper _ticketTypeDropdown = null;
        [SerializeField, Required]
        Transform _nameTransform = null;
        ITextMeshProInputField_Wrapper _name = null;
        [SerializeField, Required]
        Transform _emailTransform = null;
        ITextMeshProInputField_Wrapper _email = null;
        [SerializeField, Required]
        Transform _messageTitleTransform = null;
        ITextMeshProInputField_Wrapper _messageTitle = null;
        [SerializeField, Required]
        Transform _messageContentTransform = null;
        ITextMeshProInputField_Wrapper _messageContent = null;
        [SerializeField, Required]
        Transform _addressTransform = null;
        ITextMeshProInputField_Wrapper _address = null;
        [SerializeField, Required]
        Transform _schoolTransform = null;
        ITextMeshProInputField_Wrapper _school = null;
        [SerializeField, Required]
        Transform _resultTransform = null;
        ITextMeshProUGUI_Wrapper _result = null;
        [SerializeField, Required]
        Transform _errorTransform = null;
        ITextMeshProUGUI_Wrapper _error = null;
        [SerializeField, Required]
        Button _sendButton = null;
        [SerializeField, Required]
        Button _closeButton = null;
        [SerializeField, Required]
        GameObject _loadingScreen = null;

        UIWindow _uiWindow = null;
        XRPlayer _xrPlayer = null;
        [SerializeField, Optional]
        string _overridenProjectTag = null;

        /// <summary>
        /// ShowWarning compares these two versions and writes the version notice only when both are
        /// set and differ.
        /// </summary>
        public string currentAppVersion { get; set; }
        public string remoteAppVersion { get; set; }

        [SerializeField, Optional]
        GameObject _versionWarningPopup = null;
        [SerializeField, Optional]
        Transform _versionWarningTransform = null;
        ITextMeshProUGUI_Wrapper _versionWarning = null;

        public const string __ZALRAZO_SUPPORT_URL = "https://support.example";
        public const string __FAQ_FILE = "FAQ-launcher.pdf";
        /// <summary>
        /// Built at compile time from the support root, a fixed folder and the FAQ file name.
        /// </summary>
        public const string __FAQ_URL = __ZALRAZO_SUPPORT_URL + "/launcher-v2/" + __FAQ_FILE;

        /// <summary>
        /// Exposes the stored type; derived classes may override it.
        /// </summary>
        public virtual TicketType ticketType => _ticketType;

        public string asyncInitFamily
        {
            get { return "003_XR_UI"; }
        }

        public bool asyncInitDone { get; private set; } = false;

        public void Awake()
        {
            // Registering in Awake lets the manager run AsyncInit later; OnDestroy unregisters to
            // match.
            AsyncInitializerManager.Register(this, AsyncInitLevel.Optional);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public IEnumerator AsyncInit()
        {
            // Wait last init function ends
            yield return null;

            // The loading overlay starts hidden; SetLockState toggles it around a send.
            _loadingScreen.SetActive(false);

            if (_versionWarningPopup != null)
            {
                // The warning label is resolved only when the popup exists, which matches the null
                // check in ShowWarning.
                _versionWarning = _versionWarningTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }
            _uiWindow = GetComponent<UIWindow>();
            // Looked up on parent objects and may be null; GetProjectTag falls back to "SDK" in
            // that case.
            _xrPlayer = GetComponentInParent<XRPlayer>();
            _ticketTypeDropdown = _ticketTypeTransform.GetComponent<ITextMeshProDropdown_Wrapper>();
            // Only the dropdown and the four required inputs get listeners, so address and school
            // never affect the send button.
            _ticketTypeDropdown.onValueChanged.AddListener(DropdownValueChanged);
            _name = _nameTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _name.onValueChanged.AddListener(InputValueChanged);
            _email = _emailTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _email.onValueChanged.AddListener(InputValueChanged);
            _messageTitle = _messageTitleTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _messageTitle.onValueChanged.AddListener(InputValueChanged);
            _messageContent = _messageContentTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _messageContent.onValueChanged.AddListener(InputValueChanged);
            _address = _addressTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _school = _schoolTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _error = _errorTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _result = _resultTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            // The window stays hidden until ShowWindow, and asyncInitDone is raised only after
            // every field has been wired.
            _uiWindow.Hide(false);

            asyncInitDone = true;
        }

        public void ShowWindow(TicketType ticketType)
        {
            InternalShow(ticketType);
        }

        /// <summary>
        /// For UI bindings that can only pass an int. The cast has no range check, so an
        /// out-of-range value matches no case in InternalShow's switch and leaves the dropdown as
        /// it was.
        /// </summary>
        public void ShowWindow(int ticketType)
        {
            InternalShow((TicketType)ticketType);
        }

        void InternalShow(TicketType ticketType)
        {
            // Unlocks inputs that a previous send may have left locked, and disables send until
            // InputValueChanged finds every required field valid.
            SetLockState(false);

            _sendButton.interactable = false;
            // Clears name, email, title and content, and hides both the error and the result
            // labels.
            ResetView();

            _ticketType = ticketType;

            if (_versionWarningPopup != null)
            {
                _versionWarningPopup.SetActive(false);
            }

            // Bug reports also show the version warning. Account creation hides the dropdown and
            // pre-fills title and body, so the user only needs to supply a name and an email.
            switch (_ticketType)
            {
                case TicketType.bugReport:
                    ShowWarning();
                    _ticketTypeDropdown.gameObject.SetActive(true);
                    _ticketTypeDropdown.value = (int)_ticketType;
                    break;

                case TicketType.contact:
                case TicketType.other:
                    _ticketTypeDropdown.gameObject.SetActive(true);
                    _ticketTypeDropdown.value = (int)_ticketType;
                    break;

                case TicketType.accountCreation:
                    _ticketTypeDropdown.gameObject.SetActive(false);
                    _messageTitle.text = "Demande de création de compte ZALRAZO";
                    _messageContent.text = "Bonjour,\n" +
                        "Je souhaite créer un compte pour le portail de licences ZALRAZO.";
                    break;
            }
            // Moving the window to the last sibling draws it above the other UI elements under the
            // same parent.
            transform.SetAsLastSibling();
            _uiWindow.Show();
        }

        void ShowWarning()
        {
            if (_versionWarningPopup != null)
            {
                // For example, current "1.2" and remote "1.3" write the version notice. If either
                // value is empty or the two match, the label keeps its existing text.
                if (!string.IsNullOrEmpty(currentAppVersion) && !string.IsNullOrEmpty(remoteAppVersion) && remoteAppVersion != currentAppVersion)
                {
                    _versionWarning.text = $"Attention, vous utilisez la version <b><color=#FFEF6B>{currentAppVersion}</color></b> de l'e-space ZALRAZO alors que la version <b><color=#FFEF6B>{remoteAppVersion}</color></b> est disponible, assurez-vous de toujours avoir la dernière version avant de soumettre un ticket de bug.";
                }

                // The FAQ and tutorial paragraph is appended to the label's current text, so it
                // follows the version notice when one was just written.
                _versionWarning.text = $"{_versionWarning.text}\n\nPour des questions à propos du matériel, consultez la <b>FAQ depuis l'e-space ZALRAZO</b>. Vous pouvez également accéder à des <b>tutoriels vidéo</b> depuis l'e-space ZALRAZO.";
                _versionWarningPopup.SetActive(true);
            }
        }

        JSONNode GetJSONParams()
        {
            // The keys written here become the params object of the JSON-RPC body that PostAsync
            // builds.
            JSONNode data = new JSONClass();
            data["name"].AsString = _name.text;
            data["email"].AsString = _email.text;
            data["team"].AsString = "📘 Support (numérique)";

            // Account creation uses a fixed project, category and subject. The other types take
            // the project from GetProjectTag and use the user's title as the subject.
            if (_ticketType == TicketType.accountCreation)
            {
                data["project"].AsString = "LAUNCH";
                data["category"].AsString = "Numérique";
                data["channel"].AsString = "E-Space";
                data["subject"].AsString = "Création de compte";
            }
            else
            {
                data["project"].AsString = GetProjectTag();

                // Only bug reports get their own category; contact and other fall to the default.
                switch (_ticketType)
                {
                    case TicketType.bugReport:
                        data["category"].AsString = "Rapport de Bug";
                        break;

                    default:
                        data["category"].AsString = "Numérique";
                        break;
                }

                data["channel"].AsString = "E-Space";
                data["subject"].AsString = _messageTitle.text;
            }

            // The contact table also carries the optional address and school, even when they are
            // empty; AppendHTMLTableRow encodes each value.
            string html = StartHTMLTable("Contact");
            html = AppendHTMLTableRow(html, "Nom Prénom", _name.text);
            html = AppendHTMLTableRow(html, "Email", _email.text);
            html = AppendHTMLTableRow(html, "Adresse", _address.text);
            html = AppendHTMLTableRow(html, "Établissement", _school.text);
            html = EndHTMLTable(html);

            // Encoding happens before newlines become <br>, so the tags survive while user markup
            // is escaped. For example, "a<b\nc" becomes "a&lt;b<br>c".
            string formattedMessage = WebUtility.HtmlEncode(_messageContent.text).Replace("\n", "<br>");
            // The description is laid out as the message, then the contact table, then the system
            // information, separated by triple line breaks.
            formattedMessage = $"{formattedMessage}<br><br><br>{html}<br><br><br>{GetSystemInformation()}"; ;
            data["description"].AsString = formattedMessage;
            return data;
        }

        /// <summary>
        /// Precedence is the serialized override, then the application license, then the developer
        /// license, then "Prospection" for contact or other tickets, and "SDK" otherwise. Without
        /// an XRPlayer, the result is "SDK" whenever no override is set. For example, with no
        /// override and a player holding no licenses, a bugReport yields "SDK".
        /// </summary>
        protected virtual string GetProjectTag()
        {
            string projectTag = _overridenProjectTag;
            if (string.IsNullOrEmpty(_overridenProjectTag))
            {
                if (_xrPlayer != null)
                {
                    if (_xrPlayer.applicationLicense != null)
                    {
                        projectTag = _xrPlayer.applicationLicense.GetOdooApplicationID();
                    }
                    else if (_xrPlayer.developerLicense != null)
                    {
                        projectTag = _xrPlayer.developerLicense.GetOdooApplicationID();
                    }
                    else if (_ticketType == TicketType.contact || _ticketType == TicketType.other)
                    {
                        projectTag = "Prospection";
                    }
                    else
                    {
                        projectTag = "SDK";
                    }
                }
                else
                {
                    projectTag = "SDK";
                }
            }

            return projectTag;
        }

        /// <summary>
        /// Wraps the given params text in a JSON-RPC 2.0 envelope by plain concatenation, so
        /// json_params must already be valid JSON; the default sends empty params.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAsync(string endpoint, HttpClient client, string json_params = "{}")
        {
            HttpContent content = new StringContent(
                "{\"jsonrpc\": \"2.0\", \"params\":" + json_params + "}",
                Encoding.UTF8,
                "application/json"
            );
            HttpResponseMessage res = await client.PostAsync(endpoint, content);
            // A non-success HTTP status throws HttpRequestException here, and Send's catch shows
            // its message in the error label.
            res.EnsureSuccessStatusCode();
            return res;
        }

        /// <summary>
        /// As async void, this returns to its caller at the first await. The catch below handles
        /// anything thrown by the post or by reading the response.
        /// </summary>
        public async void Send()
        {
            // These are the same checks InputValueChanged uses to enable the send button.
            bool isValidEmail = RegexUtils.IsValidEmailAddress(_email.text);
            bool isValidName = !string.IsNullOrEmpty(_name.text);

            bool isValidMessage = !string.IsNullOrEmpty(_messageTitle.text)
                && !string.IsNullOrEmpty(_messageContent.text);

            if (isValidEmail && isValidName && isValidMessage)
            {
                _sendButton.interactable = false;
                SetLockState(true);

                JSONNode data = GetJSONParams();

                try
                {
                    // Each send uses a new client with a 5-second timeout; a timeout surfaces as
                    // an exception that the catch below handles.
                    HttpResponseMessage res = await PostAsync(__URL, GetHttpClient(5), data.ToString());
                    if (res != null)
                    {
                        string content = res.Content.ReadAsStringAsync().Result;
                        JSONNode obj = JSON.Parse(content);

                        // An error object with any members means the server rejected the ticket.
                        // Its code and message, plus the name and message from its data object,
                        // are shown.
                        JSONNode e = obj["error"].AsObject;
                        if (e != null && e.count > 0)
                        {
                            _result.gameObject.SetActive(true);
                            _result.text = $"Impossible d'envoyer la requête";
                            _errorTransform.gameObject.SetActive(true);

                            JSONNode edata = e["data"].AsObject;

                            _error.text = $"<b>Erreur :</b>\n" +
                                $"<indent=10%>Code=<b><color=#FFEF6B>{e["code"].value}</color></b></indent>\n" +
                                $"<indent=10%>Message=<b><color=#FFEF6B>{e["message"].value}</color></b></indent>\n" +
                                $"<indent=10%>Exception=<color=#FFEF6B>{edata["name"].value}</color></indent>\n" +
                                $"<indent=10%>Exception message=<color=#FFEF6B>{edata["message"].value}</color></indent>";
                            // Unlocks the form so the user can correct it and resend; the entered
                            // contents are kept.
                            SetLockState(false);

                            UIStretchToParent.PropagateToChildren(transform);
                        }
                        else
                        {
                            _errorTransform.gameObject.SetActive(false);

                            JSONNode o = obj["result"].AsObject;
                            _result.gameObject.SetActive(true);
                            // The ticket field of the result object holds the reference shown to
                            // the user.
                            _result.text = $"Votre ticket <b>{o["ticket"].value.ToString()}</b> a bien été envoyé.";

                            UIStretchToParent.PropagateToChildren(transform);
                            // Only the close button is re-enabled here; the other inputs stay
                            // locked from SetLockState(true). ResetView then clears the form and
                            // error but keeps the success message.
                            _closeButton.interactable = true;
                            _loadingScreen.SetActive(false);
                            ResetView(true, false);
                        }

                    }
                }
                catch (Exception e)
                {
                    // Any exception from the try block ends up here, with its message shown and
                    // the form unlocked for another attempt.
                    _errorTransform.gameObject.SetActive(true);
                    _error.text = e.Message;
                    UIStretchToParent.PropagateToChildren(transform);
                    SetLockState(false);
                    Debug.LogException(e);
                }

            }
            else
            {
                _errorTransform.gameObject.SetActive(true);
                _error.text = string.Empty;
                // An invalid email gets its own message. Otherwise the email is valid, so at least
                // one of name, title or content must be empty.
                if (!isValidEmail)
                {
                    _error.text = "Votre addesse mail n'est pas valide\n";
                }
                else
                {
                    _error.text = $"{_error.text}Un des champs du formulaire est vide";
                }
                SetLockState(false);
                UIStretchToParent.PropagateToChildren(transform);
            }
        }

        /// <summary>
        /// Builds a client with a cookie handler, a timeout in seconds and a JSON Accept header,
        /// creating a fresh CookieContainer when none is passed.
        /// </summary>
        public static HttpClient GetHttpClient(int timeout, CookieContainer cookies = null)
        {
            if (cookies == null)
            {
                cookies = new CookieContainer();
            }

            var httpHandler = new HttpClientHandler() { CookieContainer = cookies };

            HttpClient client = new HttpClient(httpHandler);
            client.Timeout = TimeSpan.FromSeconds(timeout);
            // PostAsync passes an absolute URL, which takes precedence over this BaseAddress.
            client.BaseAddress = new Uri(__URL);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            return client;
        }

        /// <summary>
        /// Address and school are left as they are. The flags let Send clear the error while
        /// keeping the success message.
        /// </summary>
        void ResetView(bool resetError = true, bool resetResult = true)
        {
            _messageContent.text = string.Empty;
            _messageTitle.text = string.Empty;
            _email.text = string.Empty;
            _name.text = string.Empty;

            if (resetError)
            {
                _error.text = string.Empty;
                _error.gameObject.SetActive(false);
            }
            if (resetResult)
            {
                _result.text = string.Empty;
                _result.gameObject.SetActive(false);
            }
        }

        void SetLockState(bool state)
        { 
            // Passing true shows the loading screen and disables every input, including close. The
            // send button is never touched here, so callers manage it themselves.
            _loadingScreen.gameObject.SetActive(state);
            _name.interactable = !state;
            _email.interactable = !state;
            _ticketTypeDropdown.interactable = !state;
            _messageTitle.interactable = !state;
            _messageContent.interactable = !state;
            _closeButton.interactable = !state;
        }

        string GetSystemInformation()
        {
            // Supplies the host and domain names used in the hardware table.
            System.Net.NetworkInformation.IPGlobalProperties properties = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();

            // Builds two HTML tables, one for hardware and host details and one for license and
            // application details, and joins them with line breaks.
            string html = StartHTMLTable("Informations matérielles");
            html = AppendHTMLTableRow(html, "operating system", SystemInfo.operatingSystem);
            html = AppendHTMLTableRow(html, "processor type", SystemInfo.processorType);
            html = AppendHTMLTableRow(html, "system memory size", SystemInfo.systemMemorySize.ToString());
            html = AppendHTMLTableRow(html, "graphics device name", SystemInfo.graphicsDeviceName);
            html = AppendHTMLTableRow(html, "graphics device vendor", SystemInfo.graphicsDeviceVendor);
            html = AppendHTMLTableRow(html, "graphics device vendorID", SystemInfo.graphicsDeviceVendorID.ToString());
            html = AppendHTMLTableRow(html, "device model", SystemInfo.graphicsDeviceVersion);
            html = AppendHTMLTableRow(html, "device type", SystemInfo.deviceType.ToString());
            html = AppendHTMLTableRow(html, "device name", SystemInfo.deviceName);
            html = AppendHTMLTableRow(html, "device unique identifier", SystemInfo.deviceUniqueIdentifier);
            html = AppendHTMLTableRow(html, "machine name", SystemInfo.deviceType.ToString());
            html = AppendHTMLTableRow(html, "user name", Environment.MachineName);
            html = AppendHTMLTableRow(html, "host name", properties.HostName);
            html = AppendHTMLTableRow(html, "domain name", properties.DomainName);
            html = EndHTMLTable(html);

            bool usingDongle = false;
            string digest = StartHTMLTable("Informations logicielles");
            // GetHardwareIdentifier also reports through usingDongle whether a dongle was used,
            // and the next row records that flag.
            digest = AppendHTMLTableRow(digest, "hardwareID", LicenseBase.GetHardwareIdentifier(ref usingDongle));
            digest = AppendHTMLTableRow(digest, "usingDongle", usingDongle.ToString());
            digest = AppendHTMLTableRow(digest, "reference", XREnvironment.applicationReference);
            digest = AppendHTMLTableRow(digest, "exe path", XREnvironment.appExePath);
            digest = AppendHTMLTableRow(digest, "manifest path", XREnvironment.manifestPath);
            digest = AppendHTMLTableRow(digest, "version", XREnvironment.version);

            XR.Manifest.Data manifestData = null;
            XR.UserManifest.Data userData = null;
            XR.ClassManifest.Data classManifestData = null;

            // With an active user, the user and class manifests come from that user and the
            // application manifest is loaded from manifestFile. Otherwise, if the manifest folder
            // exists, a load is attempted for each .json file found. The loop stops at the first
            // success and leaves manifestData null if none succeeds.
            if (NotifyManager.isActiveUserAssigned)
            {
                userData = (NotifyManager.instance.activeUser as UserBase).manifestData;
                classManifestData = (NotifyManager.instance.activeUser as UserBase).classManifestData;

                manifestData = new XR.Manifest.Data();
                manifestData.Load(XREnvironment.manifestFile);
            }
            else if (Directory.Exists(XREnvironment.manifestPath))
            {
                string[] publicFiles = Directory.GetFiles(XREnvironment.manifestPath);
                foreach (var publicFile in publicFiles)
                {
                    if (PathEx.GetExtension(publicFile) == ".json")
                    {
                        manifestData = new XR.Manifest.Data();
                        if (manifestData.Load(XREnvironment.manifestFile))
                        {
                            break;
                        }
                        else
                        {
                            manifestData = null;
                        }
                    }
                }
            }


            // Rows from each source appear only when that source was loaded, so the software table
            // may end right after the version row.
            if (manifestData != null)
            {
                digest = AppendHTMLTableRow(digest, "application version", manifestData.applicationVersion);
                digest = AppendHTMLTableRow(digest, "application name", manifestData.applicationName);
            }

            if (userData != null)
            {
                digest = AppendHTMLTableRow(digest, "user first name", userData.firstname);
                digest = AppendHTMLTableRow(digest, "user last name", userData.lastname);
                digest = AppendHTMLTableRow(digest, "user manifest path", userData.manifestFile);
            }

            if (classManifestData != null)
            {
                digest = AppendHTMLTableRow(digest, "class", classManifestData.formattedClass);
                digest = AppendHTMLTableRow(digest, "class manifest path", classManifestData.manifestFile);
            }
            digest = EndHTMLTable(digest);

            return $"{html}<br><br><br>{digest}";
        }

        static string StartHTMLTable(string title)
        {
            // Opens a table with a header cell spanning both columns; the title is inserted as
            // given, without encoding.
            return $"<table><thread><tr><th colspan=\"2\">{title}</th></tr></thread><tbody>";
        }

        static string EndHTMLTable(string table)
        {
            // Closes only the body and the table, so it must follow a StartHTMLTable result.
            return $"{table}</tbody></table>";
        }

        static string AppendHTMLTableRow(string table, string col1, string col2)
        {
            // Returns a new string with one row appended, with both cells HTML-encoded; for
            // example, "a&b" becomes "a&amp;b".
            return $"{table}<tr><td>{WebUtility.HtmlEncode(col1)}</td><td>{WebUtility.HtmlEncode(col2)}</td></tr>";
        }

        void DropdownValueChanged(int newVal)
        {
            // Keeps _ticketType in step with the dropdown so GetJSONParams uses the user's choice;
            // only switching to bug report shows the warning.
            _ticketType = (TicketType)newVal;

            switch (_ticketType)
            {
                case TicketType.bugReport:
                    ShowWarning();
                    break;
            }
        }

        void InputValueChanged(string newVal)
        {
            // The argument is ignored; all four required fields are re-read on every change, so
            // the button reflects the whole form.
            bool isNameValid = !string.IsNullOrEmpty(_name.text);
            bool isMailValid = RegexUtils.IsValidEmailAddress(_email.text);
            bool isMessageTitleValid = !string.IsNullOrEmpty(_messageTitle.text);
            bool isMessageContentValid = !string.IsNullOrEmpty(_messageContent.text);

            _sendButton.interactable = isNameValid
                && isMailValid
                && isMessageTitleValid
                && isMessageContentValid;
        }

        public void OpenFAQ()
        {
            // The reachability check starts without being awaited, so the popup is hidden at once.
            OpenFAQInternal();
            _versionWarningPopup.SetActive(false);
        }

        async void OpenFAQInternal()
        {
            Network.URLData urlData = new Network.URLData(__FAQ_URL);
            await Network.CheckForInternetConnectionTaskAsync(urlData);
            // The FAQ opens in the in-app browser only when the URL passes the connectivity check;
            // otherwise nothing is shown.
            if (urlData.isReachable)
            {
                UIWebBrowserInstance.instance.Open("F.A.Q.", __FAQ_URL, true);
            }
        }
    }
}
