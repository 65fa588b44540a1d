/*
 * Lets the user toggle automatic warping, run warp and unwarp operations with a coloured result
 * message, and install or launch the homography tool. InternalInit must run before Show or the UI*
 * methods, because it fetches the Warping component and the default text colour they use. The tool
 * button reads the installed CAVE manifests to choose between download and launch. A download
 * locks the popup. The install callback only raises a flag, and DoUpdate acts on it: it unlocks
 * the popup, reloads the manifests, refreshes the button and runs the click handler again.
 * CheckHomographyFile is static and works apart from the popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Launcher.Download;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Launcher.Cave.UI
{
    /// <summary>
    /// Popup for turning screen warping on and off and for installing or starting the homography
    /// tool.
    /// </summary>
    public class HomographyPopup : PopupBase
    {
        //Constant
        internal const string __HMGRPH_REF = "apphmgrph";

        //Internal
        [SerializeField][Required] private Toggle _autoWarpCheckbox;
        /// <summary>
        /// Stored as Object and checked against the wrapper interface, so every use casts it to
        /// ITextMeshProUGUI_Wrapper.
        /// </summary>
        [SerializeField][Required][Interface(typeof(ITextMeshProUGUI_Wrapper))] private Object _outputText;
        [SerializeField][Required] private Button _homographyAppButton;
        [SerializeField][Required] private GameObject _homographyAppDisclaimer;
        [SerializeField][Required] private Button _closeButton;

        // Private variable
        private Color _defaultTextColor;
        /// <summary>
        /// Set by InstallComplete and consumed by DoUpdate. This is the only link between the
        /// install callback and the UI changes.
        /// </summary>
        bool _installDone = false;

        internal override bool isCave => true;
        
        public Toggle autoWarpCheckbox => _autoWarpCheckbox;
        /// <summary>
        /// Stays null until InternalInit finds the component on this GameObject. UIWarp,
        /// UIUnwarpQuick and UIUnwarp call it without a check.
        /// </summary>
        public Warping.Warping warp { get; private set; }

        protected override IEnumerator InternalInit()
        {
            warp = GetComponent<Warping.Warping>();
            // Saved so that Show can undo the green or red colour left by PrintOutputText.
            _defaultTextColor = (_outputText as ITextMeshProUGUI_Wrapper).color;
            // The box is set before the listener is added, so loading the saved value does not
            // call OnWarpValueChanged and write it back.
            _autoWarpCheckbox.isOn = LauncherCAVEOptionsSettings.autoWarp;
            _autoWarpCheckbox.onValueChanged.AddListener(OnWarpValueChanged);
            _homographyAppButton.onClick.AddListener(OnClickHomographyButton);
            _closeButton.onClick.AddListener(() => {
                Hide(false);
            });

            yield return null;
        }

        public override void Show(bool rebuildLayout = true)
        {
            // Runs on every opening, so the button reflects installs made while the popup was
            // hidden.
            UpdateHomographyButtonState();
            (_outputText as ITextMeshProUGUI_Wrapper).color = _defaultTextColor;
            (_outputText as ITextMeshProUGUI_Wrapper).text = "En attente...";
            base.Show(rebuildLayout);
        }

        private void UpdateHomographyButtonState()
        {
            // With no installed CAVE manifests, the button offers to download, just as when the
            // tool is missing.
            if (LauncherRoot.instance.mainUI.manifestsManager.installedManifests.TryGetValue(Target.Cave, out var items))
            {
                // The tool counts as installed only when its reference string is among the
                // installed CAVE items.
                if (!items.Contains(__HMGRPH_REF))
                {
                    _homographyAppButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = "Télécharger et installer l'homographie";
                    _homographyAppDisclaimer.SetActive(true);
                }
                else
                {
                    _homographyAppButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = "Lancer l'application d'homographie";
                    _homographyAppDisclaimer.SetActive(false);
                }
            }
            else
            {
                _homographyAppButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = "Télécharger et installer l'homographie";
                _homographyAppDisclaimer.SetActive(true);
            }
        }
        
        private void OnClickHomographyButton()
        {
            bool downloadHomografx = false;
            // Same installed test as UpdateHomographyButtonState. The label and this click action
            // must agree, so change both together.
            if(LauncherRoot.instance.mainUI.manifestsManager.installedManifests.TryGetValue(Target.Cave, out var items))
            {
                if(!items.Contains(__HMGRPH_REF))
                {
                    downloadHomografx = true;
                }
                else
                {
                    Process processApp;
                    // A result of 0 means the process was prepared; it is started only in that
                    // case.
                    int result = LauncherStatic.StartApplication(__HMGRPH_REF, Target.Resources, out processApp);
                    Debug.LogFormat("Homography start result = {0}", result);

                    if (result == 0)
                    {
                        // If Start returns false, nothing is logged to statistics and the window
                        // is not focused.
                        if (processApp.Start())
                        {
                            NotifyManager.SendMessage(this, Statistics.StatisticsMessages.LOG_LAUNCH, LauncherStatic.GetProductFullName(__HMGRPH_REF));
                            // Waits for the window to accept input, so it can then be brought to
                            // the front.
                            processApp.WaitForInputIdle();
                            LauncherStatic.SetForegroundWindow(processApp.Handle);
                        }
                    }
                }
            }
            else
            {
                downloadHomografx = true;
            }


            if (downloadHomografx)
            {
                ApplicationCustomData.Entry entry = LauncherStatic.GetApplicationCustomEntry(__HMGRPH_REF);
                if(entry!=null)
                {
                    // The install folder is the applications root, then "Resources", then the
                    // entry's reference. It must stay in step with where StartApplication looks.
                    string folderPath = PathEx.CombineAndNormalize(XREnvironment.loadedSettings.applicationsRootInstallFolder, Target.Resources.ToString(), entry.reference);
                    // Throws if the entry has no CAVE version listed.
                    string download = entry.latestVersions[Target.Cave].downloadURL;

                    UnityEngine.Debug.LogFormat("Installing the homography application in {0}", folderPath);


                    // DownloadProgress and DownloadComplete only observe. InstallComplete is the
                    // callback that moves the flow on.
                    DownloadManager.RegisterForDownload(download, LauncherStatic.GetProductFullName(entry.reference), folderPath, DownloadProgress, DownloadComplete, InstallComplete);
                    _homographyAppButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = "Téléchargement en cours...";
                    // The popup stays locked until InstallComplete and DoUpdate turn these back
                    // on. If the install never completes, it stays locked.
                    GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>().enabled = false;
                    // The button, close button and canvas group are all disabled, so the popup
                    // cannot be closed during the download.
                    _homographyAppButton.interactable = false;
                    _closeButton.interactable = false;
                    _canvasGroup.interactable = false;
                }
                else
                {
                    // With no entry nothing is locked, so the popup stays usable.
                    UnityEngine.Debug.LogError("Cannot find the homography entry");
                }

            }
        }


        private void DownloadProgress(string fullProductName, float value, long BytesReceived, long TotalBytesToReceive)
        {
        }
        /// <summary>
        /// A failed download is only logged here. It does not unlock the popup.
        /// </summary>
        private void DownloadComplete(string fullProductName, bool result)
        {
            UnityEngine.Debug.LogFormat("Homography application downloaded with result = {0}", result);
        }
        /// <summary>
        /// May run off the main thread, so it only sets a flag for DoUpdate to act on.
        /// </summary>
        private void InstallComplete(string fullProductName)
        {
            UnityEngine.Debug.Log("Homography application installed");
            _installDone = true;
        }

        /// <summary>
        /// Besides the install follow-up, it always hands over to base.DoUpdate.
        /// </summary>
        public override void DoUpdate()
        {
            if(_installDone)
            {
                // Cleared first, so one install is handled once even if the steps below throw.
                _installDone = false;
                UnityEngine.Debug.LogFormat("Processing post homography installation");

                GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>().enabled = true;
                _canvasGroup.interactable = true;
                _homographyAppButton.interactable = true;
                _closeButton.interactable = true;

                // Reload the manifests
                LauncherRoot.instance.mainUI.manifestsManager.GetInstalledManifests();

                // Must come after the manifest reload, or the label would still offer a download.
                UpdateHomographyButtonState();

                // Reruns the click logic. If the reloaded manifests now list the tool, it is
                // launched. Otherwise another download is registered.
                OnClickHomographyButton();
            }

            base.DoUpdate();
        }

        private void OnWarpValueChanged(bool newValue)
        {
            // Only the in-memory setting changes here. Nothing in this method saves it.
            LauncherCAVEOptionsSettings.autoWarp = newValue;
        }

        /// <summary>
        /// Copies the homography file bundled next to the exe only when the target file is absent,
        /// so an existing file is never overwritten. Errors are only logged.
        /// </summary>
        public static void CheckHomographyFile()
        {
            try
            {
                if (!File.Exists(XREnvironment.homographyFile))
                {
                    // The fallback source is homography.json in a ZALRAZO folder beside the
                    // executable. If that is absent too, nothing happens.
                    string path = PathEx.CombineAndNormalize(XREnvironment.appExePath, "ZALRAZO", "homography.json");
                    if (File.Exists(path))
                    {
                        // The target's directory is created first, because File.Copy does not
                        // create missing folders.
                        string folderPath = Path.GetDirectoryName(XREnvironment.homographyFile);
                        if (!Directory.Exists(folderPath))
                        {
                            Directory.CreateDirectory(folderPath);
                        }
                        // Uses the two-argument File.Copy overload, which does not overwrite. The
                        // outer Exists check means it only runs when the target is absent.
                        File.Copy(path, XREnvironment.homographyFile);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void UIWarp()
        {
            // The raw integer is passed on unchanged, and its sign decides success in
            // PrintOutputText.
            int warpResult = warp.Warp();
            PrintOutputText(warpResult, "Résultat de l'homographie");
        }

        public void UIUnwarpQuick()
        {
            // The quick variant calls WarpDefault rather than Unwarp. Only the label tells the two
            // results apart.
            int warpResult = warp.WarpDefault();
            PrintOutputText(warpResult, "Résultat de l'annulation rapide de l'homographie");
        }

        public void UIUnwarp()
        {
            int warpResult = warp.Unwarp();
            PrintOutputText(warpResult, "Résultat de l'annulation de l'homographie");
        }

        private void PrintOutputText(int warpResult, string label)
        {
            string message;
            // Any negative warp result is an error code; zero or above counts as success.
            if (warpResult >= 0)
            {
                (_outputText as ITextMeshProUGUI_Wrapper).color = Color.green;
                message = "<b>OK !</b>";
            }
            else
            {
                (_outputText as ITextMeshProUGUI_Wrapper).color = Color.red;
                // Only reached for negative results, which are turned into an ErrorCode for the
                // message.
                Warping.Warper.ErrorCode errorCode = Warping.Warping.GetErrorCode(warpResult);
                if (errorCode == Warping.Warper.ErrorCode.NVAPI_ACCESS_DENIED)
                {
                    // This error gets its own message because a restart is the suggested remedy.
                    message = "Le pilote NVidia n'est pas accessible, il s'agit d'un problème lié à Windows. Veuillez redémarrer l'ordinateur.";
                }
                else
                {
                    // Shows the enum name in the message, for example "[NVAPI_ACCESS_DENIED]"
                    // style names for other codes.
                    message = $"Erreur lors de l'opération [{errorCode}]";
                }
            }
            (_outputText as ITextMeshProUGUI_Wrapper).text = $"<u>{label} :</u> {message}";
        }
    }
}
