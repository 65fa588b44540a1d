/*
 * Holds a serialized array of keyed Addressables references, loads their assets, and looks entries
 * up by key. KeyedData starts the Addressables load for one reference, waits for the operation,
 * and stores the result in value only when the load succeeds. The collection's Load (coroutine)
 * and LoadAsync (Task) walk the array in order and wait for each entry before starting the next,
 * so loads run one at a time. TryGetValue is a case-insensitive linear search over the same array.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ZALRAZO.Core.Unity
{
    [Serializable, CreateAssetMenu(fileName = "AddressablesCollection", menuName = "ScriptableObjects/Addressables collection", order = 7)]
    public partial class AddressablesCollection : ScriptableObject
    {
        [Serializable]
        public partial class KeyedData
        {
            [SerializeField]
            private string _key;
            [SerializeField]
            private AssetReference _addressable;

            public string key
            {
                get => _key;
                private set => _key = value;
            }

            public AssetReference addressable
            {
                get => _addressable;
                private set => _addressable = value;
            }

            public UnityEngine.Object value { get; private set; }

            /// <summary>
            /// When the reference is unset or its runtime key is not valid, this returns at once
            /// and leaves value as it was; otherwise it awaits the handle's Task.
            /// </summary>
            public async Task LoadAsync<T>() where T : UnityEngine.Object
            {
                if (addressable != null && addressable.RuntimeKeyIsValid())
                {
                    AsyncOperationHandle<T> op = addressable.LoadAssetAsync<T>();
                    await op.Task;
                    FinalizeLoading(op);
                }
            }

            /// <summary>
            /// Coroutine twin of LoadAsync: yielding the handle makes Unity resume the coroutine
            /// only once the operation has finished.
            /// </summary>
            public IEnumerator Load<T>() where T : UnityEngine.Object
            {
                if (addressable != null && addressable.RuntimeKeyIsValid())
                {
                    AsyncOperationHandle<T> op = addressable.LoadAssetAsync<T>();
                    yield return op;
                    FinalizeLoading(op);
                }
            }

            /// <summary>
            /// A failed load does not touch value, so it keeps its earlier result, or null if
            /// nothing has loaded yet.
            /// </summary>
            private void FinalizeLoading<T>(AsyncOperationHandle<T> op) where T : UnityEngine.Object
            {
                if (op.Status == AsyncOperationStatus.Succeeded)
                {
                    value = op.Result;
                }
            }

        }

        [SerializeField]
        private KeyedData[] _data;

        /// <summary>
        /// Entry i+1 starts loading only after entry i's coroutine finishes; _data must be non-null
        /// or the Length read throws.
        /// </summary>
        public IEnumerator Load()
        {
            for (int i = 0; i < _data.Length; i++)
            {
                KeyedData keyedData = _data[i];
                yield return keyedData.Load<UnityEngine.Object>();
            }
        }

        public async Task LoadAsync()
        {
            for (int i = 0; i < _data.Length; i++)
            {
                KeyedData keyedData = _data[i];
                await keyedData.LoadAsync<UnityEngine.Object>();
            }
        }

        /// <summary>
        /// The first entry whose key matches ignoring case wins, so "Door" matches "door" and later
        /// duplicates are never reached; with no match it returns false and value stays default
        /// (null).
        /// </summary>
        public bool TryGetValue<T>(string key, out T value) where T : UnityEngine.Object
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
