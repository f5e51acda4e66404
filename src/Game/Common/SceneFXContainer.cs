/*
 * Collects spawned effect transforms so they can be returned to the shared FX spawn pool together.
 * AddFXItem wraps each transform in an item. ClearFX despawns every item and then empties the
 * list.
 */
using Telnenex.SailCraft.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Common {
    public class SceneFXContainer {
        public List<SceneFXItem> fxItems = new List<SceneFXItem>();
        
        public void AddFXItem(Transform fxTransform) {
            var item = new SceneFXItem();
            item.fxTransform = fxTransform;
            fxItems.Add(item);
        }

        public void ClearFX() {
            if(fxItems==null) {
                return;
            }
            foreach(var item in fxItems) {
                item.Despawn();
            }
            fxItems.Clear();
        }
    }

    public class SceneFXItem
    {
        public Transform fxTransform;

        public void Despawn() {
            // The item is skipped if its transform is already gone or VO<FXSpawnPool>.It is null.
            // ClearFX still removes it from the list.
            if(fxTransform!=null && VO<FXSpawnPool>.It!=null) {
                VO<FXSpawnPool>.It.DespawnFX(fxTransform);
            }
        }
    }
}
