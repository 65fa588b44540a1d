/*
 * Shows the license tab. The tab displays the serial key of the active user's XR player, the
 * account stored in the session file, and a logout button. Init hides the tab button when that
 * player has no license object. Refresh reads and parses the session file on every call. Logout
 * asks for confirmation, then runs the logout request, refreshes the view and re-initialises the
 * license.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Odoo;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using System;
using System.IO;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;
using UnityEngine.UI;
using Validator = ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class UISettingsPanelLicenseView : UISettingsPanelContentViewBase
    {
        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        UnityEngine.Object _userNameLabel;

        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        UnityEngine.Object _serialInformation;

        [SerializeField]
        [Validator.Required]
        Button _logoutButton;

        [Validator.Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        [SerializeField]
        UnityEngine.Object _logoutStatusText;

        public override string uiName => "Licence";

        public override void Init(UIWindow linkedWindow, UIAdvancedButton linkedButton)
        {
            _logoutButton.onClick.AddListener(OnClickLogout);

            base.Init(linkedWindow, linkedButton);

			// Walks up from the active user's transform to find the XRPlayer. The tab button stays
			// visible only when that player has a license.
			XRPlayer xrPlayer = NotifyManager.instance.activeUser.transform.GetComponentInParent<XRPlayer>();

            linkedButton.gameObject.SetActive(xrPlayer.licenseBase != null);
        }

        public override void Refresh()
        {
            XRPlayer xrPlayer = NotifyManager.instance.activeUser.transform.GetComponentInParent<XRPlayer>();

            ((ITextMeshProUGUI_Wrapper)_serialInformation).text = string.Format("Clef d'identification : {0}", xrPlayer.licenseBase.GetSerial());

            string filepath = OdooRequests.odooSessionFile;

            OdooUser currentUser = new OdooUser();

            // A missing file means no account is connected. A file that parses into a user with an
            // empty name is reported as an expired session.
            if (File.Exists(filepath))
            {
				var neAccount = JSON.Parse(File.ReadAllText(filepath));

				currentUser.FromJSON(neAccount);
            }
			else
            {
                currentUser = null;
            }

            if (currentUser != null)
            {
                if (string.IsNullOrEmpty(currentUser.name))
                {
                    ((ITextMeshProUGUI_Wrapper)_userNameLabel).text = string.Format("Le fichier de session est présent, mais elle semble expirée", currentUser.name);
                }
				else
                {
                    ((ITextMeshProUGUI_Wrapper)_userNameLabel).text = string.Format("Compte ZALRAZO connecté : {0}", currentUser.name);
                }

                // Logout stays enabled whenever a session file exists, including an expired one.
                _logoutButton.interactable = true;
            }
			else
            {
                ((ITextMeshProUGUI_Wrapper)_userNameLabel).text = "Pas de compte ZALRAZO connecté actuellement";
                _logoutButton.interactable = false;
            }

            ((ITextMeshProUGUI_Wrapper)_logoutStatusText).gameObject.SetActive(false);
        }

        void OnClickLogout()
        {
            // Logout receives the button the user clicked as its result.
            MessageBox.instance.ShowMessageBox("Voulez-vous vous déconnecter du serveur de licence ? Vous devrez vous connecter avec un compte ZALRAZO pour continuer d'utiliser l'application.", "Se déconnecter du serveur de licences", null, MessageBoxButtons.yesNoCancel, Logout);
        }

        /// <summary>
        /// Acts only on a yes result. The button is disabled first, and only Refresh can re-enable
        /// it, which it does only if a session file still exists afterwards.
        /// </summary>
        async void Logout(DialogResult result)
        {
            if (result == DialogResult.yes)
            {
                _logoutButton.interactable = false;

                XRPlayer xrPlayer = NotifyManager.instance.activeUser.transform.GetComponentInParent<XRPlayer>();

                // UpdateLogoutText receives status text while the logout request runs.
                await OdooLogin.Logout(OdooRequests.GetHttpClient(45), UpdateLogoutText);

                // Refresh hides the status text again, so logout messages stay visible only until
                // the request finishes. It also runs before the license re-initialisation.
                Refresh();

                await xrPlayer.licenseBase.Init(true);
            }
        }

        /// <summary>
        /// Makes the status label visible before setting its text, so each message shows up even
        /// after Refresh has hidden the label.
        /// </summary>
        void UpdateLogoutText(string text)
        {
            ((ITextMeshProUGUI_Wrapper)_logoutStatusText).gameObject.SetActive(true);
            ((ITextMeshProUGUI_Wrapper)_logoutStatusText).text = text;
        }
    }
}
