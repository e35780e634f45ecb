// Stand-in of the engine maker's UnityEngine.AddressableAssets AssetReference and its typed kinds: a reference by GUID to an asset; no asset exists, so a load completes at once, failed and with no result.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField]
        private string m_AssetGUID = string.Empty;

        public AssetReference() { }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public string AssetGUID => m_AssetGUID;
        public object RuntimeKey => m_AssetGUID;

        /// <summary>The loaded asset: none, as no asset exists.</summary>
        public Object Asset => null;

        /// <summary>A key is valid when the GUID is a well-formed GUID.</summary>
        public bool RuntimeKeyIsValid() => Guid.TryParse(m_AssetGUID, out _);

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed, new InvalidOperationException($"No asset exists under key {RuntimeKey}."));
        }

        public void ReleaseAsset() { }
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }

        public AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}
