/*
 * Animates a row of UI bars that keep moving to random heights, like an audio level meter. Init
 * creates one bar per configured count inside the content rect. It also routes each bar's
 * completion event back to a random retargeting step, so every bar starts its next animation on
 * its own. StartAnimate starts each bar once and sets the animating flag, and Update then drives
 * all bars from Time.time every frame. Init must run before StartAnimate or StopAnimate, because
 * both read the bar array that Init creates.
 */
using System;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ZALRAZO.Unity.XR {
    public class AudioWavelengthVisualFeedback : CoreMonoBehaviour {
        [SerializeField] [Range(1, 30)] private int _barQuantities = 5;

        [SerializeField] [Range(.1f, 5)] private float _spacing = 1;

        [SerializeField] private Vector2 _rangeSize = new Vector2(10, 30);

        [SerializeField] [Required] private GameObject _wavelengthPrefab;

        [SerializeField] [Required] private RectTransform _content;

        private WavelengthInstance[] _instances;

        public void Init() {
            _instances = new WavelengthInstance[_barQuantities];
            var manualLayout = GetComponent<IUIManualLayout>();
            // Each bar's width is the content width, minus one spacing per bar and both margins of
            // the IUIManualLayout on this object, divided evenly. Example: width 200, spacing 1, 5
            // bars and margins 10 and 10 give (200 - 5 - 10 - 10) / 5 = 35.
            var barWidth = (_content.sizeDelta.x - (_spacing * _barQuantities) - manualLayout.leftMargin -
                            manualLayout.rightMargin) / _barQuantities;
            for (var i = 0; i < _barQuantities; i++) {
                var rectTransform = Instantiate(_wavelengthPrefab, _content).transform as RectTransform;
                // Each new bar is moved to sibling index 1, so the newest bar sits just after
                // whatever occupies index 0 and ahead of the earlier bars.
                rectTransform.SetSiblingIndex(1);
                _instances[i] = new WavelengthInstance(rectTransform, barWidth);
                // A per-iteration copy of the index, because a for-loop variable is shared by
                // every closure created in the loop.
                var finalI = i;
                _instances[i].OnSequenceDone += () => InstanceAnimationDone(finalI);
            }
        }

        private bool _animating;

        public void StartAnimate() {
            for (var i = 0; i < _instances.Length; i++) {
                InstanceAnimationDone(i);
            }

            _animating = true;
        }

        public void StopAnimate() {
            for (var i = 0; i < _instances.Length; i++) {
                _instances[i].StopAnimate();
            }
            _animating = false;
        }

        /// <summary>
        /// Picks a duration between 0.1 and 1 second and a height between _rangeSize.x and
        /// _rangeSize.y. It then restarts the bar, and because it also runs on every completion,
        /// the bars keep moving until Update stops driving them.
        /// </summary>
        private void InstanceAnimationDone(int index) {
            var duration = Random.Range(.1f, 1f);
            var targetHeight = Random.Range(_rangeSize.x, _rangeSize.y);
            _instances[index].StartAnimate(targetHeight, duration);
        }

        private void Update() {
            if (_animating && _instances != null) {
                var currentTime = Time.time;
                for (var i = 0; i < _instances.Length; i++) {
                    _instances[i].Animate(currentTime);
                }
            }
        }

        /// <summary>
        /// Per-bar state: its rect, the current target height and duration, and the time at which
        /// the current move began.
        /// </summary>
        private class WavelengthInstance {
            public RectTransform instance;
            public float targetHeight;
            public float duration;

            private float _startTime;

            public event EmptyEvent OnSequenceDone;
            
            public WavelengthInstance(RectTransform rectTransform, float width) {
                instance = rectTransform;
                instance.sizeDelta = new Vector2(width, instance.sizeDelta.y);
            }

            public void StartAnimate(float targetHeight, float duration) {
                this.targetHeight = targetHeight;
                this.duration = duration;
                _startTime = Time.time;
                Animate(_startTime);
            }

            public void StopAnimate() {
                // Collapses the bar to a fixed height of 5 and keeps its width.
                instance.sizeDelta = new Vector2(instance.sizeDelta.x, 5);
            }

            public void Animate(float currentTime) {
                // Each frame lerps from the bar's current height rather than its starting height,
                // so the motion eases out. Example: current 10, target 30 and alpha 0.5 give 20 on
                // that frame.
                if (currentTime < duration + _startTime) {
                    var alpha = (currentTime - _startTime) / duration;
                    instance.sizeDelta = new Vector2(instance.sizeDelta.x,
                        Mathf.Lerp(instance.sizeDelta.y, targetHeight, alpha));
                }
                else {
                    // Once start plus duration has passed, the bar snaps to the target and raises
                    // OnSequenceDone. The owner's handler immediately resets _startTime with a new
                    // target.
                    instance.sizeDelta = new Vector2(instance.sizeDelta.x, targetHeight);
                    // A throwing handler is only logged, so the Update loop still reaches the
                    // remaining bars.
                    try {
                        OnSequenceDone?.Invoke();
                    }
                    catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
