using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// Scroll view moved by the wheel only: the content moves by scrollSensitivity per step and stays within the viewport.
	/// </summary>
	public class ManualScrollRect : ScrollRect, IScrollHandler
	{
		public float scrollSensitivity = 35f;

		public virtual void OnScroll(PointerEventData data)
		{
			RectTransform view = viewport != null ? viewport : (RectTransform)transform;
			float max = Mathf.Max(0f, content.rect.height - view.rect.height);
			float y = Mathf.Clamp(content.anchoredPosition.y - data.scrollDelta.y * scrollSensitivity, 0f, max);
			content.anchoredPosition = new Vector2(content.anchoredPosition.x, y);
			verticalNormalizedPosition = max > 0f ? 1f - y / max : 1f;
		}
	}
}
