// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: holds the selection and the current input module; raycasts through the registered raycasters.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();
		public static EventSystem current
		{
			get => m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
			set { int i = m_EventSystems.IndexOf(value); if (i > 0) { m_EventSystems.RemoveAt(i); m_EventSystems.Insert(0, value); } }
		}

		[SerializeField] private GameObject m_FirstSelected;
		[SerializeField] private bool m_sendNavigationEvents = true;
		[SerializeField] private int m_DragThreshold = 10;
		private GameObject m_CurrentSelected;
		private BaseInputModule m_CurrentInputModule;
		private bool m_SelectionGuard;

		public GameObject firstSelectedGameObject { get => m_FirstSelected; set => m_FirstSelected = value; }
		public bool sendNavigationEvents { get => m_sendNavigationEvents; set => m_sendNavigationEvents = value; }
		public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
		public GameObject currentSelectedGameObject => m_CurrentSelected;
		public bool alreadySelecting => m_SelectionGuard;

		public BaseInputModule currentInputModule
		{
			get
			{
				if (m_CurrentInputModule == null || !m_CurrentInputModule.IsActive()) UpdateModules();
				return m_CurrentInputModule;
			}
		}

		protected EventSystem() { }

		public void UpdateModules()
		{
			// This stub never calls ActivateModule or DeactivateModule, which Unity's event system
			// calls when the current module changes.
			m_CurrentInputModule = null;
			foreach (var m in GetComponents<BaseInputModule>())
				if (m.IsActive() && m.IsModuleSupported()) { m_CurrentInputModule = m; break; }
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
			m_SelectionGuard = true;
			if (selected != m_CurrentSelected)
			{
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
				m_CurrentSelected = selected;
				ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			}
			m_SelectionGuard = false;
		}

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var module in RaycasterManager.GetRaycasters())
				if (module != null && module.IsActive()) module.Raycast(eventData, raycastResults);
			// Results are ordered by distance alone, whereas Unity's comparer also weighs
			// sort-order and render-order priorities, sorting layer and depth.
			raycastResults.Sort((a, b) => a.distance.CompareTo(b.distance));
		}

		public bool IsPointerOverGameObject() { return IsPointerOverGameObject(PointerInputModule.kMouseLeftId); }
		public bool IsPointerOverGameObject(int pointerId) { return m_CurrentInputModule != null && m_CurrentInputModule.IsPointerOverGameObject(pointerId); }

		protected override void OnEnable() { base.OnEnable(); m_EventSystems.Add(this); }
		protected override void OnDisable() { m_EventSystems.Remove(this); base.OnDisable(); }

		protected virtual void Update()
		{
			if (current != this) return;
			var module = currentInputModule;
			if (module == null) return;
			module.UpdateModule();
			module.Process();
		}
	}
}
