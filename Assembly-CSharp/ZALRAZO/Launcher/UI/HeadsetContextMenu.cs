/*
 * Shows a menu of headset buttons that becomes or stops being the focused menu each time the
 * header's headset button is clicked. AsyncInit hooks that toggle before running the base
 * initialization. SetupEvents is called separately to initialize each serialized button, halve its
 * label font in the cave environment and route its clicks to a caller-supplied action.
 */
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core;
using ZALRAZO.Odoo;
using System.Collections;
using TMPro;
using UnityEngine;

namespace ZALRAZO.Launcher.UI
{
    public class HeadsetContextMenu : UIContextMenu
    {
        #region Attributes

        [SerializeField]
        private HeadsetButton[] _headsetButtons;

        #endregion Attributes
        #region Properties

        internal HeadsetButton[] headsetButtons
        {
            get
            {
                return _headsetButtons;
            }
        }

        #endregion Properties

        #region Methods

        public override IEnumerator AsyncInit()
        {
            LauncherRoot.instance.header.headsetButton.OnClick += OnClickContextMenuButton;

            yield return base.AsyncInit();
        }

        internal void SetupEvents(System.Action<HeadsetButton> buttonAction)
        {
            for (int i = 0; i < headsetButtons.Length; i++)
            {
                // Copied into a local so that each lambda captures its own button; capturing the
                // loop index would leave every listener reading the final, out-of-range value.
                HeadsetButton headsetButton = headsetButtons[i];
                headsetButtons[i].Init();

                TextMeshProUGUI textMeshProUGUI = headsetButtons[i].button.GetComponentInChildren<TextMeshProUGUI>();
                if(ZALRAZO.Unity.XR.XREnvironment.isCave)
                {
                    // Cave mode halves each label's current size, for example 36 to 18; calling
                    // SetupEvents twice would halve it again.
                    textMeshProUGUI.fontSize /= 2;
                }

                headsetButtons[i].button.onClick.AddListener(() => buttonAction(headsetButton));
            }
        }

        private void OnClickContextMenuButton(Object sender, UnityEngine.EventSystems.PointerEventData ped)
        {
            // Clicking while already focused clears the focus, and any other click focuses this
            // menu, so repeated clicks alternate open and closed.
            if (focusedMenu == this)
            {
                focusedMenu = null;
            }
            else
            {
                focusedMenu = this;
            }
        }

        #endregion Methods
    }
}
