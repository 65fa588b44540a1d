/*
 * Builds a label of a behaviour's name and a replayable's replay id in parentheses.
 */
using ZALRAZO.Core.Unity.Extensions;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
  public static class ReplayableExtensions
  {
    public static string GetName(this MonoBehaviour monoBehaviour, IReplayable replayable)
    {
      return $"({monoBehaviour.GetName()} {replayable.replayId})";
    }
  }
}
