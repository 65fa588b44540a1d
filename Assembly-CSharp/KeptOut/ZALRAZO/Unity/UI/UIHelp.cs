/*
 * Decides, once at startup, whether the general and the application user guides are opened from
 * the online documentation site or from local PDF files, and hides each button whose guide is
 * found in neither place. AsyncInit reports itself done at once and leaves the work to
 * DelayedInit, which reads the manifest, checks that the documentation host is reachable and then
 * probes each guide page by loading it in a hidden browser. Each probe shares the _pingDone and
 * _pingResult flags with OnBrowserStateChanged: DelayedInit clears the flag, subscribes the
 * handler, opens the page and waits until the handler sets the flag. The Open methods later choose
 * the URL or the PDF path from the resulting _useOnline flags.
 */
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Manifest;
using ZALRAZO.Unity.XR.Tutorial;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.Network;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Opens the general and application documentation, online or as local PDF files.
    /// </summary>
    public class UIHelp : MonoBehaviour, IAsyncInitable
    {
        /// <summary>
        /// Relative folder for the local PDFs, appended after the executable path when the fallback
        /// paths are built.
        /// </summary>
        public const string _DOCUMENTATION_PATH = "ZALRAZO/Documentation/";
        /// <summary>
        /// Base of both online guide addresses: the general guide adds "general-userguide/", the
        /// application guide adds a name derived from the application reference.
        /// </summary>
        private const string _APP_DOC_URL = "https://docs.vendor.example/applications/";

        #region Inspector Fields

        [SerializeField, Required]
        private Transform _uiWebBrowserTransform;
        [SerializeField, Required]
        private GameObject _generalButton;
        [SerializeField, Required]
        private GameObject _applicationButton;
        [SerializeField, Required]
        private Button _inputTutorialButton;

        #endregion // Inspector Fields

        #region Fields

        /// <summary>
        /// Fetched from _uiWebBrowserTransform in DelayedInit and null until then, so the Open
        /// methods must not run before that step.
        /// </summary>
        private IUIWebBrowser _uiWebBrowser;

        private string _generalWebURL = string.Empty;
        private string _appWebURL = string.Empty;

        private string _generalPDFPath = string.Empty;
        private string _appPDFPath = string.Empty;

        /// <summary>
        /// These stay false when the host is unreachable, because the probes only run inside the
        /// reachable branch; the local PDFs are then used.
        /// </summary>
        private bool _useOnlineGeneral;
        private bool _useOnlineApplication;

        private bool _pingDone = false;
        private bool _pingResult = false;

        #endregion // Fields

        #region Properties

        public string asyncInitFamily => "003_XR_UI";

        public bool asyncInitDone { get; private set; }

        #endregion // Properties

        #region Monobehaviour Methods

        /// <summary>
        /// OnAwake, at start of initialization
        /// </summary>
        public void Awake()
        {
            AsyncInitializerManager.Register(this, 1);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public IEnumerator AsyncInit()
        {
            yield return null;

            // Started without being awaited, so asyncInitDone becomes true while the probes may
            // still run for several frames.
            StartCoroutine(DelayedInit());

            asyncInitDone = true;
        }

        public IEnumerator DelayedInit()
        {
            yield return null;

            Data dataManifest = new Data();
            // A missing manifest leaves no application reference, so no application URL or PDF
            // name can be built and the application button ends up hidden.
            bool applicationManifestValid = true;

            string manifest = XREnvironment.manifestFile;
            if (File.Exists(manifest))
            {
                dataManifest.Load(manifest);
            }
            else
            {
                applicationManifestValid = false;
            }

            _uiWebBrowser = _uiWebBrowserTransform.GetComponent<IUIWebBrowser>();

            Network.URLData dataURL = new Network.URLData("https://docs.vendor.example");
            // The check is started without waiting; the next line yields on the same URLData until
            // it holds a result.
            Network.CheckForInternetConnectionTaskAsync(dataURL);

            yield return dataURL.WaitForValidation();

            if(dataURL.isReachable)
            {
                // Use online documentation
                _generalWebURL = _APP_DOC_URL + "general-userguide/";
                _pingDone = false;
                // The handler unsubscribes itself once the load ends or fails, so it has to be
                // subscribed again before each probe.
                _uiWebBrowser.OnBrowserStateChanged += OnBrowserStateChanged;
                // The page is loaded without being shown, and only its load outcome is used,
                // reported through OnBrowserStateChanged.
                _uiWebBrowser.OpenHidden(_generalWebURL);
                yield return new WaitUntil(() => { return _pingDone; });
                _useOnlineGeneral = _pingResult;

                if (applicationManifestValid)
                {
                    // Example: reference "AppV1" is lowercased to "appv1", every "v1" is removed
                    // to give "app", and the URL ends in "app-userguide/".
                    _appWebURL = _APP_DOC_URL + XREnvironment.applicationReference.ToLower().Replace("v1", "") + "-userguide/";
                    _pingDone = false;
                    _uiWebBrowser.OnBrowserStateChanged += OnBrowserStateChanged;
                    _uiWebBrowser.OpenHidden(_appWebURL);
                    yield return new WaitUntil(() => { return _pingDone; });
                    _useOnlineApplication = _pingResult;
                }
                else
                {
                    _useOnlineApplication = false;
                }

                // Run after both probes so the hidden page loads do not leave the browser active.
                _uiWebBrowser.ForceDisableBrowser();
            }

            //Get local documentation
            if(!_useOnlineGeneral)
            {
                _generalPDFPath = Path.Combine("file://",XREnvironment.appExePath);
                _generalPDFPath = Path.Combine(_generalPDFPath, _DOCUMENTATION_PATH);
                _generalPDFPath = Path.Combine(_generalPDFPath, "general-userguide.pdf");
                _generalPDFPath = PathEx.Normalize(_generalPDFPath);

                // The button is hidden only when the local file is missing as well, since this
                // branch runs only when the online guide was not usable.
                if (!File.Exists(_generalPDFPath))
                {
                    _generalButton.SetActive(false);
                }
            }

            if (!_useOnlineApplication)
            {
                _appPDFPath = Path.Combine("file://", XREnvironment.appExePath);
                _appPDFPath = Path.Combine(_appPDFPath, _DOCUMENTATION_PATH);

                if (applicationManifestValid)
                {
                    _appPDFPath = Path.Combine(_appPDFPath, XREnvironment.applicationReference.ToLower().Replace("v1", "") + "-userguide.pdf");
                    _appPDFPath = PathEx.Normalize(_appPDFPath);
                }

                // Without a valid manifest no file name is added, so the application button is
                // always hidden in that case.
                if (!applicationManifestValid || !File.Exists(_appPDFPath))
                {
                    _applicationButton.SetActive(false);
                }
            }

            // The inputs tutorial is wired only in the editor; in a build the button stays visible
            // but cannot be clicked.
            if (Application.isEditor)
            {
                _inputTutorialButton.onClick.AddListener(ShowInputsTutorial);
            }
            else
            {
                _inputTutorialButton.interactable = false;
            }
        }

        /// <summary>
        /// A load end or load error ends the current probe: that event decides the result and
        /// the handler detaches itself.
        /// </summary>
        private void OnBrowserStateChanged(ChangeType result, params object[] arguments)
        {
            switch (result)
            {
                case ChangeType.WebBrowser_OnLoadEnd:
                    {
                        if (arguments != null && arguments.Length > 0)
                        {
                            // The first argument must be a boxed double; unboxing any other type
                            // throws InvalidCastException.
                            double status = (double)arguments[0];
                            // Example: status 200 marks the guide as available, while -1, 0 or 404
                            // mark it as unavailable.
                            if (status == -1 || status == 0 || status == 404)
                            {
                                _pingResult = false;
                            }
                            else
                            {
                                _pingResult = true;
                            }
                        }
                        else
                        {
                            Debug.Log("Load without status");
                            // A load that reports no status is counted as available.
                            _pingResult = true;
                        }
                    }
                    break;

                case ChangeType.WebBrowser_OnLoadEnd_Error:
                case ChangeType.WebBrowser_OnLoadError:
                    // Errors count as failure.
                    _pingResult = false;
                    break;

                // Returning here skips the lines below, so the handler stays subscribed and the
                // wait in DelayedInit goes on.
                case ChangeType.WebBrowser_OnConsoleMessage:
                case ChangeType.WebBrowser_OnLoadingProgressChange:
                    // Console messages and progress updates do not end the probe.
                    return;
            }

            // Any change type not listed in the switch also reaches this point and ends the probe,
            // keeping the previous _pingResult.
            _pingDone = true;
            _uiWebBrowser.OnBrowserStateChanged -= OnBrowserStateChanged;
        }

        public void OpenGeneralDocumentation()
        {
            string title = "Documentation générale";

            if (_useOnlineGeneral)
            {
                _uiWebBrowser.Open(title, _generalWebURL);
            }
            else
            {
                _uiWebBrowser.Open(title, _generalPDFPath, true);
            }
        }

        public void OpenApplicationDocumentation()
        {
            string title = "Documentation de l'application";

            if (_useOnlineApplication)
            {
                _uiWebBrowser.Open(title, _appWebURL);
            }
            else
            {
                _uiWebBrowser.Open(title, _appPDFPath, true);
            }
        }

        private void ShowInputsTutorial()
        {
            // The tutorial process is taken from the active user's own transform, so an active
            // user must be assigned when the button is clicked.
            UITutorial.ShowTutorial(NotifyManager.instance.activeUser.transform.GetComponent<ITutorialProcess>());
        }

        #endregion // Monobehaviour Methods
    }
}
