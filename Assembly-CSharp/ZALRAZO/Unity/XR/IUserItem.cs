/*
 * Declares an activable game object with a settable active user.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public interface IUserItem : IGameObject, IActivable
    {
        IUser activeUser { get; set; }
    }
}
