// Stand-in for the game's servers: login (lgin, satn) and reconnect (rcon).
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    public partial class Handlers
    {
        private void RegisterLogin()
        {
            On<NetonMsgLogin>(Login);
            On<NetonMsgLoginByUSDK>(Login);
            On<NetonMsgReconnect>(Reconnect);
        }

        /// <summary>
        /// lgin / satn: NetonMgr.HandleLoginResponse reads data.notifyurl, cdkey_on_off.android, sessionid, then
        /// PlayerModel(data): info, ships (function ships, lineup_battleships), lineup, guild_info, leagueinfo,
        /// season_reward_info, config, message_dot, friendlist, donation_time_info, spell_skill, bindinfo,
        /// userbittermap; TuitionMgr reads info.newbie_guide; lastbattle (type, battle_id, initiator) the battle
        /// that goes on here, else the state's.
        /// </summary>
        private Hashtable Login(Request request)
        {
            Hashtable data = PlayerData();
            data["sessionid"] = NewSession(request);
            data["notifyurl"] = string.Empty;
            data["cdkey_on_off"] = Data("android", 1);
            data["lineup"] = PlayerState.Copy(CurrentLineup());
            data["config"] = PlayerState.Copy(PlayerState.Table(mState.Root, "config"));
            data["message_dot"] = MessageDot();
            data["bindinfo"] = PlayerState.Copy(PlayerState.List(mState.Root, "bindinfo"));
            data["userbittermap"] = PlayerState.Copy(PlayerState.Table(mState.Root, "userbittermap"));
            var friendUins = new ArrayList();
            foreach (Hashtable friend in PlayerState.List(mState.Root, "friends"))
            {
                friendUins.Add(FriendUin(friend));
            }
            data["friendlist"] = friendUins;
            data["donation_time_info"] = Data("request_donation_remain_time", RequestDonationRemainTime());
            if (mState.Root.ContainsKey("season_reward_info"))
            {
                data["season_reward_info"] = PlayerState.Copy(mState.Root["season_reward_info"]);
            }
            if (mBattle != null)
            {
                data["lastbattle"] = Data("type", BattleInfo["battle_type"], "battle_id", BattleInfo["battle_id"], "initiator", mState.Uin);
            }
            else if (PlayerState.Table(mState.Root, "lastbattle").Count > 0)
            {
                data["lastbattle"] = PlayerState.Copy(mState.Root["lastbattle"]);
            }
            return Ok(data);
        }

        /// <summary>
        /// rcon: NetonUtils.HandleReconnectResponse reads data.sessionid, data.info (+ guild_info, leagueinfo)
        /// and data.ships (function ships and ship_battle).
        /// </summary>
        private Hashtable Reconnect(Request request)
        {
            Hashtable data = PlayerData();
            data["sessionid"] = NewSession(request);
            ((Hashtable)data["ships"])["ship_battle"] = PlayerState.Copy(mState.BattleShips);
            return Ok(data);
        }

        /// <summary>
        /// What login and reconnect share: info, ships (function ships, their times brought up to now, and the
        /// battleships as lineup_battleships), spell_skill, guild_info (only when in a guild), leagueinfo.
        /// </summary>
        private Hashtable PlayerData()
        {
            var data = new Hashtable();
            data["info"] = PlayerState.Copy(mState.Info);
            UpdateShipTimes();
            var ships = (Hashtable)PlayerState.Copy(mState.Ships);
            ships.Remove("ship_battle");
            ships["lineup_battleships"] = PlayerState.Copy(mState.BattleShips);
            data["ships"] = ships;
            data["spell_skill"] = PlayerState.Copy(PlayerState.List(mState.Root, "spell_skill"));
            Hashtable guildInfo = GuildInfo();
            if (guildInfo != null)
            {
                data["guild_info"] = guildInfo;
            }
            data["leagueinfo"] = PlayerState.Copy(PlayerState.Table(mState.Root, "leagueinfo"));
            return data;
        }

        /// <summary>
        /// The message_dot node (at login, and pushed as pdot when a league rise leaves its chest waiting or a mail's
        /// reward is claimed): mail dot from the reward mails left to claim, friend dot from applications, league dots
        /// from the waiting promotion chests and season reward.
        /// </summary>
        private Hashtable MessageDot()
        {
            var dot = new Hashtable();
            int unclaimed = 0;
            foreach (Hashtable mail in PlayerState.List(mState.Root, "mails"))
            {
                if (mail["rewards"] is Hashtable && !(mail["has_received"] is bool && (bool)mail["has_received"]))
                {
                    unclaimed++;
                }
            }
            dot["mail"] = Data("inbox", unclaimed > 0 ? 1 : 0);
            dot["frienddot"] = PlayerState.List(mState.Root, "friend_applications").Count > 0 ? 1 : 0;
            dot["amdot"] = 0;
            dot["dtdot"] = 0;
            Hashtable season = mState.Root["season_reward_info"] as Hashtable;
            dot["league_dot"] = Data("promote_league_reward_dot", PlayerState.List(PlayerState.Table(mState.Root, "league_promotion"), "league_level_list").Count > 0 ? 1 : 0,
                "league_season_reward_dot", season != null && PlayerState.ToInt(season["status"]) == 1 ? 1 : 0);
            return dot;
        }
    }
}
