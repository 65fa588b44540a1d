/*
 * Declares a user device that is also a user item and replayable. It exposes a side, controller
 * input, active hit and targets, target types, grab and lock flags, and a highlight color. It also
 * carries raycast and sphere-cast settings, radius and distance, and target clearing.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using System.Collections.Generic;
using ZALRAZO.Core.Events;
using System;

namespace ZALRAZO.Unity.XR
{
    public interface IUserDevice : IUserItem, IGameObject, IActivable, IReplayable
    {
        //new in V3.1.1

        Side side { get; set; }

        IControllerInput input { get; }

        RaycastHit activeHit { get; set; }

        List<ITargetInteractive> activeTargets { get; }

        List<Type> targetTypes { get; }

        bool targetGrabbed { get; set; }

        RaycastPass raycastPass { get; }

        Highlight.Color highlightColor { get; set; }

        /// <summary>
        /// There are two overloads: this one takes the side and raycast pass explicitly, and the
        /// next takes no arguments.
        /// </summary>
        Ray GetRay(Side side, RaycastPass pass);
        Ray GetRay();

        DeviceSphereCastSettings grab { get; }

        DeviceSphereCastSettings click { get; }

        bool targetLocked { get; set; }

        float radius { get; }
        float distance { get; }

        void ClearTargets();

        bool targeterReady { get; }
    }
}
