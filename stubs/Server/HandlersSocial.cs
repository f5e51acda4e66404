// Stand-in for the game's servers: friends (frid, ifba, cfba, caba), other players (udtl, bior), mailbox (fthm) and notices (fnlt).
using System.Collections;
using MELVITIA.Neton;

namespace GameServerStandIn
{
    /// <summary>
    /// State: "friends" and "friend_applications" [{info:{uin, user_name, level, medal, online, and when offline
    /// user_offline_time in time_flag's unit}, leagueinfo, guild_info, timestamp}], each one of "players" [other
    /// players' login-shaped data: {info, leagueinfo, ships, lineup}]
    /// (also the rivals of mach); "mails" [Mail rows: id, feed_type, status, rewards, ...]; "notices".
    /// A friend battle (ifba) with a friend who is not online answers OPPONENT_IS_OFFLINE; an online friend answers two
    /// seconds later: one among "players" accepts (cfbp with the battle), any other refuses (pcbp). The invitations
    /// of "friend_battle_invites" [{src, src_user_name}] are sent (ifbp) when the friend list is first asked for;
    /// accepting one (cfba) begins the battle against that player of "players".
    /// </summary>
    public partial class Handlers
    {
        private void RegisterSocial()
        {
            On<NetonMsgFriend>(Friend);
            On<NetonMsgInvateFriendBattle>(InviteFriendBattle);
            On<NetonMsgConfirmFriendBattle>(r =>
            {
                Hashtable inviter = FindByUin(PlayerState.List(mState.Root, "players"), r.Int("src"));
                return inviter == null ? Error(NetonServerStatusCode.OPPONENT_IS_OFFLINE, "friend is offline") : Ok(NewBattle(inviter, 2));
            });
            On<NetonMsgCancelFriendBattle>(r =>
            {
                if (mBattle != null && PlayerState.ToInt(BattleInfo["battle_type"]) == 2 && PlayerState.ToInt(BattleInfo["battle_operation_count"]) == 0)
                {
                    mBattle = null;
                }
                return Ok(new Hashtable());
            });
            On<NetonMsgGetUserDetailRequest>(UserDetail);
            On<NetonMsgQueryUserInfo>(r => Ok(Data("uin", mState.Uin, "uq_user_id", mState.Info["uq_user_id"], "user_name", mState.Info["user_name"], "level", mState.Info["level"])));
            On<NetonMsgMailbox>(Mailbox);
            On<NetonMsgGetNotice>(r => Ok(Data("notice_list", PlayerState.Copy(PlayerState.List(mState.Root, "notices")))));
        }

        private static int FriendUin(Hashtable friend)
        {
            return PlayerState.ToInt(PlayerState.Table(friend, "info")["uin"]);
        }

        private static Hashtable FindByUin(ArrayList list, int uin)
        {
            foreach (Hashtable item in list)
            {
                if (FriendUin(item) == uin)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// frid by type: list → friend_list; ApplyList → friendapply_list; accept/reject (src) an application;
        /// del (fuin) a friend; invite (bob) sends a request to a player of "players" or an applicant (flag 0; -1 for an
        /// unknown player; ALREADY_ARE_FRIENDS when already one).
        /// </summary>
        private Hashtable Friend(Request r)
        {
            ArrayList friends = PlayerState.List(mState.Root, "friends");
            ArrayList applications = PlayerState.List(mState.Root, "friend_applications");
            switch (r.Str("type"))
            {
                case "list":
                    // The friends' invitations to a friendly battle that wait in the state reach the player (ifbp)
                    // once the friend list is open.
                    foreach (Hashtable invite in PlayerState.List(mState.Root, "friend_battle_invites"))
                    {
                        r.AddPush(new NetonMsgInvateFriendBattlePush(), Data("src", invite["src"], "src_user_name", invite["src_user_name"],
                            "rival", mState.Uin, "rival_user_name", mState.Info["user_name"]), 2000);
                    }
                    mState.Root.Remove("friend_battle_invites");
                    return Ok(Data("friend_list", PlayerState.Copy(friends)));
                case "ApplyList":
                    return Ok(Data("friendapply_list", PlayerState.Copy(applications)));
                case "accept":
                case "reject":
                    Hashtable application = FindByUin(applications, r.Int("src"));
                    if (application == null)
                    {
                        return Error(NetonServerStatusCode.FAILURE, "no such application");
                    }
                    applications.Remove(application);
                    if (r.Str("type") == "accept")
                    {
                        if (friends.Count >= 50)
                        {
                            return Error(NetonServerStatusCode.MYSELF_FRIENDS_LIMIT, "friend list full");
                        }
                        friends.Add(application);
                    }
                    return Ok(Data("friend_list", PlayerState.Copy(friends)));
                case "del":
                    Hashtable friend = FindByUin(friends, r.Int("fuin"));
                    if (friend == null)
                    {
                        return Error(NetonServerStatusCode.FAILURE, "not a friend");
                    }
                    friends.Remove(friend);
                    return Ok(Data("friend_list", PlayerState.Copy(friends)));
                case "invite":
                    if (FindByUin(friends, r.Int("bob")) != null)
                    {
                        return Error(NetonServerStatusCode.ALREADY_ARE_FRIENDS, "already friends");
                    }
                    bool known = FindByUin(PlayerState.List(mState.Root, "players"), r.Int("bob")) != null || FindByUin(applications, r.Int("bob")) != null;
                    return Ok(Data("flag", known ? 0 : -1));
                default:
                    return Error(NetonServerStatusCode.FAILURE, "unknown friend type");
            }
        }

        /// <summary>
        /// ifba (src, rival): the friend's answer follows as a push unless the player cancels (caba) first.
        /// </summary>
        private Hashtable InviteFriendBattle(Request r)
        {
            Hashtable friend = FindByUin(PlayerState.List(mState.Root, "friends"), r.Int("rival"));
            if (friend == null || PlayerState.ToInt(PlayerState.Table(friend, "info")["online"]) != 1)
            {
                return Error(NetonServerStatusCode.OPPONENT_IS_OFFLINE, "friend is offline");
            }
            if (mBattle != null)
            {
                return Error(NetonServerStatusCode.RIVAL_IN_BATTLE, "a battle goes on");
            }
            Hashtable rival = FindByUin(PlayerState.List(mState.Root, "players"), r.Int("rival"));
            if (rival == null)
            {
                r.AddPush(new NetonMsgPassiveCancelFriendBattlePush(), Data("src", mState.Uin, "src_user_name", mState.Info["user_name"],
                    "rival", r.Int("rival"), "rival_user_name", PlayerState.Table(friend, "info")["user_name"], "auto_refuse", false), 2000);
                return Ok(new Hashtable());
            }
            Hashtable push = NewBattle(rival, 2);
            Hashtable battle = mBattle;
            r.AddPush(new NetonMsgConfirmFriendBattlePush(), push, 2000, () => mBattle == battle);
            return Ok(new Hashtable());
        }

        /// <summary>
        /// udtl (targetuin): the player's own login-shaped data, or another player's from "players".
        /// </summary>
        private Hashtable UserDetail(Request r)
        {
            int uin = r.Int("targetuin");
            if (uin == mState.Uin)
            {
                Hashtable data = PlayerData();
                data["lineup"] = PlayerState.Copy(CurrentLineup());
                return Ok(data);
            }
            Hashtable player = FindByUin(PlayerState.List(mState.Root, "players"), uin);
            return player == null ? Error(NetonServerStatusCode.FAILURE, "no such player") : Ok((Hashtable)PlayerState.Copy(player));
        }

        /// <summary>
        /// fthm: mail_type 3 (inbox) → data.mail = the mails; the battle-log type → data.mail = the battle logs
        /// and latest_battle_id_list.
        /// </summary>
        private Hashtable Mailbox(Request r)
        {
            if (r.Int("mail_type") == 3)
            {
                return Ok(Data("mail", PlayerState.Copy(PlayerState.List(mState.Root, "mails"))));
            }
            ArrayList logs = PlayerState.List(mState.Root, "battle_logs");
            var ids = new ArrayList();
            foreach (Hashtable log in logs)
            {
                ids.Add(log["battle_id"]);
            }
            return Ok(Data("mail", PlayerState.Copy(logs), "latest_battle_id_list", ids));
        }
    }
}
