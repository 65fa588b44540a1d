/*
 * Turns Unity transforms, animator layer state and arbitrary objects into JSON, and feeds saved
 * JSON back into objects. Reflective saving runs SaveObjectToJSON, which reads each field and
 * property and sends non-null values through ProcessMemberInfo. That method picks ISaveable,
 * IReplayable, dictionary, collection or simple-value handling and writes under the member's name.
 * Loading runs LoadAllISaveableObjects, which reaches only ISaveable and IReplayable members and
 * their collections. It calls each one's own LoadFromJSON with the node saved under the same name.
 * Nothing is assigned back to members, so the objects being loaded must already exist.
 */
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public static class SaveSystemHelper
    {
        /// <summary>
        /// With autoName true, the transform's name plus an underscore is put before every key, so
        /// a transform named Door writes Door_rotation and Door_localRotation and several
        /// transforms can share one node. With it false, a second call on the same node overwrites
        /// the first. World and local values are both written, as quaternions and as Euler angles.
        /// </summary>
        public static void SaveTransformRotation(Transform transform, JSONNode node, bool autoName = false)
        {
            string suffix = GenerateSuffix(transform, autoName);

            node[$"{suffix}rotation"].AsObject.WriteQuaternion(transform.rotation);
            node[$"{suffix}localRotation"].AsObject.WriteQuaternion(transform.localRotation);
            node[$"{suffix}eulerAngles"].AsObject.WriteVector3(transform.eulerAngles);
            node[$"{suffix}localEulerAngles"].AsObject.WriteVector3(transform.localEulerAngles);
        }

        public static void SaveTransformPosition(Transform transform, JSONNode node, bool autoName = false)
        {
            string suffix = GenerateSuffix(transform, autoName);

            node[$"{suffix}position"].AsObject.WriteVector3(transform.position);
            node[$"{suffix}localPosition"].AsObject.WriteVector3(transform.localPosition);
        }

        /// <summary>
        /// lossyScale is Unity's approximate world scale and has no setter on Transform; only
        /// localScale can be assigned back directly.
        /// </summary>
        public static void SaveTransformScale(Transform transform, JSONNode node, bool autoName = false)
        {
            string suffix = GenerateSuffix(transform, autoName);

            node[$"{suffix}localScale"].AsObject.WriteVector3(transform.localScale);
            node[$"{suffix}lossyScale"].AsObject.WriteVector3(transform.lossyScale);
        }
        /// <summary>
        /// Keys carry no prefix, so each layer needs its own node or a later call overwrites the
        /// earlier one. normalizedTime counts completed loops in its integer part and progress in
        /// its fraction, so 2.25 means two loops plus a quarter.
        /// </summary>
        public static void SaveAnimatorStateInfo(Animator animator, int layer, JSONNode node)
        {
            var animatorInfo = animator.GetCurrentAnimatorStateInfo(layer);

            node["layer"].AsInt = layer;
            node["shortNameHash"].AsInt = animatorInfo.shortNameHash;
            node["animationTime"].AsFloat = animatorInfo.normalizedTime;
            node["loop"].AsBool = animatorInfo.loop;
            node["length"].AsFloat = animatorInfo.length;
            node["speedMultiplier"].AsFloat = animatorInfo.speedMultiplier;
            node["speed"].AsFloat = animatorInfo.speed;
        }


        #region Core save methods
        /// <summary>
        /// Returns the key prefix the transform savers use: empty, or the transform name followed
        /// by an underscore when autoName is set.
        /// </summary>
        private static string GenerateSuffix(Transform transform, bool autoName)
        {
            string suffix = string.Empty;
            if (autoName)
            {
                suffix = $"{transform.name}_";
            }
            return suffix;
        }

        /// <summary>
        /// Fields and properties can each be turned off. The default flags include private members
        /// but, through DeclaredOnly, leave out inherited ones, so a subclass saves only what it
        /// declares itself. A null object or node makes the call do nothing.
        /// </summary>
        public static void SaveObjectToJSON(
        object objectToSave,
        JSONNode node,
        bool saveFields = true,
        bool saveProperties = true,
        BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
        {
            if (objectToSave != null && node != null)
            {
                var saveableType = typeof(ISaveable);
                var replayableType = typeof(IReplayable);
                var enumerableType = typeof(IEnumerable);

                if (saveFields)
                {
                    foreach (var field in objectToSave.GetType().GetFields(flags))
                    {
                        // Each member is wrapped on its own, so one failing read or write is
                        // logged and the rest of the object is still saved.
                        try
                        {
                            // Auto-property backing fields carry this marker in their name and are
                            // skipped, so such values are written only by the property loop, under
                            // the property name.
                            if (field.Name.Contains("k__BackingField"))
                                continue;

                            object value = field.GetValue(objectToSave);
                            Type memberType = field.FieldType;
                            string memberName = field.Name;

                            // The Equals(null) test also drops destroyed UnityEngine.Object
                            // references, which compare equal to null even though the reference
                            // itself is not null.
                            if (value != null && !value.Equals(null))
                                ProcessMemberInfo(saveableType, enumerableType, replayableType, memberType, memberName, value, node);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }

                if (saveProperties)
                {
                    foreach (var property in objectToSave.GetType().GetProperties(flags))
                    {
                        try
                        {
                            // Indexers and properties without a getter throw here; the catch logs
                            // them and moves on.
                            object value = property.GetValue(objectToSave);
                            Type memberType = property.PropertyType;
                            string memberName = property.Name;

                            if (value != null && !value.Equals(null))
                                ProcessMemberInfo(saveableType, enumerableType, replayableType, memberType, memberName, value, node);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: ISaveable before IReplayable, both
        /// before dictionary and collection handling, and everything left is treated as a simple
        /// value. The interface checks use the declared member type, while the dictionary check
        /// looks at the runtime value.
        /// </summary>
        private static void ProcessMemberInfo(Type isaveable, Type enumerable, Type replayable, Type typeToProcess, string memberName, object value, JSONNode node)
        {
            if (isaveable.IsAssignableFrom(typeToProcess))
            {
                AppendISaveableToNode(value, memberName, node);
            }
            else if (replayable.IsAssignableFrom(typeToProcess))
            {
                AppendReplayableToNode(value, memberName, node);
            }
            else if (value is IDictionary dictionary && value.GetType().GetGenericArguments() is { Length: 2 } pairTypes)
            {
                // A dictionary's elements are key/value pairs: each is written as an object with a
                // "key" and a "value", the layout JSONSettings writes dictionaries in.
                JSONNode memberArrayNode = node[memberName].AsArray;
                // A non-generic IDictionary such as Hashtable has no generic arguments, so it
                // fails the length-2 test and falls through to the collection branch below.
                foreach (DictionaryEntry entry in dictionary)
                {
                    JSONNode entryNode = memberArrayNode[memberName].AsObject;
                    // Key and value go back through this same method with their declared generic
                    // types, so saveables, collections and enums inside a dictionary are handled
                    // like top-level members.
                    ProcessMemberInfo(isaveable, enumerable, replayable, pairTypes[0], "key", entry.Key, entryNode);
                    ProcessMemberInfo(isaveable, enumerable, replayable, pairTypes[1], "value", entry.Value, entryNode);
                }
            }
            else if (enumerable.IsAssignableFrom(typeToProcess) && typeToProcess != typeof(string))
            {
                // string implements IEnumerable of char, so it is excluded above and saved as a
                // simple value instead.
                IEnumerable enumerableValue = (IEnumerable)value;
                // An array's element type or the first generic argument decides element handling,
                // so non-generic collections are silently skipped.
                Type[] args = enumerableValue.GetType().IsArray ? new[] { enumerableValue.GetType().GetElementType() } : enumerableValue.GetType().GetGenericArguments();

                if (args != null && args.Length > 0)
                {
                    // Only the first type argument is examined: List<Vector3> gives Vector3, and
                    // int[] gives Int32 through its element type.
                    Type type0 = args[0];
                    if (isaveable.IsAssignableFrom(type0))
                    {
                        JSONNode memberArrayNode = node[memberName].AsArray;
                        foreach (var element in enumerableValue)
                        {
                            // Each element's JSON is added to the member's array node, and
                            // TryToLoadMember later reads these entries back by position.
                            AppendISaveableToNode(element, memberName, memberArrayNode);
                        }
                    }
                    else if (replayable.IsAssignableFrom(type0))
                    {
                        JSONNode memberArrayNode = node[memberName].AsArray;
                        foreach (var element in enumerableValue)
                        {
                            AppendReplayableToNode(element, memberName, memberArrayNode);
                        }
                    }
                    else
                    {
                        JSONNode memberArrayNode = node[memberName].AsArray;
                        // The short type name selects the writer in AppendSimpleFieldToNode;
                        // element types with no matching case, such as DateTime, leave the array
                        // node without entries.
                        string typeName = type0.Name;

                        if (type0.IsEnum)
                        {
                            typeName = "Enum";
                        }

                        foreach (var element in enumerableValue)
                        {
                            AppendSimpleFieldToNode(element, memberName, typeName, memberArrayNode);
                        }
                    }
                }
            }
            else
            {
                // A member whose type name has no case there, such as a DateTime or a plain class
                // that is neither ISaveable nor a collection, is dropped without error.
                string typeName = typeToProcess.Name;
                if (typeToProcess.IsEnum)
                {
                    typeName = "Enum";
                }
                AppendSimpleFieldToNode(value, memberName, typeName, node);
            }
        }

        /// <summary>
        /// Dispatch is by the type's short name, and each cast unboxes, so the value must be
        /// exactly that type. A Nullable&lt;int&gt; member is named Nullable`1 and matches nothing.
        /// </summary>
        private static void AppendSimpleFieldToNode(object value, string fieldName, string typeName, JSONNode node)
        {
            switch (typeName)
            {
                case nameof(String):
                    node[fieldName].AsString = value.ToString();
                    break;
                case nameof(Char):
                    node[fieldName].AsChar = (char)value;
                    break;
                case nameof(Byte):
                    node[fieldName].AsByte = (byte)value;
                    break;
                case nameof(SByte):
                    node[fieldName].AsSByte = (sbyte)value;
                    break;
                case nameof(Int16):
                    node[fieldName].AsShort = (short)value;
                    break;
                case nameof(Int32):
                    node[fieldName].AsInt = (int)value;
                    break;
                case nameof(Int64):
                    node[fieldName].AsLong = (long)value;
                    break;
                case nameof(UInt16):
                    node[fieldName].AsUShort = (ushort)value;
                    break;
                case nameof(UInt32):
                    node[fieldName].AsUint = (uint)value;
                    break;
                case nameof(UInt64):
                    node[fieldName].AsULong = (ulong)value;
                    break;
                case nameof(Single):
                    node[fieldName].AsFloat = (float)value;
                    break;
                case nameof(Double):
                    node[fieldName].AsDouble = (double)value;
                    break;
                case nameof(Decimal):
                    node[fieldName].AsDecimal = (decimal)value;
                    break;
                case nameof(Boolean):
                    node[fieldName].AsBool = (bool)value;
                    break;
                case "Enum":
                    // Enums are stored as their ToString text: the member name for defined values,
                    // comma-separated names for flag combinations, and the number for undefined
                    // values.
                    node[fieldName].AsString = value.ToString();
                    break;
                case nameof(Vector2):
                    node[fieldName].AsObject.WriteVector2((Vector2)value);
                    break;
                case nameof(Vector2Int):
                    node[fieldName].AsObject.WriteVector2Int((Vector2Int)value);
                    break;
                case nameof(Vector3):
                    node[fieldName].AsObject.WriteVector3((Vector3)value);
                    break;
                case nameof(Vector3Int):
                    node[fieldName].AsObject.WriteVector3Int((Vector3Int)value);
                    break;
                case nameof(Quaternion):
                    node[fieldName].AsObject.WriteQuaternion((Quaternion)value);
                    break;
                case nameof(Color):
                    node[fieldName].AsObject.WriteColor((Color)value);
                    break;
            }
        }

        /// <summary>
        /// A value that is not ISaveable makes this cast throw, and the caller's try block logs it.
        /// A null SaveToJSON result leaves the key absent instead of writing null.
        /// </summary>
        private static void AppendISaveableToNode(object value, string fieldName, JSONNode node)
        {
            ISaveable saveable = (ISaveable)value;
            if (saveable != null)
            {
                var replayableNode = saveable.SaveToJSON();
                if (replayableNode != null)
                    node[fieldName] = replayableNode;
            }
        }

        /// <summary>
        /// Only the identifier is kept, not the object's state; on load,
        /// TryToCallLoadFromJSONMethod hands this string node to the object's LoadFromJSON.
        /// </summary>
        private static void AppendReplayableToNode(object value, string fieldName, JSONNode node)
        {
            var replayable = (IReplayable)value;
            if (replayable != null)
            {
                node[fieldName].AsString = replayable.replayId;
            }
        }

        #endregion
        /// <summary>
        /// Unlike saving, properties are off by default and are visited only when they have both a
        /// getter and a setter. Each member's current value is the target: LoadFromJSON is called
        /// on it, so a null member stays null.
        /// </summary>
        public static void LoadAllISaveableObjects(object objectToLoad, JSONNode node, bool loadProperties = false, BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
        {
            if (objectToLoad != null && node != null)
            {
                var saveableType = typeof(ISaveable);
                var replayableType = typeof(IReplayable);
                var enumerableType = typeof(IEnumerable);

                foreach (var field in objectToLoad.GetType().GetFields(flags))
                {
                    try
                    {
                        if (field.Name.Contains("k__BackingField"))
                            continue;

                        string memberName = field.Name;
                        Type memberType = field.FieldType;
                        object value = field.GetValue(objectToLoad);

                        TryToLoadMember(saveableType, enumerableType, replayableType, memberType, memberName, value, node);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }

                if (loadProperties)
                {
                    foreach (var property in objectToLoad.GetType().GetProperties(flags))
                    {
                        try
                        {
                            if (property.SetMethod == null || property.GetMethod == null)
                                continue;

                            string memberName = property.Name;
                            Type memberType = property.PropertyType;
                            object value = property.GetValue(objectToLoad);

                            TryToLoadMember(saveableType, enumerableType, replayableType, memberType, memberName, value, node);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the node has a child with the member's name. Collections are matched
        /// element by element in their current iteration order, so a list must hold the same items
        /// in the same order as when it was saved.
        /// </summary>
        private static void TryToLoadMember(Type isaveable, Type enumerable, Type replayable, Type typeToProcess, string memberName, object value, JSONNode node)
        {
            if (node.HasChild(memberName))
            {
                if (isaveable.IsAssignableFrom(typeToProcess) || replayable.IsAssignableFrom(typeToProcess))
                {
                    TryToCallLoadFromJSONMethod(value, node[memberName]);
                }
                else if (enumerable.IsAssignableFrom(typeToProcess) && typeToProcess != typeof(string))
                {
                    IEnumerable enumerableValue = (IEnumerable)value;
                    // Only generic arguments are read here, and only the first one decides whether
                    // the elements are loaded.
                    Type[] args = enumerableValue.GetType().GetGenericArguments();

                    if (args != null && args.Length > 0)
                    {
                        Type type0 = args[0];
                        if (isaveable.IsAssignableFrom(type0) || replayable.IsAssignableFrom(type0))
                        {
                            JSONNode memberArrayNode = node[memberName].AsArray;
                            int i = 0;
                            foreach (var element in enumerableValue)
                            {
                                TryToCallLoadFromJSONMethod(element, memberArrayNode[i]);
                                i++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The method is found by name through reflection, so any public instance LoadFromJSON
        /// taking one argument that accepts the node is used. A type without such a method is
        /// skipped silently. An overloaded name makes GetMethod throw, and the outer loop's catch
        /// logs it.
        /// </summary>
        private static void TryToCallLoadFromJSONMethod(object objectToLoad, JSONNode node)
        {
            if (objectToLoad != null)
            {
                var method = objectToLoad.GetType().GetMethod("LoadFromJSON", BindingFlags.Public | BindingFlags.Instance);
                method?.Invoke(objectToLoad, new object[] { node });
            }
        }
    }
}
