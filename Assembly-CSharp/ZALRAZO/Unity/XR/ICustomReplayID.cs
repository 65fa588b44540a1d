/*
 * Declares an activable game object that produces a new replay identifier string.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public interface ICustomReplayID : IGameObject, IActivable
    {
        string GenerateNewReplayID();
    }
}
