// Stand-in for the Unity Addressables package: assets by key through a loader the host sets; loads finish at once.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // Set by whoever plays the engine: returns the asset for a key, or null.
        public static Func<object, Type, Object> LoadHook;

        internal static T Load<T>(object key) => LoadHook?.Invoke(key, typeof(T)) is T asset ? asset : default;

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new AsyncOperationHandle<T>(Load<T>(key));
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            GameObject prefab = Addressables.Load<GameObject>(m_AssetGUID);
            return new AsyncOperationHandle<GameObject>(prefab != null ? Object.Instantiate(prefab, position, rotation, parent) : null);
        }

        public void ReleaseInstance(GameObject obj)
        {
            if (obj) Object.Destroy(obj);
        }

        public void ReleaseAsset()
        {
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
    }
}
