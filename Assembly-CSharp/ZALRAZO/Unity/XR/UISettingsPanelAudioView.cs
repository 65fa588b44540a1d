/*
 * Keeps five volume sliders and the matching GlobalAudioSettings values in step both ways. Moving
 * a slider writes its value straight to the setting. Any settings-change event refreshes all five
 * sliders without firing their listeners, so a change never loops back into another write. Init
 * wires both directions before the base stores the window and button, and OnDestroy removes the
 * static event subscription.
 */
namespace ZALRAZO.Unity.XR {
    using System;
    using ZALRAZO.Unity.UI;
    using ZALRAZO.Core.Unity;
    using ZALRAZO.Core.Unity.UI;
    using ZALRAZO.Core.Unity.Events;
    using ZALRAZO.Core.Unity.Validator;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;

    [System.Serializable]
    public class UISettingsPanelAudioView : UISettingsPanelContentViewBase {
        [SerializeField]
        [Required] UnityEngine.UI.Slider _masterVolume = default;
        [SerializeField]
        [Required] UnityEngine.UI.Slider _ambientVolume = default;
        [SerializeField]
        [Required] UnityEngine.UI.Slider _sfxVolume = default;
        [SerializeField]
        [Required] UnityEngine.UI.Slider _voicesVolume = default;
        [SerializeField]
        [Required] UnityEngine.UI.Slider _musicVolume = default;

        #region Properties
        public override string uiName => "Audio";
        #endregion

        #region Setup/Refresh/Clear Callbacks
        public override void Init(UIWindow linkedWindow, UIAdvancedButton linkedButton) {
            // The static event keeps a reference to this view until OnDestroy unsubscribes.
            GlobalAudioSettings.OnSettingsChanged += OnAudioSettingsChanged;

            _masterVolume.onValueChanged.AddListener(MasterVolumeChanged);
            _ambientVolume.onValueChanged.AddListener(AmbientVolumeChanged);
            _sfxVolume.onValueChanged.AddListener(SFXVolumeChanged);
            _voicesVolume.onValueChanged.AddListener(VoicesVolumeChanged);
            _musicVolume.onValueChanged.AddListener(MusicVolumeChanged);

            base.Init(linkedWindow, linkedButton);
        }

        void OnDestroy() {
            GlobalAudioSettings.OnSettingsChanged -= OnAudioSettingsChanged;
        }

        void OnAudioSettingsChanged(string key, object value) {
            // key and value are ignored: any change, even to an unrelated setting, refreshes all
            // five sliders.
            Refresh();
        }

        public override void Refresh() {
            // Each value goes through RefreshSliderValue, which also updates the UIValue label
            // beside the slider.
            RefreshSliderValue(_masterVolume, GlobalAudioSettings.masterVolume);
            RefreshSliderValue(_ambientVolume, GlobalAudioSettings.ambientVolume);
            RefreshSliderValue(_sfxVolume, GlobalAudioSettings.sfxVolume);
            RefreshSliderValue(_voicesVolume, GlobalAudioSettings.voicesVolume);
            RefreshSliderValue(_musicVolume, GlobalAudioSettings.musicVolume);
        }

        /// <summary>
        /// The slider value is passed on unchanged; the four handlers below follow the same
        /// pattern.
        /// </summary>
        void MasterVolumeChanged(float newValue) {
            GlobalAudioSettings.masterVolume = newValue;
        }

        void AmbientVolumeChanged(float newValue) {
            GlobalAudioSettings.ambientVolume = newValue;
        }

        void SFXVolumeChanged(float newValue) {
            GlobalAudioSettings.sfxVolume = newValue;
        }

        void VoicesVolumeChanged(float newValue) {
            GlobalAudioSettings.voicesVolume = newValue;
        }

        void MusicVolumeChanged(float newValue) {
            GlobalAudioSettings.musicVolume = newValue;
        }
        #endregion
    }
}
