// Stand-in for Unity's UnityEngine.UI.Graphic, MaskableGraphic and GraphicRegistry: colour/material state, registered per canvas; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent, RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		private RectTransform m_RectTransform;
		private CanvasRenderer m_CanvasRenderer;
		private Canvas m_Canvas;

		public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
		public int depth => canvas != null ? canvasRenderer.absoluteDepth : -1;
		public RectTransform rectTransform => m_RectTransform != null ? m_RectTransform : (m_RectTransform = GetComponent<RectTransform>());
		public Canvas canvas { get { if (m_Canvas == null) m_Canvas = GetComponentInParent<Canvas>(); return m_Canvas; } }
		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (m_CanvasRenderer == null) { m_CanvasRenderer = GetComponent<CanvasRenderer>(); if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>(); }
				return m_CanvasRenderer;
			}
		}

		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetMaterialDirty() { }
		public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled; }
		/// <summary>
		/// Sets the colour at once, ignoring duration and useAlpha; Unity tweens the CanvasRenderer
		/// colour over the duration.
		/// </summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { canvasRenderer.SetColor(targetColor); }
		/// <summary>
		/// Sets alpha at once; Unity fades it over the duration.
		/// </summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }

		protected override void OnEnable() { base.OnEnable(); m_Canvas = null; GraphicRegistry.RegisterGraphicForCanvas(canvas, this); }
		protected override void OnDisable() { GraphicRegistry.UnregisterGraphicForCanvas(canvas, this); base.OnDisable(); }
		protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); GraphicRegistry.UnregisterGraphicForCanvas(m_Canvas, this); m_Canvas = null; if (IsActive()) GraphicRegistry.RegisterGraphicForCanvas(canvas, this); }
		protected override void OnCanvasHierarchyChanged() { base.OnCanvasHierarchyChanged(); OnTransformParentChanged(); }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public class GraphicRegistry
	{
		private static readonly Dictionary<Canvas, List<Graphic>> s_Graphics = new Dictionary<Canvas, List<Graphic>>();
		private static readonly List<Graphic> s_Empty = new List<Graphic>();

		public static void RegisterGraphicForCanvas(Canvas c, Graphic graphic)
		{
			if (c == null || graphic == null) return;
			if (!s_Graphics.TryGetValue(c, out var list)) s_Graphics.Add(c, list = new List<Graphic>());
			if (!list.Contains(graphic)) list.Add(graphic);
		}

		public static void UnregisterGraphicForCanvas(Canvas c, Graphic graphic)
		{
			if (!ReferenceEquals(c, null) && s_Graphics.TryGetValue(c, out var list)) { list.Remove(graphic); if (list.Count == 0) s_Graphics.Remove(c); }
		}

		public static IList<Graphic> GetGraphicsForCanvas(Canvas canvas)
		{
			return canvas != null && s_Graphics.TryGetValue(canvas, out var list) ? list : s_Empty;
		}

		public static IList<Graphic> GetRaycastableGraphicsForCanvas(Canvas canvas)
		{
			var result = new List<Graphic>();
			foreach (var g in GetGraphicsForCanvas(canvas)) if (g.raycastTarget) result.Add(g);
			return result;
		}
	}
}
