/*
 * Adds a hover preview and selection-gated change events to a Unity Slider. After the base init,
 * AsyncInit finds the preview text, routes the slider's change events through OnSliderValueChanged
 * and hides the preview. OnPointerEnter shows the preview and stores the raycast distance. Update
 * then uses that distance as the depth for the mouse position each frame, until OnPointerExit
 * hides the preview again. OnValueChanged only fires while isSelected is true, which holds from
 * OnPointerDown to OnPointerUp. A change made in the same frame just before the press is replayed
 * by OnPointerDown.
 */
using System;
using ZALRAZO.Unity.Validator;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
    public class UIAdvancedSlider : UIAdvancedBehaviour
    {
        [SerializeField]
        [Required]
        private Slider _slider;

        [SerializeField]
        [Required]
        private Transform _previewObject;
        /// <summary>
        /// Found in AsyncInit among the preview object's children, inactive ones included, and
        /// handed to every OnPreview call; it stays null if no child has the wrapper.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _previewText;

        [SerializeField]
        private Camera _eventUICamera;

        [SerializeField]
        private RectTransform _handle;

        public override string asyncInitFamily => "003_XR_UI";

        /// <summary>
        /// True from OnPointerDown until OnPointerUp; it gates both the value setter and the
        /// OnValueChanged notification.
        /// </summary>
        public bool isSelected
        {
            get;
            set;
        }

        /// <summary>
        /// Reads straight from the slider, but writes from code are dropped while the user holds
        /// the slider.
        /// </summary>
        public float value
        {
            get => _slider.value;
            set
            {
                if (!isSelected)
                {
                    _slider.value = value;
                }
            }
        }

        public EmptyEvent OnValueChanged;
        public UIAdvancedSliderPreviewEvent OnPreview;

        public override System.Collections.IEnumerator AsyncInit()
        {
            yield return base.AsyncInit();
            _previewText = _previewObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true);

            // The slider's float is ignored; OnSliderValueChanged reads the current selection
            // state instead.
            _slider.onValueChanged.AddListener(a => { OnSliderValueChanged(); });

            _previewObject.gameObject.SetActive(false);
        }

        private void Update()
        {
            // The preview is only active between pointer enter and exit, so positioning runs only
            // while hovered and after init.
            if (asyncInitDone && _previewObject.gameObject.activeInHierarchy)
            {
                var hitPos = Input.mousePosition;
                // ScreenToWorldPoint treats z as the distance from the camera, so the depth from
                // the last pointer-enter raycast keeps the preview on the slider's plane.
                hitPos.z = _lastHitDistance;

                UpdatePreviewObject(hitPos);
            }
        }

        /// <summary>
        /// Updates the position of the preview object (if any)
        /// </summary>
        /// <param name="screenPosition"></param>
        private void UpdatePreviewObject(Vector3 screenPosition)
        {
            // Resolved lazily from the parent Canvas's world camera the first time a position is
            // needed.
            if (_eventUICamera == null)
            {
                _eventUICamera = GetComponentInParent<Canvas>().worldCamera;
            }

            float value;

            // Over the handle, the preview snaps to the handle and reports the slider's normalized
            // value, e.g. min 0, max 100, value 25 gives 0.25.
            if (RectTransformUtility.RectangleContainsScreenPoint(_handle, Input.mousePosition, _eventUICamera))
            {
                _previewObject.position = _handle.position;
                // Local y and z are zeroed so the preview moves only along the track's x axis.
                _previewObject.localPosition = new Vector3(_previewObject.localPosition.x, 0, 0);

                value = (_slider.value - _slider.minValue) / (_slider.maxValue - _slider.minValue);
            }
            else
            {
                _previewObject.position = _eventUICamera.ScreenToWorldPoint(screenPosition);
                _previewObject.localPosition = new Vector3(_previewObject.localPosition.x, 0, 0);

                // Fraction of the track width, e.g. anchored x 150 on a 300-wide slider gives 0.5;
                // the checks below clamp it to 0..1.
                value = (_previewObject as RectTransform).anchoredPosition.x / (_slider.transform as RectTransform).sizeDelta.x;

                if (value < 0f)
                {
                    value = 0f;
                }

                if (value > 1f)
                {
                    value = 1f;
                }
            }

            // Exceptions from preview handlers are logged rather than thrown out of Update or the
            // pointer handlers.
            try
            {
                OnPreview?.Invoke(_previewText, value);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Set only by OnPointerEnter when a camera is known; otherwise Update keeps using the
        /// previous distance, 0 at start.
        /// </summary>
        private float _lastHitDistance;

        /// <summary>
        /// When the mouse enter the slider
        /// </summary>
        /// <param name="ped"></param>
        public override void OnPointerEnter(PointerEventData ped)
        {
            _previewObject.gameObject.SetActive(true);

            // Until the camera has been resolved, entering skips the immediate positioning, and
            // the first Update does it instead.
            if (_eventUICamera != null)
            {
                Vector3 hitPos = ped.pointerCurrentRaycast.screenPosition;
                hitPos.z = ped.pointerCurrentRaycast.distance;

                _lastHitDistance = hitPos.z;

                UpdatePreviewObject(hitPos);
            }

            try
            {
                OnEnter?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// When the mouse exit the slider
        /// </summary>
        /// <param name="ped"></param>
        public override void OnPointerExit(PointerEventData ped)
        {
            _previewObject.gameObject.SetActive(false);

            try
            {
                OnExit?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// When this slider's handle (not the track) is selected
        /// </summary>
        /// <param name="ped"></param>
        public override void OnPointerDown(PointerEventData ped)
        {
            isSelected = true;

            // A slider change earlier in this frame was withheld because isSelected was still
            // false, so it is delivered now.
            if (_valueChangedFrame == Time.frameCount)
            {
                OnSliderValueChanged();
            }

            try
            {
                OnDown?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// When this slider's handle is disselected
        /// </summary>
        /// <param name="ped"></param>
        public override void OnPointerUp(PointerEventData ped)
        {
            isSelected = false;
            // Clears any pending change marker so a later press does not replay it.
            _valueChangedFrame = 0;

            try
            {
                OnUp?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        private int _valueChangedFrame;

        /// <summary>
        /// Stamps the frame of every change; the stamp is cleared and listeners notified only while
        /// selected, otherwise it waits for OnPointerDown.
        /// </summary>
        private void OnSliderValueChanged()
        {
            _valueChangedFrame = Time.frameCount;

            if (OnValueChanged != null && isSelected)
            {
                _valueChangedFrame = 0;
                OnValueChanged?.Invoke();
            }
        }

        /// <summary>
        /// percentage is a 0..1 fraction of the track, not a 0..100 value.
        /// </summary>
        public delegate void UIAdvancedSliderPreviewEvent(ITextMeshProUGUI_Wrapper text, float percentage);
    }
}
