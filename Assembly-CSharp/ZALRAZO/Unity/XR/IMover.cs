/*
 * Declares an activable mover that raises state events. Open and Close take a MoverSpring, return
 * a DOTween Sequence, and default to animated.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Unity;
using DG.Tweening;

namespace ZALRAZO.Unity.XR
{
    public interface IMover : IGameObject, IActivable
    {
        event MoverStateEvent OnEvent;
        Sequence Open(MoverSpring spring, bool animated = true);
        Sequence Close(MoverSpring spring, bool animated = true);
    }
}
