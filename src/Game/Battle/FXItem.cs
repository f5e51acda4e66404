/*
 * Pairs a spawned effect transform with its FXType and name, which BattleFXContainer uses to find,
 * group and despawn it.
 */
using Telnenex.SailCraft.Game.Common;

using UnityEngine;

namespace Telnenex.SailCraft.Game.Battle
{
    public class FXItem
    {
        public Transform fxTransform;
        public string fxName;
        public FXType type;

        public FXItem(Transform fxTransform, FXType type, string fxName)
        {
            this.fxTransform = fxTransform;
            this.type = type;
            this.fxName = fxName;
        }

        /// <summary>
        /// The prefab name is stored as fxName, the value ContainsFX matches on.
        /// </summary>
        public static FXItem CreateFXItem(Transform fxTransform, FXType type, string fxPrefabName)
        {
            FXItem fxItem = new FXItem(fxTransform, type, fxPrefabName);
            return fxItem;
        }
    }
}
