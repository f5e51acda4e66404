/*
 * Static helpers that sit between server messages, local player state and the UI. Most message
 * handlers first pass the message through a shared step that reads its status code and applies any
 * user-info or spell-skill changes to the local player, then read the payload's "data" table. Some
 * handlers start a battle from that data, and others turn it into casting, chat or invite values.
 * Battle casting data is built in layers: top-level fields, per-player turn data, league changes,
 * a computed skill centre, then each skill chain entry. The rest of the file covers camera and
 * position mapping, layer and tab switching, cost icons and labels, tips, and league or chest
 * lookups.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Camera;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Db;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.Game.UI
{
   public class UIUtils
    {
        /// <summary>
        /// Looks the bundle up on the asset bundle manager on every access; nothing is cached here.
        /// </summary>
        public static UnityEngine.AssetBundle GiftIconBundle
        {
            get { return AssetBundleMgr.Instance.GetAssetBundle("gifticons.assetbundle"); }
        }

        /// <summary>
        /// Loads the texture named iconName from the gift icon bundle, so it depends on that bundle
        /// being available from the manager.
        /// </summary>
        public static Texture2D GetGiftIcon(string iconName)
        {
            return GiftIconBundle.LoadAsset<Texture2D>(iconName);
        }

        /// <summary>
        /// The shared handler runs first, so user-info changes reach the local player even when the
        /// status is an error. Only negative codes stop here; zero and positive codes both go on to
        /// load the battle.
        /// </summary>
        public static int HandleConfirmFriendBattlePushMsg(NetonMsg msg)
        {
            int statusCode = HandleResponseMsgWithUserInfoChange(msg);
            if (statusCode < 0)
            {
                return statusCode;
            }

            Hashtable okMsg = msg.GetPayloadHashtable();
            Hashtable dataHashtable = okMsg["data"] as Hashtable;
            // The battle is loaded from the local player's point of view, with the final flag set
            // to true, the same flag that LoadSyncBattleStatus passes as resetRoundTimePast.
            Commander.Instance.LoadBattleData(dataHashtable, ShareData.Instance.LocalPlayer.Uin, true);

            return 0;
        }

        /// <summary>
        /// Returns either a negative status code or the server's "match" value. Only a match value
        /// of 1 loads battle data, so a caller can't tell "no match" from success just by checking
        /// for zero.
        /// </summary>
        public static int HandleMatchOnlineRivalPlayer(NetonMsg msg)
        {
            int statusCode = HandleResponseMsgWithUserInfoChange(msg);
            if (statusCode < 0)
            {
                return statusCode;
            }

            Hashtable okMsg = msg.GetPayloadHashtable();
            Hashtable dataHashtable = okMsg["data"] as Hashtable;

            int matchStatus = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "match");
            if (matchStatus != 1)
            {
                AppLogger.Info("Do not match any player");
                // The match value goes back unchanged, so 0 or any value other than 1 means no
                // battle was loaded.
                return matchStatus;
            }
            Commander.Instance.LoadBattleData(dataHashtable, ShareData.Instance.LocalPlayer.Uin, true);
            return matchStatus;
        }

        /// <summary>
        /// Builds one skill chain step from a server table: the caster, target and releasing ship
        /// or installation, the grid cells hit, the cells where installations were set, the objects
        /// that died, and any skills those deaths triggered. Every sub-list is optional, and null
        /// entries inside a list are skipped.
        /// </summary>
        public static SkillChainInfo LoadSkillChainInfo(Hashtable hashtable)
        {
            SkillChainInfo skillChainInfoCache = new SkillChainInfo();
            skillChainInfoCache.skillId = Telnenex.SailCraft.Utils.Utils.LoadInt(hashtable, "skill_id");
            skillChainInfoCache.casterPlayerUin = Telnenex.SailCraft.Utils.Utils.LoadInt(hashtable, "src");
            skillChainInfoCache.releaseBySetInstallationObjectKey = Telnenex.SailCraft.Utils.Utils.LoadString(hashtable, "setinstallation_name");
            skillChainInfoCache.releaseByShipId = Telnenex.SailCraft.Utils.Utils.LoadInt(hashtable, "ship_id");
            skillChainInfoCache.targetPlayerUin = Telnenex.SailCraft.Utils.Utils.LoadInt(hashtable, "rival");
            skillChainInfoCache.isDebuffSkill = Telnenex.SailCraft.Utils.Utils.LoadBool(hashtable, "is_debuff");
            skillChainInfoCache.isBuffSkill = Telnenex.SailCraft.Utils.Utils.LoadBool(hashtable, "is_buff");

            // Hit cells ("pos") and placed-installation cells ("setinfo") both sit under the
            // optional "target" table, and each can be absent on its own.
            Hashtable targetHashtable = hashtable["target"] as Hashtable;
            if (targetHashtable != null)
            {
                if (targetHashtable.Contains("pos"))//命中格子
                {
                    ArrayList posArray = targetHashtable["pos"] as ArrayList;
                    // Cells are added in server order, one GridPos per non-null entry.
                    foreach (Hashtable json in posArray)
                    {
                        if (json != null)
                        {
                            GridPos gridPos = new GridPos();
                            gridPos.LoadInfo(json);
                            skillChainInfoCache.hitTargetGridList.Add(gridPos);
                        }
                    }
                }

                //埋放物
                if (targetHashtable.Contains("setinfo"))
                {
                    ArrayList posArray = targetHashtable["setinfo"] as ArrayList;
                    foreach (Hashtable json in posArray)
                    {
                        if (json != null)
                        {
                            GridPos gridPos = new GridPos();
                            gridPos.LoadInfo(json);
                            skillChainInfoCache.setInstallationGridList.Add(gridPos);
                        }
                    }
                }
            }

            //这些打死的船体是由于Skill处理本身或者触发引发的结果
            ArrayList deadObjectHashtable = hashtable["which_die"] as ArrayList;
            if (deadObjectHashtable != null)
            {
                foreach (Hashtable json in deadObjectHashtable)
                {
                    if (json != null)
                    {
                        DeadObjectInfo deadObjectInfo = new DeadObjectInfo();
                        // The raw table is kept next to the parsed fields, so code that reads a
                        // dead object later can get at keys not parsed here.
                        deadObjectInfo.deadObjectHashtable = json;
                        deadObjectInfo.ownerUin = Telnenex.SailCraft.Utils.Utils.LoadInt(json, "uin");
                        deadObjectInfo.deadShipId = Telnenex.SailCraft.Utils.Utils.LoadInt(json, "ship_id");
                        deadObjectInfo.deadSetInstallationKey = Telnenex.SailCraft.Utils.Utils.LoadString(json, "setinstallation_name");

                        Hashtable releasedBySkillHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(json, "released_by_skill");
                        // "released_by_skill" is optional. When it is missing, the releasing ship
                        // and skill ids keep their default values.
                        if (releasedBySkillHashtable != null)
                        {
                            deadObjectInfo.releasedByShipId = Telnenex.SailCraft.Utils.Utils.LoadInt(releasedBySkillHashtable, "ship_id");
                            deadObjectInfo.releasedBySkillId = Telnenex.SailCraft.Utils.Utils.LoadInt(releasedBySkillHashtable, "skill_id");
                        }

                        skillChainInfoCache.deadObjectList.Add(deadObjectInfo);
                    }
                }
            }

            //这些是各种打死造成的连锁反应触发的技能处理--需要放在这些Hashtable都解析完以后再解析
            ArrayList triggerHashtable = hashtable["trigger"] as ArrayList;
            if (triggerHashtable != null)
            {
                foreach (Hashtable json in triggerHashtable)
                {
                    if (json != null)
                    {
                        TriggerSkill trigger = new TriggerSkill();
                        trigger.skillId = Telnenex.SailCraft.Utils.Utils.LoadInt(json, "skill_id");
                        trigger.skillReleasedByShipId = Telnenex.SailCraft.Utils.Utils.LoadInt(json, "ship_id");
                        trigger.ownerUin = Telnenex.SailCraft.Utils.Utils.LoadInt(json, "owner");
                        trigger.skillReleasedBySetInstallationKey = Telnenex.SailCraft.Utils.Utils.LoadString(json, "setinstallation_name");

                        // The trigger position maps x to a column index and y to a row index on
                        // the chessboard. If "pos" is missing, both keep their defaults.
                        Hashtable posHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(json, "pos");
                        if (posHashtable != null)
                        {
                            trigger.triggerColIndexInChessboard = Telnenex.SailCraft.Utils.Utils.LoadInt(posHashtable, "x");
                            trigger.triggerRowIndexInChessboard = Telnenex.SailCraft.Utils.Utils.LoadInt(posHashtable, "y");
                        }
                        skillChainInfoCache.triggerSkillList.Add(trigger);
                    }
                }
            }

            return skillChainInfoCache;
        }

        /// <summary>
        /// Returns null only for a negative status. Otherwise it parses the "data" table, and the
        /// timestamp comes from the top-level payload, not from "data".
        /// </summary>
        public static ChatInBattleData ParseChatInBattleData(NetonMsg msg)
        {
            ChatInBattleData chatData = new ChatInBattleData();

            int statusCode = HandleResponseMsgWithUserInfoChange(msg);
            if (statusCode < 0)
            {
                return null;
            }

            Hashtable okMsg = msg.GetPayloadHashtable();
            Hashtable dataHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(okMsg, "data");
            chatData.Parse(dataHashtable);
            chatData.timeStamp = Telnenex.SailCraft.Utils.Utils.LoadLong(okMsg, "timestamp");
            return chatData;
        }

        /// <summary>
        /// 对战期间拉取进度的协议，也是用这个
        /// </summary>
        public static CastingParams ConvertBattleMsgToCastingParams(NetonMsg msg)
        {
            // A failed response returns null, so callers must check for null before using the
            // result.
            int statusCode = HandleResponseMsgWithUserInfoChange(msg);
            if(statusCode < 0)
            {
                return null;
            }
            
            Hashtable okMsg = msg.GetPayloadHashtable();
            Hashtable dataHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(okMsg, "data");
            CastingParams castingParams = ConvertDataHashtableToCastingParams(dataHashtable);
            // The casting timestamp is read from the outer payload, not from the "data" table that
            // ConvertDataHashtableToCastingParams parses.
            castingParams.castingTimestamp = Telnenex.SailCraft.Utils.Utils.LoadLong(okMsg, "timestamp");
            return castingParams;
        }

        /// <summary>
        /// Turns a battle "data" table into CastingParams in fixed steps: flat fields, per-player
        /// turn data, league changes for the local player, the skill centre cell, then the skill
        /// chain list. The league steps write into the entry GetMyTurnData returns, so they rely on
        /// turn data already being loaded.
        /// </summary>
        public static CastingParams ConvertDataHashtableToCastingParams(Hashtable dataHashtable)
        {
            CastingParams castingParams = new CastingParams();
            castingParams.battleId = Telnenex.SailCraft.Utils.Utils.LoadString(dataHashtable, "battle_id");
            castingParams.battleOperationCount = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "battle_operation_count");
            castingParams.casterPlayerUin = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "src");
            castingParams.targetPlayerUin = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "rival");
            castingParams.skillId = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "skill_id");
            castingParams.skillReleaseByShipId = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "ship_id");
            castingParams.skillReleaseBySetInstallationObjectKey = Telnenex.SailCraft.Utils.Utils.LoadString(dataHashtable, "setinstallation_name");
            castingParams.playerUinInTurnNext = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "whos_turn");
            castingParams.battleFinished = Telnenex.SailCraft.Utils.Utils.LoadBool(dataHashtable, "battle_finish");
            castingParams.battleWinnerUin = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "battle_winner_uin");
            castingParams.validCasting = Telnenex.SailCraft.Utils.Utils.LoadBool(dataHashtable, "valid_casting");
            castingParams.battleFinishType = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "battle_finish_type");
            castingParams.battleFinishUin = Telnenex.SailCraft.Utils.Utils.LoadInt(dataHashtable, "battle_finish_uin");
            
            //SyncRtMsg
            ArrayList turnDataByPlayerHashtableArray= Telnenex.SailCraft.Utils.Utils.LoadArrayList(dataHashtable, "turn_data_by_player");
            // Turn data is keyed by each entry's uin. If two entries share a uin, the later one
            // replaces the earlier.
            foreach (Hashtable hashtable in turnDataByPlayerHashtableArray)
            {
                if (hashtable != null)
                {
                    PlayerTurnData playerTurnData = new PlayerTurnData();
                    playerTurnData.LoadInfo(hashtable);
                    castingParams.playerTurnDataDict[playerTurnData.uin] = playerTurnData;
                }
            }

            //联盟每赛季的经验积分变化 
            if (dataHashtable.Contains("user_info_changed"))
            {
                Hashtable userInfoChanged = dataHashtable["user_info_changed"] as Hashtable;
                // The presence of "current_league_level" alone counts as an upgrade. Its value is
                // stored and the callback fires; without that key the change is reset to 0.
                if (userInfoChanged.Contains("current_league_level"))
                {
                    castingParams.GetMyTurnData().LeagueLevelChange = Telnenex.SailCraft.Utils.Utils.LoadInt(userInfoChanged, "current_league_level");
                    if (ShareData.Instance.LocalPlayer.OnLeagueLevelUpgrade != null)
                    {
                        ShareData.Instance.LocalPlayer.OnLeagueLevelUpgrade();
                    }
                }
                else
                {
                    castingParams.GetMyTurnData().LeagueLevelChange = 0;
                }
            }
            // A missing key counts as false, so a value left over from an earlier parse can't
            // carry into this one.
            if (dataHashtable.Contains("experience_league_season_account"))
            {
                castingParams.GetMyTurnData().haveLeagueSeason = Telnenex.SailCraft.Utils.Utils.LoadBool(dataHashtable, "experience_league_season_account");
            }
            else
            {
                castingParams.GetMyTurnData().haveLeagueSeason = false;
            }

            // Self-cast skills measure the board of the caster, not the rival. The player model
            // here is only used when a skill's width or height is 0.
            int skillCastToPlayerUin = castingParams.targetPlayerUin;
            if (Skill.Skill.CastToSelf(castingParams.skillId))
            {
                skillCastToPlayerUin = castingParams.casterPlayerUin;
            }
            PlayerModel playerModel = BattleProcess.Instance.GetPlayer(skillCastToPlayerUin);

            //origin_target字段 主要业务是解析放技能点，然后自己计算出技能中心点
            Hashtable originTarget = dataHashtable["origin_target"] as Hashtable;
            // Both the bottom-left and the centre start at the tapped cell. Torpedo skills, skills
            // with no class1 section, and skills without width or height keep that cell as their
            // centre.
            if (originTarget != null && originTarget.Contains("pos"))
            {
                Hashtable posHashtable = Telnenex.SailCraft.Utils.Utils.LoadHashtable(originTarget, "pos");
                int posX = Telnenex.SailCraft.Utils.Utils.LoadInt(posHashtable, "x");
                int posY = Telnenex.SailCraft.Utils.Utils.LoadInt(posHashtable, "y");

                castingParams.skillCastBottomLeftColIndex = posX;
                castingParams.skillCastBottomLeftRowIndex = posY;

                castingParams.skillCastCenterColIndex = posX;
                castingParams.skillCastCenterRowIndex = posY;

                Hashtable class1Section = Skill.Skill.GetSkillClass1SectionHashtable(castingParams.skillId);
                bool isTorpedoSkill = Skill.Skill.IsTorpedo(castingParams.skillId);
                if (!isTorpedoSkill && class1Section != null)
                {
                    // The centre column is the tapped column plus half the width, using integer
                    // division. For example, x 3 with width 4 gives column 5. A width of 0 means
                    // the whole formation width, so a 10-column formation gives 3 + 5 = 8.
                    if (class1Section.ContainsKey("width"))//指向宽度--相对点击位置的偏x
                    {
                        int skillWidth = Telnenex.SailCraft.Utils.Utils.LoadInt(class1Section, "width");
                        if (skillWidth == 0)
                        {
                            skillWidth = playerModel.CurrentBattleFormationCols;
                        }

                        int colIndexBase0 = posX + skillWidth / 2;
                        castingParams.skillCastCenterColIndex = colIndexBase0;
                    }


                    // Works like the column step on the y axis. For example, y 2 with height 3
                    // gives row 2 + 1 = 3, and a height of 0 falls back to the formation's row
                    // count.
                    if (class1Section.ContainsKey("height"))//指向高度--相对点击位置的偏y
                    {
                        int skillHeight = Telnenex.SailCraft.Utils.Utils.LoadInt(class1Section, "height");
                        if (skillHeight == 0)
                        {
                            skillHeight = playerModel.CurrentBattleFormationRows;
                        }
                        int rowIndexBase0 = posY + skillHeight / 2;
                        castingParams.skillCastCenterRowIndex = rowIndexBase0;
                    }
                }
            }

            //skillChain 连锁反应相关
            ArrayList skillChainArrayList = dataHashtable["skill_chain"] as ArrayList;
            // Each chain entry is parsed through LoadSkillChainInfo and added in server order, so
            // playback order follows the array.
            if (skillChainArrayList != null)
            {
                foreach (Hashtable json in skillChainArrayList)
                {
                    SkillChainInfo skillChainInfo = LoadSkillChainInfo(json);
                    castingParams.skillChainList.Add(skillChainInfo);
                }
            }

            return castingParams;
        }

        /// <summary>
        /// sync rt status, 需要将Player相关信息同步到表现层
        /// </summary>
        public static int LoadSyncBattleStatus(NetonTalk talk, bool resetRoundTimePast = true)
        {
            // Unlike the other handlers, any non-zero code (positive or negative) counts as
            // failure here and is logged as a warning.
            int statusCode = HandleResponseMsgWithUserInfoChange(talk.GetResponseMsg());
            if (statusCode != 0)
            {
                AppLogger.Warn("Server return error status code: {0}", statusCode);
                return statusCode;
            }

            // The response is cast to the sync-battle message type before its payload is read, so
            // this method expects that message type from the talk.
            NetonMsgSyncBattleStatus requestMsg = talk.GetResponseMsg() as NetonMsgSyncBattleStatus;
            Hashtable okMsg = requestMsg.GetPayloadHashtable();
            Hashtable dataHashtable = okMsg["data"] as Hashtable;
            // resetRoundTimePast is passed through unchanged, so callers decide whether the round
            // timer restarts when battle state is loaded.
            Commander.Instance.LoadBattleData(dataHashtable, ShareData.Instance.LocalPlayer.Uin, resetRoundTimePast);
            
            return 0;
        }

        public static CastingParams ConvertBattleTimeoutMsgToCastingParams(NetonMsg msg)
        {
            // Timeout messages share the exact parsing of normal battle messages, including
            // returning null on a negative status.
            return ConvertBattleMsgToCastingParams(msg);
        }

        /// <summary>
        /// The out values are set to empty strings and zero before the status check, so a caller
        /// that ignores the return code still gets defined values. They are filled from "data" only
        /// when the status is exactly 0.
        /// </summary>
        public static int LoadInviteFriendBattlePushMsg(NetonMsg msg, out string inviterName, out int inviterPlayerUin, out string inviteeName, out int inviteePlayerUin)
        {
            int statusCode = HandleResponseMsgWithUserInfoChange(msg);

            inviterName = string.Empty;
            inviterPlayerUin = 0;
            inviteeName = string.Empty;
            inviteePlayerUin = 0;

            if (statusCode == 0)
            {
                Hashtable okMsg = msg.GetPayloadHashtable();
                Hashtable dataHashtable = okMsg["data"] as Hashtable;

                // The uins are converted straight from the raw table values, while the names go
                // through the string loader.
                inviterPlayerUin = Convert.ToInt32(dataHashtable["src"]);
                inviterName = Telnenex.SailCraft.Utils.Utils.LoadString(dataHashtable, "src_user_name");
                inviteePlayerUin = Convert.ToInt32(dataHashtable["rival"]);
                inviteeName = Telnenex.SailCraft.Utils.Utils.LoadString(dataHashtable, "rival_user_name");

                return 0;
            }
            return statusCode;
        }

        /// <summary>
        /// Reads like the invite handler, plus the "auto_refuse" flag. Every out value is reset
        /// first, and non-zero codes are returned with those defaults.
        /// </summary>
        public static int LoadCancelFriendBattlePushMsg(NetonMsg msg, out string inviterName, out int inviterPlayerUin, out string inviteeName, out int inviteePlayerUin, out bool autoRefuse)
        {
            int statusCode = HandleResponseMsgWithUserInfoChange(msg);

            inviterName = string.Empty;
            inviterPlayerUin = 0;
            inviteeName = string.Empty;
            inviteePlayerUin = 0;
            autoRefuse = false;

            if (statusCode == 0)
            {
                Hashtable okMsg = msg.GetPayloadHashtable();
                Hashtable dataHashtable = okMsg["data"] as Hashtable;

                inviterPlayerUin = Convert.ToInt32(dataHashtable["src"]);
                inviterName = Telnenex.SailCraft.Utils.Utils.LoadString(dataHashtable, "src_user_name");
                inviteePlayerUin = Convert.ToInt32(dataHashtable["rival"]);
                inviteeName = Telnenex.SailCraft.Utils.Utils.LoadString(dataHashtable, "rival_user_name");
                autoRefuse = Telnenex.SailCraft.Utils.Utils.LoadBool(dataHashtable, "auto_refuse");
            }

            return statusCode;
        }

        public static void ConvertMessageDotPush(NetonMsg msg)
        {
            // Only negative codes stop here. If "data" has no "message_dot", only the side effects
            // of the shared handler take place.
            int statusCode = HandleResponseMsgWithUserInfoChange(msg);
            if (statusCode < 0)
            {
                return;
            }

            Hashtable okMsg = msg.GetPayloadHashtable();
            Hashtable dataHashtable = okMsg["data"] as Hashtable;
            if(dataHashtable.Contains("message_dot"))
            {
                Hashtable messageDotHashtable = dataHashtable["message_dot"] as Hashtable;
                ShareData.Instance.LocalPlayer.MyMessageDot.LoadMessageDot(messageDotHashtable);
            }
        }

        /// <summary>
        /// Its only effect is the user-info and spell-skill update done by the shared handler. The
        /// status check afterwards changes nothing.
        /// </summary>
        public static void ConvertBuyGemPush(NetonMsg msg)
        {
            int statusCode = HandleResponseMsgWithUserInfoChange(msg);
            if (statusCode != 0)
            {
                return;
            }
        }

        /// <summary>
        /// Every public message handler in this file calls this first. It returns the status from
        /// LoadMsgStatusCode and, whatever that status is, copies any user-info or spell-skill
        /// changes in "data" onto the local player. Nothing is applied while there is no local
        /// player.
        /// </summary>
        private static int HandleResponseMsgWithUserInfoChange(NetonMsg msg)
        {
            int statusCode = LoadMsgStatusCode(msg);
            Hashtable okMsg = msg.GetPayloadHashtable();
            if (okMsg.ContainsKey("data") && ShareData.Instance.LocalPlayer != null)
            {
                Hashtable dataHashtable = okMsg["data"] as Hashtable;
                if (dataHashtable.Contains("user_info_changed"))
                {
                    Hashtable userInfoChangedHashtable = dataHashtable["user_info_changed"] as Hashtable;
                    ShareData.Instance.LocalPlayer.LoadUserInfoChanged(userInfoChangedHashtable);
                }

                if (dataHashtable.ContainsKey("spell_skill"))
                {
                    // The spell-skill container is created the first time it is needed, so
                    // LoadInfo always has an object to fill.
                    if (ShareData.Instance.LocalPlayer.SpellSkill == null)
                    {
                        ShareData.Instance.LocalPlayer.SpellSkill = new SpellSkillData();
                    }
                    ArrayList spellSkillArray = Telnenex.SailCraft.Utils.Utils.LoadArrayList(dataHashtable, "spell_skill");
                    ShareData.Instance.LocalPlayer.SpellSkill.LoadInfo(spellSkillArray);
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Checks a request/response pair. On a non-zero status whose payload marks a failed
        /// invalid-parameter error with a resend action, the request is sent again. The status code
        /// is returned either way, so callers still see the failure.
        /// </summary>
        public static int CheckResponseSucc(NetonTalk talk)
        {
            NetonMsg responseMsg = talk.GetResponseMsg();
            int statusCode = HandleResponseMsgWithUserInfoChange(responseMsg);

            if (statusCode != 0)
            {
                Hashtable renponseMsgHashtable = responseMsg.GetPayloadHashtable();

                // 参数错误
                if (renponseMsgHashtable.ContainsKey("error_type") &&
                    renponseMsgHashtable.ContainsKey("action") &&
                    renponseMsgHashtable.ContainsKey("status"))
                {
                    EnumNetonErrorType errorType = (EnumNetonErrorType)Telnenex.SailCraft.Utils.Utils.LoadInt(renponseMsgHashtable, "error_type");
                    EnumNetonResponseStatus responseStatus = (EnumNetonResponseStatus)Telnenex.SailCraft.Utils.Utils.LoadInt(renponseMsgHashtable, "status");
                    EnumNetonErrorAction errorAction = (EnumNetonErrorAction)Telnenex.SailCraft.Utils.Utils.LoadInt(renponseMsgHashtable, "action");

                    if (errorType == EnumNetonErrorType.INVALID_PARAMETERS
                        && responseStatus == EnumNetonResponseStatus.FAILURE)
                    {
                        if (errorAction == EnumNetonErrorAction.FIX_AND_RESEND
                            || errorAction == EnumNetonErrorAction.HOLD_AND_RESEND)
                        {
                            //如果此时连接仍然正常（没有产生变化），则重新发送消息--为避免多次重发，此处new一个新的talk重发
                            if (!String.IsNullOrEmpty(NetonConfig.CurrentSessionId))
                            {
                                Neton.Instance.Send(new NetonTalk(talk));
                            }
                            else//如果此时连接已经断开，则重新加入到pending队列，在重连后发送
                            {
                                Neton.Instance.EnqueueTalkToPendingQueue(new NetonTalkTimeoutActionPair(talk, null, null));
                            }
                        }
                    }
                }
            }

            return statusCode;
        }

        /// <summary>
        /// "ret" takes priority over "status". A payload with neither key returns 0, so it counts
        /// as success. Only a non-zero "ret" is logged, at debug level, with the server's "msg"
        /// text.
        /// </summary>
        private static int LoadMsgStatusCode(NetonMsg msg)
        {
            int statusCode = 0;
            Hashtable okMsg = msg.GetPayloadHashtable();
            if (okMsg.ContainsKey("ret"))
            {
                statusCode = Telnenex.SailCraft.Utils.Utils.LoadInt(okMsg, "ret");
                if (statusCode != 0)
                {
                    AppLogger.Debug("Server return error status code: {0}, msg: {1}", statusCode, Telnenex.SailCraft.Utils.Utils.LoadString(okMsg, "msg"));
                }

                return statusCode;
            }
            else if (okMsg.Contains("status"))
            {
                statusCode = Convert.ToInt32(okMsg["status"]);
            }
            return statusCode;
        }


        /// <summary>
        /// Skips the write when the label is null, for widgets that may already be destroyed or
        /// were never bound.
        /// </summary>
        public static void SetTextSafe(UILabel label, string txt)
        {
            if (label != null)
            {
                label.text = txt;
            }
        }

        /// <summary>
        /// 把世界坐标中的点映射到UI坐标中，粗糙版本，默认UICamera和世界Camera都为透视类型
        /// </summary>
        /// <param name="pos">世界坐标中的点</param>
        /// <param name="PosUI">返回unity2dui坐标中的点</param>
        public static bool WorldPosition2UIPosition(Vector3 pos, out Vector3 PosUI)
        {
            // Uses the scene's main camera and the UI manager's main UI camera.
            return WorldPosition2UIPosition(UnityEngine.Camera.main, UIMgr.Instance.MainUICamera, pos, out PosUI);
        }

        /// <summary>
        /// 把世界坐标中的点映射到UI坐标中,默认UICamera和世界Camera都为透视类型，暂时不支持正交
        /// </summary>
        /// <param name="camera3D">3d场景的camera</param>
        /// <param name="camera2D">ui的camera</param>
        /// <param name="pos">3d场景中的点</param>
        /// <param name="posUI">返回ui camera坐标系中的点</param>
        /// <returns>使用的camera坐标照中的点是否为正值</returns>
        public static bool WorldPosition2UIPosition(UnityEngine.Camera camera3D, UnityEngine.Camera camera2D, Vector3 pos, out Vector3 posUI)
        {
            // Projects a world point to the screen with the 3D camera, then back into world space
            // with the UI camera. The returned flag is whether the unprojected z was zero or more,
            // and z is then cleared so the point lies flat on the UI plane. With either camera
            // missing, the result is the zero vector and false.
            if(camera3D == null || camera2D == null)
            {
                posUI = Vector3.zero;
                return false;
            }

            //1:把世界坐标中的点映射到3D世界的view窗口坐标中
            Vector3 posScreen = camera3D.WorldToScreenPoint(pos);
            //2.把posScreen映射到UI坐标中
            posUI = camera2D.ScreenToWorldPoint(posScreen);

            //posUI.z设置为0
            float posZ = posUI.z;
            posUI.z = 0;
            return posZ >= 0;
        }

        /// <summary>
        /// The reverse of WorldPosition2UIPosition, using UICamera.currentCamera and the main
        /// camera. The result is dropped to the y = 0 plane. It returns false only when a camera is
        /// missing, and true in every other case.
        /// </summary>
        public static bool UIPosition2WorldPosition(Vector3 pos, out Vector3 posWorld)
        {
            if (UICamera.currentCamera == null || UnityEngine.Camera.main == null)
            {
                posWorld = Vector3.zero;
                return false;
            }

            //1:把UI坐标映射到UI相机视图view窗口坐标中
            Vector3 posScreen = UICamera.currentCamera.WorldToScreenPoint(pos);
            //2.把UI相机视图view窗口坐标映射到世界坐标中
            posWorld = UnityEngine.Camera.main.ScreenToWorldPoint(posScreen);

            //posWorld.y设置为0
            posWorld.y = 0;
            return true;
        }

        /// <summary>
        /// Returns null both when the child path is missing and when the child has no label
        /// component.
        /// </summary>
        public static UILabel GetChildLabel(Transform tf, string url)
        {
            Transform childTf = tf.Find(url);
            if (childTf != null)
            {
                return childTf.GetComponent<UILabel>();
            }
            return null;
        }

        /// <summary>
        /// 修改Transform的Layer，包括子节点全部变成新的Layer
        /// </summary>
        /// <param name="node"></param>
        /// <param name="layerNew"></param>
        public static void ChangeLayerIncludeChildren(Transform node, int layerNew)
        {
            node.gameObject.layer = layerNew;
            // Passing true makes GetComponentsInChildren include inactive children, so hidden
            // nodes change layer as well. The returned array also includes the node itself.
            Transform[] matrixChildrenArray = node.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in matrixChildrenArray)
            {
                child.gameObject.layer = layerNew;
            }
        }

        /// <summary>
        /// 拷贝相机属性
        /// </summary>
        /// <param name="current"></param>
        /// <param name="preset"></param>
        public static void CopyPresetCameraParams(UnityEngine.Camera current, UnityEngine.Camera preset)
        {
            // Copies position, rotation and field of view, then the custom camera params if the
            // preset has them. The main-camera controller's Move with a zero offset runs last, so
            // it sees the copied values.
            current.transform.position = preset.transform.position;
            current.transform.rotation = preset.transform.rotation;
            current.fieldOfView = preset.fieldOfView;

            MyCameraParams myCameraSceneParams = preset.transform.GetComponent<MyCameraParams>();
            if (myCameraSceneParams != null)
            {
                // AddMissingComponent gives the target camera a params component when it lacks
                // one, so the copied values always have somewhere to go.
                MyCameraParams myCameraParams = current.gameObject.AddMissingComponent<MyCameraParams>();
                myCameraParams._dir = myCameraSceneParams._dir;
                myCameraParams._distance = myCameraSceneParams._distance;
                myCameraParams._lookAt = myCameraSceneParams._lookAt;
                myCameraParams._lookAtMin = myCameraSceneParams._lookAtMin;
                myCameraParams._lookAtMax = myCameraSceneParams._lookAtMax;
            }

            MainCamera mainMainCamera = current.GetComponent<MainCamera>();
            if (mainMainCamera != null)
            {
                mainMainCamera.Move(Vector3.zero);
            }
        }

        /// <summary>
        /// 相机属性
        /// </summary>
        /// <param name="current"></param>
        /// <param name="scene"></param>
        /// <param name="name"></param>
        public static void LoadSceneCamera(UnityEngine.Camera current, GameObject scene, string name)
        {
            // The preset is copied into the main camera, and the scene's camera node is
            // deactivated whenever it exists, even if it holds no Camera component.
            Transform node = scene.transform.Find(name);
            if (node != null)
            {
                UnityEngine.Camera sceneCamera = node.GetComponent<UnityEngine.Camera>();
                if (sceneCamera != null)
                {
                    CopyPresetCameraParams(UnityEngine.Camera.main, sceneCamera);
                }
                node.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Picks the highlighted or normal list-item background sprite by selection state.
        /// </summary>
        public static string GetIsSelectSelfBgSpriteName(bool val)
        {
            if (val)
            {
                return "bg_common_scroll view_item_light";
            }
            else
            {
                return "bg_common_scroll view_item_normal";
            }
        }

        /// <summary>
        /// Collects localized tip texts by tier. Below level 4 it uses basic tips only; levels 4 to
        /// 10 add advanced tips; level 11 and up also add senior tips. Each tier reads numbered
        /// keys in order and stops at the first key with no text, so a gap hides every later tip of
        /// that tier.
        /// </summary>
        public static string[] LoadTipsForPlayerLevel(int playerLevel)
        {
            List<string> tipsList = new List<string>();

            #region 策划配置比较固定，基础按钮 6， advance tip 5 , senior tip 1

            // 99 is only an upper bound. In practice each loop ends at the first missing key.
            int BASIC_TIP_COUNT = 99;
            int ADVANCE_TIP_COUNT = 99;
            int SENIOR_TIP_COUNT = 99;

            if (playerLevel < 4)
            {
                for (int i = 0; i < BASIC_TIP_COUNT; i++)
                {
                    // The counter is formatted to two digits, so the first key is
                    // "text_tips_basic01" and the tenth is "text_tips_basic10".
                    string keyName = "text_tips_basic" + System.String.Format("{0:00}", (i + 1));
                    string content = MyLocalization.GetString(keyName, false);
                    if (!string.IsNullOrEmpty(content))
                    {
                        tipsList.Add(content);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else if (playerLevel < 11)
            {
                for (int i = 0; i < BASIC_TIP_COUNT; i++)
                {
                    string keyName = "text_tips_basic" + System.String.Format("{0:00}", (i + 1));
                    string content = MyLocalization.GetString(keyName, false);
                    if (!string.IsNullOrEmpty(content))
                    {
                        tipsList.Add(content);
                    }
                    else
                    {
                        break;
                    }
                }

                for (int i = 0; i < ADVANCE_TIP_COUNT; i++)
                {
                    string keyName = "text_tips_adv" + System.String.Format("{0:00}", (i + 1));
                    string content = MyLocalization.GetString(keyName, false);
                    if (!string.IsNullOrEmpty(content))
                    {
                        tipsList.Add(content);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < BASIC_TIP_COUNT; i++)
                {
                    string keyName = "text_tips_basic" + System.String.Format("{0:00}", (i + 1));
                    string content = MyLocalization.GetString(keyName, false);
                    if (!string.IsNullOrEmpty(content))
                    {
                        tipsList.Add(content);
                    }
                    else
                    {
                        break;
                    }
                }

                for (int i = 0; i < ADVANCE_TIP_COUNT; i++)
                {
                    string keyName = "text_tips_adv" + System.String.Format("{0:00}", (i + 1));
                    string content = MyLocalization.GetString(keyName, false);
                    if (!string.IsNullOrEmpty(content))
                    {
                        tipsList.Add(content);
                    }
                    else
                    {
                        break;
                    }
                }

                for (int i = 0; i < SENIOR_TIP_COUNT; i++)
                {
                    // Senior tips are only reached from level 11 upward, and they come after all
                    // basic and advanced tips in the array.
                    string keyName = "text_tips_senior" + System.String.Format("{0:00}", (i + 1));
                    string content = MyLocalization.GetString(keyName, false);
                    if (!string.IsNullOrEmpty(content))
                    {
                        tipsList.Add(content);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            #endregion

            return tipsList.ToArray();
        }

        /// <summary>
        /// 遍历切换tab的时候，关闭UIToggledObjects，目的是为了关闭切换Tab的动画
        /// </summary>
        /// <param name="tab"></param>
        public static void SetTogObjEnable(List<Transform> tab)
        {
            // Disables the toggled-objects component on each tab in order. It returns at the first
            // tab without one, so later tabs in the list are left as they were.
            foreach (Transform tf in tab)
            {
                UIToggledObjects toObj = tf.GetComponent<UIToggledObjects>();
                if (toObj == null)
                {
                    return;
                }
                toObj.enabled = false;
            }
        }

        /// <summary>
        /// Applies each tab's toggle state directly: objects in the activate list follow the toggle
        /// value, and objects in the deactivate list get its inverse. Like SetTogObjEnable, it
        /// stops at the first tab missing either component.
        /// </summary>
        public static void ChangeTabActive(List<Transform> tab)
        {
            foreach (Transform tf in tab)
            {
                UIToggledObjects toObj = tf.GetComponent<UIToggledObjects>();
                UIToggle toggle = tf.GetComponent<UIToggle>();
                if (toObj == null || toggle == null)
                {
                    return;
                }
                List<GameObject> activateObj = toObj.activate;
                List<GameObject> deActivateObj = toObj.deactivate;
                foreach (GameObject go in activateObj)
                {
                    go.SetActive(toggle.value);
                }
                foreach (GameObject go2 in deActivateObj)
                {
                    go2.SetActive(!toggle.value);
                }
            }
        }

        /// <summary>
        /// Only gold, gem and mineral have an effect name; any other cost type gives an empty
        /// string.
        /// </summary>
        public static string GetUIEffectNameByType(EnumCostType type)
        {
            switch (type)
            {
                case EnumCostType.Gold:
                    return "eff_UI_coin";
                case EnumCostType.Gem:
                    return "eff_UI_diamond";
                case EnumCostType.Mineral:
                    return "eff_UI_mine";
            }
            return string.Empty;
        }
        /// <summary>
        /// Matches GetUIEffectNameByType case for case, with None for unlisted cost types.
        /// </summary>
        public static UIEffecType GetUIEffectTypeByCostType(EnumCostType type)
        {
            switch (type)
            {
                case EnumCostType.Gold:
                    return UIEffecType.Coin;
                case EnumCostType.Gem:
                    return UIEffecType.Gem;
                case EnumCostType.Mineral:
                    return UIEffecType.Mineral;
            }
            return UIEffecType.None;
        }

        /// <summary>
        /// Shows a not-enough-gems box. Its confirm action opens the gem page of the shop and
        /// passes on whether closing the shop should return to the town HUD.
        /// </summary>
        public static void HandleGemNotEnough(UIPopupBoxBase.VoidDelegate cancelCallback = null, bool closeShopBackToTownHud=false)
        {
            UIMessageBox.Instance.Show(UIMessageBox.Not_Enough_Gem, UIMessageBox.Buy_Gem_Hint, UIMessageBox.Btn_Go_Shop, () =>
            {
                UIMyShop.OpenShop(MyShopSubType.TYPE_GEM, closeShopBackToTownHud);
            }, cancelCallback, null);
        }
        /// <summary>
        /// Hands the shortfall to the gem-exchange popup, which takes the ok and cancel callbacks.
        /// </summary>
        public static void HandleGoldNotEnough(CostStruct resourcesLacked, UIPopupBoxBase.VoidDelegate okCallback,UIPopupBoxBase.VoidDelegate cancelCallback=null)
        {
            UIGemExchangeToResource.Show(resourcesLacked, okCallback, null, cancelCallback);
        }
        public static void HandleHonorNotEnough(UIPopupBoxBase.VoidDelegate okCallback = null, UIPopupBoxBase.VoidDelegate cancelCallback = null)
        {
            UIMessageBox.Instance.Show(UIMessageBox.Not_Enough_Resource_Title, UIMessageBox.Not_Enough_Honor, UIMessageBox.Btn_Sure, okCallback, cancelCallback, null);
        }

       /// <summary>
       /// Returns the part of a store price from the first to the last digit, dot or comma,
       /// dropping currency text on either side. For example "$4.99" gives "4.99" and "1,299.00 kr"
       /// gives "1,299.00". The input must contain at least one of those characters.
       /// </summary>
       public static string ExtractPrice(string priceWithSymbol) {
            char[] so = new char[12] {
                '0',
                '1',
                '2',
                '3',
                '4',
                '5',
                '6',
                '7',
                '8',
                '9',
                '.',
                ','
           };
            int num = priceWithSymbol.IndexOfAny(so);
            int num2 = priceWithSymbol.LastIndexOfAny(so);
            string result= priceWithSymbol.Substring(num, num2 - num + 1);
           return result;
       }


       /// <summary>
       /// Shows the first positive resource in the order gem, gold, honor, mineral, then real
       /// money. Each resource sets its own sprite and amount, and the label turns red when the
       /// local player holds less than the cost. Either widget may be null, but not both.
       /// </summary>
       public static void SetCostIconAndLabel(CostStruct cost, UISprite icon, UILabel label, string iapId = "", int tier=0)
        {
            if (cost == null || (icon == null && label == null))
            {
                return;
            }
            
            string spriteName = string.Empty;
            string labelText = string.Empty;
            Color labelColor = Color.white;

            // Only the first positive field is shown, so a cost with both gems and gold displays
            // only the gems.
            if (cost.Gem > 0)
            {
                spriteName = "img_gem";
                labelText = cost.Gem.ToString();

                if (cost.Gem <= ShareData.Instance.LocalPlayer.Gem)
                {
                    labelColor = Color.white;
                }
                else
                {
                    labelColor = ColorUtils.red;
                }
            }
            else if (cost.Gold > 0)
            {
                spriteName = "img_coin";
                labelText = cost.Gold.ToString();

                if (cost.Gold <= ShareData.Instance.LocalPlayer.Gold)
                {
                    labelColor = Color.white;
                }
                else
                {
                    labelColor = ColorUtils.red;
                }
            }
            else if (cost.Honor > 0)
            {
                spriteName = "img_honour";
                labelText = cost.Honor.ToString();
                if (cost.Honor <= ShareData.Instance.LocalPlayer.Honor)
                {
                    labelColor = Color.white;
                }
                else
                {
                    labelColor = ColorUtils.red;
                }
            }
            else if (cost.Mineral > 0)
            {
                spriteName = "img_mineral";
                labelText = cost.Mineral.ToString();
                if (cost.Mineral <= ShareData.Instance.LocalPlayer.Mineral)
                {
                    labelColor = Color.white;
                }
                else
                {
                    labelColor = ColorUtils.red;
                }
            }
            else if (cost.RealDollar > 0)
            {
                // Real-money prices use the store's localized price for the IAP id when one is
                // known, otherwise the tier price. The icon is hidden, and the method returns
                // early so the icon isn't turned back on below.
                labelColor = Color.white;

                if (SDKBridge.Instance.PriceDictionary.ContainsKey(iapId))
                {
                    labelText = SDKBridge.Instance.PriceDictionary[iapId].price;
                }
                else
                {
                    labelText = MyLocalization.GetPriceByTier(tier);
                }
                if (icon != null)
                {
                    icon.gameObject.SetActive(false);
                }
                //去掉小数末尾的0和“.”
                if (labelText.Contains("."))
                {
                    labelText = labelText.TrimEnd(new[] { '0' });
                    labelText = labelText.TrimEnd(new[] { '.' });
                }
                
                if(label != null)
                {
                    label.text = labelText;
                    label.color = labelColor;
                }
                return;
            }

            // When no cost field is positive, this still shows the icon with an empty sprite name
            // and clears the label.
            if (icon != null)
            {
                icon.gameObject.SetActive(true);
                icon.spriteName = spriteName;
            }

            if (label != null)
            {
                label.text = labelText;
                label.color = labelColor;
            }
        }

        /// <summary>
        /// Levels 1 to 11 use the blue title background, 12 to 21 purple, and 22 orange. Zero,
        /// negative values and anything above 22 keep the blue default. The same name is returned
        /// and written to the out value.
        /// </summary>
        public static string GetLeagueBgEffectAndTitleName(int leagueLevel,  out string titleBg)
        {
            titleBg = "bg_league_title_blue";
            if(0 < leagueLevel && leagueLevel <= 11)
            {
                titleBg = "bg_league_title_blue";
            }
            else if (leagueLevel > 11 && leagueLevel <= 21)
            {
                titleBg = "bg_league_title_purple";
            }
            else if (leagueLevel == 22)
            {
                titleBg = "bg_league_title_orange";
            }
            return titleBg;
        }

        /// <summary>
        /// Scans the values for a matching Id instead of indexing the dictionary by key, so the
        /// dictionary's keys don't need to equal league ids. Returns null when none matches.
        /// </summary>
        public static LeagueData GetLeagueData(int leagueLevel)
        {
            Dictionary<int, LeagueData> leagueProtypeDict = DataBase.Instance.GetLeagueDataDict();
            foreach (var kvp in leagueProtypeDict)
            {
                if (kvp.Value.Id == leagueLevel)
                {
                    return kvp.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan of the local player's league list by level, returning the first match or
        /// null.
        /// </summary>
        public static LeagueModel GetLeagueModel(int leagueLevel)
        {
            int leagueCount = ShareData.Instance.LocalPlayer.MyLeagueAndChestModelMgr.LeagueAndChestModelList.Count;
            for (int i = 0; i < leagueCount; i++)
            {
                LeagueModel league = ShareData.Instance.LocalPlayer.MyLeagueAndChestModelMgr.LeagueAndChestModelList[i];
                if (league.LeagueLevel == leagueLevel)
                {
                    return league;
                }
            }
            return null;
        }
        /// <summary>
        /// 应该用protype，如果玩家播放视频的时候切换了联盟等级，有可能找不到对应的model
        /// </summary>
        /// <param name="chestId"></param>
        /// <param name="leagueLevel"></param>
        /// <returns></returns>
        public static ChestModel GetLeagueChestModel(string chestId, int leagueLevel)
        {
            // Looks for the chest inside the local player's league model for that level, matching
            // on the protype id with an ordinal comparison. Returns null when the league or the
            // chest is not found.
            LeagueModel leagueModel = ShareData.Instance.LocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(leagueLevel);
            if(leagueModel == null)
            {
                return null;
            }
            int leagueOrChestCount = leagueModel.ChestModelList.Count;
            for(int i = 0; i < leagueOrChestCount; ++i)
            {
                var chestModel = leagueModel.ChestModelList[i];
                if(string.Equals(chestModel.Protype.Id, chestId))
                {
                    return chestModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Reports a chest's card and gold counts. Values come from the player's chest model when
        /// there is one, otherwise from the chest protype, otherwise they are all zero. Extra ships
        /// from the protype are then added on top in every case.
        /// </summary>
        public static void GetCardNum(string chestId, int leagueLevel, out int totalCardNum, out int legendaryCardNum, out int epicCardNum, out int rareCardNum, out int minGold, out int maxGold)
        {
            ChestModel chest = GetLeagueChestModel(chestId, leagueLevel);
            ChestProtype chestType = DataBase.Instance.GetChestProtype(chestId);

            //去model里去配置
            if (chest != null)
            {
                minGold = chest.MinGold;
                maxGold = chest.MaxGold;
                legendaryCardNum = chest.legendaryCardNum;
                epicCardNum = chest.epicCardNum;
                rareCardNum = chest.rareCardNum;
                totalCardNum = chest.TotalCardNum;
            }
            else if (chestType != null)
            {
                //type上是这么计算的
                minGold = chestType.MinGold;
                maxGold = chestType.MaxGold;
                totalCardNum = chestType.TotalCardCount;
                // With no output-limit colour, each quality count comes from the total card count
                // and that quality's weight. With a colour set, the whole total goes to that one
                // quality. For example "violet" with 10 cards gives 10 epic and 0 of the rest, and
                // an unknown colour leaves all three at 0.
                if (string.IsNullOrEmpty(chestType.CardOutputLimitColor))
                {
                    legendaryCardNum = Mathf.FloorToInt(Convert.ToSingle(chestType.TotalCardCount / chestType.OrangeCardWeight));
                    epicCardNum = Mathf.FloorToInt(Convert.ToSingle(chestType.TotalCardCount / chestType.VioletCardWeight));
                    rareCardNum = Mathf.FloorToInt(Convert.ToSingle(chestType.TotalCardCount / chestType.BlueCardWeight));
                }
                else
                {
                    legendaryCardNum = 0;
                    epicCardNum = 0;
                    rareCardNum = 0;
                    switch (chestType.CardOutputLimitColor)
                    {
                        case "orange":
                            legendaryCardNum = totalCardNum;
                            break;
                        case "violet":
                            epicCardNum = totalCardNum;
                            break;
                        case "blue":
                            rareCardNum = totalCardNum;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                totalCardNum = 0;
                legendaryCardNum = 0;
                epicCardNum = 0;
                rareCardNum = 0;
                minGold = 0;
                maxGold = 0;
            }
            //加上boss船
            if (chestType != null && chestType.TotalExtraShipCount > 0)
            {
                totalCardNum = totalCardNum + chestType.TotalExtraShipCount;
                foreach (var extraShip in chestType.ExtraShips)
                {
                    switch (extraShip.Protype.Quality)
                    {
                        case EnumShipQuality.Legendary:
                            legendaryCardNum = legendaryCardNum + extraShip.Count;
                            break;
                        case EnumShipQuality.Epic:
                            epicCardNum = epicCardNum + extraShip.Count;
                            break;
                        case EnumShipQuality.Rare:
                            rareCardNum = rareCardNum + extraShip.Count;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public static string GetLeagueLevelLocalizedText(int level)
        {
            // Returns an empty string when no league matches the level. Otherwise it returns the
            // localized text for the league's name key.
            LeagueData league = GetLeagueData(level);
            if (league != null)
            {
                return MyLocalization.GetString(league.Name, true);
            }

            return string.Empty;
        }

        public static void CloseFloatInfo()
        {
            // Hides only the direct children of the float info panel. The panel itself stays
            // active, and grandchildren keep their own active flags.
            if (FloatInfoPanel.Instance != null)
            {
                for (int i = 0; i < FloatInfoPanel.Instance.transform.childCount; i++)
                {
                    FloatInfoPanel.Instance.transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }
}
