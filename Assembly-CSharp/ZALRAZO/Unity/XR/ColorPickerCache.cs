/*
 * Tracks one material's color state for a color picker: the color it started with, the color last
 * picked, and whether any pick was made, all keyed by an integer hash. Callers build it from a
 * material and may call DuplicateMaterial before editing so color writes land on a private copy.
 * They then push picks through UpdateCurrentColor, or mirror another cache with CopyData.
 * Equality, hashing and comparison against a bare int all go through hash alone, so two caches
 * with the same hash count as the same entry even if their materials differ.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class ColorPickerCache : IEquatable<int>
    {
        #region Constants

        public const string EDITABLE_STRING = "_editable";
        public const int COLOR_PICKER_CACHE_SAVE_VERSION = 1;

        #endregion

        #region Properties

        public int hash { get; private set; }

        public bool hasBeenEdited
        {
            get;
            set;
        }

        public MonoColorStruct defaultColor
        {
            get; 
            set;
        }

        public MonoColorStruct currentColor { get; set; }

        public Material material { get; set; }

        #endregion

        #region Constructor

        public ColorPickerCache(Material material, int hash)
        {
            this.hash = hash;
            hasBeenEdited = false;
            this.material = material;
            // A null material yields a white default with empty names, so currentColor never
            // starts at the struct's zero value.
            defaultColor = material != null ? new MonoColorStruct(string.Empty, material.color, material.name) : new MonoColorStruct(string.Empty, Color.white, string.Empty);
            currentColor = defaultColor;
        }

        #endregion

        #region Public Methods

        public void UpdateCurrentColor(MonoColorStruct newColor, bool applyToMaterial = false)
        {
            // Set before the comparison, so even a pick equal to the current one flags the cache
            // as edited.
            hasBeenEdited = true;
            // MonoColorStruct equality compares only name and materialName, so a newColor that
            // differs just in color counts as unchanged and is neither stored nor applied.
            if (currentColor != newColor)
            {
                currentColor = newColor;
                if (applyToMaterial && material != null)
                {
                    material.color = currentColor.color;
                }
            }
        }

        public void DuplicateMaterial()
        {
            if (material != null)
            {
                // Later color writes reach this copy, not the material passed to the constructor.
                material = new Material(material);
            }
        }

        public void CopyData(ColorPickerCache source)
        {
            // Takes the colors and the edit flag from source but keeps this cache's own hash and
            // material; a null source throws here.
            defaultColor = source.defaultColor;
            currentColor = source.currentColor;
            hasBeenEdited = source.hasBeenEdited;

            if (material != null)
            {
                material.color = currentColor.color;
            }
        }

        #endregion

        #region Overrides & Interface Implementations

        public override int GetHashCode()
        {
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            var other = obj as ColorPickerCache;
            return (object)other != null && hash == other.hash;
        }

        public bool Equals(int other)
        {
            return hash == other;
        }

        public static bool operator ==(ColorPickerCache lhs, ColorPickerCache rhs)
        {
            // The object casts keep this operator from calling itself; two nulls compare equal,
            // and exactly one null never does.
            return (object)lhs == (object)rhs ||
                   ((object)lhs != null && (object)rhs != null) && lhs.hash == rhs.hash;
        }

        public static bool operator !=(ColorPickerCache lhs, ColorPickerCache rhs)
        {
            return !(lhs == rhs);
        }

        #endregion
    }
}
