using System.Linq;
using UnityEngine;
using ZALRAZO.Unity.License.UI;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// The licence screen counts as shown while any licence UI (IUILicense) is alive in the scene.
    /// </summary>
    public static class UILicense
    {
        public static bool visible => Object.FindObjectsOfType<MonoBehaviour>().OfType<IUILicense>().Any();
    }
}
