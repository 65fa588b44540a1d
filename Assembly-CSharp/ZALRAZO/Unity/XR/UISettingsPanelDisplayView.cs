/*
 * Binds the display settings panel to GlobalQualitySettings in both directions and pushes the
 * stored values onto post-processing. Init fills and wires every control so that user input only
 * writes into GlobalQualitySettings. Refresh then reads those values back into the controls and
 * shows or hides the rows that depend on the effects toggle, the anti-aliasing choice and each
 * effect's own toggle. It also applies the values to the user and collaborative post-process
 * layers and sets Unity's quality level. Refresh runs once at the end of Init and again on every
 * OnSettingsChanged event until OnDestroy unsubscribes.
 */
using ZALRAZO.Unity.PostProcessing;
using System;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Serialization;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class UISettingsPanelDisplayView : UISettingsPanelContentViewBase
    {
        /// <summary>
        /// Kept as UnityEngine.Object because Unity cannot serialize an interface-typed field;
        /// every use casts it with as to ITextMeshProDropdown_Wrapper, and that cast yields null
        /// for an object that does not implement it.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProDropdown_Wrapper))] private UnityEngine.Object _qualityDropdown;
        [SerializeField, Required] private UISliderButton _customEffects;
        /// <summary>
        /// Its index picks the anti-aliasing mode: Refresh shows the fast-mode and keep-alpha rows
        /// for 1, the quality dropdown below for 2 and the four temporal sliders for 3, and
        /// UpdatePostProcessLayer copies the stored index to antialiasingMode.
        /// </summary>
        [SerializeField, Required, Interface(typeof(ITextMeshProDropdown_Wrapper))] private UnityEngine.Object _antiAliasingDropdown;
        [SerializeField, Required] private UISliderButton _fastMode;
        [SerializeField, Required] private UISliderButton _keepAlpha;
        [SerializeField, Required, Interface(typeof(ITextMeshProDropdown_Wrapper))] private UnityEngine.Object _smaQualityDropdown;
        [SerializeField, Required] private Slider _jitterSpread;
        [SerializeField, Required] private Slider _sharpness;
        [SerializeField, Required] private Slider _stationaryBlending;
        [SerializeField, Required] private Slider _motionBlending;
        [SerializeField, Required] private UISliderButton _ambientOcclusion;
        [SerializeField, Required] private Slider _ambientOcclusionIntensity;
        [SerializeField, Required] private UISliderButton _bloom;
        [SerializeField, Required] private Slider _bloomIntensity;
        [SerializeField, Required] private UISliderButton _colorGrading;
        [SerializeField, Required] private Slider _colorGradingContrast;
        [SerializeField, Required] private Slider _colorGradingPostExposure;
        [SerializeField, Required] private Slider _colorGradingSaturation;
        [SerializeField, Required] private Slider _colorGradingTemperature;
        [SerializeField, Required] private UISliderButton _autoExposure;
        [SerializeField, Required] private Button _resetEffectSettings;
        /// <summary>
        /// Both are used only behind null checks, in UpdatePostProcessLayer and OnClickReset.
        /// </summary>
        private IPostProcessProfile_Wrapper _postProcessProfile;
        private IPostProcessVolume_Wrapper _postProcessVolume;
        /// <summary>
        /// Post-process layers looked up once in Init under the active user's and the collaborative
        /// user's transforms; each stays null when that user is not assigned or has no such child,
        /// and Refresh then skips it.
        /// </summary>
        private IPostProcessLayer_Wrapper _postProcessLayerUSER;
        private IPostProcessLayer_Wrapper _postProcessLayerCollab;

        public override string uiName { get { return "Affichage"; } }

        /// <summary>
        /// The event subscription and layer lookups come before the closing Refresh so that first
        /// Refresh can already apply values to the layers. Every listener only stores its value in
        /// GlobalQualitySettings and touches no other control. Listeners are added on each call, so
        /// calling Init twice would register each handler twice.
        /// </summary>
        public override void Init(UIWindow linkedWindow, ZALRAZO.Core.Unity.UI.UIAdvancedButton linkedButton)
        {
            GlobalQualitySettings.OnSettingsChanged += OnQualitySettingsChanged;
            if (NotifyManager.isActiveUserAssigned)
            {
                var activeUser = NotifyManager.instance.activeUser;
                _postProcessLayerUSER = activeUser.transform.GetComponentInChildren<IPostProcessLayer_Wrapper>();
            }

            if (NotifyManager.isCollaborativeUserAssigned)
                _postProcessLayerCollab = NotifyManager.instance.collaborativeUser.transform.GetComponentInChildren<IPostProcessLayer_Wrapper>();
            _resetEffectSettings.onClick.AddListener(() => OnClickReset());
            var currentSettingIndex = QualitySettings.GetQualityLevel();
            (_qualityDropdown as ITextMeshProDropdown_Wrapper).ClearOptions();
            (_qualityDropdown as ITextMeshProDropdown_Wrapper).AddOptions(new System.Collections.Generic.List<string>(QualitySettings.names));
            (_qualityDropdown as ITextMeshProDropdown_Wrapper).onValueChanged.AddListener((value) => { GlobalQualitySettings.qualityIndex = value; });
            // UISliderButton callbacks return a bool; each handler here stores the value and
            // always returns true.
            _customEffects.OnValueChanged += (value) => { GlobalQualitySettings.useEffects = value; return true; };
            (_antiAliasingDropdown as ITextMeshProDropdown_Wrapper).onValueChanged.AddListener((value) => { GlobalQualitySettings.antiAliasing = value; });
            _fastMode.OnValueChanged += (value) => { GlobalQualitySettings.fastMode = value; return true; };
            _keepAlpha.OnValueChanged += (value) => { GlobalQualitySettings.keepAlpha = value; return true; };
            (_smaQualityDropdown as ITextMeshProDropdown_Wrapper).onValueChanged.AddListener((value) => { GlobalQualitySettings.smaQuality = value; });
            _jitterSpread.onValueChanged.AddListener((value) => { GlobalQualitySettings.jitterSpread = value; });
            _sharpness.onValueChanged.AddListener((value) => { GlobalQualitySettings.sharpness = value; });
            _stationaryBlending.onValueChanged.AddListener((value) => { GlobalQualitySettings.stationaryBlending = value; });
            _motionBlending.onValueChanged.AddListener((value) => { GlobalQualitySettings.motionBlending = value; });
            _ambientOcclusion.OnValueChanged += (value) => { GlobalQualitySettings.ambientOcclusion = value; return true; };
            _ambientOcclusionIntensity.onValueChanged.AddListener((value) => { GlobalQualitySettings.ambientOcclusionIntensity = value; });
            _bloom.OnValueChanged += (value) => { GlobalQualitySettings.bloom = value; return true; };
            _bloomIntensity.onValueChanged.AddListener((value) => { GlobalQualitySettings.bloomIntensity = value; });
            _autoExposure.OnValueChanged += (value) => { GlobalQualitySettings.autoExposure = value; return true; };
            _colorGrading.OnValueChanged += (value) => { GlobalQualitySettings.colorGrading = value; return true; };
            _colorGradingContrast.onValueChanged.AddListener((value) => { GlobalQualitySettings.colorGradingContrast = value; });
            _colorGradingPostExposure.onValueChanged.AddListener((value) => { GlobalQualitySettings.colorGradingPostExposure = value; });
            _colorGradingSaturation.onValueChanged.AddListener((value) => { GlobalQualitySettings.colorGradingSaturation = value; });
            _colorGradingTemperature.onValueChanged.AddListener((value) => { GlobalQualitySettings.colorGradingTemperature = value; });
            // Refresh runs before base.Init, which is why it checks _linkedWindow for null; the
            // controls show the stored settings as soon as the panel is built.
            Refresh();
            base.Init(linkedWindow, linkedButton);
        }

        /// <summary>
        /// OnSettingsChanged is a static event on GlobalQualitySettings, so without this removal it
        /// would keep a reference to this view and keep calling it after destruction.
        /// </summary>
        private void OnDestroy()
        {
            GlobalQualitySettings.OnSettingsChanged -= OnQualitySettingsChanged;
        }

        /// <summary>
        /// key and value are ignored: any change to any quality setting triggers a full Refresh.
        /// The this != null test uses Unity's overloaded equality, which reports a destroyed
        /// component as null, and the second test checks the GameObject through
        /// IsComponentDestroyed.
        /// </summary>
        private void OnQualitySettingsChanged(string key, object value)
        {
            if (this != null && !gameObject.IsComponentDestroyed())
                Refresh();
        }

        /// <summary>
        /// Values are read from GlobalQualitySettings, not from the controls, and visibility is
        /// then derived from the control values just written, so both agree. Dropdowns are restored
        /// with SetValueWithoutNotify so their listeners, which write back into
        /// GlobalQualitySettings, do not run during Refresh.
        /// </summary>
        public override void Refresh()
        {
            (_qualityDropdown as ITextMeshProDropdown_Wrapper).SetValueWithoutNotify(GlobalQualitySettings.qualityIndex);
            _customEffects.SetValue(GlobalQualitySettings.useEffects);
            (_antiAliasingDropdown as ITextMeshProDropdown_Wrapper).SetValueWithoutNotify(GlobalQualitySettings.antiAliasing);
            _fastMode.SetValue(GlobalQualitySettings.fastMode);
            _keepAlpha.SetValue(GlobalQualitySettings.keepAlpha);
            (_smaQualityDropdown as ITextMeshProDropdown_Wrapper).SetValueWithoutNotify(GlobalQualitySettings.smaQuality);
            // Each slider receives its matching stored float through the base class helper.
            RefreshSliderValue(_jitterSpread, GlobalQualitySettings.jitterSpread);
            RefreshSliderValue(_sharpness, GlobalQualitySettings.sharpness);
            RefreshSliderValue(_stationaryBlending, GlobalQualitySettings.stationaryBlending);
            RefreshSliderValue(_motionBlending, GlobalQualitySettings.motionBlending);
            _ambientOcclusion.SetValue(GlobalQualitySettings.ambientOcclusion);
            RefreshSliderValue(_ambientOcclusionIntensity, GlobalQualitySettings.ambientOcclusionIntensity);
            _bloom.SetValue(GlobalQualitySettings.bloom);
            RefreshSliderValue(_bloomIntensity, GlobalQualitySettings.bloomIntensity);
            _colorGrading.SetValue(GlobalQualitySettings.colorGrading);
            RefreshSliderValue(_colorGradingContrast, GlobalQualitySettings.colorGradingContrast);
            RefreshSliderValue(_colorGradingPostExposure, GlobalQualitySettings.colorGradingPostExposure);
            RefreshSliderValue(_colorGradingSaturation, GlobalQualitySettings.colorGradingSaturation);
            RefreshSliderValue(_colorGradingTemperature, GlobalQualitySettings.colorGradingTemperature);
            _autoExposure.SetValue(GlobalQualitySettings.autoExposure);
            // Every effect row needs useEffects on; anti-aliasing sub-rows also need the matching
            // dropdown index, and effect sliders need their effect toggle. Example: useEffects on,
            // antiAliasing 2, bloom off shows the anti-aliasing dropdown, the quality dropdown
            // under it and the bloom toggle, and hides the fast-mode, keep-alpha, temporal and
            // bloom-intensity rows.
            var antiAliasingDropdown = _antiAliasingDropdown as ITextMeshProDropdown_Wrapper;
            antiAliasingDropdown.gameObject.SetActive(_customEffects.value);
            // Rows are toggled through the control's parent object, so whatever shares that parent
            // hides with it; the dropdowns toggle their own object instead.
            _fastMode.transform.parent.gameObject.SetActive(antiAliasingDropdown.value == 1 && _customEffects.value);
            _keepAlpha.transform.parent.gameObject.SetActive(antiAliasingDropdown.value == 1 && _customEffects.value);
            (_smaQualityDropdown as ITextMeshProDropdown_Wrapper).gameObject.SetActive(antiAliasingDropdown.value == 2 && _customEffects.value);
            _jitterSpread.transform.parent.gameObject.SetActive(antiAliasingDropdown.value == 3 && _customEffects.value);
            _sharpness.transform.parent.gameObject.SetActive(antiAliasingDropdown.value == 3 && _customEffects.value);
            _stationaryBlending.transform.parent.gameObject.SetActive(antiAliasingDropdown.value == 3 && _customEffects.value);
            _motionBlending.transform.parent.gameObject.SetActive(antiAliasingDropdown.value == 3 && _customEffects.value);
            _ambientOcclusion.transform.parent.gameObject.SetActive(_customEffects.value);
            _ambientOcclusionIntensity.transform.parent.gameObject.SetActive(_ambientOcclusion.value && _customEffects.value);
            _bloom.transform.parent.gameObject.SetActive(_customEffects.value);
            _bloomIntensity.transform.parent.gameObject.SetActive(_bloom.value && _customEffects.value);
            _colorGrading.transform.parent.gameObject.SetActive(_customEffects.value);
            _colorGradingContrast.transform.parent.gameObject.SetActive(_colorGrading.value && _customEffects.value);
            _colorGradingPostExposure.transform.parent.gameObject.SetActive(_colorGrading.value && _customEffects.value);
            _colorGradingSaturation.transform.parent.gameObject.SetActive(_colorGrading.value && _customEffects.value);
            _colorGradingTemperature.transform.parent.gameObject.SetActive(_colorGrading.value && _customEffects.value);
            _autoExposure.transform.parent.gameObject.SetActive(_customEffects.value);
            _resetEffectSettings.transform.parent.gameObject.SetActive(_customEffects.value);

            // Each layer found in Init receives the same values; a missing one is skipped.
            if (_postProcessLayerUSER != null)
            {
                UpdatePostProcessLayer(_postProcessLayerUSER);
            }
            if (_postProcessLayerCollab != null)
            {
                UpdatePostProcessLayer(_postProcessLayerCollab);
            }

            // The second argument asks Unity to apply expensive changes as well. This runs on
            // every Refresh, including ones raised by settings unrelated to the quality level.
            QualitySettings.SetQualityLevel(GlobalQualitySettings.qualityIndex, true);
            // Visibility may have changed above, so the window layout is rebuilt.
            if (_linkedWindow != null)
                _linkedWindow.RebuildLayout();
        }

        /// <summary>
        /// With effects off, antialiasingMode is forced to 0 whatever index is stored; for example,
        /// useEffects false with antiAliasing 3 gives 0. The per-mode fields are still copied, so
        /// they already hold the stored values when effects are turned back on.
        /// </summary>
        private void UpdatePostProcessLayer(IPostProcessLayer_Wrapper postProcess)
        {
            if(_postProcessVolume != null)
                _postProcessVolume.volumeEnabled = GlobalQualitySettings.useEffects;
            postProcess.antialiasingMode = GlobalQualitySettings.useEffects ? GlobalQualitySettings.antiAliasing : 0;
            postProcess.fastApproximateAntialiasing.fastMode = GlobalQualitySettings.fastMode;
            postProcess.fastApproximateAntialiasing.keepAlpha = GlobalQualitySettings.keepAlpha;
            postProcess.subpixelMorphologicalAntialiasing.quality = GlobalQualitySettings.smaQuality;
            postProcess.temporalAntialiasing.jitterSpread = GlobalQualitySettings.jitterSpread;
            postProcess.temporalAntialiasing.sharpness = GlobalQualitySettings.sharpness;
            postProcess.temporalAntialiasing.stationaryBlending = GlobalQualitySettings.stationaryBlending;
            postProcess.temporalAntialiasing.motionBlending = GlobalQualitySettings.motionBlending;
            // Each effect block runs only when the profile holds settings of that type; a profile
            // without bloom, for instance, simply skips the bloom block.
            if (_postProcessProfile != null)
            {
                if(_postProcessProfile.TryGetSettings<IAmbientOcclusion_Wrapper>(out var ambiantOcclusion))
                {
                    ambiantOcclusion.enabled = GlobalQualitySettings.ambientOcclusion;
                    ambiantOcclusion.intensity = GlobalQualitySettings.ambientOcclusionIntensity;
                }
                if (_postProcessProfile.TryGetSettings<IBloom_Wrapper>(out var bloom))
                {
                    bloom.enabled = GlobalQualitySettings.bloom;
                    bloom.intensity = GlobalQualitySettings.bloomIntensity;
                }
                if (_postProcessProfile.TryGetSettings<IAutoExposure_Wrapper>(out var autoExposure))
                {
                    autoExposure.enabled = GlobalQualitySettings.autoExposure;
                }
                if (_postProcessProfile.TryGetSettings<IColorGrading_Wrapper>(out var colorGrading))
                {
                    colorGrading.enabled = GlobalQualitySettings.colorGrading;
                    colorGrading.contrast = GlobalQualitySettings.colorGradingContrast;
                    colorGrading.postExposure = GlobalQualitySettings.colorGradingPostExposure;
                    colorGrading.saturation = GlobalQualitySettings.colorGradingSaturation;
                    colorGrading.temperature = GlobalQualitySettings.colorGradingTemperature;
                }
            }
        }

        /// <summary>
        /// Controls and layers are not touched here; they only change on a later Refresh.
        /// </summary>
        private void OnClickReset()
        {
            GlobalQualitySettings.Reset();
            if (_postProcessVolume != null)
                _postProcessVolume.volumeEnabled = false;
        }
    }
}
