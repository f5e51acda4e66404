/*
 * Keeps a list of spawned effect items so a battle can look them up by name and hand them back to
 * the shared BattleFXSpawnPool, either by FXType or all at once. Items enter only through
 * AddFXItem and leave only through the two clearing methods, which despawn each item's live
 * transform before dropping the entry.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;

using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Battle
{
    public class BattleFXContainer
    {
        public List<FXItem> fxItems = new List<FXItem>();

        public BattleFXContainer()
        {
        }

        public void AddFXItem(FXItem fxItem)
        {
            fxItems.Add(fxItem);
        }

        public bool ContainsFX(string fxName)
        {
            foreach (FXItem item in fxItems)
            {
                // Matching is by name only, so several items with one name count as one hit and
                // the loop stops at the first.
                if (item.fxName == fxName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches are collected first and removed after the loop, because removing inside the
        /// index loop would shift later items down and skip one. Entries that are null or have a
        /// null transform are neither despawned nor removed here; they stay until Clear.
        /// </summary>
        public void ClearFXItemsOfType(FXType type)
        {
            List<FXItem> fxItemsToRemove = new List<FXItem>();
            for (int i = 0; i < fxItems.Count; i++)
            {
                if ((fxItems[i] != null) && (fxItems[i].fxTransform != null))
                {
                    if (type == fxItems[i].type)
                    {
                        VO<BattleFXSpawnPool>.It.DespawnFX(fxItems[i].fxTransform);
                        fxItemsToRemove.Add(fxItems[i]);
                    }
                }
            }

            foreach (FXItem item in fxItemsToRemove)
            {
                fxItems.Remove(item);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < fxItems.Count; i++)
            {
                if ((fxItems[i] != null) && (fxItems[i].fxTransform != null))
                {
                    VO<BattleFXSpawnPool>.It.DespawnFX(fxItems[i].fxTransform);
                }
            }

            // Entries with a null transform are dropped here without any despawn call.
            fxItems.Clear();
        }
    }
}
