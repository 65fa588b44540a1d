/*
 * Wraps a Slider, either a linked one or the one on this GameObject, and adds a hover preview plus
 * a value-changed event that fires only for user input. While the pointer is over the slider,
 * Update moves a preview object along the slider's X axis and raises OnPreview with a position
 * normalized to 0..1. isSelected stays true from pointer down to pointer up; during that time
 * outside writes to value are ignored and OnValueChanged is raised for slider changes. AsyncInit
 * must finish before Update does anything, since it finds the preview text and hooks the slider's
 * onValueChanged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Interfaces;

using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.Utils;

using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;

namespace ZALRAZO.Unity.UI
{
    public class UIAdvancedSlider : UIAdvancedBehaviour<Slider>
    {
        [SerializeField, Header("Selectable"), Optional] private Slider _linkedSlider;
        
        [SerializeField, Required] private Transform _previewObject;
        
        private ITextMeshProUGUI_Wrapper _previewText;
        
        [SerializeField] private Camera _eventUICamera;
        [SerializeField] private RectTransform _handle;
        
        public event EmptyEvent OnValueChanged;
        public event UIAdvancedSliderPreviewEvent OnPreview;

        public bool isSelected { get; set; }

        public float value 
        { 
            get => selectable.value;
            // Writes from code are dropped while the user holds the slider, so they cannot fight
            // the drag.
            set
            {
                if (!isSelected)
                    selectable.value = value;
            }
        }

        public override IEnumerator AsyncInit()
        {
            yield return base.AsyncInit();
           
            _previewText = _previewObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true);
            if(selectable != null)
                selectable.onValueChanged.AddListener(f => OnSliderValueChanged());
            
            _previewObject.gameObject.SetActive(false);
        }


        protected override void GetSelectable()
        {
            // A linked slider takes priority over a Slider on this GameObject.
            if(!_linkedSlider.IsComponentDestroyed())
                selectable = _linkedSlider;
            else
                selectable = GetComponent<Slider>();
        }

        private void Update()
        {
            if(asyncInitDone && _previewObject.gameObject.activeInHierarchy && selectable != null)
            {
                Vector3 mousePos = InputUtils.mousePosition;
                // ScreenToWorldPoint treats z as distance from the camera, so the last raycast hit
                // distance keeps the preview on the slider's plane.
                mousePos.z = _lastHitDistance;
                UpdatePreviewObject(mousePos);
            }
        }

        private void UpdatePreviewObject(Vector3 screenPosition)
        {
            if(_eventUICamera == null)
            {
                // Falls back to the parent canvas's world camera the first time it is needed.
                _eventUICamera = GetComponentInParent<Canvas>().worldCamera;
            }
            float val;

            if(RectTransformUtility.RectangleContainsScreenPoint(_handle, InputUtils.mousePosition, _eventUICamera))
            {
                _previewObject.position = _handle.position;
                _previewObject.localPosition = new Vector3(_previewObject.localPosition.x, 0, 0);

                // Over the handle, the preview shows the current value; e.g. min 0, max 10, value
                // 2.5 gives 0.25.
                val = (selectable.value - selectable.minValue) / (selectable.maxValue - selectable.minValue);
                
            }
            else
            {
                
                _previewObject.position = _eventUICamera.ScreenToWorldPoint(screenPosition);
                _previewObject.localPosition = new Vector3(_previewObject.localPosition.x, 0, 0);

                // Elsewhere, the fraction is the preview's anchored X over the slider width,
                // clamped to 0..1; e.g. 150 over 200 gives 0.75 and -10 gives 0.
                val = (_previewObject as RectTransform).anchoredPosition.x / (selectable.transform as RectTransform).sizeDelta.x;

                if(val < 0) val = 0;
                if(val > 1) val = 1;
            }

            // Subscriber exceptions are logged so Update keeps running every frame.
            try
            {
                OnPreview?.Invoke(_previewText, val);
            } catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void OnPointerEnter(PointerEventData ped)
        {
            base.OnPointerEnter(ped);
            _previewObject.gameObject.SetActive(true);

            // Without a camera yet, Update positions the preview on the next frame instead.
            if(_eventUICamera != null)
            {
                Vector3 screenPos = ped.pointerCurrentRaycast.screenPosition;
                screenPos.z = ped.pointerCurrentRaycast.distance;
                _lastHitDistance = screenPos.z;
                UpdatePreviewObject(screenPos);
            }
        }

        public override void OnPointerExit(PointerEventData ped)
        {
            base.OnPointerExit(ped);
            _previewObject.gameObject.SetActive(false);
        }

        public override void OnPointerDown(PointerEventData ped)
        {
            base.OnPointerDown(ped);
            isSelected = true;

            // A value change recorded earlier in this same frame, before isSelected was set, is
            // replayed now so the press still raises OnValueChanged.
            if(_valueChangedFrame == Time.frameCount)
                OnSliderValueChanged();
        }

        public override void OnPointerUp(PointerEventData ped) 
        {
            base.OnPointerUp(ped);
            isSelected = false;
            // Clearing the frame stops a later press from replaying an old change.
            _valueChangedFrame = 0;
        }

        private int _valueChangedFrame;
        private float _lastHitDistance;

        /// <summary>
        /// Records the frame of every change; it raises OnValueChanged only while selected with
        /// listeners, then clears the frame so OnPointerDown does not replay it.
        /// </summary>
        private void OnSliderValueChanged()
        {
            _valueChangedFrame = Time.frameCount;

            if(OnValueChanged != null && isSelected)
            {
                _valueChangedFrame = 0;
                OnValueChanged();
            }
        } 
    }
}
