// Stand-in for Unity's UnityEngine.UI.GraphicRaycaster: reports no hits (nothing is rendered to hit); clicks go through ExecuteEvents.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

		[SerializeField] private bool m_IgnoreReversedGraphics = true;
		[SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;
		private Canvas m_Canvas;

		public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
		public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }
		private Canvas canvas => m_Canvas != null ? m_Canvas : (m_Canvas = GetComponent<Canvas>());

		protected GraphicRaycaster() { }

		public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
		public override int renderOrderPriority => base.renderOrderPriority;
		public override Camera eventCamera => canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}
}
