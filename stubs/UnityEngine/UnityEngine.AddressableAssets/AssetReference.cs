// Stand-in for Unity's AssetReference family: a serialized key (the address or guid of an entry in the Addressables data folder).
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets {
	[Serializable]
	public class AssetReference {
		[SerializeField] protected string m_AssetGUID = "";
		AsyncOperationHandle _handle;

		public AssetReference() { }
		public AssetReference(string guid) { m_AssetGUID = guid; }

		public virtual string AssetGUID => m_AssetGUID;
		public virtual object RuntimeKey => m_AssetGUID ?? "";
		public AsyncOperationHandle OperationHandle => _handle;
		public bool IsValid() => _handle.IsValid();
		public virtual bool IsDone => _handle.IsDone;
		public UnityEngine.Object Asset => _handle.Result as UnityEngine.Object;
		public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID) && Guid.TryParse(m_AssetGUID, out _) || AddressablesCatalog.Has(m_AssetGUID);

		public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() {
			var h = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
			_handle = h;
			return h;
		}
		public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false) => Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);
		/// <summary>
		/// Unlike Unity's AssetReference, which logs an error when loaded a second time, this stub
		/// silently overwrites the stored handle.
		/// </summary>
		public virtual void ReleaseAsset() { if (_handle.IsValid()) Addressables.Release(_handle); _handle = default; }
		public virtual void ReleaseInstance(GameObject obj) => Addressables.ReleaseInstance(obj);
		public override string ToString() => "[" + m_AssetGUID + "]";
	}

	[Serializable]
	public class AssetReferenceT<TObject> : AssetReference where TObject : UnityEngine.Object {
		public AssetReferenceT() { }
		public AssetReferenceT(string guid) : base(guid) { }
		public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
	}

	[Serializable] public class AssetReferenceGameObject : AssetReferenceT<GameObject> { public AssetReferenceGameObject() { } public AssetReferenceGameObject(string guid) : base(guid) { } }
	[Serializable] public class AssetReferenceSprite : AssetReferenceT<Sprite> { public AssetReferenceSprite() { } public AssetReferenceSprite(string guid) : base(guid) { } }
	[Serializable] public class AssetReferenceTexture2D : AssetReferenceT<Texture2D> { public AssetReferenceTexture2D() { } public AssetReferenceTexture2D(string guid) : base(guid) { } }

	[Serializable]
	public class AssetLabelReference {
		[SerializeField] string m_LabelString;
		public string labelString { get => m_LabelString; set => m_LabelString = value; }
		public object RuntimeKey => m_LabelString ?? "";
		public bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_LabelString);
		public override string ToString() => m_LabelString;
	}

	public class InvalidKeyException : Exception {
		public object Key { get; }
		public Type Type { get; }
		public InvalidKeyException(object key, Type type) : base("Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown., Key=" + key + ", Type=" + type) { Key = key; Type = type; }
	}
}
