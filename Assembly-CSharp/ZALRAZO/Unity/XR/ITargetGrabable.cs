using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A grabable target wrapping a grabbable component
    /// </summary>
    public interface ITargetGrabable : ITargetInteractive, IUserTarget, IGameObject, IActivable
    {
        /// <summary>
        /// Gives access to the grab behaviour wrapped by this target.
        /// </summary>
        IGrabable grabable { get; }
    }
}
