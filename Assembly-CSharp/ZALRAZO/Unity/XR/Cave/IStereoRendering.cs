/*
 * Declares an activable game-object view with a settable invert flag.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.Cave
{
    public interface IStereoRendering : IGameObject, IActivable
    {
        bool invert { get; set; }
    }
}
