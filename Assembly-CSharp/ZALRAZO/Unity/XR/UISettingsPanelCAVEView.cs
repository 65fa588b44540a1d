/*
 * Settings panel that binds six sliders to static values in GlobalXRSettings in both directions.
 * Init subscribes to GlobalXRSettings.OnSettingsChanged and wires each slider's onValueChanged to
 * a handler that writes the value straight into the matching setting, then calls the base Init.
 * Any settings change triggers Refresh, which pushes all six current settings back into the
 * sliders. It shows the grab radius row only when grab is active and the active user, if one is
 * assigned, is not at UserLevel.User. OnDestroy removes the subscription so the static event does
 * not keep calling into a destroyed panel.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
    public class UISettingsPanelCAVEView : UISettingsPanelContentViewBase
    {
        [SerializeField]
        [Required]
        private UISliderButton _startWithWindows;
        /// <summary>
        /// The parent of this slider is the whole row that gets shown or hidden, not just the
        /// slider.
        /// </summary>
        [SerializeField]
        [Required]
        private Slider _grabRadius;
        [SerializeField]
        [Required]
        private Slider _rayLength;
        [SerializeField]
        [Required]
        private Slider _sensitivityDrag;
        [SerializeField]
        [Required]
        private Slider _snappingRotationSpeed;
        [SerializeField]
        [Required]
        private Slider _blinkFrequency;
        [SerializeField]
        [Required]
        private Slider _blinkMaxTime;

        public override string uiName => "Gestion du CAVE";

        public override void Init(UIWindow linkedWindow, ZALRAZO.Core.Unity.UI.UIAdvancedButton linkedButton)
        {
            // Subscribes so that changes made elsewhere redraw the sliders; OnDestroy removes the
            // handler.
            GlobalXRSettings.OnSettingsChanged -= OnGameSettingsChanged;
            // The removal just above means a repeated Init leaves one subscription rather than
            // two.
            GlobalXRSettings.OnSettingsChanged += OnGameSettingsChanged;
            if(NotifyManager.isActiveUserAssigned)
            {
                // Refresh later sets this row's visibility from activateGrab and the user level.
                _grabRadius.transform.parent.gameObject.SetActive(NotifyManager.instance.activeUser.userType != UserData.UserLevel.User);
            }
            // Each handler copies the raw slider value into its setting, limited only by the
            // slider's own range.
            _grabRadius.onValueChanged.AddListener(GrabRadiusChanged);
            _rayLength.onValueChanged.AddListener(RayLengthChanged);
            _sensitivityDrag.onValueChanged.AddListener(SensitivityDragChanged);
            _snappingRotationSpeed.onValueChanged.AddListener(SnappingRotationSpeedChanged);
            _blinkFrequency.onValueChanged.AddListener(BlinkFrequencyChanged);
            _blinkMaxTime.onValueChanged.AddListener(BlinkMaxTimeChanged);
            // _linkedWindow, which Refresh uses, is not declared in this class and comes from the
            // base.
            base.Init(linkedWindow, linkedButton);
        }

        private void OnDestroy()
        {
            GlobalXRSettings.OnSettingsChanged -= OnGameSettingsChanged;
        }

        /// <summary>
        /// key and value are ignored; any setting change redraws all six sliders and the row
        /// visibility.
        /// </summary>
        private void OnGameSettingsChanged(string key, object value)
        {
            Refresh();
        }

        public override void Refresh()
        {
            // With no active user assigned, the row is allowed; with one, it is allowed only if
            // the user's level is not UserLevel.User. For example, activateGrab true with a
            // User-level user gives false, so the row stays hidden.
            bool grabRadiusAllowed = !NotifyManager.isActiveUserAssigned || NotifyManager.instance.activeUser.userType != UserData.UserLevel.User;
            _grabRadius.transform.parent.gameObject.SetActive(GlobalXRSettings.activateGrab && grabRadiusAllowed);
            RefreshSliderValue(_grabRadius, GlobalXRSettings.grabRadius);
            RefreshSliderValue(_rayLength, GlobalXRSettings.defaultRayLength);
            RefreshSliderValue(_sensitivityDrag, GlobalXRSettings.sensitivityDrag);
            RefreshSliderValue(_snappingRotationSpeed, GlobalXRSettings.snappingRotationSpeed);
            RefreshSliderValue(_blinkFrequency, GlobalXRSettings.blinkFrequency);
            RefreshSliderValue(_blinkMaxTime, GlobalXRSettings.blinkMaxTime);
            // Skips the layout rebuild once the linked window is destroyed, since Refresh can be
            // reached from the static event at any time.
            if(!_linkedWindow.IsDestroyed())
            {
                _linkedWindow.RebuildLayout();
            }
        }

        private bool GrabValueChanged(bool newValue)
        {
            GlobalXRSettings.activateGrab = newValue;
            _grabRadius.transform.parent.gameObject.SetActive(newValue);
            if(!_linkedWindow.IsDestroyed())
            {
                _linkedWindow.RebuildLayout();
            }
            return true;
        }

        /// <summary>
        /// Like the handlers below, this writes the value only and leaves any redraw to
        /// OnSettingsChanged.
        /// </summary>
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
    }
}
