using System.Collections.Generic;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Project object component that hold a material and handle the color change
    /// </summary>
    public interface IColorable : ITargetInteractive
    {
        /// <summary>
        /// Proxies share the same material with their copies
        /// </summary>
        bool isProxy { get; }

        /// <summary>
        /// Is the object responding to <see cref="ColorPickerInteractiveArguments"/> interactions
        /// </summary>
        bool colorableActive { get; set; }

        /// <summary>
        /// Apply the given color to the object's material at the given hash position
        /// </summary>
        /// <param name="materialHash"><see cref="ColorPickerCache.GetHashCode"/></param>
        /// <param name="colorStruct">The color to apply <see cref="ColorPickerCache.currentColor"/></param>
        void UpdateColor(int materialHash, MonoColorStruct colorStruct);

        /// <summary>
        /// A list of material that can be edited by the interactive color picker
        /// </summary>
        List<ColorPickerCache> cachedColorData { get; set; }

        /// <summary>
        /// Fills cachedColorData from the object's editable materials; ColorPickerCache.SetupCache
        /// is the shown helper that does this.
        /// </summary>
        void InitColors();
        /// <summary>
        /// Puts every cached material back to its default color; the shown code does not define
        /// what happens to unedited entries.
        /// </summary>
        void ResetColors();
    }
}
