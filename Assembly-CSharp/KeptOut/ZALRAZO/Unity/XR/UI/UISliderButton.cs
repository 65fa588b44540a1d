/*
 * Drives an on/off switch whose knob, the first child, slides along a background image tinted with
 * onColor or offColor. The move is either a DOTween sequence or an instant snap. SetValue first
 * asks OnValueChanged, whose bool can refuse the change and leave both the stored value and the
 * visuals as they were. AsyncInit, a frame after registration, caches the components, applies the
 * colour, replays any animation requested earlier, and can let a Button on the parent toggle the
 * switch. A pointer press toggles the switch when it is interactable, and hovering tints the knob.
 */
using System;

using ZALRAZO.Unity.Validator;

using DG.Tweening;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
    public class UISliderButton : MonoBehaviour, ISequence, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IAsyncInitable
    {
        /// <summary>
        /// Seconds for the knob move; the colour fade uses 0.7 seconds.
        /// </summary>
        private const float __ANIMATION_SPEED = 1f;

        public SimpleBoolEvent OnValueChanged;

        [SerializeField]
        private bool _value;

        /// <summary>
        /// When true, AsyncInit adds a toggle listener to a Button on the parent, if there is one.
        /// </summary>
        [SerializeField]
        private bool _canSwitchValueWhenClickingToText = true;

        /// <summary>
        /// Gates the press, hover and parent-button toggles; setting it does not change any
        /// visuals.
        /// </summary>
        public bool interactable { get; set; } = true;

        public Color onColor = Color.green;

        public Color offColor = Color.grey;

        public Color highlightColor = new Color(0.25f, 0.25f, 0.25f, 1f);

        public Color disabledColor = new Color(0.7f, 0.7f, 0.7f, 1f);

        /// <summary>
        /// The knob colour captured at init, restored when the pointer leaves.
        /// </summary>
        private Color _circleNormalColor;

        public bool value => _value;

        /// <summary>
        /// withCallback false skips the handler and always applies the value. forceCallback calls
        /// the handler even when the value is unchanged, but that return is ignored. With no
        /// handler, or when the handler throws, result stays true and the value is applied.
        /// </summary>
        public void SetValue(bool value, bool useDOTween = true, bool withCallback = true, bool forceCallback = false)
        {
            bool result = true;

            if (_value != value)
            {
                try
                {
                    if (OnValueChanged != null)
                    {
                        if (withCallback)
                        {
                            result = OnValueChanged.Invoke(value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            else
            {
                if (forceCallback)
                {
                    try
                    {
                        OnValueChanged?.Invoke(value);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }

            // Animate also runs when the value did not change, which re-syncs the visuals with
            // _value.
            if (result)
            {
                _value = value;
                Animate(useDOTween);
            }
        }

        private RectTransform _rectTransform;
        private Image _image;
        private RectTransform _circle;
        private Image _circleImage;
        private Sequence _currentSequence;
        /// <summary>
        /// Holds an animation request made before init, so AsyncInit can replay it; the last
        /// request wins.
        /// </summary>
        private bool _animateAfterInit;
        private bool _animateAfterInitDoTween;

        public string asyncInitFamily => "003_XR_UI";

        public bool asyncInitDone { get; private set; }

        public void Awake()
        {
            AsyncInitializerManager.Register(this);
            UIExtensions.PointerFix2021_3_5(this);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public System.Collections.IEnumerator AsyncInit()
        {
            // Defers the setup by one frame.
            yield return null;

            _rectTransform = transform as RectTransform;

            _image = this.GetComponent<Image>();
            // The first child must be a RectTransform with an Image; it is the knob.
            _circle = transform.GetChild(0) as RectTransform;
            _circleImage = _circle.GetComponent<Image>();
            _circleNormalColor = _circleImage.color;

            if (_value)
            {
                _image.color = onColor;
            }
            else
            {
                _image.color = offColor;
            }

            asyncInitDone = true;

            // A switch that starts on is moved to the on side even without a request; with no
            // request, _animateAfterInitDoTween is false, so the knob snaps.
            if (_animateAfterInit || _value)
            {
                Animate(_animateAfterInitDoTween);
                _animateAfterInit = false;
            }

            if (_canSwitchValueWhenClickingToText)
            {
                var button = transform.parent.GetComponent<Button>();
                if (button != null)
                {
                    button.onClick.AddListener(() => { if (interactable) { SetValue(!value); } });
                }
            }
        }

        /// <summary>
        /// Kills any running sequence first so two tweens never drive the knob at once. The knob
        /// rests at plus or minus a quarter of the width, e.g. width 80 gives x = 20 or x = -20.
        /// </summary>
        private void Animate(bool useDoTween = true)
        {
            if (asyncInitDone)
            {
                Kill();

                Vector2 halfFixedSize = _rectTransform.sizeDelta;

                // With a zero sizeDelta, the width falls back to the IUIManualLayoutElement's
                // fixedSize.
                if (halfFixedSize == Vector2.zero)
                {
                    halfFixedSize = _rectTransform.sizeDelta;

                    if (halfFixedSize == Vector2.zero)
                    {
                        IUIManualLayoutElement wrapper = GetComponent<IUIManualLayoutElement>();

                        if (wrapper != null)
                        {
                            halfFixedSize = wrapper.fixedSize;
                        }
                        else
                        {
                            Debug.LogError("No IUIManualLayoutElement ob this object. This should not happen !");
                        }
                    }
                }

                if (useDoTween)
                {
                    Sequence seq = DOTween.Sequence();
                    if (value)
                    {
                        seq.Append(_circle.DOAnchorPos(new Vector2(halfFixedSize.x / 4, 0f), __ANIMATION_SPEED).SetEase(Ease.OutExpo))
                            .Join(_image.DOColor(onColor, 0.7f).SetEase(Ease.OutExpo));
                    }
                    else
                    {
                        seq.Append(_circle.DOAnchorPos(new Vector2(-halfFixedSize.x / 4, 0f), __ANIMATION_SPEED).SetEase(Ease.OutExpo))
                            .Join(_image.DOColor(offColor, 0.7f).SetEase(Ease.OutExpo));
                    }

                    // Both completion and kill clear _currentSequence, so Kill and Complete find
                    // nothing left to stop.
                    seq.OnComplete(() => { _currentSequence = null; });
                    seq.OnKill(() => { _currentSequence = null; });

                    _currentSequence = seq;
                }
                else
                {
                    if (value)
                    {
                        _circle.anchoredPosition = new Vector2(halfFixedSize.x / 4, 0f);
                        _image.color = onColor;
                    }
                    else
                    {
                        _circle.anchoredPosition = new Vector2(-halfFixedSize.x / 4, 0f);
                        _image.color = offColor;
                    }
                }
            }
            else
            {
                _animateAfterInit = true;
                _animateAfterInitDoTween = useDoTween;
            }
        }

        private void SetInteractable(bool value)
        {
            if (!value)
            {
                _image.color = disabledColor;
            }
            else
            {
                Animate();
            }
        }

        /// <summary>
        /// With complete true, DOTween jumps the sequence to its end state before killing it.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                _currentSequence = null;
            }
        }

        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
                _currentSequence = null;
            }
        }

        /// <summary>
        /// Toggles on press, not on release.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (interactable)
            {
                SetValue(!value);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // _circleImage is null until AsyncInit, so hover before init does nothing.
            if (interactable && _circleImage != null)
            {
                _circleImage.color = highlightColor;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (interactable && _circleImage != null)
            {
                _circleImage.color = _circleNormalColor;
            }
        }
    }
}
