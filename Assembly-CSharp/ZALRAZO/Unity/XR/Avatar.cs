using System;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Turns the user's frame-to-frame movement into Forward, Right and Up speeds for the Animator.
    /// </summary>
    public class Avatar : MonoBehaviour
    {
        #region Animator

        [Serializable]
        public struct AnimState
        {
            public float forward;
            public float right;
            public float up;
        }

        public AnimState animState;

        #endregion

        public bool debug = false;

        public bool active = true;

        /// <summary>
        /// The heigth of the avatar Hips or Chest or any other that would be centered.
        /// You can watch your capsule collider in the avatar to see where is your model's center
        /// </summary>
        [SerializeField]
        public float modelMiddleHeight = 0.9f;

        // the IHuman component
        public IHuman user => _human;
        private IHuman _human;

        public Transform modelHead;

        private Animator _animator;

        [HeaderAttribute("Transform Noise Reduction")] public TransformNoiseReduction nrHead;
        public TransformNoiseReduction nrLeftHand;
        public TransformNoiseReduction nrRightHand;

        [HeaderAttribute("Range")] public BoolOverload bandDistHead;
        public BoolOverload bandDistRightHand;
        public BoolOverload bandDistLeftHand;

        public bool applyBand = true;

        private float bodyEffectorWeightFactor;
        private float leftHandEffectorWeightFactor;
        private float rightHandEffectorWeightFactor;

        private Vector3 bodyEffectorPos = Vector3.zero;

        public float handToHeadMaxDistance = 1;

        // Start is called before the first frame update
        void Start()
        {
            // Taken once at start; a later change of active user is not picked up here.
            _human = NotifyManager.instance.activeUser;

            if (_human == null)
                Debug.LogWarning("No active User");

            _animator = GetComponent<Animator>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!active) return;
        }

        //Animation stuff in late update, so the animation doesn't affect
        //our hands, there could be a scenario where a hand is taken in consideration twice.
        void LateUpdate()
        {
            // LateUpdate does nothing when there is no active user or when active is false.
            if (!active || _human == null) return;

            // Animation Processing
            if (_human.transform.position.Equals(previousPosition))
            {
                _direction = Vector3.zero;
            }
            else
            {
                // Velocity in world units per second. Example: a 0.02 step over 0.02 s gives 1.
                _direction = (_human.transform.position - previousPosition) / Time.deltaTime;
                Debug.DrawRay(_human.transform.position, _direction, Color.blue);
            }

            // Stored after use so the next frame measures only its own movement.
            previousPosition = _human.transform.position;

            // Projects velocity onto the user's own axes so the animation is relative to facing,
            // not world direction.
            animState.forward = Vector3.Dot(_direction, _human.transform.forward);
            animState.right = Vector3.Dot(_direction, _human.transform.right);

            // Assumes the user is a UserBase; vertical speed is suppressed only when flying with
            // locked navigation.
            if ((_human as UserBase).flying && (_human as UserBase).activeNavigation.locked)
            {
                animState.up = 0;
            }
            else
            {
                animState.up = Vector3.Dot(_direction, _human.transform.up);
            }

            // These parameter names must match the Animator controller; unmatched names are
            // ignored with a warning.
            _animator.SetFloat("Forward", animState.forward);
            _animator.SetFloat("Right", animState.right);
            _animator.SetFloat("Up", animState.up);
        }

        private Vector3 previousPosition;

        private Vector3 _direction;
    }
}
