/*
 * Declares navigation with a type, a lock flag, left and right teleporters, and a DoUpdate call.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    public interface IUserNavigation : IGameObject
    {
        Navigation.Type navigationType { get; }
        bool locked { get; set; }
        ITeleporter leftTeleporter { get; }
        ITeleporter rightTeleporter { get; }
        
        void DoUpdate();
    }
}
