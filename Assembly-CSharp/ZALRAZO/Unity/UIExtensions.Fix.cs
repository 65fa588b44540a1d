using UnityEngine;

namespace ZALRAZO.Unity
{
    public static partial class UIExtensions
    {
        /// <summary>
        /// Works around a pointer-event fault of Unity 2021.3.5's UI; the stand-in engine has no such fault, so there is nothing to do.
        /// </summary>
        public static void PointerFix2021_3_5(this MonoBehaviour behaviour)
        {
        }
    }
}
