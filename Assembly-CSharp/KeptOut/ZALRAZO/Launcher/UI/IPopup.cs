/*
 * A game-object-backed popup that reports its flexible layout width.
 */
using System.Runtime.CompilerServices;

using ZALRAZO.Unity;

namespace ZALRAZO.Launcher.UI
{
    public interface IPopup : IGameObject
    {
        float flexibleWidth { get; }
    }
}
