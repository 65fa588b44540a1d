/*
 * Hands out tooltip instances from a static cache, reusing an idle one before instantiating a new
 * copy of the pooled "Tooltip" prefab. Each call first drops destroyed entries and then looks for
 * a tooltip that is disabled and has finished initialising. A new tooltip gets its text and is
 * shown only when its own OnInitDone fires.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public static class TooltipStatic
    {
        /// <summary>
        /// Created tooltips stay here after being hidden so they can be reused, and leave only once
        /// destroyed; 30 is just the starting capacity.
        /// </summary>
        private static List<ITooltip> _cachedTooltips = new List<ITooltip>(30);

        public static ITooltip ShowTooltipAt(string text, Transform parent, Vector3 position, Quaternion rotation, bool delayed = true)
        {
            // Remove destroyed tooltips from cache
            for (int i = _cachedTooltips.Count - 1; i >= 0; --i)
            {
                // Iterating backwards keeps RemoveAt from shifting entries that have not been
                // checked yet.
                if (_cachedTooltips[i].IsDestroyed())
                {
                    _cachedTooltips.RemoveAt(i);
                }
            }

            // Find first non-requested tooltip
            ITooltip tooltip = null;
            for (int i = 0; i < _cachedTooltips.Count; ++i)
            {
                // A tooltip still initialising is skipped, because its pending OnInitDone handler
                // would later overwrite its text and call Show.
                if (!_cachedTooltips[i].enabled && _cachedTooltips[i].asyncInitDone)
                {
                    tooltip = _cachedTooltips[i];
                    break;
                }
            }

            if (tooltip == null)
            {
                // We need to create a new instance
                GameObject original = Pool<GameObject>.Get("Tooltip", typeof(PrefabPool));
                // If the pool yields no prefab, the method returns null and caches nothing.
                if (original != null)
                {
                    tooltip = GameObject.Instantiate(original, parent).GetComponent<ITooltip>();
                    tooltip.transform.SetPositionAndRotation(position, rotation);

                    tooltip.OnInitDone += delegate
                    {
                        tooltip.text = text;
                        tooltip.Show(delayed);
                    };

                    _cachedTooltips.Add(tooltip);
                }
            }
            else
            {
                // We can reuse a previous instance of tooltip
                tooltip.anchor.parent = parent;
                tooltip.anchor.SetPositionAndRotation(position, rotation);
                tooltip.text = text;
                tooltip.Show(delayed);
            }

            return tooltip;
        }
    }
}
