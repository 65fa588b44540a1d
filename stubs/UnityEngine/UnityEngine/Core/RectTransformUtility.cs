// Stand-in for Unity's UnityEngine.RectTransformUtility: screen-point tests on a rect (no camera: screen space is world space, as for an overlay canvas).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			if (cam == null) return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
			Vector3 a = cam.WorldToScreenPoint(rect.TransformPoint(new Vector2(rect.rect.xMin, rect.rect.yMin))), b = cam.WorldToScreenPoint(rect.TransformPoint(new Vector2(rect.rect.xMax, rect.rect.yMax)));
			return screenPoint.x >= Mathf.Min(a.x, b.x) && screenPoint.x <= Mathf.Max(a.x, b.x) && screenPoint.y >= Mathf.Min(a.y, b.y) && screenPoint.y <= Mathf.Max(a.y, b.y);
		}
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint));
			return true;
		}
	}
}
