// Stand-in for Unity's UnityEngine.UI.CanvasScaler: holds its settings; no scaling is applied.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public float dynamicPixelsPerUnit { get; set; } = 1;
		protected CanvasScaler() { }
	}
}
