using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.License
{
    /// <summary>
    /// An element locked or unlocked by the user's licence pass.
    /// </summary>
    public interface IPassLockable : IGameObject
    {
        bool lockState { get; }

        void Link(EmptyEvent onLockEvent, EmptyEvent onUnlockEvent);

        void Unlink(EmptyEvent onLockEvent, EmptyEvent onUnlockEvent);
    }
}
