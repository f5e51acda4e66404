/*
 * Keeps a two-way registry between four-character message codes and the message classes they stand
 * for, and decides the business id written into each packet header. The static constructor fills
 * the code tables once, before the class is first used, through AddType. After that the code
 * tables are only read: NetonProtocol.Pack looks up a message's code and business id by its
 * runtime type, and UnpackBody maps a received code back to the class it deserializes into. A code
 * registered twice throws inside that constructor, which surfaces as a TypeInitializationException
 * on first access and leaves the class unusable.
 */
using MELVITIA.Neton.CoreLibBson;

namespace MELVITIA.Neton
{
    public class NetonMsgTypes
    {
        /// <summary>
        /// Non-heartbeat business ids are reduced modulo this value so they fit the one-byte type
        /// field of the packet header; for example a configured protocol version of 300 gives 300 %
        /// 256 = 44.
        /// </summary>
        private const int PROTOCOL_TYPE_VERSION_LIMIT = 256;

        /// <summary>
        /// Keyed by NetonMsgType and valued by System.Type. Lookups depend on how NetonMsgType
        /// compares keys, and Hashtable returns null for a missing key.
        /// </summary>
        private static System.Collections.Hashtable codeToType;
        /// <summary>
        /// Reverse of codeToType, used when sending: the key is the exact runtime type of the
        /// message object, so there is no fallback to a base class.
        /// </summary>
        private static System.Collections.Hashtable typeToCode;
        private static System.Collections.Hashtable typeToBusinessId;


        /// <summary>
        /// Every registration below must use a distinct code. Adding a new message class means
        /// adding one line here with an unused four-character code, otherwise Pack rejects it and
        /// received packets of that code are only logged.
        /// </summary>
        static NetonMsgTypes()
        {
            codeToType = new System.Collections.Hashtable();
            typeToCode = new System.Collections.Hashtable();
            typeToBusinessId = new System.Collections.Hashtable();
			
						// The base NetonMsg class has its own "deft" entry. A subclass without its
						// own line is still not found through it, because lookup is by exact type.
						AddType(new NetonMsgType("deft"), typeof(NetonMsg));
            AddType(new NetonMsgType("beat"), typeof(NetonMsgHeartBeat));
            AddType(new NetonMsgType("rcon"), typeof(NetonMsgReconnect));

						// battle
						AddType(new NetonMsgType("btsy"), typeof(NetonMsgSyncBattleStatus));
						AddType(new NetonMsgType("surr"), typeof(NetonMsgBattleSurrender));
						AddType(new NetonMsgType("batt"), typeof(NetonMsgBattle));
						AddType(new NetonMsgType("batp"), typeof(NetonMsgBattlePush));
						AddType(new NetonMsgType("btpb"), typeof(NetonMsgBattlePlayback));
						AddType(new NetonMsgType("batm"), typeof(NetonMsgBattleTimeout));
						AddType(new NetonMsgType("bttp"), typeof(NetonMsgBattleTimeoutPush));
						AddType(new NetonMsgType("pofb"), typeof(NetonMsgStartPvpOfflineBattle));
						AddType(new NetonMsgType("qtob"), typeof(NetonMsgQuitOnlineBattle));
						AddType(new NetonMsgType("pveb"), typeof(NetonMsgStartPveBattle));
						AddType(new NetonMsgType("pgem"), typeof(NetonMsgBuyGemPush));

            // login
						AddType(new NetonMsgType("lgin"), typeof(NetonMsgLogin));
						AddType(new NetonMsgType("satn"), typeof(NetonMsgLoginByUSDK));
						AddType(new NetonMsgType("pbir"), typeof(NetonMsgPlayerBaseInfoRequest));
						AddType(new NetonMsgType("udtl"), typeof(NetonMsgGetUserDetailRequest));

            // Match
						AddType(new NetonMsgType("mchp"), typeof(NetonMsgMatchPush));
						AddType(new NetonMsgType("mach"), typeof(NetonMsgMatch));
						AddType(new NetonMsgType("rvng"), typeof(NetonMsgRevenge));

						// friend
						AddType(new NetonMsgType("frid"), typeof(NetonMsgFriend));
						AddType(new NetonMsgType("ubst"), typeof(NetonMsgUserBattleStatus));
						AddType(new NetonMsgType("fmsg"), typeof(NetonMsgSendFriendMsg));
						AddType(new NetonMsgType("ifba"), typeof(NetonMsgInvateFriendBattle));
						AddType(new NetonMsgType("ifbp"), typeof(NetonMsgInvateFriendBattlePush));
						AddType(new NetonMsgType("cfba"), typeof(NetonMsgConfirmFriendBattle));
						AddType(new NetonMsgType("cfbp"), typeof(NetonMsgConfirmFriendBattlePush));
						AddType(new NetonMsgType("caba"), typeof(NetonMsgCancelFriendBattle));
						AddType(new NetonMsgType("cabp"), typeof(NetonMsgCancelFriendBattlePush));
						AddType(new NetonMsgType("pcbp"), typeof(NetonMsgPassiveCancelFriendBattlePush));

						// User data
						AddType(new NetonMsgType("flet"), typeof(NetonMsgFleet));
            AddType(new NetonMsgType("coci"), typeof(NetonMsgSims));
            AddType(new NetonMsgType("comi"), typeof(NetonMsgSimsCollectMineral));
            AddType(new NetonMsgType("stge"), typeof(NetonMsgStorage));
						AddType(new NetonMsgType("bsup"), typeof(NetonMsgUpgradeBattleShip));
						AddType(new NetonMsgType("bdfi"), typeof(NetonMsgBuildShipFinish));
						AddType(new NetonMsgType("bbfi"), typeof(NetonMsgBuildBattleShipFinish));
						AddType(new NetonMsgType("upgd"), typeof(NetonMsgUpgradeShip));
						AddType(new NetonMsgType("exsp"), typeof(NetonMsgExchangeBattleShip));
						AddType(new NetonMsgType("item"), typeof(NetonMsgItemStorage));
						AddType(new NetonMsgType("mlup"), typeof(NetonMsgEidtFleet));

						// Ranking
						AddType(new NetonMsgType("bslt"), typeof(NetonMsgBattleShipList));
						AddType(new NetonMsgType("topn"), typeof(NetonMsgTopRankList));
						AddType(new NetonMsgType("myrk"), typeof(NetonMsgMyRankList));

						// archieve
						AddType(new NetonMsgType("lach"), typeof(NetonMsgAchieveList));
						AddType(new NetonMsgType("achb"), typeof(NetonMsgGetAchievePrize));

						// mission
						AddType(new NetonMsgType("dtls"), typeof(NetonMsgMissionList));
						AddType(new NetonMsgType("dthb"), typeof(NetonMsgGetMissionPrize));

						AddType(new NetonMsgType("fsip"), typeof(NetonMsgShipOperation));

            // Pve Battle
            AddType(new NetonMsgType("gpll"), typeof(NetonMsgPveList));

            // Chat
						AddType(new NetonMsgType("wcht"), typeof(NetonMsgWorldChat));
						AddType(new NetonMsgType("wchp"), typeof(NetonMsgWorldChatPush));
						AddType(new NetonMsgType("gild"), typeof(NetonMsgGuild));
						AddType(new NetonMsgType("gchp"), typeof(NetonMsgGuildChatPush));
						AddType(new NetonMsgType("papl"), typeof(NetonMsgJoinGuildPush));
						AddType(new NetonMsgType("misc"), typeof(NetonMsgHaveGuildShip));
						AddType(new NetonMsgType("cmgd"), typeof(NetonMsgGuildRecommend));
						AddType(new NetonMsgType("pdot"), typeof(NetonMsgMessageDotPush));

						// Shop
						AddType(new NetonMsgType("lgif"), typeof(NetonMsgLeagueFormation));
						AddType(new NetonMsgType("sinf"), typeof(NetonMsgShop));
						AddType(new NetonMsgType("bgod"), typeof(NetonMsgShopBuyGold));
						AddType(new NetonMsgType("bcht"), typeof(NetonMsgShopBuyChest));
						AddType(new NetonMsgType("bshp"), typeof(NetonMsgShopBuyBattleShip));
            AddType(new NetonMsgType("ugft"), typeof(NetonMsgPullGiftPackage));
						AddType(new NetonMsgType("pgit"), typeof(NetonMsgGiftPackageBoughtSuccessPush));
						AddType(new NetonMsgType("plgt"), typeof(NetonMsgGiftPackageForLeagueLevelChangePush));
						AddType(new NetonMsgType("urgf"), typeof(NetonMsgReceiveGiftPackage));
						AddType(new NetonMsgType("pcqy"), typeof(NetonMsgQueryOrderInfo));
						AddType(new NetonMsgType("cdky"), typeof(NetonMsgCDKeyExchange));
						AddType(new NetonMsgType("tpgd"), typeof(NetonMsgTopGuild));

						// Mail Notice
						AddType(new NetonMsgType("fthm"), typeof(NetonMsgMailbox));
						AddType(new NetonMsgType("fnlt"), typeof(NetonMsgGetNotice));
						AddType(new NetonMsgType("bind"), typeof(NetonMsgBindAccount));
						AddType(new NetonMsgType("uifa"), typeof(NetonMsgUserInfoAction));
						AddType(new NetonMsgType("ssrw"), typeof(NetonMsgLeagueReward));
						AddType(new NetonMsgType("nbgd"), typeof(NetonMsgTuition));

						// Guild War
						AddType(new NetonMsgType("gwar"), typeof(NetonMsgGuildWar));
						AddType(new NetonMsgType("gmcp"), typeof(NetonMsgGuildWarPairPush));
						AddType(new NetonMsgType("gwbs"), typeof(NetonMsgGuildWarSurrenderPush));

            // spell skill
						AddType(new NetonMsgType("esul"), typeof(NetonMsgSpellSkill));

            AddType(new NetonMsgType("ship"), typeof(NetonMsgRequestAllShipList));

            //bind
						AddType(new NetonMsgType("tfbd"), typeof(NetonMsgBindFriend));
						AddType(new NetonMsgType("tabd"), typeof(NetonMsgBindThirdParty));
						AddType(new NetonMsgType("tubd"), typeof(NetonMsgUnBindThirdParty));
						AddType(new NetonMsgType("trbd"), typeof(NetonMsgRebindThirdParty));
						AddType(new NetonMsgType("tabi"), typeof(NetonMsgRefreshThirdParty));

						AddType(new NetonMsgType("uhco"), typeof(NetonMsgCreateOrder));

						//league settlement
						AddType(new NetonMsgType("ltop"), typeof(NetonMsgLastLeagueRank));
						AddType(new NetonMsgType("lfpu"), typeof(NetonMsgLeagueSettlement));

						//login version
						AddType(new NetonMsgType("puic"), typeof(NetonMsgUserInfoChangedPush));

						//battle report
						AddType(new NetonMsgType("bior"), typeof(NetonMsgQueryUserInfo));
						AddType(new NetonMsgType("btmp"), typeof(NetonMsgUserBitterMap));
						AddType(new NetonMsgType("bact"), typeof(NetonMsgChatInBattle));
						AddType(new NetonMsgType("bctp"), typeof(NetonMsgChatInBattlePush));
						AddType(new NetonMsgType("glrt"), typeof(NetonMsgLeaugePromotionReward));
						AddType(new NetonMsgType("rssr"), typeof(NetonMsgReceiveLeaugeSettlementReward));
						AddType(new NetonMsgType("rlpr"), typeof(NetonMsgReceiveLeaguePromotionReward));
						AddType(new NetonMsgType("mmin"), typeof(NetonMsgMainQuest));
						AddType(new NetonMsgType("pumm"), typeof(NetonMsgMainQuestPush));
						AddType(new NetonMsgType("rmmr"), typeof(NetonMsgClaimMainQuest));
		}
		
		/// <summary>
		/// Stores an id for a type in typeToBusinessId, replacing any id stored earlier for the
		/// same type.
		/// </summary>
		private static void RigesterTypeToBusiness(System.Type type, int bid)
		{
						typeToBusinessId[type] = bid;
    }
		
        /// <summary>
        /// Rejects duplicate codes but not duplicate types. Registering one class under two codes
        /// leaves both codes decoding to it, while typeToCode keeps only the last code, and that
        /// last code is the one sent.
        /// </summary>
        private static void AddType(NetonMsgType code, System.Type type)
        {
            if (codeToType.ContainsKey(code))
            {
                // Thrown from the static constructor, so the duplicate code is reported wrapped in
                // the TypeInitializationException.
                throw new NetonException("Code already exists: " + code.GetStringValue());
            }
            codeToType[code] = type;
            typeToCode[type] = code;
        }

        /// <summary>
        /// Returns null for a code that was never registered; UnpackBody checks for that and logs a
        /// warning instead of deserializing.
        /// </summary>
        public static System.Type GetTypeByCode(NetonMsgType code)
        {
            return (System.Type) codeToType[code];
        }

        /// <summary>
        /// Pack calls this with message.GetType() and refuses to send when nothing is found.
        /// </summary>
        public static NetonMsgType GetCodeByType(System.Type type)
        {
            return (NetonMsgType) typeToCode[type];
        }

        /// <summary>
        /// Pack casts the result to a byte and writes it as the header's type field, so the result
        /// must stay within 0..255.
        /// </summary>
        public static int GetBusinessId(System.Type type)
        {
						// Heartbeats always carry business id 0, whatever the client configuration
						// says.
						if (type == typeof(NetonMsgHeartBeat))
						{
								return 0;
						}

            // Every other message shares one id taken from the client configuration and folded
            // into 1..255. A version of 256 gives 256 % 256 = 0, which Max raises to 1. A version
            // of 300 gives 44. A negative version leaves a negative remainder that Max also lifts
            // to 1.
            int versionType = System.Math.Max(1, Telnenex.SailCraft.Utils.LocalConfiguration.Instance.CurrentClientConfig.protocolTypeVersion % PROTOCOL_TYPE_VERSION_LIMIT);
						return versionType;
        }
    }
}
