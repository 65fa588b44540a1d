using ZALRAZO.Core.Unity.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// An interactive target whose material colours can be changed from the colour picker and later
    /// reset.
    /// </summary>
    public interface IColorable : ITargetInteractive, IUserTarget, IGameObject, IActivable
    {
        bool isProxy { get; }

        bool colorableActive { get; set; }

        /// <summary>
        /// Set active the current elements materials and apply it
        /// with the color picker.
        /// </summary>
        void UpdateColor(int materialHash, MonoColorStruct colorStruct);

        /// <summary>
        /// Cache the current colors from materials.
        /// </summary>
        List<ColorPickerCache> cachedColorData { get; set; }

        /// <summary>
        /// InitColors fills the colour cache from the materials, and ResetColors puts those colours
        /// back.
        /// </summary>
        void InitColors();
        void ResetColors();
    }
}
