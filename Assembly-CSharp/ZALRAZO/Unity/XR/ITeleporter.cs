using UnityEngine;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Events;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Aims a teleport from one controller and reports the surface it hits.
    /// </summary>
    public interface ITeleporter : IGameObject, IActivable
    {
        event BoolObjectEvent OnActiveStateChange;

        Vector3 targetNormal { get; }
        Vector3 targetPosition { get; }
        IUserTeleportation target { get; }

        //new In V3.1.1

        Side side { get; set; }

        /// <summary>
        /// Returns true if the teleporter is now allowed to teleport.
        /// </summary>
        bool allowed { get; }

        /// <summary>
        /// hit reports that the aim touched something, which is not the same as allowed.
        /// </summary>
        bool hit { get; }

        bool locked { get; set; }

        bool allowUserOrientation { get; }

        Vector3 userOrientationForward { get; }

        void Clear();

        /// <summary>
        /// Updates the teleporter status.
        /// Check for interactables elements.
        /// Calculate teleportation lines.
        /// </summary>
        void DoUpdate();

        /// <summary>
        /// The axis value sets the facing the user has after the teleport, used when
        /// allowUserOrientation is set.
        /// </summary>
        void SetTeleportationOrientation(Vector2 axis);
    }
}
