/*
 * A popup that offers to download newer versions of two internal tools, Python and a video tool.
 * Once global async initialization is finished, DoUpdate starts PreProcess a single time.
 * PreProcess downloads a versions JSON and compares the remote versions with the local
 * executables. It sets the update flags, and sets _pendingUpdate if either tool is out of date.
 * DoUpdate then shows the popup as soon as the login popup is not visible. Pressing start swaps
 * the buttons for a progress view, and Download registers the chosen files with DownloadManager.
 * The manager's callbacks update the label and bar, and the popup hides when the manager stops
 * processing.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Launcher.Download;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using System;
using System.Collections;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using Version = ZALRAZO.Core.Utils.Version;

namespace ZALRAZO.Launcher.UI
{
    public class ZALRAZOSystemTools : PopupBase
    {
        /// <summary>
        /// Both URLs are rebuilt from the server path on every access.
        /// </summary>
        static string __VIDEO_URL => ZALRAZOPaths.zalrazoServer + "/internal_tools/video.exe";
        static string __VERSIONS_URL => ZALRAZOPaths.zalrazoServer + "/internal_tools/versions.json";

        [SerializeField]
        [Required]
        [Header("Buttons")]
        private GameObject _buttonsParent = default;

        [SerializeField]
        [Required]
        private UISliderButton _pythonExeSliderButton = default;

        [SerializeField]
        [Required]
        private UISliderButton _pythonZipSliderButton = default;

        [SerializeField]
        [Required]
        private UISliderButton _videoSliderButton = default;

        [SerializeField]
        [Required]
        private Button _startDownloadButton = default;

        [SerializeField]
        [Required]
        private Button _closeButton = default;

        [SerializeField]
        [Required]
        [Header("Progress")]
        private GameObject _progressParent = default;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _labelApp = default;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _progressText = default;

        /// <summary>
        /// Resolved in InternalInit. The layout is the parent of the progress text, and the element
        /// is that layout's first child; its width is scaled in DownloadProgress.
        /// </summary>
        private IUIManualLayout _progressBarLayout = default;
        private IUIManualLayoutElement _progressBarLayoutElement = default;

        /// <summary>
        /// Set by PreProcess when at least one tool needs an update. DoUpdate consumes it to show
        /// the popup once.
        /// </summary>
        private bool _pendingUpdate = false;

        /// <summary>
        /// PreProcess waits on this flag, and JsonDownloadCompleted sets it.
        /// </summary>
        private bool _downloadDone = false;
        /// <summary>
        /// Guards PreProcess so it starts only once per instance.
        /// </summary>
        private bool _preProcessDone = false;
        private bool _shouldUpdatePython = false;
        private bool _shouldUpdateVideo = false;

        /// <summary>
        /// The Time.time of the last progress redraw. It limits redraws to one per frame.
        /// </summary>
        private float _lastTimeProgress = 0;

        public override string asyncInitFamily => "503_CHECK_INTERNAL_TOOLS";

        protected override IEnumerator InternalInit()
        {
            yield return null;

            _pythonExeSliderButton.OnValueChanged += PythonExeSliderValueChanged;
            _pythonZipSliderButton.OnValueChanged += PythonZipSliderValueChanged;
            _startDownloadButton.onClick.AddListener(StartDownload);

            _closeButton.onClick.AddListener(() => Hide(false));

            // Relies on the hierarchy: the progress text sits under the manual layout, and the bar
            // element is the layout's first child.
            _progressBarLayout = (_progressText as ITextMeshProUGUI_Wrapper).transform.parent.GetComponent<IUIManualLayout>();
            _progressBarLayoutElement = _progressBarLayout.transform.GetChild(0).GetComponent<IUIManualLayoutElement>();
            _progressParent.SetActive(false);
        }

        public override void DoUpdate()
        {
            // While focus is lost, everything is skipped, including base.DoUpdate.
            if (LauncherStatic.isFocusLost)
            {
                return;
            }

            if (!AsyncInitializerManager.instance.needInit)
            {
                // Does some things that should not be done during InternalInit and AsyncInit
                // For example, test internet connexion of the internal tools
                if (!_preProcessDone)
                {
                    _preProcessDone = true;
                    StartCoroutine(PreProcess());
                }
                else if (_pendingUpdate && !UserOdooLogin.instance.visible)
                {
                    _pendingUpdate = false;
                    this.Show();
                }
            }

            base.DoUpdate();
        }

        private bool PythonZipSliderValueChanged(bool newValue)
        {
            // Turning on one Python variant turns the other off, so at most one is selected.
            // Turning one off leaves the other as it is.
            if (newValue)
            {
                _pythonExeSliderButton.SetValue(false, true);
            }

            return true;
        }

        private bool PythonExeSliderValueChanged(bool newValue)
        {
            if (newValue)
            {
                _pythonZipSliderButton.SetValue(false, true);
            }

            return true;
        }

        private void StartDownload()
        {
            _progressParent.SetActive(true);
            _buttonsParent.SetActive(false);
            // The layout is rebuilt after swapping the buttons for the progress view and before
            // the download coroutine starts updating it.
            RebuildLayout();
            StartCoroutine(Download());
        }

        private IEnumerator PreProcess()
        {
            var versionsURL = new Network.URLData(__VERSIONS_URL);

            // The reachability check for the versions file runs only when the global internet
            // state is set.
            if (LauncherStatic.globalInternetState)
            {
                Network.CheckForInternetConnectionTaskAsync(versionsURL);
                yield return versionsURL.WaitForValidation();
            }

            if (versionsURL.isReachable)
            {
                string versionsJSON = PathEx.CombineAndNormalize(LauncherStatic.cacheFolder, "zalrazoSystemToolsVersions.json");
                // Reset before the request, so the wait below waits for this download and not an
                // earlier one.
                _downloadDone = false;
                versionsURL = new Network.URLData(__VERSIONS_URL, RequestType.GET);
                Network.GetFileTask(versionsURL, versionsJSON, JsonDownloadCompleted);

                yield return new WaitUntil(() => { return _downloadDone; });

                // A missing or empty file skips the version comparison, leaving both update flags
                // false.
                bool readComplete = true;

                if (File.Exists(versionsJSON) == false)
                {
                    readComplete = false;
                }

                string jsonContent = string.Empty;
                if (readComplete)
                {
                    jsonContent = File.ReadAllText(versionsJSON);

                    if (string.IsNullOrEmpty(jsonContent))
                    {
                        readComplete = false;
                    }
                }

                if (readComplete)
                {
                    var jsonData = JSONNode.Parse(jsonContent);

                    var pythonRemotePath = ZALRAZOPaths.zalrazoServer + "/internal_tools/python.exe";

                    // The JSON is expected to hold "python", "video" and, for older Windows,
                    // "python_w7" version strings.
                    string pythonRemoteVersion = jsonData["python"].value;
                    string videoRemoteVersion = jsonData["video"].value;

                    // A Windows version below 10, for example OSVersion 6.1 with Major 6, switches
                    // both the remote file and the version key to the w7 variant.
                    if (System.Environment.OSVersion.Version.Major < 10)
                    {
                        pythonRemotePath = ZALRAZOPaths.zalrazoServer + "/internal_tools/python_w7.exe";
                        pythonRemoteVersion = jsonData["python_w7"].value;
                    }

                    versionsURL = new Network.URLData(pythonRemotePath);

                    Network.CheckForInternetConnectionTaskAsync(versionsURL);
                    yield return versionsURL.WaitForValidation();

                    // Each flag is set only if its remote file is reachable; otherwise it keeps
                    // its previous value.
                    if (versionsURL.isReachable)
                    {
                        _shouldUpdatePython = Version.CheckForUpdate(XREnvironment.pythonExePath, pythonRemoteVersion);
                    }

                    versionsURL = new Network.URLData(__VIDEO_URL);

                    Network.CheckForInternetConnectionTaskAsync(versionsURL);
                    yield return versionsURL.WaitForValidation();

                    if (versionsURL.isReachable)
                    {
                        _shouldUpdateVideo = Version.CheckForUpdate(XREnvironment.ffmpegExePath, videoRemoteVersion);
                    }

                    if (_shouldUpdatePython || _shouldUpdateVideo)
                    {
                        _pendingUpdate = true;
                    }
                }
            }
        }

        /// <summary>
        /// The status code is ignored. PreProcess decides success by checking the downloaded file.
        /// </summary>
        public void JsonDownloadCompleted(HttpStatusCode httpStatusCode)
        {
            _downloadDone = true;
        }

        public override void Show(bool rebuildLayout = true)
        {
            // The rows are hidden through their parent objects. The zip row stays hidden on
            // Windows below 10, where only the w7 executable is offered.
            _pythonExeSliderButton.transform.parent.gameObject.SetActive(_shouldUpdatePython);
            _pythonZipSliderButton.transform.parent.gameObject.SetActive(_shouldUpdatePython && !(System.Environment.OSVersion.Version.Major < 10));
            _videoSliderButton.transform.parent.gameObject.SetActive(_shouldUpdateVideo);

            // Each time the popup is shown, the selection resets to the Python executable and the
            // video tool, with the zip variant off.
            _pythonExeSliderButton.SetValue(true, true);
            _pythonZipSliderButton.SetValue(false, true);
            _videoSliderButton.SetValue(true, true);

            base.Show(rebuildLayout);
        }

        private IEnumerator Download()
        {
            // Downloads keep running while the window is unfocused. The setting is restored after
            // DownloadManager finishes.
            Application.runInBackground = true;
            string path = PathEx.CombineAndNormalize(XREnvironment.loadedSettings.zalrazoRootFolder, @"Outils");

            if (_shouldUpdatePython)
            {
                if (_pythonExeSliderButton.value || _pythonZipSliderButton.value)
                {
                    string pythonRemotePath = ZALRAZOPaths.zalrazoServer + "/internal_tools/python.exe";

                    // The zip choice replaces the executable URL. On Windows below 10, both are
                    // replaced by the w7 executable.
                    if (_pythonZipSliderButton.value)
                    {
                        pythonRemotePath = ZALRAZOPaths.zalrazoServer + "/internal_tools/python.zip";
                    }

                    if (System.Environment.OSVersion.Version.Major < 10)
                    {
                        pythonRemotePath = ZALRAZOPaths.zalrazoServer + "/internal_tools/python_w7.exe";
                    }

                    DownloadManager.RegisterForDownload(pythonRemotePath, "Python", PathEx.CombineAndNormalize(path, "Python"), DownloadProgress, DownloadComplete);
                }
            }

            if (_shouldUpdateVideo && _videoSliderButton.value)
            {
                DownloadManager.RegisterForDownload(__VIDEO_URL, "vidéo", PathEx.CombineAndNormalize(path, "Video"), DownloadProgress, DownloadComplete);
            }

            // Waits for the DownloadManager to stop processing, and then the popup hides.
            yield return new WaitUntil(() => { return !DownloadManager.isProcessing; });

            Application.runInBackground = false;
            Hide(true);
        }

        private void DownloadProgress(string fullProductName, float percentage, long BytesReceived, long TotalBytesToReceive)
        {
            // Several callbacks in the same frame redraw only once, on the first of them.
            if (Time.time != _lastTimeProgress)
            {
                _lastTimeProgress = Time.time;

                (_labelApp as ITextMeshProUGUI_Wrapper).text = $"Téléchargement de l'outil système \"{fullProductName}\" ({Network.GetFileSize(BytesReceived)} / {Network.GetFileSize(TotalBytesToReceive)})";
                // The percentage is a fraction from 0 to 1. For example, 0.4567 is displayed as
                // "45.67 %".
                _progressBarLayout.gameObject.SetActive(true);

                (_progressText as ITextMeshProUGUI_Wrapper).text = $"{percentage * 100:0.##} %";

                // The bar width is the layout width times the fraction, so 400 × 0.25 gives 100,
                // and the height is kept.
                _progressBarLayoutElement.fixedSize = new Vector2(_progressBarLayout.rectTransform.sizeDelta.x * percentage, _progressBarLayoutElement.fixedSize.y);
                _progressBarLayout.Rebuild();
            }
        }

        /// <summary>
        /// The result argument is not read, so the label switches to the installing message whether
        /// the download succeeded or not.
        /// </summary>
        private void DownloadComplete(string fullProductName, bool result)
        {
            (_labelApp as ITextMeshProUGUI_Wrapper).text = $"Installation de l'outil système \"{fullProductName}\"";
            _progressBarLayout.gameObject.SetActive(true);
            (_progressText as ITextMeshProUGUI_Wrapper).text = "Installation en cours";
        }
    }
}
