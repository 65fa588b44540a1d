/*
 * Extension helpers for UI: tweening a scroll view so that a target element comes into view, and
 * setting a dropdown value with the option of firing its change event even when the value does not
 * change. The two ScrollTo overloads run the same computation for ScrollRect and ManualScrollRect.
 */
#nullable enable
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public static partial class UIExtensions
    {
        /// <summary>
        /// Returns null when target is null. Otherwise it returns the started tween so the caller
        /// can chain or cancel it, and delay is used as the tween duration in seconds.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions>? ScrollTo(this ScrollRect scrollRect, RectTransform target, float delay = 2f)
        {
            TweenerCore<Vector2, Vector2, VectorOptions>? tween = null;
            if (target != null)
            {
                // Forces pending layout to run first, so the positions and sizes read below are
                // current.
                Canvas.ForceUpdateCanvases();
                RectTransform scrollRectTransform = scrollRect.GetComponent<RectTransform>();
                // Vertical distance between the content's pivot and the target, measured in the
                // scroll view's local space. For example, content at y 100 and a target at y -300
                // give 400.
                float scrollY = scrollRectTransform.InverseTransformPoint(scrollRect.content.position).y - scrollRectTransform.InverseTransformPoint(target.position).y;
                float maxScrollY = scrollRect.content.sizeDelta.y - scrollRectTransform.sizeDelta.y;
                // The value is clamped only from above, to content height minus viewport height. A
                // content height of 1000 with a 500 viewport caps it at 500, so 400 is kept.
                scrollY = Mathf.Min(scrollY, maxScrollY);

                // Only the y value changes; the current horizontal position is kept.
                Vector2 newValue = new Vector2(scrollRect.content.anchoredPosition.x, scrollY);
                tween = DOTween.To(() => scrollRect.content.anchoredPosition,
                               value => scrollRect.content.anchoredPosition = value,
                                                      newValue,
                                                      delay);
            }
            return tween;
        }

        /// <summary>
        /// Same computation as the ScrollRect overload, applied to a ManualScrollRect's content.
        /// </summary>
        public static TweenerCore<Vector2, Vector2, VectorOptions>? ScrollTo(this ManualScrollRect scrollRect, RectTransform target, float delay = 2f)
        {
            TweenerCore<Vector2, Vector2, VectorOptions>? tween = null;
            if (target != null)
            {
                Canvas.ForceUpdateCanvases();
                RectTransform scrollRectTransform = scrollRect.GetComponent<RectTransform>();
                float scrollY = scrollRectTransform.InverseTransformPoint(scrollRect.content.position).y - scrollRectTransform.InverseTransformPoint(target.position).y;
                float maxScrollY = scrollRect.content.sizeDelta.y - scrollRectTransform.sizeDelta.y;
                scrollY = Mathf.Min(scrollY, maxScrollY);

                Vector2 newValue = new Vector2(scrollRect.content.anchoredPosition.x, scrollY);
                tween = DOTween.To(() => scrollRect.content.anchoredPosition,
                               value => scrollRect.content.anchoredPosition = value,
                                                      newValue,
                                                      delay);
            }
            return tween;
        }


        public static void SetValue(this ITextMeshProDropdown_Wrapper dropdown, int value, bool forceCallValueChangedEvent = true)
        {
            // When the value is unchanged, listeners are invoked directly, and only if
            // forceCallValueChangedEvent is true. That flag has no effect when the value differs.
            if (dropdown.value == value)
            {
                if (forceCallValueChangedEvent)
                {
                    dropdown.onValueChanged.Invoke(dropdown.value);
                }
            }
            else
            {
                dropdown.value = value;
            }
        }
    }
}
