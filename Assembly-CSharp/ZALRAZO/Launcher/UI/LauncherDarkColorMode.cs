/*
 * Applies a dark color scheme to the TextMeshPro input field and dropdown wrappers under the
 * launcher root, as one step of the launcher's async initialization. AsyncInit waits one frame,
 * then pushes the serialized color blocks and text colors into every input field and every
 * dropdown it finds, and finally sets asyncInitDone to mark the step as finished.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherDarkColorMode : SimpleAsyncInitable
    {
        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_DARKMODE;

        /// <summary>
        /// These initializers are only defaults: values serialized on the component in the scene or
        /// prefab replace them.
        /// </summary>
        [SerializeField]
        [Header("Input field")]
        private ColorBlock _inputFieldColors = new ColorBlock()
        {
            normalColor = new Color(0.08f, 0.08f, 0.08f, 1),
            highlightedColor = new Color(0.42f, 0.41f, 0.3f, 1f),
            pressedColor = new Color(0.3f, 0.42f, 0.3f, 1f),
            selectedColor = new Color(0.3f, 0.42f, 0.3f, 1f),
            disabledColor = new Color(0.65f, 0.65f, 0.65f, 1f),
            colorMultiplier = 1,
        };

        /// <summary>
        /// Dropdowns reuse this text color too, since they have no text color field of their own.
        /// </summary>
        [SerializeField] private Color _inputFieldTextColor = Color.white;
        [SerializeField] private Color _inputFieldPlaceholderColor = new Color(0.75f, 0.75f, 0.75f, 1);

        [SerializeField]
        [Header("Dropdown")]
        private ColorBlock _dropdownColors = new ColorBlock()
        {
            normalColor = new Color(0.08f, 0.08f, 0.08f, 1),
            highlightedColor = new Color(0.42f, 0.41f, 0.3f, 1f),
            pressedColor = new Color(0.3f, 0.42f, 0.3f, 1f),
            selectedColor = new Color(0.3f, 0.42f, 0.3f, 1f),
            disabledColor = new Color(0.55f, 0.55f, 0.55f, 1f),
            colorMultiplier = 1,
        };

        public override IEnumerator AsyncInit()
        {
            // Yielding null first defers the search to the next frame of the coroutine.
            yield return null;

            // Passing true includes inactive children, so fields in hidden panels are themed as
            // well. Fields added under the root after this single pass keep their own colors.
            ITextMeshProInputField_Wrapper[] inputFields = LauncherRoot.instance.gameObject.GetComponentsInChildren<ITextMeshProInputField_Wrapper>(true);
            for (int i = 0; i < inputFields.Length; i++)
            {
                inputFields[i].SetColorBlock(_inputFieldColors);
                inputFields[i].SetPlaceHolderColor(_inputFieldPlaceholderColor);
                inputFields[i].SetTextColor(_inputFieldTextColor);
            }

            ITextMeshProDropdown_Wrapper[] dropdowns = LauncherRoot.instance.gameObject.GetComponentsInChildren<ITextMeshProDropdown_Wrapper>(true);
            for (int i = 0; i < dropdowns.Length; i++)
            {
                dropdowns[i].SetColorBlock(_dropdownColors);
                dropdowns[i].SetTextColor(_inputFieldTextColor);
            }

            // The flag is set only after both loops, so the step reports completion only once
            // every wrapper has been recolored.
            asyncInitDone = true;
            yield break;
        }


    }
}
