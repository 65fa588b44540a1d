/*
 * Drives a two-state toggle. The first child acts as a knob that slides between the left and right
 * halves while the background image shifts between onColor and offColor. SetValue asks
 * OnValueChanged subscribers whether a change may proceed, then stores the value and calls
 * Animate, which either tweens with a DOTween sequence or snaps at once. Until AsyncInit has
 * finished, Animate only records the request in the _animateAfterInit flags, and AsyncInit replays
 * it after sizing the knob. Pointer presses, and optionally a Button on the parent, toggle the
 * value while interactable is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;

namespace ZALRAZO.Unity.UI
{
    public class UISliderButton : SimpleAsyncInitable, ISequence, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public bool interactable { get; set; } = true;

        /// <summary>
        /// Subscribers return whether the new value is accepted; with several subscribers the
        /// multicast call yields only the last one's result.
        /// </summary>
        public event SimpleBoolEvent OnValueChanged;

        [SerializeField]
        private bool _canSwitchValueWhenClickingToText = true;

        /// <summary>
        /// onColor and offColor tint the background image, highlightColor tints the knob while
        /// hovered, and SetInteractable uses disabledColor.
        /// </summary>
        public Color onColor         = UnityEngine.Color.green;
        public Color offColor        = UnityEngine.Color.grey;
        public Color highlightColor  = new Color(0.25f,0.25f,0.25f);
        public Color disabledColor   = new Color(0.7f, 0.7f, 0.7f);

        // Value
        [SerializeField]
        private bool _value;
        public bool value
        {
            get { return _value;}
        }

        //---------------------------------------------------------------------//

        private  const float                 __ANIMATION_SPEED     = 1f;

        /// <summary>
        /// Knob color captured at init and restored when the pointer leaves.
        /// </summary>
        private Color                        _circleNormalColor;
        private RectTransform                _rectTransform;
        private Image                        _image;
        private RectTransform                _circle;
        private Image                        _circleImage;
        /// <summary>
        /// Running tween; it is cleared by its own OnComplete and OnKill callbacks as well as by
        /// Kill and Complete.
        /// </summary>
        private Sequence                     _currentSequence;
        /// <summary>
        /// Records an Animate request made before init, together with the useDoTween flag of the
        /// latest such request.
        /// </summary>
        private bool                         _animateAfterInit;
        private bool                         _animateAfterInitDoTween;

        //---------------------------------------------------------------------//

        public void SetValue(bool value, bool useDOTween = true, bool withCallback = true, bool forceCallback = false)
        {
            // Starts true, so the value is applied when there is no subscriber, when withCallback
            // is false, or when the value is unchanged.
            bool validate = true;
            if (_value != value)
            {
                try
                {
                    if (OnValueChanged != null)
                    {
                        if (withCallback)
                        {
                            validate = OnValueChanged(value);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else if(forceCallback)
            {
                // The value is unchanged here, so forceCallback still notifies subscribers but
                // their return value is ignored.
                try
                {
                    OnValueChanged?.Invoke(value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // Runs even when the value did not change, which snaps or tweens the knob again to its
            // current side.
            if (validate)
            {
                _value = value;
                Animate(useDOTween);
            }
        }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_01;

        public override IEnumerator AsyncInit()
        {
            // Waits one frame before reading the transform layout.
            yield return null;

            _rectTransform = transform as RectTransform;
            _image = GetComponent<Image>();

            // The knob must be the first child and a RectTransform.
            _circle = (transform.GetChild(0)) as RectTransform;
            // These anchors stretch the knob vertically around the horizontal center, so a
            // sizeDelta.y of 0 keeps it full height.
            _circle.anchorMin = new Vector2(0.5f, 0);
            _circle.anchorMax = new Vector2(0.5f, 1);
            _circle.pivot = new Vector2(0.5f, 0.5f);

            Vector2 size = _rectTransform.sizeDelta;
            // A manual layout's fixedSize replaces the rect size when it is non-zero.
            if (TryGetComponent(out IUIManualLayoutElement manualLayout))
            {
                if (manualLayout.fixedSize.sqrMagnitude > 0)
                {
                    size = manualLayout.fixedSize;
                }
            }

            // The knob is half the toggle width and starts on the left: with a width of 100 it is
            // 50 wide and centered at x = -25, covering -50 to 0.
            _circle.sizeDelta = Vector2.right * (size.x/2f);
            _circle.anchoredPosition = Vector2.left *( _circle.sizeDelta.x / 2f);

            _circleImage = _circle.GetComponent<Image>();
            _circleNormalColor = _circleImage.color;

            // The background color is set without a tween; for a true value, the Animate call
            // below moves the knob.
            _image.color = (_value ? onColor : offColor);

            // Must be set before Animate, which would otherwise only record the request again.
            asyncInitDone = true;

            // The off state needs no call because the knob already sits on the left; a true value
            // or a pending request triggers Animate.
            if (_animateAfterInit || _value)
            {
                Animate( _animateAfterInitDoTween);
                _animateAfterInit = false;
            }

            if (_canSwitchValueWhenClickingToText)
            {
                if (transform.parent.TryGetComponent(out Button button))
                {
                    button.onClick.AddListener(() =>
                    {
                        if (interactable)
                        {
                            SetValue(!value);
                        }
                    });
                }
            }
        }

        private void Animate(bool useDoTween = true)
        {
            if (asyncInitDone)
            {
                Kill();

                // The size drives the knob travel; a zero rect size falls back to the manual
                // layout's fixedSize.
                Vector2 sizeDelta = _rectTransform.sizeDelta;
                if (sizeDelta == Vector2.zero)
                {
                    sizeDelta = _rectTransform.sizeDelta;

                    if (sizeDelta == Vector2.zero)
                    {
                        if (TryGetComponent(out IUIManualLayoutElement manualLayout))
                        {
                            sizeDelta = manualLayout.fixedSize;
                        }
                        else
                        {
                            Debug.LogError("No IUIManualLayoutElement ob this object. This should not happen !");
                        }
                    }
                }

                if (useDoTween)
                {
                    Vector2 targetPos;
                    Color targetColor;

                    Sequence sequence = DOTweenUIUtils.CreateUnscaledSequence();
                    // The target is a quarter of the width from center: for width 100 the knob
                    // goes to x = 25 when on and to x = -25 when off.
                    if (value)
                    {
                        targetPos = new Vector2(sizeDelta.x / 4f, 0);
                        targetColor = onColor;
                    }
                    else
                    {
                        targetPos = new Vector2(-sizeDelta.x / 4f, 0);
                        targetColor = offColor;
                    }

                    // Append followed by Join starts the move and the color change together; the
                    // color ends at 0.7 s and the move at 1 s, both easing out exponentially.
                    sequence.Append(_circle.DOAnchorPos(targetPos, __ANIMATION_SPEED).SetEase(Ease.OutExpo));
                    sequence.Join(_image.DOColor(targetColor, __ANIMATION_SPEED * 0.7f).SetEase(Ease.OutExpo));

                    // On completion the exact final values are snapped and the reference is
                    // dropped.
                    sequence.OnComplete(() =>
                    {
                        _circle.anchoredPosition = targetPos;
                        _image.color = targetColor;
                        _currentSequence = null;
                    });

                    sequence.OnKill(() =>
                    {
                        _currentSequence = null;
                    });

                    _currentSequence = sequence;
                }
                else
                {
                    if (value)
                    {
                        _circle.anchoredPosition = new Vector2(sizeDelta.x / 4f, 0);
                        _image.color = onColor;
                    }
                    else
                    {
                        _circle.anchoredPosition = new Vector2(-sizeDelta.x / 4f, 0);
                        _image.color = offColor;
                    }
                }
            }
            else
            {
                // Before init nothing has been sized yet, so the request is stored for AsyncInit
                // to replay.
                _animateAfterInit = true;
                _animateAfterInitDoTween = useDoTween;
            }
        }

        //---------------------------------------------------------------------//

        private void SetInteractable(bool value)
        {
            // Only the background color changes here; passing true runs Animate again, which
            // restores the on or off color.
            if (value == false)
            {
                _image.color = disabledColor;
            }
            else
            {
                Animate();
            }
        }

        /// <summary>
        /// Stops the running tween, jumping to its end when complete is true; with no tween this
        /// does nothing.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                _currentSequence = null;
            }
        }
        /// <summary>
        /// Jumps the running tween to its end, running OnComplete when withCallbacks is true so the
        /// final values are snapped.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
                _currentSequence = null;
            }
        }

        //---------------------------------------------------------------------//

        public void OnPointerDown(PointerEventData eventData)
        {
            // Toggles on press, not on release.
            if (interactable)
            {
                SetValue(!value);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (interactable)
            {
                // Stays null until AsyncInit runs, so hovering before init is ignored.
                if (_circleImage != null)
                {
                    _circleImage.color = highlightColor;
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (interactable)
            {
                if (_circleImage != null)
                {
                    _circleImage.color = _circleNormalColor;
                }
            }
        }
    }
}
