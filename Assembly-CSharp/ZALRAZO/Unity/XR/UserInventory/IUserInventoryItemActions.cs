/*
 * Declares moving a game object from the inventory into a hand side, and storing it back.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public interface IUserInventoryItemActions : IGameObject
    {
        void GrabFromInventory(Side side);

        void StoreToInventory();
    }
}
