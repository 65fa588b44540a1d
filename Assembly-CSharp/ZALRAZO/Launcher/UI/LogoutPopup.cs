/*
 * Asks the user to confirm logout and then runs it on the Odoo client taken from UserOdooLogin at
 * initialization. While the async logout runs, both buttons and the background EventTrigger are
 * disabled, so the popup cannot be closed or started twice. Status messages are written through
 * the wrapper interface on _logoutPopupMessage, both by this class and by OdooLogin.Logout.
 * OnStartLogout is raised before any work and OnLogoutDone after the popup has hidden, once
 * licence states, licence files and the session file have been cleared and a licence reload has
 * been requested.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Confirms logout, deactivates all licences remotely and ends the Odoo session, then deletes local licence files and the
    /// session file.
    /// </summary>
    public class LogoutPopup : PopupBase
    {
        [SerializeField, Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))] // => That means that the only gameobject accepted are those with the interface
        UnityEngine.Object _logoutPopupMessage;
        [SerializeField, Required]
        Button _logoutValidateButton;
        [SerializeField, Required]
        Button _logoutCloseButton;

        /// <summary>
        /// First UISliderButton found under the popup, inactive ones included; its value is exposed
        /// through logoutDeleteCredentials.
        /// </summary>
        ZALRAZO.Unity.UI.UISliderButton _logoutDeleteCredentials;
        internal HttpClient _client;

        GameObject _loadingObject;

        public event EmptyEvent OnStartLogout;
        public event EmptyEvent OnLogoutDone;
        public bool logoutDeleteCredentials => _logoutDeleteCredentials.value;

        protected override IEnumerator InternalInit()
        {
            // The HTTP client is read once here, so Logout uses the client UserOdooLogin held at
            // initialization time.
            _client = UserOdooLogin.client;

            _logoutDeleteCredentials = GetComponentInChildren<UISliderButton>(true);

            // Hiding during initialization makes the popup start closed.
            Hide(false);

            _logoutValidateButton.onClick.AddListener(OnClickLogout);
            // The validate button's second child is the loading indicator shown while logout runs.
            _loadingObject = _logoutValidateButton.transform.GetChild(1).gameObject;
            _loadingObject.SetActive(false);

            UpdateStateText(string.Empty);

            _logoutCloseButton.onClick.AddListener(() => { Hide(false); });

            yield return null;
        }

        void OnClickLogout()
        {
            UpdateStateText(string.Empty);
            // Disables the EventTrigger on the popup's first child so its click entries cannot
            // close the popup during logout; it is re-enabled at the end of DeactivateAllLicenses.
            transform.GetChild(0).GetComponent<EventTrigger>().enabled = false;
            _logoutCloseButton.interactable = false;
            _logoutValidateButton.interactable = false;

            OnStartLogout?.Invoke();
            
            DeactivateAllLicenses();
        }

        /// <summary>
        /// Awaits the remote logout, then clears local state; a file deletion failure is only
        /// logged, so the reload request, control restore, hide and OnLogoutDone still happen.
        /// </summary>
        private async void DeactivateAllLicenses()
        {
            _loadingObject.SetActive(true);
            UpdateStateText("Déconnexion en cours...");

            UpdateStateText("Désactivation des licences...");
            await ZALRAZO.Odoo.OdooLogin.Logout(_client, UpdateStateText);

            UpdateStateText("Nettoyage des licences...");
            LicensesActivation.ClearLicenseStates();

            try
            {
                // If the licence folder is missing, GetFiles throws into the catch block and the
                // session file is left in place.
                foreach (string file in Directory.GetFiles(LicensePaths.licenseFolder))
                {
                    File.Delete(file);
                }

                if (File.Exists(LauncherStatic.odooSessionFile))
                {
                    File.Delete(LauncherStatic.odooSessionFile);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            UpdateStateText("Déconnexion... OK !");
            // Broadcasts a request to reload licences now that their local state has been cleared.
            NotifyManager.SendMessage(this, "REQUEST_RELOAD_LICENSES");

            _logoutCloseButton.interactable = true;
            _logoutValidateButton.interactable = true;
            _loadingObject.SetActive(false);

            transform.GetChild(0).GetComponent<EventTrigger>().enabled = true;
            Hide(false);
            OnLogoutDone?.Invoke();
        }

        protected void UpdateStateText(string message)
        {
            (_logoutPopupMessage as ITextMeshProUGUI_Wrapper).text = message;
        }

        /// <summary>
        /// Clears any status text from a previous logout each time the popup is shown.
        /// </summary>
        public override void Show(bool rebuildLayout = true)
        {
            UpdateStateText(string.Empty);
            base.Show(rebuildLayout);
        }
    }
}
