/*
 * Backs the settings menu opened from the header's settings button. AsyncInit attaches one handler
 * per button and, in the cave only, the projector and homography entries. Update then keeps the
 * contact, FAQ and licenses entries usable only while online. The handlers show launcher popups,
 * open web pages, start a remote-control tool or quit through the exit popup.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Odoo;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using System.Collections;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Launcher.UI
{
    public class SettingsContextMenu : UIContextMenu
    {
        #region Attributes

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _options;

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _faq;

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _contact;

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _licenses;

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _remoteControl;

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _exit;

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _caveProjectors;

        [SerializeField, Core.Unity.Validator.Required]
        private UIAdvancedButton _caveHomography;

        #endregion Attributes

        #region Methods

        /// <summary>
        /// Handlers are added with += and nothing here removes them, so this must run once per
        /// menu; a second run would attach every handler again.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            // This panel instance is captured by both lambdas, so the backdrop follows this
            // instance's show and hide events.
            UISettingsPanel settingsPanel = LauncherRoot.GetPopupFromType<UISettingsPanel>();

            // Opening the settings panel shows the modal backdrop behind it, and clicking the
            // backdrop hides the panel. Hiding the panel also hides the backdrop.
            settingsPanel.OnShow += (sender) => { LauncherRoot.instance.modal.Show(settingsPanel, () => { settingsPanel.Hide(); }); };
            settingsPanel.OnHide += (sender, result) => { LauncherRoot.instance.modal.Hide(); };

            _options.OnClick += OnClickOptions;
            _contact.OnClick += OnClickContact;
            _faq.OnClick += OnClickFAQ;
            _licenses.OnClick += OnClickLicense;
            _remoteControl.OnClick += OnClickRemoteControl;
            _exit.OnClick += OnClickExit;

            // The projector and homography entries exist only in the cave. Elsewhere they are
            // hidden and never wired.
            if (!XREnvironment.isCave)
            {
                _caveProjectors.gameObject.SetActive(false);
                _caveHomography.gameObject.SetActive(false);
            }
            else
            {
                _caveProjectors.OnClick += OnClickCAVEProjectors;
                _caveHomography.OnClick += OnClickCAVEHomography;
            }

            // The header's settings button toggles this menu: the first click gives it focus and
            // the next click clears it.
            LauncherRoot.instance.header.settingsButton.OnClick += OnClickContextMenuButton;

            // Yielding the base coroutine makes this one finish only after the base initialization
            // has run.
            yield return base.AsyncInit();
        }

        public void Update()
        {
            // The online-only entries are disabled while there is no internet or while the
            // internet check is being skipped during loading.
            bool hasConnection = LauncherStatic.globalInternetState && !LauncherStatic.skipInternetCheckWhenLoading;

            // The value is written only when it changes, to avoid redundant UI updates every
            // frame.
            if (_contact.interactable != hasConnection)
            {
                _contact.interactable = hasConnection;
            }

            if (_faq.interactable != hasConnection)
            {
                _faq.interactable = hasConnection;
            }

            if (_licenses.interactable != hasConnection)
            {
                _licenses.interactable = hasConnection;
            }
        }

        /// <summary>
        /// focusedMenu is compared by reference, so clicking while another menu is focused moves
        /// focus here rather than closing it.
        /// </summary>
        private void OnClickContextMenuButton(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            if (focusedMenu == this)
            {
                focusedMenu = null;
            }
            else
            {
                focusedMenu = this;
            }
        }

        /// <summary>
        /// Showing the panel raises its OnShow event, so if this is the instance wired in
        /// AsyncInit, the modal backdrop appears behind it.
        /// </summary>
        private void OnClickOptions(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            LauncherRoot.GetPopupFromType<UISettingsPanel>().Show();
        }

        /// <summary>
        /// The link opens outside the application; Update disables this button while offline, so it
        /// is normally clicked only with a connection.
        /// </summary>
        private void OnClickFAQ(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            UnityEngine.Application.OpenURL(OdooLinks.faq);
        }

        /// <summary>
        /// The ticket window opens preset to the bug report type.
        /// </summary>
        private void OnClickContact(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            LauncherRoot.GetPopupFromType<UIOdooTicket>().ShowWindow(OdooTicket.OdooTicketData.TicketType.bugReport);
        }

        private void OnClickLicense(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            UnityEngine.Application.OpenURL(OdooLinks.licensesPortal);
        }

        private void OnClickRemoteControl(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            // An empty path stands for "no executable found" in the check below.
            string rustDeskPath = string.Empty;

            // The search covers only the top level of the ZALRAZO folder next to the application
            // executable, not its subfolders.
            string zalrazoFolderPath = PathEx.CombineAndNormalize(XREnvironment.appExePath, "ZALRAZO");
            // The first executable in the ZALRAZO folder whose name contains the RustDesk name,
            // ignoring case, is started.
            foreach (string path in Directory.GetFiles(zalrazoFolderPath, "*.exe"))
            {
                // Directory.GetFiles returns files in no guaranteed order, so if several
                // executables match, which one starts depends on the file system.
                if (path.Contains(LauncherPaths.rustDeskName, System.StringComparison.OrdinalIgnoreCase))
                {
                    rustDeskPath = path;
                    break;
                }
            }

            // When nothing matches, only a warning is logged and the user sees no message.
            if (!string.IsNullOrEmpty(rustDeskPath))
            {
                _ = Process.Start(rustDeskPath);
            }
            else
            {
                UnityEngine.Debug.LogWarningFormat("Unable to start RustDesk from the folder {0}", zalrazoFolderPath);
            }
        }

        private void OnClickExit(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            // The application quits only after the exit popup's callback runs.
            ExitPopup.StaticShow(() => { NotifyManager.instance.Quit(); });
        }

        /// <summary>
        /// This handler is attached only in the cave, so outside it the hidden button never reaches
        /// here.
        /// </summary>
        private void OnClickCAVEProjectors(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            LauncherRoot.GetPopupFromType<ProjectorsPopup>().Show();
        }

        private void OnClickCAVEHomography(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            LauncherRoot.GetPopupFromType<HomographyPopup>().Show();
        }

        #endregion Methods
    }
}
