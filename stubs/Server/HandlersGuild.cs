// Stand-in for the game's servers: guilds (gild by op, cmgd recommend, tpgd top guilds).
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    /// <summary>
    /// State: "guild" {guild_info, members, chat, applications, donations} is the player's own guild (empty
    /// guild_info when in none); "other_guilds" [{guild_info, members}] are the guilds it can find, join or list.
    /// Client error codes used: a join of a guild it can't find JOIN_GUILD_FAIL -617, of a full one GUILD_REACH_MEM_LIMIT -606;
    /// NetonServerStatusCode GUILD_ALREADY_IN_GUILD -603, GUILD_NOT_INANY_GUILD -604, NEED_MORE_GOLD -210; a search by
    /// an id that no guild has GUILD_ID_INVALID -618 (GuildUtils: no result), the info of one GUILD_NO_EXIST -616.
    /// </summary>
    public partial class Handlers
    {
        /// <summary>Chat histories (op 23) answered: a member's answer already in one is not pushed too.</summary>
        private int mGuildChatHistories;

        private void RegisterGuild()
        {
            On<NetonMsgGuild>(GuildOp);
            On<NetonMsgGuildRecommend>(r => Ok(Data("guild_list", GuildList(false))));
            On<NetonMsgTopGuild>(r => Ok(Data("guild_top", GuildList(true))));
        }

        private Hashtable Guild { get { return PlayerState.Table(mState.Root, "guild"); } }

        private string GuildId { get { return PlayerState.Table(Guild, "guild_info")["guild_id"] as string; } }

        /// <summary>
        /// A copy of the own guild_info with the player's member type, or null when in no guild.
        /// </summary>
        private Hashtable GuildInfo()
        {
            if (string.IsNullOrEmpty(GuildId))
            {
                return null;
            }
            var info = (Hashtable)PlayerState.Copy(Guild["guild_info"]);
            info["guild_members"] = PlayerState.List(Guild, "members").Count;
            return info;
        }

        /// <summary>
        /// {guild_info, members, guild_member_type}: what Guild.LoadBaseInfo and the guild screens read.
        /// </summary>
        private Hashtable GuildDetails(Hashtable guild)
        {
            var info = (Hashtable)PlayerState.Copy(guild["guild_info"]);
            ArrayList members = PlayerState.List(guild, "members");
            info["guild_members"] = members.Count;
            var data = Data("guild_info", info, "members", PlayerState.Copy(MemberList(members)), "found", 1);
            data["guild_member_type"] = guild == Guild ? PlayerState.ToInt(info["guild_member_type"]) : 0;
            return data;
        }

        /// <summary>
        /// Members as the client reads them: {info:{uin, user_name, level, medal, member_type, ...}, leagueinfo}.
        /// </summary>
        private static ArrayList MemberList(ArrayList members)
        {
            var list = new ArrayList();
            foreach (Hashtable member in members)
            {
                list.Add(Data("info", member, "leagueinfo", Data("current_league_level", PlayerState.ToInt(member["league_level"]) > 0 ? member["league_level"] : 1)));
            }
            return list;
        }

        private ArrayList GuildList(bool top)
        {
            var list = new ArrayList();
            var guilds = new ArrayList(PlayerState.List(mState.Root, "other_guilds"));
            if (top && !string.IsNullOrEmpty(GuildId))
            {
                guilds.Add(Guild);
            }
            guilds.Sort(new ReputationComparer());
            int rank = 1;
            foreach (Hashtable guild in guilds)
            {
                Hashtable info = PlayerState.Table(guild, "guild_info");
                if (top)
                {
                    list.Add(Data("id", info["guild_id"], "name", info["guild_name"], "max_member", info["guild_max_member"],
                        "members", PlayerState.List(guild, "members").Count, "guild_reputation", info["guild_reputation"],
                        "rank", rank++, "guild_symbol", info["guild_symbol"]));
                }
                else if ((string)info["guild_id"] != GuildId)
                {
                    list.Add(GuildDetails(guild)["guild_info"]);
                }
            }
            return list;
        }

        private class ReputationComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return PlayerState.ToInt(PlayerState.Table((Hashtable)y, "guild_info")["guild_reputation"])
                    .CompareTo(PlayerState.ToInt(PlayerState.Table((Hashtable)x, "guild_info")["guild_reputation"]));
            }
        }

        private Hashtable FindGuild(string guildId)
        {
            if (!string.IsNullOrEmpty(guildId) && guildId == GuildId)
            {
                return Guild;
            }
            foreach (Hashtable guild in PlayerState.List(mState.Root, "other_guilds"))
            {
                if ((string)PlayerState.Table(guild, "guild_info")["guild_id"] == guildId)
                {
                    return guild;
                }
            }
            return null;
        }

        private Hashtable OwnMember()
        {
            Hashtable info = mState.Info;
            return Data("uin", mState.Uin, "user_name", info["user_name"], "level", info["level"], "medal", info["medal"],
                "member_type", 1, "is_online", 1, "league_level", PlayerState.Table(mState.Root, "leagueinfo")["current_league_level"]);
        }

        private Hashtable ChatLine(string subtype)
        {
            Hashtable info = mState.Info;
            return Data("subtype", subtype, "uin", mState.Uin, "user_name", info["user_name"], "user_level", info["level"],
                "medal", info["medal"], "guild_type", PlayerState.Table(Guild, "guild_info")["guild_type"],
                "guild_member_type", PlayerState.Table(Guild, "guild_info")["guild_member_type"], "ts", (int)PlayerState.Now(),
                "guild_id", GuildId);
        }

        private Hashtable GuildOp(Request r)
        {
            int op = r.Int("op");
            Hashtable guild;
            switch (op)
            {
                case 1: // create: costs config.create_guild_fee gold (short gold in gems)
                    if (!string.IsNullOrEmpty(GuildId))
                    {
                        return Error(NetonServerStatusCode.GUILD_ALREADY_IN_GUILD, "already in a guild");
                    }
                    if (!PayCost(Data("gold", PlayerState.ToInt(PlayerState.Table(mState.Root, "config")["create_guild_fee"]))))
                    {
                        return Error(NetonServerStatusCode.NEED_MORE_GOLD_UPPER_LIMIT, "not enough gold");
                    }
                    mState.Root["guild"] = Data(
                        "guild_info", Data("guild_id", "g" + mState.NextId(), "guild_name", r.Str("guild_name"), "guild_symbol", r.Str("guild_symbol"),
                            "guild_desc", r.Str("guild_desc"), "guild_type", r.Int("guild_type"), "guild_join_condition", r.Int("guild_join_condition"),
                            "guild_chairman", mState.Uin, "guild_creator", mState.Uin, "guild_reputation", 0, "guild_max_member", 50,
                            "guild_member_type", 1, "donation_gain_exp_total_count", 0),
                        "members", new ArrayList { OwnMember() }, "chat", new ArrayList(), "applications", new ArrayList(), "donations", new ArrayList());
                    return OkChanged(GuildDetails(Guild));
                case 2: // settings
                    if (string.IsNullOrEmpty(GuildId))
                    {
                        return Error(NetonServerStatusCode.GUILD_NOT_INANY_GUILD, "not in a guild");
                    }
                    foreach (string key in new[] { "guild_name", "guild_symbol", "guild_desc", "guild_type", "guild_join_condition" })
                    {
                        if (r.Payload.ContainsKey(key))
                        {
                            PlayerState.Table(Guild, "guild_info")[key] = r.Payload[key];
                        }
                    }
                    return Ok(GuildDetails(Guild));
                case 3: // exit
                    if (string.IsNullOrEmpty(GuildId))
                    {
                        return Error(NetonServerStatusCode.GUILD_NOT_INANY_GUILD, "not in a guild");
                    }
                    PlayerState.List(Guild, "members").Remove(mState.FindById(PlayerState.List(Guild, "members"), "uin", mState.Uin));
                    PlayerState.List(mState.Root, "other_guilds").Add(Guild);
                    mState.Root["guild"] = Data("guild_info", new Hashtable());
                    return Ok(new Hashtable());
                case 4: // search by id
                case 5: // info
                    guild = FindGuild(r.Str("guild_id"));
                    return guild == null ? Error(op == 4 ? NetonServerStatusCode.GUILD_ID_INVALID : NetonServerStatusCode.GUILD_NO_EXIST,
                        "no such guild") : Ok(GuildDetails(guild));
                case 6: // enter a guild directly (UIPersonGuildInfo)
                case 8: // accept the invitation of a player (opuin) whose guild is among other_guilds: its mail leaves the mailbox
                    if (!string.IsNullOrEmpty(GuildId))
                    {
                        return Error(NetonServerStatusCode.GUILD_ALREADY_IN_GUILD, "already in a guild");
                    }
                    guild = op == 6 ? FindGuild(r.Str("guild_id")) : GuildOfMember(r.Int("opuin"));
                    if (guild == null)
                    {
                        return Error(NetonServerStatusCode.JOIN_GUILD_FAIL, "no such guild");
                    }
                    if (PlayerState.List(guild, "members").Count >= PlayerState.ToInt(PlayerState.Table(guild, "guild_info")["guild_max_member"]))
                    {
                        return Error(NetonServerStatusCode.GUILD_REACH_MEM_LIMIT, "guild full");
                    }
                    PlayerState.List(mState.Root, "other_guilds").Remove(guild);
                    Hashtable member = OwnMember();
                    member["member_type"] = 4;
                    PlayerState.List(guild, "members").Add(member);
                    PlayerState.Table(guild, "guild_info")["guild_member_type"] = 4;
                    mState.Root["guild"] = guild;
                    PlayerState.List(mState.Root, "mails").Remove(mState.FindById(PlayerState.List(mState.Root, "mails"), "inviter", r.Int("opuin")));
                    return OkChanged(GuildDetails(guild));
                case 9: // reject the invitation of a player (opuin): its mail leaves the mailbox
                    ArrayList mails = PlayerState.List(mState.Root, "mails");
                    mails.Remove(mState.FindById(mails, "inviter", r.Int("opuin")));
                    return Ok(new Hashtable());
                case 7: // invite a player
                case 12: // apply to join (the guild's officers decide; nobody does here)
                    return Ok(new Hashtable());
                case 13: // approve an application (the applicant becomes a member), pushed to the guild (process_apply, then a notice)
                case 14: // reject an application, pushed the same way
                    Hashtable application = mState.FindById(PlayerState.List(Guild, "applications"), "uin", r.Int("opuin"));
                    if (application == null)
                    {
                        return Error((NetonServerStatusCode)(-209), "no such application");
                    }
                    PlayerState.List(Guild, "applications").Remove(application);
                    if (op == 13)
                    {
                        PlayerState.List(Guild, "members").Add(Data("uin", application["uin"], "user_name", application["user_name"],
                            "level", application["user_level"], "medal", application["medal"], "member_type", 4, "is_online", 0));
                    }
                    // The guild hears of it as of a new chat line (gchp): process_apply with the application's msgid takes
                    // its row (and buttons) out of the chat; the notice "agree_apply" / "refuse_apply" says who decided.
                    r.AddPush(new NetonMsgGuildChatPush(), Data("subtype", "process_apply", "msgid", application["msgid"],
                        "prosscmd", op == 13 ? "agree" : "refuse", "applyuser", Data("uin", application["uin"], "user_name", application["user_name"]),
                        "prossuser", Data("uin", mState.Uin, "user_name", mState.Info["user_name"]), "ts", (int)PlayerState.Now()), 0);
                    Hashtable decided = Data("subtype", "notify", "notifytype", op == 13 ? "agree_apply" : "refuse_apply",
                        "uin", application["uin"], "user_name", application["user_name"], "user_level", application["user_level"],
                        "medal", application["medal"], "guild_member_type", op == 13 ? 4 : 0, "master_uin", mState.Uin,
                        "master_user_name", mState.Info["user_name"], "ts", (int)PlayerState.Now());
                    PlayerState.List(Guild, "chat").Add(decided);
                    r.AddPush(new NetonMsgGuildChatPush(), (Hashtable)PlayerState.Copy(decided), 0);
                    return Ok(new Hashtable());
                case 11: // chat: each line is kept and pushed back (gchp); the first online member answers with the same lines a second later, kept as well
                    if (string.IsNullOrEmpty(GuildId))
                    {
                        return Error(NetonServerStatusCode.GUILD_NOT_INANY_GUILD, "not in a guild");
                    }
                    ArrayList contents = r.Payload["content_list"] as ArrayList ?? new ArrayList();
                    foreach (object content in contents)
                    {
                        Hashtable line = ChatLine("chat");
                        line["content"] = System.Convert.ToString(content);
                        PlayerState.List(Guild, "chat").Add(line);
                    }
                    Hashtable push = ChatLine("chat");
                    push["content_list"] = PlayerState.Copy(contents);
                    r.AddPush(new NetonMsgGuildChatPush(), push, 0);
                    foreach (Hashtable online in PlayerState.List(Guild, "members"))
                    {
                        if (PlayerState.ToInt(online["uin"]) != mState.Uin && PlayerState.ToInt(online["is_online"]) == 1)
                        {
                            Hashtable answer = (Hashtable)PlayerState.Copy(push);
                            answer["uin"] = online["uin"];
                            answer["user_name"] = online["user_name"];
                            answer["user_level"] = online["level"];
                            answer["medal"] = online["medal"];
                            answer["guild_member_type"] = online["member_type"];
                            answer["ts"] = PlayerState.ToInt(answer["ts"]) + 1;
                            for (int i = 0; i < contents.Count; i++) // as the client times a push's lines: its ts + i
                            {
                                Hashtable line = (Hashtable)PlayerState.Copy(answer);
                                line.Remove("content_list");
                                line["content"] = System.Convert.ToString(contents[i]);
                                line["ts"] = PlayerState.ToInt(answer["ts"]) + i;
                                PlayerState.List(Guild, "chat").Add(line);
                            }
                            int histories = mGuildChatHistories;
                            r.AddPush(new NetonMsgGuildChatPush(), answer, 1000, () => mGuildChatHistories == histories);
                            break;
                        }
                    }
                    return Ok(new Hashtable());
                case 16: // kick (a member of a lower rank), pushed to the guild as a "remove" notice
                case 17: // promote (up to vice chairman), pushed as a "promotion" notice
                case 18: // demote (down to member), pushed as a "demotion" notice
                    Hashtable target = mState.FindById(PlayerState.List(Guild, "members"), "uin", r.Int("opuin"));
                    int ownType = PlayerState.ToInt(PlayerState.Table(Guild, "guild_info")["guild_member_type"]);
                    int type = target == null ? 0 : PlayerState.ToInt(target["member_type"]) + (op == 17 ? -1 : op == 18 ? 1 : 0);
                    if (target == null || ownType > 2 || ownType >= PlayerState.ToInt(target["member_type"]) || type <= ownType || type > 4)
                    {
                        return Error(NetonServerStatusCode.GUILD_NOT_CHAIRMAN, "not allowed");
                    }
                    if (op == 16)
                    {
                        PlayerState.List(Guild, "members").Remove(target);
                    }
                    target["member_type"] = type;
                    Hashtable notice = Data("subtype", "notify", "notifytype", op == 16 ? "remove" : op == 17 ? "promotion" : "demotion",
                        "uin", target["uin"], "user_name", target["user_name"], "user_level", target["level"], "medal", target["medal"],
                        "guild_member_type", type, "master_uin", mState.Uin, "master_user_name", mState.Info["user_name"], "ts", (int)PlayerState.Now());
                    PlayerState.List(Guild, "chat").Add(notice);
                    r.AddPush(new NetonMsgGuildChatPush(), (Hashtable)PlayerState.Copy(notice), 0);
                    return Ok(new Hashtable());
                case 23: // chat history
                    mGuildChatHistories++;
                    return Ok(Data("chat_list", PlayerState.Copy(PlayerState.List(Guild, "chat")),
                        "apply_list", PlayerState.Copy(PlayerState.List(Guild, "applications")),
                        "donation_list", PlayerState.Copy(PlayerState.List(Guild, "donations")),
                        "donation_time_info", Data("donation_cd_remain_time", 0, "request_donation_remain_time", RequestDonationRemainTime(),
                            "daily_donation_left_time", 86400 - PlayerState.Now() % 86400),
                        "donation_limit_info", Data("remain_exp_per_day", RemainDonationExp())));
                case 24: // request donation for one of the player's ships (the league's request_donate_size of its colour), pushed to the guild
                    Hashtable ship = mState.FindById(mState.BattleShips, "id", r.Int("ship_id"));
                    if (ship == null || string.IsNullOrEmpty(GuildId))
                    {
                        return Error(NetonServerStatusCode.REQDONATION_FAILED, "cannot request");
                    }
                    Hashtable donation = ChatLine("request_donation");
                    donation["ship_id"] = ship["id"];
                    donation["ship_code"] = StaticShipCode(PlayerState.ToInt(ship["protype_id"]));
                    donation["request_cardnum"] = PlayerState.ToInt(PlayerState.Table(OwnLeague(), "request_donate_size")[ShipColor(ship)]);
                    donation["who_donation"] = new ArrayList();
                    ArrayList donations = PlayerState.List(Guild, "donations");
                    donations.Remove(mState.FindById(donations, "uin", mState.Uin));
                    donations.Add(donation);
                    r.AddPush(new NetonMsgGuildChatPush(), (Hashtable)PlayerState.Copy(donation), 0);
                    return Ok(Data("donation_limit_info", Data("request_donation_remain_time", RequestDonationRemainTime())));
                case 25: // donate one card to another member's request (opuin): the donor gains the league's donate_card_gold and _exp of its colour, pushed to the guild
                    Hashtable request = mState.FindById(PlayerState.List(Guild, "donations"), "uin", r.Int("opuin"));
                    if (request == null || r.Int("opuin") == mState.Uin)
                    {
                        return Error(NetonServerStatusCode.DONATION_IS_NOT_EXIST, "no such donation request");
                    }
                    Hashtable card = null;
                    foreach (Hashtable own in mState.BattleShips)
                    {
                        if (StaticShipCode(PlayerState.ToInt(own["protype_id"])) == (string)request["ship_code"] && PlayerState.ToInt(own["card_number"]) > 0)
                        {
                            card = own;
                        }
                    }
                    if (card == null)
                    {
                        return Error(NetonServerStatusCode.DONATION_CARD_FAILED, "no card to donate");
                    }
                    Hashtable league = OwnLeague();
                    int exp = PlayerState.ToInt(PlayerState.Table(league, "donate_card_exp")[ShipColor(card)]);
                    int remainExp = RemainDonationExp();
                    if (remainExp < exp)
                    {
                        return Error(NetonServerStatusCode.DONATION_REACHEXP_LIMIT, "daily donation exp reached");
                    }
                    card["card_number"] = PlayerState.ToInt(card["card_number"]) - 1;
                    mState.Add("gold", PlayerState.ToInt(PlayerState.Table(league, "donate_card_gold")[ShipColor(card)]));
                    GainExp(exp);
                    mState.Root["remain_exp_per_day"] = remainExp - exp;
                    mState.Root["donation_day"] = PlayerState.Now() / 86400;
                    Hashtable guildInfo = PlayerState.Table(Guild, "guild_info");
                    guildInfo["donation_gain_exp_total_count"] = PlayerState.ToInt(guildInfo["donation_gain_exp_total_count"]) + exp;
                    Hashtable mine = mState.FindById(PlayerState.List(request, "who_donation"), "uin", mState.Uin);
                    if (mine == null)
                    {
                        mine = Data("uin", mState.Uin, "count", 0);
                        PlayerState.List(request, "who_donation").Add(mine);
                    }
                    mine["count"] = PlayerState.ToInt(mine["count"]) + 1;
                    Hashtable update = (Hashtable)PlayerState.Copy(request);
                    update["subtype"] = "update_donation";
                    update["donation_gain_exp_total_count"] = guildInfo["donation_gain_exp_total_count"];
                    r.AddPush(new NetonMsgGuildChatPush(), (Hashtable)PlayerState.Copy(update), 0);
                    return OkChanged(Data("req_donation", update, "donation_limit_info", Data("remain_exp_per_day", remainExp - exp),
                        "ship_battle", PlayerState.Copy(card)));
                case 26: // donation notify list
                    return Ok(Data("notify_list", PlayerState.Copy(PlayerState.List(Guild, "donation_notify"))));
                default:
                    return Error(NetonServerStatusCode.FAILURE, "unknown guild op " + op);
            }
        }

        /// <summary>
        /// The LeagueData row of the player's league.
        /// </summary>
        private Hashtable OwnLeague()
        {
            return mStatic.Row("LeagueData", "id", PlayerState.Table(mState.Root, "leagueinfo")["current_league_level"]) ?? new Hashtable();
        }

        /// <summary>
        /// The exp that the player's donations may still earn today (UTC): the state's remain_exp_per_day of its
        /// donation_day, else the league's daily_donation_limit.
        /// </summary>
        private int RemainDonationExp()
        {
            return PlayerState.ToLong(mState.Root["donation_day"]) == PlayerState.Now() / 86400
                ? PlayerState.ToInt(mState.Root["remain_exp_per_day"]) : PlayerState.ToInt(OwnLeague()["daily_donation_limit"]);
        }

        /// <summary>
        /// Seconds to the player's next donation request: GlobalConfig guild.donationcd_request from the ts of the
        /// player's own request among the donations; 0 without one.
        /// </summary>
        private long RequestDonationRemainTime()
        {
            Hashtable own = mState.FindById(PlayerState.List(Guild, "donations"), "uin", mState.Uin);
            Hashtable config = PlayerState.Table(mStatic.Table("GlobalConfig") as Hashtable ?? new Hashtable(), "guild");
            return own == null ? 0 : System.Math.Max(0, PlayerState.ToLong(own["ts"]) + PlayerState.ToLong(config["donationcd_request"]) - PlayerState.Now());
        }

        /// <summary>
        /// The colour (white, blue, violet, orange) of a battle ship of the state.
        /// </summary>
        private string ShipColor(Hashtable ship)
        {
            Hashtable protype = mStatic.BattleShip(PlayerState.ToInt(ship["protype_id"]));
            return protype == null ? "white" : System.Convert.ToString(protype["color"]);
        }

        private Hashtable GuildOfMember(int uin)
        {
            foreach (Hashtable guild in PlayerState.List(mState.Root, "other_guilds"))
            {
                if (mState.FindById(PlayerState.List(guild, "members"), "uin", uin) != null)
                {
                    return guild;
                }
            }
            return null;
        }
    }
}
