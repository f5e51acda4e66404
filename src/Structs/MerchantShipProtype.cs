/*
 * Holds the level data of a merchant ship: capacity, hourly output and collect time in seconds,
 * read after the shared function ship columns.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class MerchantShipProtype:FunctionShipBaseProtype
    {
        public MerchantShipProtype()
        {
        }
        #region Properties
        /// <summary>
        /// 能力
        /// </summary>
        public int Capacity
        {
            private set;
            get;
        }

        /// <summary>
        /// 每小时产出
        /// </summary>
        public int Output
        {
            private set;
            get;
        }
        /// <summary>
        /// 可收取时长 单位:s
        /// </summary>
        public int CollectTime
        {
            private set;
            get;
        }
        #endregion Properties

        public override void Load(Hashtable tb)
        {
            base.Load(tb);
            Capacity = Utils.Utils.LoadInt(tb, "capacity");
            Output = Utils.Utils.LoadInt(tb, "output");
            // This column uses the camel case key "collectTime", while the others here use lower
            // case.
            CollectTime = Utils.Utils.LoadInt(tb, "collectTime");
        }
    }
}
