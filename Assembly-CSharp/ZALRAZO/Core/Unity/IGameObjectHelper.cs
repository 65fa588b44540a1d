/*
 * Extension methods that tell whether a reference is null or points to a destroyed Unity object.
 */
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public static class IGameObjectHelper
    {
        public static bool IsDestroyed(this IGameObject obj)
        {
            // Equals(null) is virtual, so a destroyed UnityEngine.Object behind an interface
            // reference still counts as destroyed, though == on the interface only compares the
            // plain reference.
            return obj == null || obj.Equals(null);
        }

        public static bool IsComponentDestroyed(this UnityEngine.Object obj)
        {
            return obj == null || obj.Equals(null);
        }
    }
}
