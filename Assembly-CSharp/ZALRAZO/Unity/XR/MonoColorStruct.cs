/*
 * Describes a named color preset that can be tied to a material name, and serves as the color
 * value held by the picker cache. Its identity is the pair of name and materialName: the hash,
 * Equals and the == operators all ignore color. Two entries with different colors but the same
 * names are therefore interchangeable in comparisons and as keys.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public struct MonoColorStruct : IEquatable<MonoColorStruct>
    {
        #region Constants

        public const int VERSION = 1;

        #endregion

        #region Public Fields

        public Color color;
        public string name;

        [HideInInspector] public string materialName;
        #endregion

        #region MonoColorStructs

        /// <summary>
        /// Each access builds a new value; resetColor and defaultColor are both transparent black
        /// and differ only in name.
        /// </summary>
        public static MonoColorStruct resetColor => new MonoColorStruct("RESET", new Color(0f, 0f, 0f, 0f), string.Empty);

        public static MonoColorStruct defaultColor => new MonoColorStruct("DEFAULT", new Color(0f, 0f, 0f, 0f), string.Empty);

        #endregion

        #region Constructor

        public MonoColorStruct(string name, Color color, string materialName = "")
        {
            this.name = name;
            this.color = color;
            this.materialName = materialName;
        }

        /// <summary>
        /// Copies name and color from another entry but replaces its material name.
        /// </summary>
        public MonoColorStruct(MonoColorStruct monoColorStruct, string materialName)
        {
            name = monoColorStruct.name;
            color = monoColorStruct.color;
            this.materialName = materialName;
        }

        #endregion

        #region Overrides & Interface Implementations

        public override int GetHashCode()
        {
            // Example: with both strings null the result is (17*23 + 0)*23 + 0 = 8993; color never
            // enters the hash.
            return ((17 * 23) + (name?.GetHashCode() ?? 0)) * 23 + (materialName?.GetHashCode() ?? 0);
        }

        public override bool Equals(object obj)
        {
            // The type check lets only a boxed MonoColorStruct reach the unboxing cast below.
            if (obj == null || GetType() != obj.GetType()) return false;

            var monoColorStruct = (MonoColorStruct) obj;

            return monoColorStruct.name == name && monoColorStruct.materialName == materialName;
        }

        public bool Equals(MonoColorStruct mcs)
        {
            return mcs.name == name && mcs.materialName == materialName;
        }

        public static bool operator ==(MonoColorStruct c1, MonoColorStruct c2)
        {
            return c1.Equals(c2);
        }

        public static bool operator !=(MonoColorStruct c1, MonoColorStruct c2)
        {
            return !c1.Equals(c2);
        }

        #endregion
    }
}
