/*
 * Edits the proxy settings held in the static Proxy.proxyData. Refresh copies each stored value
 * into the sliders and fields without notification. Apply copies the values back and writes the
 * proxy JSON file asynchronously. Reset discards unsaved edits by running Refresh again. The WPAD
 * URL field is shown only while the WPAD slider is on, and the window layout is rebuilt whenever
 * that visibility changes.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Unity.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using Validator = ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    public class UISettingsPanelNetworkView : UISettingsPanelContentViewBase
    {
        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _proxyUrl;

        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _login;

        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _password;

        /// <summary>
        /// Backed by the int doWPADCheck, where on is 1 and off is 0. Any stored value other than 1
        /// reads as off.
        /// </summary>
        [SerializeField]
        [Validator.Required]
        UISliderButton _wpadCheck;
        [SerializeField]
        [Validator.Required]
        [Interface(typeof(ITextMeshProInputField_Wrapper))]
        UnityEngine.Object _wpadUrl;

        [SerializeField]
        [Validator.Required]
        UISliderButton _bypassLocal;

        [SerializeField]
        [Validator.Required]
        UISliderButton _useDefaultCredentials;

        [SerializeField]
        [Validator.Required]
        UISliderButton _defaultNetworkCredentials;

        [SerializeField]
        [Validator.Required]
        Button _applyButton;

        [SerializeField]
        [Validator.Required]
        Button _resetButton;

        public override string uiName => "Réseau";

        /// <summary>
        /// The first visibility comes from the slider's serialized value, because Refresh has not
        /// loaded proxyData yet.
        /// </summary>
        public override void Init(UIWindow linkedWindow, UIAdvancedButton linkedButton)
        {
            (_wpadUrl as ITextMeshProInputField_Wrapper).transform.gameObject.SetActive(_wpadCheck.value);
            _wpadCheck.OnValueChanged += WpadCheckValueChanged;

            _applyButton.onClick.AddListener(OnClickApply);
            _resetButton.onClick.AddListener(OnClickReset);

            base.Init(linkedWindow, linkedButton);
        }

        public override void Refresh()
        {
            _wpadCheck.SetValue(Proxy.proxyData.doWPADCheck == 1, false, false, false);
            _bypassLocal.SetValue(Proxy.proxyData.bypassProxyOnLocal, false, false, false);
            _useDefaultCredentials.SetValue(Proxy.proxyData.useDefaultCredentials, false, false, false);
            _defaultNetworkCredentials.SetValue(Proxy.proxyData.defaultNetworkCredentials, false, false, false);

            (_proxyUrl as ITextMeshProInputField_Wrapper).SetTextWithoutNotify(Proxy.proxyData.proxyURL);
            (_login as ITextMeshProInputField_Wrapper).SetTextWithoutNotify(Proxy.proxyData.proxyLogin);
            (_password as ITextMeshProInputField_Wrapper).SetTextWithoutNotify(Proxy.proxyData.proxyPsswd);

            (_wpadUrl as ITextMeshProInputField_Wrapper).transform.gameObject.SetActive(Proxy.proxyData.doWPADCheck == 1);
            (_wpadUrl as ITextMeshProInputField_Wrapper).SetTextWithoutNotify(Proxy.proxyData.wpad);
        }

        /// <summary>
        /// Every Selectable under this view, the buttons included, is disabled during the save.
        /// They are re-enabled after either a successful write or a logged failure.
        /// </summary>
        async void OnClickApply()
        {
            UnityEngine.UI.Selectable[] selectables = GetComponentsInChildren<UnityEngine.UI.Selectable>();

            try
            {
                foreach (UnityEngine.UI.Selectable selectable in selectables)
                {
                    selectable.interactable = false;
                }

                // All fields are copied before the single awaited write. If the write throws,
                // proxyData keeps the new values in memory, but the file does not.
                Proxy.proxyData.doWPADCheck = _wpadCheck.value ? 1 : 0;
                Proxy.proxyData.wpad = (_wpadUrl as ITextMeshProInputField_Wrapper).text;
                Proxy.proxyData.bypassProxyOnLocal = _bypassLocal.value;
                Proxy.proxyData.useDefaultCredentials = _useDefaultCredentials.value;
                Proxy.proxyData.defaultNetworkCredentials = _defaultNetworkCredentials.value;
                Proxy.proxyData.proxyURL = (_proxyUrl as ITextMeshProInputField_Wrapper).text;
                Proxy.proxyData.proxyLogin = (_login as ITextMeshProInputField_Wrapper).text;
                Proxy.proxyData.proxyPsswd = (_password as ITextMeshProInputField_Wrapper).text;

                await Proxy.proxyData.WriteToJSONAsync(Proxy.proxyFile);
            }
            catch (Exception e)
            {
                // The failure is only logged; the user gets no message.
                Debug.LogException(e);
            }

            // Placed after the try/catch so it runs on both paths.
            foreach (UnityEngine.UI.Selectable selectable in selectables)
            {
                selectable.interactable = true;
            }
        }

        /// <summary>
        /// Reloads from proxyData, which only Apply updates, so unsaved edits are lost. The layout
        /// is rebuilt because the WPAD field may change visibility.
        /// </summary>
        void OnClickReset()
        {
            Refresh();
            _linkedWindow.RebuildLayout();
        }

        bool WpadCheckValueChanged(bool newValue)
        {
            (_wpadUrl as ITextMeshProInputField_Wrapper).transform.gameObject.SetActive(newValue);

            // Rebuilt so the window resizes around the shown or hidden WPAD field.
            _linkedWindow.RebuildLayout();

            return true;
        }
    }
}
