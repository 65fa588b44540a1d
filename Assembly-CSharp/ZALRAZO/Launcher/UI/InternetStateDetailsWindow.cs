/*
 * A popup that reports whether the Odoo server and the support server can be reached, and offers
 * shortcuts to the proxy settings and the support website. During initialization it attaches the
 * button handlers and fills the text's format placeholders {0} and {1} with the Odoo URL base and
 * the support server path. A Show call that arrives before async initialization has finished is
 * recorded in _requestShow. AsyncInit then performs that Show after base initialization and the
 * reset of showCount.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Odoo;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace ZALRAZO.Launcher.UI
{
    public class InternetStateDetailsWindow : PopupBase
    {
        /// <summary>
        /// Counts displays since AsyncInit reset it to zero. A deferred request is counted only
        /// when it actually displays.
        /// </summary>
        public static int showCount { get; private set; }

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private Object _text = default;

        [SerializeField]
        [Required]
        private Toggle _odooToggle = default;

        [SerializeField]
        [Required]
        private Toggle _supportToggle = default;

        [SerializeField]
        [Required]
        private UIAdvancedButton _showProxyButton = default;

        [SerializeField]
        [Required]
        private UIAdvancedButton _showZALRAZOSupportWebButton = default;

        /// <summary>
        /// Set when Show is called too early. AsyncInit replays the request once, and a successful
        /// Show clears it.
        /// </summary>
        private bool _requestShow = false;

        protected override IEnumerator InternalInit()
        {
            // The authored text is used as a format string and is then overwritten with the
            // result.
            _showProxyButton.OnClick += OnClickProxyOptions;
            _showZALRAZOSupportWebButton.OnClick += OnClickShowZALRAZOSupportOnWeb;
            (_text as ITextMeshProUGUI_Wrapper).text = string.Format(
                (_text as ITextMeshProUGUI_Wrapper).text,
                OdooLinks.GetUrlBase(),
                ZALRAZOPaths.zalrazoServer
            );

            yield return null;
        }

        public override IEnumerator AsyncInit()
        {
            yield return base.AsyncInit();

            // The reset comes before the deferred Show, so a replayed request becomes show number
            // 1.
            showCount = 0;

            if (_requestShow)
            {
                Show();
            }
        }

        public override void Show(bool rebuildLayout = true)
        {
            if (asyncInitDone)
            {
                showCount++;

                transform.SetAsLastSibling();
                // The toggles copy the reachability flags when the window is shown and are not
                // refreshed while it stays open.
                _odooToggle.isOn = LauncherStatic.isODOOReachable;
                _supportToggle.isOn = LauncherStatic.isZALRAZOSupportReachable;
                _requestShow = false;
                base.Show(rebuildLayout);
            }
            else
            {
                _requestShow = true;
            }
        }

        private void OnClickProxyOptions(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            // This window hides only if the settings panel reports that it could switch to the
            // network view. Otherwise it stays open.
            if (LauncherRoot.GetPopupFromType<UISettingsPanel>().ShowPanelOfType<UISettingsPanelNetworkView>())
            {
                Hide(false);
            }
        }

        private void OnClickShowZALRAZOSupportOnWeb(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            // Opens the support server address in the system's default handler, then closes this
            // window.
            UnityEngine.Application.OpenURL(ZALRAZOPaths.zalrazoServer);
            Hide(false);
        }
    }
}
