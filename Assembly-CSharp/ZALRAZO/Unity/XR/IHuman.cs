/*
 * Declares a humanoid game object with base and scaled height, radius, step height, foot position,
 * and hand, head and body objects.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public interface IHuman : IGameObject
    {
        /// <summary>
        /// Base height
        /// </summary>
        float height { get; }

        /// <summary>
        /// Real Height = Base height * Scale.
        /// </summary>
        float realHeight { get; }

        float radius { get; }

        float stepHeight { get; }

        /// <summary>
        /// A Vector3 position, unlike the hands, head and body, which are GameObjects.
        /// </summary>
        Vector3 footPosition { get; }

        GameObject leftHand { get; }
        GameObject rightHand { get; }

        GameObject head { get; }

        GameObject body { get; }
    }
}
