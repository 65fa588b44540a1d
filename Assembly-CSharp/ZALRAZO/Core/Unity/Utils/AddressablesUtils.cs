using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ZALRAZO.Core.Unity.Utils
{
    /// <summary>
    /// Loads addressables by key (address, guid or AssetReference) or by label and hands each loaded asset to a callback; failures give no callback.
    /// </summary>
    public static class AddressablesUtils
    {
        public static bool ValidateAssetReference(AssetReference reference, bool logError = true)
        {
            // A null reference is invalid and is logged like any other bad key.
            bool valid = reference != null && reference.RuntimeKeyIsValid();
            if (!valid && logError)
                Debug.LogErrorFormat("Invalid addressable reference {0}", reference);
            return valid;
        }

        public static IEnumerator LoadAddressable<T>(object key, GenericEvent<T> onLoaded)
        {
            AsyncOperationHandle<T> op = Addressables.LoadAssetAsync<T>(key);
            yield return op;
            // Result is read only after success; a failed load ends with no callback and no error
            // signal.
            if (op.Status == AsyncOperationStatus.Succeeded)
                onLoaded?.Invoke(op.Result);
        }

        public static IEnumerator LoadAllAddressablesWithLabel<T>(string label, GenericEvent<T> onLoaded)
        {
            // The callback runs once per asset as each loads, before the coroutine resumes.
            AsyncOperationHandle<IList<T>> op = Addressables.LoadAssetsAsync<T>(label, result => onLoaded?.Invoke(result));
            yield return op;
        }

        public static async Task LoadAddressableAsync<T>(object key, GenericEvent<T> onLoaded)
        {
            AsyncOperationHandle<T> op = Addressables.LoadAssetAsync<T>(key);
            T result = await op.Task;
            // The status decides, not the awaited value, so a failed load never reaches onLoaded.
            if (op.Status == AsyncOperationStatus.Succeeded)
                onLoaded?.Invoke(result);
        }

        public static async Task LoadAllAddressablesWithLabelAsync<T>(string label, GenericEvent<T> onLoaded, GenericEvent<IList<T>> onAllLoaded = null)
        {
            // onLoaded fires per asset as it loads; onAllLoaded only once, after the whole label
            // loaded successfully.
            AsyncOperationHandle<IList<T>> op = Addressables.LoadAssetsAsync<T>(label, result => onLoaded?.Invoke(result));
            IList<T> results = await op.Task;
            if (op.Status == AsyncOperationStatus.Succeeded)
                onAllLoaded?.Invoke(results);
        }
    }
}
