// Stand-in of the engine maker's UnityEngine.AddressableAssets AssetReference and its typed kinds: a reference by GUID
// to an asset. There is no art: a clip, texture or sound (an engine asset that is no object, component or def)
// loads on the next frame as the asset of that name in Data/Assets (a clip's length), else a blank placeholder named by its key; a key that names a prefab of the player's data
// (Data/Prefabs) loads at once with that prefab; any other load completes at once, failed.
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

        private Object _asset;

        /// <summary>The loaded asset, until it is released.</summary>
        public Object Asset => _asset ?? GameData.PrefabNamed(m_AssetGUID);

        /// <summary>A key is valid when the GUID is a well-formed GUID.</summary>
        public bool RuntimeKeyIsValid() => Guid.TryParse(m_AssetGUID, out _);

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (GameData.PrefabNamed(m_AssetGUID) is TObject prefab)
            {
                return new AsyncOperationHandle<TObject>(prefab, AsyncOperationStatus.Succeeded, null);
            }
            Type type = typeof(TObject);
            if (RuntimeKeyIsValid() && typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && !typeof(GameObject).IsAssignableFrom(type)
                && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return new AsyncOperationHandle<TObject>(() =>
                {
                    _asset = _asset ?? GameData.Placeholder(type, m_AssetGUID);
                    return (TObject)(object)_asset;
                });
            }
            return new AsyncOperationHandle<TObject>(default, AsyncOperationStatus.Failed, new InvalidOperationException($"No asset exists under key {RuntimeKey}."));
        }

        public void ReleaseAsset() => _asset = null;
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
