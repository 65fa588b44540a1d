using ZALRAZO.Core.Unity;
using System.Collections;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Welcome pop-up with no behaviour of its own beyond what PopupBase provides.
    /// </summary>
    public class LauncherWelcomePopup : PopupBase
    {
        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;

        protected override IEnumerator InternalInit()
        {
            yield return null;
        }
    }
}
