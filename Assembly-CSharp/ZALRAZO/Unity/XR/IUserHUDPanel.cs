/*
 * HUD panel that can be activated, with IEnumerator set-up and UpdateHUD.
 */
using Object=UnityEngine.Object;
using Type=System.Type;

using System.Collections;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public interface IUserHUDPanel : IGameObject, IActivable
    {
        IEnumerator Init();

        void UpdateHUD();
    }
}
