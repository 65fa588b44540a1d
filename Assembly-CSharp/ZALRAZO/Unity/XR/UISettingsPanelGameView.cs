/*
 * Binds the gameplay settings panel to GlobalXRSettings and to the current culture language. Init
 * fills the language dropdown, hides the grab rows for a host user and wires each control so that
 * input writes straight into GlobalXRSettings or CultureManager.currentLanguage. Refresh copies
 * the stored XR values back into the controls and ties the grab radius row to the grab toggle. It
 * runs on every OnSettingsChanged event until OnDestroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Unity.UI;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Serialization;

namespace ZALRAZO.Unity.XR
{
    public class UISettingsPanelGameView : UISettingsPanelContentViewBase
    {
        /// <summary>
        /// Serialized as UnityEngine.Object and cast to ITextMeshProDropdown_Wrapper where used;
        /// its selected index is cast to and from Language.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProDropdown_Wrapper))] private UnityEngine.Object _language;
        [SerializeField, Required] private UISliderButton _activateGrab;
        [SerializeField, Required] private Slider _grabRadius;
        [SerializeField, Required] private Slider _rayLength;
        [SerializeField, Required] private Slider _sensitivityDrag;
        [SerializeField, Required] private Slider _snappingRotationSpeed;
        [SerializeField, Required] private Slider _blinkFrequency;
        [SerializeField, Required] private Slider _blinkMaxTime;

        public override string uiName { get { return "Jouabilité"; } }

        public override void Init(UIWindow linkedWindow, ZALRAZO.Core.Unity.UI.UIAdvancedButton linkedButton)
        {
            GlobalXRSettings.OnSettingsChanged += OnGameSettingsChanged;
            var languageDropdown = _language as ITextMeshProDropdown_Wrapper;
            languageDropdown.ClearOptions();
            List<string> formattedOptions = new List<string>();
            // In the editor every Language value is listed in the order Enum.GetValues returns
            // them; a built player lists French alone, so its dropdown holds a single option.
            if (Application.isEditor)
            {
                foreach (Core.Unity.Culture.Language language in Enum.GetValues(typeof(Core.Unity.Culture.Language)))
                {
                    formattedOptions.Add(Core.Unity.Culture.CultureManager.GetFormattedLanguage(language));
                }
            }
            else
            {
                formattedOptions.Add(Core.Unity.Culture.CultureManager.GetFormattedLanguage(Core.Unity.Culture.Language.French));
            }
            languageDropdown.AddOptions(formattedOptions);
            // Set without notify so the initial selection does not run LanguageValueChanged and
            // reassign the language; the index is the integer value of currentLanguage.
            languageDropdown.SetValueWithoutNotify((int)Core.Unity.Culture.CultureManager.currentLanguage);
            languageDropdown.onValueChanged.AddListener(LanguageValueChanged);
            // Host users get neither the grab toggle nor the radius row; with no active user
            // assigned, both rows keep their authored state.
            if (NotifyManager.isActiveUserAssigned)
            {
                _activateGrab.transform.parent.gameObject.SetActive(NotifyManager.instance.activeUser.userType != UserType.Host);
                _grabRadius.transform.parent.gameObject.SetActive(NotifyManager.instance.activeUser.userType != UserType.Host);
            }
            _activateGrab.OnValueChanged += GrabValueChanged;
            _grabRadius.onValueChanged.AddListener(GrabRadiusChanged);
            _rayLength.onValueChanged.AddListener(RayLengthChanged);
            _sensitivityDrag.onValueChanged.AddListener(SensitivityDragChanged);
            _snappingRotationSpeed.onValueChanged.AddListener(SnappingRotationSpeedChanged);
            _blinkFrequency.onValueChanged.AddListener(BlinkFrequencyChanged);
            _blinkMaxTime.onValueChanged.AddListener(BlinkMaxTimeChanged);
            base.Init(linkedWindow, linkedButton);
        }

        private void OnDestroy()
        {
            GlobalXRSettings.OnSettingsChanged -= OnGameSettingsChanged;
        }

        /// <summary>
        /// key and value are ignored; any XR setting change redraws every control.
        /// </summary>
        private void OnGameSettingsChanged(string key, object value)
        {
            Refresh();
        }

        /// <summary>
        /// The radius row's visibility follows activateGrab alone; the layout rebuild is skipped
        /// once the window is destroyed.
        /// </summary>
        public override void Refresh()
        {
            _activateGrab.SetValue(GlobalXRSettings.activateGrab);
            _grabRadius.transform.parent.gameObject.SetActive(GlobalXRSettings.activateGrab);
            RefreshSliderValue(_grabRadius, GlobalXRSettings.grabRadius);
            RefreshSliderValue(_rayLength, GlobalXRSettings.defaultRayLength);
            RefreshSliderValue(_sensitivityDrag, GlobalXRSettings.sensitivityDrag);
            RefreshSliderValue(_snappingRotationSpeed, GlobalXRSettings.snappingRotationSpeed);
            RefreshSliderValue(_blinkFrequency, GlobalXRSettings.blinkFrequency);
            RefreshSliderValue(_blinkMaxTime, GlobalXRSettings.blinkMaxTime);
            if(!_linkedWindow.IsDestroyed())
                _linkedWindow.RebuildLayout();
        }

        /// <summary>
        /// Shows or hides the radius row at once and rebuilds the layout, without waiting for a
        /// Refresh, and always returns true to the UISliderButton callback.
        /// </summary>
        private bool GrabValueChanged(bool newValue)
        {
            GlobalXRSettings.activateGrab = newValue;
            _grabRadius.transform.parent.gameObject.SetActive(newValue);
            if (!_linkedWindow.IsDestroyed())
                _linkedWindow.RebuildLayout();
            return true;
        }

        private void GrabRadiusChanged(float newValue)
        {
            GlobalXRSettings.grabRadius = newValue;
        }

        private void RayLengthChanged(float newValue)
        {
            GlobalXRSettings.defaultRayLength = newValue;
        }

        private void SensitivityDragChanged(float newValue)
        {
            GlobalXRSettings.sensitivityDrag = newValue;
        }

        private void SnappingRotationSpeedChanged(float newValue) 
		{
            GlobalXRSettings.snappingRotationSpeed = newValue;
		}

        private void BlinkFrequencyChanged(float newValue)
        {
            GlobalXRSettings.blinkFrequency = newValue;
        }

        private void BlinkMaxTimeChanged(float newValue)
        {
            GlobalXRSettings.blinkMaxTime = newValue;
        }

        /// <summary>
        /// The log is written before the assignment so it shows the old and the new language; the
        /// int comes straight from the dropdown index, so index 0 becomes the Language member whose
        /// value is 0.
        /// </summary>
        private void LanguageValueChanged(int newValue)
        {
            Debug.LogFormat("Current language changed from {0} to {1}", Core.Unity.Culture.CultureManager.currentLanguage, (Core.Unity.Culture.Language)newValue);
            Core.Unity.Culture.CultureManager.currentLanguage = (Core.Unity.Culture.Language)newValue;
        }
    }

}
