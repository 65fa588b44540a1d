/*
 * Wraps a TextMeshPro input field behind an IGameObject interface. It exposes the field's text,
 * caret, character limit, read-only flag and editing events, along with calls to focus it, move
 * the caret, refresh the label and set its colors.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Intended to wrap TMProInputField
    /// </summary>
    public interface ITextMeshProInputField_Wrapper : IGameObject
    {
        #region Properties
        string text { get; set; }
        bool interactable { get; set; }
        /// <summary>
        /// The content type is an int rather than an enum, so callers pass the wrapped field's
        /// content-type value as a number.
        /// </summary>
        int contentType { get; set; }
        int caretPosition { get; set; }
        bool multiLine { get; }
        int characterLimit { get; set; }
        bool readOnly { get; set; }
        UnityEvent<string> onValueChanged { get; set; }
        UnityEvent<string> onEndEdit { get; set; }
        UnityEvent<string> onSubmit { get; set; }
        UnityEvent<string> onSelect { get; set; }
        UnityEvent<string> onDeselect { get; set; }
        ITextMeshProUGUI_Wrapper placeholder { get; }
        /// <summary>
        /// Validation hook that receives the current text, the insertion index and the typed
        /// character, and returns the character to insert.
        /// </summary>
        Func<string, int, char, char> onValidateInput { get; set; }
        #endregion

        #region Methods
        void Select();
        void ActivateInputField();
        void MoveTextEnd(bool shift);
        void MoveTextStart(bool shift);
        void ForceLabelUpdate();
        void SetTextWithoutNotify(string input);
        void OnPointerClick(PointerEventData ped);
        void SetColorBlock(ColorBlock colorBlock);
        void SetPlaceHolderColor(Color placeholderColor);
        void SetTextColor(Color textColor);
        #endregion
    }
}
