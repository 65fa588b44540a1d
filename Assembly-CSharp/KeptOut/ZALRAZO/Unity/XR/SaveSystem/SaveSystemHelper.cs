/*
 * Turns objects into JSON through reflection. SaveObjectToJSON reads an object's fields and then
 * its properties, skips null values, and passes each member to ProcessMemberInfo. That method
 * sends ISaveable values to their own SaveToJSON, stores IReplayable values as their replayId, and
 * recurses into dictionary keys and values. It writes array and generic collection elements one by
 * one, and writes primitives, enums and a few Unity structs by their type name. An exception on
 * one member is logged and skips only that member. The three Save-Transform helpers separately
 * write fixed keys for world and local transform values.
 */
using ZALRAZO.Utils.JSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    /// <summary>
    /// Helper class used to encode Objects into the SaveSystemData
    /// </summary>
    public static class SaveSystemHelper
    {
        #region Public Methods
        /// <summary>
        /// Stores the rotation, the euler angles, the localRotation and the localEulerAngles value of a transform into a JSONNode
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="node"></param>
        public static void SaveTransformRotation(Transform transform, JSONNode node)
        {
            // Both world and local values are written, so a load can restore whichever space it
            // needs; existing keys with these names are overwritten.
            node["rotation"].AsObject.WriteQuaternion(transform.rotation);
            node["localRotation"].AsObject.WriteQuaternion(transform.localRotation);
            node["eulerAngles"].AsObject.WriteVector3(transform.eulerAngles);
            node["localEulerAngles"].AsObject.WriteVector3(transform.localEulerAngles);
        }

        /// <summary>
        /// Stores the position and the local position of a transform into a JSONNode
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="node"></param>
        public static void SaveTransformPosition(Transform transform, JSONNode node)
        {
            node["position"].AsObject.WriteVector3(transform.position);
            node["localPosition"].AsObject.WriteVector3(transform.localPosition);
        }

        /// <summary>
        /// Stores the local scale and the lossy scale of a transform into a JSONNode
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="node"></param>
        public static void SaveTransformScale(Transform transform, JSONNode node)
        {
            node["localScale"].AsObject.WriteVector3(transform.localScale);
            node["lossyScale"].AsObject.WriteVector3(transform.lossyScale);
        }

        /// <summary>
        /// With the default flags only members declared on the object's own runtime type are read,
        /// both public and non-public, so members inherited from base classes are not saved.
        /// </summary>
        public static void SaveObjectToJSON(object objectToSave, JSONNode node, bool saveFields = true, bool saveProperties = true, BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        {
            // A null object or node writes nothing and throws nothing.
            if (objectToSave != null && node != null)
            {
                // These interface types are passed down so the recursive ProcessMemberInfo can
                // test both declared member types and collection element types against them.
                Type iSaveableType = typeof(ISaveable);
                Type replayableType = typeof(IReplayable);
                Type enumerableType = typeof(IEnumerable);

                if (saveFields)
                {
                    foreach (var fieldInfo in objectToSave.GetType().GetFields(flags))
                    {
                        try
                        {
                            object value = fieldInfo.GetValue(objectToSave);
                            Type typeToProcess = fieldInfo.FieldType;
                            string memberName = fieldInfo.Name;
                            // The Equals(null) check also drops values whose Equals override
                            // reports null, such as destroyed Unity objects.
                            if (value != null && !value.Equals(null))
                            {
                                ProcessMemberInfo(iSaveableType, enumerableType, replayableType, typeToProcess, memberName, value, node);
                            }
                        }
                        catch (Exception excep)
                        {
                            // The exception is logged and the loop moves on, so one failing getter
                            // or bad cast loses only that member.
                            Debug.LogException(excep);
                        }
                    }
                }
                // Properties are processed after all fields, in the order reflection returns them.
                if (saveProperties)
                {
                    foreach (var propertyInfo in objectToSave.GetType().GetProperties(flags))
                    {
                        try
                        {
                            object value = propertyInfo.GetValue(objectToSave);
                            Type typeToProcess = propertyInfo.PropertyType;
                            string memberName = propertyInfo.Name;

                            if (value != null && !value.Equals(null))
                            {
                                ProcessMemberInfo(iSaveableType, enumerableType, replayableType, typeToProcess, memberName, value, node);
                            }
                        }
                        catch (Exception excep)
                        {
                            Debug.LogException(excep);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The declared member type picks the branch, checked in this order: ISaveable first, then
        /// IReplayable, then a dictionary value, then collections, then simple values; a type
        /// implementing both interfaces is saved as ISaveable.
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
                var arrayNode = node[memberName].AsArray;
                foreach (DictionaryEntry entry in dictionary)
                {
                    var entryNode = arrayNode[memberName].AsObject;
                    // Keys and values use the dictionary's generic argument types, so a
                    // Dictionary<string,int> entry "a" → 1 is written with key as a String "a" and
                    // value as an Int32 1.
                    ProcessMemberInfo(isaveable, enumerable, replayable, pairTypes[0], "key", entry.Key, entryNode);
                    ProcessMemberInfo(isaveable, enumerable, replayable, pairTypes[1], "value", entry.Value, entryNode);
                }
            }
            // Is the property enumerable but not text.
            else if (enumerable.IsAssignableFrom(typeToProcess) && typeToProcess != typeof(string))
            {
                var castValue = (IEnumerable)value;
                // Only arrays and generic collections are written; a non-generic collection has no
                // generic arguments and is silently skipped.
                var types = castValue.GetType().IsArray ? new[] { castValue.GetType().GetElementType() } : castValue.GetType().GetGenericArguments();
                if (types != null && types.Length > 0)
                {
                    // Only the first type argument decides how every element is written.
                    var cType = types[0];
                    if (isaveable.IsAssignableFrom(cType))
                    {
                        var arrayNode = node[memberName].AsArray;
                        foreach (var a in castValue)
                        {
                            // Each element goes through SaveToJSON under the same member name
                            // inside the array node.
                            AppendISaveableToNode(a, memberName, arrayNode);
                        }
                    }
                    else if (replayable.IsAssignableFrom(cType))
                    {
                        var arrayNode = node[memberName].AsArray;
                        foreach (var a in castValue)
                        {
                            AppendReplayableToNode(a, memberName, arrayNode);
                        }
                    }
                    else
                    {
                        var arrayNode = node[memberName].AsArray;
                        string cTypeName = cType.Name;
                        // Enum elements are mapped to "Enum" so they are stored by name through
                        // ToString.
                        if (cType.IsEnum)
                        {
                            cTypeName = "Enum";
                        }
                        foreach (var a in castValue)
                        {
                            AppendSimpleFieldToNode(a, memberName, cTypeName, arrayNode);
                        }
                    }
                }
            }
            else
            {
                // The declared type's short name picks the writer, so a field declared as object
                // holding an int gives "Object", matches no case, and nothing is written.
                var typeName = typeToProcess.Name;
                if (typeToProcess.IsEnum)
                {
                    // An enum value such as Mode.Fast is stored as the string "Fast".
                    typeName = "Enum";
                }
                AppendSimpleFieldToNode(value, memberName, typeName, node);
            }
        }

        private static void AppendSimpleFieldToNode(object value, string fieldName, string typeName, JSONNode node)
        {
            // Matching is on the short type name only; a different type that shares a name like
            // "Vector3" reaches the cast and throws, which the caller's try block logs.
            switch (typeName)
            {
                // Simple Value Types
                case "Boolean": node[fieldName].AsBool = (bool)value; break;
                // Strings are stored through ToString, so the text itself is written unchanged.
                case "String": node[fieldName].AsString = value.ToString(); break;
                case "Char": node[fieldName].AsChar = (char)value; break;
                case "Byte": node[fieldName].AsByte = (byte)value; break;
                case "SByte": node[fieldName].AsSByte = (sbyte)value; break;
                case "Int16": node[fieldName].AsShort = (short)value; break;
                case "Int32": node[fieldName].AsInt = (int)value; break;
                case "Int64": node[fieldName].AsLong = (long)value; break;
                case "UInt16": node[fieldName].AsUShort = (ushort)value; break;
                case "UInt32": node[fieldName].AsUint = (uint)value; break;
                case "UInt64": node[fieldName].AsULong = (ulong)value; break;
                case "Single": node[fieldName].AsFloat = (float)value; break;
                case "Double": node[fieldName].AsDouble = (double)value; break;
                case "Decimal": node[fieldName].AsDecimal = (decimal)value; break;
                case "Enum": node[fieldName].AsString = value.ToString(); break;
                // Simple Unity Types
                case "Vector2": ((JSONNode)node[fieldName].AsObject).WriteVector2((Vector2)value); break;
                case "Vector2Int": ((JSONNode)node[fieldName].AsObject).WriteVector2Int((Vector2Int)value); break;
                case "Vector3": ((JSONNode)node[fieldName].AsObject).WriteVector3((Vector3)value); break;
                case "Vector3Int": ((JSONNode)node[fieldName].AsObject).WriteVector3Int((Vector3Int)value); break;
                case "Quaternion": ((JSONNode)node[fieldName].AsObject).WriteQuaternion((Quaternion)value); break;
                case "Color": ((JSONNode)node[fieldName].AsObject).WriteColor((Color)value); break;
                // Any type not listed here, including Nullable types whose name is "Nullable`1",
                // is dropped without a message.
                default: break;
            }
        }

        private static void AppendISaveableToNode(object value, string fieldName, JSONNode node)
        {
            // A null collection element casts to null and is skipped by the check below.
            var saveableValue = (ISaveable)value;
            if (saveableValue != null)
            {
                JSONNode result = saveableValue.SaveToJSON();
                if (result != null)
                {
                    // The returned subtree replaces anything already under fieldName; a null
                    // result leaves the key untouched.
                    node[fieldName] = result;
                }
            }
        }

        private static void AppendReplayableToNode(object value, string fieldName, JSONNode node)
        {
            var replayableValue = (IReplayable)value;
            if (replayableValue != null)
            {
                // Only the replayId string is stored, so the saved data refers to the replayable
                // by id rather than holding its contents.
                node[fieldName].AsString = replayableValue.replayId;
            }
        }

        #endregion Public Methods
    }
}
