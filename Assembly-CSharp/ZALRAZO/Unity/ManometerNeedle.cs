/*
 * Animates a needle's local rotation about one axis toward a set angle with a DOTween tween, and
 * can jitter it around that angle while idle. AsyncInit picks the unit axis and, if needed,
 * inserts an offset parent; Update does nothing until that has run and while inactive. Setting
 * rotationAngle raises two flags: _rotationPending makes the next Update start one tween, and
 * _isRotating blocks shaking until that tween's OnComplete clears it. Each idle frame with shaking
 * on starts a new short tween and stores it in rotationTween, which the next value change kills.
 */
using ZALRAZO.Core.Unity.AsyncInit;
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class ManometerNeedle : SimpleAsyncInitable
    {
        [SerializeField]
        private MoverAxis _rotationAxis = MoverAxis.z;

        [SerializeField]
        [Tooltip("Duration of animation when value change")]
        private float _duration = 1.0f;

        [SerializeField]
        private float _rotationAngleValue = 0.0f;

        [SerializeField]
        [Tooltip("Needle shake or not")]
        private bool _staticNeedle = true;

        [SerializeField]
        [Tooltip("Shake range value (angle)")]
        private float _shakeRangeAngle = 4.0f;

        [SerializeField]
        private Ease _easeCurve = Ease.OutExpo;

        public MoverAxis rotationAxis
        {
            get => _rotationAxis;
            set => _rotationAxis = value;
        }

        public float duration
        {
            get => _duration;
            set => _duration = value;
        }

        public float shakeRangeAngle
        {
            get => _shakeRangeAngle;
            set => _shakeRangeAngle = value;
        }

        public float rotationAngle
        {
            get => _rotationAngleValue;
            set
            {
                // Setting the same angle again does not restart the animation.
                if (value != _rotationAngleValue)
                {
                    _rotationAngleValue = value;
                    // Both flags are needed: _rotationPending is consumed by one Update, while
                    // _isRotating stays set until the tween finishes.
                    _isRotating = true;
                    _rotationPending = true;
                }
            }
        }

        public Ease rotationEaseCurve
        {
            get => _easeCurve;
            set => _easeCurve = value;
        }

        private Vector3 _axis;
        public Vector3 vector3Axis => _axis;

        private float _shakeRotationAngle;
        private bool _isRotating = false;
        private bool _rotationPending = false;

        public Tween rotationTween { get; private set; }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_BEHAVIOURS;
        public override IEnumerator AsyncInit()
        {
            // _axis is set only here, so changing rotationAxis after init does not change the axis
            // used by later tweens.
            switch(_rotationAxis)
            {
                case MoverAxis.x:
                    _axis = Vector3.right;
                    break;
                case MoverAxis.y:
                    _axis = Vector3.up;
                    break;
                case MoverAxis.z:
                    _axis = Vector3.forward;
                    break;
            }

            // A rotated needle is given a parent that holds the rest pose, so axis rotations start
            // from zero.
            if (this.transform.localEulerAngles != Vector3.zero)
                CreateNewParent();

            asyncInitDone = true;
            yield return null;
        }

        void Update()
        {
            if (asyncInitDone && active)
            {
                // Shaking is suspended while a value change is animating.
                if (!_isRotating)
                {
                    if (!_staticNeedle)
                        NeedleShake();
                }
                else if (_rotationPending)
                {
                    _rotationPending = false;
                    RotateToNewValue();
                }
            }
        }

        private void RotateToNewValue()
        {
            // Update calls this once per value change; any earlier tween on the needle is stopped first.
            rotationTween?.Kill();
            // The target is the full local Euler vector, for example z axis and 30 give (0, 0,
            // 30), so the other two axes are driven to zero; FastBeyond360 lets angles past 360
            // turn fully instead of taking the short way.
            rotationTween = transform
                .DOLocalRotate(_axis * _rotationAngleValue, _duration, RotateMode.FastBeyond360)
                .OnComplete(() =>
                {
                    // A tween killed by a newer value change does not reach this, but the new
                    // change has already set the flag again.
                    _isRotating = false;
                })
                .SetEase(_easeCurve);
        }

        void NeedleShake()
        {
            // Example: value 30 and range 4 give a random angle in 28 to 32.
            _shakeRotationAngle = Random.Range(_rotationAngleValue - _shakeRangeAngle / 2, _rotationAngleValue + _shakeRangeAngle / 2);

            // Shake steps use a fixed 0.1 second duration and default ease, not _duration or
            // _easeCurve.
            rotationTween = transform
                .DOLocalRotate(_axis * _shakeRotationAngle, 0.1f, RotateMode.Fast);
        }

        /// <summary>
        /// Passing true makes the needle static, so shaking stops; false turns shaking on.
        /// </summary>
        public void SetNeedleShakeStatus(bool value)
        {
            _staticNeedle = value;
        }

        public void CreateNewParent()
        {
            var newParent = new GameObject(this.gameObject.name + "_offset");
            // The new parent takes the needle's old place and pose, so the needle's world pose
            // stays the same.
            newParent.transform.SetParent(this.transform.parent);
            newParent.transform.SetLocalPositionAndRotation(this.transform.localPosition, this.transform.localRotation);
            this.transform.SetParent(newParent.transform);
            // Quaternion.Euler of zero is the identity rotation.
            this.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(Vector3.zero));
        }
    }
}
