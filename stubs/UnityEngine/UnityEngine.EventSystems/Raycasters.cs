// Stand-in for Unity's UnityEngine.EventSystems.BaseRaycaster and RaycasterManager: raycasters register while enabled.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : UIBehaviour
	{
		private BaseRaycaster m_RootRaycaster;
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
		public abstract Camera eventCamera { get; }
		public virtual int sortOrderPriority => int.MinValue;
		public virtual int renderOrderPriority => int.MinValue;
		public BaseRaycaster rootRaycaster
		{
			get
			{
				if (m_RootRaycaster == null) { var p = GetComponentsInParent<BaseRaycaster>(); if (p.Length != 0) m_RootRaycaster = p[p.Length - 1]; }
				return m_RootRaycaster;
			}
		}
		public override string ToString() { return "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: " + sortOrderPriority + "\nrenderOrderPriority: " + renderOrderPriority; }
		protected override void OnEnable() { base.OnEnable(); RaycasterManager.AddRaycaster(this); }
		protected override void OnDisable() { RaycasterManager.RemoveRaycasters(this); base.OnDisable(); }
		protected override void OnCanvasHierarchyChanged() { base.OnCanvasHierarchyChanged(); m_RootRaycaster = null; }
		protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); m_RootRaycaster = null; }
	}

	public static class RaycasterManager
	{
		private static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();
		public static void AddRaycaster(BaseRaycaster baseRaycaster) { if (!s_Raycasters.Contains(baseRaycaster)) s_Raycasters.Add(baseRaycaster); }
		public static List<BaseRaycaster> GetRaycasters() { return s_Raycasters; }
		public static void RemoveRaycasters(BaseRaycaster baseRaycaster) { s_Raycasters.Remove(baseRaycaster); }
	}
}
