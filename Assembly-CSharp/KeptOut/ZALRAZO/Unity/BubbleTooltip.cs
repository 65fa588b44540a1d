/*
 * Copies the inspector-set tooltipText into the inherited text when started.
 */
using UnityEngine;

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
