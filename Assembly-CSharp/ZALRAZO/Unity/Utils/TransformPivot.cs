using UnityEngine;

namespace ZALRAZO.Unity.Utils
{
    /// <summary>
    /// A parent placed at the target's spot, so the target turns and moves around it.
    /// </summary>
    public class TransformPivot
    {
        public Transform transform { get; private set; }
        public Transform target { get; private set; }

        public static TransformPivot Create(Transform target)
        {
            Transform pivot = new GameObject($"Pivot@{target.name}").transform;
            pivot.SetParent(target.parent, false);
            pivot.SetPositionAndRotation(target.position, target.rotation);
            target.SetParent(pivot, true);
            return new TransformPivot { transform = pivot, target = target };
        }
    }
}
