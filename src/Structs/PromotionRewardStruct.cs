/*
 * Decodes a promotion reward, a chest id and a league level, from the nested chest table of a
 * hashtable.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// 晋级奖励结构
    /// </summary>
    public class PromotionRewardStruct
    {
        public string ChestID;
        public int LeagueLevel;

        public PromotionRewardStruct()
        {
        }

        public static PromotionRewardStruct DecodePromotionRewardStruct(Hashtable tb)
        {
            // Both values come from the inner chest table, not from tb itself.
            Hashtable chest = Utils.Utils.LoadHashtable(tb, "chest");
            PromotionRewardStruct prs = new PromotionRewardStruct()
                                            {
                                                ChestID = Utils.Utils.LoadString(chest, "chest_id"),
                                                LeagueLevel = Utils.Utils.LoadInt(chest, "league_level"),
                                            };

            return prs;
        }
    }
}
