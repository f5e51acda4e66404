// Stand-in for PoolManager (PathologicalGames): the named pools, each a SpawnPool that hands out and takes back instances of its prefabs
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        private readonly Dictionary<string, SpawnPool> mPools = new Dictionary<string, SpawnPool>();

        /// <summary>Makes a pool on a new GameObject named after it.</summary>
        public SpawnPool Create(string poolName)
        {
            SpawnPool pool = new GameObject(poolName).AddComponent<SpawnPool>();
            pool.poolName = poolName;
            mPools[poolName] = pool;
            return pool;
        }

        public bool TryGetValue(string poolName, out SpawnPool spawnPool)
        {
            if (mPools.TryGetValue(poolName, out spawnPool) && spawnPool == null)
            {
                mPools.Remove(poolName);   // its GameObject was destroyed
                spawnPool = null;
            }
            return spawnPool != null;
        }

        public bool ContainsKey(string poolName)
        {
            SpawnPool pool;
            return TryGetValue(poolName, out pool);
        }

        public SpawnPool this[string poolName]
        {
            get
            {
                SpawnPool pool;
                if (!TryGetValue(poolName, out pool))
                {
                    throw new KeyNotFoundException("No pool named " + poolName);
                }
                return pool;
            }
        }

        /// <summary>Destroys the pool's GameObject with all its instances.</summary>
        public void Destroy(string poolName)
        {
            SpawnPool pool;
            if (TryGetValue(poolName, out pool))
            {
                mPools.Remove(poolName);
                Object.Destroy(pool.gameObject);
            }
        }

        internal void Forget(SpawnPool pool)
        {
            SpawnPool current;
            if (pool.poolName != null && mPools.TryGetValue(pool.poolName, out current) && ReferenceEquals(current, pool))
            {
                mPools.Remove(pool.poolName);
            }
        }
    }
}
