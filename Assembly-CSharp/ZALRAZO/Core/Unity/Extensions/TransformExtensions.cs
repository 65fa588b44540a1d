using UnityEngine;

namespace ZALRAZO.Core.Unity.Extensions
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Parents the transform and resets its local position, rotation and scale.
        /// </summary>
        public static void SetParentResetLocals(this Transform transform, Transform parent)
        {
            transform.SetParent(parent, false);
            transform.ResetLocal();
        }

        /// <summary>
        /// Local position and rotation back to zero and identity, local scale to one.
        /// </summary>
        public static void ResetLocal(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        public static void SetLocalPositionX(this Transform transform, float x) => transform.localPosition = transform.localPosition.X(x);

        public static void SetLocalPositionY(this Transform transform, float y) => transform.localPosition = transform.localPosition.Y(y);

        public static void SetLocalPositionZ(this Transform transform, float z) => transform.localPosition = transform.localPosition.Z(z);
    }
}
