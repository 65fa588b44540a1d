/*
 * Content for a UIDoublePanels whose set-up is a coroutine-style IEnumerator.
 */
using Object=UnityEngine.Object;
using Type=System.Type;

using System.Collections;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    public interface IDoublePanelContent : IGameObject
    {
        IEnumerator Init(UIDoublePanels linkedUI);
    }
}
