using System.Collections.Generic;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A valid target to store objects (ie drawer,door box, cabinet, shelf)
    /// </summary>
    public interface ITargetContainer : ITargetInteractive, IUserTarget, IGameObject, IActivable, ITargetGrabable
    {
        /// <summary>
        /// A target that holds container items and can be opened and closed.
        /// </summary>
        IList<IContainerItem> items { get; }

        /// <summary>
        /// The two flags are passed on unchanged from IContainerItem.Store.
        /// </summary>
        ContainerItemAddResult Add(IContainerItem item, bool playStoredSound, bool bypassSphereCast);

        bool Remove(IContainerItem item);

        bool IsItemAllowed(IContainerItem item);

        bool Open();

        bool Close();
    }
}
