// Stand-in for TextMesh Pro's TMP_InputField: holds its text, fires onValueChanged/onEndEdit/onSubmit/onSelect/onDeselect like TMP; no keyboard editing.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		[SerializeField] protected RectTransform m_TextViewport;
		[SerializeField] protected TMP_Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private LineType m_LineType = LineType.SingleLine;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
		[SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
		[SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
		private int m_CaretPosition;
		private bool m_AllowInput;

		public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
		public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
		public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
		public ContentType contentType { get; set; }
		public LineType lineType { get => m_LineType; set => m_LineType = value; }
		public bool multiLine => m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit;
		public bool readOnly { get; set; }
		public bool isFocused => m_AllowInput;
		public int characterLimit
		{
			get => m_CharacterLimit;
			set { m_CharacterLimit = Math.Max(0, value); if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit); }
		}
		public int caretPosition { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
		public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
		public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
		public OnValidateInput onValidateInput { get; set; }
		public string text { get => m_Text; set => SetText(value); }

		protected TMP_InputField() { }

		public void SetTextWithoutNotify(string input) { SetText(input, false); }

		protected virtual void SetText(string value, bool sendCallback = true)
		{
			value = value ?? string.Empty;
			if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
			if (m_Text == value) return;
			m_Text = value;
			if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_Text.Length;
			ForceLabelUpdate();
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}

		public void ForceLabelUpdate()
		{
			if (m_TextComponent != null) m_TextComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}

		/// <summary>
		/// shift is ignored, so no selection is made; in TMP_InputField a true shift extends the
		/// selection to the end.
		/// </summary>
		public void MoveTextEnd(bool shift) { m_CaretPosition = m_Text.Length; }
		/// <summary>
		/// shift is ignored here as well.
		/// </summary>
		public void MoveTextStart(bool shift) { m_CaretPosition = 0; }
		public void ActivateInputField() { if (IsActive() && IsInteractable()) m_AllowInput = true; }

		public void DeactivateInputField()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); m_OnSelect.Invoke(m_Text); ActivateInputField(); }
		public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); m_OnDeselect.Invoke(m_Text); }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			// Only focuses the field; TMP_InputField also moves the caret to the clicked
			// character.
			ActivateInputField();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (m_AllowInput) { m_OnSubmit.Invoke(m_Text); DeactivateInputField(); }
			else ActivateInputField();
		}
	}
}
