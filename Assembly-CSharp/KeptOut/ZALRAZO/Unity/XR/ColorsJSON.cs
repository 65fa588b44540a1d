/*
 * Loads, saves and looks up a palette of named colors stored as JSON, and maps English color names
 * to the French names the palette uses. The defaultFile property lazily reads colors.json, writes
 * an eleven-color French-named palette when the file is missing, and builds the English map. That
 * map is generated by reflection from the private ___ constants: the field name without its
 * underscores, lowercased, is the English key and the constant's value is the French name.
 * TryGetColor looks names up case-insensitively and falls back to the French translation of an
 * English name.
 */
using ZALRAZO.Utils.JSON;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class ColorsJSON
    {
        public const string __DEFAULT_FILE = "colors.json";

        #region to_englishColors
        private const string ___RED = "rouge";

        private const string ___PINK = "rose";

        private const string ___PURPLE = "violet";

        private const string ___BLUE = "bleu";

        private const string ___CYAN = "cyan";

		private const string ___GREEN = "vert";

		private const string ___YELLOW = "jaune";

		private const string ___ORANGE = "orange";

		private const string ___WHITE = "blanc";

		private const string ___BLACK = "noir";

		private const string ___GREY = "gris";

		/// <summary>
		/// English name to French name, filled by CreateENColors; each static user builds it on
		/// first need.
		/// </summary>
		private static Dictionary<string, string> _colorsEN;

        private static ColorsJSON _defaultFile;
        public static ColorsJSON defaultFile
        {
            get
            {
                if (_defaultFile == null)
                {
                    // When the file is missing, ReadJSON has already stored the new palette in
                    // _defaultFile; this assignment covers the case of an existing file.
                    _defaultFile = ReadJSON(__DEFAULT_FILE, true);
                    CreateENColors();
                }

                return _defaultFile;
            }
        }

        private static void CreateENColors()
        {
            // Only private static constants whose names contain three underscores are taken, so
            // the public __DEFAULT_FILE is excluded both by its visibility and by having only two.
            // Example: ___RED gives the key "red" and the value "rouge".
            List<System.Reflection.FieldInfo> colorFields = typeof(ColorsJSON)
                .GetFields(System.Reflection.BindingFlags.Static | 
                System.Reflection.BindingFlags.NonPublic | 
                System.Reflection.BindingFlags.FlattenHierarchy).
                Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.Name.Contains("___") 
                ).ToList();

            _colorsEN = new Dictionary<string, string>(colorFields.Count);
            for (int i = 0, j = colorFields.Count; i < j; i++)
            {
                _colorsEN.Add(colorFields[i].Name.Replace("___", "").ToLower(), colorFields[i].GetValue(null).ToString());
            }
        }

        #endregion

        public MonoColorStruct[] colors { get; private set; }

        public MonoColorStruct GetRandomColor()
        {
            // Unity's integer Random.Range excludes its upper bound, so every index from 0 to
            // Length - 1 can come up.
            return colors[Random.Range(0, colors.Length)];
        }

        public static string GetFrenchNameFromEnglish(string color)
        {
            // Builds _colorsEN on first use. An unknown name returns null.
            if (_colorsEN == null)
            {
                CreateENColors();
            }

            _colorsEN.TryGetValue(color, out string frenchColor);
            return frenchColor;
        }

        public void WriteJSON(string fileName)
        {
            JSONNode node = new JSONClass();

            JSONNode subNode = node["colors"].AsArray;
            for (int p = 0; p < colors.Length; p++)
            {
                JSONNode child = subNode["color"].AsObject;
                colors[p].WriteJSONNode(child);
            }

			File.WriteAllText(fileName, node.ToString(JSONFormat.PrettyPrint));
		}

        public bool TryGetColor(string name, out MonoColorStruct colorStruct)
        {
            bool found = false;
            colorStruct = MonoColorStruct.defaultColor;

            // Both sides are lowercased, and the loop does not stop at a hit, so with duplicate
            // names the last one wins.
            name = name.ToLower();
            for (int i = 0; i < colors.Length; i++)
            {
                if (colors[i].name.ToLower() == name)
                {
                    colorStruct = colors[i];
                    found = true;
                }
            }
            // Builds _colorsEN here if it does not exist yet.
            if (!found && _colorsEN == null)
            {
                CreateENColors();
            }
            // An English name is retried once under its French name: "Red" becomes "red", no
            // palette entry has that name, and the lookup is retried with "rouge". The inequality
            // test stops endless recursion for "cyan" and "orange", whose French and English names
            // are the same. A French name is never an English key, so the retry goes no deeper.
            if (!found && _colorsEN.ContainsKey(name) && _colorsEN[name] != name)
            {
                found = TryGetColor(_colorsEN[name], out colorStruct);
            }

            return found;
        }

        /// <summary>
        /// Keys are lowercase and matched case-sensitively, so "red" counts as English and "Red"
        /// does not.
        /// </summary>
        public static bool IsEnglishColor(string colorName)
        {
            if (string.IsNullOrEmpty(colorName))
            {
                Debug.LogError("Trying to parse a null color, this should not happen!");
                return false;
            }

            if (_colorsEN == null)
            {
                CreateENColors();
            }

            return _colorsEN.ContainsKey(colorName);
        }

		/// <summary>
		/// Returns the input unchanged when it is not a known English key.
		/// </summary>
		public static string GetFrenchColor(string colorName)
		{
			if (_colorsEN == null)
			{
				CreateENColors();
			}

            _colorsEN.TryGetValue(colorName, out string frenchColor);

            return string.IsNullOrEmpty(frenchColor) ? colorName : frenchColor;
		}

		/// <summary>
		/// Names are the French constants, so a new palette holds entries such as "rouge"; English
		/// lookups reach them through _colorsEN.
		/// </summary>
		private static ColorsJSON CreateDefault()
        {
            ColorsJSON colorJSON = new ColorsJSON
            {
                colors = new MonoColorStruct[] { new MonoColorStruct(___RED, new Color32(255, 64, 64, 255)), new MonoColorStruct(___PINK, new Color32(189, 74, 81, 255)), new MonoColorStruct(___PURPLE, new Color32(129, 74, 189, 255)), new MonoColorStruct(___BLUE, new Color32(78, 75, 255, 255)), new MonoColorStruct(___CYAN, new Color32(85, 153, 255, 255)), new MonoColorStruct(___GREEN, new Color32(92, 176, 74, 255)), new MonoColorStruct(___YELLOW, new Color32(255, 239, 118, 255)), new MonoColorStruct(___ORANGE, new Color32(255, 165, 0, 255)), new MonoColorStruct(___WHITE, Color.white), new MonoColorStruct(___BLACK, Color.black), new MonoColorStruct(___GREY, new Color32(152, 152, 152, 255)) }
            };
            return colorJSON;
        }

        /// <summary>
        /// A missing file yields either the default palette, also written to disk, or an empty
        /// palette; an existing file is parsed from its "colors" array. A read or parse failure is
        /// logged and the object is still returned, with a colors array that may be null or partly
        /// filled.
        /// </summary>
        public static ColorsJSON ReadJSON(string fileName, bool createNewIfNotExists = false)
        {
            ColorsJSON colorJSON;
            if (!File.Exists(fileName))
            {
                if (createNewIfNotExists)
                {
                    colorJSON = CreateDefault();
                    // Cached before the file is written, so the default palette is set even when
                    // this path is reached by calling ReadJSON directly rather than through
                    // defaultFile.
                    if (fileName == __DEFAULT_FILE)
                    {
                        _defaultFile = colorJSON;
                    }
                    colorJSON.WriteJSON(fileName);
                }
                else
                {
                    colorJSON = new ColorsJSON
                    {
                        colors = new MonoColorStruct[0]
                    };
                }
            }
            else
            {
                colorJSON = new ColorsJSON();

                try
                {
                    JSONNode nodes = JSONNode.Parse(File.ReadAllText(fileName))["colors"].AsArray;

                    colorJSON.colors = new MonoColorStruct[nodes.count];
                    for (int i = 0; i < colorJSON.colors.Length; i++)
                    {
                        colorJSON.colors[i] = MonoColorStruct.ReadJSONNode(nodes[i]);
                    }
                }
                catch(System.Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }

            }

            return colorJSON;
        }

        public static string ColorToHex(Color color)
        {
            // Each of the four channels, in Color's R, G, B, A index order, is scaled to 0–255,
            // truncated and written as two uppercase hex digits. Example: Color.white gives
            // "#FFFFFFFF", and a channel of 0.5 gives 127, "7F".
            StringBuilder colorHexBuilder = new StringBuilder("#", 10);

            for (int i = 0; i < 4; i++)
            {
                colorHexBuilder.Append(((byte)(color[i] * 255)).ToString("X2"));
            }

            return colorHexBuilder.ToString();
        }
    }
}
