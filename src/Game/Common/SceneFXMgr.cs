/*
 * Groups spawned effect transforms under string keys so that a whole group can be despawned at
 * once. The lazily created singleton keeps one container per key. AddFXItem creates the container
 * the first time a key is used. ClearFX(key) despawns and removes one group, and Clear does the
 * same for every key.
 */
using Telnenex.SailCraft.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Common {
    public class SceneFXMgr {
        private static SceneFXMgr mInstance;
        private Dictionary<string /*key*/, SceneFXContainer> sceneFXDict = new Dictionary<string, SceneFXContainer>();

        private SceneFXMgr() {}

        public static SceneFXMgr Instance {
            get {
                if(mInstance==null) {
                    mInstance = new SceneFXMgr();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// The same transform added twice is stored twice. Both entries are then despawned on
        /// clear.
        /// </summary>
        public void AddFXItem(string key, Transform fxTransform) {
            if(sceneFXDict.ContainsKey(key)) {
                var container = sceneFXDict[key];
                container.AddFXItem(fxTransform);
            } else {
                var container = new SceneFXContainer();
                container.AddFXItem(fxTransform);
                sceneFXDict.Add(key, container);
            }
        }

        public void ClearFX(string key) {
            if(sceneFXDict.ContainsKey(key)) {
                var container = sceneFXDict[key];
                container.ClearFX();
                // The key is removed after despawning, so ContainsFX reports false until the key
                // is used again.
                sceneFXDict.Remove(key);
            }
        }

        public bool ContainsFX(string key) {
            return sceneFXDict.ContainsKey(key);
        }

        public void Clear() {
            foreach(var entry in sceneFXDict) {
                if(entry.Value!=null) {
                    entry.Value.ClearFX();
                }
            }
            // Dropping the containers after despawning leaves the manager empty, ready for new
            // keys.
            sceneFXDict.Clear();
        }
    }
}
