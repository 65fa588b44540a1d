using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ZALRAZO.Core.Unity.Utils
{
    /// <summary>
    /// Shows and hides UI through its CanvasGroup (alpha, input), Canvas and raycaster, and handles the Enter and Tab keys of forms.
    /// </summary>
    public static class UIUtils
    {
        /// <summary>
        /// Without a keyboard this is false rather than throwing.
        /// </summary>
        public static bool enterKeyPressedThisFrame => Keyboard.current != null && Keyboard.current.enterKey.wasPressedThisFrame;

        public static bool numpadEnterKeyPressedThisFrame => Keyboard.current != null && Keyboard.current.numpadEnterKey.wasPressedThisFrame;

        /// <summary>
        /// Visible while active with an alpha above 0.01 (a fading group counts as hidden near the end); with checkInteractable it must also take input.
        /// </summary>
        public static bool IsCanvasGroupVisible(this CanvasGroup canvasGroup, bool checkInteractable = false)
        {
            return canvasGroup != null && canvasGroup.gameObject.activeInHierarchy && canvasGroup.alpha > 0.01f && (!checkInteractable || canvasGroup.interactable);
        }

        public static void SetVisible(CanvasGroup canvasGroup, Canvas canvas, BaseRaycaster raycaster, bool state)
        {
            // Each part is optional: a null group, canvas or raycaster is skipped, so any subset
            // can be toggled.
            if (canvasGroup != null)
            {
                // Alpha, interactable and blocksRaycasts change together so a hidden group neither
                // shows nor takes clicks.
                canvasGroup.alpha = state ? 1f : 0f;
                canvasGroup.interactable = state;
                canvasGroup.blocksRaycasts = state;
            }
            if (canvas != null)
                canvas.enabled = state;
            if (raycaster != null)
                raycaster.enabled = state;
        }

        public static void ShowElement(this CanvasGroup canvasGroup, Canvas canvas = null, BaseRaycaster raycaster = null) => SetVisible(canvasGroup, canvas, raycaster, true);

        public static void HideElement(this CanvasGroup canvasGroup, Canvas canvas = null, BaseRaycaster raycaster = null) => SetVisible(canvasGroup, canvas, raycaster, false);

        /// <summary>
        /// Only components on the element itself are used, not on its children; element must not be
        /// null.
        /// </summary>
        public static void ShowElement(GameObject element) => SetVisible(element.GetComponent<CanvasGroup>(), element.GetComponent<Canvas>(), element.GetComponent<BaseRaycaster>(), true);

        public static void HideElement(GameObject element) => SetVisible(element.GetComponent<CanvasGroup>(), element.GetComponent<Canvas>(), element.GetComponent<BaseRaycaster>(), false);

        public static void ShowElement(this Canvas canvas) => ShowElement(canvas.gameObject);

        public static void HideElement(this Canvas canvas) => HideElement(canvas.gameObject);

        public static Sprite CreateSprite(this Texture2D texture)
        {
            // The sprite covers the whole texture with its pivot at the centre.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Tab moves the selection to the next selectable field, Shift+Tab to the previous one.
        /// </summary>
        public static void ProcessTabFieldSwitch()
        {
            Keyboard keyboard = Keyboard.current;
            EventSystem eventSystem = EventSystem.current;
            if (keyboard == null || eventSystem == null || !keyboard.tabKey.wasPressedThisFrame || eventSystem.currentSelectedGameObject == null)
                return;

            // Tab follows the order of this array, not the position of fields on screen.
            Selectable[] selectables = Selectable.allSelectablesArray;
            // A selected object with no Selectable gives -1, and the selection stays put.
            int index = System.Array.IndexOf(selectables, eventSystem.currentSelectedGameObject.GetComponent<Selectable>());
            if (index < 0)
                return;
            // Only the left Shift key reverses the direction.
            int step = keyboard.leftShiftKey.isPressed ? -1 : 1;
            // Adding Length before % keeps the index non-negative and wraps: with 5 selectables,
            // Shift+Tab on index 0 gives (0 - 1 + 5) % 5 = 4, the last one.
            selectables[(index + step + selectables.Length) % selectables.Length].Select();
        }
    }
}
