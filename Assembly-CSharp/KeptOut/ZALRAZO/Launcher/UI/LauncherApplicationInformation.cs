/*
 * Shows a popup explaining why an application cannot start, chosen by the license state passed to
 * Show. It fills either a no-license panel, whose website button appears only when the site is
 * reachable, or a license panel that lists serials as reusable key rows. Show restarts a coroutine
 * that sets the texts, buttons and rows, then waits for FinalizeShowCoroutine. Clicking a row runs
 * OnClickActivateSerial, which awaits activation, refreshes the rows and buttons from the license
 * data and broadcasts UPDATE_APP_LICENSE through NotifyManager. A failed activation shows an error
 * panel that FixedUpdate hides ten seconds later, and the download and launch clicks reuse the
 * entry and target stored by the last Show.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Launcher.License;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.Network;
using static ZALRAZO.Utils.Network.Network;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Popup with a single static instance, driven by Show and by button callbacks wired outside
    /// this class.
    /// </summary>
    public class LauncherApplicationInformation : PopupBase
    {
        /// <summary>
        /// Default catalog address, used when the partner data has no "catalogLink" text.
        /// </summary>
        const string __CATALOG_URL = "https://public-support.example/launcher-v2/Catalogue_RV_2020.pdf";

        /// <summary>
        /// Assigned in Awake, so the most recently awakened popup is the one reachable from here.
        /// </summary>
        public static LauncherApplicationInformation instance { get; private set; }

        [SerializeField, Required] Transform _mainTitleTransform = null;
        /// <summary>
        /// Resolved from its transform in InternalInit and null before that; the other wrapper
        /// fields below follow the same pattern.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _mainTitleText = null;

        [SerializeField, Required] Transform _headerTitleTransform = null;
        private ITextMeshProUGUI_Wrapper _headerTitleText = null;

        [SerializeField, Required] Transform _descriptionTransform = null;
        private ITextMeshProUGUI_Wrapper _description = null;

        /// <summary>
        /// Only shown or hidden, together with the description, and never given text of its own.
        /// </summary>
        [SerializeField, Required] Transform _descriptionLabelTransform = null;
        
        [SerializeField, Required] Transform _existsDisclaimerMessageTransform = null;
        private ITextMeshProUGUI_Wrapper _existsDisclaimerMessage = null;

        [SerializeField, Required] Transform _licenseActivationErrorTransform = null;
        private ITextMeshProUGUI_Wrapper _licenseActivationError = null;

        [SerializeField, Required] Transform _contactTextTransform = null;
        private ITextMeshProUGUI_Wrapper _contactText = null;

        [SerializeField, Required] Button _webButton = null;
        [SerializeField, Required] Button _downloadButton = null;
        [SerializeField, Required] Button _launchButton = null;

        #region NO LICENSE CONTENT

        /// <summary>
        /// Panel shown only for NOT_AVAILABLE_FOR_ACTIVATION; ShowInternal keeps it and the license
        /// panel mutually exclusive.
        /// </summary>
        [SerializeField, Required] GameObject _contentNoLicense = null;

        #endregion

        #region LICENSE ACTIVATION CONTENT

        [SerializeField, Required] GameObject _contentLicenseActivation = null;

        [SerializeField, Required] Transform _licenseHeaderTitleTransform = null;
        private ITextMeshProUGUI_Wrapper _licenseHeaderTitleText = null;

        [SerializeField, Required] GameObject _licenseKeyPrefab = null;
        /// <summary>
        /// Parent under which new key rows from _licenseKeyPrefab are created.
        /// </summary>
        [SerializeField, Required] Transform _licenseKeysParent = null;

        #endregion

        /// <summary>
        /// Time.time at which an activation error was shown, or -1 when no timed error is pending;
        /// FixedUpdate compares against it.
        /// </summary>
        float _lastErrorShow = -1;
        /// <summary>
        /// Pool of key rows reused across Show calls. It only grows, and rows beyond those filled
        /// by a Show are left hidden or in their earlier state.
        /// </summary>
        List<UILicenseKey> _cachedLienceKeys = new List<UILicenseKey>();
        /// <summary>
        /// Set while an activation request is in flight, so that clicks on other rows are ignored
        /// until it ends.
        /// </summary>
        bool _pendingActivation = false;
        /// <summary>
        /// Saved by ShowInternal, because the click handlers run later and need the values from the
        /// last Show.
        /// </summary>
        bool _requestDownload = false;
        ApplicationCustomData.Entry _applicationCustomDataEntry;
        Target _target;

        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        public override void Awake()
        {
            // The instance is published before base.Awake runs.
            instance = this;
            base.Awake();
        }

        protected override IEnumerator InternalInit()
        {
            _mainTitleText = _mainTitleTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _headerTitleText = _headerTitleTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _contactText = _contactTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _licenseHeaderTitleText = _licenseHeaderTitleTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _description = _descriptionTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _existsDisclaimerMessage = _existsDisclaimerMessageTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _licenseActivationError = _licenseActivationErrorTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            // The error text sits inside a container, and hiding that parent hides the whole error
            // block until an error sets it active.
            _licenseActivationErrorTransform.parent.gameObject.SetActive(false);

            yield return null;
        }

        void FixedUpdate()
        {
            // Example: an error shown at Time.time 42 stays visible until the first FixedUpdate
            // after 52, then the panel is hidden and the layout rebuilt. A value of -1 disables
            // the check.
            if (_lastErrorShow > 0 && Time.time > _lastErrorShow + 10.0f)
            {
                _lastErrorShow = -1;
                _licenseActivationErrorTransform.parent.gameObject.SetActive(false);
                RebuildLayout();
            }
        }

        public void Show(ApplicationCustomData.Entry applicationCustomDataEntry, Target target, LicenseState licenseState, bool requestDownload, bool isInstalled = false)
        {
            // Cancels a previous ShowInternal that may still be waiting on a URL check, so that
            // two coroutines never fill the popup at once. This also stops a running catalog
            // coroutine.
            StopAllCoroutines();
            StartCoroutine(ShowInternal(applicationCustomDataEntry, target, licenseState, requestDownload, isInstalled));
        }

        IEnumerator ShowInternal(ApplicationCustomData.Entry applicationCustomDataEntry, Target target, LicenseState licenseState, bool requestDownload, bool isInstalled)
        {
            // The no-key disclaimer starts hidden and is turned on only when no serial qualifies.
            _existsDisclaimerMessage.gameObject.SetActive(false);
            _requestDownload = requestDownload;
            _applicationCustomDataEntry = applicationCustomDataEntry;
            _target = target;
            // Contact text is replaced only when both contact values exist; otherwise it keeps its
            // previous content.
            if (PartnershipManager.ContainsElements("contactMail", "contactPhone"))
            {
                _contactText.text = $"Pour plus d'informations, contactez {LauncherOptionsSettings.partner} :\n\t - Mail : {PartnershipManager.GetTextData("contactMail")}\n\t - Téléphone : {PartnershipManager.GetTextData("contactPhone")}";
            }

            _contentNoLicense.SetActive(licenseState == LicenseState.NOT_AVAILABLE_FOR_ACTIVATION);
            _contentLicenseActivation.SetActive(licenseState != LicenseState.NOT_AVAILABLE_FOR_ACTIVATION);

            if (licenseState == LicenseState.NOT_AVAILABLE_FOR_ACTIVATION)
            {
                _mainTitleText.text = $"Pas de licence disponible";

                // The "soon" and "not activated" cases differ only in the header text.
                if (applicationCustomDataEntry.isSoon)
                {
                    _headerTitleText.text = $"L'application \"<b>{_applicationCustomDataEntry.name}</b>\" n'est pas encore disponible pour le moment.";

                    // Description and its label are hidden together when the description is null
                    // or empty.
                    _descriptionTransform.gameObject.SetActive(!string.IsNullOrEmpty(_applicationCustomDataEntry.applicationDescription));
                    _descriptionLabelTransform.gameObject.SetActive(!string.IsNullOrEmpty(_applicationCustomDataEntry.applicationDescription));
                    _description.text = _applicationCustomDataEntry.applicationDescription;

                    // The coroutine waits for the reachability check of the website. The button is
                    // shown only when the site is reachable and PartnershipManager.IsZALRAZO() is
                    // true.
                    URLData urlData = new URLData(_applicationCustomDataEntry.applicationWebsite);
                    Network.CheckForInternetConnectionTaskAsync(urlData);
                    yield return urlData.WaitForValidation();

                    _webButton.interactable = urlData.isReachable;
                    _webButton.gameObject.SetActive(urlData.isReachable && PartnershipManager.IsZALRAZO());
                }
                else
                {
                    _headerTitleText.text = $"L'application \"<b>{_applicationCustomDataEntry.name}</b>\" n'est pas encore activée sur cet ordinateur." +
                        $" Si vous avez acheté cette application et qu'elle n'est pas activée, vérifiez que votre ordinateur est bien connecté à internet.";

                    _descriptionTransform.gameObject.SetActive(!string.IsNullOrEmpty(_applicationCustomDataEntry.applicationDescription));
                    _descriptionLabelTransform.gameObject.SetActive(!string.IsNullOrEmpty(_applicationCustomDataEntry.applicationDescription));
                    _description.text = _applicationCustomDataEntry.applicationDescription;

                    URLData urlData = new URLData(_applicationCustomDataEntry.applicationWebsite);
                    Network.CheckForInternetConnectionTaskAsync(urlData);
                    yield return urlData.WaitForValidation();

                    _webButton.interactable = urlData.isReachable;
                    _webButton.gameObject.SetActive(urlData.isReachable && PartnershipManager.IsZALRAZO());
                }
            }
            else if (licenseState == LicenseState.NOT_ACTIVATED)
            {
                _mainTitleText.text = $"Licence non activée";
                _licenseHeaderTitleText.text = $"L'application <b>{_applicationCustomDataEntry.name}</b> n'est pas encore activée sur cet ordinateur. Vous pouvez activer la licence sur cet écran.";

                // Only one of download or launch is shown, chosen by requestDownload. Download
                // stays disabled until an activation succeeds, and launch is enabled only when the
                // application is installed.
                _downloadButton.gameObject.SetActive(requestDownload);
                _downloadButton.interactable = false;
                _launchButton.gameObject.SetActive(!requestDownload);
                _launchButton.interactable = isInstalled;

                // Every pooled row is hidden first, so rows left over from a previous application
                // do not stay visible.
                for (int i = 0; i < _cachedLienceKeys.Count; i++)
                {
                    _cachedLienceKeys[i].SetActive(false);
                }

                LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);
                if (licenseData != null)
                {
                    int idx = 0;
                    // A serial qualifies when it has activations left and any of its system
                    // strings parses, ignoring case, to the requested target. idx counts
                    // qualifying serials, while sIdx is the position in the license data.
                    for (int sIdx = 0; sIdx < licenseData.serials.Count; sIdx++)
                    {
                        if (licenseData.serials[sIdx].remainingActivations > 0)
                        {
                            bool matchesTarget = false;
                            for (int sysIdx = 0; sysIdx < licenseData.serials[sIdx].systems.Count; sysIdx++)
                            {
                                if (Enum.TryParse(licenseData.serials[sIdx].systems[sysIdx], true, out Target licenseSystem) && licenseSystem == target)
                                {
                                    matchesTarget = true;
                                    break;
                                }
                            }

                            if (matchesTarget)
                            {
                                // A new row is instantiated only when the qualifying count reaches
                                // the pool size; otherwise an existing row is reused.
                                if (idx >= _cachedLienceKeys.Count)
                                {
                                    GameObject go = GameObject.Instantiate(_licenseKeyPrefab, _licenseKeysParent);
                                    _cachedLienceKeys.Add(new UILicenseKey(go));
                                }

                                // Copies are captured because the lambda would otherwise see the
                                // shared loop variables at their final values. Each row keeps its
                                // own serial index and row index.
                                int serialIDX = sIdx;
                                int buttonIndexCopy = idx;
                                // Listeners from an earlier Show are removed so that a reused row
                                // triggers only one activation.
                                _cachedLienceKeys[idx].button.onClick.RemoveAllListeners();
                                _cachedLienceKeys[idx].button.onClick.AddListener(() => OnClickActivateSerial(serialIDX, buttonIndexCopy));
                                // Already activated serials get a row that is hidden, but they
                                // still consume an idx slot.
                                _cachedLienceKeys[idx].SetActive(licenseData.serials[sIdx].licenseState != LicenseState.ACTIVATED);
                                // While the license file needs online revalidation, rows are
                                // listed but cannot be clicked.
                                _cachedLienceKeys[idx].button.interactable = !licenseData.needRevalidation;
                                // Example: a serial "ABC" with 3 activations left shows "ABC
                                // (x3)".
                                _cachedLienceKeys[idx].serial.text = $"{licenseData.serials[sIdx].serial} (x{licenseData.serials[sIdx].remainingActivations})";

                                // The partner label is shown only when the license has a partnerID
                                // that differs from the current user's partnerDisplayName.
                                _cachedLienceKeys[idx].partnerID.gameObject.SetActive(!string.IsNullOrEmpty(licenseData.partnerID) && licenseData.partnerID != UserOdooLogin.instance.currentUser.partnerDisplayName);
                                _cachedLienceKeys[idx].partnerID.text = licenseData.partnerID;

                                ++idx;
                            }
                        }
                    }

                    // Revalidation replaces the main title and shows the error panel.
                    // _lastErrorShow is not set here, so FixedUpdate does not hide it.
                    if (licenseData.needRevalidation)
                    {
                        _mainTitleText.text = $"Validation de la licence nécessaire";
                        _licenseActivationErrorTransform.parent.gameObject.SetActive(true);
                        _licenseActivationError.text = $"Impossible de valider des licences, le fichier présent sur votre poste a besoin d'une nouvelle validation en ligne.";
                    }
                    else
                    {
                        _licenseActivationErrorTransform.parent.gameObject.SetActive(false);
                    }

                    // No qualifying serial for this target, so the disclaimer explains that no key
                    // can be used.
                    if (idx == 0)
                    {
                        _existsDisclaimerMessage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    // Without license data the error is only logged, and all rows stay hidden.
                    Debug.LogErrorFormat("The license is null for the application {0}", _applicationCustomDataEntry.applicationID);
                }
            }
            else
            {
                // Reached for any license state other than the two above. The offline flag decides
                // whether the message blames offline mode or a missing download link.
                if (LauncherStatic.skipInternetCheckWhenLoading)
                {
                    _mainTitleText.text = $"Téléchargement impossible en mode hors ligne";
                    _licenseHeaderTitleText.text = $"Vous êtes actuellement en mode hors ligne. Il n'est pas possible de télécharger une application";

                    _downloadButton.gameObject.SetActive(false);
                    _launchButton.gameObject.SetActive(isInstalled);
                    _launchButton.interactable = isInstalled;
                }
                else
                {
                    _mainTitleText.text = $"Pas de lien de téléchargement";
                    // License data is read here only to list its serials.
                    LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);
                    _licenseHeaderTitleText.text = $"L'application <b>{_applicationCustomDataEntry.name}</b> est activée, mais ne possède pas de lien de téléchargement. Vérifiez votre connexion internet.";


                    _downloadButton.gameObject.SetActive(false);
                    _downloadButton.interactable = false;
                    _launchButton.gameObject.SetActive(isInstalled);
                    _launchButton.interactable = isInstalled;

                    // Unlike the not-activated case, serials are not filtered by target, no
                    // activation count is appended, and row state goes through ChangeLicenseState.
                    if (licenseData.serials.Count > 0)
                    {
                        int idx = 0;
                        for (int sIdx = 0; sIdx < licenseData.serials.Count; sIdx++)
                        {
                            if (licenseData.serials[sIdx].remainingActivations > 0)
                            {
                                if (idx >= _cachedLienceKeys.Count)
                                {
                                    GameObject go = GameObject.Instantiate(_licenseKeyPrefab, _licenseKeysParent);
                                    _cachedLienceKeys.Add(new UILicenseKey(go));
                                }

                                int serialIDX = sIdx;
                                int buttonIndexCopy = idx;
                                _cachedLienceKeys[idx].button.onClick.RemoveAllListeners();
                                _cachedLienceKeys[idx].button.onClick.AddListener(() => OnClickActivateSerial(serialIDX, buttonIndexCopy));
                                _cachedLienceKeys[idx].ChangeLicenseState(licenseData.serials[sIdx].licenseState != LicenseState.ACTIVATED);
                                _cachedLienceKeys[idx].serial.text = licenseData.serials[sIdx].serial;

                                _cachedLienceKeys[idx].partnerID.gameObject.SetActive(!string.IsNullOrEmpty(licenseData.partnerID) && licenseData.partnerID != UserOdooLogin.instance.currentUser.partnerDisplayName);
                                _cachedLienceKeys[idx].partnerID.text = licenseData.partnerID;

                                ++idx;
                            }
                        }
                    }
                }
            }

            // Runs after every branch, including those that waited on a URL check, so the popup is
            // finalized only once its content is set.
            yield return FinalizeShowCoroutine();
        }

        public void OnClickOK()
        {
            Hide(true);
        }

        /// <summary>
        /// Runs as a coroutine because the catalog address is checked for reachability first.
        /// </summary>
        public void OnClickCatalog()
        {
            StartCoroutine(OnClickCatalogInternal());
        }

        IEnumerator OnClickCatalogInternal()
        {
            string url = __CATALOG_URL;

            // A partner-provided catalog link overrides the default address.
            if (PartnershipManager.ContainsElements("catalogLink"))
            {
                url = PartnershipManager.GetTextData("catalogLink");
            }

            URLData urlData = new URLData(url);
            Network.CheckForInternetConnectionTaskAsync(urlData);
            yield return urlData.WaitForValidation();

            // When the remote catalog cannot be reached, a local copy is looked up under the
            // executable's Documentation folder. If that file does not exist, nothing is opened
            // and nothing is reported.
            if (!urlData.isReachable)
            {
                string archiveCatalog = "file://";
                archiveCatalog = Path.Combine(archiveCatalog, XREnvironment.appExePath);
                archiveCatalog = Path.Combine(archiveCatalog, "ZALRAZO/Documentation/");
                archiveCatalog = Path.Combine(archiveCatalog, "Catalogue_RV.pdf");
                archiveCatalog = PathEx.Normalize(archiveCatalog);
                if (File.Exists(archiveCatalog))
                {
                    UIWebBrowserInstance.instance.Open("Catalogue de RV", archiveCatalog, true);
                }
            }
            else
            {
                UIWebBrowserInstance.instance.Open("Catalogue de RV", url, true);
            }
        }

        public void OnClickWebsite()
        {
            // No reachability check here; the website button is shown by ShowInternal only after
            // the site was found reachable.
            UIWebBrowserInstance.instance.Open("Site internet", _applicationCustomDataEntry.applicationWebsite, false);
        }

        public void OnClickDownload()
        {
            // The popup hides before the request is broadcast with the entry and target stored by
            // the last Show.
            Hide(true);
            NotifyManager.SendMessage(this, "REQUEST_DOWNLOAD_APP", _applicationCustomDataEntry, _target);
        }

        public void OnClickLaunch()
        {
            Hide(true);
            NotifyManager.SendMessage(this, "REQUEST_START_APP", _applicationCustomDataEntry, _target);
        }

        /// <summary>
        /// Activates the serial at index in the license data, and buttonIndex names the row that
        /// was clicked. It is async void, so callers cannot await it; a thrown activation error is
        /// logged and treated as a failure.
        /// </summary>
        private async void OnClickActivateSerial(int index, int buttonIndex)
        {
            if (_pendingActivation == false)
            {
                _licenseActivationErrorTransform.parent.gameObject.SetActive(false);
                _pendingActivation = true;

                // Every row is put into its waiting state while the request runs.
                for (int i = 0; i < _cachedLienceKeys.Count; i++)
                {
                    _cachedLienceKeys[i].Wait();
                }

                bool activationResult = false;
                try
                {
                    activationResult = await LicensesActivation.ActivateLicense(_applicationCustomDataEntry.applicationID, index);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

                if (activationResult)
                {
                    // Activation is checked again for the target name in upper case. This result,
                    // not activationResult, decides the row state and whether the buttons become
                    // usable.
                    bool cachedActivation = LicensesActivation.CheckLicenseActivated(_applicationCustomDataEntry.applicationID, _target.ToString().ToUpper());

                    for (int i = 0; i < _cachedLienceKeys.Count; i++)
                    {
                        // Only the clicked row gets the checked state and a refreshed "(xN)"
                        // count; every other row is set to false through ChangeLicenseState.
                        if (i == buttonIndex)
                        {
                            _cachedLienceKeys[i].ChangeLicenseState(cachedActivation);
                            LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);
                            if (licenseData != null)
                            {
                                _cachedLienceKeys[i].serial.text = $"{licenseData.serials[index].serial} (x{licenseData.serials[index].remainingActivations})";
                            }
                        }
                        else
                        {
                            _cachedLienceKeys[i].ChangeLicenseState(false);
                        }
                    }

                    _downloadButton.gameObject.SetActive(_requestDownload);
                    _launchButton.gameObject.SetActive(!_requestDownload);
                    RebuildLayout();

                    // Other listeners are told the application is now activated for this target.
                    NotifyManager.SendMessage(this, "UPDATE_APP_LICENSE", _applicationCustomDataEntry.applicationID, _target, LicenseState.ACTIVATED);

                    // Download or launch is enabled only when the follow-up check confirmed
                    // activation, matching the button shown for _requestDownload.
                    _downloadButton.interactable = cachedActivation && _requestDownload;
                    _launchButton.interactable = cachedActivation && !_requestDownload;
                }
                else
                {
                    // On failure the update is sent without a state, and all rows whose index has
                    // a serial are shown again.
                    NotifyManager.SendMessage(this, "UPDATE_APP_LICENSE", _applicationCustomDataEntry.applicationID, _target);
                    LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);
                    if (licenseData != null)
                    {
                        for (int lk = 0; lk < licenseData.serials.Count && lk < _cachedLienceKeys.Count; lk++)
                        {
                            _cachedLienceKeys[lk].SetActive(true);
                        }

                        // The error appears only when the serial is still not activated. It quotes
                        // the server's lastHttpMessage and starts the ten-second timer read by
                        // FixedUpdate.
                        if (licenseData.serials[index].licenseState != LicenseState.ACTIVATED)
                        {
                            _licenseActivationErrorTransform.parent.gameObject.SetActive(true);
                            _licenseActivationError.text = $"Impossible d'activer la licence {licenseData.serials[index].serial} sur ce poste.\r\nLe message d'erreur suivant a été retourné par le serveur \"{licenseData.lastHttpMessage}\".";
                            _lastErrorShow = Time.time;
                            RebuildLayout();
                        }
                    }
                }

                // Cleared after both outcomes so that the next click can start a new activation.
                _pendingActivation = false;
            }
        }
    }
}
