namespace ZALRAZO.Unity
{
    using UnityEngine;

    public static class IGameObjectHelper
    {
        /// <summary>
        /// flag a custom game object as destroyed if it is null
        /// </summary>
        /// <param name="obj">custom game object to be checked</param>
        /// <returns>true if destroyed</returns>
        public static bool IsDestroyed(IGameObject obj)
        {
            // The Equals(null) call is needed because a destroyed Unity object still holds a C#
            // reference; Unity's overridden equality reports it as null, so both checks together
            // catch never-assigned and destroyed objects.
            if (obj != null && !obj.Equals(null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// flag a unity object as destroyed if it is null
        /// </summary>
        /// <param name="obj">unity object to be checked</param>
        /// <returns>true if destroyed</returns>
        public static bool IsComponentDestroyed(UnityEngine.Object obj)
        {
            // A plain reference check would miss destroyed components, whose managed wrapper
            // survives after the native object is gone; Unity's equality override makes
            // Equals(null) true for them.
            if (obj != null && !obj.Equals(null))
            {
                return false;
            }

            return true;
        }
    }
}
