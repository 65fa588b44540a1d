// Stand-in for Unity's UnityEngine.UI layout types: the interfaces, LayoutElement, LayoutGroup's helpers and LayoutUtility's queries; the rebuild pass is the engine's and is not run.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutSelfController : ILayoutController { }
	public interface ILayoutIgnorer { bool ignoreLayout { get; } }

	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
	{
		[SerializeField] private bool m_IgnoreLayout;
		[SerializeField] private float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
		[SerializeField] private int m_LayoutPriority = 1;

		public virtual bool ignoreLayout { get => m_IgnoreLayout; set { if (SetPropertyUtility.SetStruct(ref m_IgnoreLayout, value)) SetDirty(); } }
		public virtual float minWidth { get => m_MinWidth; set { if (SetPropertyUtility.SetStruct(ref m_MinWidth, value)) SetDirty(); } }
		public virtual float minHeight { get => m_MinHeight; set { if (SetPropertyUtility.SetStruct(ref m_MinHeight, value)) SetDirty(); } }
		public virtual float preferredWidth { get => m_PreferredWidth; set { if (SetPropertyUtility.SetStruct(ref m_PreferredWidth, value)) SetDirty(); } }
		public virtual float preferredHeight { get => m_PreferredHeight; set { if (SetPropertyUtility.SetStruct(ref m_PreferredHeight, value)) SetDirty(); } }
		public virtual float flexibleWidth { get => m_FlexibleWidth; set { if (SetPropertyUtility.SetStruct(ref m_FlexibleWidth, value)) SetDirty(); } }
		public virtual float flexibleHeight { get => m_FlexibleHeight; set { if (SetPropertyUtility.SetStruct(ref m_FlexibleHeight, value)) SetDirty(); } }
		public virtual int layoutPriority { get => m_LayoutPriority; set { if (SetPropertyUtility.SetStruct(ref m_LayoutPriority, value)) SetDirty(); } }

		protected LayoutElement() { }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }
	}

	[DisallowMultipleComponent, ExecuteAlways, RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();
		[SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
		[NonSerialized] private RectTransform m_Rect;
		protected DrivenRectTransformTracker m_Tracker;
		private Vector2 m_TotalMinSize = Vector2.zero, m_TotalPreferredSize = Vector2.zero, m_TotalFlexibleSize = Vector2.zero;
		[NonSerialized] private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

		public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
		public TextAnchor childAlignment { get => m_ChildAlignment; set => SetProperty(ref m_ChildAlignment, value); }
		protected RectTransform rectTransform => m_Rect != null ? m_Rect : (m_Rect = GetComponent<RectTransform>());
		protected List<RectTransform> rectChildren => m_RectChildren;

		protected LayoutGroup() { if (m_Padding == null) m_Padding = new RectOffset(); }

		public virtual void CalculateLayoutInputHorizontal()
		{
			m_RectChildren.Clear();
			for (int i = 0; i < rectTransform.childCount; i++)
			{
				var rect = rectTransform.GetChild(i) as RectTransform;
				if (rect == null || !rect.gameObject.activeInHierarchy) continue;
				bool ignore = false;
				// A child is left out if any enabled ILayoutIgnorer reports ignoreLayout; Unity
				// keeps the child when any of its ignorers does not.
				foreach (var c in rect.GetComponents<ILayoutIgnorer>()) if (!(c is Behaviour b) || b.isActiveAndEnabled) { ignore |= c.ignoreLayout; }
				if (!ignore) m_RectChildren.Add(rect);
			}
			m_Tracker.Clear();
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();
		public virtual float minWidth => m_TotalMinSize.x;
		public virtual float preferredWidth => m_TotalPreferredSize.x;
		public virtual float flexibleWidth => m_TotalFlexibleSize.x;
		public virtual float minHeight => m_TotalMinSize.y;
		public virtual float preferredHeight => m_TotalPreferredSize.y;
		public virtual float flexibleHeight => m_TotalFlexibleSize.y;
		public virtual int layoutPriority => 0;

		private static Vector2 With(Vector2 v, int axis, float value) { if (axis == 0) v.x = value; else v.y = value; return v; }

		protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
		{
			float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
			Vector2 size = rectTransform.rect.size;
			float surplusSpace = (axis == 0 ? size.x : size.y) - requiredSpace;
			float alignmentOnAxis = axis == 0 ? ((int)childAlignment % 3) * 0.5f : ((int)childAlignment / 3) * 0.5f;
			return (axis == 0 ? padding.left : padding.top) + surplusSpace * alignmentOnAxis;
		}

		protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
		{
			m_TotalMinSize = With(m_TotalMinSize, axis, totalMin);
			m_TotalPreferredSize = With(m_TotalPreferredSize, axis, totalPreferred);
			m_TotalFlexibleSize = With(m_TotalFlexibleSize, axis, totalFlexible);
		}

		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			if (rect == null) return;
			m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | (axis == 0 ? DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.AnchoredPositionY | DrivenTransformProperties.SizeDeltaY));
			rect.anchorMin = Vector2.up;
			rect.anchorMax = Vector2.up;
			rect.sizeDelta = With(rect.sizeDelta, axis, size);
			float pivot = axis == 0 ? rect.pivot.x : rect.pivot.y;
			rect.anchoredPosition = With(rect.anchoredPosition, axis, axis == 0 ? pos + size * pivot : -pos - size * (1f - pivot));
		}

		protected void SetProperty<T>(ref T currentValue, T newValue)
		{
			if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue))) return;
			currentValue = newValue;
			SetDirty();
		}

		protected override void OnEnable() { base.OnEnable(); SetDirty(); }
		protected override void OnDisable() { m_Tracker.Clear(); LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }
		protected override void OnRectTransformDimensionsChange() { base.OnRectTransformDimensionsChange(); SetDirty(); }
		protected virtual void OnTransformChildrenChanged() { SetDirty(); }
		protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
	}

	public class LayoutRebuilder
	{
		/// <summary>
		/// Does nothing; Unity queues the layout root for rebuild at the next canvas update.
		/// </summary>
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) { return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0) : GetLayoutProperty(rect, e => e.minHeight, 0); }

		public static float GetPreferredSize(RectTransform rect, int axis)
		{
			return axis == 0 ? Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0))
				: Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
		}

		public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
		{
			if (rect == null) return 0;
			float min = defaultValue;
			int maxPriority = int.MinValue;
			foreach (var layoutComp in rect.GetComponents<ILayoutElement>())
			{
				if (layoutComp is Behaviour b && !b.isActiveAndEnabled) continue;
				int priority = layoutComp.layoutPriority;
				if (priority < maxPriority) continue;
				float prop = property(layoutComp);
				if (prop < 0) continue;
				if (priority > maxPriority) { min = prop; maxPriority = priority; }
				else if (prop > min) min = prop;
			}
			return min;
		}
	}
}
