// Stand-in of the engine maker's UnityEngine.AddressableAssets AssetReference and its typed kinds: a reference by key to an asset.
// The only assets are the prefabs of the player's data (Data/Prefabs), by name: a load completes at once, with that prefab, or failed
// and with no result when no prefab has that name.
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

        /// <summary>The loaded asset: the data's prefab of that name, or none.</summary>
        public Object Asset => GameData.PrefabNamed(m_AssetGUID);

        /// <summary>A key is valid when the GUID is a well-formed GUID.</summary>
        public bool RuntimeKeyIsValid() => Guid.TryParse(m_AssetGUID, out _);

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            return Asset is TObject asset
                ? new AsyncOperationHandle<TObject>(asset, AsyncOperationStatus.Succeeded, null)
                : new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed, new InvalidOperationException($"No asset exists under key {RuntimeKey}."));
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
