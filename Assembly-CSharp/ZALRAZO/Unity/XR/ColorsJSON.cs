/*
 * Loads a named color palette from a JSON file, and if the file is missing can build and write a
 * default eleven-color palette instead. It also translates English color names to the French names
 * that palette uses. defaultFile reads the palette lazily on first access. The English-to-French
 * map is built by reflection from the private constants: each constant's lowercased name without
 * underscores maps to its value. Both the default palette and that map live in static fields
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class ColorsJSON
	{
		#region Consts

		/// <summary>
		/// This constant is excluded from the translation map by name in CreateENColors.
		/// </summary>
		private const string __DEFAULT_FILE = "colors.json";
		
		/// <summary>
		/// Each constant's name supplies an English key, while its value is both the French name
		/// and the palette entry name in CreateDefault.
		/// </summary>
		private const string __RED = "rouge";
		private const string __PINK = "rose";
		private const string __PURPLE = "violet";
		private const string __BLUE = "bleu";
		private const string __CYAN = "cyan";
		private const string __GREEN = "vert";
		private const string __YELLOW = "jaune";
		private const string __ORANGE = "orange";
		private const string __WHITE = "blanc";
		private const string __BLACK = "noir";
		private const string __GREY = "gris";

		#endregion

		#region Properties

		/// <summary>
		/// Lowercase English key to French name, for example "red" to "rouge". It is built by
		/// whichever member first finds it null.
		/// </summary>
		static Dictionary<string, string> _colorsEN;
		static ColorsJSON _defaultFile;

		public static ColorsJSON defaultFile
		{
			get
			{
				if (_defaultFile == null)
				{
					string fileName;
					// On Android and WebGL the file sits under the application data folder.
					// Elsewhere the bare name is resolved against the current directory.
					if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
					{
						fileName = PathEx.CombineAndNormalize(XREnvironment.loadedSettings.applicationDataFolder, __DEFAULT_FILE);
					}
					else
					{
						fileName = __DEFAULT_FILE;
					}

					// ReadJSON may already have stored this object as the default, and assigning
					// it again here is harmless.
					_defaultFile = ReadJSON(fileName, true);
					
					CreateENColors();
				}
				return _defaultFile;
			}
		}

		static void CreateENColors()
		{
			// Keeps only literal fields whose names contain "__", minus the file name, which
			// leaves the eleven color constants. For example, "__GREY" becomes the key "grey" with
			// value "gris".
			var fieldsToEvaluate = typeof(ColorsJSON).GetFields(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(fi => fi.IsLiteral && !fi.IsInitOnly && fi.Name.Contains("__") && fi.Name != nameof(__DEFAULT_FILE)).ToList();
			_colorsEN = new Dictionary<string, string>(fieldsToEvaluate.Count);
			for (int i = 0; i < fieldsToEvaluate.Count; i++)
			{
				_colorsEN.Add(fieldsToEvaluate[i].Name.Replace("__", "").ToLower(), fieldsToEvaluate[i].GetValue(null).ToString());
			}
		}

		public MonoColorStruct GetRandomColor()
		{
			// Random.Range with integer bounds excludes the maximum, so any index can be picked.
			// With an empty palette it returns 0 and the indexing throws.
			return colors[UnityEngine.Random.Range(0, colors.Length)];
		}

		public static string GetFrenchNameFromEnglish(string color)
		{
			if (_colorsEN == null)
				CreateENColors();

			// Keys are lowercase, so this lookup is case-sensitive and returns null for an unknown
			// name.
			_colorsEN.TryGetValue(color, out string frenchColor);
			return frenchColor;
		}

		public MonoColorStruct[] colors
		{
			get;
			private set;
		}
		
		#endregion
		
		#region Methods

		public void WriteJSON(string fileName)
		{
			JSONNode node = new JSONClass();

			JSONNode colorNode = node["colors"].AsArray;
			for (int i = 0; i < colors.Length; i++)
			{
				JSONNode colorEntry = colorNode["color"].AsObject;
				colors[i].WriteJSONNode(colorEntry);
			}
            
			File.WriteAllText(fileName, node.ToString(JSONFormat.prettyPrint));
		}

		public bool TryGetColor(string name, out MonoColorStruct colorStruct)
		{
			bool exists = false;
			colorStruct = MonoColorStruct.defaultColor;

			name = name.ToLower();

			for (int i = 0; i < colors.Length; i++)
			{
				// The loop does not break, so if names repeat, the last match wins. For example,
				// "Red" finds no palette entry, so the lookup retries with "rouge".
				if (colors[i].name.ToLower() == name)
				{
					colorStruct = colors[i];
					exists = true;
				}
			}

			if (_colorsEN == null)
				CreateENColors();

			if (!exists && _colorsEN.ContainsKey(name) && _colorsEN[name] != name)
			{
				// The second call is made only when the French name differs from the English one,
				// so the recursion stops after one level.
				exists = TryGetColor(_colorsEN[name], out colorStruct);
			}
			
			return exists;
		}

		/// <summary>
		/// The key check is case-sensitive against lowercase keys, so "Red" returns false while
		/// "red" returns true.
		/// </summary>
		public static bool IsEnglishColor(string colorName)
		{
			if (string.IsNullOrEmpty(colorName))
			{
				Debug.LogError("Trying to parse a null color, this should not happen!");
				return false;
			}

			if (_colorsEN == null)
				CreateENColors();

			return _colorsEN.ContainsKey(colorName);
		}

		public static string GetFrenchColor(string colorName)
		{
			if (_colorsEN == null)
				CreateENColors();

			_colorsEN.TryGetValue(colorName, out string french);
			// An unknown name passes through unchanged, for example "magenta" stays "magenta".
			if (string.IsNullOrEmpty(french))
				french = colorName;
			return french;
		}

		private static ColorsJSON CreateDefault()
		{
			ColorsJSON colorJSON = new ColorsJSON();
			// Palette names are the French constant values, so English lookups rely on the
			// translation map.
			colorJSON.colors = new[]
			{
				new MonoColorStruct(__RED, new Color32(255, 64, 64, 255), ""),
				new MonoColorStruct(__PINK, new Color32(189, 74, 81, 255), ""),
				new MonoColorStruct(__PURPLE, new Color32(129, 74, 189, 255), ""),
				new MonoColorStruct(__BLUE, new Color32(78, 75, 255, 255), ""),
				new MonoColorStruct(__CYAN, new Color32(85, 153, 255, 255), ""),
				new MonoColorStruct(__GREEN, new Color32(92, 176, 74, 255), ""),
				new MonoColorStruct(__YELLOW, new Color32(255, 239, 118, 255), ""),
				new MonoColorStruct(__ORANGE, new Color32(255, 165, 0, 255), ""),
				new MonoColorStruct(__WHITE, Color.white, ""),
				new MonoColorStruct(__BLACK, Color.black, ""),
				new MonoColorStruct(__GREY, new Color32(152, 152, 152, 255), ""),
			};

			return colorJSON;
		}

		/// <summary>
		/// There are three outcomes: an existing file is parsed, a missing file with creation
		/// enabled gets the default palette written to disk, and otherwise an empty palette is
		/// returned without writing anything.
		/// </summary>
		public static ColorsJSON ReadJSON(string fileName, bool createNewIfNotExists = false)
		{
			ColorsJSON colorJSON;

			if (!File.Exists(fileName))
			{
				if (createNewIfNotExists)
				{
					colorJSON = CreateDefault();
					
					string defaultFilePath = __DEFAULT_FILE;
					if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
						defaultFilePath = Path.Combine(XREnvironment.loadedSettings.applicationDataFolder, __DEFAULT_FILE);
					
					// Only the default path registers the new palette as the shared default.
					if (fileName == defaultFilePath)
						_defaultFile = colorJSON;
					
					colorJSON.WriteJSON(fileName);
				}
				else
				{
					colorJSON = new ColorsJSON()
					{
						colors = Array.Empty<MonoColorStruct>()
					};
				}
			}
			else
			{
				colorJSON = new ColorsJSON();
				try
				{
					if (File.Exists(fileName))
					{
						var jsonString = File.ReadAllText(fileName);
						// The file must have a top-level "colors" array. On any exception the
						// error is logged and the object is still returned, with colors null if
						// the failure happened before the array was allocated.
						var colorsJSON = JSONNode.Parse(jsonString)["colors"].AsArray;
						colorJSON.colors = new MonoColorStruct[colorsJSON.count];
						for (int i = 0; i < colorJSON.colors.Length; i++)
						{
							colorJSON.colors[i] = colorsJSON[i].ReadJSONNode();
						}
					}
					else
					{
						Debug.LogErrorFormat("Cannot find the file {0}", fileName);
					}
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}	
			}								

			return colorJSON;
		}

		/// <summary>
		/// Components are written in RGBA order, each scaled by 255 and truncated. For example,
		/// Color(1, 0.5, 0, 1) gives 255, 127, 0, 255 and so "#FF7F00FF".
		/// </summary>
		public static string ColorToHex(Color color)
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder("#", 10);
			for (int i = 0; i < 4; i++)
			{
				s.Append(((byte) (color[i] * 255)).ToString("X2"));
			}
			return s.ToString();
		}
		
		#endregion
	}
}
