/*
 * Stand-in for the Unity engine's Addressables package (not the package itself): the catalogue is
 * the host's Engine.RegisterAsset, keyed by the reference's GUID. A load completes on the next
 * frame on the main thread; a key that is not in the catalogue logs an error and gives null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(Task<TObject> task) { Task = task; }
        public Task<TObject> Task { get; }
        public TObject Result => Task != null && Task.IsCompletedSuccessfully ? Task.Result : default;
    }
}

namespace UnityEngine.ResourceManagement
{
    public class ResourceManager
    {
        public AsyncOperationHandle<TObject> CreateChainOperation<TObject, TObjectDependency>(AsyncOperationHandle<TObjectDependency> dependentOp, Func<AsyncOperationHandle<TObjectDependency>, AsyncOperationHandle<TObject>> callback)
        {
            async Task<TObject> Chain()
            {
                await dependentOp.Task;
                return await callback(dependentOp).Task;
            }
            return new AsyncOperationHandle<TObject>(Chain());
        }

        public AsyncOperationHandle<TObject> CreateCompletedOperation<TObject>(TObject result, string errorMsg)
        {
            // errorMsg is ignored and the handle always succeeds with result, unlike Addressables,
            // where a non-empty message makes the operation fail.
            return new AsyncOperationHandle<TObject>(Task.FromResult(result));
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager();

        internal static AsyncOperationHandle<TObject> Load<TObject>(string key, Func<TObject, TObject> then)
        {
            TaskCompletionSource<TObject> source = new TaskCompletionSource<TObject>();
            void Complete(object _)
            {
                if (key != null && Engine.assets.TryGetValue(key, out object asset) && asset is TObject found)
                {
                    source.SetResult(then(found));
                    return;
                }
                Debug.LogError("InvalidKeyException: No Location found for Key=" + key + " of Type=" + typeof(TObject).Name);
                // The task still completes successfully with default, unlike Addressables, whose
                // handle fails with an InvalidKeyException.
                source.SetResult(default);
            }
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null) context.Post(Complete, null); else Complete(null);
            return new AsyncOperationHandle<TObject>(source.Task);
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            // Any live GameObject is destroyed and true returned, unlike Addressables, which
            // returns false for an instance it did not create.
            if (instance == null) return false;
            Object.Destroy(instance);
            return true;
        }

        /// <summary>
        /// Does nothing here, unlike Addressables, which lowers the handle's reference count and
        /// can unload the asset.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID;

        public AssetReference(string guid) { m_AssetGUID = guid; }

        public string AssetGUID => m_AssetGUID;

        public virtual bool ValidateAsset(Object obj) => true;
        public virtual bool ValidateAsset(string path) => true;

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.Load<TObject>(m_AssetGUID, asset => asset);

        public AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Addressables.Load<GameObject>(m_AssetGUID, prefab => Object.Instantiate(prefab, position, rotation, parent));
        }

        public AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.Load<GameObject>(m_AssetGUID, prefab => Object.Instantiate(prefab, parent, instantiateInWorldSpace));
        }
    }
}
