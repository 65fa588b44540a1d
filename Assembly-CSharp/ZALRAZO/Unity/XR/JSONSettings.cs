/*
 * Moves property values between a type and a JSON tree in two layouts. The compact layout is a
 * "properties" array of entries holding a name, a type name and a value, or type names plus a
 * "values" array for dictionaries and collections. The pretty layout keys each property by its
 * name and stores typed JSON values. LoadFromJSON chooses the layout by the presence of
 * "properties" and routes each entry to the dictionary, collection or scalar parser, all of which
 * convert text through ParseStringToObject. Failures are logged per entry, and loading continues.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Utils;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// Reflection-based load and save of the public and non-public properties of a type. Loading reads
    /// and writes values through a null target, so only static properties can be loaded.
    /// </summary>
    public static class JSONSettings {
        public static void LoadFromJSON(JSONNode node, Type typeToLoad) {
            // Properties are matched by exact, case-sensitive name; if several share a name the
            // first match wins, and JSON entries with no matching property are ignored.
            PropertyInfo[] propertyInfos = typeToLoad.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

            // Compact layout: each element names its property and carries the saved type name,
            // which drives scalar parsing instead of the property's own type.
            if (node.HasChild("properties")) {
                JSONNode properties = node["properties"].AsArray;
                for (int i = 0; i < properties.count; i++) {
                    try {
                        JSONNode prop = properties[i].AsObject;
                        string name = prop["name"];
                        string type = prop["type"];

                        PropertyInfo propertyInfo =
                            propertyInfos.FirstOrDefault(x => x.Name == name);
                        if (propertyInfo != null) {
                            if (TypeUtils.IsTypeDictionary(propertyInfo.PropertyType)) {
                                ParseDictionary(propertyInfo, prop);
                            }
                            else if (TypeUtils.IsTypeCollection(propertyInfo.PropertyType)) {
                                ParseCollection(propertyInfo, prop);
                            }
                            else {
                                ParseValue(prop["value"], type, propertyInfo);
                            }
                        }
                    }
                    catch (Exception e) {
                        // A bad entry is logged and skipped, so the remaining properties still
                        // load.
                        Debug.LogException(e);
                    }
                }
            }
            else {
                // Pretty layout: each child key is a property name, and the parse type comes from
                // the property itself.
                foreach (JSONNode nodeValue in node.childs) {
                    try {
                        string name = node.Key(nodeValue);
                        PropertyInfo propertyInfo =
                            propertyInfos.FirstOrDefault(x => x.Name == name);

                        if (propertyInfo != null) {
                            if (TypeUtils.IsTypeDictionary(propertyInfo.PropertyType)) {
                                ParseDictionary(propertyInfo, nodeValue);
                            }
                            else if (TypeUtils.IsTypeCollection(propertyInfo.PropertyType)) {
                                ParseCollection(propertyInfo, nodeValue);
                            }
                            else {
                                ParseValue(nodeValue.value, propertyInfo.PropertyType.Name, propertyInfo);
                            }
                        }
                    }
                    catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the JSON entries into the dictionary the property already holds: keys absent from
        /// the JSON stay, and keys already present are overwritten.
        /// </summary>
        private static void ParseDictionary(PropertyInfo propertyInfo, JSONNode node) {
            Type type = propertyInfo.PropertyType;

            string keyTypeName;
            string valueTypeName;
            // Compact saves record keyType and valueType, but pretty saves do not, so the property
            // type's generic arguments are used instead, for example Int32 and Single for a
            // Dictionary<int, float>.
            if (node.HasChild("keyType")) {
                keyTypeName = node["keyType"];
                valueTypeName = node["valueType"];
            }
            else {
                keyTypeName = type.GetGenericArguments()[0].Name;
                valueTypeName = type.GetGenericArguments()[1].Name;
            }

            // Convert.ChangeType returns the same instance when the object's runtime type is
            // exactly the property type, so the edits below land in the live dictionary. Otherwise
            // it throws, and the whole property is logged by the caller.
            IDictionary dictionary = Convert.ChangeType(propertyInfo.GetValue(null), type) as IDictionary;
            JSONNode nodeValues = node["values"].AsArray;

            for (int i = 0; i < nodeValues.count; i++) {
                try {
                    JSONClass nodeValue = nodeValues[i].AsObject;
                    object key = ParseStringToObject(nodeValue["key"].value, keyTypeName);
                    object value = ParseStringToObject(nodeValue["value"].value, valueTypeName);

                    // Entries whose key or value type is not a TypeCode name parse to null and are
                    // dropped; a repeated key keeps its last value.
                    if (key != null && value != null) {
                        if (!dictionary.Contains(key)) {
                            dictionary.Add(key, value);
                        }
                        else {
                            dictionary[key] = value;
                        }
                    }
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Arrays implement IList, so an array property keeps its existing instance and length and
        /// is filled by index. A list is cleared and refilled with Add. Any other collection type
        /// gets a new array sized to the JSON, which is assigned back at the end.
        /// </summary>
        private static void ParseCollection(PropertyInfo propertyInfo, JSONNode node) {
            Type type = propertyInfo.PropertyType;

            Type valueType;
            if (type.IsArray)
                valueType = type.GetElementType();
            else
                valueType = type.GetGenericArguments()[0];

            object objectValues = propertyInfo.GetValue(null);
            JSONNode nodeValues = node["values"].AsArray;

            if (!typeof(IList).IsAssignableFrom(type)) {
                objectValues = Array.CreateInstance(valueType, nodeValues.count);
            }
            else if (!type.IsArray) {
                ((IList)objectValues).Clear();
            }

            for (int i = 0; i < nodeValues.count; i++) {
                try {
                    string v = nodeValues[i].AsObject["value"].value;
                    object value = ParseStringToObject(v, valueType.Name);

                    // A null parse leaves that array slot at its default, but for a list the item
                    // is simply missing, so later items move up one index.
                    if (value != null) {
                        if (objectValues is Array) {
                            ((Array)objectValues).SetValue(value, i);
                        }
                        else {
                            ((IList)objectValues).Add(value);
                        }
                    }
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            if (!typeof(IList).IsAssignableFrom(type)) {
                propertyInfo.SetValue(null, objectValues);
            }
        }

        /// <summary>
        /// Assigns through the property's setter, so any side effects or change events in that
        /// setter run during loading.
        /// </summary>
        private static void ParseValue(string value, string type, PropertyInfo propertyInfo) {
            object objValue = ParseStringToObject(value, type);
            if (objValue != null) {
                propertyInfo.SetValue(null, objValue);
            }
        }

        /// <summary>
        /// Type names are matched case-insensitively against TypeCode names, so "Single", "Int32",
        /// "Boolean" and "String" parse, while other struct, class and enum names return null. For
        /// example, "0.75" with "Single" yields 0.75f. Convert.ChangeType with a TypeCode parses
        /// using the current culture.
        /// </summary>
        private static object ParseStringToObject(string value, string type) {
            object result = null;

            TypeCode typeCode;
            if (Enum.TryParse(type, true, out typeCode)) {
                if (typeCode != TypeCode.Empty && typeCode != TypeCode.Object && typeCode != TypeCode.DBNull) {
                    result = Convert.ChangeType(value, typeCode);
                }
            }

            return result;
        }

		/// <summary>
		/// objectToSave may be null when only static properties are read. Compact output records
		/// type names and ToString text. Pretty output writes typed values under property names
		/// without type names, which leaves the loader to use the property types.
		/// </summary>
		public static JSONNode SaveToJSON(object objectToSave, Type typeToSave, bool prettyPrint = false) {
			JSONNode result = new JSONClass();
			PropertyInfo[] propertyInfos =
				typeToSave.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

			if (!prettyPrint) {
				JSONNode properties = result["properties"].AsArray;

				for (int i = 0; i < propertyInfos.Length; i++) {
					// The loader reads this array back by index, expecting one object per property
					// that holds a name, a type and either a value or the dictionary or collection
					// fields.
					JSONNode prop = properties["prop"].AsObject;
					prop["name"] = propertyInfos[i].Name;
					prop["type"] = propertyInfos[i].PropertyType.Name;

					if (TypeUtils.IsTypeDictionary(propertyInfos[i].PropertyType)) {
						SaveDictionnary(propertyInfos[i], objectToSave, prop, prettyPrint);
					}

					else if (TypeUtils.IsTypeCollection(propertyInfos[i].PropertyType)) {
						SaveCollection(propertyInfos[i], objectToSave, prop, prettyPrint);
					}

					else {
						object value = propertyInfos[i].GetValue(objectToSave, null);
						if (value != null) {
							prop["value"] = value.ToString();
						}
					}
				}
			}
			else {
				for (int i = 0; i < propertyInfos.Length; i++) {
					if (TypeUtils.IsTypeDictionary(propertyInfos[i].PropertyType)) {
						SaveDictionnary(propertyInfos[i], objectToSave, result, prettyPrint);
					}

					else if (TypeUtils.IsTypeCollection(propertyInfos[i].PropertyType)) {
						SaveCollection(propertyInfos[i], objectToSave, result, prettyPrint);
					}

					else {
						object value = propertyInfos[i].GetValue(objectToSave, null);
						if (value != null) {
							SaveValueToJSON(propertyInfos[i].PropertyType.Name, propertyInfos[i].Name, value,
								result);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Chooses the typed JSON setter from the short CLR type name. Each cast is an unbox, so
		/// the value must be boxed as exactly that type. Any other type, including string and
		/// enums, is stored as its ToString text.
		/// </summary>
		private static void SaveValueToJSON(string typeName, string propertyName, object value,
			JSONNode parentNode) {
			switch (typeName) {
				case "Boolean":
					parentNode[propertyName].AsBool = (bool)value;
					break;
				case "Char":
					parentNode[propertyName].AsChar = (char)value;
					break;
				case "Byte":
					parentNode[propertyName].AsByte = (byte)value;
					break;
				case "SByte":
					parentNode[propertyName].AsSByte = (sbyte)value;
					break;
				case "Int16":
					parentNode[propertyName].AsShort = (short)value;
					break;
				case "Int32":
					parentNode[propertyName].AsInt = (int)value;
					break;
				case "Int64":
					parentNode[propertyName].AsLong = (long)value;
					break;
				case "UInt16":
					parentNode[propertyName].AsUShort = (ushort)value;
					break;
				case "UInt32":
					parentNode[propertyName].AsUint = (uint)value;
					break;
				case "UInt64":
					parentNode[propertyName].AsULong = (ulong)value;
					break;
				case "Single":
					parentNode[propertyName].AsFloat = (float)value;
					break;
				case "Double":
					parentNode[propertyName].AsDouble = (double)value;
					break;
				case "Decimal":
					parentNode[propertyName].AsDecimal = (decimal)value;
					break;
				default:
					parentNode[propertyName].AsString = value.ToString();
					break;
			}
		}

		/// <summary>
		/// The pretty layout nests a "values" array under the property's name, while the compact
		/// layout writes keyType, valueType and values straight into the property's entry. Each
		/// pair becomes an object with key and value fields, the shape ParseDictionary reads back.
		/// </summary>
		private static void SaveDictionnary(PropertyInfo propertyInfo, object objectToSave, JSONNode resultNode, bool prettyPrint) {
			Type type = propertyInfo.PropertyType;

			try {
				Type keyType = type.GetGenericArguments()[0];
				Type valueType = type.GetGenericArguments()[1];

				IDictionary dictionary = Convert.ChangeType(propertyInfo.GetValue(objectToSave), type) as IDictionary;

				JSONNode dictionaryNode = resultNode;

				if (prettyPrint) {
					dictionaryNode = resultNode[propertyInfo.Name].AsObject;
				}
				else {
					dictionaryNode["keyType"].AsString = keyType.Name;
					dictionaryNode["valueType"].AsString = valueType.Name;
				}

				JSONNode values = dictionaryNode["values"].AsArray;
				foreach (DictionaryEntry entry in dictionary) {
					JSONNode value = values["value"].AsObject;

					SaveValueToJSON(keyType.Name, "key", entry.Key, value);
					SaveValueToJSON(valueType.Name, "value", entry.Value, value);
				}
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Uses the same shape as dictionaries without keys. Compact entries get valueType and
		/// values, and pretty ones a named object holding values. Each item is written as an object
		/// with a value field, matching what ParseCollection reads.
		/// </summary>
		private static void SaveCollection(PropertyInfo propertyInfo, object objectToSave, JSONNode resultNode, bool prettyPrint) {
			Type type = propertyInfo.PropertyType;

			try {
				Type valueType;

				if (type.IsArray)
					valueType = type.GetElementType();
				else
					valueType = type.GetGenericArguments()[0];

				IEnumerable values = Convert.ChangeType(propertyInfo.GetValue(objectToSave), type) as IEnumerable;
				JSONNode collectionNode = resultNode;

				if (prettyPrint) {
					collectionNode = resultNode[propertyInfo.Name].AsObject;
				}
				else {
					collectionNode["valueType"].AsString = valueType.Name;
				}

				JSONNode nodeValues = collectionNode["values"].AsArray;

				foreach (object item in values) {
					JSONNode value = nodeValues["value"].AsObject;

					SaveValueToJSON(valueType.Name, "value", item, value);
				}
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}
	}
}
