/*
 * Describes a ship the player has not yet unlocked for the fleet list. It carries the level at
 * which the ship unlocks. Because there is no ship model, it loads the ship icon from the base
 * class's prototype.
 */
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Structs;

using UnityEngine;

using DG.Tweening;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFleetLockedBattleShipItemInfo : UIFleetListItemInfo
    {
        public int unlockAtLabShipLevel;

        private Texture2D mTextureShipIcon;

        public UIFleetLockedBattleShipItemInfo(int shipProtypeId, int unlockAtLabShipLevel)
            : base(shipProtypeId)
        {
            this.unlockAtLabShipLevel = unlockAtLabShipLevel;
        }

        public override Texture2D TextureShipIcon
        {
            get
            {
                // Cached after the first successful load. A missing bundle leaves the field null,
                // so the next read retries.
                if (mTextureShipIcon == null)
                {
                    var assetBundle = AssetBundleMgr.Instance.GetAssetBundle("shipicons.assetbundle");

                    if (assetBundle)
                    {
                        mTextureShipIcon = assetBundle.LoadAsset(ShipProtype.Appearance, typeof(Texture2D)) as Texture2D;
                    }
                   
                }

                return mTextureShipIcon;
            }
        }
    }
}
