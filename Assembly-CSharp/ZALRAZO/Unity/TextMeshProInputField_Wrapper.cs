using System;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity
{
    public class TextMeshProInputField_Wrapper : CoreMonoBehaviour, ITextMeshProInputField_Wrapper
    {
        private Image _textAreaImage;
        
        private TMP_InputField _instance;

        [SerializeField]
        [Required]
        private Transform _target;

        private TMP_InputField instance
        {
            get
            {
                if (_instance.IsComponentDestroyed())
                {
                    _instance = _target != null
                        ? _target.GetComponent<TMP_InputField>()
                        : transform.GetComponent<TMP_InputField>();

                    if (!_instance.IsComponentDestroyed())
                    {
                        _textAreaImage = _instance.textViewport.GetComponent<Image>();
                    }
                    else
                    {
                        Debug.LogErrorFormat(this, "Cannot get the text area image because the instance is null or the textViewport is null ({0})", transform);
                    }
                }

                return _instance;
            }
        }
        
#if UNITY_EDITOR
        // Setup
        private void OnValidate()
        {
            if (!EditorUtils.prefabStageActive)
            {
                if (_target == null)
                {
                    TMP_InputField child = transform.GetComponentInChildren<TMP_InputField>(true);
                    _target = child != null ? child.transform : transform;
                }
            }
        }
#endif
        
        public string text
        {
            get => instance.text;
            set => instance.text = value;
        }

        public bool interactable
        {
            get => instance.interactable;
            set
            {
                instance.interactable = value;
                if (!_textAreaImage.IsComponentDestroyed())
                {
                    _textAreaImage.color = !value ? instance.colors.disabledColor : instance.colors.normalColor;
                }
            }
        }

        public int contentType
        {
            get => (int) instance.contentType;
            set => instance.contentType = (TMP_InputField.ContentType) value;
        }

        public int caretPosition
        {
            get => instance.caretPosition;
            set => instance.caretPosition = value;
        }

        public bool multiLine => instance.multiLine;

        public int characterLimit
        {
            get => instance.characterLimit;
            set => instance.characterLimit = value;
        }

        public bool readOnly
        {
            get => instance.readOnly;
            set => instance.readOnly = value;
        }

        public void Select() => instance.Select();

        public void ActivateInputField() => instance.ActivateInputField();

        public void MoveTextEnd(bool shift) => instance.MoveTextEnd(shift);

        public void MoveTextStart(bool shift) => instance.MoveTextStart(shift);

        public UnityEngine.Events.UnityEvent<string> onValueChanged
        {
            get => instance.onValueChanged;
            set => instance.onValueChanged = (TMP_InputField.OnChangeEvent) value;
        }

        public UnityEngine.Events.UnityEvent<string> onEndEdit
        {
            get => instance.onEndEdit;
            set => instance.onEndEdit = (TMP_InputField.SubmitEvent) value;
        }

        public UnityEngine.Events.UnityEvent<string> onSubmit
        {
            get => instance.onSubmit;
            set => instance.onSubmit = (TMP_InputField.SubmitEvent) value;
        }

        public UnityEngine.Events.UnityEvent<string> onSelect
        {
            get => instance.onSelect;
            set => instance.onSelect = (TMP_InputField.SelectionEvent) value;
        }

        public UnityEngine.Events.UnityEvent<string> onDeselect
        {
            get => instance.onDeselect;
            set => instance.onDeselect = (TMP_InputField.SelectionEvent) value;
        }

        public Func<string, int, char, char> onValidateInput
        {
            get => instance.onValidateInput != null
                ? instance.onValidateInput.Invoke
                : (Func<string, int, char, char>) null;
            set
            {
                try
                {
                    instance.onValidateInput = value != null
                        ? new TMP_InputField.OnValidateInput(value.Invoke)
                        : (TMP_InputField.OnValidateInput) null;
                }
                catch (ArgumentException ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        public void ForceLabelUpdate() => instance.ForceLabelUpdate();

        public void SetTextWithoutNotify(string input) => instance.SetTextWithoutNotify(input);

        public ITextMeshProUGUI_Wrapper placeholder => instance.placeholder.GetComponent<ITextMeshProUGUI_Wrapper>();

        public Tweener DOText(string endValue, float duration, bool richTextEnabled = true,
            ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return DOTween.To(() => instance.text, delegate (string x) { instance.text = x; }, endValue,
                    duration)
                .SetOptions(richTextEnabled, scrambleMode, scrambleChars)
                .SetTarget(instance);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (instance != null)
            {
                instance.OnPointerClick(eventData);
            }
        }

        public void SetColorBlock(ColorBlock colorBlock)
        {
            if (instance != null)
            {
                instance.colors = colorBlock;
            }
        }

        public void SetPlaceHolderColor(Color placeholderColor)
        {
            if (instance != null)
                instance.placeholder.color = placeholderColor;
        }

        public void SetTextColor(Color textColor)
        {
            if (instance != null)
                instance.textComponent.color = textColor;
        }
    }
}
