/*
 * Abstract base for ship data: identity, owner, star level, prototype and appearance, with
 * subclasses supplying the top level, the name and title texts, and the upgrade check and request.
 * ReadProtype seeds fields from a prototype, and LoadInfo then overlays values from a server
 * hashtable, raising OnShipUpdate only when a known level rises. Guid and OwnedByLocalPlayer
 * derive identity from the owner uin, the ship type and the id. DictOnRequestShipOperationResponse
 * is static and shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.ShipModels
{
    public abstract class ShipModel
    {
        public int ProtypeId;
        public int Id; //船id
        public int Level; //星级

        public int Type;//船类型
        public int OwnerPlayerUin;
        public ShipBaseProtype BaseProtype;//船原型
        public EnumShipType ShipType;
        public ShipAppearance ShipAppearance;

        public delegate void ShipUpdateDelegate();
        public ShipUpdateDelegate OnShipUpdate;

        public static Dictionary<string, Action<EnumFaildType>> DictOnRequestShipOperationResponse = new Dictionary<string,Action<EnumFaildType>>();

        /// <summary>
        /// Sorts by prototype Hp in descending order: x.Hp 50 and y.Hp 80 returns 1, so y comes
        /// first; equal Hp returns 0.
        /// </summary>
        public class BattleShipHpReverseComparer : Comparer<BattleShipModel>
        {
            public override int Compare (BattleShipModel x, BattleShipModel y)
            {
                if (x.Protype.Hp<y.Protype.Hp)
                {
                    return 1;
                }
                else
                {
                    if (x.Protype.Hp>y.Protype.Hp)
                    {
                        return -1;
                    }
                }
                return 0;
            }
        }

        public abstract int TopLevel();
        
        public abstract string GetShipNameText();
        
        public abstract void IsCanUpgrade(Action<EnumFaildType> result);
        
        public abstract void UpgradeShip(Action<EnumFaildType> result);
        
        public abstract string GetShipTitleText();

        public string Guid
        {
            get
            {
                // For example, owner 1001, type ExplorationShip and id 7 give
                // "1001_ExplorationShip_7"; the enum is formatted by its name.
                return string.Format("{0}_{1}_{2}", OwnerPlayerUin, ShipType, Id);
            }
        }

        public bool OwnedByLocalPlayer
        {
            get 
            {
                // Compares against the local player held in ShareData, so that player must already
                // be loaded.
                return OwnerPlayerUin == ShareData.Instance.LocalPlayer.Uin;
            }
        }

        #region Instance Methods

        public void ReadProtype(ShipBaseProtype protype)
        {
            ProtypeId = protype.Id;
            Level = protype.Level;
            Type = protype.Type;
            // ShipType is a cast of the numeric Type; a number with no enum member stays as that
            // number.
            ShipType = (EnumShipType)Type;
            BaseProtype = protype;
            // Appearance is looked up by the prototype's Appearance key; ExplorationShipAnimator
            // reads its _moveParticle.
            ShipAppearance = DataBase.Instance.GetShipAppearance(BaseProtype.Appearance);
        }

        /// <summary>
        /// Each key is optional, and a missing key leaves its field unchanged.
        /// </summary>
        public virtual void LoadInfo(Hashtable infoHashtable)
        {
            if (infoHashtable.ContainsKey("id"))
            {
                Id = Utils.Utils.LoadInt(infoHashtable, "id");
            }
            // Captured before the overlay so the update check below can compare old and new
            // levels.
            int oldLevle = Level;
            if (infoHashtable.ContainsKey("level"))
            {
                Level = Utils.Utils.LoadInt(infoHashtable, "level");
            }
            if (infoHashtable.ContainsKey("protype_id"))
            {
                ProtypeId = Utils.Utils.LoadInt(infoHashtable, "protype_id");
            }
            // An old level of 0 counts as a first load and fires nothing; only a rise fires, so 2
            // to 3 fires while 3 to 3 or 3 to 2 does not.
            if (oldLevle != 0 && Level > oldLevle)
            {
                if (OnShipUpdate != null)
                {
                    OnShipUpdate.Invoke();
                }
            }
        }

        public void OnRequestShipOperationTimeout(MELVITIA.Neton.NetonTalk talk)
        {
            UI.UINetworkError.ShowMsgTimeout(talk, null);
        }

        #endregion

        #region Progress

        public bool IsTopLevel()
        {
            // True once Level reaches or passes the subclass's TopLevel; for example TopLevel 5
            // with Level 5 gives true.
            return TopLevel() <= Level;
        }
        #endregion
    }
}
