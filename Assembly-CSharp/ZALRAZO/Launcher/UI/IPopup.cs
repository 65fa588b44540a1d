/*
 * Declares a popup game object that reports its flexible layout width.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Launcher.UI
{
    public interface IPopup : IGameObject
    {
        float flexibleWidth { get; }
    }
}
