/*
 * Models a guild on the client. GuildSymbol converts the emblem between JSON and a Hashtable.
 * Guild is filled from server hashtables through Parse, LoadBaseInfo or UpdtaeGuildBaseInfo, and
 * keeps a member list sorted by medal and then level, with 1-based ranks. Three countdown
 * properties each pair a stored duration with the timestamp at which it was set, and work out what
 * remains when read. The donation notice list is fetched over the network, and its success and
 * failure callbacks are kept in fields between the request and its response or a timeout retry.
 * Methods that touch mPlayer need the PlayerModel constructor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MELVITIA.Neton;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.GuildChat;


namespace Telnenex.SailCraft.Game.Logic
{
    /// <summary>
    /// 军团的图章定义
    /// </summary>
    public class GuildSymbol
    {
        public GuildSymbol(string background, string shade, string pattern)
        {
            this.background = background;
            this.shade = shade;
            this.pattern = pattern;
        }

        /// <summary>
        /// Copies the three strings, so fields on the new symbol can be reassigned without changing
        /// the source object.
        /// </summary>
        public GuildSymbol(GuildSymbol symbol)
        {
            background = symbol.background;
            shade = symbol.shade;
            pattern = symbol.pattern;
        }
        public string background = null;
        public string shade = null;
        public string pattern = null;

        /// <summary>
        /// One shared instance. Parse returns this very object on input it cannot use, so changing
        /// fields on such a result changes the default seen everywhere.
        /// </summary>
        public static GuildSymbol DefaultSymbol = new GuildSymbol("background01", "shading01", "pattern01");

        public static GuildSymbol Parse(string guildSymbolJsonString)
        {
            // The decoded value is cast with as, so anything the decoder returns that is not a
            // Hashtable falls back to DefaultSymbol.
            Hashtable guildSymbolHashtable = Telnenex.SailCraft.Utils.UtilsJson.JsonDecode(guildSymbolJsonString) as Hashtable;
            if (guildSymbolHashtable == null)
            {
                return DefaultSymbol;
            }

            string background = Utils.Utils.LoadString(guildSymbolHashtable, "background");
            string shade = Utils.Utils.LoadString(guildSymbolHashtable, "shade");

            string pattern = Utils.Utils.LoadString(guildSymbolHashtable, "pattern");

            return new GuildSymbol(background, shade, pattern);
        }

        /// <summary>
        /// Uses the same three keys that Parse reads.
        /// </summary>
        public Hashtable ToHashtable()
        {
            Hashtable guildSymbolHashtable = new Hashtable();
            guildSymbolHashtable.Add("background", background);
            guildSymbolHashtable.Add("shade", shade);
            guildSymbolHashtable.Add("pattern", pattern);
            return guildSymbolHashtable;
        }

        public string ToJsonString()
        {
            return UtilsJson.JsonEncode(ToHashtable());
        }

        /// <summary>
        /// Returns the JSON form, so logging a symbol or joining it into a string emits JSON.
        /// </summary>
        public override string ToString()
        {
            return ToJsonString();
        }
    }

    /// <summary>
    /// 军团类
    /// </summary>
    public class Guild
    {
        public int guildType = 1;//军团是猎食1还是竞技0
        public string guildName;
        public GuildSymbol guildSymbol;  //图章
        public string guildDesc;
        public int medalLimit;      //申请军团的功勋限制
        public string guildId;
        public int guildMedalNum;       //军团功勋
        public int creatorPlayerUin;    //创建者的uin
        public int chairmanUin;         //军团长的uin
        public int maxMemebersCount;  //军团的最大成员的个数
        public int members;           //军团的当前成员的数量
        public int guildPositionType; //玩家在军团里面的职位
        public int guildDonationShipTotalExp; //军团天舟总经验
        /// <summary>
        /// Stays null until a load that includes a members array; GuildMembersList returns null in
        /// that state.
        /// </summary>
        private List<GuildMemberData> guildMembersList;   //成员的列表
        private PlayerModel mPlayer;
        public List<GuildChatDonation> mDonationNotifyList = new List<GuildChatDonation>();

        public Guild()
        {
        }

        public Guild(PlayerModel player)
        {
            mPlayer = player;
        }

        /// <summary>
        /// True only when the last LoadBaseInfo call saw a members array.
        /// LastLoadGuildDetailsTimestamp then holds the load time, or -1 when no array was seen.
        /// </summary>
        public bool HasLoadGuildDetails { get; private set; }
        public long LastLoadGuildDetailsTimestamp { get; private set; }


        // 请求发射天舟
        private long mRestTime = 0;  //间隔时间
        public int donationRemainExpPerDay=0;
        private long mResetStampForRestTime = 0; //初始化时间
        /// <summary>
        /// Setting stores the duration and stamps the current time; reading subtracts the time
        /// elapsed since then and floors the result at 0. Example: set to 300 at stamp 1000, a read
        /// at stamp 1120 returns 180 and a read at 1400 returns 0. Units are those of
        /// TimeUtils.GetTimeStamp.
        /// </summary>
        public long RequestDonationShipRestTime
        {
            get
            {
                long currentStamp = TimeUtils.GetTimeStamp();
                long usedtime = currentStamp - mResetStampForRestTime;
                long restTime = mRestTime - usedtime;
                if (restTime > 0)
                {
                    return restTime;
                }
                return 0;
            }
            set
            {
                mRestTime = value;
                mResetStampForRestTime = TimeUtils.GetTimeStamp();
            }
        }


        // 捐赠给天舟后
        private long mTotalTime = 0;  //间隔时间
        private long mStampForRestTime = 0; //初始化时间
        /// <summary>
        /// Same countdown scheme with its own duration and stamp pair, so setting one countdown
        /// never resets another.
        /// </summary>
        public long DonationRestTime
        {
            get
            {
                long currentStamp = TimeUtils.GetTimeStamp();
                long usedtime = currentStamp - mStampForRestTime;

                long restTime = mTotalTime - usedtime;
                if (restTime > 0)
                {
                    return restTime;
                }
                return 0;
            }
            set
            {
                mTotalTime = value;
                mStampForRestTime = TimeUtils.GetTimeStamp();
            }
        }

        /// <summary>
        /// A third independent countdown pair, read through EveryDayRestDonationTime; a remaining
        /// time at or below zero reads as 0.
        /// </summary>
        private long mEveryDayRestTime = 0;  //间隔时间
        private long mResetStampForEveryDayRestTime = 0; //初始化时间
        /// <summary>
        /// 每天的剩余多少个时间用于捐赠资源
        /// </summary>
        public long EveryDayRestDonationTime
        {
            get
            {
                long currentStamp = TimeUtils.GetTimeStamp();
                long usedtime = currentStamp - mResetStampForEveryDayRestTime;
                long restTime = mEveryDayRestTime - usedtime;
                if (restTime > 0)
                {
                    return restTime;
                }
                return 0;
            }
            set
            {
                mEveryDayRestTime = value;
                mResetStampForEveryDayRestTime = TimeUtils.GetTimeStamp();
            }
        }

        // 军团捐赠信息列表
        public List<GuildChatDonation> DonationNotifyList
        {
            get
            {
                // Returns the live list, not a copy. The response handler clears and refills this
                // same object, so anyone holding the reference sees the updates.
                return mDonationNotifyList;
            }
        }


        /// <summary>
        /// 获取所有成员的数据
        /// </summary>
        public List<GuildMemberData> GuildMembersList
        {
            get
            {
                if (guildMembersList != null)
                {
                    return guildMembersList;
                }
                return null;
            }
        }

        /// <summary>
        /// 获取最新的数据成员数量
        /// </summary>
        /// <returns></returns>
        public int GetGuildMemberCount()
        {
            // Counts the loaded list, which can differ from members, the count parsed from
            // guild_members. Returns 0 before any member load.
            if (guildMembersList == null)
            {
                return 0;
            }
            return guildMembersList.Count;
        }



        public string GuildId
        {
			get
			{
				return this.guildId;
			}
		}

        /// <summary>
        /// 解析主界面成员信息hashtable
        /// </summary>
        /// <param name="dataHashTable"></param>
        /// <returns></returns>
        public static Guild Parse(Hashtable dataHashTable)
        {
            // Accepts either a wrapper holding guild_info or the guild table itself. An empty or
            // missing guild_id returns null rather than a Guild, and the Guild built here has no
            // PlayerModel.
            Hashtable players_guild_hashtable;
            if (!dataHashTable.Contains("guild_info"))
            {
                players_guild_hashtable = dataHashTable;
            }
            else
            {
                players_guild_hashtable = Utils.Utils.LoadHashtable(dataHashTable, "guild_info");
            }
            string guild_id = Utils.Utils.LoadString(players_guild_hashtable, "guild_id");
            if (string.IsNullOrEmpty(guild_id))
            {
                return null;
            }
            // Parse passes the unwrapped table, so LoadBaseInfo looks for the members array inside
            // the guild_info table itself.
            Guild playerGuild = new Guild();
            playerGuild.LoadBaseInfo(players_guild_hashtable);
            return playerGuild;
        }


        /// <summary>
        /// 解析军团的基本信息（包含成员列表时一并加载成员数据）
        /// </summary>
        /// <param name="dataHashTable"></param>
        public void LoadBaseInfo(Hashtable dataHashTable)
        {
            Hashtable guildInfoHashtable;
            // Uses the same wrapper rule as Parse. Scalar fields come from the inner table, but
            // members is read from the table passed in, so for a wrapped payload the members array
            // sits beside guild_info.
            if (!dataHashTable.Contains("guild_info"))
            {
                guildInfoHashtable = dataHashTable;
            }
            else
            {
                guildInfoHashtable = Utils.Utils.LoadHashtable(dataHashTable, "guild_info");
            }
            chairmanUin = Utils.Utils.LoadInt(guildInfoHashtable, "guild_chairman", chairmanUin);
            creatorPlayerUin = Utils.Utils.LoadInt(guildInfoHashtable, "guild_creator", creatorPlayerUin);
            guildDesc = Utils.Utils.LoadString(guildInfoHashtable, "guild_desc", guildDesc);
            medalLimit = Utils.Utils.LoadInt(guildInfoHashtable, "guild_join_condition", medalLimit);
            guildName = Utils.Utils.LoadString(guildInfoHashtable, "guild_name", guildName);
            // The symbol is always replaced with the output of GuildSymbol.Parse. Unlike the other
            // reads here, no current value is passed along for it.
            guildSymbol = GuildSymbol.Parse(Utils.Utils.LoadString(guildInfoHashtable, "guild_symbol"));
            guildType = Utils.Utils.LoadInt(guildInfoHashtable, "guild_type", guildType);
            guildId = Utils.Utils.LoadString(guildInfoHashtable, "guild_id", guildId);
            guildMedalNum = Utils.Utils.LoadInt(guildInfoHashtable, "guild_reputation", guildMedalNum);
            guildDonationShipTotalExp = Utils.Utils.LoadInt(guildInfoHashtable, "donation_gain_exp_total_count", guildDonationShipTotalExp);
            members = Utils.Utils.LoadInt(guildInfoHashtable, "guild_members", members);
            maxMemebersCount = Utils.Utils.LoadInt(guildInfoHashtable, "guild_max_member", maxMemebersCount);
            guildPositionType = Utils.Utils.LoadInt(guildInfoHashtable, "guild_member_type", guildPositionType);
            ArrayList membersArrayList = Utils.Utils.LoadArrayList(dataHashTable, "members");
            // A members array marks a detail load: the flag and timestamp are set and the list is
            // rebuilt.
            if (membersArrayList != null)
            {
				HasLoadGuildDetails = true;
				LastLoadGuildDetailsTimestamp = TimeUtils.GetTimeStamp();
                LoadGuildMembersData(membersArrayList);
            }
            else
            {
				// Without a members array the flags say details are not loaded, but any member
				// list loaded earlier is left as it was.
				LastLoadGuildDetailsTimestamp = -1;
                HasLoadGuildDetails = false;
            }
        }

        /// <summary>
        /// Does the same scalar reads as LoadBaseInfo on an already unwrapped table. It does not
        /// touch the member list or the detail flags.
        /// </summary>
        public void UpdtaeGuildBaseInfo(Hashtable guildInfoHashtable)
        {
            chairmanUin = Utils.Utils.LoadInt(guildInfoHashtable, "guild_chairman", chairmanUin);
            creatorPlayerUin = Utils.Utils.LoadInt(guildInfoHashtable, "guild_creator", creatorPlayerUin);
            guildDesc = Utils.Utils.LoadString(guildInfoHashtable, "guild_desc", guildDesc);
            medalLimit = Utils.Utils.LoadInt(guildInfoHashtable, "guild_join_condition", medalLimit);
            guildName = Utils.Utils.LoadString(guildInfoHashtable, "guild_name", guildName);
            guildSymbol = GuildSymbol.Parse(Utils.Utils.LoadString(guildInfoHashtable, "guild_symbol"));
            guildType = Utils.Utils.LoadInt(guildInfoHashtable, "guild_type", guildType);
            guildId = Utils.Utils.LoadString(guildInfoHashtable, "guild_id", guildId);
            guildMedalNum = Utils.Utils.LoadInt(guildInfoHashtable, "guild_reputation", guildMedalNum);
            guildDonationShipTotalExp = Utils.Utils.LoadInt(guildInfoHashtable, "donation_gain_exp_total_count", guildDonationShipTotalExp);
            members = Utils.Utils.LoadInt(guildInfoHashtable, "guild_members", members);
            maxMemebersCount = Utils.Utils.LoadInt(guildInfoHashtable, "guild_max_member", maxMemebersCount);
            guildPositionType = Utils.Utils.LoadInt(guildInfoHashtable, "guild_member_type", guildPositionType);

        }

        /// <summary>
        /// 加载军团成员数据
        /// </summary>
        /// <param name="membersArrayList"></param>
        void LoadGuildMembersData(ArrayList membersArrayList)
        {
            // The list object is created once and reused. Clear empties it in place, so holders of
            // the GuildMembersList reference see the new contents.
            if (guildMembersList == null)
            {
                guildMembersList = new List<GuildMemberData>();
            }
            guildMembersList.Clear();
            if (membersArrayList != null)
            {
                for (int i = 0; i < membersArrayList.Count; i++)
                {
                    // Each element is cast with as, so an element that is not a Hashtable reaches
                    // LoadGuildMemberData as null, and that method needs a non-null table.
                    Hashtable member = membersArrayList[i] as Hashtable;
                    GuildMemberData data = new GuildMemberData();
                    data.LoadGuildMemberData(member);
                    // The back-reference lets a member entry reach the guild that owns it.
                    data.belongedToGuild = this;
                    guildMembersList.Add(data);
                }
                // After sorting, ranks follow position, starting at 1 for the first entry. Entries
                // tied on medal and level still get distinct ranks, in whatever order the unstable
                // List.Sort leaves them.
                guildMembersList.Sort(SortGuildMember);
                for (int i = 0; i < guildMembersList.Count; i++)
                {
                    GuildMemberData tempData = guildMembersList[i];
                    tempData.rankInGuild = i + 1;
                }
            }
        }


        /// <summary>
        /// Counts the entries marked isOnline in the last loaded list; returns 0 when no list has
        /// been loaded.
        /// </summary>
        public int GetGuildMemberOnLineCount()
        {
            int count = 0;
            if (guildMembersList !=null && guildMembersList.Count >0)
            {
                foreach (GuildMemberData data  in guildMembersList)
                {
                    if (data.isOnline == true)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// 排序军团成员列表
        /// </summary>
        /// <param name="member1"></param>
        /// <param name="member2"></param>
        /// <returns></returns>
        public static int SortGuildMember(GuildMemberData member1, GuildMemberData member2)
        {
            // Puts higher medal first, then higher level; equal medal and level returns 0.
            // Example: medal 50 against 30 returns -1, so the 50 entry comes first. With medals
            // both 40 and levels 12 against 15, it returns 1, which puts level 15 ahead.
            if (member1.medal < member2.medal)
            {
                return 1;
            }
            else if (member1.medal > member2.medal)
            {
                return -1;
            }
            else if (member1.level < member2.level)
            {
                return 1;
            }
            else if (member1.level > member2.level)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// 获取当前玩家所在军团的等级
        /// </summary>
        /// <returns></returns>
        public int GetGuildLevel()
        {
            // Takes the level of the player's guild ship model and subtracts one, so ship level 3
            // gives guild level 2.
            return mPlayer.FleetModel.GuildShipModel.Level - 1;
        }


        /// <summary>
        /// 判断当前玩家是否是军团长
        /// </summary>
        /// <returns></returns>
        public bool IsChairMan()
        {
            // chairmanUin comes from the guild_chairman key read in LoadBaseInfo or
            // UpdtaeGuildBaseInfo.
            return (mPlayer.Uin == chairmanUin);
        }

        public void Clear()
        {
            guildName = string.Empty;
            guildSymbol = null;
            guildDesc = string.Empty;
            guildType = 1;
            medalLimit = 0;
            guildId = null;
            creatorPlayerUin = 0;
            chairmanUin = 0;
            maxMemebersCount = 0;
            // The position type is reset on the player's MyGuild, which may be a different object
            // from this one. The member list, members, guildMedalNum and the detail flags keep
            // their values.
            mPlayer.MyGuild.guildPositionType = 0;
            guildDonationShipTotalExp = 0;
            DonationNotifyList.Clear();
        }

        /// <summary>
        /// 更新当前玩家在军团里面的职位
        /// </summary>
        /// <param name="postion"></param>
        public void UpgradeGuildPositionType(int postion)
        {
            // Writes the position to the player's MyGuild and to every member entry whose uin
            // matches the player, keeping the two in step.
            mPlayer.MyGuild.guildPositionType = postion;
            if (guildMembersList != null)
            {
                foreach (GuildMemberData data in guildMembersList)
                {
                    if (data != null && data.uin == mPlayer.Uin)
                    {
                        data.guildMembersType = postion;
                    }
                }
            }
        }

        /// <summary>
        /// 请求军团捐赠列表信息
        /// </summary>
        /// <param name="onRequestSucceed"></param>
        /// <param name="onRequestFailed"></param>
        public void RequestDonationNotifyList(System.Action onRequestSucceed, System.Action<string> onRequestFailed)
        {
            // The callbacks are stored in fields, so a second call made before the first response
            // replaces the first caller's callbacks.
            mRequestDonationNotifyListSucceed = onRequestSucceed;
            mRequestDonationNotifyListFailed = onRequestFailed;
            
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            // Op 26 together with subcmd get_donation_notify_list selects the request. The 10f
            // passed to SendNetonMsg is the wait before the timeout handler runs.
            payload.Add("op", 26);
            payload.Add("subcmd", "get_donation_notify_list");
            NetonMsgGuild netonMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netonMsgGuild,
                OnRequestDonationNotifyListResponse, 10f, OnRequestDonationNotifyListTimeout);
        }

        private System.Action mRequestDonationNotifyListSucceed;
        private System.Action<string> mRequestDonationNotifyListFailed;
        
        private void OnRequestDonationNotifyListTimeout(NetonTalk talk)
        {
            LoggerSingleton<NetonLogger>.Info("OnRequestDonationNotifyListTimeout");
            // The retry button resends the request with the callbacks stored at the last call.
            UINetworkError.ShowMsgTimeoutOnlyOK(talk, OnRequestDonationNotifyListTimeoutRetryButtonClick);
        }

        private void OnRequestDonationNotifyListTimeoutRetryButtonClick(NetonTalk talk)
        {
            RequestDonationNotifyList(mRequestDonationNotifyListSucceed, mRequestDonationNotifyListFailed);
        }
        
        /// <summary>
        /// 请求军团捐赠列表回调
        /// </summary>
        /// <param name="talk"></param>
        private void OnRequestDonationNotifyListResponse(NetonTalk talk)
        {
            // A nonzero check result means failure. The server's msg string goes to the failure
            // callback, and the notice list is left untouched.
            if (UIUtils.CheckResponseSucc(talk) != 0)
            {
                if (mRequestDonationNotifyListFailed != null)
                {
                    NetonMsg msg = talk.GetResponseMsg();
                    Hashtable reseponesPayload = msg.GetPayloadHashtable();
                    string errMsg = Utils.Utils.LoadString(reseponesPayload, "msg");
                    mRequestDonationNotifyListFailed(errMsg);
                }
                return;
            }

            NetonMsg respone = talk.GetResponseMsg();
            Hashtable payload = respone.GetPayloadHashtable();
            Hashtable data = Utils.Utils.LoadHashtable(payload, "data");
            // The list is emptied before parsing, so a successful reply without data or
            // notify_list leaves it empty. The foreach casts each notify_list element to
            // Hashtable, so every element must be one.
            mDonationNotifyList.Clear();
            if (data != null)
            {
                ArrayList donationList = Utils.Utils.LoadArrayList(data, "notify_list");
                if (donationList != null)
                {
                    foreach (Hashtable donationItem in donationList)
                    {
                        GuildChatDonation donation = new GuildChatDonation();
                        donation.ParseHashtable(donationItem);
                        mDonationNotifyList.Add(donation);
                    }
                }
            }
            // The success callback fires once and is then cleared, while the failure callback
            // stays stored.
            if (mRequestDonationNotifyListSucceed != null)
            {
                mRequestDonationNotifyListSucceed();
                mRequestDonationNotifyListSucceed = null;
            }
        }
    }
}
