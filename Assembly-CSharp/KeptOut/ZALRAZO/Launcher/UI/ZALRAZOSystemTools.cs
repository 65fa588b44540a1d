using System;
using System.Collections;
using System.IO;
using UnityEngine;
using ZALRAZO.Launcher.Download;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Network;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using TMPro;

namespace ZALRAZO.Launcher.UI
{
    public class ZALRAZOSystemTools : PopupBase
    {
        private const string __PYTHON_URL = "https://support.example/internal_tools/python.exe";
        private const string __PYTHON_W7_URL = "https://support.example/internal_tools/python_w7.exe";
        private const string __VIDEO_URL = "https://support.example/internal_tools/video.exe";
        private const string __VERSIONS_URL = "https://support.example/internal_tools/versions.json";

        // Widget for display the name of the product that is downloading
        [SerializeField, Required]
        private TextMeshProUGUI _labelApp;
        // Widget for display the progress text
        [SerializeField, Required]
        private TextMeshProUGUI _progressText;

        // Reference to the parent transform where the progress text and bar was
        private IUIManualLayout _progressBarLayout;
        // Reference to the parent transform where the progress bar was
        private IUIManualLayoutElement _progressBarLayoutElement;

        private bool _pendingUpdate;
        // Flag for signaling when the JSON file is downloaded
        private bool _downloadDone;
        private bool _preProcessDone;

        private bool _shouldUpdatePython;
        private bool _shouldUpdateVideo;

        private float _lastTimeProgress;

        public override string asyncInitFamily => "503_CHECK_INTERNAL_TOOLS";

        /// <summary>
        /// Initializes the loading of the popups.
        /// @Original_Method Init_popup
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            yield return null;

            _progressBarLayout = _progressText.transform.parent.GetComponent<IUIManualLayout>();
            // Assumes the bar is the first child of the layout that holds the progress text.
            _progressBarLayoutElement = _progressBarLayout.transform.GetChild(0).GetComponent<IUIManualLayoutElement>();

            _progressBarLayout.Rebuild();
        }

        private void Update()
        {
            // Both initialisations must finish first, because the layout references used by Show
            // and the progress callbacks are only assigned in InternalInit.
            if (AsyncInitializerManager.instance.needInit)
                return;

            if (!asyncInitDone)
                return;

            // The flag is set before the coroutine starts so later frames never launch PreProcess
            // a second time.
            if (!_preProcessDone)
            {
                _preProcessDone = true;
                StartCoroutine(PreProcess());
            }
            else if (_pendingUpdate && UserOdooLogin.instance.visible == false)
            {
                _pendingUpdate = false;
                Show();
            }
        }

        private IEnumerator PreProcess()
        {
            // Check if there is an update for the internal tools

            // Check internet connection (init a list of url for check availability)
            var urlData = new Network.URLData(__VERSIONS_URL);
            // Probing is skipped when the launcher already reports no internet.
            if (LauncherStatic.globalInternetState)
            {
                Network.CheckForInternetConnectionTaskAsync(urlData);
                yield return urlData.WaitForValidation();
            }

            if (!urlData.isReachable)
                yield break;

            // Download versions JSON file and saving it 
            var jsonFile = Path.Combine(LauncherStatic.cacheFolder, "zalrazoSystemToolsVersions.json");
            // Cleared before the request starts because the completion callback is what sets it.
            _downloadDone = false;
            urlData = new Network.URLData(__VERSIONS_URL, RequestType.GET);
            Network.GetFileTask(urlData, jsonFile, JsonDownloadCompleted);
            yield return new WaitUntil(() => _downloadDone);

            // Read the versions JSON file and store data into buffer

            bool success = true;
            if (!File.Exists(jsonFile)) success = false;
            string jsonBuffer = string.Empty;
            if (success)
            {
                jsonBuffer = File.ReadAllText(jsonFile);
                if (string.IsNullOrEmpty(jsonBuffer))
                    success = false;
            }

            // If the read is properly done, parse the buffer and check version between local and remote to see if an update is needed
            if (success)
            {
                JSONNode jsonNode = JSONNode.Parse(jsonBuffer);
                var pythonW7RemoteVersion = jsonNode["python_w7"].value;
                var videoRemoteVersion = jsonNode["video"].value;

                var url = __PYTHON_URL;
                var pythonRemoteVersion = jsonNode["python"].value;
                // A major OS version below 10 selects the Windows 7 build and its version entry.
                // The same test picks the download URL in Download, so both must change together
                // or the compared version will not match the file fetched.
                if (Environment.OSVersion.Version.Major < 10)
                {
                    url = __PYTHON_W7_URL;
                    pythonRemoteVersion = jsonNode["python_w7"].value;
                }

                // Check if the python file should be updated
                urlData = new Network.URLData(url);
                Network.CheckForInternetConnectionTaskAsync(urlData);
                yield return urlData.WaitForValidation();
                if (urlData.isReachable)
                {
                    _shouldUpdatePython = CheckForUpdate(XREnvironment.pythonExePath, pythonRemoteVersion);
                }

                // Check if the ffmpeg file should be updated
                urlData = new Network.URLData(__VIDEO_URL);
                Network.CheckForInternetConnectionTaskAsync(urlData);
                yield return urlData.WaitForValidation();
                if (urlData.isReachable)
                {
                    _shouldUpdateVideo = CheckForUpdate(XREnvironment.ffmpegExePath, videoRemoteVersion);
                }

                if (_shouldUpdatePython || _shouldUpdateVideo)
                {
                    _pendingUpdate = true;
                }
            }
        }

        private bool CheckForUpdate(string exePath, string remoteVersion)
        {
            // Defaults to updating, so any missing local file leads to a download.
            bool shouldUpdate = true;
            // Check if the tool is not installed
            if (File.Exists(exePath))
            {
                // The tool is installed, check if there is a version file
                var localVersionJsonFile = Path.Combine(Path.GetDirectoryName(exePath), "version.json");
                if (File.Exists(localVersionJsonFile))
                {
                    // Compare versions
                    var localVersionStr = File.ReadAllText(localVersionJsonFile);
                    var localVersion = JSONNode.Parse(localVersionStr)["version"].value;
                    // Any result other than -1 keeps the installed copy, so only -1 triggers an
                    // update. A missing executable or missing version.json always leaves the
                    // default of true.
                    if (LauncherStatic.CompareVersions(localVersion, remoteVersion) != -1)
                    {
                        shouldUpdate = false;
                    }
                }
            }

            return shouldUpdate;
        }

        /// <summary>
        /// Event for Network Class to check if the Json file who gives info about every product has been correctly downloaded
        /// </summary>
        /// <param name="httpStatusCode">Current Status</param>
        public void JsonDownloadCompleted(System.Net.HttpStatusCode httpStatusCode)
        {
            // Set whatever the status code, so the wait in PreProcess ends even on a failed
            // request. Success is judged afterwards only by the file's existence and content.
            _downloadDone = true;
        }

        private void Show()
        {
            FinalizeShow();
            _progressBarLayout.Rebuild();
            StartCoroutine(Download());
        }

        private IEnumerator Download()
        {
            // Allow application to download when it is not focused
            Application.runInBackground = true;

            // INFO: To force these toolss to be downloaded to the external folder
            // instead of the xr folder 
            // apply the rootPath to these paths
            var fileRoot = XREnvironment.rootPath;

            // Setup download progress bar
            if (_shouldUpdatePython)
            {
                var url = __PYTHON_URL;
                // Must match the OS test in PreProcess so the file downloaded is the one whose
                // version was compared.
                if (Environment.OSVersion.Version.Major < 10)
                    url = __PYTHON_W7_URL;

                DownloadManager.RegisterForDownload(url,
                    "Python",
                    $"{fileRoot}\\Outils\\Python",
                    DownloadProgress,
                    DownloadComplete,
                    null);
            }

            if (_shouldUpdateVideo)
            {
                DownloadManager.RegisterForDownload(__VIDEO_URL,
                    "vidéo",
                    $"{fileRoot}\\Outils\\Video",
                    DownloadProgress,
                    DownloadComplete,
                    null);
            }

            // Hides only once the download manager stops processing.
            yield return new WaitUntil(() => !DownloadManager.isProcessing);

            // Close this window, we're over here !
            Application.runInBackground = false;
            Hide(true);
        }

        /// <summary>
        /// Event when a file has finished downloaded, for set the file total size on the label
        /// </summary>
        /// <param name="fullProductName">Label of the product</param>
        /// <param name="result">If file has finished downloaded correctly</param>
        private void DownloadComplete(string fullProductName, bool result)
        {
            // Shown whatever the result flag says.
            _labelApp.text = $"Installation de l'outil système \"{fullProductName}\"";

            // Display progress bar
            _progressBarLayout.gameObject.SetActive(true);
            _progressText.text = $"Installation en cours";
        }

        /// <summary>
        /// Updates progress percent.
        /// </summary>
        /// <param name="fullProductName">Product name</param>
        /// <param name="percentage">Current percentage</param>
        /// <param name="BytesReceived">Current total bytes received</param>
        /// <param name="TotalBytesToReceive">Total bytes to receive</param>
        private void DownloadProgress(string fullProductName, float percentage, long BytesReceived, long TotalBytesToReceive)
        {
            // Time.time is constant within a frame, so several progress callbacks in one frame
            // update the UI only once.
            if (Time.time != _lastTimeProgress)
            {
                _lastTimeProgress = Time.time;

                _labelApp.text = $"Téléchargement de l'outil système \"{fullProductName}\" ({Network.GetFileSize(BytesReceived)} / {Network.GetFileSize(TotalBytesToReceive)})";

                // Display progress bar
                _progressBarLayout.gameObject.SetActive(true);
                // The percentage arrives as a fraction, e.g. 0.1234 becomes "12.34 %".
                _progressText.text = string.Format("{0:0.##} %", percentage * 100f);
                // The bar width follows the fraction. With a 400-unit layout and 0.25, the bar is
                // 100 units wide and its height is kept.
                _progressBarLayoutElement.fixedSize = new Vector2(_progressBarLayout.rectTransform.sizeDelta.x * percentage, _progressBarLayoutElement.fixedSize.y);
                _progressBarLayout.Rebuild();
            }
        }
    }
}
