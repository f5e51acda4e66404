/*
 * Holds the local player's account state parsed from server hashtables and passes changes to
 * listeners through public delegate fields. The constructor builds the guild, chat, friend and
 * message-dot modules. LoadBaseInfo then fills profile, bindings, skills, fleet, lineup, guild,
 * league and season data from one login table. Later replies go through LoadUserInfoChanged for
 * partial updates or UpdateUserInfo for full ones; each fires OnUserInfoChanged and, when the
 * level rises, OnPlayerLevelUp. Push notification messages for exploration, merchant, guild
 * donation and daily tasks are built and cancelled under matching ids taken from ship ids and Uin.
 * A per-player list of newly gained battleship ids is kept as JSON in PlayerPrefs and read back to
 * drive the new-ship indicator.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.GuildChat;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.MessageDot;
using Telnenex.SailCraft.Game.Social;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Common;
using UnitySimpleNotifier;
using Telnenex.SailCraft.Localization;
using ThirdParty;
using Telnenex.SailCraft.Bridge;

namespace Telnenex.SailCraft.Game.ShipModels
{    public class PlayerModel
    {
        /// <summary> 推送通知的最低间隔 </summary>
        private const int MIN_PUSH_NOTIFICATION_INTERVAL = 60;

        /// <summary>
        /// Computed once when the object is created, before the constructor body runs: the
        /// configured refresh value times 3600, so a missionRefreshTime of 24 yields 86400. It is
        /// the delay of the daily task message in GenerateAllTimeTaskPushNotificationMessage and,
        /// unlike the other delays there, is not raised to MIN_PUSH_NOTIFICATION_INTERVAL.
        /// </summary>
        private int dailyTaskPushNotificationInterval = SailCraftGlobalConfig.Instance.missionRefreshTime * 60 * 60;

        /// <summary>
        /// Builds a player from the full initial data table. FleetModel and SpellSkill are not
        /// created here; they are created inside LoadBaseInfo only when their keys appear in the
        /// table. MyNotAvailableBattleShipModel is created only through
        /// InitNotAvailableBattleShipModel.
        /// </summary>
        public PlayerModel(Hashtable dataHashtable)
        {
            MyGuild = new Guild(this);
            MyChat = new ChatModule(this);
            MyFriend = new FriendModule(this);
            MyMessageDot = new Game.MessageDot.MessageDot();

            // Must follow the module creation above, because LoadBaseInfo writes into MyGuild
            // through MyGuild.LoadBaseInfo and into MyMessageDot through LoadMessageDot.
            LoadBaseInfo(dataHashtable);
            // Created after LoadBaseInfo and given this instance, so it is constructed against a
            // player whose fields are already loaded.
            MyLeagueAndChestModelMgr = new LeagueAndChestModelMgr(this);
            MainQuestDataCrtl = new Game.MainQuest.MainQuestDataCtrl();
        }

        /// <summary>
        /// Starts empty and is passed as the fallback when uq_user_id is loaded, so a table without
        /// that key keeps the previous value.
        /// </summary>
        public string UqUserId = string.Empty;

        /// <summary>
        /// 阵型列表
        /// </summary>
        public List<BattleFormation> BattleFormationList { get; set; }

        /// <summary>
        /// Besides identifying the player, Uin is the notification id of the daily task message,
        /// Uin + 10 is the id of the guild donation message, and Uin prefixes the PlayerPrefs key
        /// of the new battleship list.
        /// </summary>
        public int Uin;

        /// <summary> 玩家名字 </summary>
        public string Name;

        /// <summary> 主船等级 </summary>
        public int Level;

        /// <summary> 主船经验 </summary>
        public int Exp;

        /// <summary> 玩家改名价格 </summary>
        public int ChangeNamePrice;

        /// <summary> 金币 </summary>
        public int Gold;

        /// <summary> 矿石 </summary>
        public int Mineral;

        /// <summary> 钻石 </summary>
        public int Gem;

        /// <summary> 荣誉 </summary>
        public int Honor;
        
        /// <summary>
        /// 在好友竞技场连胜次数
        /// </summary>
        public int FriendsWin;

        /// <summary> 玩家PVP总胜利次数 </summary>
        public int MatchWinTimes;

        /// <summary> 玩家PVP总失败次数 </summary>
        public int MatchLoseTimes;

        /// <summary>
        /// 累计获得战斗力
        /// </summary>
        public int MedalNum;

        /// <summary>
        /// 联赛等级
        /// </summary>
        public int LeagueLevel;

        /// <summary>
        /// 联赛结算赛季ID
        /// </summary>
        public int LeagueSettlementSeasonId = 0;

        /// <summary>
        /// 联赛结算奖励发放状态：领取（未领取）
        /// </summary>
        public int SeasonRewardStatus;

        /// <summary>
        /// 赛季结算信息
        /// </summary>
        public Hashtable SeasonRewardInfo;

        /// <summary>
        /// 赛季结算等级
        /// </summary>
        public int SeasonLeagueLevel;

        /// <summary> [服务器只有剧场才可以拿到] 玩家上赛季的联赛等级 </summary>
        public int LastLeagueLevel = 0;

        /// <summary> [服务器只有剧场才可以拿到] 玩家上赛季末的战斗力 </summary>
        public int LastLeagueMedal;

        /// <summary> [服务器只有剧场才可以拿到] 玩家历史传奇联赛的最高排名 </summary>
        public int BestLegendLeagueRank;

        /// <summary>
        /// 历史上最高进入的联赛等级
        /// </summary>
        public int BestLeagueLevel;

        /// <summary>
        /// 进入传奇竞技场的次数
        /// </summary>
        public int EnterLegendLeagueTimes;

        /// <summary>
        /// 帐号上次进入竞技场的赛季ID
        /// </summary>
        public int LastAccountLeagueSeasonId = 0;

        /// <summary>
        /// 总荣誉值
        /// </summary>
        public int TotalHonor;

        /// <summary>
        /// 军团排名
        /// </summary>
        public int LeagueLegendaryRank;

        /// <summary>
        /// 最大单次贡献值
        /// </summary>
        public int MaxDonation;

        /// <summary>
        /// 最大连胜场数
        /// </summary>
        public int MaxWinningStreak;

        /// <summary>
        /// 玩家PVP总胜利数
        /// </summary>
        public int WinPvpTimes;

        /// <summary>
        /// 收集的船的数量
        /// </summary>
        public int CollectBattleShip;

        /// <summary>
        /// 历史最高战斗力
        /// </summary>
        public int MaxMedal;

        /// <summary> 是否已经进行过应用市场评分操作 </summary>
        public bool HasDoneAppReviewAction;

        /// <summary>
        /// 最大连击
        /// </summary>
        public string MaxCombo;

        /// <summary> 玩家的军团信息 </summary>
        public Guild MyGuild;

        /// <summary> 玩家的聊天模块 </summary>
        public ChatModule MyChat;

        /// <summary> 玩家的小红点信息 </summary>
        public Game.MessageDot.MessageDot MyMessageDot;

        /// <summary> 玩家的技能数据 </summary>
        public SpellSkillData SpellSkill;

        /// <summary> 战斗回放的最大数量 </summary>
        public int MaxBattlePlayBackNumber;

        /// <summary>
        /// 玩家注册时间
        /// </summary>
        public int RegisterTime;

        /// <summary>
        /// 自动通知判断玩家已注册时间用的，从服务器发过来的一个非全局的参数
        /// </summary>
        public bool IsNewUser;

        /// <summary>
        /// Created lazily by LoadBaseInfo only when the table has a ships key. The notification
        /// methods and HaveNewBattleShipAndCanUpgradeDot read it without a null check, so they need
        /// it to exist first.
        /// </summary>
        public FleetModel FleetModel;

        /// <summary> 玩家的不可用战船列表模型 </summary>
        public NotAvailableBattleShipsModel MyNotAvailableBattleShipModel;

        /// <summary> 玩家的联赛息与宝箱信息模型 </summary>
        public  LeagueAndChestModelMgr MyLeagueAndChestModelMgr;

        /// <summary> 记录是否显示过礼包界面 </summary>
        public int LastShowGiftsPackgePromotionJulianDay = -1;

        /// <summary> 玩家的好友信息 </summary>
        public FriendModule MyFriend;

        /// <summary> 玩家升级委托 </summary>
        public delegate void PlayerLevelUpDelegate(int levelBeforeLevelUp, int expBeforeLevelUp);

        /// <summary> 玩家信息变化委托 </summary>
        public delegate void OnUserInfoChangedDelegate();

        /// <summary> 阵型变化委托 </summary>
        public delegate void BattleFormationChanged();

        /// <summary> 玩家的军团成员信息类型改变委托 </summary>
        public delegate void GuildMemberTypeChangedDelegate(GuildChatNotification guildChatNotification);

        /// <summary> 军团成员数量加一或减一委托 </summary>
        public delegate void GuildMemberEnterOrExitGuildChange();

        /// <summary> 玩家激活舰船委托 </summary>
        public delegate void ShipActiveDelegate(ShipModel shipModel);

        /// <summary> 玩家交換出戰戰船委托 </summary>
        public delegate void BattleShipExchangeDelegate(ShipModel shipModel);

        /// <summary> 玩家升级出战战船委托 </summary>
        public delegate void BattleShipUpgradeDelegate(ShipModel shipModel, bool battleFormationChanged);

        /// <summary> 母船升级委托 </summary>
        public delegate void MotherShipUpgradeDelegate(MotherShipModel motherShipModel);

        /// <summary> 实验室升级委托 </summary>
        public delegate void LabShipUpgradeDelegate(LabShipModel labShipModel);

        /// <summary> 商船升级委托 </summary>
        public delegate void MerchantShipUpgradeDelegate(MerchantShipModel merchantShipModel);

        /// <summary> 能源石矿厂升级委托 </summary>
        public delegate void EnergyShipUpgradeDelegate(EnergyShipModel energyShipModel);

        /// <summary> 军团船升级委托 </summary>
        public delegate void GuildShipUpgradeDelegate(GuildShipModel guildShipModel);

        /// <summary> 联赛等级升级委托 </summary>
        public delegate void LeagueLevelUpgradeDelegate();

        /// <summary>
        /// 军团贡献数据更新
        /// </summary>
        public delegate void DonationShipDataUpdate();

        public delegate void ReconnectDelegate();

        /// <summary> 更新玩家信息 </summary>
        public OnUserInfoChangedDelegate OnUserInfoChanged;

        /// <summary> 阵型变化时调用 </summary>
        public BattleFormationChanged OnBattleFormationChanged;

        /// <summary> 玩家升级 </summary>
        public PlayerLevelUpDelegate OnPlayerLevelUp;

        /// <summary> 当玩家的军团成员信息类型改变时调用 </summary>
        public GuildMemberTypeChangedDelegate OnGuildMemberTypeChanged;

        /// <summary> 当军团成员数量加一或减一时调用 </summary>
        public GuildMemberEnterOrExitGuildChange OnGuildMemberEnterOrExitGuildChange;

        /// <summary> 当收集到新的战船时调用激活船 </summary>
        public ShipActiveDelegate OnShipActive;

        /// <summary> 当玩家交換战船 </summary>
        public BattleShipExchangeDelegate OnBattleShipExchange;

        /// <summary> 当玩家升级出战战船 </summary>
        public BattleShipUpgradeDelegate OnBattleShipUpgrade;

        /// <summary> 当玩家升级母船 </summary>
        public MotherShipUpgradeDelegate OnMotherShipUpgrade;

        /// <summary> 当玩家升级实验室 </summary>
        public LabShipUpgradeDelegate OnLabShipUpgrade;

        /// <summary> 当玩家升级商船 </summary>
        public MerchantShipUpgradeDelegate OnMerchantShipUpgrade;

        /// <summary> 当玩家升级能源石矿厂 </summary>
        public EnergyShipUpgradeDelegate OnEnergyShipUpgrade;

        /// <summary> 当玩家升级军团船 </summary>
        public GuildShipUpgradeDelegate OnGuildShipUpgrade;

        /// <summary> 当玩家升级联赛 </summary>
        public LeagueLevelUpgradeDelegate OnLeagueLevelUpgrade;

        /// <summary> 更新军团船数据 </summary>
        public DonationShipDataUpdate OnDoantionShipDataUpdate;

        public ReconnectDelegate OnReconnect;
        /// <summary>
        /// 玩家改变 主線任務狀態委託
        /// </summary>
        public delegate void OnMainQuestStatusChangedDegate();

        /// <summary> 当主線任務狀態改变 </summary>
        public OnMainQuestStatusChangedDegate OnMainQuestStatusChanged;

        /// <summary>
        /// 主線任務 數據控制器
        /// </summary>
        public Game.MainQuest.MainQuestDataCtrl MainQuestDataCrtl { get; private set; }

        /// <summary>
        /// 当前战斗阵型
        /// </summary>
        public BattleFormation CurrentBattleFormation { get; set; }

        /// <summary>
        /// Rows of the active formation, or -1 when no formation has been loaded, so callers can
        /// tell an absent formation from a real size.
        /// </summary>
        public int CurrentBattleFormationRows
        {
            get
            {
                if (CurrentBattleFormation != null)
                {
                    return CurrentBattleFormation.Rows;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Same -1 rule as CurrentBattleFormationRows, applied to the column count.
        /// </summary>
        public int CurrentBattleFormationCols
        {
            get
            {
                if (CurrentBattleFormation != null)
                {
                    return CurrentBattleFormation.Cols;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary> 玩家绑定的第三方平台信息 </summary>
        public Dictionary<string, ThirdParty.BindedThridParty> bindedThirdPartyDict = new Dictionary<string, ThirdParty.BindedThridParty>();

        /// <summary>
        /// 是否绑定了facebbok第三方平台
        /// </summary>
        public bool HasBindFacebook
        {
            get
            {
                // A binding counts as present only when the dictionary holds the exact key
                // "facebook". The keys come from the bindType of each entry parsed in
                // LoadBaseInfo.
                if (bindedThirdPartyDict.ContainsKey("facebook"))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 获取已经绑定的 Facebook 对象信息
        /// </summary>
        public BindedThridParty BindedFacebook
        {
            get
            {
                // Checks HasBindFacebook first so the indexer, which throws KeyNotFoundException
                // on a missing key, is reached only when the entry exists; otherwise the property
                // returns null.
                if (HasBindFacebook)
                {
                    return bindedThirdPartyDict["facebook"];
                }
                return null;
            }
        }

        /// <summary>
        /// 玩家玩家好友uin哈希表
        /// </summary>
        public HashSet<int> FriendUinHashSet = new HashSet<int>();

        /// <summary>
        /// Forwards to MyMessageDot, which is created in the constructor and filled from
        /// message_dot in LoadBaseInfo.
        /// </summary>
        public int GetDotStatus(string key)
        {
            return MyMessageDot.GetDotStatus(key);
        }

        /// <summary>
        /// Also forwards to MyMessageDot; this class keeps no dot state of its own.
        /// </summary>
        public void DisableDotStatus(string key)
        {
            MyMessageDot.DisableDotStatus(key);
        }

        /// <summary>
        /// Must be called before HandleGainAndExchangeBattleShipData, which dereferences
        /// MyNotAvailableBattleShipModel. Calling it again replaces the model with a new one built
        /// from this player.
        /// </summary>
        public void InitNotAvailableBattleShipModel()
        {
            MyNotAvailableBattleShipModel = new NotAvailableBattleShipsModel(this);
        }

        /// <summary>
        /// 加载联赛信息
        /// </summary>
        /// <param name="dataHashtable"></param>
        public void LoadLeagueInfo(Hashtable dataHashtable)
        {
            // A null table, or one without leagueinfo, leaves every league field unchanged.
            if (null == dataHashtable)
            {
                return;
            }
            if (dataHashtable.ContainsKey("leagueinfo"))
            {
                Hashtable legueInfo = Utils.Utils.LoadHashtable(dataHashtable, "leagueinfo");
                // Each field passes its current value as the fallback, so keys absent from
                // leagueinfo keep what was loaded before. This lets the same method serve both the
                // login table and later update tables.
                LeagueLevel = Utils.Utils.LoadInt(legueInfo, "current_league_level", LeagueLevel);
                LastAccountLeagueSeasonId = Utils.Utils.LoadInt(legueInfo, "last_account_league_season_id", LastAccountLeagueSeasonId);
                LastLeagueLevel = Utils.Utils.LoadInt(legueInfo, "last_league_level", LastLeagueLevel);
                LastLeagueMedal = Utils.Utils.LoadInt(legueInfo, "last_medal", LastLeagueMedal);
                EnterLegendLeagueTimes = Utils.Utils.LoadInt(legueInfo, "enter_legend_league_times", EnterLegendLeagueTimes);
                BestLegendLeagueRank = Utils.Utils.LoadInt(legueInfo, "best_legend_league_rank", BestLegendLeagueRank);
                BestLeagueLevel = Utils.Utils.LoadInt(legueInfo, "best_league_level", BestLeagueLevel);
            }
        }

        /// <summary>
        /// 加载赛季结算信息
        /// </summary>
        /// <param name="dataHashtable"></param>
        public void LoadSeasonRewardInfo(Hashtable dataHashtable)
        {
            if (null == dataHashtable)
            {
                return;
            }
            if (dataHashtable.ContainsKey("season_reward_info"))
            {
                // Unlike LoadLeagueInfo, the three season fields below are read without a
                // fallback. They are only touched when season_reward_info exists and loads as a
                // non-null table, while SeasonRewardInfo itself is replaced whenever the key is
                // present.
                SeasonRewardInfo = Utils.Utils.LoadHashtable(dataHashtable, "season_reward_info");
                if (null != SeasonRewardInfo)
                {
                    SeasonLeagueLevel = Utils.Utils.LoadInt(SeasonRewardInfo, "league_level");
                    SeasonRewardStatus = Utils.Utils.LoadInt(SeasonRewardInfo, "status");
                    LeagueSettlementSeasonId = Utils.Utils.LoadInt(SeasonRewardInfo, "league_season_id");
                }
            }
        }

        /// <summary>
        /// Only builds the messages; scheduling is left to the caller, and
        /// CancelAllTimeTaskPushNotificationMessage cancels the same ids. The first constructor
        /// argument of each message is the remaining time in seconds.
        /// </summary>
        public List<PushNotificationMessage> GenerateAllTimeTaskPushNotificationMessage()
        {
            List<PushNotificationMessage> listPushNotification = new List<PushNotificationMessage>();
            for (int i = 0; i < FleetModel.ExplorationShipModelList.Count; i++)
            {
                // Only exploration ships that are Busy get a message, keyed by the ship's own Id.
                if (FleetModel.ExplorationShipModelList[i].WorkingStatus == ExplorationShipWorkingStatus.Busy)
                {
                    // Raises short remaining times to the 60 second minimum: a ship with 20
                    // seconds left is scheduled at 60, while one with 3600 left stays at 3600.
                    int restSeconds = Mathf.Max(Convert.ToInt32(FleetModel.ExplorationShipModelList[i].RestTime), MIN_PUSH_NOTIFICATION_INTERVAL);
                    PushNotificationMessage pushNotificationMessage = new PushNotificationMessage(restSeconds, FleetModel.ExplorationShipModelList[i].Id, MyLocalization.GetString("text_push_title_exploration_finished", true), MyLocalization.GetString("text_push_content_exploration_finished", true));
                    listPushNotification.Add(pushNotificationMessage);
                }
            }
            if (FleetModel.MerchantShipModel != null)
            {
                // The merchant time is a long, so Convert.ToInt32 throws OverflowException if it
                // is above int.MaxValue seconds.
                long merchantShipRestTimeInSeconds = FleetModel.MerchantShipModel.OutputGoldToReachCapacityLimitRestTimeInSeconds;
                int restSeconds = Mathf.Max(Convert.ToInt32(merchantShipRestTimeInSeconds), MIN_PUSH_NOTIFICATION_INTERVAL);
                PushNotificationMessage pushNotificationMessage = new PushNotificationMessage(restSeconds, FleetModel.MerchantShipModel.Id, MyLocalization.GetString("text_push_title_merchantship_full", true), MyLocalization.GetString("text_push_content_merchantship_full", true));
                listPushNotification.Add(pushNotificationMessage);
            }
            // A non-empty GuildId means the player is in a guild. The remaining time comes from
            // MyGuild.RequestDonationShipRestTime, which LoadBaseInfo sets from donation_time_info
            // or to 0; a value of 0 is raised to 60.
            if (!string.IsNullOrEmpty(MyGuild.GuildId))
            {
                long guildShipRestTime = MyGuild.RequestDonationShipRestTime;
                int restSeconds = Mathf.Max(Convert.ToInt32(guildShipRestTime), MIN_PUSH_NOTIFICATION_INTERVAL);
                // Uin + 10 gives the guild message its own id, separate from the daily task
                // message that uses Uin itself; for Uin 1001 the ids are 1011 and 1001.
                PushNotificationMessage pushNotificationMessage = new PushNotificationMessage(restSeconds, Uin + 10, MyLocalization.GetString("text_push_title_request_donation", true), MyLocalization.GetString("text_push_content_can_request_donation", true));
                listPushNotification.Add(pushNotificationMessage);
            }
            // The daily task message is added on every call, whatever the fleet or guild state.
            PushNotificationMessage dailyTaskPushNotificationMessage = new PushNotificationMessage(dailyTaskPushNotificationInterval, Uin, MyLocalization.GetString("text_push_title_quest_start", true), MyLocalization.GetString("text_push_content_quest_start", true));
            listPushNotification.Add(dailyTaskPushNotificationMessage);
            return listPushNotification;
        }

        /// <summary>
        /// Uses the same ids as GenerateAllTimeTaskPushNotificationMessage, but cancels every
        /// exploration ship's id regardless of WorkingStatus. This also covers ships whose status
        /// changed after the messages were built.
        /// </summary>
        public void CancelAllTimeTaskPushNotificationMessage()
        {
            for (int i = 0; i < FleetModel.ExplorationShipModelList.Count; i++)
            {
                SimpleNotifier.CancelNotification(FleetModel.ExplorationShipModelList[i].Id);
            }
            if (FleetModel.MerchantShipModel != null)
            {
                SimpleNotifier.CancelNotification(FleetModel.MerchantShipModel.Id);
            }
            // The guild message id is cancelled only while the player has a GuildId; the daily
            // task id Uin is cancelled on every call.
            if (!string.IsNullOrEmpty(MyGuild.GuildId))
            {
                SimpleNotifier.CancelNotification(Uin + 10);
            }
            SimpleNotifier.CancelNotification(Uin);
        }

        /// <summary>
        /// 加载出站阵型
        /// </summary>
        /// <param name="inFormationLineupHashtable">出站阵型哈希表</param>
        public void LoadInFormationLineup(Hashtable inFormationLineupHashtable)
        {
            // A null parse result leaves the current formation unchanged rather than clearing it.
            BattleFormation battleFormation = BattleFormation.Parse(this, inFormationLineupHashtable);
            if (battleFormation!=null)
            {
                CurrentBattleFormation = battleFormation;
            }
        }

        /// <summary>
        /// 加载阵型信息
        /// </summary>
        /// <param name="lineupInfoHashtable">阵型哈希表</param>
        public void LoadLineupsInfo(Hashtable lineupInfoHashtable)
        {
            // The list is created on first use and cleared on later calls, so afterwards it holds
            // only the lineup_list of this table.
            if (null == BattleFormationList)
            {
                BattleFormationList = new List<BattleFormation>();
            }
            else
            {
                BattleFormationList.Clear();
            }
            // The id of the active lineup. Each parsed formation whose Id matches it through
            // Equals becomes CurrentBattleFormation; if none matches, the previous
            // CurrentBattleFormation is kept.
            string inFormationLineUpId = Utils.Utils.LoadString(lineupInfoHashtable, "in_formation_lineup");

            ArrayList lineupListArrayList = Utils.Utils.LoadArrayList(lineupInfoHashtable, "lineup_list");
            if (lineupListArrayList != null)
            {
                for (int i = 0; i < lineupListArrayList.Count; i++)
                {
                    // Entries that are not hashtables, or that Parse turns into null, are skipped
                    // without affecting the others.
                    Hashtable battleFormationHashtable = lineupListArrayList[ i ] as Hashtable;
                    if (battleFormationHashtable != null)
                    {
                        BattleFormation battleFormation = BattleFormation.Parse(this, battleFormationHashtable);
                        if (battleFormation!=null)
                        {
                            BattleFormationList.Add(battleFormation);
                            if (inFormationLineUpId.Equals(battleFormation.Id))
                            {
                                CurrentBattleFormation = battleFormation;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a partial update: every field passes its current value as the fallback, so only
        /// keys present in the table change.
        /// </summary>
        public void LoadUserInfoChanged(Hashtable userInfoChangedHashtable)
        {
            if (null == userInfoChangedHashtable)
            {
                return;
            }

            // Captured before loading so the level-up check and the OnPlayerLevelUp arguments
            // refer to the values from before this update.
            int levelBeforeLevelUp = Level;
            int expBeforeLevelUp = Exp;

            Name = Utils.Utils.LoadString(userInfoChangedHashtable, "user_name", Name);
            Level = Utils.Utils.LoadInt(userInfoChangedHashtable, "level", Level);
            Exp = Utils.Utils.LoadInt(userInfoChangedHashtable, "exp", Exp);
            Gold = Utils.Utils.LoadInt(userInfoChangedHashtable, "gold", Gold);
            Mineral = Utils.Utils.LoadInt(userInfoChangedHashtable, "mineral", Mineral);
            Gem = Utils.Utils.LoadInt(userInfoChangedHashtable, "gem", Gem);
            MedalNum = Utils.Utils.LoadInt(userInfoChangedHashtable, "medal", MedalNum);
            FriendsWin = Utils.Utils.LoadInt(userInfoChangedHashtable, "friends_win", FriendsWin);
            MatchWinTimes = Utils.Utils.LoadInt(userInfoChangedHashtable, "win", MatchWinTimes);
            MatchLoseTimes = Utils.Utils.LoadInt(userInfoChangedHashtable, "lose", MatchLoseTimes);
            MaxMedal = Utils.Utils.LoadInt(userInfoChangedHashtable, "maxmedal", MaxMedal);
            LeagueLevel = Utils.Utils.LoadInt(userInfoChangedHashtable, "current_league_level", LeagueLevel);
            Honor = Utils.Utils.LoadInt(userInfoChangedHashtable, "honor", Honor);
            MaxCombo = Utils.Utils.LoadString(userInfoChangedHashtable, "maxcombo", MaxCombo);
            MaxWinningStreak = Utils.Utils.LoadInt(userInfoChangedHashtable, "maxwinningstreak", MaxWinningStreak);
            WinPvpTimes = Utils.Utils.LoadInt(userInfoChangedHashtable, "winpvptimes", WinPvpTimes);
            TotalHonor = Utils.Utils.LoadInt(userInfoChangedHashtable, "totalhonor", TotalHonor);
            MaxDonation = Utils.Utils.LoadInt(userInfoChangedHashtable, "maxdonation", MaxDonation);
            // Runs after the fields are loaded and before any listener is notified.
            ShareData.Instance.FakeLocalPlayerDataBeforeSecondBattleTuitionDone();
            if (null != userInfoChangedHashtable && userInfoChangedHashtable.ContainsKey("collect_ship_number"))
            {
                CollectBattleShip = Utils.Utils.LoadInt(userInfoChangedHashtable, "collect_ship_number");
            }

            // When guild_info is present, MyGuild.LoadBaseInfo is given the whole table. When it
            // is absent, guild state is left alone here, unlike UpdateUserInfo, which clears it.
            if (userInfoChangedHashtable.ContainsKey("guild_info"))
            {
                MyGuild.LoadBaseInfo(userInfoChangedHashtable);
            }

            // OnUserInfoChanged fires for every non-null table, even when no value actually
            // changed.
            if (OnUserInfoChanged != null)
            {
                OnUserInfoChanged();
            }

            // Only a rise fires the event; an equal or lower level does not. The SDK event is
            // reported only when OnPlayerLevelUp has a listener, and it receives the old level, so
            // going from 4 to 6 passes 4.
            if (Level > levelBeforeLevelUp)
            {
                if (OnPlayerLevelUp != null)
                {
                    SDKBridge.Instance.OnEventPlayerLevelUp(levelBeforeLevelUp);
                    OnPlayerLevelUp(levelBeforeLevelUp, expBeforeLevelUp);
                }
            }
        }

        /// <summary>
        /// Applies a full refresh of the info table. Most fields are read with no fallback, so a
        /// missing key sets them to whatever LoadInt or LoadString returns for it rather than
        /// keeping the current value. Only uq_user_id and maxdonation fall back to the current
        /// value.
        /// </summary>
        public void UpdateUserInfo(Hashtable dataHashtable)
        {
            // dataHashtable must be non-null, because ContainsKey is called on it directly for
            // guild_info below.
            Hashtable infoHashtable = Utils.Utils.LoadHashtable(dataHashtable, "info");

            int levelBeforeLevelUp = Level;
            int expBeforeLevelUp = Exp;

            Uin = Utils.Utils.LoadInt(infoHashtable, "uin");
            Name = Utils.Utils.LoadString(infoHashtable, "user_name");
            Level = Utils.Utils.LoadInt(infoHashtable, "level");
            Exp = Utils.Utils.LoadInt(infoHashtable, "exp");
            ChangeNamePrice = Utils.Utils.LoadInt(infoHashtable, "change_name_price");
            MedalNum = Utils.Utils.LoadInt(infoHashtable, "medal");
            Gold = Utils.Utils.LoadInt(infoHashtable, "gold");
            Mineral = Utils.Utils.LoadInt(infoHashtable, "mineral");
            Gem = Utils.Utils.LoadInt(infoHashtable, "gem");
            Honor = Utils.Utils.LoadInt(infoHashtable, "honor");
            FriendsWin = Utils.Utils.LoadInt(infoHashtable, "friends_win");
            MatchWinTimes = Utils.Utils.LoadInt(infoHashtable, "win");
            MatchLoseTimes = Utils.Utils.LoadInt(infoHashtable, "lose");
            MaxMedal = Utils.Utils.LoadInt(infoHashtable, "maxmedal");
            WinPvpTimes = Utils.Utils.LoadInt(infoHashtable, "winpvptimes");
            UqUserId = Utils.Utils.LoadString(infoHashtable, "uq_user_id", UqUserId);
            // is_new_user becomes true only for the exact value 1; any other loaded value gives
            // false.
            IsNewUser = Utils.Utils.LoadInt(infoHashtable, "is_new_user") == 1 ? true : false;
            MaxCombo = Utils.Utils.LoadString(infoHashtable, "maxcombo");
            MaxWinningStreak = Utils.Utils.LoadInt(infoHashtable, "maxwinningstreak");
            MaxDonation = Utils.Utils.LoadInt(infoHashtable, "maxdonation", MaxDonation);
            if (null != infoHashtable && infoHashtable.ContainsKey("register_time"))
            {
                // The current timestamp is passed as the fallback for LoadInt. This line is
                // reached only when the key exists; without the key, RegisterTime keeps its value.
                RegisterTime = Utils.Utils.LoadInt(infoHashtable, "register_time", Convert.ToInt32(TimeUtils.GetTimeStamp()));
            }
            if (null!=infoHashtable&&infoHashtable.ContainsKey("totalhonor"))
            {
                TotalHonor = Utils.Utils.LoadInt(infoHashtable, "totalhonor");
            }

            // When guild_info is present, the guild's base info is replaced and both guild
            // listeners fire, with OnGuildMemberTypeChanged receiving a null notification.
            if (dataHashtable.ContainsKey("guild_info"))
            {
                Hashtable guildInfoHashtable = Utils.Utils.LoadHashtable(dataHashtable, "guild_info");
                MyGuild.UpdtaeGuildBaseInfo(guildInfoHashtable);
                if (OnGuildMemberTypeChanged != null)
                {
                    OnGuildMemberTypeChanged(null);
                }
                if (OnGuildMemberEnterOrExitGuildChange != null)
                {
                    OnGuildMemberEnterOrExitGuildChange();
                }
            }
            else
            {
                // Without guild_info, an open guild window is closed first, then guild data and
                // guild chat are cleared, so the player is left with no guild state.
                if (UIGuild.IsActive())
                {
                    UIGuild.Instance.OnCloseButtonClick();
                }
                MyGuild.Clear();
                MyChat.ClearGuildChat();
            }

            // League fields use their own fallbacks in LoadLeagueInfo, so a table without
            // leagueinfo keeps them.
            LoadLeagueInfo(dataHashtable);
            if (OnUserInfoChanged != null)
            {
                OnUserInfoChanged();
            }

            // Same level-up rule as LoadUserInfoChanged, compared against the Level captured
            // before this refresh.
            if (Level > levelBeforeLevelUp)
            {
                if (OnPlayerLevelUp != null)
                {
                    SDKBridge.Instance.OnEventPlayerLevelUp(levelBeforeLevelUp);
                    OnPlayerLevelUp(levelBeforeLevelUp, expBeforeLevelUp);
                }
            }
        }

        /// <summary>
        /// Loads the initial table in a fixed order: bindings, profile, review flag, skills, fleet,
        /// active lineup, guild, league, season rewards, config, message dots, friends and donation
        /// times. dataHashtable must be non-null because ContainsKey is called on it directly.
        /// </summary>
        private void LoadBaseInfo(Hashtable dataHashtable)
        {
            ArrayList bindInfo = Utils.Utils.LoadArrayList(dataHashtable, "bindinfo");
            if (bindInfo!=null)
            {
                // foreach casts each element to Hashtable, so a non-hashtable entry throws
                // InvalidCastException. Dictionary.Add throws ArgumentException if two entries
                // share a bindType.
                foreach (Hashtable data in bindInfo)
                {
                    BindedThridParty btp = new BindedThridParty();
                    btp.Parse(data);
                    bindedThirdPartyDict.Add(btp.bindType, btp);
                }
            }
            Hashtable userInfo = Utils.Utils.LoadHashtable(dataHashtable, "info");
            Uin = Utils.Utils.LoadInt(userInfo, "uin");
            Name = Utils.Utils.LoadString(userInfo, "user_name");
            Level = Utils.Utils.LoadInt(userInfo, "level");
            Exp = Utils.Utils.LoadInt(userInfo, "exp");
            ChangeNamePrice = Utils.Utils.LoadInt(userInfo, "change_name_price");
            MedalNum = Utils.Utils.LoadInt(userInfo, "medal");
            Gold = Utils.Utils.LoadInt(userInfo, "gold");
            Mineral = Utils.Utils.LoadInt(userInfo, "mineral");
            Gem = Utils.Utils.LoadInt(userInfo, "gem");
            Honor = Utils.Utils.LoadInt(userInfo, "honor");
            FriendsWin = Utils.Utils.LoadInt(userInfo, "friends_win");
            MatchWinTimes = Utils.Utils.LoadInt(userInfo, "win");
            MatchLoseTimes = Utils.Utils.LoadInt(userInfo, "lose");
            MaxMedal = Utils.Utils.LoadInt(userInfo, "maxmedal");
            WinPvpTimes = Utils.Utils.LoadInt(userInfo, "winpvptimes");
            UqUserId = Utils.Utils.LoadString(userInfo, "uq_user_id", UqUserId);
            IsNewUser = Utils.Utils.LoadInt(userInfo, "is_new_user") == 1 ? true : false;
            MaxCombo = Utils.Utils.LoadString(userInfo, "maxcombo");
            MaxWinningStreak = Utils.Utils.LoadInt(userInfo, "maxwinningstreak");
            MaxDonation = Utils.Utils.LoadInt(userInfo, "maxdonation", MaxDonation);
            // The review flag is true only when userbittermap holds user_eappraise equal to 1;
            // without userbittermap it is reset to false.
            if (null != dataHashtable && dataHashtable.ContainsKey("userbittermap")) {
                Hashtable userbittermap = Utils.Utils.LoadHashtable(dataHashtable, "userbittermap");
                HasDoneAppReviewAction = Utils.Utils.LoadInt(userbittermap, "user_eappraise") == 1 ? true : false;
            } else {
                HasDoneAppReviewAction = false;
            }
            if (null != userInfo && userInfo.ContainsKey("collect_ship_number"))
            {
                CollectBattleShip = Utils.Utils.LoadInt(userInfo, "collect_ship_number");
            }

            if (null!=userInfo&&userInfo.ContainsKey("register_time"))
            {
                RegisterTime = Utils.Utils.LoadInt(userInfo, "register_time", Convert.ToInt32(TimeUtils.GetTimeStamp()));
            }

            if (null != userInfo && userInfo.ContainsKey("totalhonor"))
            {
                TotalHonor = Utils.Utils.LoadInt(userInfo, "totalhonor");
            }

            if (dataHashtable.ContainsKey("spell_skill"))
            {
                ArrayList spellSkill = Utils.Utils.LoadArrayList(dataHashtable, "spell_skill");
                // SpellSkillData is created on first use and reused afterwards, then refilled from
                // spell_skill.
                if (null == SpellSkill)
                {
                    SpellSkill = new SpellSkillData();
                }
                SpellSkill.LoadInfo(spellSkill);
            }

            if (dataHashtable.ContainsKey("ships"))
            {
                Hashtable shipsHashtable = dataHashtable["ships"] as Hashtable;
                // The fleet is created only here and only when ships exists. Function ships are
                // loaded first, and in-formation battleships only when lineup_battleships is
                // present.
                if (FleetModel == null)
                {
                    FleetModel = new FleetModel(this);
                }
                FleetModel.LoadFunctionShips(shipsHashtable);
                if (shipsHashtable.ContainsKey("lineup_battleships"))
                {
                    FleetModel.LoadInFormationBattleshipsFromShips(shipsHashtable);
                }
            }

            // Runs after the fleet load, so formation parsing happens with ships already in
            // FleetModel. A lineup that fails to parse leaves CurrentBattleFormation as it was.
            if (dataHashtable.ContainsKey("lineup"))
            {
                Hashtable lineup = Utils.Utils.LoadHashtable(dataHashtable, "lineup");
                LoadInFormationLineup(lineup);
            }

            if (dataHashtable.ContainsKey("guild_info"))
            {
                MyGuild.LoadBaseInfo(dataHashtable);
            }

            LoadLeagueInfo(dataHashtable);
            LoadSeasonRewardInfo(dataHashtable);
            if (dataHashtable.ContainsKey("config"))
            {
                Hashtable configHashtable = dataHashtable["config"] as Hashtable;
                // When config is absent, MaxBattlePlayBackNumber keeps its previous value, which
                // is 0 on the first load.
                MaxBattlePlayBackNumber = Utils.Utils.LoadInt(configHashtable, "max_battle_playback_number");
            }

            if (dataHashtable.Contains("message_dot"))
            {
                Hashtable messageDot = dataHashtable["message_dot"] as Hashtable;
                MyMessageDot.LoadMessageDot(messageDot);
            }
            if (dataHashtable.Contains("friendlist"))
            {
                // The set is cleared only when friendlist loads as a non-null list, then refilled.
                // Each element goes through Convert.ToInt32, and a uin listed twice is stored
                // once.
                ArrayList friendsListArray = Utils.Utils.LoadArrayList(dataHashtable, "friendlist");
                if (friendsListArray != null)
                {
                    FriendUinHashSet.Clear();
                    for (int i = 0; i < friendsListArray.Count; i++)
                    {
                        int uin = System.Convert.ToInt32(friendsListArray[i]);
                        if (!FriendUinHashSet.Contains(uin))
                        {
                            FriendUinHashSet.Add(uin);
                        }
                    }
                }
            }

            //更新捐贈數據
            if (MyGuild != null && MyGuild.guildId != null && dataHashtable.ContainsKey("donation_time_info"))
            {
                // Runs only while MyGuild has a non-null guildId and donation_time_info exists. A
                // missing request_donation_remain_time resets the remaining time to 0, which
                // GenerateAllTimeTaskPushNotificationMessage then raises to 60 seconds.
                Hashtable donationTimeInfo = Utils.Utils.LoadHashtable(dataHashtable, "donation_time_info");
                if (donationTimeInfo.ContainsKey("request_donation_remain_time"))
                {
                    MyGuild.RequestDonationShipRestTime = Utils.Utils.LoadLong(donationTimeInfo, "request_donation_remain_time");
                }
                else
                {
                    MyGuild.RequestDonationShipRestTime = 0;
                }
            }
        }

        /// <summary>
        /// 更新舰船数据
        /// </summary>
        /// <param name="battleShip"></param>
        public void HandleGainAndExchangeBattleShipData(BattleShipModel battleShip)
        {
            // Marks the ship as new in the stored list, then removes its ShipCode from the
            // not-available model, which must already have been created by
            // InitNotAvailableBattleShipModel.
            CreatAndSaveNewBattleShipList(battleShip.Id);
            MyNotAvailableBattleShipModel.RemoveNotAvailableBattleShip(battleShip.Protype.ShipCode);
        }

        /// <summary>
        /// 建立新的船隻ID表
        /// </summary>
        /// <param name="shipId"></param>
        public void CreatAndSaveNewBattleShipList(int shipId)
        {
            // The key is per player, e.g. Uin 1001 gives 1001_NewBattleShipList, so players on one
            // device keep separate lists. The same key is built in DeleteNewBattleShipFromList,
            // IsNewBattleShip and HaveNewBattleShipAndCanUpgradeDot.
            string saveReviewInfoAfterRewardKey = string.Format("{0}_NewBattleShipList", Uin);
            ArrayList battleShipList = new ArrayList();
            if (PlayerPrefs.HasKey(saveReviewInfoAfterRewardKey))
            {
                // The stored JSON is decoded and cast to ArrayList, and the id is appended without
                // a duplicate check, so gaining the same ship twice stores it twice.
                battleShipList = (ArrayList)UtilsJson.JsonDecode(PlayerPrefs.GetString(saveReviewInfoAfterRewardKey));
                battleShipList.Add(shipId);
            }
            else
            {
                battleShipList.Add(shipId);
            }

            string jsonStr = UtilsJson.JsonEncode(battleShipList);
            // Save writes the change to disk at once instead of waiting for the application to
            // quit.
            PlayerPrefs.SetString(saveReviewInfoAfterRewardKey, jsonStr);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// 從新船ID表中刪除
        /// </summary>
        /// <param name="battleShipId"></param>
        public void DeleteNewBattleShipFromList(int battleShipId)
        {
            string saveReviewInfoAfterRewardKey = string.Format("{0}_NewBattleShipList", Uin);
            if (PlayerPrefs.HasKey(saveReviewInfoAfterRewardKey))
            {
                // Elements come back from JSON decoding, so each is converted with Convert.ToInt32
                // before it is compared with the int id.
                ArrayList battleShipList = (ArrayList)UtilsJson.JsonDecode(PlayerPrefs.GetString(saveReviewInfoAfterRewardKey));
                int listCount = battleShipList.Count;
                if (listCount > 0)
                {
                    for (int i = 0; i < listCount; i++)
                    {
                        // Only the first matching entry is removed; then the list is saved and the
                        // method returns, so the loop never continues over the shortened list. For
                        // example, [5, 7, 5] with id 5 becomes [7, 5].
                        if (battleShipId == Convert.ToInt32(battleShipList[i]))
                        {
                            battleShipList.Remove(battleShipList[i]);
                            string jsonStr = UtilsJson.JsonEncode(battleShipList);
                            PlayerPrefs.SetString(saveReviewInfoAfterRewardKey, jsonStr);
                            PlayerPrefs.Save();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 確認該艦船ID為新得到的船
        /// </summary>
        /// <param name="battleShipId"></param>
        /// <returns></returns>
        public bool IsNewBattleShip(int battleShipId)
        {
            // Returns true as soon as any stored entry converts to battleShipId; a missing key or
            // an empty list gives false.
            string saveReviewInfoAfterRewardKey = string.Format("{0}_NewBattleShipList", Uin);
            if (PlayerPrefs.HasKey(saveReviewInfoAfterRewardKey))
            {
                ArrayList battleShipList = (ArrayList)UtilsJson.JsonDecode(PlayerPrefs.GetString(saveReviewInfoAfterRewardKey));
                int listCount = battleShipList.Count;

                if (listCount > 0)
                {
                    for (int i = 0; i < listCount; i++)
                    {
                        if (battleShipId == Convert.ToInt32(battleShipList[i]))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 檢查是否有新船或當前船庫是否有可升級的船
        /// </summary>
        public bool HaveNewBattleShipAndCanUpgradeDot()
        {
            // Any stored new ship is enough: a non-empty list returns true before the fleet is
            // examined.
            string saveReviewInfoAfterRewardKey = string.Format("{0}_NewBattleShipList", Uin);
            if (PlayerPrefs.HasKey(saveReviewInfoAfterRewardKey))
            {
                ArrayList battleShipList = (ArrayList)UtilsJson.JsonDecode(PlayerPrefs.GetString(saveReviewInfoAfterRewardKey));
                if (battleShipList.Count > 0)
                {
                    return true;
                }
            }
            // canUpgrade is read right after each IsCanUpgrade call returns, so only a callback
            // that runs during that call can set it.
            bool canUpgrade = false;
            foreach (var item in FleetModel.BattleShipModelList)
            {
                // A ship counts when its failure type is None and Gold covers the Gold part of its
                // upgrade cost. The first such ship ends the loop with true.
                item.IsCanUpgrade((EnumFaildType type) =>{
                    if (type == EnumFaildType.None)
                    {
                        if (Gold>=item.GetBattleShipUpgradeCost().Gold)
                            {
                            canUpgrade = true;
                        }
                    }
                });
                if (canUpgrade)
                {
                    return canUpgrade;
                }
            }
            return false;
        }
    }
}
