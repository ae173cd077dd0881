/*
 * Keeps instances of one prefab under its own transform. Spawn reuses a despawned instance or makes
 * a new one, activates it and moves it to the end of the children, so spawned objects keep their
 * spawn order; Despawn deactivates an instance for reuse, and DespawnAll does so for all of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
    public class PrefabPool : MonoBehaviour
    {
        public GameObject prefab;

        List<GameObject> spawned = new List<GameObject>();
        Stack<GameObject> despawned = new Stack<GameObject>();

        public T Spawn<T>() where T : Component
        {
            GameObject instance = despawned.Count > 0 ? despawned.Pop() : Instantiate(prefab, transform, false);
            instance.transform.SetAsLastSibling();
            instance.SetActive(true);
            spawned.Add(instance);
            return instance.GetComponent<T>();
        }

        public void Despawn(Component spawnedComponent)
        {
            GameObject instance = spawnedComponent.gameObject;
            if (!spawned.Remove(instance)) return;
            instance.SetActive(false);
            despawned.Push(instance);
        }

        public void DespawnAll()
        {
            foreach (GameObject instance in spawned.ToArray())
            {
                Despawn(instance.transform);
            }
        }
    }
}
