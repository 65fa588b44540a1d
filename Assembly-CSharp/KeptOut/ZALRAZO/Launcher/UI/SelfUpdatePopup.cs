/*
 * Offers and runs a self-update of the launcher from a popup. Show compares the running version
 * with the latest version of a fixed custom application entry. When that comparison returns -1, or
 * a leftover install folder calls for reinstallation, it sets the title and starts
 * FinalizeShowCoroutine. InternalInit must have run before the download starts, because OnClickYes
 * uses the progress bar it looks up. OnClickYes downloads the installer into the cache folder, and
 * DownloadProgress drives the bar and label. DownloadCompleted then launches the downloaded file
 * silently, or hides the popup on failure.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using UnityEngine;
using TMPro;

using ZALRAZO.Unity;
using ZALRAZO.Unity.Interfaces;
using ZALRAZO.Utils.Network;

namespace ZALRAZO.Launcher.UI
{
    public class SelfUpdatePopup : PopupBase
    {
        /// <summary>
        /// Set by Awake to the most recently awakened popup. The static Show forwards to it, so
        /// Show only works once an instance has awoken.
        /// </summary>
        public static SelfUpdatePopup instance { get; private set; }

        [SerializeField]
        [ZALRAZO.Unity.Validator.Required]
        private TextMeshProUGUI _progressText = null;

        [SerializeField]
        [ZALRAZO.Unity.Validator.Required]
        private TextMeshProUGUI _titleText = null;

        [SerializeField]
        [ZALRAZO.Unity.Validator.Required]
        private GameObject _buttonsContainer = null;

        [SerializeField]
        [ZALRAZO.Unity.Validator.Required]
        private UIOdooTicket _odooTicket = null;

        public UIOdooTicket odooTicket => _odooTicket;

        /// <summary>
        /// Resolved in InternalInit: the layout on the progress label's parent and the element on
        /// its first child, whose width forms the bar's fill.
        /// </summary>
        private ZALRAZO.Unity.XR.UI.IUIManualLayout _progressBarLayout = null;
        private ZALRAZO.Unity.XR.UI.IUIManualLayoutElement _progressBarLayoutElement = null;

        public override void Awake()
        {
            instance = this;
            base.Awake();
        }

        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        /// <summary>
        /// Waits one frame, then resolves the progress bar parts and hides the bar until a download
        /// starts.
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            yield return null;

#pragma warning disable CS0618 // Type or member is obsolete
            _progressBarLayout = _progressText.transform.parent.GetComponent<ZALRAZO.Unity.XR.UI.IUIManualLayout>();
#pragma warning restore CS0618 // Type or member is obsolete
            _progressBarLayoutElement = _progressBarLayout.transform.GetChild(0).GetComponent<ZALRAZO.Unity.XR.UI.IUIManualLayoutElement>();
            _progressBarLayout.gameObject.SetActive(false);
        }

        private string _currentLauncherVersion = string.Empty;

        static public void Show(string launcherVersion)
        {
            instance.ShowInternal(launcherVersion);
        }

        private void ShowInternal(string launcherVersion)
        {
            instance._currentLauncherVersion = launcherVersion;

            // When no entry is found, nothing is shown and no reinstall check runs.
            var latestApplication = LauncherStatic.GetApplicationCustomEntry(998);
            bool needLauncherUpdate = false;

            if (latestApplication != null)
            {
                // Only the Classic target's latest version is compared, and both versions are
                // handed to the ticket component.
                string latestVersion = latestApplication.latestVersions[Target.Classic].version;
                _odooTicket.currentAppVersion = launcherVersion;
                _odooTicket.remoteAppVersion = latestVersion;

                int versionCompare = LauncherStatic.CompareVersions(_currentLauncherVersion, latestVersion);

                //check if we are not in the "reinstallation" state
                string dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZALRAZO/Applications/");
                // The install folder differs between cave and classic environments.
                if (ZALRAZO.Unity.XR.XREnvironment.isCave)
                    dirPath = Path.Combine(dirPath, "Cave/Lanceur d'Applications/");
                else
                    dirPath = Path.Combine(dirPath, "Classic/Lanceur d'Applications/");

                if (Directory.Exists(dirPath))
                {
                    string filePath = Path.Combine(dirPath, "APPLAUNCHV1.exe");
                    bool uninstallerExist = false;
                    // Any exe whose full path contains "unins" counts as an uninstaller, so the
                    // match also covers text in the folder path itself.
                    foreach (string file in Directory.GetFiles(dirPath, "*.exe"))
                    {
                        if (file.Contains("unins"))
                        {
                            uninstallerExist = true;
                            break;
                        }
                    }

                    // With the launcher exe present, an uninstaller marks a real install that
                    // needs the update. Without one, the folder is treated as leftover and deleted
                    // recursively, and a failure is only logged.
                    if (File.Exists(filePath))
                    {
                        if (uninstallerExist)
                        {
                            needLauncherUpdate = true;
                        }
                        else
                        {
                            try
                            {
                                UnityEngine.Debug.LogFormat("Deleting {0}", dirPath);
                                Directory.Delete(dirPath, true);
                            }
                            catch (Exception e)
                            {
                                UnityEngine.Debug.LogException(e);
                            }
                        }
                    }
                }


                // A -1 comparison offers the version upgrade. Otherwise the reinstall prompt
                // appears only when needLauncherUpdate was set, and in every other case the popup
                // is not shown here.
                if (versionCompare == -1)
                {
                    _titleText.text = string.Format("Une mise à jour de l'<b>e-space ZALRAZO</b> est disponible. Souhaitez-vous la télécharger et l'installer ? (v{0} vers v{1})", _currentLauncherVersion, latestVersion);
                    StartCoroutine(FinalizeShowCoroutine());
                }
                else if (needLauncherUpdate)
                {
                    _titleText.text = "Une mise à jour de <b>e-space ZALRAZO</b> doit être installée. Voulez-vous procéder à l'installation ?";
                    StartCoroutine(FinalizeShowCoroutine());
                }
            }
        }

        /// <summary>
        /// Swaps the buttons for the progress bar, resets its fill to zero width and starts the
        /// download. DownloadCompleted looks for the file at this same cache path.
        /// </summary>
        public void OnClickYes()
        {
            _titleText.text = "Téléchargement de la mise à jour en cours. Un processus d'installation s'ouvrira automatiquement après le téléchargement.";
            _buttonsContainer.SetActive(false);
            _progressText.transform.parent.gameObject.SetActive(true);
            _progressBarLayoutElement.fixedSize = new Vector2(0, _progressBarLayoutElement.fixedSize.y);

            _progressText.text = "0 %";
            ZALRAZO.Unity.XR.UI.UIStretchToParent.PropagateToChildren(base.transform, null);

            string filePath = Path.Combine(LauncherStatic.cacheFolder, "e-space_ZALRAZO.exe");
            Network.GetFileTask(new Network.URLData("https://downloads.example/launcher-v2/e-space ZALRAZO.exe", RequestType.GET),
                                filePath, DownloadCompleted, DownloadProgress, default(CancellationToken));
        }

        /// <summary>
        /// Only an OK status runs the installer, with silent flags. Any other status logs and hides
        /// the popup, while a missing file after OK is only logged and leaves the popup open.
        /// </summary>
        public void DownloadCompleted(HttpStatusCode httpStatusCode)
        {
            if (httpStatusCode == HttpStatusCode.OK)
            {
                string filePath = Path.Combine(LauncherStatic.cacheFolder, "e-space_ZALRAZO.exe");
                if (File.Exists(filePath))
                {
                    Process.Start(filePath, "/SILENT /SUPPRESSMSGBOXES");
                }
                else
                {
                    UnityEngine.Debug.LogErrorFormat("Unable to find the file {0}", filePath);
                }
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("Unable to download the new version of the e-space ZALRAZO : HTTP={0}", httpStatusCode.ToString());
                Hide();
            }
        }

        private float _lastTime = 0;
        /// <summary>
        /// Updates at most once per Time.time value, which stays the same within a frame. With
        /// value 0.125, the label reads "12.5 %" plus both sizes, and a 400-wide layout gets a
        /// 50-wide fill before Rebuild applies it.
        /// </summary>
        private void DownloadProgress(string applicationReference, float value, long BytesReceived, long TotalBytesToReceive)
        {
            if (Time.time != _lastTime)
            {
                _lastTime = Time.time;
                _progressText.text = string.Format("{0:0.##} % ({1} / {2})", value * 100f, Network.GetFileSize(BytesReceived), Network.GetFileSize(TotalBytesToReceive));
                _progressBarLayoutElement.fixedSize = new Vector2(_progressBarLayout.rectTransform.sizeDelta.x * value, _progressBarLayoutElement.fixedSize.y);
                _progressBarLayout.Rebuild();
            }
        }

        private void Hide()
        {
            base.Hide(true);
        }
    }
}
