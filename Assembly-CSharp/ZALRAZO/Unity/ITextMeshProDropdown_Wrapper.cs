using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Intended to wrap TMProDropdown
    /// Should only be used when TMProDrop usage is necessary and DropdownFix usage is not feasible, like for example custom Inspector usages.
    /// </summary>
    public interface ITextMeshProDropdown_Wrapper : IGameObject
    {
        #region Properties
        /// <summary>
        /// Uses Unity UI Dropdown.OptionData, so implementations must convert to and from the
        /// wrapped dropdown's own option type.
        /// </summary>
        List<Dropdown.OptionData> options { get; set; }
        /// <summary>
        /// Index into options; with multiSelect set, the meaning of this value depends on the
        /// implementation.
        /// </summary>
        int value { get; set; }
        bool interactable { get; set; }
        bool multiSelect { get; set; }
        UnityEvent<int> onValueChanged { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Use this instead of the value setter when a listener on onValueChanged must not fire,
        /// for example when restoring state.
        /// </summary>
        void SetValueWithoutNotify(int input);
        void ClearOptions();
        /// <summary>
        /// Appends to the existing options; call ClearOptions first to replace them.
        /// </summary>
        void AddOptions(List<string> values);
        void SetColorBlock(ColorBlock colorBlock);
        void SetTextColor(Color textColor);
        #endregion
    }
}
