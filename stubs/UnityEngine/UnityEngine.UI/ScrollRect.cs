// Stand-in for Unity's UnityEngine.UI.ScrollRect: content/viewport references and a stored normalized position; no scrolling simulation.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] private RectTransform m_Content;
		[SerializeField] private RectTransform m_Viewport;
		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		public float verticalNormalizedPosition { get; set; }
		protected ScrollRect() { }
	}
}
