/*
 * Holds one exploration ship row. Load fills the shared function ship columns, then the
 * requirement id, exploration and hire durations, the chest list, the display limit and three
 * costs, each cost decoded by CostStruct from a nested hashtable. EnumShipType.ExplorationShip has
 * no case in the base class's level lookups, so those return null for this type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class ExplorationShipProtype:FunctionShipBaseProtype
    {
        public ExplorationShipProtype()
        {
        }

        #region Properties
        /// <summary>
        /// Read from the "require_id" column, whose name differs from the property name.
        /// </summary>
        public int RequiredId
        {
            private set;
            get;
        }
        /// <summary>
        /// 探索所需要时间
        /// </summary>
        public int ExplorationDuration
        {
            private set;
            get;
        }

        /// <summary>
        /// 获得的宝箱列表
        /// </summary>
        public List<string> GainChestList
        {
            private set;
            get;
        }
        /// <summary>
        /// 探索列表中显示的探测船数量限制
        /// </summary>
        public int LimitCount
        {
            private set;
            get;
        }

        /// <summary>
        /// 解锁消耗
        /// </summary>
        public CostStruct UnlockCost
        {
            private set;
            get;
        }

        /// <summary>
        /// 探索消耗
        /// </summary>
        public CostStruct ExplorationCost
        {
            private set;
            get;
        }
        /// <summary>
        /// 雇佣持续时间
        /// </summary>
        public long HireDuration
        {
            // The only long value here, read with LoadLong where every other number is an int.
            private set;
            get;
        }

        /// <summary>
        /// 雇佣费用
        /// </summary>
        public CostStruct HireCost
        {
            private set;
            get;
        }
        #endregion Properties
        public override void Load(Hashtable tb)
        {
            base.Load(tb);
            this.RequiredId = Utils.Utils.LoadInt(tb, "require_id");
            this.ExplorationDuration = Utils.Utils.LoadInt(tb, "exploration_duration");
            this.HireDuration = Utils.Utils.LoadLong(tb, "hire_duration");
            this.HireCost = CostStruct.DecodeCostStruct(Utils.Utils.LoadHashtable(tb, "hire_cost"));
            // A new list is made on every Load, so reloading an object replaces the chests instead
            // of appending to the old ones.
            GainChestList = new List<string>();
            var chests = Utils.Utils.LoadArrayList(tb, "gain_chest");
            // The foreach casts each element to string, so a non-string entry in "gain_chest",
            // such as a number, throws InvalidCastException.
            foreach (string t in chests)
            {
                this.GainChestList.Add(t);
            }
            // The column is "count_limit" while the property is LimitCount.
            this.LimitCount = Utils.Utils.LoadInt(tb, "count_limit");
            this.UnlockCost = CostStruct.DecodeCostStruct(Utils.Utils.LoadHashtable(tb, "unlock_cost"));
            this.ExplorationCost = CostStruct.DecodeCostStruct(Utils.Utils.LoadHashtable(tb, "exploration_cost"));
        }
    }
}
