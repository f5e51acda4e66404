/*
 * Holds an amount for each currency and converts it to and from hashtables, JSON and CommonCost
 * lists. The static checks compare a cost against the local player's balances in ShareData,
 * reporting the first shortfall and, in GetResourceLacked, how much of each currency is missing.
 */
using System.Collections;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Utils;
using System;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class CostStruct
    {
        public float RealDollar;
        public int Gold;
        public int Gem;
        public int Mineral;
        public int Honor;

        public CostStruct()
        {
        }

        /// <summary>
        /// A null source leaves every amount at zero.
        /// </summary>
        public CostStruct(CostStruct other)
        {
            if (other != null)
            {
                this.RealDollar = other.RealDollar;
                this.Gold = other.Gold;
                this.Gem = other.Gem;
                this.Mineral = other.Mineral;
                this.Honor = other.Honor;
            }
        }

        public string ToJsonString()
        {
            return UtilsJson.JsonEncode(EncodeCostStruct(this));
        }

        /// <summary>
        /// Only positive amounts are listed, in the order Gold, Gem, Mineral, Honor; RealDollar is
        /// never included.
        /// </summary>
        public CommonCost[] ToCommonCostItems()
        {
            List<CommonCost> setList = new List<CommonCost>();

            if (this.Gold > 0)
            {
                setList.Add(new CommonCost(EnumCostType.Gold, this.Gold));
            }

            if (this.Gem > 0)
            {
                setList.Add(new CommonCost(EnumCostType.Gem, this.Gem));
            }

            if (this.Mineral > 0)
            {
                setList.Add(new CommonCost(EnumCostType.Mineral, this.Mineral));
            }

            if (this.Honor > 0)
            {
                setList.Add(new CommonCost(EnumCostType.Honor, this.Honor));
            }

            return setList.ToArray();
        }

        /// <summary>
        /// Changes the left operand in place and returns that same object. Convert.ToInt32 rounds
        /// halves to the even neighbour, so with a factor of 0.5 a Gold of 15 becomes 8 and a Gem
        /// of 5 becomes 2. RealDollar is rounded to a whole number too, e.g. 4.99 times 1 becomes
        /// 5.
        /// </summary>
        public static CostStruct operator *(CostStruct cost, float multiply)
        {
            cost.Gem = Convert.ToInt32(cost.Gem * multiply);
            cost.Gold = Convert.ToInt32(cost.Gold * multiply);
            cost.Honor = Convert.ToInt32(cost.Honor * multiply);
            cost.Mineral = Convert.ToInt32(cost.Mineral * multiply);
            cost.RealDollar = Convert.ToInt32(cost.RealDollar * multiply);

            return cost;
        }

        /// <summary>
        /// Writes only positive amounts under the keys gold, mineral, gem, real and honor, so zero
        /// amounts are left out of the JSON.
        /// </summary>
        public static Hashtable EncodeCostStruct(CostStruct cost)
        {
            Hashtable costHashtable = new Hashtable();

            if (cost.Gold > 0)
                costHashtable["gold"] = cost.Gold;
            if (cost.Mineral > 0)
                costHashtable["mineral"] = cost.Mineral;
            if (cost.Gem > 0)
                costHashtable["gem"] = cost.Gem;
            if (cost.RealDollar > 0)
                costHashtable["real"] = cost.RealDollar;

            if (cost.Honor > 0)
                costHashtable["honor"] = cost.Honor;

            return costHashtable;
        }

        /// <summary>
        /// Reads all five keys; RealDollar is the only one loaded as a float.
        /// </summary>
        public static CostStruct DecodeCostStruct(Hashtable tb)
        {
            CostStruct cost = new CostStruct()
                                  {
                                      Gold = Utils.Utils.LoadInt(tb, "gold"),
                                      Mineral = Utils.Utils.LoadInt(tb, "mineral"),
                                      Gem = Utils.Utils.LoadInt(tb, "gem"),
                                      RealDollar = Utils.Utils.LoadFloat(tb, "real"),
                                      Honor = Utils.Utils.LoadInt(tb, "honor"),
                                  };

            return cost;
        }

        /// <summary>
        /// Checks Gold, Mineral, Gem and Honor in that order and returns the first that exceeds the
        /// player's balance, so only one shortfall is reported.
        /// </summary>
        public static EnumFaildType IsEnoughCost(CostStruct cost)
        {
            if (cost.Gold > ShareData.Instance.LocalPlayer.Gold)
            {
                return EnumFaildType.GoldNotEnough;
            }
            else if (cost.Mineral > ShareData.Instance.LocalPlayer.Mineral)
            {
                return EnumFaildType.MineralNotEnough;
            }
            else if (cost.Gem > ShareData.Instance.LocalPlayer.Gem)
            {
                return EnumFaildType.GemNotEnough;
            }
            else if (cost.Honor > ShareData.Instance.LocalPlayer.Honor)
            {
                return EnumFaildType.HonorNotEnough;
            }
            else
                return EnumFaildType.None;
        }

        /// <summary>
        /// Returns false with an all-zero costLacked when everything is affordable. Otherwise each
        /// short currency gets its missing amount: a cost of 100 gold and 10 gem against 60 gold
        /// and 4 gem gives 40 gold and 6 gem lacking, with failType GoldNotEnough.
        /// </summary>
        public static bool GetResourceLacked(CostStruct cost, out CostStruct costLacked, out EnumFaildType failType )
        {
            costLacked = new CostStruct();
            failType = CostStruct.IsEnoughCost(cost);

            //所有资源都不缺少的情况:
            if (failType == EnumFaildType.None)
                return false;

            if (cost.Gold > ShareData.Instance.LocalPlayer.Gold)
            {
                costLacked.Gold = cost.Gold - ShareData.Instance.LocalPlayer.Gold;
            }
            if (cost.Mineral > ShareData.Instance.LocalPlayer.Mineral)
            {
                costLacked.Mineral = cost.Mineral - ShareData.Instance.LocalPlayer.Mineral;
            }
            if (cost.Gem > ShareData.Instance.LocalPlayer.Gem)
            {
                costLacked.Gem = cost.Gem - ShareData.Instance.LocalPlayer.Gem;
            }
            if (cost.Honor > ShareData.Instance.LocalPlayer.Honor)
            {
                costLacked.Honor = cost.Honor - ShareData.Instance.LocalPlayer.Honor;
            }
            
            return true;
        }
    }
}
