/*
 * Tracks the download, install and uninstall state of one application button and draws its
 * progress bar. AddDownload registers the current application with DownloadManager and gets
 * progress, download-complete and install-complete callbacks. Their UI updates are skipped unless
 * the product name matches the current application. Install and uninstall completion only set
 * _installComplete; the next DoUpdate call then runs ProcessInstallComplete, which settles the
 * installed state and raises the installed or uninstalled event. Uninstalling runs either an
 * uninstaller found beside the manifest file or, for Web applications outside a cave, deletes the
 * application folder.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Launcher.Download;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using static ZALRAZO.Unity.XR.Manifest.Data;
using ZALRAZO.Unity.XR.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;


namespace ZALRAZO.Launcher.UI
{
    [Serializable]
    class UIAppButtonDownloadData
    {
        /// <summary>
        /// The pattern is unanchored and its dot matches any character, so any file name containing
        /// text such as unins000.exe matches. AddUninstall takes the first such file in the
        /// manifest's folder.
        /// </summary>
        const string __UNINSTALL_REGEX = @"unins[0-9]*.exe";

        [SerializeField, Core.Unity.Validator.Required]
        private GameObject _downloadButton;
        [SerializeField, Core.Unity.Validator.Required]
        private Button _cancelButton;
        /// <summary>
        /// Unity does not serialize interface-typed fields, so this is stored as a
        /// UnityEngine.Object and cast to ITextMeshProUGUI_Wrapper at every use.
        /// </summary>
        [SerializeField, Core.Unity.Validator.Required, Core.Unity.Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _progressText;
        [SerializeField, Core.Unity.Validator.Required]
        private GameObject _notInstalledFadeImage;

        /// <summary>
        /// Time.time of the last progress refresh, used to apply at most one progress update per
        /// frame.
        /// </summary>
        private float _lastTime;
        private bool _isInstalled;
        private bool _isDownloading;
        private bool _isUninstalling;
        private bool _downloadCanceled;
        private bool _installComplete;

        internal event EmptyEvent OnDownloadStarted;
        internal event EmptyEvent OnDownloadCanceled;
        internal event EmptyEvent OnDownloadCompleted;
        internal event EmptyEvent OnInstallCompleted;
        internal event ApplicationInstallationEvent OnApplicationUninstalled;
        internal event ApplicationInstallationEvent OnApplicationInstalled;

        private IUIManualLayout _progressBarLayout;
        private IUIManualLayoutElement _progressBarLayoutElement;
        private WebClient _currentWebClient;

        internal Target currentTarget { get; set; }
        internal ApplicationEntryBase currentApplicationEntryBase { get; set; }
        internal ApplicationCustomData.Entry currentApplicationCustomDataEntry
        {
            get
            {
                return currentApplicationEntryBase as ApplicationCustomData.Entry;
            }
        }

        /// <summary>
        /// Setting the value also shows the not-installed fade image exactly when the application
        /// is not installed.
        /// </summary>
        internal bool isInstalled
        {
            get { return _isInstalled; }
            set
            {
                _isInstalled = value;
                {
                    _notInstalledFadeImage.SetActive(!value);
                }
            }
        }

        public bool isDownloading { get { return _isDownloading; } }
        internal bool downloadCanceled { get { return _downloadCanceled; } }
        public bool installComplete { get { return _installComplete; } }

        /// <summary>
        /// Expects the progress text to sit directly under the progress bar layout, whose first
        /// child is the filled bar element. The layout's parent holds the whole bar and is hidden
        /// here until a download or uninstall starts. Removing listeners first keeps repeated Init
        /// calls from stacking cancel handlers.
        /// </summary>
        public void Init(UIAppButton linkedButton)
        {
            _progressBarLayout = (_progressText as ITextMeshProUGUI_Wrapper).transform.parent.GetComponent<IUIManualLayout>();
            _progressBarLayoutElement = _progressBarLayout.transform.GetChild(0).GetComponent<IUIManualLayoutElement>();
            (_progressText as ITextMeshProUGUI_Wrapper).transform.parent.parent.gameObject.SetActive(false);

            _cancelButton.onClick.RemoveAllListeners();
            _cancelButton.onClick.AddListener(OnClickCancelDL);

            _notInstalledFadeImage.SetActive(false);
        }

        /// <summary>
        /// Finishes an install or uninstall on the first call after a completion callback has set
        /// _installComplete.
        /// </summary>
        internal void DoUpdate()
        {
            if (_installComplete)
            {
                ProcessInstallComplete();
            }
        }

        internal void SetDownloadButtonState(bool state)
        {
            _downloadButton.SetActive(state);
            _notInstalledFadeImage.SetActive(!isInstalled);
        }

        private void UpdateProgressText(string text)
        {
            (_progressText as ITextMeshProUGUI_Wrapper).text = text;
        }

        internal void CancelWebClientOperations()
        {
            if (_currentWebClient != null)
            {
                _currentWebClient.CancelAsync();
                _currentWebClient.Dispose();
                _currentWebClient = null;
            }
        }

        /// <summary>
        /// Resets the canceled flag and shows an empty bar at 0 % before registering. Files go to
        /// applicationsRootInstallFolder/target/reference. The product full name given here is the
        /// key that every callback is later matched against. A listener exception from
        /// OnDownloadStarted is logged and does not stop the method.
        /// </summary>
        internal void AddDownload(string url)
        {
            _downloadCanceled = false;
            _isDownloading = true;
            _progressBarLayout.transform.parent.gameObject.SetActive(true);

            UpdateProgressText("0 %");
            _progressBarLayoutElement.fixedSize = new Vector2(0, _progressBarLayoutElement.fixedSize.y);
            _cancelButton.gameObject.SetActive(true);

            _progressBarLayout.Rebuild();

            string destinationFilePath = PathEx.CombineAndNormalize(XREnvironment.loadedSettings.applicationsRootInstallFolder, currentTarget.ToString(), currentApplicationEntryBase.reference);
            DownloadManager.RegisterForDownload(url, LauncherStatic.GetProductFullName(currentApplicationEntryBase.reference), destinationFilePath, DownloadProgress, DownloadComplete, InstallComplete);

            try { OnDownloadStarted?.Invoke(); } catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
        }

        /// <summary>
        /// Time.time stays the same within a frame, so several reports in one frame update the bar
        /// only once. The filled width is the layout width times the fraction: value 0.25 on a
        /// 200-wide layout gives 50 and the text "25 %". Zero or negative values give an empty bar.
        /// </summary>
        void DownloadProgress(string fullProductName, float value, long BytesReceived, long TotalBytesToReceive)
        {
            if (Time.time != _lastTime)
            {
                _lastTime = Time.time;

                if (LauncherStatic.GetProductFullName(currentApplicationEntryBase.reference) == fullProductName)
                {
                    _progressBarLayout.transform.parent.gameObject.SetActive(true);
                    (_progressText as ITextMeshProUGUI_Wrapper).text = string.Format("{0:0.##} %", value * 100f);
                    if (value > 0)
                    {
                        _progressBarLayoutElement.fixedSize = new Vector2(_progressBarLayout.rectTransform.sizeDelta.x * value, _progressBarLayoutElement.fixedSize.y);
                    }
                    else
                    {
                        _progressBarLayoutElement.fixedSize = new Vector2(0, _progressBarLayoutElement.fixedSize.y);
                    }

                    _progressBarLayout.Rebuild();
                }
            }
        }

        /// <summary>
        /// For the matching product, this hides the cancel button and shows a full bar with the
        /// installing message. Note that OnDownloadCompleted is raised even when the name does not
        /// match.
        /// </summary>
        void DownloadComplete(string fullProductName, bool result)
        {
            if (LauncherStatic.GetProductFullName(currentApplicationEntryBase.reference) == fullProductName)
            {
                // A failed download ends like a canceled one: not installed, download button shown again.
                _downloadCanceled |= !result;
                _cancelButton.gameObject.SetActive(false);
                _progressBarLayout.transform.parent.gameObject.SetActive(true);
                (_progressText as ITextMeshProUGUI_Wrapper).text = "Installation en cours";
                _progressBarLayoutElement.fixedSize = new Vector2((_progressBarLayout.transform.parent as RectTransform).sizeDelta.x, _progressBarLayoutElement.fixedSize.y);
                RebuildProgressBarAsync();
            }

            try { OnDownloadCompleted?.Invoke(); } catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
        }

        /// <summary>
        /// Marks the install as finished for DoUpdate to process and clears isDownloading. Unlike
        /// DownloadComplete, the event is raised only for the matching product.
        /// </summary>
        void InstallComplete(string fullProductName)
        {
            if (LauncherStatic.GetProductFullName(currentApplicationEntryBase.reference) == fullProductName)
            {
                _installComplete = true;
                _isDownloading = false;

                try { OnInstallCompleted?.Invoke(); } catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
            }
        }

        /// <summary>
        /// Reuses the _installComplete flag; ProcessInstallComplete tells an uninstall from an
        /// install through _isUninstalling.
        /// </summary>
        void UninstallFinished(string fullProductName)
        {
            if (LauncherStatic.GetProductFullName(currentApplicationEntryBase.reference) == fullProductName)
            {
                _installComplete = true;
            }
        }

        IEnumerator RebuildProgressBarAsync()
        {
            yield return null;
            _progressBarLayout.Rebuild();
        }

        /// <summary>
        /// Only records the cancel. The installed state and download button are settled later by
        /// ProcessInstallComplete, which reads _downloadCanceled.
        /// </summary>
        void OnClickCancelDL()
        {
            DownloadManager.CancelCurrentDownload(LauncherStatic.GetProductFullName(currentApplicationEntryBase.reference));
            _downloadCanceled = true;

            try { OnDownloadCanceled?.Invoke(); } catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
        }

        internal void RequestUninstall()
        {
            LauncherMessageBox.ShowMessageBox("Désinstaller une application", string.Format("Voulez-vous désinstaller l'application \"<b>{0}</b>\" ?", currentApplicationEntryBase.name), null, AddUninstall, null, "Oui", "Non");
        }

        /// <summary>
        /// Searches for an uninstaller only when manifestFiles has an entry for the current target.
        /// If none is found and the Web case does not apply, nothing changes.
        /// </summary>
        private void AddUninstall()
        {
            string installerPath = string.Empty;

            if (currentApplicationCustomDataEntry.manifestFiles.Count > 0 &&
                currentApplicationCustomDataEntry.manifestFiles.ContainsKey(currentTarget))
            {
                string[] filePaths = Directory.GetFiles(Path.GetDirectoryName(currentApplicationCustomDataEntry.manifestFiles[currentTarget]));

                foreach (string p in filePaths)
                {
                    if (Regex.Match(Path.GetFileName(p), __UNINSTALL_REGEX).Success)
                    {
                        installerPath = p;
                        break;
                    }
                }
            }

            // With an uninstaller, the bar shows the uninstall message at zero width with no
            // cancel button. The app is marked not installed right away, before UninstallFinished
            // arrives.
            if (!string.IsNullOrEmpty(installerPath))
            {
                _isUninstalling = true;

                _cancelButton.gameObject.SetActive(false);
                _progressBarLayout.transform.parent.gameObject.SetActive(true);
                _progressBarLayout.Rebuild();
                UpdateProgressText("Désinstallation");
                _progressBarLayoutElement.fixedSize = new Vector2(0, _progressBarLayoutElement.fixedSize.y);

                DownloadManager.RegisterForUninstall(installerPath, LauncherStatic.GetProductFullName(currentApplicationEntryBase.reference), UninstallFinished);

                isInstalled = false;
            }
            else if (!XREnvironment.isCave && currentApplicationEntryBase.type == ZALRAZO.Unity.XR.Manifest.Data.Type.Web)
            {
                // The manifest folder is deleted recursively, and the flags are set so the next
                // DoUpdate runs the uninstall branch at once. A missing folder leaves everything
                // unchanged.
                string directory = Path.GetDirectoryName(currentApplicationCustomDataEntry.manifestFiles[currentTarget]);

                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                    _isUninstalling = true;
                    isInstalled = false;
                    _installComplete = true;
                }
            }
        }

        private void ProcessInstallComplete()
        {
            // Cleared first so each completion is handled only once.
            _installComplete = false;
            _progressBarLayout.transform.parent.gameObject.SetActive(false);

            if (!_isUninstalling)
            {
                // A canceled or failed download leaves the app not installed, with the download
                // button and fade image shown. Only a successful download raises
                // OnApplicationInstalled.
                isInstalled = !_downloadCanceled;
                _downloadButton.SetActive(_downloadCanceled);
                _notInstalledFadeImage.SetActive(_downloadCanceled);

                if (!_downloadCanceled)
                {
                    try { OnApplicationInstalled?.Invoke(currentApplicationEntryBase, currentTarget); } catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
                }
            }
            else
            {
                // The uninstalled event fires before the target is removed from installedVersions
                // and manifestFiles, so listeners still see the entry's old data.
                try { OnApplicationUninstalled?.Invoke(currentApplicationCustomDataEntry, currentTarget); } catch (Exception ex) { UnityEngine.Debug.LogException(ex); }

                currentApplicationCustomDataEntry.installedVersions.Remove(currentTarget);
                currentApplicationCustomDataEntry.manifestFiles.Remove(currentTarget);
                _isUninstalling = false;
            }

            _downloadCanceled = false;
        }
    }
}
