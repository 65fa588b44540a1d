/*
 * Declares an activable object with a settable flag for activating a teleporter when targeted.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public interface ITeleporterAllowed : IGameObject, IActivable
    {
        bool canActivateTeleporterWhenTargeted { get; set; }
    }
}
