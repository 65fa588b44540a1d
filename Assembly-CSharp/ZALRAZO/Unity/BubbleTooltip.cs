/*
 * Tooltip showing the serialized tooltipText, copied into text at Start and on every UpdateText
 * call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public class BubbleTooltip : Tooltip
    {
        public string tooltipText = "";

        public void Start()
        {
            UpdateText();
        }

        public void UpdateText()
        {
            this.text = tooltipText;
        }

    }
}
