using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>Fast follow a Transform using LateUpdate and Update to reduce latency</summary> 
    public class TransformFollower : SimpleAsyncInitable
    {
        /// <summary>The Transform to follow</summary> 
        [Tooltip("The Transform to follow")]
        [SerializeField]
        [ZALRAZO.Core.Unity.Validator.RequiredAttribute]
        protected Transform _target;
        /// <summary>
        /// The target pose is stored in LateUpdate and applied on the next Update, one frame later.
        /// </summary>
        protected Vector3 _targetPosition;
        protected Quaternion _targetRotation;

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_BEHAVIOURS;
        public override System.Collections.IEnumerator AsyncInit()
        {
            // Takes the first pose at once, once the flag LateUpdate reads is set, so the first
            // Update does not jump to the origin.
            asyncInitDone = true;
            LateUpdate();
            yield return null;
        }

        protected virtual void Update()
        {
            // While the target is destroyed, the follower stays at its current pose.
            if (asyncInitDone && !_target.IsComponentDestroyed())
                transform.SetPositionAndRotation(_targetPosition, _targetRotation);
        }

        protected virtual void LateUpdate()
        {
            if (asyncInitDone && !_target.IsComponentDestroyed())
            {
                _targetPosition = _target.position;
                _targetRotation = _target.rotation;
            }
        }
    }
}
