/*
 * Defines the named color value used by the color picker, and a small record that pairs a hash
 * with a color. MonoColorStruct carries a color, a palette name and the material it belongs to.
 * Its equality and hash use only the two names, so values are told apart by name rather than by
 * color. It writes itself to JSON with a version number, and reading restores only the name and
 * the color.
 */
using UnityEngine;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	[System.Serializable]
	public struct MonoColorStruct : System.IEquatable<MonoColorStruct>
	{
		public Color color;
		public string name;

		[HideInInspector]
		public string materialName;

		internal const int __VERSION = 1;

		/// <summary>
		/// resetColor and defaultColor are both fully transparent black and differ only by name,
		/// which is what equality compares.
		/// </summary>
		public static MonoColorStruct resetColor
		{
			get
			{
				return new MonoColorStruct("RESET", new Color(0, 0, 0, 0), "");
			}
		}

		public static MonoColorStruct defaultColor
		{
			get
			{
				return new MonoColorStruct("DEFAULT", new Color(0, 0, 0, 0), "");
			}
		}

		public MonoColorStruct(string name, Color color, string materialName = "")
		{
			this.name = name;
			this.color = color;
			this.materialName = materialName;
		}

		public MonoColorStruct(MonoColorStruct monoColorStruct, string materialName)
		{
			name = monoColorStruct.name;
			color = monoColorStruct.color;
			this.materialName = materialName;
		}

        #region Json
        public void WriteJSONNode(JSONNode parent)
		{
			// materialName is not written, so a struct read back has a null materialName and
			// compares unequal to one whose materialName is an empty string.
			parent["version"].AsInt = __VERSION;
			parent["name"] = name;
			parent["color"].AsObject.WriteColor(color);
		}

		public static MonoColorStruct ReadJSONNode(JSONNode parent)
		{
			MonoColorStruct mcs = new MonoColorStruct();
			mcs.name = parent["name"];
			mcs.color = parent["color"].ReadColor();

			return mcs;
		}
		#endregion

        public override int GetHashCode()
        {
			const int hashSeed = 23;
			int hash = 17;
			// A null name or materialName, which happens with the parameterless constructor and
			// after ReadJSONNode, hashes as zero. Color is left out of the hash because Equals
			// ignores it.
			hash = (hash * hashSeed) + (name != null ? name.GetHashCode() : 0);
			hash = (hash * hashSeed) + (materialName != null ? materialName.GetHashCode() : 0);
			return hash;
        }

        public override bool Equals(object obj)
        {
			// The exact type check rejects anything but a boxed MonoColorStruct before the
			// unboxing cast.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			MonoColorStruct c = (MonoColorStruct)obj;
			return c.name == name && c.materialName == materialName;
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
	}

	[System.Serializable]
	public class ColorPickerSaveState
	{
		public int hash { get; set; }

		public Color color { get; set; }

		public ColorPickerSaveState()
		{

		}
	}
}
