/*
 * Offers the user an update of the launcher and, on acceptance, downloads and runs the installer.
 * The static Show(string) forwards to the instance stored in Awake, so Awake must have run first.
 * InternalInit must also have run, since it caches the progress bar parts that OnClickYes and
 * DownloadProgress resize. ShowInternal compares the running version with the latest remote one
 * and scans the install folders. OnClickYes then hands Network.GetFileTask two callbacks:
 * DownloadProgress fills the bar, and DownloadCompleted either starts the cached installer or
 * hides the popup on an HTTP error.
 */
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using System;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Utils.IO;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Launcher.UI
{
    public class SelfUpdatePopup : PopupBase
    {
        #region public class Translations : CultureData
        /// <summary>
        /// Registers the popup's French and English strings under the selfUpdate prefix; the
        /// constants below are the keys passed to GetLangKey here and to CultureManager.GetValue in
        /// the popup.
        /// </summary>
        public class Translations : CultureData
        {
            #region const
            internal const string __NEW_VERSION = "new_version_available";
            internal const string __TO = "to";
            internal const string __FORCE_INSTALL = "force_install";
            internal const string __INSTALL_MSG = "install_msg";
            #endregion // const

            #region override
            public override bool isSubCultureData => true;
            protected override string prefix => "selfUpdate";

            protected override void SetupTranslations()
            {
                // The same two LanguageValue objects are reused for every key: each UpdateValue
                // replaces their text just before the next TranslateString call registers the
                // pair.
                LanguageValue fr = new LanguageValue(Language.French, string.Empty);
                LanguageValue en = new LanguageValue(Language.English, string.Empty);

                fr.UpdateValue("Une mise à jour de l'<b>e-space ZALRAZO</b> est disponible. Souhaitez-vous la télécharger et l'installer ?");
                en.UpdateValue("A new update is available for the <b>e-space ZALRAZO</>. Do you want to download and install it?");
                CultureManagerUtils.TranslateString(GetLangKey(__NEW_VERSION), fr, en);

                fr.UpdateValue("vers");
                en.UpdateValue(__TO);
                CultureManagerUtils.TranslateString(GetLangKey(__TO), fr, en);

                fr.UpdateValue("Une mise à jour de <b>e-space ZALRAZO</b> doit être installée. Voulez-vous procéder à l'installation ?");
                en.UpdateValue("An update of the <b>e-space ZALRAZO</b> sould be installed. Do you want to proceed the installation?");
                CultureManagerUtils.TranslateString(GetLangKey(__FORCE_INSTALL), fr, en);

                fr.UpdateValue("Téléchargement de la mise à jour en cours. Un processus d'installation s'ouvrira automatiquement après le téléchargement.");
                en.UpdateValue("Update download in progress. An installation process will automatically open afte the download.");
                CultureManagerUtils.TranslateString(GetLangKey(__INSTALL_MSG), fr, en);
            }
            #endregion // override
        }
        #endregion // public class Translations : CultureData

        #region const / static
        /// <summary>
        /// File name of the downloaded installer inside the launcher cache folder; OnClickYes
        /// downloads to this path and DownloadCompleted looks for the same path.
        /// </summary>
        private const string __LAUNCHER_EXE_NAME = "e-space_ZALRAZO.exe";
        #endregion // const / static

        #region inspector
        /// <summary>
        /// The two text fields are plain Objects constrained by the Interface attribute, so every
        /// use casts them to ITextMeshProUGUI_Wrapper.
        /// </summary>
        [SerializeField]
        [Core.Unity.Validator.Required]
        [Core.Unity.Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _progressText = null;
        [SerializeField]
        [Core.Unity.Validator.Required]
        [Core.Unity.Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private UnityEngine.Object _titleText = null;
        [SerializeField]
        [Core.Unity.Validator.Required]
        private GameObject _buttonsContainer = null;
        #endregion // inspector

        #region fields
        /// <summary>
        /// The bar container is the parent of the progress text, and the element is its first
        /// child, whose fixed width is the filled part; both are set once in InternalInit.
        /// </summary>
        private IUIManualLayout _progressBarLayout;
        private IUIManualLayoutElement _progressBarLayoutElement;
        private string _currentLauncherVersion = string.Empty;
        private float _lastTime = 0;
        #endregion // fields

        #region static properties
        public static SelfUpdatePopup instance { get; private set; }
        #endregion // static properties

        #region override
        public override void Awake()
        {
            // The instance is stored before base.Awake so the static Show can reach this popup; a
            // later Awake on another popup would overwrite the reference.
            instance = this;
            base.Awake();
        }
        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;
        protected override IEnumerator InternalInit()
        {
            // Resumes one frame later before reading the hierarchy; the bar is hidden here and
            // only shown again by OnClickYes.
            yield return null;

            _progressBarLayout = (_progressText as ITextMeshProUGUI_Wrapper).transform.parent.
                GetComponent<IUIManualLayout>();
            _progressBarLayoutElement = _progressBarLayout.transform.GetChild(0).
                GetComponent<IUIManualLayoutElement>();

            _progressBarLayout.gameObject.SetActive(false);
        }
        #endregion // override

        #region static
        public static void Show(string launcherVersion)
        {
            instance.ShowInternal(launcherVersion);
        }
        #endregion // static

        #region methods
        private void ShowInternal(string launcherVersion)
        {
            // store launcher version
            instance._currentLauncherVersion = launcherVersion;

            // check data exists
            ApplicationCustomData.Entry customEntry = LauncherStatic.GetApplicationCustomEntry(LauncherRoot.LAUNCHER_PROJECT_ID);
            // Without a remote entry for the Classic target nothing is compared, no folder is
            // scanned or deleted, and the popup stays hidden.
            if (customEntry == null || !customEntry.latestVersions.ContainsKey(Target.Classic))
                return;

            // Filter version
            string version = customEntry.latestVersions[Target.Classic].version;

            Odoo.UIOdooTicket.instance.currentAppVersion = launcherVersion;
            Odoo.UIOdooTicket.instance.remoteAppVersion = version;

            // Only a result of -1 produces the new-version title below; for any other value the
            // popup appears only if the folder scan requests a forced install.
            int comparison = LauncherStatic.CompareVersions(_currentLauncherVersion, version);

            // Detect force install
            bool bForceInstall = false;
            // Two roots are scanned: a folder under My Documents and the root folder from the
            // loaded settings. Under each, Applications is followed by Cave or Classic depending
            // on XREnvironment.isCave.
            string[] candidateRoots = new string[]
            {
                PathEx.CombineAndNormalize(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "ZALRAZO"),
                XREnvironment.loadedSettings.zalrazoRootFolder
            };
            foreach (string candidateRoot in candidateRoots)
            {
                string installPath = PathEx.CombineAndNormalize(candidateRoot, "Applications");
                if (XREnvironment.isCave)
                    installPath = PathEx.CombineAndNormalize(installPath, "Cave", "Lanceur d'Applications");
                else
                    installPath = PathEx.CombineAndNormalize(installPath, "Classic", "Lanceur d'Applications");
                if (Directory.Exists(installPath))
                {
                    string unInstaller = PathEx.CombineAndNormalize(installPath, "APPLAUNCHV1.exe");
                    bool bInnoSetup = false;
                    // GetFiles returns full paths, so the "unins" test matches that text anywhere
                    // in the path, not only in the file name.
                    foreach (string file in Directory.GetFiles(installPath, "*.exe"))
                    {
                        if (file.Contains("unins"))
                        {
                            bInnoSetup = true;
                            break;
                        }
                    }

                    // A folder holding APPLAUNCHV1.exe is handled in one of two ways. With a
                    // matching uninstaller it requests a forced install; otherwise the whole
                    // folder is deleted recursively right away, before the user answers, and
                    // failures are only logged. Folders without that executable are left alone,
                    // and a request from either root is enough.
                    if (File.Exists(unInstaller))
                    {
                        if (bInnoSetup)
                        {
                            bForceInstall = true;
                        }
                        else
                        {
                            try
                            {
                                Debug.LogFormat("Deleting {0}", installPath);
                                Directory.Delete(installPath, true);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }
            }

            // Show Popup
            if (comparison == -1)
            {
                (_titleText as ITextMeshProUGUI_Wrapper).text = string.Format("{0} (v{1} {2} v{3})",
                    CultureManager.GetValue(Translations.__NEW_VERSION),
                    _currentLauncherVersion,
                    CultureManager.GetValue(Translations.__TO),
                    version);
                // With current version 1.2.0 and remote 1.3.0, the title is the new-version text
                // followed by v1.2.0, the "to" text and v1.3.0 in parentheses. An outdated version
                // takes priority, and the force-install title is used only when the comparison is
                // not -1.
                Show();
            }
            else if (bForceInstall)
            {
                (_titleText as ITextMeshProUGUI_Wrapper).text = CultureManager.GetValue(Translations.__FORCE_INSTALL);
                Show();
            }
        }

        /// <summary>
        /// Switches the popup into download mode: it hides the buttons, shows the bar at zero width
        /// with "0 %", and starts fetching the installer from the server into the cache folder.
        /// </summary>
        public void OnClickYes()
        {
            (_titleText as ITextMeshProUGUI_Wrapper).text = CultureManager.GetValue(Translations.__INSTALL_MSG);
            _buttonsContainer.SetActive(false);
            (_progressText as ITextMeshProUGUI_Wrapper).transform.parent.gameObject.SetActive(true);
            _progressBarLayoutElement.fixedSize = new Vector2(0, _progressBarLayoutElement.fixedSize.y);
            (_progressText as ITextMeshProUGUI_Wrapper).text = "0 %";
            UIStretchToParent.PropagateToChildren(transform);
            string cachedFile = PathEx.CombineAndNormalize(LauncherStatic.cacheFolder, __LAUNCHER_EXE_NAME);

            Network.GetFileTask(
                new Network.URLData(
                    ZALRAZOPaths.zalrazoServer + "/launcher-v2/e-space ZALRAZO.exe",
                    RequestType.GET),
                cachedFile, DownloadCompleted, DownloadProgress);
        }

        /// <summary>
        /// Completion callback of GetFileTask. On OK with the file present, the installer starts
        /// and the popup is left as is. On OK with no file, only an error is logged and the popup
        /// stays in download mode. Any other status logs the code and hides the popup.
        /// </summary>
        public void DownloadCompleted(HttpStatusCode httpStatusCode)
        {
            if (httpStatusCode == HttpStatusCode.OK)
            {
                string cachedFile = PathEx.CombineAndNormalize(LauncherStatic.cacheFolder, __LAUNCHER_EXE_NAME);
                if (File.Exists(cachedFile))
                {
                    // Unload the TTS service
                    TTS.Dispose();

                    // A downloaded file is not executable outside Windows until it is marked so.
                    if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(cachedFile, File.GetUnixFileMode(cachedFile) | UnixFileMode.UserExecute);
                    // The installer is started with silent arguments and is not waited for.
                    Process exeProcess = new Process();
                    exeProcess.StartInfo.FileName = cachedFile;
                    exeProcess.StartInfo.Arguments = "/SILENT /SUPPRESSMSGBOXES";
                    exeProcess.Start();
                }
                else
                {
                    Debug.LogErrorFormat(
                        "Unable to find the file {0}",
                        cachedFile);
                }
            }
            else
            {
                Debug.LogErrorFormat(
                    "Unable to download the new version of the e-space ZALRAZO : HTTP={0}",
                    httpStatusCode.ToString());
                Hide();
            }
        }
        /// <summary>
        /// Progress callback in which value is used as a fraction: 0.4567 gives "45.67 %" in the
        /// text and, with a bar width of 400, a filled width of about 182.7.
        /// </summary>
        private void DownloadProgress(string applicationReference, float value,
            long BytesReceived, long TotalBytesToReceive)
        {
            if (Time.time != _lastTime)
            {
                _lastTime = 0;
                string text = string.Format(
                    "{0:0.##} % ({1} / {2})",
                    value * 100f,
                    Network.GetFileSize(BytesReceived),
                    Network.GetFileSize(TotalBytesToReceive));

                (_progressText as ITextMeshProUGUI_Wrapper).text = text;
                _progressBarLayoutElement.fixedSize = new Vector2(
                    _progressBarLayout.rectTransform.sizeDelta.x * value,
                    _progressBarLayoutElement.fixedSize.y);
                // Rebuild is called after fixedSize changes so the layout picks up the new filled
                // width.
                _progressBarLayout.Rebuild();
            }
        }
        /// <summary>
        /// Hides with result false, which is the path taken after a failed download.
        /// </summary>
        private void Hide()
        {
            base.Hide(false);
        }
        #endregion // methods
    }
}
