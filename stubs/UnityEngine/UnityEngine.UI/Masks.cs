// Stand-in for Unity's UnityEngine.UI.RectMask2D: clipping is drawing only, so it holds nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class RectMask2D : UIBehaviour
	{
		protected RectMask2D() { }
		public virtual void PerformClipping() { }
	}
}
