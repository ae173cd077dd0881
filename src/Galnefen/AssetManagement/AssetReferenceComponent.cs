/*
 * Addressables asset reference that targets prefabs carrying component T, so loading or
 * instantiating yields the component instead of the GameObject. Each wrapper chains the base
 * GameObject operation into GameObjectReady, which looks up T on the result and wraps it in an
 * already completed operation. ReleaseInstance undoes an instantiation by releasing the
 * component's GameObject instance and then the chained handle. The serializable subclasses fix T
 * to the menu controller types so they can be assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Galnefen.AssetManagement
{
    public class AssetReferenceComponent<T> : AssetReference
    {
        public AssetReferenceComponent(string guid) : base(guid) { }
        
        public new AsyncOperationHandle<T> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Addressables.ResourceManager.CreateChainOperation(base.InstantiateAsync(position, rotation, parent), GameObjectReady);
        }

        public new AsyncOperationHandle<T> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return Addressables.ResourceManager.CreateChainOperation(base.InstantiateAsync(parent, instantiateInWorldSpace), GameObjectReady);
        }

        public AsyncOperationHandle<T> LoadAssetAsync()
        {
            return Addressables.ResourceManager.CreateChainOperation(base.LoadAssetAsync<GameObject>(), GameObjectReady);
        }

        /// <summary>
        /// Runs once the base operation finishes and turns its GameObject result into the T found
        /// on it.
        /// </summary>
        AsyncOperationHandle<T> GameObjectReady(AsyncOperationHandle<GameObject> arg)
        {
            var comp = arg.Result.GetComponent<T>();
            return Addressables.ResourceManager.CreateCompletedOperation(comp, string.Empty);
        }

        /// <summary>
        /// Restricts assignment to GameObjects that have a T component.
        /// </summary>
        public override bool ValidateAsset(Object obj)
        {
            var go = obj as GameObject;
            return go != null && go.GetComponent<T>() != null;
        }

        /// <summary>
        /// Path-based validation rejects every path.
        /// </summary>
        public override bool ValidateAsset(string path)
        {
            return false;
        }

        /// <summary>
        /// If T is not a Component, comp is null and only the handle is released.
        /// </summary>
        public void ReleaseInstance(AsyncOperationHandle<T> op)
        {
            var comp = op.Result as Component;

            if (comp != null)
            {
                Addressables.ReleaseInstance(comp.gameObject);
            }

            Addressables.Release(op);
        }
    }

    [System.Serializable]
    public class AssetReferenceAlertMenu : AssetReferenceComponent<AlertMenuController>
    {
        public AssetReferenceAlertMenu(string guid) : base(guid) {}
    }

    [System.Serializable]
    public class AssetReferenceErrorMenu : AssetReferenceComponent<ErrorDisplayController>
    {
        public AssetReferenceErrorMenu(string guid) : base(guid) {}
    }

    [System.Serializable]
    public class AssetReferencePauseMenu : AssetReferenceComponent<PauseMenuController>
    {
        public AssetReferencePauseMenu(string guid) : base(guid) {}
    }

    [System.Serializable]
    public class AssetReferenceSettingsMenu : AssetReferenceComponent<SettingsMenuController>
    {
        public AssetReferenceSettingsMenu(string guid) : base(guid) {}
    }
}
