/*
 * Context menu of system buttons, each tied to a Target. AsyncInit hooks the header's system
 * button so that it toggles this menu as the focused one. SetupEvents routes each button either to
 * a caller-supplied action or to a configured CAVE webpage, depending on whether the XR
 * environment matches the button's target. RefreshButtonsVisibility shows only the buttons whose
 * target has at least one manifest path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Launcher.UI
{
    public class SystemContextMenu : UIContextMenu
    {
        [SerializeField] private SystemButton[] _systemButtons;

        internal SystemButton[] systemButtons { get { return _systemButtons; } }

        public override IEnumerator AsyncInit()
        {
            // The subscription happens before base init runs. Each call adds another handler, so
            // running this twice would toggle twice per click.
            LauncherRoot.instance.header.systemButton.OnClick += OnClickContextMenuButton;
            yield return base.AsyncInit();
        }

        /// <summary>
        /// Meant to run once: each call runs Init again, halves the font size again in a cave,
        /// appends the suffix again and adds another listener.
        /// </summary>
        internal void SetupEvents(Action<SystemButton> buttonAction)
        {
            for (int i = 0; i < systemButtons.Length; i++)
            {          
                // This per-iteration local is what the lambda captures. Capturing i instead would
                // read i after the loop, when it is out of range.
                SystemButton button = systemButtons[i];       
                systemButtons[i].Init();
                TextMeshProUGUI text = systemButtons[i].button.GetComponentInChildren<TextMeshProUGUI>();
                if (XREnvironment.isCave)
                    text.fontSize /= 2;
                // Outside a cave, every target except Cave gets buttonAction. Inside a cave, only
                // Cave and Resources do. Example: Target.Cave on a desktop gets the suffix and
                // opens the webpage.
                if ((!XREnvironment.isCave && systemButtons[i].target != Target.Cave) || (XREnvironment.isCave && (systemButtons[i].target == Target.Cave || systemButtons[i].target == Target.Resources)))
                {
                    systemButtons[i].button.onClick.AddListener(() =>
                    {
                        buttonAction.Invoke(button);
                    });
                }
                else
                {
                    text.text = $"{text.text} (équipez-vous !)";
                    systemButtons[i].button.onClick.AddListener(OpenCAVEWebpage);
                }
            }
        }

        internal void RefreshButtonsVisibility(ManifestsManager manifestsManager)
        {
            for (int i = 0; i < systemButtons.Length; i++)
            {
                // A target that is missing from the dictionary, or whose path list has a count of
                // 0, hides the button.
                if(manifestsManager.allManifests.TryGetValue(systemButtons[i].target, out List<string> manifestPath))
                    systemButtons[i].button.gameObject.SetActive(manifestPath.Count > 0);
                else
                    systemButtons[i].button.gameObject.SetActive(false);
            }
        }

        private void OpenCAVEWebpage()
        {
            // With a null or empty URL, the click does nothing.
            if (!string.IsNullOrEmpty(LauncherPaths.caveWebpage))
                UnityEngine.Application.OpenURL(LauncherPaths.caveWebpage);
        }

        /// <summary>
        /// Clicking while this menu is focused clears the focus. Otherwise this menu replaces
        /// whatever focusedMenu held before.
        /// </summary>
        private void OnClickContextMenuButton(UnityEngine.Object sender, PointerEventData ped)
        {
            if (focusedMenu == this)
            {            
                focusedMenu = null;
            }
            else
            {                
                focusedMenu = this;
            }
        }
    }
}
