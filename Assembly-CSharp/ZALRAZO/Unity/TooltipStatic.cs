/*
 * Shows tooltips by keeping a static cache of tooltip instances and recycling them. ShowTooltipAt
 * prunes destroyed entries, then reuses a disabled, fully initialised tooltip, or instantiates a
 * prefab fetched once from the "Tooltip" pool. For a new instance, text and placement wait until
 * its async init finishes. OnInitDone applies the rotation rule and shows the trimmed text.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public static class TooltipStatic
    {
        /// <summary>
        /// Holds every tooltip created here, both in use and idle; the enabled flag is what marks
        /// one as free.
        /// </summary>
        private static readonly List<ITooltip> _cachedTooltips = new List<ITooltip>(30);
        private static GameObject _prefab = null;

        /// <summary>
        /// Shows a tooltip at the specific position.
        /// </summary>
        /// <returns>The tooltip</returns>
        /// <param name="text">Text</param>
        /// <param name="parent">Parent</param>
        /// <param name="position">Position</param>
        /// <param name="rotation">Rotation</param>
        public static ITooltip ShowTooltipAt(string text, Transform parent, Vector3 position, Quaternion rotation, Color? color = null)
        {
            // Remove destroyed tooltip from cache
            for (int i = _cachedTooltips.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards so RemoveAt does not skip the entry that slides into
                // the removed slot.
                if (IGameObjectHelper.IsDestroyed(_cachedTooltips[i]))
                {
                    _cachedTooltips.RemoveAt(i);
                }
            }
            // First check if there is a already instanciate old tooltip to use
            ITooltip tooltip = null;
            for (int i = 0; i < _cachedTooltips.Count; i++)
            {
                // A tooltip still initialising is not reused, even when it is disabled.
                if (!_cachedTooltips[i].enabled && _cachedTooltips[i].asyncInitDone)
                {
                    tooltip = _cachedTooltips[i];
                    break;
                }
            }

            if (tooltip == null)
            {
                if (_prefab == null)
                {
                    // The prefab lookup is retried on later calls while it stays null; in that
                    // case this call returns null.
                    _prefab = Pool<GameObject>.Get("Tooltip", typeof(PrefabPool));
                }

                if (_prefab != null)
                {
                    tooltip = Object.Instantiate(_prefab, parent).GetComponent<ITooltip>();
                    // Alpha 0 keeps the new tooltip invisible until Show runs after init.
                    tooltip.transform.GetComponentInChildren<CanvasGroup>().alpha = 0;
                    tooltip.transform.SetPositionAndRotation(position, rotation);
                    // The handler captures this call's text, parent, position, rotation and
                    // colour.
                    tooltip.OnAsyncInitDone += (IAsyncInitable asyncInitable) => OnInitDone(tooltip, text, parent, position, rotation, color);
                    _cachedTooltips.Add(tooltip);
                }
            }
            else
            {
                OnInitDone(tooltip, text, parent, position, rotation, color);
            }
            // A newly created tooltip is returned before its text is set or it is shown.
            return tooltip;
        }

        private static void OnInitDone(ITooltip tooltip, string text, Transform parent, Vector3 position, Quaternion rotation, Color? color = null)
        {
            // Update position & rotation
            Quaternion targetRotation = rotation;
            // Without lookAtUser, the rotation argument is ignored and identity is used.
            if (!tooltip.lookAtUser) targetRotation = Quaternion.identity;
            tooltip.transform.SetPositionAndRotation(position, targetRotation);
            // Update & show text if needed
            tooltip.text = text.Trim();
            // Only trimmed text longer than one character is shown; for example, " a " becomes
            // "a", so Show is not called.
            if (!string.IsNullOrEmpty(tooltip.text) && tooltip.text.Length > 1)
            {
                tooltip.Show(position, parent, color);
            }
        }
    };
}
