// Stand-in for Unity's UnityEngine.EventSystems input modules: keep pointer data; the stand-in input has nothing pressed, so Process reads no device.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class BaseInputModule : UIBehaviour
	{
		protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
		private EventSystem m_EventSystem;
		protected EventSystem eventSystem => m_EventSystem != null ? m_EventSystem : (m_EventSystem = GetComponent<EventSystem>());

		public abstract void Process();
		public virtual bool IsPointerOverGameObject(int pointerId) { return false; }
		public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }
		public virtual void DeactivateModule() { }
		public virtual void ActivateModule() { }
		public virtual void UpdateModule() { }
		public virtual bool IsModuleSupported() { return true; }

		protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
		{
			foreach (var c in candidates) if (c.gameObject != null) return c;
			return new RaycastResult();
		}

		protected override void OnEnable() { base.OnEnable(); eventSystem?.UpdateModules(); }
		protected override void OnDisable() { eventSystem?.UpdateModules(); base.OnDisable(); }
	}

	public abstract class PointerInputModule : BaseInputModule
	{
		public const int kMouseLeftId = -1;
		public const int kMouseRightId = -2;
		public const int kMouseMiddleId = -3;
		public const int kFakeTouchesId = -4;

		protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

		protected bool GetPointerData(int id, out PointerEventData data, bool create)
		{
			if (!m_PointerData.TryGetValue(id, out data) && create)
			{
				data = new PointerEventData(eventSystem) { pointerId = id };
				m_PointerData.Add(id, data);
				return true;
			}
			return false;
		}

		protected void RemovePointerData(PointerEventData data) { m_PointerData.Remove(data.pointerId); }

		protected PointerEventData GetLastPointerEventData(int id)
		{
			GetPointerData(id, out PointerEventData data, false);
			return data;
		}

		public override bool IsPointerOverGameObject(int pointerId)
		{
			var lastPointer = GetLastPointerEventData(pointerId);
			return lastPointer != null && lastPointer.pointerEnter != null;
		}
	}

	public class StandaloneInputModule : PointerInputModule
	{
		private GameObject m_CurrentFocusedGameObject;
		protected StandaloneInputModule() { }
		/// <summary>
		/// Unlike Unity's module, this sends no pointer, navigation or submit events; it only
		/// records what the left-mouse pointer last entered.
		/// </summary>
		public override void Process()
		{
			GetPointerData(kMouseLeftId, out PointerEventData data, false);
			m_CurrentFocusedGameObject = data?.pointerEnter;
		}
	}
}
