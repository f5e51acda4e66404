/*
 * Describes an owned battle ship for a fleet list row. The base class receives the model's
 * prototype id, and this subclass keeps the model itself and loads a ship icon the first time it
 * is asked for.
 */
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.AssetBundle;

using UnityEngine;

using DG.Tweening;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFleetBattleShipItemInfo : UIFleetListItemInfo
    {
        public BattleShipModel battleShip;

        private Texture2D mTextureShipIcon;

        public UIFleetBattleShipItemInfo(BattleShipModel battleShip) : base(battleShip.ProtypeId)
        {
            this.battleShip = battleShip;
        }

        public override Texture2D TextureShipIcon
        {
            get
            {
                // Once loaded, the icon is cached. While the bundle is unavailable the getter
                // returns null and tries again on the next read.
                if (mTextureShipIcon == null)
                {
                    var assetBundle = AssetBundleMgr.Instance.GetAssetBundle("shipicons.assetbundle");

                    if (assetBundle)
                    {
                        mTextureShipIcon = assetBundle.LoadAsset(battleShip.Protype.Appearance, typeof(Texture2D)) as Texture2D;
                    }

                }

                return mTextureShipIcon;
            }
        }
    }
}
