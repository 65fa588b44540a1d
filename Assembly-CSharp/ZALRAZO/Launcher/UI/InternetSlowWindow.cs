using System.Collections;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Tells the user the connection is slow; isSlow is set by the last internet check.
    /// </summary>
    public class InternetSlowWindow : PopupBase
    {
        public static bool isSlow { get; internal set; }

        protected override IEnumerator InternalInit()
        {
            yield break;
        }
    }
}
