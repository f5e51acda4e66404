/*
 * Holds one upgrade step for battle ships of a given quality and level. The quality is not read
 * from the table but passed in by the caller through the two-argument Load, along with level,
 * cost, card, honor and gained experience read from the table. The one-argument Load does nothing,
 * so rows have to be loaded through the overload that takes a quality.
 */
using System.Collections;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    public class BattleShipUpgradeProtype : Protype
    {
        #region Properties
        /// <summary>
        /// A public field, unlike the other values, and set only from the quality argument of Load.
        /// </summary>
        public EnumShipQuality Quality;

        public int Level
        {
            private set;
            get;
        }

        /**
         * 升级消耗
         */
        public CostStruct Cost
        {
            private set;
            get;
        }
        /// <summary>
        /// 升级消耗碎片
        /// </summary>
        public int Card
        {
            private set;
            get;
        }

        /// <summary>
        /// 升级消耗 声望
        /// </summary>
        public int Honor
        {
            private set;
            get;
        }
        /// <summary>
        /// 升级所获得经验值
        /// </summary>
        public int GainExp
        {
            private set;
            get;
        }

        #endregion Properties

        #region Methods
        public override void Load(Hashtable tb,EnumShipQuality quality)
        {
            this.Quality = quality;
            Level = Utils.Utils.LoadInt(tb, "level");
            Cost = CostStruct.DecodeCostStruct(Utils.Utils.LoadHashtable(tb, "cost"));
            Card = Utils.Utils.LoadInt(tb, "card");
            Honor = Utils.Utils.LoadInt(tb, "honor");
            GainExp = Utils.Utils.LoadInt(tb, "gain_exp");
        }

        /// <summary>
        /// Leaves every property at its default, so a row loaded only through this overload has
        /// level 0 and a null Cost.
        /// </summary>
        public override void Load(Hashtable tb)
        {
        }
        #endregion Methods
    }
}
