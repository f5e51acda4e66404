/*
 * Holds one guild member's figures as parsed from a server entry. Guild.LoadGuildMembersData
 * creates one of these for each element of the members array, links it back to the guild and sets
 * its rank after sorting.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Logic
{
    /// <summary>
    /// 军团成员数据
    /// </summary>
    public class GuildMemberData
    {
        public int guildMembersType = 1;//成员的职位
        public Guild belongedToGuild;//属于哪一个Guild；
        public string userName; //用户名字
        public int level;       //用户等级
        public int medal;       //功勋
        public int uin;         //uin
        public int leagueLevel;//军团英雄榜等级
        public int coinsDonated; //捐赠资源的金币数
        public int coinsReceived;//经过捐赠的金币数
        public int rankInGuild;//排名星级
        public int donationShipGainExp;  // 军团天舟获得经验
        public bool isOnline;   //是否在线


        public GuildMemberData()
        {
        }

        public void LoadGuildMemberData(Hashtable itemHashtable)
        {
            // The info and leagueinfo sections are optional and independent of each other. A
            // missing section leaves its fields at their current values, so guildMembersType stays
            // at 1. itemHashtable itself must not be null.
            if (itemHashtable.ContainsKey("info"))
            {
                Hashtable hashtable = Utils.Utils.LoadHashtable(itemHashtable, "info");
                guildMembersType = Utils.Utils.LoadInt(hashtable, "member_type");
                userName = Utils.Utils.LoadString(hashtable, "user_name");
                level = Utils.Utils.LoadInt(hashtable, "level");
                medal = Utils.Utils.LoadInt(hashtable, "medal");
                uin = Utils.Utils.LoadInt(hashtable, "uin");
                coinsDonated = Utils.Utils.LoadInt(hashtable, "coins_donated");
                coinsReceived = Utils.Utils.LoadInt(hashtable, "coins_received");
                donationShipGainExp = Utils.Utils.LoadInt(hashtable, "donation_gain_exp_count");
                // Only is_online equal to 1 counts as online; any other number gives false.
                isOnline = Utils.Utils.LoadInt(hashtable, "is_online") == 1 ? true : false;
            }
            if (itemHashtable.ContainsKey("leagueinfo"))
            {
                Hashtable hashtable1 = Utils.Utils.LoadHashtable(itemHashtable, "leagueinfo");
                leagueLevel = Utils.Utils.LoadInt(hashtable1, "current_league_level", 1);
            }
        }

        public void GuildTypeChange(int type)//更新成员的职位
        {
            guildMembersType = type;
        }
    }
}
