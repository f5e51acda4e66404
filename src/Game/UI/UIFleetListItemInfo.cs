/*
 * Abstract base for entries of the fleet list, keyed by a ship prototype id. ShipProtype resolves
 * the prototype from the database on first use and caches it, and Title and both skill icon
 * properties read through it. Subclasses supply only the ship icon, and the selected flag is
 * written by the list row control.
 */
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Db;

using UnityEngine;

using DG.Tweening;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public abstract class UIFleetListItemInfo
    {

        public int shipProtypeId;

        public bool selected;

        private Texture2D mTextureActiveSkillIcon;

        private Texture2D mTexturePassiveSkillIcon;

        private BattleShipProtype mShipProtype;

        public UIFleetListItemInfo(int shipProtypeId)
        {
            this.shipProtypeId = shipProtypeId;
        }

        public Texture2D TextureActiveSkillIcon
        {
            get
            {
                // Picks Pskill1 when it is positive, otherwise Pskill2 when it is positive. With
                // neither, or when the database returns no skill, the property returns null.
                // Example: Pskill1 = 0 and Pskill2 = 12 loads skill 12's icon.
                SkillProtype skill = null;
               
                if (ShipProtype.Pskill1 > 0)
                {
                    skill = DataBase.Instance.GetSkillProtype(ShipProtype.Pskill1);
                }
                else if (ShipProtype.Pskill2 > 0)
                {
                    skill = DataBase.Instance.GetSkillProtype(ShipProtype.Pskill2);
                }

                if (skill == null)
                {
                    return null;
                }

                
                var skillIconBundle = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle");

                // The icon is reloaded on every read rather than cached. If the bundle is missing,
                // the property returns the last texture loaded, or null.
                if (skillIconBundle)
                {
                    mTextureActiveSkillIcon = skillIconBundle.LoadAsset(skill._icon, typeof(Texture2D)) as Texture2D;
                }

                return mTextureActiveSkillIcon;
            }
        }

        public Texture2D TexturePassiveSkillIcon
        {
            get
            {
                SkillProtype skill = null;
                // Same selection as the active icon, using Nskill1 and then Nskill2.
                if (ShipProtype.Nskill1 > 0)
                {
                    skill = DataBase.Instance.GetSkillProtype(ShipProtype.Nskill1);
                }
                else if (ShipProtype.Nskill2 > 0)
                {
                    skill = DataBase.Instance.GetSkillProtype(ShipProtype.Nskill2);
                }

                if (skill == null)
                {
                    return null;
                }

                var skillIconBundle = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle");

                if (skillIconBundle)
                {
                    mTexturePassiveSkillIcon = skillIconBundle.LoadAsset(skill._icon, typeof(Texture2D)) as Texture2D;
                }


                return mTexturePassiveSkillIcon;
            }
        }

        public BattleShipProtype ShipProtype
        {
            get
            {
                // Looked up once per instance. Later reads return the cached prototype even if
                // shipProtypeId is changed afterwards.
                if (mShipProtype == null)
                {
                    mShipProtype = DataBase.Instance.DictBattleShipProtype[shipProtypeId];
                }

                return mShipProtype;
            }
        }

        public string Title
        {
            get { return ShipUtils.GetShipTitle(ShipProtype); }
        }

        public abstract Texture2D TextureShipIcon
        {
            get;
        }

        
    }
}
