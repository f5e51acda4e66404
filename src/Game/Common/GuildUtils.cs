/*
 * Static guild helpers fall into three groups: permission checks that compare position and
 * entrance-type integers with enum values, lookups that turn those integers into localized labels,
 * and pairs of request and response methods that talk to the server. Each sending method builds a
 * payload with NetonUtils.CreatePayloadWithCommonParams, adds an op code and ids, sends it as a
 * NetonMsgGuild and names a private static handler for the reply. The caller's callback is parked
 * in a static field that the matching handler reads later; guild info instead keys its callbacks
 * by transaction. Handlers read the result through UIUtils.CheckResponseSucc, mostly treat
 * negative codes as failure and show a hint or message box for known codes. On success some of
 * them write into ShareData.Instance.LocalPlayer.MyGuild and raise its enter-or-exit change event.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.GuildChat;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.UICommon;
using MELVITIA.Neton;


namespace Telnenex.SailCraft.Game.Common
{
    public class GuildUtils
    {
        /// <summary>
        /// Holds one slot only, so a second exit request sent before the first reply replaces the
        /// callback, and whichever reply arrives runs the latest one.
        /// </summary>
        private static Action mCallbackResponseExitGuild;  //退出公会回调

        /// <summary>
        /// Only a BOSS or VICE_BOSS position qualifies, and the caller's type value must be
        /// strictly smaller than the target's. An equal value returns false, so two holders of the
        /// same type can never act on each other.
        /// </summary>
        public static bool CanPromoteAndDemote(Logic.Guild guild, GuildMemberData data)
        {
            if (guild.guildPositionType == (int)GuildMemberType.BOSS || guild.guildPositionType == (int)GuildMemberType.VICE_BOSS)
            {
                if (guild.guildPositionType < data.guildMembersType)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// The guild argument is not read; the check uses the player's own MyGuild position
        /// instead. The player's type value must be strictly smaller than the target's, and the
        /// target must be a plain MEMBER. A senior member or vice boss target returns false even
        /// when the player's value is smaller.
        /// </summary>
        public static bool CanKick(ShipModels.PlayerModel player, Logic.Guild guild, GuildMemberData data)
        {
            if (player.MyGuild.guildPositionType < data.guildMembersType)
            {
                if (data.guildMembersType == (int)GuildMemberType.MEMBER)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Scans the whole list without stopping early, so if the uin appears twice the later entry
        /// wins. For example, entries for uin 42 with types 2 and then 3 give 3. A null list or a
        /// uin that is not found gives 0.
        /// </summary>
        public static int GetGuildMembersPosition(Guild guild, int memberUin)
        {
            int position = 0;
            if (guild.GuildMembersList != null)
            {
                for (int i = 0; i < guild.GuildMembersList.Count; i++)
                {
                    GuildMemberData data = guild.GuildMembersList[i];
                    if (data.uin == memberUin)
                    {
                        position = data.guildMembersType;
                    }
                }
            }
            return position;
        }

        /// <summary>
        /// Any value outside the four handled member types falls through the switch and yields an
        /// empty string, so callers get a blank label rather than an exception.
        /// </summary>
        public static string GetGuildMemberStrPosition(int memberType)
        {
            string strPosition = string.Empty;
            switch (memberType)
            {
                case (int)GuildMemberType.BOSS :
                    strPosition = MyLocalization.GetString("text_membertitle_chief");
                    break;
                case (int)GuildMemberType.VICE_BOSS:
                    strPosition = MyLocalization.GetString("text_guildColeader_des");
                    break;
                case (int)GuildMemberType.SENIOR_MENBER:
                    strPosition = MyLocalization.GetString("text_guildElder_des");
                    break;
                case (int)GuildMemberType.MEMBER:
                    strPosition = MyLocalization.GetString("text_guildMember_des");
                    break;
            }
            return strPosition;
        }

        /// <summary>
        /// An entrance type that matches none of the three cases returns an empty string.
        /// </summary>
        public static string GetGuildLimitTypeStr(int type)
        {
            switch (type)
            {
                case (int)GuildEntranceType.AUTO :
                    return MyLocalization.GetString("text_option_anyonecanjoin");
                case (int)GuildEntranceType.APPLY :
                    return MyLocalization.GetString("text_option_inviteonly");
                case (int)GuildEntranceType.DISABLE :
                    return MyLocalization.GetString("text_option_closed");
            }
            return string.Empty;
        }


        /// <summary>
        /// Written as an exclusion, so any position other than MEMBER and SENIOR_MENBER passes,
        /// including values that are not members of the enum at all.
        /// </summary>
        public static bool CanSetGuildInfo(Guild guild)
        {
            if (guild.guildPositionType != (int)GuildMemberType.MEMBER && guild.guildPositionType != (int)GuildMemberType.SENIOR_MENBER)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the local player from ShareData rather than taking a guild argument; a player who
        /// has no guild id counts as not privileged.
        /// </summary>
        public static bool IsNotNormalMemberInMyGuild()
        {
            // Checked first, so the position type is never consulted for a player outside any
            // guild.
            if (ShareData.Instance.LocalPlayer.MyGuild.guildId == null)
            {
                return false;
            }
            if (ShareData.Instance.LocalPlayer.MyGuild.guildPositionType == (int)GuildMemberType.MEMBER)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the guild's entrance type, not a member position; DISABLE or any unknown value
        /// returns false.
        /// </summary>
        public static bool AcceptMemberJoin(Guild guild)
        {
            if (guild.guildType == (int)GuildEntranceType.AUTO || guild.guildType == (int)GuildEntranceType.APPLY)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Only one path returns true: the viewed player has an unlocked guild ship and no guild
        /// id. Every later check, whether the local player has no guild or both share a guild, ends
        /// in false.
        /// </summary>
        public static bool CanInvitePlayerToJoinMyGuild(ShipModels.PlayerModel ViewPlayer)
        {
            // A missing guild ship model is tested before IsLock so the property is never read on
            // null.
            if (ViewPlayer.FleetModel.GuildShipModel == null || ViewPlayer.FleetModel.GuildShipModel.IsLock)
            {
                return false;
            }
            if (ViewPlayer.MyGuild.guildId == null)
            {
                return true;
            }
            if (ShareData.Instance.LocalPlayer.MyGuild.GuildId == null)
            {
                return false;
            }
            if (ViewPlayer.MyGuild.GuildId == ShareData.Instance.LocalPlayer.MyGuild.GuildId)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// An empty or null id returns before the callback is stored, so that callback will never
        /// run.
        /// </summary>
        public static void RequestExitGuild(string guildId, Action callback)
        {
            if (string.IsNullOrEmpty(guildId))
            {
                return;
            }
            // Stored before sending because ResponseExitGuild reads this field when the reply
            // comes in.
            mCallbackResponseExitGuild = callback;

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_EXIT);
            payload.Add("guild_id", guildId);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netMsgGuild, ResponseExitGuild);

            //回调
            SDKBridge.Instance.OnEventGuildExit(guildId);
        }

        /// <summary>
        /// On failure no callback runs; only the LEAVE_GUILD_FAIL_SUCC code shows a red hint, and
        /// other negative codes are silent.
        /// </summary>
        private static void ResponseExitGuild(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.LEAVE_GUILD_FAIL_SUCC)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_exit_guild_fail"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }
                return;
            }
            // The caller's callback runs before the local player's change event, so the caller's
            // UI sees the exit first.
            if (mCallbackResponseExitGuild != null)
            {
                mCallbackResponseExitGuild();
            }
            

            if (ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange != null)
            {
                ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange();
            }
        }


        /// <summary>
        /// Single slot shared by RequestGuild and OnRequestGuildResponse; a newer request replaces
        /// the callback of one still pending.
        /// </summary>
        private static Action<Guild> mRequestGuildCallback;
        
        /// <summary>
        /// Searches for a guild by id and hands the caller a freshly built Guild object without
        /// touching the local player's own guild.
        /// </summary>
        public static void RequestGuild(string guildId, Action<Guild> onRequestCallback)
        {
            if (string.IsNullOrEmpty(guildId))
            {
                return;
            }
            mRequestGuildCallback = onRequestCallback;
            AppLogger.Info("UIInboxGuildInvitationItemControl.OnButtonViewGuildClick");
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_SEARCH_BY_ID);
            payload.Add("guild_id", guildId);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netMsgGuild, OnRequestGuildResponse);
            // Reported to the SDK as soon as the search is sent, not after the reply.
            SDKBridge.Instance.OnEventGuildSearchById(guildId);
        }

        /// <summary>
        /// Outcomes differ: GUILD_NO_EXIT shows a hint and never calls back, while
        /// GUILD_INFO_BLANK_SUCC, GUILD_NOT_FIND_SUCC and any other negative code call back with
        /// null. A successful reply whose found flag is not 1 only logs, so the caller hears
        /// nothing in that case.
        /// </summary>
        private static void OnRequestGuildResponse(NetonTalk talk)
        {
            // Tested before the generic negative check so this code gets its hint instead of the
            // null callback below.
            if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.GUILD_NO_EXIT)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guild_no_exit"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                return;
            }

            if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.GUILD_INFO_BLANK_SUCC)
            {
                Guild requestGuild = null;
                if (mRequestGuildCallback != null)
                {
                    mRequestGuildCallback(requestGuild);
                }
                return;
            }
            if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.GUILD_NOT_FIND_SUCC)
            {
                Guild requestGuild = null;
                if (mRequestGuildCallback != null)
                {
                    mRequestGuildCallback(requestGuild);
                }
                return;
            }

            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                if (mRequestGuildCallback != null)
                {
                    mRequestGuildCallback(null);
                }
                return;
            }

            NetonMsgGuild netMsgGuild = talk.GetResponseMsg() as NetonMsgGuild;
            Hashtable payload = netMsgGuild.GetPayloadHashtable();
            Hashtable dataTable = payload["data"] as Hashtable;
            // Only found equal to 1 builds a guild; 0 or any other value goes to the log branch.
            int found = Utils.Utils.LoadInt(dataTable, "found");
            if (found == 1)
            {
                Hashtable guildInfo = dataTable["guild_info"] as Hashtable;
                Guild requestGuild = new Guild();
                // Base info is loaded from the whole data table, and the position type is set only
                // when the reply carries guild_member_type; otherwise it keeps the default of a
                // new Guild.
                requestGuild.LoadBaseInfo(dataTable);
                if (dataTable.Contains("guild_member_type"))
                {
                    requestGuild.guildPositionType = Utils.Utils.LoadInt(dataTable, "guild_member_type");
                }
                if (mRequestGuildCallback != null)
                {
                    mRequestGuildCallback(requestGuild);
                }
            }
            else
            {
                AppLogger.Info("Guild is no exist !");
            }
        }

        /// <summary>
        /// Maps each transaction id to its caller's callback, so several guild-info requests can be
        /// in flight without one callback replacing another.
        /// </summary>
        private static Dictionary<string, Action> mCallBackResponseGuildInfoDict = new Dictionary<string, Action>();

        /// <summary>
        /// Refreshes the local player's own guild from the server; the reply is written into
        /// ShareData rather than handed to the caller.
        /// </summary>
        public static void RequesetGuildInfo(string guildId, Action callback)
        {
            if (string.IsNullOrEmpty(guildId))
            {
                return;
            }
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_INFO);
            payload.Add("guild_id", guildId);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            
            NetonTalk talk = NetonUtils.SendNetonMsg(netMsgGuild, ResponseGuildInfo);
            // The callback is filed under the transaction of the talk returned by the send, which
            // is the same key ResponseGuildInfo looks up.
            string transaction = talk.Transaction;
            mCallBackResponseGuildInfoDict[transaction] = callback;
        }

       

        /// <summary>
        /// Every reply, failed or not, calls back and then removes its entry, so the dictionary
        /// does not keep finished transactions. A failure leaves the local guild unchanged.
        /// </summary>
        private static void ResponseGuildInfo(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                // Only GUILD_NO_EXIT gets a visible hint; other negative codes go straight to the
                // callback.
                if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.GUILD_NO_EXIT)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guild_no_exit"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }

                if (mCallBackResponseGuildInfoDict.ContainsKey(talk.Transaction))
                {
                    mCallBackResponseGuildInfoDict[talk.Transaction]();
                    mCallBackResponseGuildInfoDict.Remove(talk.Transaction);
                }

                return;
            }

            NetonMsgGuild netMsgGuild = talk.GetResponseMsg() as NetonMsgGuild;
            Hashtable payload = netMsgGuild.GetPayloadHashtable();
            Hashtable dataTable = payload["data"] as Hashtable;
            // Overwrites the local player's guild base info in place before the callback runs, so
            // the callback can read fresh data from ShareData.
            ShareData.Instance.LocalPlayer.MyGuild.LoadBaseInfo(dataTable);
            if (dataTable.Contains("guild_member_type"))
            {
                ShareData.Instance.LocalPlayer.MyGuild.guildPositionType = Utils.Utils.LoadInt(dataTable, "guild_member_type");
            }
            if (mCallBackResponseGuildInfoDict.ContainsKey(talk.Transaction))
            {
                mCallBackResponseGuildInfoDict[talk.Transaction]();
                mCallBackResponseGuildInfoDict.Remove(talk.Transaction);
            }
        }

        /// <summary>
        /// Accepts an invitation from playerUin. The callback runs on every outcome.
        /// </summary>
        private static Action mCallBackRequestJoinGuild;
        public static void RequestJoinGuild(int playerUin, Action callBack)
        {
            // Overwrites any callback from an earlier accept that has not been answered yet.
            mCallBackRequestJoinGuild = callBack;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_GET_INVITE);
            payload.Add("opuin", playerUin);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netMsgGuild, ResponseJoinGuild);
        }

        /// <summary>
        /// Each known error shows its own hint or dialog, then still calls the callback so the
        /// caller can close its UI. A negative code not listed here only calls the callback.
        /// </summary>
        private static void ResponseJoinGuild(NetonTalk talk)
        {
            // Read once and reused for every comparison below.
            int serverResult = UIUtils.CheckResponseSucc(talk);
            if (serverResult == (int)ErrorResponses.GUILD_INVITE_FULL)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guild_enter_condition_full"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }
            if (serverResult == (int)ErrorResponses.GUILD_INVITATION_LOCK)
            {
                string retString = MyLocalization.GetString("text_youneedguildship");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, retString, UIMessageBox.Btn_Sure, null, null, null);
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }
            if (serverResult == (int)ErrorResponses.GUILD_JOIN_FAIL)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_join_guild_fail"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }
            if (serverResult == (int)ErrorResponses.GUILD_INVITATION_NON_EXISTENT)
            {
                string retString = MyLocalization.GetString("text_guildinvitenoexist_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, retString, UIMessageBox.Btn_Sure, null, null, null);
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }
            if (serverResult == (int)ErrorResponses.GUILD_INVITATION_SENDER_INVALID)
            {
                string retString = MyLocalization.GetString("text_guildinvalidinvite_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, retString, UIMessageBox.Btn_Sure, null, null, null);
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }
            if (serverResult == (int)ErrorResponses.GUILD_INVITATION_DENY)
            {
                string retString = MyLocalization.GetString("text_alreadyinguild_des");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, retString, UIMessageBox.Btn_Sure, null, null, null);
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }
            // Handled before the generic negative check, so this code always just calls back with
            // no message, whatever its sign.
            if (serverResult == (int)ErrorResponses.GUILD_INFO_BLANK_SUCC)
            {
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }
            if (serverResult == (int)ErrorResponses.GUILD_NO_EXIT)
            {
                string retString = MyLocalization.GetString("text_guild_no_exit");
                UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, retString, UIMessageBox.Btn_Sure, null, null, null);
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }

            // Any other negative code calls back silently, with no hint.
            if (serverResult < 0)
            {
                if (mCallBackRequestJoinGuild != null)
                {
                    mCallBackRequestJoinGuild();
                }
                return;
            }

            NetonMsg msg = talk.GetResponseMsg();
            Hashtable payload = msg.GetPayloadHashtable();
            Hashtable dataTable = payload["data"] as Hashtable;
            // The guild base info and success hint apply only when the reply contains guild_info;
            // the position type below is read on its own key, so either can be present without the
            // other.
            if (dataTable.Contains("guild_info"))
            {
                ShareData.Instance.LocalPlayer.MyGuild.LoadBaseInfo(dataTable);

                //UI提示：加入公会成功
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_mailbox_guildjoin_ok"), ShareData.Instance.LocalPlayer.MyGuild.guildName), 
                    UnityEngine.Vector3.zero, ColorUtils.green, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
            }
            if (dataTable.Contains("guild_member_type"))
            {
                ShareData.Instance.LocalPlayer.MyGuild.guildPositionType = Utils.Utils.LoadInt(dataTable, "guild_member_type");
            }

            // The caller's callback runs before the local player's enter-or-exit event, the same
            // order as in the exit response.
            if (mCallBackRequestJoinGuild != null)
            {
                mCallBackRequestJoinGuild();
            }

            if (ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange != null)
            {
                ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange();
            }
        }
        /// <summary>
        /// Single callback slot for rejecting an invitation; a newer rejection replaces an
        /// unanswered one.
        /// </summary>
        private static Action mCallbackRefuseJoinGuild;

        public static void RequestRefuseJoinGuild(int playerUin, Action callback)
        {
            mCallbackRefuseJoinGuild = callback;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_REJECT_INVITE);
            payload.Add("opuin", playerUin);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netMsgGuild, ResponseRefuseJoinGuild);
        }

        /// <summary>
        /// Uses a nonzero test, not a negative one, and both branches call the callback, so it runs
        /// for every reply; success differs only by the log line.
        /// </summary>
        private static void ResponseRefuseJoinGuild(NetonTalk talk)
        {
            int serverResult = UIUtils.CheckResponseSucc(talk);
            if (serverResult != 0)
            {
                if (mCallbackRefuseJoinGuild != null)
                {

                    mCallbackRefuseJoinGuild();

                }
                return;
            }
            AppLogger.Info("reject response");
            if (mCallbackRefuseJoinGuild != null)
            {
                mCallbackRefuseJoinGuild();
            }
        }

        /// <summary>
        /// Callback for inviting another player; it runs only on a successful reply.
        /// </summary>
        private static Action mCallbackRequestPlayerJoinMyGuild;
        /// <summary>
        /// The uin argument goes into the payload as opuin.
        /// </summary>
        public static void RequestPlayerJoinMyGuild(int guildUin, Action callback)
        {
            mCallbackRequestPlayerJoinMyGuild = callback;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_INVITE);
            payload.Add("opuin", guildUin);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netMsgGuild, ResponsePlayerJoinMyGuild);
        }

        /// <summary>
        /// On a negative code the callback is skipped, so callers that wait for it to close their
        /// UI stay open. Each known code gets its own hint or message box; other negative codes are
        /// silent.
        /// </summary>
        private static void ResponsePlayerJoinMyGuild(NetonTalk talk)
        {
            int serverResult = UIUtils.CheckResponseSucc(talk);
            if (serverResult < 0)
            {

                if (serverResult == (int)ErrorResponses.GUILD_INVITATION_LOCK)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_other_player_guild_ship_is_locked"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }
                if (serverResult == (int)ErrorResponses.GUILD_INVITE_FULL)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guild_enter_condition_full"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }
                if (serverResult == (int)ErrorResponses.GUILD_INVITATION_DENY)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_apply_guild_invite_joined_other_guild"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }
                // Checks the response again rather than reusing serverResult; the value compared
                // is the same.
                if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.I_5_SUCC)
                {
                    string text = MyLocalization.GetString("text_youhavesendalready_des");
                    UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, text, UIMessageBox.Btn_Sure, null, null, null);
                }
                return;
            }

            if (mCallbackRequestPlayerJoinMyGuild != null)
            {
                mCallbackRequestPlayerJoinMyGuild();
            }
        }
        /// <summary>
        /// Callback for applying to a guild; it runs only after a successful reply.
        /// </summary>
        private static Action mCallBackResponseEnterGuild;
        /// <summary>
        /// The playerUin argument is not put into the payload; the apply is sent with the guild id,
        /// the apply message and the subcmd apply.
        /// </summary>
        public static void RequestEnterGuildToSever(int playerUin, string guildId, string applyMsg, Action callback)
        {
            if (string.IsNullOrEmpty(guildId))
            {
                return;
            }
            mCallBackResponseEnterGuild = callback;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_APPLY_LIST);
            payload.Add("subcmd", "apply");
            payload.Add("guild_id", guildId);
            payload.Add("applymsg", applyMsg);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netMsgGuild, ResponseEnterGuildInfo);
            // The join event is reported when the apply is sent, before the server answers.
            SDKBridge.Instance.OnEventGuildJoin(guildId);
        }

        /// <summary>
        /// On failure, I_5_SUCC shows a message box and returns, and every other negative code
        /// shows one generic red hint; the callback never runs on failure.
        /// </summary>
        private static void ResponseEnterGuildInfo(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                
                if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.I_5_SUCC)
                {
                    string text = MyLocalization.GetString("text_youhavesendalready_des");
                    UIMessageBox.Instance.Show(UIMessageBox.Title_Alert, text, UIMessageBox.Btn_Sure, null, null, null);
                    return;
                }
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_enter_guild_change"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                return;
            }

            // The callback runs before the confirmation box, so the caller can update its state
            // before the box appears.
            if (mCallBackResponseEnterGuild != null)
            {
                mCallBackResponseEnterGuild();
            }
            string retString1 = MyLocalization.GetString("text_requestbesent");
            string titel = MyLocalization.GetString("text_reminder");
            UIMessageBox.Instance.Show(titel, retString1, UIMessageBox.Btn_Sure, null, null, null);
            
        }
        /// <summary>
        /// Callback for approving an application; it runs only on a successful reply.
        /// </summary>
        private static Action mCallBackAgreeEnterGuild;

        /// <summary>
        /// Remembers the chat entry for the application being approved, so that a failed approval
        /// can remove that entry from the guild chat list.
        /// </summary>
        private static GuildChatBase mAgreeEnterGuildCurrentChatItem = null;
        public static void AgreeEnterGuildToSever(int playerUin, string guildId, GuildChatBase guildChatBase, Action callback)
        {
            if (string.IsNullOrEmpty(guildId))
            {
                return;
            }
            mCallBackAgreeEnterGuild = callback;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_APPROVE_APPLY);
            payload.Add("subcmd", "agree_apply");
            payload.Add("opuin", playerUin);
            payload.Add("guild_id", guildId);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            // Set before sending because the response handler may call RefreshGuildChat, which
            // reads this field.
            mAgreeEnterGuildCurrentChatItem = guildChatBase;
            NetonUtils.SendNetonMsg(netMsgGuild, AgreeEnterGuildInfo);
        }

        /// <summary>
        /// On failure the callback does not run. Every negative code except GUILD_JOIN_FAIL,
        /// including DENY and FULL after their hints, falls to RefreshGuildChat and removes the
        /// stored chat item. GUILD_JOIN_FAIL shows its hint and keeps the item.
        /// </summary>
        private static void AgreeEnterGuildInfo(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.GUILD_INVITATION_DENY)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_apply_guild_invite_joined_other_guild"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }
                if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.GUILD_INVITE_FULL)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guild_enter_condition_full"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }
                // The else below pairs only with this test, which is why only GUILD_JOIN_FAIL
                // skips the chat refresh.
                if (UIUtils.CheckResponseSucc(talk) == (int)ErrorResponses.GUILD_JOIN_FAIL)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_join_guild_fail"), UnityEngine.Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                }
                else
				{
					RefreshGuildChat();
				}

			}
            else
            {
                // On success the chat item stays in the list; only the callback runs.
                if (mCallBackAgreeEnterGuild != null)
                {
                    mCallBackAgreeEnterGuild();
                }
            }
        }
        /// <summary>
        /// Callback for rejecting an application; it runs only on a successful reply.
        /// </summary>
        private static Action mCallBackRefuseEnterGuild;
        public static void RefuseEnterGuildToSever(int playerUin, string guildId, Action callback)
        {
            if (string.IsNullOrEmpty(guildId))
            {
                return;
            }
            mCallBackRefuseEnterGuild = callback;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("op", (int)OperationGuilds.OP_GUILD_REJECT_APPLY);
            payload.Add("subcmd", "refuse_apply");
            payload.Add("opuin", playerUin);
            payload.Add("guild_id", guildId);
            NetonMsgGuild netMsgGuild = new NetonMsgGuild(payload);
            NetonUtils.SendNetonMsg(netMsgGuild, RefuseEnterGuildInfo);
        }

        /// <summary>
        /// A negative code returns silently, with no hint and no callback.
        /// </summary>
        private static void RefuseEnterGuildInfo(NetonTalk talk)
        {
            if (UIUtils.CheckResponseSucc(talk) < 0)
            {
                return;
            }
            else
            {
                if (mCallBackRefuseEnterGuild != null)
                {
                    mCallBackRefuseEnterGuild();
                }
            }
        }

        /// <summary>
        /// Removes the stored chat entry from the local player's guild chat list and redraws the
        /// chat table only when the guild UI is active. A null stored item does nothing.
        /// </summary>
        private static void RefreshGuildChat()
        {
            if (mAgreeEnterGuildCurrentChatItem != null)
            {
                ShareData.Instance.LocalPlayer.MyChat.GuildChatItemList.Remove(mAgreeEnterGuildCurrentChatItem);

                if (UIGuild.IsActive())
                {

                    UIGuild.Instance.RefreshGuildChatTable();
                }
            }
        }
    }
}
