using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.Utils
{
    public static class DoTweenHelpers
    {
        /// <summary>
        /// False once the player stops, when DOTween kills every tween while objects are torn down.
        /// </summary>
        public static bool CanProcessEvent()
        {
            return Application.isPlaying;
        }

        public static void DestroyAllTweens()
        {
            DOTween.KillAll();
        }
    }
}
