/*
 * Edits proxy settings in a popup opened from the options popup. Show empties the fields, reloads
 * them from LauncherOptionsSettings, and enables the auto-detect button and link only when
 * LauncherStatic reports no internet. Applying copies the fields and sliders into
 * LauncherOptionsSettings and then runs Proxy.UpdateWebProxyCoroutine, with the popup locked while
 * it runs. The auto checkup clears everything, applies those empty values, falls back to
 * LauncherStatic.TestAllProxys when no proxy results, and then shows the popup again.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using ZALRAZO;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.Network;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherProxyOptions : PopupBase
    {
        [SerializeField, Required] private Button _closeButton;
        [SerializeField, Required] private TextMeshProUGUI_ClickableLink _clickableLink;

        [SerializeField, Required] private TextMeshProInputField_Wrapper _proxy;
        [SerializeField, Required] private TextMeshProInputField_Wrapper _proxyLogin;
        [SerializeField, Required] private TextMeshProInputField_Wrapper _proxyPassword;
        
        [SerializeField, Required] private UISliderButton _useDefaultNetworkCredentialsButton;
        [SerializeField, Required] private Button _useDefaultNetworkCredentialsTopButton;

        [SerializeField, Required] private UISliderButton _bypassOnLocalButton;
        [SerializeField, Required] private Button _bypassOnLocalTopButton;

        [SerializeField, Required] private UISliderButton _defaultCredentialsButton;
        [SerializeField, Required] private Button _defaultCredentialsTopButton;

        /// <summary>
        /// Shown with a status text while applying or auto-detecting; the close button and
        /// EventTrigger are disabled for that time.
        /// </summary>
        [SerializeField, Required] private GameObject _lockScreen;
        [SerializeField, Required] private Button _autoProxyButton;
        //
        public override string asyncInitFamily { get { return "502_LOADING_OPTIONS"; } }

        protected override IEnumerator InternalInit()
        {
            yield return null;

            _useDefaultNetworkCredentialsTopButton.onClick.AddListener(OnClickButtonDefaultNetworkCredentials);
            // Only this slider gets an OnValueChanged handler here; the other two sliders are only
            // read when settings are applied.
            _useDefaultNetworkCredentialsButton.OnValueChanged += OnUseDefaultNetworkCredentialsValueChanged;

            _bypassOnLocalTopButton.onClick.AddListener(OnClickBypassOnLocal);

            _defaultCredentialsTopButton.onClick.AddListener(OnClickButtonDefaultCredentials);
        }

        public void Show()
        {
            Clear(); // Empty everything

            // Restore (optional) settings
            _proxy.text = LauncherOptionsSettings.proxy;
            _proxyLogin.text = LauncherOptionsSettings.proxyLogin;
            _proxyPassword.text = LauncherOptionsSettings.proxyPassword;
            _defaultCredentialsButton.SetValue(LauncherOptionsSettings.defaultCredentials, false);
            _bypassOnLocalButton.SetValue(LauncherOptionsSettings.bypassOnLocal, false);
            _useDefaultNetworkCredentialsButton.SetValue(LauncherOptionsSettings.useDefaultNetworkCredentials, false);

            // The login row is hidden when default network credentials are in use, matching
            // OnUseDefaultNetworkCredentialsValueChanged.
            _proxyLogin.transform.parent.gameObject.SetActive(!LauncherOptionsSettings.useDefaultNetworkCredentials);
            //
            _autoProxyButton.interactable = !LauncherStatic.globalInternetState;
            _clickableLink.active = !LauncherStatic.globalInternetState;

            FinalizeShow();
        }

        public void ApplyProxy()
        {
            StartCoroutine(ApplyProxyCoroutineFromBtnClick());
        }

        /// <summary>
        /// Locks the popup, waits for ApplyProxyCoroutine to finish, then unlocks it in reverse
        /// order.
        /// </summary>
        public IEnumerator ApplyProxyCoroutineFromBtnClick()
        {
            // Lock screen
            _lockScreen.SetActive(true);
            _closeButton.interactable = false;
            GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>().enabled = false;
            // Rebuilds the layout after the lock screen's visibility changes.
            RebuildLayout();
            
            // Set updated choices/proxy info to program
            yield return ApplyProxyCoroutine();

            // Unlock screen
            _lockScreen.SetActive(false);
            _closeButton.interactable = true;
            GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>().enabled = true;
            RebuildLayout();
        }

        public IEnumerator ApplyProxyCoroutine()
        {
            // LauncherOptionsSettings already hold the new values when the proxy update starts.
            ApplyProxyInternal();
            yield return Proxy.UpdateWebProxyCoroutine(false, false);
        }

        /// <summary>
        /// Copies all six UI values into LauncherOptionsSettings as they are, with no checks; empty
        /// text is stored as empty.
        /// </summary>
        public void ApplyProxyInternal()
        {
            // Set updated choices/proxy info to program
            LauncherOptionsSettings.proxy = _proxy.text;
            LauncherOptionsSettings.proxyLogin = _proxyLogin.text;
            LauncherOptionsSettings.proxyPassword = _proxyPassword.text;
            LauncherOptionsSettings.useDefaultNetworkCredentials = _useDefaultNetworkCredentialsButton.value;
            LauncherOptionsSettings.bypassOnLocal = _bypassOnLocalButton.value;
            LauncherOptionsSettings.defaultCredentials = _defaultCredentialsButton.value;
        }

        /// <summary>
        /// Empties the three text fields, turns all three sliders off and hides the login row.
        /// </summary>
        private void Clear()
        {
            _proxy.text = String.Empty;
            _proxyLogin.text = String.Empty;
            _proxyPassword.text = String.Empty;
            _defaultCredentialsButton.SetValue(false, true, true);
            _bypassOnLocalButton.SetValue(false, true, true);
            _useDefaultNetworkCredentialsButton.SetValue(false, true, true);
            _proxyLogin.transform.parent.gameObject.SetActive(false);
        }

        public void OnClickShowNetworkLogs()
        {
            Network.OpenLogFile();
        }

        private void OnClickButtonDefaultNetworkCredentials()
        {
            _useDefaultNetworkCredentialsButton.SetValue(!_useDefaultNetworkCredentialsButton.value, true, true);
        }

        /// <summary>
        /// Shows the login row only while default network credentials are off, then rebuilds the
        /// layout for the changed row.
        /// </summary>
        private bool OnUseDefaultNetworkCredentialsValueChanged(bool value)
        {
            _proxyLogin.transform.parent.gameObject.SetActive(!value);
            RebuildLayout();
            return true;
        }

        private void OnClickButtonDefaultCredentials()
        {
            _defaultCredentialsButton.SetValue(!_defaultCredentialsButton.value, true, true);
        }

        private void OnClickBypassOnLocal()
        {
            _bypassOnLocalButton.SetValue(!_bypassOnLocalButton.value, true, true);
        }

        /// <summary>
        /// Locks the popup at once; AutoProxyCheckupProcess unlocks it when it ends.
        /// </summary>
        public void DoAutoProxyCheckup()
        {
            // Lock screen
            _lockScreen.SetActive(true);
            _closeButton.interactable = false;
            GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>().enabled = false;
            RebuildLayout();

            StartCoroutine(AutoProxyCheckupProcess());
        }

        public IEnumerator AutoProxyCheckupProcess()
        {
            ITextMeshProUGUI_Wrapper text = _lockScreen.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            text.text = "Préparation...";
            //
            yield return null;
            // Clearing first means the apply below stores empty proxy values and all three flags
            // off in LauncherOptionsSettings before the automatic attempt.
            Clear(); // Empty everything to avoid conflicts etc...
            //
            text.text = "Tentative de récupération automatique des informations (WPAD)...";
            yield return ApplyProxyCoroutine(); // Set proxy info to program in automatic mode
            //
            if(Proxy.proxy == null) //Not found
            {
                // TestAllProxys receives the lock screen text so it can write its progress there.
                yield return LauncherStatic.TestAllProxys(text);
            }

            // Update UI
            _lockScreen.SetActive(false);
            _closeButton.interactable = true;
            GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>().enabled = true;
            RebuildLayout();
            //
            yield return null;
            // Show reloads the fields from LauncherOptionsSettings, so it displays whatever the
            // checkup left there.
            Show();
        }
    }
}
