// Stand-in for Unity's UnityEngine.UI.InputField: holds its text and fires onValueChanged on change; no keyboard editing.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public string text { get => m_Text; set => SetText(value); }
		public ContentType contentType { get; set; }

		protected InputField() { }

		public void SetTextWithoutNotify(string input) { SetText(input, false); }

		protected virtual void SetText(string value, bool sendCallback = true)
		{
			value = value ?? string.Empty;
			if (m_Text == value) return;
			m_Text = value;
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}
	}
}
