/*
 * Stores string values with a TypeCode per key in an asset and converts one on request.
 * TryGetValue finds the first entry whose key matches ignoring case, then converts its string
 * through Generics.ConvertTo using that entry's TypeCode.
 */
using ZALRAZO.Core.Utils;
using System;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    [Serializable, CreateAssetMenu(fileName = "GenericScriptableData", menuName = "ScriptableObjects/Generic scriptable data", order = 6)]
    public class GenericScriptableData : ScriptableObject
    {
        [Serializable]
        public class KeyedData
        {
            [SerializeField]
            private string _key;
            [SerializeField]
            private string _value;
            [SerializeField]
            private TypeCode _typeCode = TypeCode.String;

            public string key
            {
                get => _key;
                private set => _key = value;
            }

            public string value
            {
                get => _value;
                private set => _value = value;
            }

            public T GetValue<T>()
            {
                return Generics.ConvertTo<T>(value, _typeCode);
            }
        }

        [SerializeField]
        private KeyedData[] _data;

        public KeyedData[] data => _data;

        /// <summary>
        /// The first case-insensitive key match wins and later duplicates are ignored; with no
        /// match it returns false and value stays default.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            bool valid = false;
            value = default;

            for (int i = 0; i < _data.Length; i++)
            {
                if (string.Equals(_data[i].key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = _data[i].GetValue<T>();
                    valid = true;
                    break;
                }
            }

            return valid;
        }
    }
}
