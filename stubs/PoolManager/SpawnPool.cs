// Stand-in for PoolManager (PathologicalGames): a pool of prefab instances, reusing despawned (deactivated) ones before making new ones
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    /// <summary>
    /// Each prefab has a PrefabPool with a spawned list and a despawned list. Spawn takes the first
    /// despawned instance that still exists, or else instantiates a new one, and Despawn moves the
    /// instance back to the despawned list and deactivates it. PoolManager's instance limits and
    /// culling are absent: limitInstances, limitFIFO and the cull settings have no effect on any
    /// pool here.
    /// </summary>
    public class SpawnPool : MonoBehaviour
    {
        public string poolName;
        public List<PrefabPool> _perPrefabPoolOptions = new List<PrefabPool>();
        private readonly Dictionary<string, PrefabPool> mPrefabPools = new Dictionary<string, PrefabPool>();

        /// <summary>Keeps the pool (and its instances) across scene loads once set.</summary>
        public bool dontDestroyOnLoad
        {
            get { return mDontDestroyOnLoad; }
            set
            {
                mDontDestroyOnLoad = value;
                if (value)
                {
                    DontDestroyOnLoad(gameObject);
                }
            }
        }
        private bool mDontDestroyOnLoad;

        /// <summary>The transform that despawned instances can be parked under.</summary>
        public Transform group
        {
            get { return transform; }
        }

        /// <summary>The prefab pools by prefab name (a copy, so callers may change the pool while going through it).</summary>
        public Dictionary<string, PrefabPool> prefabPools
        {
            get { return new Dictionary<string, PrefabPool>(mPrefabPools); }
        }

        /// <summary>The prefabs by name (a copy).</summary>
        public Dictionary<string, Transform> prefabs
        {
            get
            {
                Dictionary<string, Transform> result = new Dictionary<string, Transform>();
                foreach (KeyValuePair<string, PrefabPool> pair in mPrefabPools)
                {
                    result[pair.Key] = pair.Value.prefab;
                }
                return result;
            }
        }

        /// <summary>Registers a prefab under its name and makes its preloadAmount instances.</summary>
        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            string key = prefabPool.prefab.name;
            if (mPrefabPools.ContainsKey(key))
            {
                return;
            }
            mPrefabPools[key] = prefabPool;
            for (int i = 0; i < prefabPool.preloadAmount; ++i)
            {
                Transform instance = MakeInstance(prefabPool.prefab, transform);
                instance.gameObject.SetActive(false);
                prefabPool.despawned.Add(instance);
            }
        }

        public void DestroyPrefabPool(PrefabPool prefabPool)
        {
            mPrefabPools.Remove(prefabPool.prefab.name);
            foreach (Transform instance in prefabPool.spawned)
            {
                DestroyInstance(instance);
            }
            foreach (Transform instance in prefabPool.despawned)
            {
                DestroyInstance(instance);
            }
            prefabPool.spawned.Clear();
            prefabPool.despawned.Clear();
        }

        private static void DestroyInstance(Transform instance)
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }
        }

        private static Transform MakeInstance(Transform prefab, Transform parent)
        {
            Transform instance = Object.Instantiate(prefab) as Transform;
            instance.SetParent(parent, false);
            return instance;
        }

        public Transform Spawn(string prefabName)
        {
            return Spawn(prefabName, null);
        }

        public Transform Spawn(string prefabName, Transform parent)
        {
            return SpawnByName(prefabName, Vector3.zero, Quaternion.identity, parent);
        }

        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
        {
            return SpawnByName(prefabName, pos, rot, null);
        }

        /// <summary>Null when no prefab of that name was registered.</summary>
        private Transform SpawnByName(string prefabName, Vector3 pos, Quaternion rot, Transform parent)
        {
            PrefabPool prefabPool;
            if (!mPrefabPools.TryGetValue(prefabName, out prefabPool))
            {
                Debug.LogError(string.Format("SpawnPool {0}: no prefab named {1}", poolName, prefabName));
                return null;
            }
            return Spawn(prefabPool, pos, rot, parent);
        }

        public Transform Spawn(Transform prefab, Transform parent)
        {
            return Spawn(prefab, Vector3.zero, Quaternion.identity, parent);
        }

        /// <summary>A prefab not registered yet gets a prefab pool of its own.</summary>
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            PrefabPool prefabPool = null;
            foreach (PrefabPool candidate in mPrefabPools.Values)
            {
                if (candidate.prefab == prefab)
                {
                    prefabPool = candidate;
                    break;
                }
            }
            if (prefabPool == null)
            {
                prefabPool = new PrefabPool(prefab);
                prefabPool.preloadAmount = 0;
                CreatePrefabPool(prefabPool);
            }
            return Spawn(prefabPool, pos, rot, parent);
        }

        private Transform Spawn(PrefabPool prefabPool, Vector3 pos, Quaternion rot, Transform parent)
        {
            prefabPool.despawned.RemoveAll(t => t == null);
            Transform instance;
            if (prefabPool.despawned.Count > 0)
            {
                instance = prefabPool.despawned[0];
                prefabPool.despawned.RemoveAt(0);
            }
            else
            {
                instance = MakeInstance(prefabPool.prefab, transform);
            }
            instance.SetParent(parent != null ? parent : transform, true);
            instance.position = pos;
            instance.rotation = rot;
            prefabPool.spawned.Add(instance);
            // Unlike PoolManager, no OnSpawned message is broadcast to the instance.
            instance.gameObject.SetActive(true);
            return instance;
        }

        public bool IsSpawned(Transform instance)
        {
            return FindSpawned(instance) != null;
        }

        private PrefabPool FindSpawned(Transform instance)
        {
            foreach (PrefabPool prefabPool in mPrefabPools.Values)
            {
                if (prefabPool.spawned.Contains(instance))
                {
                    return prefabPool;
                }
            }
            return null;
        }

        /// <summary>Deactivates the instance and keeps it for the next Spawn.</summary>
        public void Despawn(Transform instance)
        {
            PrefabPool prefabPool = FindSpawned(instance);
            if (prefabPool == null)
            {
                Debug.LogWarning(string.Format("SpawnPool {0}: {1} was not spawned here", poolName, instance != null ? instance.name : "null"));
                return;
            }
            prefabPool.spawned.Remove(instance);
            prefabPool.despawned.Add(instance);
            // Unlike PoolManager, no OnDespawned message is broadcast to the instance.
            instance.gameObject.SetActive(false);
        }

        /// <summary>Despawns the instance and puts it under the given parent.</summary>
        public void Despawn(Transform instance, Transform parent)
        {
            bool wasSpawned = IsSpawned(instance);
            Despawn(instance);
            if (wasSpawned)
            {
                instance.SetParent(parent, false);
            }
        }

        public void DespawnAll()
        {
            foreach (PrefabPool prefabPool in mPrefabPools.Values)
            {
                foreach (Transform instance in prefabPool.spawned.ToArray())
                {
                    Despawn(instance);
                }
            }
        }

        private void OnDestroy()
        {
            PoolManager.Pools.Forget(this);
        }
    }

    /// <summary>One prefab of a pool with its settings and its instances.</summary>
    public class PrefabPool
    {
        public Transform prefab;
        public int preloadAmount = 1;
        public bool limitInstances;
        public bool limitFIFO;
        public bool cullDespawned;
        public int cullAbove;
        public int cullDelay;
        public int cullMaxPerPass;
        public readonly List<Transform> spawned = new List<Transform>();
        internal readonly List<Transform> despawned = new List<Transform>();

        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
        }
    }
}
