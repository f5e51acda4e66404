/*
 * Defines the gift-pack entries: a base item whose Valid records whether a table was loaded, plus
 * chest, resource and battle-ship variants. Chest and battle-ship names and icons are looked up in
 * the DataBase by id on every access. Resource items store a name key and icon straight from their
 * table.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Shop
{
    public class PackageItem
    {
        public PackageItem()
        {
        }

        public virtual bool Valid {
            get;
            private set;
        }

        public virtual string LocalizedName {
            get;
            protected set;
        }

        public virtual string Icon {
            get;
            protected set;
        }

        /// <summary>
        /// Marks the item valid when it is given a non-null table; subclasses call this before
        /// reading their own fields.
        /// </summary>
        public virtual void Load(Hashtable tb)
        {
            Valid = tb != null;
        } 
    }

    public class PackageChestItem : PackageItem
    {

        public PackageChestItem() : base()
        {
        }

        public string ChestId {
            get;
            private set;
        }

        public int LeagueLevel {
            get;
            private set;
        }

        /// <summary>
        /// Looked up on every read; the chest prototype for ChestId is expected to exist, since its
        /// fields are used without a null check.
        /// </summary>
        public override string LocalizedName {
            get
            {
                ChestProtype cp = DataBase.Instance.GetChestProtype(this.ChestId);
                return MyLocalization.GetString(cp.NameKey);
            }
        }

        public override string Icon {
            get
            {
                ChestProtype cp = DataBase.Instance.GetChestProtype(this.ChestId);
                return cp.Icon;
            }
        }

        public override void Load(Hashtable tb) {
            base.Load(tb);

            this.ChestId = Utils.Utils.LoadString(tb, "chest_id");
            this.LeagueLevel = Utils.Utils.LoadInt(tb, "league_level", -1);
        }
    }

    public class PackageResourcesItem : PackageItem
    {
        public PackageResourcesItem() : base()
        {
        }

        /// <summary>
        /// 金币、宝石、配件、卡片等数量。

        /// </summary>
        public int Count {
            get;
            private set;
        }

        /// <summary>
        /// 类型名称。不同类型的资源用不同的文案表示。

        /// </summary>
        public string NameKey {
            get;
            private set;
        }

        public override string LocalizedName {
            get {
                return MyLocalization.GetString(this.NameKey);
            }
        }

        /// <summary>
        /// Overridden as a plain stored property so Load can assign the icon string read from the
        /// table.
        /// </summary>
        public override string Icon {
            get;
            protected set;
        }

        public override void Load(Hashtable tb) {
            base.Load(tb);

            this.Count = Utils.Utils.LoadInt(tb, "count");
            this.NameKey = Utils.Utils.LoadString(tb, "name_key");
            this.Icon = Utils.Utils.LoadString(tb, "icon");
        }
    }

    public class PackageBattleShipItem : PackageItem
    {
        public PackageBattleShipItem() : base()
        {
        }

        /// <summary>
        /// 船模数量。
        /// </summary>
        public int Count {
            get;
            private set;
        }

        /// <summary>
        /// 船模原型ID。
        /// </summary>
        public int ProtypeId {
            get;
            private set;
        }

        /// <summary>
        /// Falls back to the base LocalizedName when ProtypeId has no battle-ship prototype.
        /// </summary>
        public override string LocalizedName {
            get {
                BattleShipProtype proto = DataBase.Instance.GetBattleShipProtype(this.ProtypeId);
                if (proto != null) {
                    return MyLocalization.GetString(proto.NameKey);
                } else {
                    return base.LocalizedName;
                }
            }
        }

        public override string Icon {
            get {
                BattleShipProtype proto = DataBase.Instance.GetBattleShipProtype(this.ProtypeId);
                if (proto != null) {
                    // The prototype's Appearance string is what this item returns as its icon.
                    return proto.Appearance;
                } else {
                    return base.Icon;
                }
            }
        }

        public override bool Valid {
            get {
                // Requires a positive count and prototype id as well as a loaded table, e.g. an
                // entry with count 0 is invalid.
                if (this.Count <= 0 || this.ProtypeId <= 0) {
                    return false;
                }

                return base.Valid;
            }
        }

        public override void Load(Hashtable tb) {
            base.Load(tb);

            this.Count = Utils.Utils.LoadInt(tb, "count");
            this.ProtypeId = Utils.Utils.LoadInt(tb, "protype_id");
        }
    }
}
