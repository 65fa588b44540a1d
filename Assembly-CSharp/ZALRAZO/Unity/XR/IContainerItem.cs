using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A valid object that can be grabbed and stored into a TargetContainer
    /// </summary>
    public interface IContainerItem : ITargetInteractive, IUserTarget, IGameObject, IActivable, ITargetGrabable, UserInventory.IUserInventoryItem
    {
        /// <summary>
        /// Tracks where the item is in its container life cycle; container names the container that
        /// holds it.
        /// </summary>
        ContainerItemState state { get; set; }

        ITargetContainer container { get; set; }

        bool Grab(IUserDevice device, bool animated = true);

        /// <summary>
        /// bypassSphereCast lets the store step skip the sphere-cast check for a target container.
        /// </summary>
        bool Store(bool playStoredSound = true, bool bypassSphereCast = false);
    }
}
