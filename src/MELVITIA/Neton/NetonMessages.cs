/*
 * Declares message kinds as direct subclasses of NetonMsg, each with an empty constructor and a
 * Hashtable constructor. The empty constructors chain implicitly to NetonMsg's parameterless
 * constructor, so that constructor must stay accessible. The Hashtable comes from
 * System.Collections and is non-generic, so its keys and values are plain objects. No class here
 * reads, checks or stores the payload, so all handling of it lies outside these types. None
 * derives from another message type, so a check for one kind never matches a different kind.
 */
using System.Collections;

namespace MELVITIA.Neton
{
	/// <summary>
	/// Every class in this file adds nothing to NetonMsg and only passes its constructors through.
	/// The parameterless constructor builds an empty message, and the Hashtable overload hands an
	/// existing payload to the base class. A class is told apart from the others only by its type,
	/// so a renamed class is a different message kind.
	/// </summary>
	public class NetonMsgHeartBeat : NetonMsg
	{
		/// <summary>
		/// Chains to NetonMsg's parameterless constructor implicitly and sets nothing of its own.
		/// </summary>
		public NetonMsgHeartBeat() { }

		/// <summary>
		/// The payload is passed to NetonMsg unchanged; this class keeps no reference to it and
		/// reads no keys from it.
		/// </summary>
		public NetonMsgHeartBeat(Hashtable payload) : base(payload){ }
	}

    /**
     * 断线重连
     */
    public class NetonMsgReconnect : NetonMsg
    {
        /// <summary>
        /// Same shape as the heartbeat: an empty message or one wrapping a payload, with no fields
        /// of its own.
        /// </summary>
        public NetonMsgReconnect() { }

        /// <summary>
        /// As with the heartbeat, the payload reference goes to the base as passed, with no null
        /// check here.
        /// </summary>
        public NetonMsgReconnect(Hashtable payload) : base(payload) { }
    }

    /**
     * 投降
     */
    public class NetonMsgBattleSurrender : NetonMsg
	{
		/// <summary>
		/// Nothing is set here, so a new surrender message holds only what NetonMsg's own
		/// constructor gives it.
		/// </summary>
		public NetonMsgBattleSurrender() { }
		
		/// <summary>
		/// A null payload isn't caught here; it reaches the base constructor unchanged.
		/// </summary>
		public NetonMsgBattleSurrender(Hashtable payload) : base(payload){ }
	}

    /**
     * 指令播放完成
     */
    public class NetonMsgBattlePlayback : NetonMsg
	{
		/// <summary>
		/// This class declares no members for content, so any content comes through what NetonMsg
		/// provides.
		/// </summary>
		public NetonMsgBattlePlayback() { }
		
		/// <summary>
		/// The payload may already hold keys; this class neither reads them nor adds any.
		/// </summary>
		public NetonMsgBattlePlayback(Hashtable payload) : base(payload){ }
	}

    /**
     * 凡人流操作,同步战斗状态信息
     */
    public class NetonMsgSyncBattleStatus : NetonMsg
	{
		public NetonMsgSyncBattleStatus() { }
		
		/// <summary>
		/// The Hashtable is non-generic, so the types of its keys and values are not checked at
		/// this point.
		/// </summary>
		public NetonMsgSyncBattleStatus(Hashtable payload) : base(payload){ }
	}

    /**
     * 战斗
     */
    public class NetonMsgBattle : NetonMsg
	{
		/// <summary>
		/// NetonMsgBattle and the Battle types around it share the same empty body; only the type
		/// differs.
		/// </summary>
		public NetonMsgBattle() { }

		public NetonMsgBattle(Hashtable payload) : base(payload){ }
	}

	/// <summary>
	/// The types ending in Push exist beside a same-named type without the suffix, such as Battle
	/// and BattlePush. Both are kept as separate classes, so merging them would turn two message
	/// kinds into one.
	/// </summary>
	public class NetonMsgBattlePush : NetonMsg
	{
		public NetonMsgBattlePush() { }
		
		/// <summary>
		/// Forwards the payload exactly as the Battle message does.
		/// </summary>
		public NetonMsgBattlePush(Hashtable payload) : base(payload){ }
	}
	
	/// <summary>
	/// Declares no timeout field; the class body is just the constructor pair.
	/// </summary>
	public class NetonMsgBattleTimeout : NetonMsg
	{
		public NetonMsgBattleTimeout() { }

		public NetonMsgBattleTimeout(Hashtable payload) : base(payload){ }
	}

	/// <summary>
	/// Separate from NetonMsgBattleTimeout so the two kinds stay distinct, even though both have
	/// identical bodies.
	/// </summary>
	public class NetonMsgBattleTimeoutPush : NetonMsg
	{
		public NetonMsgBattleTimeoutPush() { }
		
		/// <summary>
		/// Same forwarding constructor as NetonMsgBattleTimeout; nothing here tells the two
		/// payloads apart.
		/// </summary>
		public NetonMsgBattleTimeoutPush(Hashtable payload) : base(payload){ }
	}

    /// <summary>
    /// Has no Push counterpart among these types.
    /// </summary>
    public class NetonMsgQuitOnlineBattle : NetonMsg
    {
        public NetonMsgQuitOnlineBattle() { }

        public NetonMsgQuitOnlineBattle(Hashtable payload) : base(payload) { }
    }

    /**
     * 开启PVP离线战斗
     */
    public class NetonMsgStartPvpOfflineBattle : NetonMsg
    {
        /// <summary>
        /// NetonMsgStartPvpOfflineBattle and NetonMsgStartPveBattle below are separate types with
        /// identical bodies.
        /// </summary>
        public NetonMsgStartPvpOfflineBattle() { }

        /// <summary>
        /// Declares no opponent field; the class is the constructor pair only.
        /// </summary>
        public NetonMsgStartPvpOfflineBattle(Hashtable payload) : base(payload) { }
    }

    /**
     * 开启PVE战斗
     */
    public class NetonMsgStartPveBattle : NetonMsg
    {
        public NetonMsgStartPveBattle() { }

        /// <summary>
        /// The forwarding constructor is identical to the one in NetonMsgStartPvpOfflineBattle
        /// above.
        /// </summary>
        public NetonMsgStartPveBattle(Hashtable payload) : base(payload) { }
    }

    /**
     * 玩家状态
     */
    public class NetonMsgPlayerStatus : NetonMsg
    {
        /// <summary>
        /// Declares no status field; the class adds no members beyond its constructors.
        /// </summary>
        public NetonMsgPlayerStatus() { }

        public NetonMsgPlayerStatus(Hashtable payload) : base(payload) { }
    }

    /**
     * 登录
     */
    public class NetonMsgLogin : NetonMsg
    {
        /// <summary>
        /// NetonMsgLogin and NetonMsgLoginByUSDK are distinct types, and neither derives from the
        /// other, so a check for one won't match the other.
        /// </summary>
        public NetonMsgLogin() { }

        public NetonMsgLogin(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 使用USKD平台登入
    /// </summary>
    public class NetonMsgLoginByUSDK : NetonMsg
    {
        /// <summary>
        /// Chains to NetonMsg's parameterless constructor, like NetonMsgLogin's.
        /// </summary>
        public NetonMsgLoginByUSDK() { }

        public NetonMsgLoginByUSDK(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no request fields; its body matches NetonMsgGetUserDetailRequest below.
    /// </summary>
    public class NetonMsgPlayerBaseInfoRequest : NetonMsg
    {
        public NetonMsgPlayerBaseInfoRequest() { }

        public NetonMsgPlayerBaseInfoRequest(Hashtable payload) : base(payload) { }
    }

    /**
     * 获取玩家详情
     */
    public class NetonMsgGetUserDetailRequest : NetonMsg
    {
        public NetonMsgGetUserDetailRequest() { }

        /// <summary>
        /// Takes an existing payload without reading it.
        /// </summary>
        public NetonMsgGetUserDetailRequest(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgMatch, NetonMsgRevenge and NetonMsgMatchPush all share this body.
    /// </summary>
    public class NetonMsgMatch : NetonMsg
    {
        public NetonMsgMatch() { }

        public NetonMsgMatch(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Not derived from NetonMsgMatch; both derive from NetonMsg directly.
    /// </summary>
    public class NetonMsgRevenge : NetonMsg
    {
        public NetonMsgRevenge() { }

        public NetonMsgRevenge(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Counterpart of NetonMsgMatch. It has the same constructor pair, so the payload decides what
    /// it carries.
    /// </summary>
    public class NetonMsgMatchPush : NetonMsg
    {
        public NetonMsgMatchPush() { }

        public NetonMsgMatchPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// The friend messages below all derive from NetonMsg directly, not from this class, so none of
    /// them is a NetonMsgFriend.
    /// </summary>
    public class NetonMsgFriend : NetonMsg
    {
        public NetonMsgFriend() { }

        public NetonMsgFriend(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 玩家的BattleShip状态
    /// </summary>
    public class NetonMsgUserBattleStatus : NetonMsg
    {
        /// <summary>
        /// Chains to the base without touching any battle status; the class holds none.
        /// </summary>
        public NetonMsgUserBattleStatus() { }

        public NetonMsgUserBattleStatus(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 发送私聊信息
    /// </summary>
    public class NetonMsgSendFriendMsg : NetonMsg
    {
        /// <summary>
        /// Declares no field for message text.
        /// </summary>
        public NetonMsgSendFriendMsg() { }

        public NetonMsgSendFriendMsg(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 发送好友邀请战斗
    /// </summary>
    public class NetonMsgInvateFriendBattle : NetonMsg
    {
        /// <summary>
        /// The friend-battle types from here on come as a plain type and a Push type each, none
        /// derived from another.
        /// </summary>
        public NetonMsgInvateFriendBattle() { }

        public NetonMsgInvateFriendBattle(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 收到好友邀请战斗
    /// </summary>
    public class NetonMsgInvateFriendBattlePush : NetonMsg
    {
        /// <summary>
        /// Counterpart of NetonMsgInvateFriendBattle. The misspelt name is kept as it stands
        /// because the type itself is the identity.
        /// </summary>
        public NetonMsgInvateFriendBattlePush() { }

        /// <summary>
        /// Forwards the payload the same way as NetonMsgInvateFriendBattle.
        /// </summary>
        public NetonMsgInvateFriendBattlePush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 发送确认进入战斗
    /// </summary>
    public class NetonMsgConfirmFriendBattle : NetonMsg
    {
        /// <summary>
        /// Confirm, Cancel and PassiveCancel each take the same constructor pair as the invite
        /// types.
        /// </summary>
        public NetonMsgConfirmFriendBattle() { }

        public NetonMsgConfirmFriendBattle(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 收到确认进入战斗
    /// </summary>
    public class NetonMsgConfirmFriendBattlePush : NetonMsg
    {
        public NetonMsgConfirmFriendBattlePush() { }

        /// <summary>
        /// Identical body to NetonMsgConfirmFriendBattle; only the runtime type differs.
        /// </summary>
        public NetonMsgConfirmFriendBattlePush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 发送取消进入战斗
    /// </summary>
    public class NetonMsgCancelFriendBattle : NetonMsg
    {
        public NetonMsgCancelFriendBattle() { }

        public NetonMsgCancelFriendBattle(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 收到取消进入战斗
    /// </summary>
    public class NetonMsgCancelFriendBattlePush : NetonMsg
    {
        /// <summary>
        /// Same empty body as the invite and confirm Push types before it.
        /// </summary>
        public NetonMsgCancelFriendBattlePush() { }

        public NetonMsgCancelFriendBattlePush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// The Passive pair sits beside the Cancel pair as separate kinds, even though their bodies
    /// match.
    /// </summary>
    public class NetonMsgPassiveCancelFriendBattle : NetonMsg
    {
        public NetonMsgPassiveCancelFriendBattle() { }

        public NetonMsgPassiveCancelFriendBattle(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgPassiveCancelFriendBattlePush : NetonMsg
    {
        public NetonMsgPassiveCancelFriendBattlePush() { }

        public NetonMsgPassiveCancelFriendBattlePush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgFleet and NetonMsgEidtFleet are unrelated types despite the shared word.
    /// </summary>
    public class NetonMsgFleet : NetonMsg
    {
        public NetonMsgFleet() { }

        public NetonMsgFleet(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 查询所有信息
    /// </summary>
    public class NetonMsgSims : NetonMsg
    {
        /// <summary>
        /// NetonMsgSimsCollectMineral is a separate type, not a subclass of this one.
        /// </summary>
        public NetonMsgSims() { }

        public NetonMsgSims(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 收取mineral
    /// </summary>
    public class NetonMsgSimsCollectMineral : NetonMsg
    {
        public NetonMsgSimsCollectMineral() { }

        public NetonMsgSimsCollectMineral(Hashtable payload) : base(payload) { }
    }


    /// <summary>
    /// NetonMsgStorage and NetonMsgItemStorage are separate kinds with the same body.
    /// </summary>
    public class NetonMsgStorage : NetonMsg
    {
        public NetonMsgStorage() { }

        public NetonMsgStorage(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Separate from NetonMsgUpgradeShip; the two have identical bodies.
    /// </summary>
    public class NetonMsgUpgradeBattleShip : NetonMsg
    {
        public NetonMsgUpgradeBattleShip() { }

        public NetonMsgUpgradeBattleShip(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Separate from NetonMsgBuildBattleShipFinish, which follows with the same body.
    /// </summary>
    public class NetonMsgBuildShipFinish : NetonMsg
    {
        public NetonMsgBuildShipFinish() { }

        public NetonMsgBuildShipFinish(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgBuildBattleShipFinish : NetonMsg
    {
        public NetonMsgBuildBattleShipFinish() { }

        public NetonMsgBuildBattleShipFinish(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// The type name is spelt this way in the code and must stay unchanged wherever the type is
    /// referenced.
    /// </summary>
    public class NetonMsgEidtFleet : NetonMsg
    {
        public NetonMsgEidtFleet() { }

        public NetonMsgEidtFleet(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no ship or level fields; the constructor pair is all it holds.
    /// </summary>
    public class NetonMsgUpgradeShip : NetonMsg
    {
        public NetonMsgUpgradeShip() { }

        public NetonMsgUpgradeShip(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no fields for the ships involved.
    /// </summary>
    public class NetonMsgExchangeBattleShip : NetonMsg
    {
        public NetonMsgExchangeBattleShip() { }

        public NetonMsgExchangeBattleShip(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgItemStorage : NetonMsg
    {
        /// <summary>
        /// Declares no item fields.
        /// </summary>
        public NetonMsgItemStorage() { }

        public NetonMsgItemStorage(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgTopRankList and NetonMsgMyRankList share one body; only the type chosen at
    /// construction differs.
    /// </summary>
    public class NetonMsgTopRankList : NetonMsg
    {
        public NetonMsgTopRankList() { }

        public NetonMsgTopRankList(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgMyRankList : NetonMsg
    {
        public NetonMsgMyRankList() { }

        public NetonMsgMyRankList(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgAchieveList and NetonMsgGetAchievePrize, like the mission pair below, differ only by
    /// type.
    /// </summary>
    public class NetonMsgAchieveList : NetonMsg
    {
        public NetonMsgAchieveList() { }

        public NetonMsgAchieveList(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgGetAchievePrize : NetonMsg
    {
        public NetonMsgGetAchievePrize() { }

        public NetonMsgGetAchievePrize(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgMissionList : NetonMsg
    {
        public NetonMsgMissionList() { }

        public NetonMsgMissionList(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Same body as NetonMsgGetAchievePrize above.
    /// </summary>
    public class NetonMsgGetMissionPrize : NetonMsg
    {
        public NetonMsgGetMissionPrize() { }

        public NetonMsgGetMissionPrize(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Each of the four Shop types from here subclasses NetonMsg directly; the buy types are not
    /// NetonMsgShop subclasses.
    /// </summary>
    public class NetonMsgShop : NetonMsg
    {
        public NetonMsgShop() { }

        public NetonMsgShop(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgShopBuyGold : NetonMsg
    {
        /// <summary>
        /// The gold, chest and battleship buys are three separate types with equal bodies.
        /// </summary>
        public NetonMsgShopBuyGold() { }

        public NetonMsgShopBuyGold(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgShopBuyChest : NetonMsg
    {
        public NetonMsgShopBuyChest() { }

        public NetonMsgShopBuyChest(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgShopBuyBattleShip : NetonMsg
    {
        public NetonMsgShopBuyBattleShip() { }

        public NetonMsgShopBuyBattleShip(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgCreateOrder and NetonMsgQueryOrderInfo below hold no order id field.
    /// </summary>
    public class NetonMsgCreateOrder : NetonMsg
    {
        public NetonMsgCreateOrder() { }

        public NetonMsgCreateOrder(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 拉取礼包
    /// </summary>
    public class NetonMsgPullGiftPackage : NetonMsg
    {
        /// <summary>
        /// Each gift package type from here uses the plain constructor pair, whether or not it is a
        /// Push type.
        /// </summary>
        public NetonMsgPullGiftPackage() { }

        public NetonMsgPullGiftPackage(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 购买礼包成功
    /// </summary>
    public class NetonMsgGiftPackageBoughtSuccessPush : NetonMsg
    {
        /// <summary>
        /// A Push kind with no fields and the same body as the non-Push gift types.
        /// </summary>
        public NetonMsgGiftPackageBoughtSuccessPush() { }

        public NetonMsgGiftPackageBoughtSuccessPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 升级，可获得的推送
    /// </summary>
    public class NetonMsgGiftPackageForLeagueLevelChangePush : NetonMsg
    {
        public NetonMsgGiftPackageForLeagueLevelChangePush() { }

        /// <summary>
        /// Declares no level field, only the constructor pair.
        /// </summary>
        public NetonMsgGiftPackageForLeagueLevelChangePush(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgReceiveGiftPackage : NetonMsg
    {
        /// <summary>
        /// NetonMsgReceiveGiftPackage is separate from NetonMsgPullGiftPackage, with the same body.
        /// </summary>
        public NetonMsgReceiveGiftPackage() { }

        public NetonMsgReceiveGiftPackage(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgQueryOrderInfo : NetonMsg
    {
        public NetonMsgQueryOrderInfo() { }

        public NetonMsgQueryOrderInfo(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// No key field is declared; the body matches every other kind here.
    /// </summary>
    public class NetonMsgCDKeyExchange : NetonMsg
    {
        public NetonMsgCDKeyExchange() { }

        public NetonMsgCDKeyExchange(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgQueryUserInfo : NetonMsg
    {
        /// <summary>
        /// Separate from NetonMsgGetUserDetailRequest and NetonMsgPlayerBaseInfoRequest; none
        /// derives from another.
        /// </summary>
        public NetonMsgQueryUserInfo() { }

        public NetonMsgQueryUserInfo(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgBattleShipList and NetonMsgRequestAllShipList further down are separate kinds with
    /// the same body.
    /// </summary>
    public class NetonMsgBattleShipList : NetonMsg
    {
        public NetonMsgBattleShipList() { }

        public NetonMsgBattleShipList(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no operation field, unlike the bridge's ship operation events, which take an
    /// operation string.
    /// </summary>
    public class NetonMsgShipOperation : NetonMsg
    {
        public NetonMsgShipOperation() { }

        public NetonMsgShipOperation(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgPveList : NetonMsg
    {
        /// <summary>
        /// Declares no level or stage fields.
        /// </summary>
        public NetonMsgPveList() { }

        public NetonMsgPveList(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 消息
    /// </summary>
    public class NetonMsgWorldChat : NetonMsg
    {
        /// <summary>
        /// NetonMsgWorldChat and NetonMsgWorldChatPush are unrelated types, both deriving from
        /// NetonMsg.
        /// </summary>
        public NetonMsgWorldChat() { }

        public NetonMsgWorldChat(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgWorldChatPush : NetonMsg
    {
        public NetonMsgWorldChatPush() { }

        public NetonMsgWorldChatPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 编队荣誉榜最上面那条记录
    /// </summary>
    public class NetonMsgLeagueFormation : NetonMsg
    {
        /// <summary>
        /// Chains to NetonMsg only; the class holds no formation data of its own.
        /// </summary>
        public NetonMsgLeagueFormation() { }

        public NetonMsgLeagueFormation(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// The only class here with a member besides its constructors: the nested enum, referenced as
    /// NetonMsgGuild.NetonGuildOp.
    /// </summary>
    public class NetonMsgGuild : NetonMsg
    {
        /// <summary>
        /// The guild "op" for entering a guild directly, beside those in OperationGuilds.
        /// </summary>
        public enum NetonGuildOp
        {
            /// <summary>
            /// The only member, set to 6 explicitly; casting it to int gives 6, and any other int
            /// cast to this enum has no name.
            /// </summary>
            enterGuild = 6,
        }

        public NetonMsgGuild() { }

        public NetonMsgGuild(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgGuildRecommend : NetonMsg
    {
        /// <summary>
        /// Chains to the base and holds no recommendation list of its own.
        /// </summary>
        public NetonMsgGuildRecommend() { }

        public NetonMsgGuildRecommend(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// A separate type from NetonMsgWorldChatPush, with the same body.
    /// </summary>
    public class NetonMsgGuildChatPush : NetonMsg
    {
        public NetonMsgGuildChatPush() { }

        public NetonMsgGuildChatPush(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgJoinGuildPush : NetonMsg
    {
        public NetonMsgJoinGuildPush() { }

        /// <summary>
        /// The join push and the guild chat push share only their base class.
        /// </summary>
        public NetonMsgJoinGuildPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgTopGuild sits beside NetonMsgTopRankList as a separate type.
    /// </summary>
    public class NetonMsgTopGuild : NetonMsg
    {
        public NetonMsgTopGuild() { }

        public NetonMsgTopGuild(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no mail fields; the pair of constructors is the whole body.
    /// </summary>
    public class NetonMsgMailbox : NetonMsg
    {
        public NetonMsgMailbox() { }

        public NetonMsgMailbox(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgGetNotice : NetonMsg
    {
        public NetonMsgGetNotice() { }

        /// <summary>
        /// Declares no notice text field.
        /// </summary>
        public NetonMsgGetNotice(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgBindAccount and the third-party bind types further down are unrelated classes.
    /// </summary>
    public class NetonMsgBindAccount : NetonMsg
    {
        public NetonMsgBindAccount() { }

        public NetonMsgBindAccount(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgUserInfoAction : NetonMsg
    {
        /// <summary>
        /// Declares no action field; the body holds only the constructors.
        /// </summary>
        public NetonMsgUserInfoAction() { }

        public NetonMsgUserInfoAction(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// NetonMsgLeagueReward and the promotion and settlement reward types are four separate kinds.
    /// </summary>
    public class NetonMsgLeagueReward : NetonMsg
    {
        public NetonMsgLeagueReward() { }

        public NetonMsgLeagueReward(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// "Leauge" is spelt this way here and in NetonMsgReceiveLeaugeSettlementReward, while the
    /// neighbouring types use "League". References must match each spelling exactly.
    /// </summary>
    public class NetonMsgLeaugePromotionReward : NetonMsg
    {
        public NetonMsgLeaugePromotionReward() { }

        public NetonMsgLeaugePromotionReward(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgReceiveLeaguePromotionReward : NetonMsg
    {
        public NetonMsgReceiveLeaguePromotionReward() { }

        public NetonMsgReceiveLeaguePromotionReward(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgReceiveLeaugeSettlementReward : NetonMsg
    {
        public NetonMsgReceiveLeaugeSettlementReward() { }

        public NetonMsgReceiveLeaugeSettlementReward(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 主线任务
    /// </summary>
    public class NetonMsgMainQuest : NetonMsg
    {
        public NetonMsgMainQuest() { }

        public NetonMsgMainQuest(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Neither this type nor NetonMsgMainQuest derives from the other, so an is-check for one never
    /// matches the other.
    /// </summary>
    public class NetonMsgMainQuestPush : NetonMsg
    {
        public NetonMsgMainQuestPush() { }

        public NetonMsgMainQuestPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// The third of the main quest types, again with the plain constructor pair.
    /// </summary>
    public class NetonMsgClaimMainQuest : NetonMsg
    {
        public NetonMsgClaimMainQuest() { }

        public NetonMsgClaimMainQuest(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 新手引导
    /// </summary>
    public class NetonMsgTuition : NetonMsg
    {
        /// <summary>
        /// The parameterless constructor leaves the tuition message with base state only.
        /// </summary>
        public NetonMsgTuition() { }

        public NetonMsgTuition(Hashtable payload) : base(payload) { }
    }



    public class NetonMsgHaveGuildShip : NetonMsg
    {
        public NetonMsgHaveGuildShip() { }

        public NetonMsgHaveGuildShip(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no fields; the body matches every Push kind here.
    /// </summary>
    public class NetonMsgMessageDotPush : NetonMsg
    {
        public NetonMsgMessageDotPush() { }

        public NetonMsgMessageDotPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// A separate kind from NetonMsgGiftPackageBoughtSuccessPush, even though both names refer to
    /// buying.
    /// </summary>
    public class NetonMsgBuyGemPush : NetonMsg
    {
        public NetonMsgBuyGemPush() { }

        public NetonMsgBuyGemPush(Hashtable payload) : base(payload) { }
    }



    /// <summary>
    /// The three guild war types each derive from NetonMsg, not from NetonMsgGuild.
    /// </summary>
    public class NetonMsgGuildWar : NetonMsg
    {
        public NetonMsgGuildWar() { }

        public NetonMsgGuildWar(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgGuildWarPairPush : NetonMsg
    {
        public NetonMsgGuildWarPairPush() { }

        /// <summary>
        /// The pair and surrender pushes for guild war have identical bodies.
        /// </summary>
        public NetonMsgGuildWarPairPush(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgGuildWarSurrenderPush : NetonMsg
    {
        public NetonMsgGuildWarSurrenderPush() { }

        public NetonMsgGuildWarSurrenderPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no skill or cost field, unlike the bridge's OnSpellSkillOpeartion event, which
    /// takes both.
    /// </summary>
    public class NetonMsgSpellSkill : NetonMsg
    {
        public NetonMsgSpellSkill() { }

        public NetonMsgSpellSkill(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgRequestAllShipList : NetonMsg
    {
        public NetonMsgRequestAllShipList() { }

        public NetonMsgRequestAllShipList(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 第三方登入
    /// </summary>
    public class NetonMsgBindThirdParty : NetonMsg
    {
        public NetonMsgBindThirdParty() { }

        public NetonMsgBindThirdParty(Hashtable payload) : base(payload) { }
    }
    /// <summary>
    /// Counterpart of NetonMsgBindThirdParty, with the same constructor pair.
    /// </summary>
    public class NetonMsgUnBindThirdParty : NetonMsg
    {
        /// <summary>
        /// Forwards the payload to NetonMsg as NetonMsgBindThirdParty does.
        /// </summary>
        public NetonMsgUnBindThirdParty() { }

        public NetonMsgUnBindThirdParty(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgBindFriend : NetonMsg
    {
        public NetonMsgBindFriend() { }

        /// <summary>
        /// Separate from NetonMsgFriend despite the shared word; both derive from NetonMsg.
        /// </summary>
        public NetonMsgBindFriend(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Rebind and refresh are two more third-party kinds, neither derived from
    /// NetonMsgBindThirdParty.
    /// </summary>
    public class NetonMsgRebindThirdParty : NetonMsg
    {
        public NetonMsgRebindThirdParty() { }

        public NetonMsgRebindThirdParty(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgRefreshThirdParty : NetonMsg
    {
        public NetonMsgRefreshThirdParty() { }

        public NetonMsgRefreshThirdParty(Hashtable payload) : base(payload) { }
    }


    /// <summary>
    /// NetonMsgLastLeagueRank and NetonMsgLeagueSettlement share the plain body.
    /// </summary>
    public class NetonMsgLastLeagueRank : NetonMsg
    {
        public NetonMsgLastLeagueRank() { }

        public NetonMsgLastLeagueRank(Hashtable payload) : base(payload) { }
    }

    public class NetonMsgLeagueSettlement : NetonMsg
    {
        public NetonMsgLeagueSettlement() { }

        public NetonMsgLeagueSettlement(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no list of changed fields; the constructor pair is all it holds.
    /// </summary>
    public class NetonMsgUserInfoChangedPush : NetonMsg
    {
        public NetonMsgUserInfoChangedPush() { }

        public NetonMsgUserInfoChangedPush(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// Declares no map field of its own.
    /// </summary>
    public class NetonMsgUserBitterMap : NetonMsg
    {
        public NetonMsgUserBitterMap() { }

        public NetonMsgUserBitterMap(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 发送战斗中消息
    /// </summary>
    public class NetonMsgChatInBattle : NetonMsg
    {
        /// <summary>
        /// Separate from NetonMsgWorldChat and NetonMsgSendFriendMsg; neither of those is its base.
        /// </summary>
        public NetonMsgChatInBattle() { }

        public NetonMsgChatInBattle(Hashtable payload) : base(payload) { }
    }

    /// <summary>
    /// 收到战斗中消息
    /// </summary>
    public class NetonMsgChatInBattlePush : NetonMsg
    {
        /// <summary>
        /// The last Push kind here, forwarding its payload like all the others.
        /// </summary>
        public NetonMsgChatInBattlePush() { }

        public NetonMsgChatInBattlePush(Hashtable payload) : base(payload) { }
    }
}
