// Stand-in for the game's servers: profile actions (uifa, btmp), account binding (bind, tabd, tubd, trbd, tabi, tfbd) and league (lgif, ltop, glrt, rlpr, rssr) and
// the season's end (lfpu).
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    /// <summary>
    /// State: "bindinfo" [{bindtype, id, name}]; "league_rank" / "last_league_rank" (the rank screens' data as
    /// the client reads it); "league_promotion" {league_level_list, has_recieved_league_level_list, rank};
    /// "season_reward_info" {league_level, status, league_season_id}. The season ends league_rank's
    /// league_season_left_time seconds after the server starts, and again as long after each end.
    /// </summary>
    public partial class Handlers
    {
        private long mSeasonEnd;

        private void RegisterMisc()
        {
            mSeasonEnd = PlayerState.Now() + SeasonSeconds;
            On<NetonMsgUserInfoAction>(UserInfoAction);
            On<NetonMsgUserBitterMap>(r =>
            {
                Hashtable bitterMap = r.Payload["user_bittermap"] as Hashtable ?? new Hashtable();
                foreach (DictionaryEntry entry in bitterMap)
                {
                    PlayerState.Table(mState.Root, "userbittermap")[entry.Key] = entry.Value;
                }
                return Ok(new Hashtable());
            });
            On<NetonMsgBindAccount>(r => Ok(new Hashtable()));
            On<NetonMsgBindThirdParty>(r => Bind(r, "bind"));
            On<NetonMsgRebindThirdParty>(r => Bind(r, "friend"));
            On<NetonMsgUnBindThirdParty>(r =>
            {
                ArrayList binds = PlayerState.List(mState.Root, "bindinfo");
                binds.Remove(mState.FindById(binds, "bindtype", r.Str("bindtype")));
                return Ok(Data("unbind", Data("result", 0)));
            });
            On<NetonMsgRefreshThirdParty>(r => Ok(Data("bind", Data("result", PlayerState.Copy(PlayerState.List(mState.Root, "bindinfo"))))));
            On<NetonMsgBindFriend>(r => Ok(Data("friend", Data("result", 0))));
            On<NetonMsgLeagueFormation>(r =>
            {
                var data = (Hashtable)PlayerState.Copy(PlayerState.Table(mState.Root, "league_rank"));
                data["league_season_left_time"] = SeasonLeftSeconds();
                RankTopPlayers(data);
                return Ok(data);
            });
            On<NetonMsgLastLeagueRank>(r => Ok((Hashtable)PlayerState.Copy(PlayerState.Table(mState.Root, "last_league_rank"))));
            On<NetonMsgLeaugePromotionReward>(r =>
            {
                var data = (Hashtable)PlayerState.Copy(PlayerState.Table(mState.Root, "league_promotion"));
                if (mState.Root["season_reward_info"] is Hashtable)
                {
                    data["season_reward_info"] = PlayerState.Copy(mState.Root["season_reward_info"]);
                }
                return Ok(data);
            });
            On<NetonMsgReceiveLeaguePromotionReward>(ReceivePromotionReward);
            On<NetonMsgReceiveLeaugeSettlementReward>(ReceiveSeasonReward);
        }

        /// <summary>
        /// uifa type rename (new_name; costs change_name_price gems; an empty or over-long name, or one that a
        /// player of the state's "players" holds, is Name_Is_Illegal) or addsrc (id: a reward mail not yet
        /// received pays its rewards {type: count}; data.mail_info is the mail; the red dots are pushed, pdot).
        /// </summary>
        private Hashtable UserInfoAction(Request r)
        {
            switch (r.Str("type"))
            {
                case "rename":
                    string name = r.Str("new_name").Trim();
                    if (name.Length == 0 || name.Length > 24)
                    {
                        return Error(NetonServerStatusCode.Name_Is_Illegal, "illegal name");
                    }
                    foreach (Hashtable player in PlayerState.List(mState.Root, "players"))
                    {
                        if (string.Equals(PlayerState.Table(player, "info")["user_name"] as string, name, System.StringComparison.OrdinalIgnoreCase))
                        {
                            return Error(NetonServerStatusCode.Name_Is_Illegal, "name taken");
                        }
                    }
                    if (!mState.Pay("gem", mState.Get("change_name_price")))
                    {
                        return Error(NetonServerStatusCode.GEM_NOT_ENOUGH, "not enough gems");
                    }
                    mState.Info["user_name"] = name;
                    return OkChanged(new Hashtable());
                case "addsrc":
                    Hashtable mail = mState.FindById(PlayerState.List(mState.Root, "mails"), "id", r.Str("id"));
                    if (mail == null || (mail["has_received"] is bool && (bool)mail["has_received"]))
                    {
                        return Error(NetonServerStatusCode.FAILURE, "nothing to receive");
                    }
                    foreach (DictionaryEntry reward in PlayerState.Table(mail, "rewards"))
                    {
                        string key = System.Convert.ToString(reward.Key);
                        if (key == "gold" || key == "gem" || key == "mineral" || key == "honor")
                        {
                            mState.Add(key, PlayerState.ToInt(reward.Value));
                        }
                    }
                    mail["has_received"] = true;
                    mail["is_read"] = true;
                    r.AddPush(new NetonMsgMessageDotPush(), Data("message_dot", MessageDot()), 0);
                    return OkChanged(Data("mail_info", PlayerState.Copy(mail)));
                default:
                    return Error(NetonServerStatusCode.FAILURE, "unknown type");
            }
        }

        /// <summary>
        /// tabd / trbd: the binding {bindtype, id, name} is kept; data.{node}.result 0.
        /// </summary>
        private Hashtable Bind(Request r, string node)
        {
            ArrayList binds = PlayerState.List(mState.Root, "bindinfo");
            binds.Remove(mState.FindById(binds, "bindtype", r.Str("bindtype")));
            binds.Add(Data("bindtype", r.Str("bindtype"), "id", r.Str("id"), "name", r.Str("name")));
            return Ok(Data(node, Data("result", 0)));
        }

        /// <summary>
        /// rlpr (league_level): a level in league_level_list (the rewards waiting, as the client reads it) not yet in
        /// has_recieved_league_level_list is received (moved to that list); its chest is the league's promotion_reward chest, opened.
        /// </summary>
        private Hashtable ReceivePromotionReward(Request r)
        {
            Hashtable promotion = PlayerState.Table(mState.Root, "league_promotion");
            int level = r.Int("league_level");
            ArrayList received = PlayerState.List(promotion, "has_recieved_league_level_list");
            if (!ContainsNumber(PlayerState.List(promotion, "league_level_list"), level))
            {
                return Error(NetonServerStatusCode.LEAGUE_PROMOTION_REWARD_NOTEXSIT, "no such reward");
            }
            if (ContainsNumber(received, level))
            {
                return Error(NetonServerStatusCode.LEAGUE_PROMOTION_REWARD_HASRECEICED, "already received");
            }
            received.Add(level);
            ArrayList waiting = PlayerState.List(promotion, "league_level_list");
            for (int i = waiting.Count - 1; i >= 0; i--)
            {
                if (PlayerState.ToInt(waiting[i]) == level)
                {
                    waiting.RemoveAt(i);
                }
            }
            Hashtable chest = PlayerState.Table(PlayerState.Table(mStatic.Row("LeagueData", "id", level) ?? new Hashtable(), "promotion_reward"), "chest");
            return OkChanged(Data("chest_result", OpenChest(chest["chest_id"] as string, level)));
        }

        /// <summary>
        /// rlpr without a level lists league_promotion and the season reward (season_reward_info {league_level, status,
        /// league_season_id}: status 1 while it waits, as the client reads it).
        /// rssr: the waiting season reward (status 1) is received (status 0); its chest is the last league's season_reward chest, opened.
        /// </summary>
        private Hashtable ReceiveSeasonReward(Request r)
        {
            Hashtable season = mState.Root["season_reward_info"] as Hashtable;
            if (season == null)
            {
                return Error(NetonServerStatusCode.LEAGUE_SEASON_REWARD_NOTEXSIT, "no season reward");
            }
            if (PlayerState.ToInt(season["status"]) != 1)
            {
                return Error(NetonServerStatusCode.LEAGUE_SEASON_REWARD_HASRECEICED, "already received");
            }
            season["status"] = 0;
            int level = PlayerState.ToInt(PlayerState.Table(mState.Root, "leagueinfo")["last_league_level"]);
            Hashtable chest = PlayerState.Table(PlayerState.Table(mStatic.Row("LeagueData", "id", level) ?? new Hashtable(), "season_reward"), "chest");
            return OkChanged(Data("chest_result", OpenChest(chest["chest_id"] as string, level)));
        }

        /// <summary>
        /// lgif's top_players: the player's own row carries its current medals, the rows are ranked again by
        /// medals (rank from 1, the state's order kept among equals) and data.rank is the player's place.
        /// </summary>
        private void RankTopPlayers(Hashtable data)
        {
            ArrayList rows = data["top_players"] as ArrayList;
            if (rows == null)
            {
                return;
            }
            var ranked = new System.Collections.Generic.List<Hashtable>();
            foreach (Hashtable row in rows)
            {
                if (PlayerState.ToInt(PlayerState.Table(row, "info")["uin"]) == mState.Uin)
                {
                    PlayerState.Table(row, "info")["medal"] = mState.Get("medal");
                }
                ranked.Add(row);
            }
            rows.Clear();
            foreach (Hashtable row in System.Linq.Enumerable.OrderByDescending(ranked, row => PlayerState.ToInt(PlayerState.Table(row, "info")["medal"])))
            {
                rows.Add(row);
                PlayerState.Table(row, "info")["rank"] = rows.Count;
                if (PlayerState.ToInt(PlayerState.Table(row, "info")["uin"]) == mState.Uin)
                {
                    data["rank"] = rows.Count;
                }
            }
        }

        private int SeasonSeconds
        {
            get { return PlayerState.ToInt(PlayerState.Table(mState.Root, "league_rank")["league_season_left_time"]); }
        }

        public long SeasonLeftSeconds()
        {
            return System.Math.Max(0, mSeasonEnd - PlayerState.Now());
        }

        /// <summary>
        /// The season's end: the league reached is kept as the last one (last_league_level, last_medal, the season
        /// counted in last_account_league_season_id), the medals become its LeagueData season_medal_adjust
        /// (adjust_to_medal_num plus extra_medal_num, as the settlement counts them) and its season reward waits
        /// (status 1); the lfpu push's data.
        /// </summary>
        public Hashtable EndSeason()
        {
            lock (mState)
            {
                Hashtable leagueInfo = PlayerState.Table(mState.Root, "leagueinfo");
                int season = PlayerState.ToInt(leagueInfo["last_account_league_season_id"]) + 1;
                leagueInfo["last_league_level"] = leagueInfo["current_league_level"];
                leagueInfo["last_medal"] = mState.Get("medal");
                Hashtable adjust = PlayerState.Table(mStatic.Row("LeagueData", "id", leagueInfo["current_league_level"]) ?? new Hashtable(), "season_medal_adjust");
                mState.Info["medal"] = PlayerState.ToInt(adjust["adjust_to_medal_num"]) + PlayerState.ToInt(adjust["extra_medal_num"]);
                leagueInfo["last_account_league_season_id"] = season;
                mState.Root["season_reward_info"] = Data("league_level", leagueInfo["current_league_level"], "status", 1, "league_season_id", season);
                mSeasonEnd = PlayerState.Now() + SeasonSeconds;
                return Data("leagueinfo", PlayerState.Copy(leagueInfo), "season_reward_info", PlayerState.Copy(mState.Root["season_reward_info"]),
                    "user_info_changed", mState.UserInfoChanged());
            }
        }
    }
}
