/*
 * Builds the help tab of the settings panel. Init connects each button and the slider to a handler
 * and hides the rows that need an active user when none is assigned. It also writes the
 * application name and version from the manifest into the version label. Refresh re-reads the
 * slider, the video row and the Python path from static state. The Python path changes only
 * through the shared file browser: the browser's hide event saves the chosen file to the loaded
 * settings and refreshes this view. The other buttons open documentation URLs or the ticket
 * window, clear the shader cache, restore the user position or export the Unity player log.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.Tutorial;
using ZALRAZO.Unity.XR.UI.FileBrowser;
using System;
using UnityEngine;
using UnityEngine.UI;
using IGameObjectHelper = ZALRAZO.Core.Unity.IGameObjectHelper;
using Validator = ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class UISettingsPanelHelpView : UISettingsPanelContentViewBase
    {
        /// <summary>
        /// Mirrors the static UserHelpHUD.enableLena flag. Its row is hidden in Init when no active
        /// user is assigned, and HelpHUDDialogChanged locks it while certain dialogs are shown.
        /// </summary>
        [SerializeField]
        [Validator.Required]
        UISliderButton _useLena;

		/// <summary>
		/// Must implement ITextMeshProInputField_Wrapper and is cast to it at each use. Init makes
		/// it non-interactable, so the path can only be changed through the file browser.
		/// </summary>
		[SerializeField]
		[Validator.Required]
        [Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _pythonPath;

        [SerializeField]
        [Validator.Required]
        Button _changePythonButton;

		/// <summary>
		/// Refresh shows this button only while no file exists at the configured Python executable
		/// path.
		/// </summary>
		[SerializeField]
		[Validator.Required]
		Button _pythonInstallButton;

		[SerializeField]
        [Validator.Required]
        Button _showHardwareSetup;

        [SerializeField]
        [Validator.Required]
        Button _showInputs;

        /// <summary>
        /// Its parent row is visible only while a UIWelcome instance exists, because ShowVideos
        /// calls that instance directly.
        /// </summary>
        [SerializeField]
        [Validator.Required]
        Button _showVideosButton;

        [SerializeField]
        [Validator.Required]
        Button _contactButton;

        [SerializeField]
        [Validator.Required]
        Button _websiteButton;

        [SerializeField]
        [Validator.Required]
        Button _reportIssueButton;

        /// <summary>
        /// Init relabels this button when no active user is assigned, because the logs then go to a
        /// temporary folder instead of the session folder.
        /// </summary>
        [SerializeField]
        [Validator.Required]
        Button _exportLogsButton;
        [SerializeField]
        [Validator.Required]
        Button _cleanShaderCache;

        /// <summary>
        /// Gets a listener only when an active user is assigned; otherwise Init hides its parent
        /// row.
        /// </summary>
        [SerializeField]
        [Validator.Required]
        Button _restoreUserPosition;

        /// <summary>
        /// Init replaces this with a non-animated record that has no source. This class never sets
        /// the source, so OnClickRestoreUserPosition does nothing until something else assigns one.
        /// </summary>
        public TransformData defaultUserPositionData;

        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        UnityEngine.Object _version;

        public override string uiName => "Aide";

        /// <summary>
        /// Listeners are added here and nowhere else, so each further call would register every
        /// handler again. base.Init runs last, after all the wiring is done.
        /// </summary>
        public override void Init(UIWindow linkedWindow, UIAdvancedButton linkedButton)
        {
            defaultUserPositionData = new TransformData()
            {
                animated = false
            };

            _useLena.OnValueChanged += OnLenaValueChanged;

            _showHardwareSetup.onClick.AddListener(ShowHardwareSetup);
            _showInputs.onClick.AddListener(ShowInputs);
            _showVideosButton.onClick.AddListener(ShowVideos);
            _contactButton.onClick.AddListener(OnClickContact);
            _websiteButton.onClick.AddListener(OnClickWebsite);
            _reportIssueButton.onClick.AddListener(OnClickReportIssue);
            // The temporary-folder label matches the branch OnClickLogs takes when no active user
            // is assigned.
            if (!NotifyManager.isActiveUserAssigned)
            {
                _exportLogsButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = "Exporter le journal dans un dossier temporaire";
            }
            _exportLogsButton.onClick.AddListener(OnClickLogs);
            _cleanShaderCache.onClick.AddListener(ClearShaderCache);

            // Without an active user, both the restore row and the slider row are hidden, so
            // neither handler can run.
            if (NotifyManager.isActiveUserAssigned)
            {
                _restoreUserPosition.onClick.AddListener(OnClickRestoreUserPosition);
            }
            else
            {
                _restoreUserPosition.transform.parent.gameObject.SetActive(false);
                _useLena.transform.parent.gameObject.SetActive(false);
            }

            // The manifest is read synchronously. For example, a name App and a version 1.2 give
            // the label "App - Version 1.2".
            Manifest.Data data = new Manifest.Data();

            data.Load(XREnvironment.manifestFile);

            ((ITextMeshProUGUI_Wrapper)_version).text = string.Format("{0} - Version {1}", data.applicationName, data.applicationVersion);

            _changePythonButton.onClick.AddListener(OnClickChangePythonPath);

            // The path field is then locked right after this listener is added.
            _pythonInstallButton.onClick.AddListener(OnClickPythonInstall);
            ((ITextMeshProInputField_Wrapper)_pythonPath).interactable = false;

            // The HUD singleton and its help panel may each be missing or destroyed. The dialog
            // listener that locks the slider is only subscribed when both exist.
            if (!IGameObjectHelper.IsDestroyed((Core.Unity.Interfaces.IGameObject)UserHUD.instance))
            {
                UserHelpHUD helpHUD = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
                if (!IGameObjectHelper.IsDestroyed((Core.Unity.Interfaces.IGameObject)helpHUD))
                {
                    helpHUD.OnDialogChanged += HelpHUDDialogChanged;
                }
            }

            base.Init(linkedWindow, linkedButton);
        }

        /// <summary>
        /// Pulls current values from static state and adds no listeners, so it can run repeatedly.
        /// </summary>
        public override void Refresh()
        {
            _useLena.SetValue(UserHelpHUD.enableLena, false, false, false);

            _showVideosButton.transform.parent.gameObject.SetActive(UIWelcome.instance != null);

            var filepath = XREnvironment.pythonExePath;

            ((ITextMeshProInputField_Wrapper)_pythonPath).SetTextWithoutNotify(filepath);

            // For example, an empty path or a path to a deleted file shows the install button.
            _pythonInstallButton.gameObject.SetActive(!System.IO.File.Exists(filepath));
        }

        /// <summary>
        /// Opens the shared browser filtered to .exe. It starts in the folder of the current
        /// executable when that file exists, and otherwise uses the browser's default location. The
        /// result then arrives through the browser's hide event.
        /// </summary>
        void OnClickChangePythonPath()
        {
            if (!IGameObjectHelper.IsDestroyed((Core.Unity.Interfaces.IGameObject)UIAdvancedFileBrowser.instance))
            {
                UIAdvancedFileBrowser.instance.fileMask = ".exe";

                if (System.IO.File.Exists(XREnvironment.pythonExePath))
                {
                    UIAdvancedFileBrowser.instance.ShowAtPath(System.IO.Path.GetDirectoryName(XREnvironment.pythonExePath), true);
				}
				else
                {
					UIAdvancedFileBrowser.instance.Show(true);
				}

                UIAdvancedFileBrowser.instance.OnHide += OnValidatePythonBrowse;
            }
        }

        void OnValidatePythonBrowse(MonoBehaviour sender, bool result)
        {
            // The pick is saved only on a true result that names an existing file. Refresh then
            // updates the field and hides the install button.
            if (result && System.IO.File.Exists(UIAdvancedFileBrowser.instance.currentFilepath))
            {
                XREnvironment.loadedSettings.pythonExe = UIAdvancedFileBrowser.instance.currentFilepath;
                XREnvironment.loadedSettings.Save();
                Refresh();
            }
        }

        void OnClickPythonInstall()
        {
            UnityEngine.Application.OpenURL(ZALRAZOPaths.pythonInstallLocation);
		}

		bool OnLenaValueChanged(bool newValue)
        {
            // Writes straight to the static flag that the help HUD shares.
            UserHelpHUD.enableLena = newValue;

            return true;
        }

        /// <summary>
        /// args[0] is expected to carry the dialog. Calls without a dialog argument leave the
        /// slider unchanged.
        /// </summary>
        void HelpHUDDialogChanged(params object[] args)
        {
            if (args != null && args.Length > 0)
            {
                if (args[0] is UserHelpHUDDialog helpDialog && helpDialog != null)
                {
                    // The slider is disabled while the collab-mode dialog or either welcome dialog
                    // is shown, and re-enabled for any other dialog.
                    _useLena.interactable = !(helpDialog.dialogName == UIWelcome.COLLAB_MODE || helpDialog.dialogName == UIWelcome.WELCOME_CLASSIC || helpDialog.dialogName == UIWelcome.WELCOME_VR);
                }
            }
        }

        void ShowHardwareSetup()
        {
            UnityEngine.Application.OpenURL(ZALRAZOPaths.hardwareSetupDocumentation);
        }

        void ShowInputs()
        {
            UnityEngine.Application.OpenURL(ZALRAZOPaths.inputsDocumentation);
        }

        void ShowVideos()
        {
            // Reachable only when the row is visible, which Refresh ties to UIWelcome.instance
            // being non-null.
            UIWelcome.instance.ShowVideos();
        }

        void ClearShaderCache()
        {
            Utils.Misc.ClearUnityShaderCache();
        }

        void OnClickWebsite()
        {
            UnityEngine.Application.OpenURL(ZALRAZOPaths.zalrazoWebsite);
        }

        /// <summary>
        /// Copies Unity's Player.log to output_log.txt. With an active user the target is the
        /// session folder; otherwise it is a new temporary folder.
        /// </summary>
        void OnClickLogs()
        {
            // LocalLow is derived by removing "\Roaming" from the roaming AppData path, so
            // …\AppData\Roaming becomes …\AppData\LocalLow.
            string localLowPath = Core.Utils.IO.PathEx.CombineAndNormalize(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData).Replace("\\Roaming", ""), "LocalLow");
            string playerLogPath = Core.Utils.IO.PathEx.CombineAndNormalize(localLowPath, UnityEngine.Application.companyName, XREnvironment.productName, "Player.log");
            string folderPath;
            if (NotifyManager.isActiveUserAssigned)
			{
                folderPath = NotifyManager.sessionPath;
            }
			else
            {
                // The folder name is the GUID's hash as eight uppercase hex digits, so a hash of
                // 0x1A2B3C4D gives the folder 1A2B3C4D.
                folderPath = Core.Utils.IO.PathEx.CombineAndNormalize(System.IO.Path.GetTempPath(), Guid.NewGuid().GetHashCode().ToString("X8"));

				System.IO.Directory.CreateDirectory(folderPath);
                // The new folder is opened in the system shell before the copy happens.
                System.Diagnostics.Process.Start(folderPath);
            }
            string logPath = Core.Utils.IO.PathEx.CombineAndNormalize(folderPath, "output_log.txt");

            if (System.IO.File.Exists(playerLogPath))
            {
				// The overwrite flag replaces any output_log.txt left by an earlier export into
				// the same folder.
				Core.Utils.IO.LongPathEx.CopyFile(playerLogPath, logPath, true);
			}
			else
            {
				// Fallback path with dots in the product name replaced by underscores, so My.App
				// becomes My_App. If neither log exists, nothing is copied and no message is
				// shown.
				playerLogPath = Core.Utils.IO.PathEx.CombineAndNormalize(localLowPath, UnityEngine.Application.companyName, XREnvironment.productName.Replace('.', '_'), "Player.log");
                if (System.IO.File.Exists(playerLogPath))
                {
					Core.Utils.IO.LongPathEx.CopyFile(playerLogPath, logPath, true);
				}
            }
		}

        void OnClickContact()
        {
            // Contact and issue reporting both open the same ticket window, with different ticket
            // types. Nothing happens if that window is destroyed.
            if (!IGameObjectHelper.IsDestroyed((Core.Unity.Interfaces.IGameObject)Odoo.UIOdooTicket.instance))
            {
                Odoo.UIOdooTicket.instance.ShowWindow(Odoo.OdooTicket.OdooTicketData.TicketType.contact);
            }
        }

        void OnClickReportIssue()
        {
            if (!IGameObjectHelper.IsDestroyed((Core.Unity.Interfaces.IGameObject)Odoo.UIOdooTicket.instance))
            {
                Odoo.UIOdooTicket.instance.ShowWindow(Odoo.OdooTicket.OdooTicketData.TicketType.bugReport);
            }
        }

        void OnClickRestoreUserPosition()
        {
            // Skipped while no source has been assigned, which covers the state Init leaves it in.
            if (defaultUserPositionData.source != null)
            {
                defaultUserPositionData.Restore();
            }
        }
    }
}
