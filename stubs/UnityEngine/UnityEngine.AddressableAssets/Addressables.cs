// Stand-in for Unity's Addressables: loads come from the `Addressables/` data folder (see AddressablesCatalog) and are done when returned.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets {
	public static class Addressables {
		static AsyncOperationHandle<T> Done<T>(object result, Exception ex = null) => new AsyncOperationHandle<T>(new AsyncOp(result, ex));
		static string KeyOf(object key) => (key is AssetReference r ? r.RuntimeKey : key is AssetLabelReference l ? l.RuntimeKey : key)?.ToString();

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) {
			object o = AddressablesCatalog.Load(KeyOf(key), typeof(TObject));
			return o is TObject ? Done<TObject>(o) : Done<TObject>(null, new InvalidKeyException(KeyOf(key), typeof(TObject)));
		}

		public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback, bool releaseDependenciesOnFailure = true) {
			var list = AddressablesCatalog.Find(KeyOf(key)).Select(e => AddressablesCatalog.Load(e, typeof(TObject))).OfType<TObject>().ToList();
			if (list.Count == 0) return Done<IList<TObject>>(null, new InvalidKeyException(KeyOf(key), typeof(TObject)));
			foreach (TObject o in list) callback?.Invoke(o);
			return Done<IList<TObject>>(list);
		}

		public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null) =>
			Done<IList<IResourceLocation>>(AddressablesCatalog.Find(KeyOf(key)).Where(e => type == null || AddressablesCatalog.Load(e, type) != null).ToList<IResourceLocation>());

		/// <summary>
		/// instantiateInWorldSpace is ignored here, unlike Addressables.
		/// </summary>
		public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false) {
			AsyncOperationHandle<GameObject> h = LoadAssetAsync<GameObject>(key);
			return h.Status == AsyncOperationStatus.Succeeded ? Done<GameObject>(Object.Instantiate(h.Result, parent)) : h;
		}

		/// <summary>
		/// Does nothing; Addressables lowers the asset's reference count.
		/// </summary>
		public static void Release<TObject>(TObject obj) { }
		public static void Release(AsyncOperationHandle handle) { if (handle.op != null) handle.op.released = true; }
		public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);
		public static bool ReleaseInstance(GameObject instance) { if (instance == null) return false; Object.Destroy(instance); return true; }
	}
}
