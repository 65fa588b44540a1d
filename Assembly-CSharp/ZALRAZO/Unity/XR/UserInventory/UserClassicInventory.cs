/*
 * Keyboard-driven inventory HUD panel. Its Init does nothing, and UpdateHUD does the work on each
 * HUD update. Once async initialization has finished and the panel and user are unlocked,
 * UpdateHUD makes the canvas group visible. It then maps number keys to slot indices and hands the
 * chosen index, along with the device on the user's active side, to ProcessSlotIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Utils;
using System.Collections;

namespace ZALRAZO.Unity.XR.UserInventory
{
    public class UserClassicInventory : UserInventoryBase, IUserHUDPanel
    {
        public IEnumerator Init()
        {
            // Waits one frame so that UserHUD can yield on it like any other panel.
            yield return null;
        }

        public void UpdateHUD()
        {
            if (asyncInitDone == false) return;
            if (_slots.Length == 0) return;
            if (locked) return;

            // The parent canvas is looked up lazily and only once, because afterwards the field is
            // no longer null.
            if (_canvas == null) _canvas = GetComponentInParent<Canvas>();
            // The panel is shown only after the global async initializer reports that nothing
            // still needs initializing.
            if (AsyncInitializerManager.instance != null && AsyncInitializerManager.instance.needInit == false)
            {
                if (UIUtils.IsCanvasGroupVisible(_canvasGroup, false) == false) UIUtils.ShowElement(_canvasGroup, _canvas, _raycaster);
            }

            if (IGameObjectHelper.IsDestroyed(_activeUser)) return;
            if (_activeUser.locked == true) return;

            // Digits 1 to 9 map to slots 0 to 8, and 0 maps to slot 9; the main row and numpad are
            // treated the same.
            int keyId = -1;
            if (Keyboard.current.digit1Key.wasPressedThisFrame || Keyboard.current.numpad1Key.wasPressedThisFrame)
            {
                keyId = 0;
            }
            // The checks do not stop at the first match, so the last pressed key wins. Example: 1
            // and 3 in the same frame give keyId 2.
            if (Keyboard.current.digit2Key.wasPressedThisFrame || Keyboard.current.numpad2Key.wasPressedThisFrame)
            {
                keyId = 1;
            }
            if (Keyboard.current.digit3Key.wasPressedThisFrame || Keyboard.current.numpad3Key.wasPressedThisFrame)
            {
                keyId = 2;
            }
            if (Keyboard.current.digit4Key.wasPressedThisFrame || Keyboard.current.numpad4Key.wasPressedThisFrame)
            {
                keyId = 3;
            }
            if (Keyboard.current.digit5Key.wasPressedThisFrame || Keyboard.current.numpad5Key.wasPressedThisFrame)
            {
                keyId = 4;
            }
            if (Keyboard.current.digit6Key.wasPressedThisFrame || Keyboard.current.numpad6Key.wasPressedThisFrame)
            {
                keyId = 5;
            }
            if (Keyboard.current.digit7Key.wasPressedThisFrame || Keyboard.current.numpad7Key.wasPressedThisFrame)
            {
                keyId = 6;
            }
            if (Keyboard.current.digit8Key.wasPressedThisFrame || Keyboard.current.numpad8Key.wasPressedThisFrame)
            {
                keyId = 7;
            }
            if (Keyboard.current.digit9Key.wasPressedThisFrame || Keyboard.current.numpad9Key.wasPressedThisFrame)
            {
                keyId = 8;
            }
            if (Keyboard.current.digit0Key.wasPressedThisFrame || Keyboard.current.numpad0Key.wasPressedThisFrame)
            {
                keyId = 9;
            }

            if (keyId > -1)
            {
                // The left device is used while the left input is active, otherwise the right one.
                var side = _activeUser.input.left.active ? Side.LEFT : Side.RIGHT;
                IUserDevice cDevice = _activeUser.GetDevice(side);
                ProcessSlotIndex(keyId, cDevice);
            }
        }
    }
}
