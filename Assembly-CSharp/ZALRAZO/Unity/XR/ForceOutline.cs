/*
 * Each frame, outlines this GameObject with the configured color, mode and width while active, or
 * turns its highlight off otherwise; frames without a highlighter are skipped.
 */
using ZALRAZO.Unity.XR.Highlight;
using UnityEngine;
using UnityEngine.Assertions;
using Color = UnityEngine.Color;

namespace ZALRAZO.Unity.XR
{
	public class ForceOutline : MonoBehaviour
	{
		[Range(1f, 20f)]
		public float lineWidth = 10;

		public bool active;
		public Color color = Color.white;
		public OutlineMode mode;
		
		void Update()
		{
			
		   if(NotifyManager.highlight == null) return;
			
			if (active)
			{
				NotifyManager.highlight.OnOutline(gameObject, color, mode, lineWidth, true);
			}
			else
			{
				NotifyManager.highlight.Off(gameObject);
			}
		}
	}
}
