// Stand-in for TextMesh Pro's TMP_Dropdown: option list and selected value with onValueChanged; the list popup is not built.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text { get; set; }
			public Sprite image { get; set; }
			public Color color { get; set; } = Color.white;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(string text, Sprite image, Color color) { this.text = text; this.image = image; this.color = color; }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private RectTransform m_Template;
		[SerializeField] private TMP_Text m_CaptionText;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public RectTransform template { get => m_Template; set => m_Template = value; }
		public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
		public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public bool MultiSelect { get; set; }
		public int value { get => m_Value; set => SetValue(value); }

		protected TMP_Dropdown() { }

		public void SetValueWithoutNotify(int input) { SetValue(input, false); }

		private void SetValue(int value, bool sendCallback = true)
		{
			if (value == m_Value || options.Count == 0) return;
			m_Value = MultiSelect ? value : Mathf.Clamp(value, 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback) m_OnValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			if (m_CaptionText == null) return;
			// Only the caption text is set; TMP_Dropdown also sets the caption image.
			m_CaptionText.text = !MultiSelect && m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? string.Empty : string.Empty;
		}

		public void AddOptions(List<string> options)
		{
			foreach (var o in options) m_Options.Add(new OptionData(o));
			RefreshShownValue();
		}

		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
	}
}
