/*
 * Formats a replayable's label as "(name id)" from the behaviour's parameterless GetName result
 * and replayId.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public static class ReplayableExtensions
    {
        public static string GetName(this MonoBehaviour monoBehaviour, IReplayable replayable)
        {
            return string.Format("({0} {1})", monoBehaviour.GetName(), replayable.replayId);
        }
    }
}
