// Stand-in for Unity's UnityEngine.UI.Toggle and ToggleGroup: isOn state with onValueChanged, group exclusivity as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ToggleTransition { None, Fade }
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public Graphic graphic;
		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		protected Toggle() { }

		public ToggleGroup group
		{
			get => m_Group;
			set { SetToggleGroup(value, true); PlayEffect(true); }
		}

		public bool isOn { get => m_IsOn; set => Set(value); }

		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); PlayEffect(true); }
		protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

		private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

		private void Set(bool value, bool sendCallback = true)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			PlayEffect(toggleTransition == ToggleTransition.None);
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		private void PlayEffect(bool instant)
		{
			if (graphic != null) graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
		}

		private void InternalToggle()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		protected List<Toggle> m_Toggles = new List<Toggle>();
		public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

		/// <summary>
		/// Unlike Unity, enabling the group does not switch a toggle on when none is on and
		/// allowSwitchOff is false.
		/// </summary>
		protected ToggleGroup() { }

		/// <summary>
		/// There is no membership check here. Unity throws ArgumentException when the toggle is not
		/// in this group.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			for (var i = 0; i < m_Toggles.Count; i++)
			{
				if (m_Toggles[i] == toggle) continue;
				if (sendCallback) m_Toggles[i].isOn = false;
				else m_Toggles[i].SetIsOnWithoutNotify(false);
			}
		}

		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		public bool AnyTogglesOn() { return m_Toggles.Find(x => x.isOn) != null; }
		public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(x => x.isOn); }
		public Toggle GetFirstActiveToggle() { return ActiveToggles().FirstOrDefault(); }

		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool oldAllowSwitchOff = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			for (var i = 0; i < m_Toggles.Count; i++)
			{
				if (sendCallback) m_Toggles[i].isOn = false;
				else m_Toggles[i].SetIsOnWithoutNotify(false);
			}
			m_AllowSwitchOff = oldAllowSwitchOff;
		}
	}
}
