/*
 * Singleton battle controller that turns player input into battle actions and applies their
 * results. Casts, turn timeouts and status syncs are sent to the server, and each reply becomes a
 * typed CastingParams entry on the BattleProcess queue. Skill results update both players' battle
 * status and views: hit cells, set installations, dead ships. A shared set of pending transaction
 * ids tracks which requests still await a reply, and one casting flag lets only a single cast out
 * until ResetCastingSkillNow runs. In guide mode casts skip the network and are simulated locally.
 * The class also holds the touch state for the skill sight bead and for moving, zooming and
 * rotating the main camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using UnityEngine;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.View;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Tuition;

using Telnenex.SailCraft.Game.Base;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Skill.Indicator;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Logic {
    public class Commander {
        /// <summary>
        /// Set once by the Instance getter on first access; the private constructor below is the
        /// only way to build one.
        /// </summary>
        private static Commander mInstance;

        public delegate void OnBattlePlaybackRequestDelegate(NetonTalk talk);

        /// <summary>
        /// Both playback callbacks are stored by RequestPlaybackData and called by its response and
        /// timeout handlers; a newer request overwrites them, so only the latest caller is
        /// notified.
        /// </summary>
        private OnBattlePlaybackRequestDelegate mOnPlaybackDelegate;
        private OnBattlePlaybackRequestDelegate mOnPlaybackTimeOutDelegate;

        public delegate void OnBattleTurnTimeoutRequestFailedDelegate(NetonTalk talk);

        public delegate void OnBattleTurnTimeoutRequestTimeoutDelegate(NetonTalk talk);

        /// <summary>
        /// Stored by BattleTurnTimeout just before it sends; a call that returns early leaves the
        /// previous pair in place, and later replies use whatever pair is stored then.
        /// </summary>
        private OnBattleTurnTimeoutRequestTimeoutDelegate mOnBattleTurnTimeoutRequestTimeout;
        private OnBattleTurnTimeoutRequestFailedDelegate mOnBattleTurnTimeoutRequestFailed;

        /// <summary>
        /// Transaction ids of cast, sync and turn-timeout requests still waiting for a reply or a
        /// timeout. Each handler removes its own id, and a non-empty set makes BattleTurnTimeout
        /// skip sending. A successful sync reply empties the whole set.
        /// </summary>
        private HashSet<string> mCastRequestTransactionSet = new HashSet<string>();


        /// <summary>
        /// One-cast guard claimed by CanCastSkillNow; it is cleared only through
        /// ResetCastingSkillNow, which this class never calls itself.
        /// </summary>
        private bool mIsCastingSkillNow;


        public static Commander Instance {
            get {
                // First access creates the instance; every later access returns the same object.
                if (mInstance == null) {
                    mInstance = new Commander();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Camera input starts enabled for all three gestures; callers switch them off through the
        /// public properties.
        /// </summary>
        private Commander() {
            EnableMoveCamera = true;

            EnableZoomCamera = true;

            EnableRotateCamera = true;
        }

        /// <summary>
        /// Read through BattleProcess on each access rather than cached here, so it always follows
        /// the player data BattleProcess currently holds.
        /// </summary>
        public PlayerModel LocalPlayer {
            get {
                return BattleProcess.Instance.LocalPlayer;
            }
        }

        public PlayerModel RivalPlayer {
            get {
                return BattleProcess.Instance.RivalPlayer;
            }
        }



        /// <summary>
        /// Test-and-set: the first call after a reset claims the flag and returns true, and every
        /// later call returns false until ResetCastingSkillNow. CastSpellRequest relies on this to
        /// drop a second cast while one is pending.
        /// </summary>
        public bool CanCastSkillNow(CastingParams cp) {
            if (!mIsCastingSkillNow) {
                mIsCastingSkillNow = true;
                return true;
            }
            return false;
        }

        public bool IsCastingSkillNow {
            get { return mIsCastingSkillNow; }
        }

        public void ResetCastingSkillNow() {
            mIsCastingSkillNow = false;
        }

        /// <summary>
        /// Empties every pending id, including ones whose replies are still to come; their handlers
        /// then remove ids that are no longer there.
        /// </summary>
        public void ClearCastRequestTransactionSet() {
            mCastRequestTransactionSet.Clear();
        }

        /// <summary>
        /// True while any cast, sync or turn-timeout request has neither answered nor timed out.
        /// </summary>
        public bool HasCastRequestBeWaitingResponse() {
            return mCastRequestTransactionSet.Count > 0;
        }

        /// <summary>
        /// Validates a normal attack in order: the HUD accepts battle messages, it is not the
        /// rival's turn, the target board is not the local player's, and the cell can still be hit.
        /// Only then is a default-skill cast built. The indicator is dismissed before the turn and
        /// target checks, so a rejected tap still hides it.
        /// </summary>
        private void CastNormalSkill(GridUnit gridUnit) {
            UIBattleHud battleHud = UIBattleHud.Instance;
            if (!battleHud.CanProcessBattleMsg) {
                return;
            }
            IndicatorMgr.Instance.DismissIndicator();

            // The target player is taken from the grid owner, so the same method serves whichever
            // board was tapped.
            int targetUin = gridUnit.owner.Uin;

            // The rival-turn check comes before the own-board check, so tapping your own board in
            // the rival's turn shows the enemy-turn warning rather than being silently ignored.
            if (battleHud.IsPlayerInTurn(RivalPlayer.Uin)) {
                AppLogger.Info("It's your rival's turn, can not cast normal skill, please wait for the next round.");

                battleHud.PlayWarningMsg(UIBattleHud.Warning_Msg_Enermy_Turn);
                return;
            }

            if (targetUin == LocalPlayer.Uin) {
                AppLogger.Info("You can not cast normal skill to your own grid.");
                return;
            }

            ChessBoard targetChessboard = Playground.Instance.GetChessboard(targetUin);


            // A cell already struck cannot be hit again; the player gets a warning and no request
            // is sent.
            if (!targetChessboard.CanCellBeHit(gridUnit.col, gridUnit.row)) {
                AppLogger.Info("Player: {0}'s grid: {1} has been hited, can not cast normal skill to it again.", targetUin, gridUnit.name);

                battleHud.PlayWarningMsg(UIBattleHud.Warning_Msg_Grid_Has_Been_Attacked);
                return;
            }


            // Only skillId is set, so the ship id and set-installation key that CastSkill copies
            // keep whatever the StShipSkill constructor leaves in them.
            StShipSkill sshipSkill = new StShipSkill();
            sshipSkill.skillId = Skill.Skill.DEFAULT_SKILL_ID;

            CastSkill(gridUnit, sshipSkill);
        }

        /// <summary>
        /// Shows the normal-attack preview on a tapped grid. While a cast is pending nothing
        /// happens. In the player's turn the indicator moves only when the selected skill is the
        /// default one and the grid belongs to another player. Out of turn only the enemy-turn
        /// warning plays.
        /// </summary>
        public void ShowNormalAttackSkillIndictorAtGrid(GridUnit gridUnit) {

            if (Instance.IsCastingSkillNow) {
                AppLogger.Info(" you have already release one attack, just wait next time ");
                return;
            }

            UIBattleHud battleHud = UIBattleHud.Instance;
            if (battleHud.IsInTurn) {
                StShipSkill shipSkill = battleHud.GetCastSkill();
                //the normal attack, just attack the enermy
                if (Skill.Skill.IsDefaultSkill(shipSkill.skillId) && gridUnit.owner.Uin != LocalPlayer.Uin) {
                    IndicatorMgr.Instance.GetIndicator(gridUnit.owner.Uin, shipSkill.skillId);
                    this.UpdateSkillIndicatorSightBeadPosition(gridUnit, shipSkill.skillId);
                }
            } else {
                battleHud.PlayWarningMsg(UIBattleHud.Warning_Msg_Enermy_Turn);
            }

        }

        /// <summary>
        /// Hides the indicator and fire button only when the HUD's selected skill is the default
        /// one; other skills keep their UI.
        /// </summary>
        public void CancelCommandNormalSkill() {
            UIBattleHud battleHud = UIBattleHud.Instance;
            StShipSkill skill = battleHud.GetCastSkill();
            if (Skill.Skill.IsDefaultSkill(skill.skillId)) {
                battleHud.HideIndicatorAndFireBtn(skill.skillId);
            }
        }

        /// <summary>
        /// Fires the default skill at the HUD's stored center grid; with no center grid chosen yet
        /// it only dismisses the indicator.
        /// </summary>
        public void CommandNormalAttack() {
            UIBattleHud battleHud = UIBattleHud.Instance;
            StShipSkill shipSkill = battleHud.GetCastSkill();
            if (Skill.Skill.IsDefaultSkill(shipSkill.skillId)) {
                IndicatorMgr.Instance.DismissIndicator();
                if (battleHud.SkillCastCenterGridUnit != null) {
                    CastNormalSkill(battleHud.SkillCastCenterGridUnit);
                }
            }
        }

        /// <summary>
        /// Builds CastingParams from the local player as caster, the rival as target and the
        /// SkillIndicator's current center and bottom-left cells, then routes it. A finished battle
        /// returns at once. In guide mode the result is simulated and enqueued directly, bypassing
        /// CanCastSkillNow and the network; otherwise CastSpellRequest sends it.
        /// </summary>
        public void CastSkill(GridUnit gridUnit, StShipSkill skill) {
            if (UIBattleHud.Instance.BattleHasFinished) {
                return;
            }

            // Only a manual action in the player's own turn counts as an operation; casts made in
            // auto combat or out of turn leave HasAnyOperation as it was.
            if (UIBattleHud.Instance.IsInTurn && !UIBattleHud.Instance.InAutoCombat) {
                UIBattleHud.Instance.HasAnyOperation = true;
            }

            CastingParams castingParams = new CastingParams();

            castingParams.casterPlayerUin = LocalPlayer.Uin;

            // The request payload and the guide simulation both use the bottom-left cell; the
            // center cell is carried along and appears in the log line below.
            castingParams.skillCastCenterColIndex = SkillIndicator.Instance.IndicatorParams.centerColIndex;
            castingParams.skillCastCenterRowIndex = SkillIndicator.Instance.IndicatorParams.centerRowIndex;

            castingParams.skillCastBottomLeftColIndex = SkillIndicator.Instance.IndicatorParams.bottomLeftColIndex;
            castingParams.skillCastBottomLeftRowIndex = SkillIndicator.Instance.IndicatorParams.bottomLeftRowIndex;


            castingParams.skillId = skill.skillId;
            castingParams.skillReleaseByShipId = skill.holdByShipId;

            //set installation key
            castingParams.skillReleaseBySetInstallationObjectKey = skill.holdBySetInstallation;

            // The target is always the rival here, even for skills cast on oneself;
            // GetSkillCastTargetPlayerUin and HandleCastingParamsInTuition redirect those to the
            // caster later.
            castingParams.targetPlayerUin = RivalPlayer.Uin;

            AppLogger.Info(string.Format("Player {3} request casting skill: {0} to {4} at Cell:({1}, {2})", castingParams.skillId, castingParams.skillCastCenterColIndex,
                  castingParams.skillCastCenterRowIndex, castingParams.casterPlayerUin, castingParams.targetPlayerUin));

            UIBattleHud battleHud = UIBattleHud.Instance;

            // Cells taken by set-installation markers in the current turn; CastSpellRequest adds
            // them as setinfo only when the list is non-empty.
            List<CellInChessBoardIndex> setInstallationObjectsTakenCells = BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells;

            // Guide battles have no server, so the simulated result is queued as a normal battle
            // push exactly like a server reply would be.
            if (GameStateMachine.Instance.InGuide) {
                // create skill cast playgound info
                // update player model to tuition battle data mgr
                HandleCastingParamsInTuition(castingParams, gridUnit, skill);

                EnqueueBattleMsg(castingParams);
                return;
            }
            CastSpellRequest(castingParams, setInstallationObjectsTakenCells);
        }

        /// <summary>
        /// Each known negative status code has its own localized text; any other code falls back to
        /// the generic cast-failed text.
        /// </summary>
        private string GetCastSkillFailedHintText(int statusCode) {
            if (statusCode == -102) {
                return MyLocalization.GetString("text_releaseskillenergynoenough_des");
            } else if (statusCode == -103) {
                return MyLocalization.GetString("text_releaseskillamountnoenough_des");
            } else if (statusCode == -101) { //no skill exit
                return MyLocalization.GetString("text_skillnoexit_des");
            }

            return MyLocalization.GetString("text_skill_cast_failed_hint");
        }

        /// <summary>
        /// Sends one battle message for a prepared cast. If another cast already holds the casting
        /// flag the request is dropped with only a log line. The payload carries caster, rival,
        /// skill, ship, battle id, target cell, optional set-installation data, the board checksum
        /// and the operation count.
        /// </summary>
        public void CastSpellRequest(CastingParams castingParams, List<CellInChessBoardIndex> setInstallationObjectsTakenCells) {
            if (!CanCastSkillNow(castingParams)) {
                AppLogger.Info(" you have already release one attack, just wait next time ");
                return;
            }

            Hashtable data = NetonUtils.CreatePayloadWithCommonParams();

            data.Add("src", castingParams.casterPlayerUin);
            data.Add("rival", castingParams.targetPlayerUin);

            data.Add("skill_id", castingParams.skillId);
            data.Add("ship_id", castingParams.skillReleaseByShipId);

            // The set-installation name is sent only when the cast comes from a set installation;
            // ship casts omit the key entirely.
            if (!string.IsNullOrEmpty(castingParams.skillReleaseBySetInstallationObjectKey)) {
                data.Add("setinstallation_name", castingParams.skillReleaseBySetInstallationObjectKey); //when release by hold by, this key is need
            }

            data.Add("battle_id", BattleProcess.Instance.GetBattleId());

            // The target block carries the bottom-left cell as its position, matching the cell the
            // guide simulation starts from.
            Hashtable targetConfigTable = new Hashtable {
                { "type", 1},
                { "pos", new CellInChessBoardIndex(castingParams.skillCastBottomLeftColIndex, castingParams.skillCastBottomLeftRowIndex).ToHashtable()}
            };
            data.Add("target", targetConfigTable);

            // setinfo is left out entirely when no cells are taken; when present it holds
            // setposlist with one position hashtable per cell, in list order.
            if (setInstallationObjectsTakenCells.Count > 0) {
                Hashtable setInstallationObjectsTakenCellsTable = new Hashtable();

                ArrayList cellPosList = new ArrayList();
                for (int i = 0; i < setInstallationObjectsTakenCells.Count; ++i) {
                    cellPosList.Add(setInstallationObjectsTakenCells[i].ToHashtable());
                }

                setInstallationObjectsTakenCellsTable.Add("setposlist", cellPosList);

                data.Add("setinfo", setInstallationObjectsTakenCellsTable);
            }

            // The operation count stored here is read back from the request by OnCastSpellTimeout
            // and the resend handler to tell whether a sync has since moved the battle past this
            // cast.
            data.Add("crc_code", Playground.Instance.GetPlayersChessboardCrc32Hashtable());
            data.Add("battle_operation_count", BattleProcess.Instance.GetBattleOperationCount());

            NetonMsgBattle msg = new NetonMsgBattle(data);

            // A null talk means nothing is tracked, so no id enters the pending set and
            // BattleTurnTimeout is not held back by this cast.
            NetonTalk talk = NetonUtils.SendNetonMsg(msg, OnCastSpellResponse, 10f, OnCastSpellTimeout);

            if (talk != null) {
                mCastRequestTransactionSet.Add(talk.Transaction);
            }
        }

        /// <summary>
        /// The id is removed first so the pending set stays correct even when the battle has ended
        /// and the rest of the handler is skipped.
        /// </summary>
        private void OnCastSpellResponse(NetonTalk talk) {
            mCastRequestTransactionSet.Remove(talk.Transaction);

            //stop battling
            if (UIBattleHud.Instance == null || UIBattleHud.Instance.BattleHasFinished || !UIBattleHud.Instance.gameObject.activeInHierarchy) {
                AppLogger.Debug("[{0}] Battle has finished, skip {1}.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }


            int resultCode = UIUtils.CheckResponseSucc(talk);

            // A result code of -100 goes straight to the delayed game-over handling; no hint or
            // resync follows.
            if (resultCode == -100) {
                UIBattleHud.Instance.HandleGameOverDelayed();
                return;
            }

            // Any other negative code shows a localized hint, marks the cast failed on the HUD,
            // then asks the server for the full battle status so the client catches up.
            if (resultCode < 0) {
                UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(GetCastSkillFailedHintText(resultCode), Vector3.zero, ColorUtils.red,
                    true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300.0f, true);

                UIBattleHud.Instance.HandleCastSkillFailed();
                SyncBattleStatus();
                return;
            }

            HandleBattleResponse(talk);
        }

        /// <summary>
        /// Converts a successful reply into CastingParams and queues it as a normal push. The HUD
        /// state is checked again here; a reply that cannot be converted is treated as a failed
        /// cast.
        /// </summary>
        private void HandleBattleResponse(NetonTalk talk) {
            NetonMsg doMsg = talk.GetResponseMsg();

            if (UIBattleHud.Instance != null && !UIBattleHud.Instance.BattleHasFinished && UIBattleHud.Instance.gameObject.activeInHierarchy) {
                // create skill cast playgound info
                CastingParams castingParams = UIUtils.ConvertBattleMsgToCastingParams(doMsg);

                if (castingParams != null) {
                    EnqueueBattleMsg(castingParams);
                } else {
                    UIBattleHud.Instance.HandleCastSkillFailed();
                }
            }
        }

        /// <summary>
        /// A timed-out cast is marked failed on the HUD, then the operation count in the request is
        /// compared with the current one. If the current count is higher, a sync already moved the
        /// battle on and no box is shown; for example a request sent at count 7 after a sync raised
        /// it to 8 gives 7 &lt; 8 and is skipped. Equal counts show the timeout box.
        /// </summary>
        private void OnCastSpellTimeout(NetonTalk talk) {
            mCastRequestTransactionSet.Remove(talk.Transaction);

            //stop battling
            if (UIBattleHud.Instance == null || UIBattleHud.Instance.BattleHasFinished || !UIBattleHud.Instance.gameObject.activeInHierarchy) {
                AppLogger.Debug("[{0}] Battle has finished, skip {1}.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }

            UIBattleHud.Instance.HandleCastSkillFailed();

            NetonMsg requestMsg = talk.GetRequestMsg();
            Hashtable requestData = requestMsg.GetPayloadHashtable();
            int battleOperationCountInTimeoutRequestMsg = Utils.Utils.LoadInt(requestData, "battle_operation_count");
            if (battleOperationCountInTimeoutRequestMsg < BattleProcess.Instance.GetBattleOperationCount()) {
                AppLogger.Info("[{0}] Battle status has been synced, so skip show cast skill timeout hint MessageBox in Commander, battleOperationCountInTimeoutRequestMsg: {1}, Current BattleOperationCount: {2}",
                    GetType().Name, battleOperationCountInTimeoutRequestMsg, BattleProcess.Instance.GetBattleOperationCount());
                return;
            }

            AppLogger.Info("[{0}] Show cast skill Timeout MessageBox in {0}", GetType().Name);

            // The box's button calls OnCastSpellTimeoutMessageBoxResendBtnClick with the same
            // talk.
            UINetworkError.ShowMsgTimeoutOnlyOK(talk, OnCastSpellTimeoutMessageBoxResendBtnClick);
        }

        /// <summary>
        /// Repeats the operation-count check at click time, because a sync may have arrived while
        /// the box was open. The resend wraps the old talk and goes through Neton.Instance.Send
        /// rather than NetonUtils.SendNetonMsg, and its transaction is not added to
        /// mCastRequestTransactionSet.
        /// </summary>
        private void OnCastSpellTimeoutMessageBoxResendBtnClick(NetonTalk talk) {
            NetonMsg requestMsg = talk.GetRequestMsg();
            Hashtable requestData = requestMsg.GetPayloadHashtable();
            int battleOperationCountInTimeoutRequestMsg = Utils.Utils.LoadInt(requestData, "battle_operation_count");
            if (battleOperationCountInTimeoutRequestMsg < BattleProcess.Instance.GetBattleOperationCount()) {
                AppLogger.Info("[{0}] Battle status has been synced, so skip this retry in Commander, playerCastingTimesInTimeoutRequestMsg: {1}, Current PlayerCastingTimes: {2}",
                    GetType().Name, battleOperationCountInTimeoutRequestMsg, BattleProcess.Instance.GetBattleOperationCount());
                return;
            }

            AppLogger.Info("[{0}] Retry to send the timeout cast skill msg in {0}", GetType().Name);
            Neton.Instance.Send(new NetonTalk(talk));
        }

        /// <summary>
        /// Asks the server for the current battle state, only while a HUD exists, the battle is
        /// live, and neither playback nor guide mode is active; otherwise the call does nothing.
        /// Its id shares the pending set with casts, so a running sync also holds back
        /// BattleTurnTimeout.
        /// </summary>
        public void SyncBattleStatus() {
            if (UIBattleHud.Instance != null && !UIBattleHud.IsPlayBack && UIBattleHud.Instance.IsInBattling && !GameStateMachine.Instance.InGuide) {
                Hashtable data = NetonUtils.CreatePayloadWithCommonParams();
                data.Add("battle_id", BattleProcess.Instance.GetBattleId());
                data.Add("battle_operation_count", BattleProcess.Instance.GetBattleOperationCount());

                NetonMsgSyncBattleStatus msg = new NetonMsgSyncBattleStatus(data);

                NetonTalk talk = NetonUtils.SendNetonMsg(msg, OnSyncBattleStatusResponse, 10f, OnSyncBattleStatusFailed);

                if (talk != null) {
                    mCastRequestTransactionSet.Add(talk.Transaction);
                }
            }
        }

        /// <summary>
        /// After removing its own id a successful or failed sync reply also clears the whole set,
        /// dropping ids of casts or timeouts still in flight; their later replies then remove
        /// nothing. The loading overlay is hidden before any other check.
        /// </summary>
        private void OnSyncBattleStatusResponse(NetonTalk talk) {
            mCastRequestTransactionSet.Remove(talk.Transaction);
            ClearCastRequestTransactionSet();
            UILoading.Instance.ForceHide();

            //stop battling
            if (UIBattleHud.Instance == null || UIBattleHud.Instance.BattleHasFinished || !UIBattleHud.Instance.gameObject.activeInHierarchy) {
                AppLogger.Debug("[{0}] Battle has finished, skip {1}.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }

            int resultCode = UIUtils.CheckResponseSucc(talk);

            // -100 ends the game the same way as in OnCastSpellResponse.
            if (resultCode == -100) {
                UIBattleHud.Instance.HandleGameOverDelayed();
                return;
            }

            // Negative results reuse the failure path, which removes the already-removed id again
            // and offers a game reboot.
            if (resultCode < 0) {
                //handle like sync battle status failed
                OnSyncBattleStatusFailed(talk);
                return;
            }



            //sync always take high priority

            //clear all the battle process queue every time sync battle status
            ClearBattleProcessQueue();

            // The queue was emptied just above, so this sync entry is the first one queued after
            // it and nothing stale runs ahead of it. The entry carries the whole talk plus the
            // next player in turn and the battle id.
            CastingParams castingParams = new CastingParams();
            castingParams.syncBattleStatusTalk = talk;

            NetonMsg inTalkResponseMessage = talk.GetResponseMsg();
            var responsePayloadHashtable = inTalkResponseMessage.GetPayloadHashtable();
            // The lookup path is payload, then data, then battle_info; whos_turn and battle_id
            // come from the innermost table.
            var dataHashtable = Utils.Utils.LoadHashtable(responsePayloadHashtable, "data");
            #region decode battle_info
            var responseDataHashtable = Utils.Utils.LoadHashtable(dataHashtable, "battle_info");
            int playerInTurnNext = Utils.Utils.LoadInt(responseDataHashtable, "whos_turn");
            string battleId = Utils.Utils.LoadString(responseDataHashtable, "battle_id");
            #endregion decode battle_info
            castingParams.playerUinInTurnNext = playerInTurnNext;
            castingParams.battleId = battleId;

            EnqueueSyncBattleStatusMsg(castingParams);
        }

        /// <summary>
        /// Serves both as the sync timeout callback and as the handler for negative sync results.
        /// The only recovery offered is an OK box whose button reboots the game.
        /// </summary>
        private void OnSyncBattleStatusFailed(NetonTalk talk) {
            mCastRequestTransactionSet.Remove(talk.Transaction);
            UILoading.Instance.ForceHide();

            //stop battling
            if (UIBattleHud.Instance == null || UIBattleHud.Instance.BattleHasFinished || !UIBattleHud.Instance.gameObject.activeInHierarchy) {
                AppLogger.Debug("[{0}] Battle has finished, skip OnSyncBattleStatusResponse.", GetType().Name);
                return;
            }

            AppLogger.Info("[{0}] OnSyncBattleStatusFailed in {0}, Show Retry Hint", GetType().Name);

            UIMessageBox.Instance.ShowOnlyOK(MyLocalization.GetString("text_sync_latest_battle_status_failed_title"), MyLocalization.GetString("text_sync_latest_battle_status_failed"),
                MyLocalization.GetString("text_sync_latest_battle_status_failed_reboot_game"), RebootGameToResumeBattle, null);
        }

        private void RebootGameToResumeBattle() {
            AppLogger.Info("[{0}] RebootGameToResumeBattle when OnSyncBattleStatusFailed in {0}", GetType().Name);

            Reboot.RebootGame();
        }

        /// <summary>
        /// Requests a recorded battle by id. The two delegates replace any stored earlier; the
        /// request is not added to the pending set, so it never blocks BattleTurnTimeout.
        /// </summary>
        public void RequestPlaybackData(string battleId, OnBattlePlaybackRequestDelegate responseDelegate, OnBattlePlaybackRequestDelegate timeOutDelegate) {
            mOnPlaybackDelegate = responseDelegate;
            mOnPlaybackTimeOutDelegate = timeOutDelegate;

            Hashtable data = NetonUtils.CreatePayloadWithCommonParams();

            data.Add("battle_id", battleId);

            NetonMsgBattlePlayback msg = new NetonMsgBattlePlayback(data);

            NetonUtils.SendNetonMsg(msg, OnRequestPlaybackResponse, 10f, OnRquestPlaybackTimeOut);
        }

        /// <summary>
        /// On a negative result the loading key is hidden and a hint shown, and neither stored
        /// delegate is called. On success the stored response delegate receives the talk, when one
        /// is set.
        /// </summary>
        public void OnRequestPlaybackResponse(NetonTalk talk) {
            int resultCode = UIUtils.CheckResponseSucc(talk);

            if (resultCode < 0) {
                UILoading.Instance.Hide("key_request_playback_info_loading");
                AppLogger.Warn("Request playback failed");
                UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_request_playback_info_failed"), Vector3.zero, ColorUtils.red,
                    true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300.0f, true);

                return;
            }

            if (mOnPlaybackDelegate != null) {
                mOnPlaybackDelegate(talk);
            }
        }

        /// <summary>
        /// Shows the timeout hint and forwards to the stored timeout delegate; unlike the failure
        /// path it does not hide the loading key itself.
        /// </summary>
        public void OnRquestPlaybackTimeOut(NetonTalk talk) {
            AppLogger.Warn("Request playback timeout");
            UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_request_playback_info_timeout"), Vector3.zero, ColorUtils.red,
                    true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300.0f, true);

            if (mOnPlaybackTimeOutDelegate != null) {
                mOnPlaybackTimeOutDelegate(talk);
            }
        }

        /// <summary>
        /// Parses the recorded battle with the viewer as local player, sets the global playback
        /// flag that makes SyncBattleStatus do nothing, then enters the battle scene and reports
        /// the event to the SDK bridge.
        /// </summary>
        public void Playback(Hashtable battleProcessTable, int viewPlayerUin) {
            BattleProcess.Instance.Parse(battleProcessTable, viewPlayerUin, true);
            UIBattleHud.IsPlayBack = true;

            UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);

            SDKBridge.Instance.OnEventPlaybackPlay(BattleProcess.Instance.GetBattleId(), viewPlayerUin);
        }

        /// <summary>
        /// Replays the battle data BattleProcess already holds. The SDK event is reported even when
        /// DataTable is null and no state is pushed. The data table is captured now, while parsing
        /// waits until the pushed battle state is entered.
        /// </summary>
        public void Replayback(int viewPlayerUin) {
            SDKBridge.Instance.OnEventPlaybackReplay(BattleProcess.Instance.GetBattleId(), viewPlayerUin);

            if (BattleProcess.Instance.DataTable != null) {
                var dataTable = BattleProcess.Instance.DataTable;

                BattleState battleState = new BattleState();
                battleState.onEnter = () => {
                    UIBattleHud.IsPlayBack = true;
                    BattleProcess.Instance.Parse(dataTable, viewPlayerUin, true);
                };

                GameStateMachine.Instance.Push(battleState);
            }
        }

        #region load battle data

        /// <summary>
        /// Thin pass-through to BattleProcess.Parse with the caller's choice of whether to reset
        /// the round time.
        /// </summary>
        public void LoadBattleData(Hashtable battleProcessTable, int localPlayerUin, bool resetRoundTimePast) {
            BattleProcess.Instance.Parse(battleProcessTable, localPlayerUin, resetRoundTimePast);
        }

        #endregion

        #region battle turn timeout
        /// <summary>
        /// Reports that the local turn ran out. The call does nothing while the client is
        /// disconnected, has no session, or has any cast, sync or timeout request pending. The
        /// callbacks are stored only when the message is actually sent.
        /// </summary>
        public void BattleTurnTimeout(int playerCastingTimes, string battleId, OnBattleTurnTimeoutRequestFailedDelegate onFailed, OnBattleTurnTimeoutRequestTimeoutDelegate onTimeout) {


            if (NetonClient.Instance == null || !NetonClient.Instance.IsConnected || string.IsNullOrEmpty(NetonConfig.CurrentSessionId)) {
                AppLogger.Debug("[{0}] BattleTurnTimeout NetonClient not connected to server, just skip it.", GetType().Name);
                return;
            }

            if (HasCastRequestBeWaitingResponse()) {
                AppLogger.Debug("[{0}] BattleTurnTimeout HasCastRequestBeWaitingResponse, just skip it.", GetType().Name);
                return;
            }


            mOnBattleTurnTimeoutRequestFailed = onFailed;
            mOnBattleTurnTimeoutRequestTimeout = onTimeout;

            Hashtable data = NetonUtils.CreatePayloadWithCommonParams();

            // The count comes from the caller, not from BattleProcess, so it must match the
            // operation count the turn timer saw.
            data.Add("battle_operation_count", playerCastingTimes);
            data.Add("battle_id", battleId);
            data.Add("crc_code", Playground.Instance.GetPlayersChessboardCrc32Hashtable());

            NetonMsgBattleTimeout msg = new NetonMsgBattleTimeout(data);

            NetonTalk talk = NetonUtils.SendNetonMsg(msg, OnBattleTimeOutMsgResponse, 10f, OnBattleTimeOutMsgTimeout);

            if (talk != null) {
                mCastRequestTransactionSet.Add(talk.Transaction);
            }
        }

        /// <summary>
        /// Negative results go to the stored failure callback. Success converts the reply and
        /// queues it as a timeout push; a reply that cannot be converted is dropped without notice.
        /// </summary>
        private void OnBattleTimeOutMsgResponse(NetonTalk talk) {
            mCastRequestTransactionSet.Remove(talk.Transaction);

            //stop battling
            if (UIBattleHud.Instance == null || UIBattleHud.Instance.BattleHasFinished || !UIBattleHud.Instance.gameObject.activeInHierarchy) {
                AppLogger.Debug("[{0}] Battle has finished, skip {1}.", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return;
            }

            int resultCode = UIUtils.CheckResponseSucc(talk);

            if (resultCode < 0) {
                if (mOnBattleTurnTimeoutRequestFailed != null) {
                    mOnBattleTurnTimeoutRequestFailed(talk);
                }
                return;
            }

            NetonMsg doMsg = talk.GetResponseMsg();

            CastingParams castingParams = UIUtils.ConvertBattleTimeoutMsgToCastingParams(doMsg);

            if (castingParams != null) {
                EnqueueBattleTimeoutMsg(castingParams);
            }
        }

        /// <summary>
        /// Unlike the other handlers this one does not check whether the battle has finished before
        /// calling the stored timeout callback.
        /// </summary>
        private void OnBattleTimeOutMsgTimeout(NetonTalk talk) {
            mCastRequestTransactionSet.Remove(talk.Transaction);

            if (mOnBattleTurnTimeoutRequestTimeout != null) {
                mOnBattleTurnTimeoutRequestTimeout(talk);
            }
        }
        #endregion




        /// <summary>
        /// Plays the casting effect and sound for a skill and returns how long to wait before the
        /// next step: 1.2 for each of the three races, 0 otherwise. Effects play only for casts by
        /// the local player. Race starts as Human, so for a rival's cast the keys are chosen but
        /// fxDummy stays null: no effect plays, yet 1.2 is still returned.
        /// </summary>
        public float PlaySkillCastStage(CastingParams castingParams) {
            float waitTimeforNextStep = 0.0f;

            string castFXKey = null;
            string castSFXKey = null;
            EnumBattleShipRace race = EnumBattleShipRace.Human;
            Transform fxDummy = null;

            // A set-installation key takes priority over the ship id; a cast carrying both is
            // treated as released by the installation.
            if (!string.IsNullOrEmpty(castingParams.skillReleaseBySetInstallationObjectKey)) {
                AppLogger.Warn("PlaySkillCastStage by player: {0}, release by set installation object: {1}", castingParams.casterPlayerUin, castingParams.skillReleaseBySetInstallationObjectKey);
                // release by set installation object
                int castByPlayerUin = castingParams.casterPlayerUin;


                if (castByPlayerUin == BattleProcess.Instance.LocalPlayerBattleStatus.playerUin) {

                    // The race comes from the ship that released the installation; when no status
                    // is found, race stays Human and no effect anchor is chosen.
                    SetInstallationObjectStatus setInstallationObjectStatus = BattleProcess.Instance.LocalPlayerBattleStatus.GetSetInstallationStatus(castingParams.skillReleaseBySetInstallationObjectKey);
                    if (setInstallationObjectStatus != null) {
                        int releaseByShipId = setInstallationObjectStatus.ReleaseByShipId;

                        BattleShipModel castingShipProtype = LocalPlayer.FleetModel.GetBattleShipModel(releaseByShipId);
                        BattleShipProtype battleShipProtype = castingShipProtype.Protype;
                        race = battleShipProtype.Race;

                        //select set installation object gameobject
                        GameObject setInstallationGameObject = BattleSetInstallationObjectMgr.Instance.GetSetInstallationGameObject(castingParams.skillReleaseBySetInstallationObjectKey);
                        if (setInstallationGameObject != null) {
                            // The effect anchors on a dummy_preview child when one exists,
                            // otherwise on the object itself.
                            fxDummy = setInstallationGameObject.transform.Find("dummy_preview");
                            if (fxDummy == null) {
                                fxDummy = setInstallationGameObject.transform;
                            }
                        }
                    }
                }

            } else if (castingParams.skillReleaseByShipId > 0 && castingParams.casterPlayerUin == LocalPlayer.Uin) {
                // hold by ship
                BattleShipModel castingShipProtype = LocalPlayer.FleetModel.GetBattleShipModel(castingParams.skillReleaseByShipId);
                BattleShipProtype battleShipProtype = castingShipProtype.Protype;
                race = battleShipProtype.Race;

                // The ship path applies only when the ship id is positive and the caster is the
                // local player, and the view lookup result is used without a null check.
                GameObject shipGameObject = RoomMgr.Instance.GetFleetView(LocalPlayer).GetBattleShipView(castingShipProtype.Id).ShipGameObject;
                if (shipGameObject != null) {
                    fxDummy = shipGameObject.transform.Find("dummy_preview");
                    if (fxDummy == null) {
                        fxDummy = shipGameObject.transform;
                    }
                }
            }

            if (race == EnumBattleShipRace.Dwarf) {
                castFXKey = "effect_casting_dwarf";
                castSFXKey = "sfx_casting_dwarf_once";
                waitTimeforNextStep = 1.2f;
            } else if (race == EnumBattleShipRace.Human) {
                castFXKey = "effect_casting_human";
                castSFXKey = "sfx_casting_human_once";
                waitTimeforNextStep = 1.2f;
            } else if (race == EnumBattleShipRace.Elf) {
                castFXKey = "effect_casting_elf";
                castSFXKey = "sfx_casting_elf_once";
                waitTimeforNextStep = 1.2f;
            }

            // Both the sound and the effect need a key and an anchor; a missing anchor silences
            // the cast entirely.
            if (!string.IsNullOrEmpty(castFXKey) && fxDummy != null) {
                SoundManager.Instance.PlaySoundEffect(castSFXKey);
                VO<BattleFXSpawnPool>.It.SpawnFXToPoint(castFXKey, fxDummy, null);
            }

            return waitTimeforNextStep;
        }

        /// <summary>
        /// Self-cast skills land on the caster's board; all others land on the recorded target.
        /// </summary>
        private int GetSkillCastTargetPlayerUin(SkillChainInfo skillChainInfo) {
            int castTargetPlayerUin = 0;
            if (Skill.Skill.CastToSelf(skillChainInfo.skillId)) {
                castTargetPlayerUin = skillChainInfo.casterPlayerUin;
            } else {
                castTargetPlayerUin = skillChainInfo.targetPlayerUin;
            }

            return castTargetPlayerUin;
        }

        /// <summary>
        /// Coroutine that applies one skill result in four phases: mark hit cells, record
        /// set-installation cells, resolve dead ships and set installations, then refresh pitfall
        /// decoy visibility on the target board. Each dead ship yields until the HUD's death
        /// handling finishes, so later deaths wait their turn.
        /// </summary>
        public IEnumerator HandleHitCellsStatusChanged(SkillChainInfo skillChainInfo) {
            AppLogger.Debug("HandleHitCellsStatusChanged SkillChainInfo: {0}", skillChainInfo.skillId);

            int skillCastTargetPlayerUin = GetSkillCastTargetPlayerUin(skillChainInfo);

            // hit to dest
            if (skillChainInfo.hitTargetGridList.Count > 0) {
                ESkillHitType skillHitType = Skill.Skill.GetSkillHitType(skillChainInfo.skillId);

                foreach (GridPos gridPos in skillChainInfo.hitTargetGridList) {
                    // Playground applies the hit and returns the new cell status, which is
                    // recorded on the battle status of the target side.
                    EGridStatus newGridStatus = Playground.Instance.HandleHitCellStatusChanged(skillChainInfo, gridPos);

                    GridStatusInfo gridStatusInfo = new GridStatusInfo(gridPos.colIndexInChessboard, gridPos.rowIndexInChessboard, newGridStatus);
                    // Any target other than the local player is written to the rival's status.
                    if (skillCastTargetPlayerUin == LocalPlayer.Uin) {
                        BattleProcess.Instance.LocalPlayerBattleStatus.AddHitGrid(gridStatusInfo);
                    } else {
                        BattleProcess.Instance.RivalPlayerBattleStatus.AddHitGrid(gridStatusInfo);
                    }

                    //mark the set installation object cast
                    if (!string.IsNullOrEmpty(gridPos.setInstallationObjectKey)) {
                        if (skillCastTargetPlayerUin == LocalPlayer.Uin) {
                            BattleProcess.Instance.LocalPlayerBattleStatus.AddSetInstallationCastOnCell(gridPos);
                        } else if (skillCastTargetPlayerUin == RivalPlayer.Uin) {
                            BattleProcess.Instance.RivalPlayerBattleStatus.AddSetInstallationCastOnCell(gridPos);
                        }
                    }
                }
            }

            // set installation object hited
            if (skillChainInfo.setInstallationGridList.Count > 0) {
                // Installation cells are recorded before PlaceSkillSetInstallationObjects places
                // the objects for this skill.
                foreach (GridPos gridPos in skillChainInfo.setInstallationGridList) {
                    if (skillCastTargetPlayerUin == LocalPlayer.Uin) {
                        BattleProcess.Instance.LocalPlayerBattleStatus.AddSetInstallationCastOnCell(gridPos);
                    } else {
                        BattleProcess.Instance.RivalPlayerBattleStatus.AddSetInstallationCastOnCell(gridPos);
                    }
                }

                BattleHitEffect.Instance.PlaceSkillSetInstallationObjects(skillChainInfo);
            }

            // modify the playground view while player hp lower or equal to zero
            UIBattleHud battleHud = UIBattleHud.Instance;

            // Each entry can report a dead ship, a dead set installation, or both, and both parts
            // are handled in that order.
            foreach (DeadObjectInfo deadObjectInfo in skillChainInfo.deadObjectList) {
                if (deadObjectInfo.deadShipId > 0) {
                    // place the dead ship on the chessboard if it is not visible yet
                    if (deadObjectInfo.ownerUin == LocalPlayer.Uin) {
                        BattleProcess.Instance.LocalPlayerBattleStatus.MarkShipDead(deadObjectInfo.deadShipId);

                        // The formation item is reloaded from the reported hashtable before
                        // placement, so a hidden ship appears where the server says it was.
                        ShipFormationItem shipFormationItem = LocalPlayer.CurrentBattleFormation.GetShipFormation(deadObjectInfo.deadShipId);
                        shipFormationItem.LoadInfo(deadObjectInfo.deadObjectHashtable);

                        ShipView shipView = RoomMgr.Instance.GetFleetView(LocalPlayer).GetBattleShipView(deadObjectInfo.deadShipId);

                        // Only a ship not yet visible is placed; a visible one is left where it
                        // is.
                        if (!shipView.ShipGameObjectVisible) {
                            ChessBoard chessboard = Playground.Instance.GetChessboard(deadObjectInfo.ownerUin);
                            chessboard.PlaceShip(shipView, shipFormationItem, true);
                        }
                    } else {
                        BattleProcess.Instance.RivalPlayerBattleStatus.MarkShipDead(deadObjectInfo.deadShipId);

                        ShipFormationItem shipFormationItem = RivalPlayer.CurrentBattleFormation.GetShipFormation(deadObjectInfo.deadShipId);
                        shipFormationItem.LoadInfo(deadObjectInfo.deadObjectHashtable);

                        ShipView shipView = RoomMgr.Instance.GetFleetView(RivalPlayer).GetBattleShipView(deadObjectInfo.deadShipId);

                        // A revealed rival wreck also has its collider turned off; the local
                        // branch leaves the collider as it was.
                        if (!shipView.ShipGameObjectVisible) {
                            ChessBoard chessboard = Playground.Instance.GetChessboard(deadObjectInfo.ownerUin);
                            chessboard.PlaceShip(shipView, shipFormationItem, true);
                            shipView.EnableShipCollider(false);
                        }
                    }


                    // The display refresh waits until the HUD's death coroutine has finished for
                    // this ship.
                    yield return battleHud.StartCoroutine(battleHud.HandlePlayerShipDead(deadObjectInfo.ownerUin, deadObjectInfo.deadShipId));

                    Playground.Instance.RefreshDeadShipDisplay(deadObjectInfo.ownerUin, deadObjectInfo.deadShipId);
                }

                // A dead installation is marked on its owner's status, gets a destroyed hint,
                // loses its own effects and any buff effect of its releasing ship, and is shown
                // with the owner flag before the HUD is told.
                if (!string.IsNullOrEmpty(deadObjectInfo.deadSetInstallationKey)) {
                    if (deadObjectInfo.ownerUin == LocalPlayer.Uin) {
                        BattleProcess.Instance.LocalPlayerBattleStatus.MarkSetInstallationObjectDead(deadObjectInfo.deadSetInstallationKey);
                    } else {
                        BattleProcess.Instance.RivalPlayerBattleStatus.MarkSetInstallationObjectDead(deadObjectInfo.deadSetInstallationKey);
                    }

                    //handle dead set installation object text hint in playground
                    HandleSetInstallationDeadTextHint(deadObjectInfo.ownerUin, deadObjectInfo.deadSetInstallationKey);

                    // clear fx on the dead set installation
                    BattleFXMgr.Instance.ClearFXWithKey(deadObjectInfo.deadSetInstallationKey);

                    // clear release from ship's buff fx, for example the array shield buff fx
                    if (deadObjectInfo.releasedByShipId > 0 && deadObjectInfo.releasedBySkillId > 0) {
                        // The buff effect key is built only when both the releasing ship id and
                        // skill id are positive.
                        BattleFXMgr.Instance.ClearFXWithKey(BuffSkill.GetSkillBuffFXKey(deadObjectInfo.ownerUin, deadObjectInfo.releasedByShipId, deadObjectInfo.releasedBySkillId));
                    }

                    AppLogger.Info("BattleSetInstallationObjectMgr.Instance.ShowSetInstallationGameObject {0}", deadObjectInfo.deadSetInstallationKey);
                    BattleSetInstallationObjectMgr.Instance.ShowSetInstallationGameObject(deadObjectInfo.deadSetInstallationKey, true, deadObjectInfo.ownerUin == LocalPlayer.Uin);

                    //handle decoy ship dead or hold ship dead spwan ship
                    if (Skill.Skill.SetInstallationObjectIsShip(deadObjectInfo.releasedBySkillId)) {
                        BattleHitEffect.Instance.HandleSetInstallationShipDead(deadObjectInfo.deadSetInstallationKey);
                    }

                    battleHud.HandlePlayerSetInstallationObjectDead(deadObjectInfo.ownerUin, deadObjectInfo.deadSetInstallationKey);
                }
            }

            BattleStatus skillCastTargetPlayerBattleStatus = null;
            if (skillCastTargetPlayerUin == LocalPlayer.Uin) {
                skillCastTargetPlayerBattleStatus = BattleProcess.Instance.LocalPlayerBattleStatus;
            } else {
                skillCastTargetPlayerBattleStatus = BattleProcess.Instance.RivalPlayerBattleStatus;
            }

            // Decoy visibility is refreshed only for the board the skill landed on.
            HandleDeadSetInstallationPitfallDecoyVisible(skillCastTargetPlayerBattleStatus);
        }

        /// <summary>
        /// Plays a destroyed-installation text on the owner's board, only for shield, anti-air and
        /// torpedo-fence installations; other kinds and a missing status show nothing. The text is
        /// placed at the midpoint of two corner cells derived from the cells the installation was
        /// cast on.
        /// </summary>
        private void HandleSetInstallationDeadTextHint(int setInstallationObjectOwnerPlayerUin, string setInstallationObjectKey) {
            SetInstallationObjectStatus setInstallationObjectStatus = null;

            if (setInstallationObjectOwnerPlayerUin == LocalPlayer.Uin) {
                setInstallationObjectStatus = BattleProcess.Instance.LocalPlayerBattleStatus.GetSetInstallationStatus(setInstallationObjectKey);
            } else {
                setInstallationObjectStatus = BattleProcess.Instance.RivalPlayerBattleStatus.GetSetInstallationStatus(setInstallationObjectKey);
            }

            if (setInstallationObjectStatus != null) {
                int setInstallationReleaseBySkillId = setInstallationObjectStatus.ReleaseBySkillId;

                if (Telnenex.SailCraft.Skill.Skill.IsShield(setInstallationReleaseBySkillId) || Telnenex.SailCraft.Skill.Skill.IsAntiair(setInstallationReleaseBySkillId)
                        || Telnenex.SailCraft.Skill.Skill.IsTorpedoFence(setInstallationReleaseBySkillId)
                    ) {
                    int setInstallationReleaseByShipId = setInstallationObjectStatus.ReleaseByShipId;
                    int setInstallationReleaseByPlayerUin = setInstallationObjectStatus.ReleaseByPlayerUin;

                    AppLogger.Info("setInstallationReleaseBySkillId: {0}, setInstallationReleaseByShipId: {1}, setInstallationReleaseByPlayerUin: {2}, TakenCellsCount: {3}",
                        setInstallationReleaseBySkillId, setInstallationReleaseByShipId, setInstallationReleaseByPlayerUin, setInstallationObjectStatus.CastOnCellList.Count);

                    ChessBoard targetPlayerChessBoard = Playground.Instance.GetChessboard(setInstallationObjectOwnerPlayerUin);
                    // The corners start at the board's first and last cell before the cast-on
                    // cells adjust them.
                    CellInChessBoardIndex cellInChessBoardIndexTopLeft = new CellInChessBoardIndex(0, 0);
                    CellInChessBoardIndex cellInChessBoardIndexBottomRight = new CellInChessBoardIndex(targetPlayerChessBoard.Cols - 1, targetPlayerChessBoard.Rows - 1);

                    foreach (GridPos gridPos in setInstallationObjectStatus.CastOnCellList) {
                        int colIndexInChessbord = gridPos.colIndexInChessboard;
                        int rowIndexInChessboard = gridPos.rowIndexInChessboard;

                        if (colIndexInChessbord >= cellInChessBoardIndexTopLeft.col || rowIndexInChessboard >= cellInChessBoardIndexTopLeft.row) {
                            cellInChessBoardIndexTopLeft.col = colIndexInChessbord;
                            cellInChessBoardIndexTopLeft.row = rowIndexInChessboard;
                        }

                        if (colIndexInChessbord <= cellInChessBoardIndexBottomRight.col || rowIndexInChessboard <= cellInChessBoardIndexBottomRight.row) {
                            cellInChessBoardIndexBottomRight.col = colIndexInChessbord;
                            cellInChessBoardIndexBottomRight.row = rowIndexInChessboard;
                        }
                    }

                    // Integer division truncates the midpoint; corners at columns 2 and 5 give
                    // column 3.
                    int centerColIndex = (cellInChessBoardIndexBottomRight.col + cellInChessBoardIndexTopLeft.col) / 2;
                    int centerRowIndex = (cellInChessBoardIndexBottomRight.row + cellInChessBoardIndexTopLeft.row) / 2;

                    // The localized template takes the installation skill's name as its only
                    // argument.
                    string textAnimationTemplate = string.Format(MyLocalization.GetString("text_set_installation_destroyed_template"), Telnenex.SailCraft.Skill.Skill.GetSkillName(setInstallationReleaseBySkillId));
                    Playground.Instance.PlayTextAnimation(textAnimationTemplate, setInstallationObjectOwnerPlayerUin, centerColIndex, centerRowIndex, false);
                }

            }
        }

        /// <summary>
        /// Hides or shows every dead pitfall decoy on a player's board. The four orthogonal
        /// neighbours of the decoy's first cast-on cell are checked; if any of them can still be
        /// hit the decoy is hidden, and only when none can is it shown. A decoy at (4,2) checks
        /// (3,2), (5,2), (4,3) and (4,1). Each dead decoy needs at least one cast-on cell.
        /// </summary>
        public void HandleDeadSetInstallationPitfallDecoyVisible(BattleStatus battleStatus) {
            ChessBoard targetChessboard = Playground.Instance.GetChessboard(battleStatus.playerUin);
            foreach (KeyValuePair<string, SetInstallationObjectStatus> pair in battleStatus.setInstallationObjectStatusDict) {
                SetInstallationObjectStatus setInstallationObjectStatus = pair.Value;

                if (setInstallationObjectStatus.dead && Telnenex.SailCraft.Skill.Skill.IsPitfallDecoy(setInstallationObjectStatus.ReleaseBySkillId)) {
                    AppLogger.Debug("HandleDeadSetInstallationPitfallDecoyVisible ObjectKey: {0}, Decoy ReleaseBySkillId: {1}", setInstallationObjectStatus.setInstallationObjectKey, setInstallationObjectStatus.ReleaseBySkillId);

                    GridPos gridPos = setInstallationObjectStatus.CastOnCellList[0];
                    int colIndexInChessbord = gridPos.colIndexInChessboard;
                    int rowIndexInChessboard = gridPos.rowIndexInChessboard;

                    bool leftCellCanBeHit = targetChessboard.CanCellBeHit(colIndexInChessbord - 1, rowIndexInChessboard);
                    bool rightCellCanBeHit = targetChessboard.CanCellBeHit(colIndexInChessbord + 1, rowIndexInChessboard);
                    bool topCellCanBeHit = targetChessboard.CanCellBeHit(colIndexInChessbord, rowIndexInChessboard + 1);
                    bool bottomCanBeHit = targetChessboard.CanCellBeHit(colIndexInChessbord, rowIndexInChessboard - 1);

                    if (leftCellCanBeHit || rightCellCanBeHit || topCellCanBeHit || bottomCanBeHit) {
                        //hide the pitfall decoy in playground
                        AppLogger.Debug("leftCellCanBeHit: {0}, rightCellCanBeHit: {1}, topCellCanBeHit: {2}, bottomCanBeHit: {3}, Hide Decoy: {4}", leftCellCanBeHit, rightCellCanBeHit, topCellCanBeHit, bottomCanBeHit, setInstallationObjectStatus.setInstallationObjectKey);

                        BattleSetInstallationObjectMgr.Instance.HideSetInstallationGameObject(setInstallationObjectStatus.setInstallationObjectKey);
                    } else {
                        AppLogger.Debug("Show Decoy {0}", setInstallationObjectStatus.setInstallationObjectKey);
                        BattleSetInstallationObjectMgr.Instance.ShowSetInstallationGameObject(setInstallationObjectStatus.setInstallationObjectKey, true, battleStatus.playerUin == LocalPlayer.Uin);
                    }
                }
            }
        }

        /// <summary>
        /// For a self-cast skill by someone other than the local player, fills every cell still
        /// marked ENone in both result lists with the rival board's current status from Playground,
        /// and returns true; otherwise changes nothing and returns false.
        /// </summary>
        private bool HandleRivalCastSkillToSelf(SkillChainInfo skillChainInfo) {
            bool castToSelf = false;
            if (Skill.Skill.CastToSelf(skillChainInfo.skillId) && skillChainInfo.casterPlayerUin != LocalPlayer.Uin) {
                castToSelf = true;
                PlayerModel targetPlayerModel = BattleProcess.Instance.RivalPlayer;
                for (int i = 0; i < skillChainInfo.setInstallationGridList.Count; ++i) {
                    GridPos gridPos = skillChainInfo.setInstallationGridList[i];
                    if (gridPos.status == EGridStatus.ENone) {
                        EGridStatus gridStatus = Playground.Instance.GetCellStatus(targetPlayerModel, gridPos.colIndexInChessboard, gridPos.rowIndexInChessboard);
                        gridPos.status = gridStatus;
                    }
                }

                for (int i = 0; i < skillChainInfo.hitTargetGridList.Count; ++i) {
                    GridPos gridPos = skillChainInfo.hitTargetGridList[i];
                    if (gridPos.status == EGridStatus.ENone) {
                        EGridStatus gridStatus = Playground.Instance.GetCellStatus(targetPlayerModel, gridPos.colIndexInChessboard, gridPos.rowIndexInChessboard);
                        gridPos.status = gridStatus;
                    }
                }

            }
            return castToSelf;
        }

        /// <summary>
        /// The type tag tells BattleProcess how to handle the entry; all three enqueue methods
        /// share one queue.
        /// </summary>
        public void EnqueueBattleMsg(CastingParams cp) {
            cp.type = CastingParams.TypeNormalPush;
            BattleProcess.Instance.EnqueueProcess(cp);
        }

        /// <summary>
        /// Chat entries go to BattleProcess's own chat queue, not the battle process queue.
        /// </summary>
        public void EnqueueChatDataMsg(ChatInBattleData chatData) {
            BattleProcess.Instance.EnqueueChatData(chatData);
        }

        /// <summary>
        /// Tags the entry as a turn-timeout result before queuing.
        /// </summary>
        public void EnqueueBattleTimeoutMsg(CastingParams cp) {
            cp.type = CastingParams.TypeTimeoutPush;
            BattleProcess.Instance.EnqueueProcess(cp);
        }

        /// <summary>
        /// Tags the entry as a full status sync; OnSyncBattleStatusResponse clears the queue before
        /// calling this.
        /// </summary>
        public void EnqueueSyncBattleStatusMsg(CastingParams cp) {
            cp.type = CastingParams.TypeSyncBattleStatus;
            BattleProcess.Instance.EnqueueProcess(cp);
        }

        /// <summary>
        /// Drops every queued battle step; used only when a sync replaces the local view of the
        /// battle.
        /// </summary>
        private void ClearBattleProcessQueue() {
            BattleProcess.Instance.ClearProcessQueue();
        }



        #region tuition battle data logic

        /// <summary>
        /// Simulates a cast for guide battles and writes the result into castingParams as the
        /// server would. It fills turn data for both players, counts the operation, charges the
        /// local player's energy, picks the board the skill lands on, and turns the cells it covers
        /// into hits, misses or investigations. It then reports sunk ships, switches the round when
        /// the skill's continue mode requires it, and appends one SkillChainInfo.
        /// </summary>
        public void HandleCastingParamsInTuition(CastingParams castingParams, GridUnit gridUnit, StShipSkill skill) {
            // This snapshot is overwritten near the end with the value read after
            // CountPlayerBattleOperation and any round switch.
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;

            // Turn data entries are created only when missing, so a params object that already has
            // them keeps its other fields.
            if (!castingParams.playerTurnDataDict.ContainsKey(LocalPlayer.Uin)) {
                var playerTurnData = new PlayerTurnData() {
                    uin = LocalPlayer.Uin
                };
                castingParams.playerTurnDataDict[playerTurnData.uin] = playerTurnData;
            }
            castingParams.playerTurnDataDict[LocalPlayer.Uin].roundCount = TuitionBattleDataMgr.Instance.LocalPlayerRoundCount;

            if (!castingParams.playerTurnDataDict.ContainsKey(RivalPlayer.Uin)) {
                var playerTurnData = new PlayerTurnData() {
                    uin = RivalPlayer.Uin
                };
                castingParams.playerTurnDataDict[playerTurnData.uin] = playerTurnData;
            }
            castingParams.playerTurnDataDict[RivalPlayer.Uin].roundCount = TuitionBattleDataMgr.Instance.RivalPlayerRoundCount;


            // count player battle operation
            TuitionBattleDataMgr.Instance.CountPlayerBattleOperation();

            // local player cost energy when cast skill
            if (castingParams.casterPlayerUin == LocalPlayer.Uin) {
                TuitionBattleDataMgr.Instance.LocalPlayerCostEnergyToCastSkill(skill);
            }

            int targetPlayerUin = castingParams.targetPlayerUin;

            BattleStatus targetBattleStatus = null;

            // Self-cast skills land on the caster's own board; the board, status and player model
            // below all follow this choice.
            if (Telnenex.SailCraft.Skill.Skill.CastToSelf(skill.skillId)) {
                targetPlayerUin = castingParams.casterPlayerUin;
            }

            if (targetPlayerUin == LocalPlayer.Uin) {
                targetBattleStatus = BattleProcess.Instance.LocalPlayerBattleStatus;
            } else {
                targetBattleStatus = BattleProcess.Instance.RivalPlayerBattleStatus;
            }

            // create skill chain info in castingparams
            PlayerModel targetPlayerModel = BattleProcess.Instance.GetPlayer(targetPlayerUin);


            SkillChainInfo skillChainInfo = new SkillChainInfo();

            skillChainInfo.releaseByShipId = castingParams.skillReleaseByShipId;

            skillChainInfo.skillId = castingParams.skillId;
            skillChainInfo.casterPlayerUin = castingParams.casterPlayerUin;

            // The chain keeps the original target even for self-casts; GetSkillCastTargetPlayerUin
            // maps those back to the caster when the result is applied.
            skillChainInfo.targetPlayerUin = castingParams.targetPlayerUin;


            //skill cast cell list
            ChessBoard targetChessboard = Playground.Instance.GetChessboard(targetPlayerUin);

            // This method never changes the board, so every status read below reflects the state
            // before this cast.
            List<ChessboardCell> castCellList = GetSkillCastCellList(castingParams, targetChessboard, gridUnit, skill);


            bool hitSuccess = false;

            //miss or hit
            //hit target and excluded target
            Dictionary<GameObject, List<ChessboardCell>> hitCellDict = new Dictionary<GameObject, List<ChessboardCell>>();
            // Cells taken by a ship count as a hit, though torpedoes count only hittable ones.
            // Feeling skills mark them investigated; other skills mark them hit and group them by
            // ship. Empty cells become misses, or stay unmarked for feeling skills. Cells with any
            // other taken status are appended with GridPos defaults.
            foreach (ChessboardCell cell in castCellList) {
                GridPos gridPos = new GridPos();
                gridPos.colIndexInChessboard = cell.cellInChessBoardIndex.col;
                gridPos.rowIndexInChessboard = cell.cellInChessBoardIndex.row;

                AppLogger.Info(string.Format("Player: {0} Hit Cell: {1} with Skill: {2} in Tuition Battle", castingParams.casterPlayerUin, cell.cellGO.transform.GetPath(), skill.skillId));

                if (cell.takenStatus == ChessboardCellTakenStatus.Taken) {
                    if (Skill.Skill.IsTorpedo(skill.skillId)) {
                        if (targetChessboard.CanCellBeHit(cell.cellInChessBoardIndex.col, cell.cellInChessBoardIndex.row)) {
                            hitSuccess = true;
                        }
                    } else {
                        hitSuccess = true;
                    }

                    // The hit target type values are stored as given and not read back in this
                    // class.
                    gridPos.hitTargetType = 5;

                    //for the feeling skill, the cell status is investigate
                    if (Telnenex.SailCraft.Skill.Skill.IsFeelingSkill(skill.skillId)) {
                        gridPos.status = EGridStatus.EInvestigate;
                    } else {
                        // normal cell or hit
                        if (targetChessboard.CanCellBeHit(cell.cellInChessBoardIndex.col, cell.cellInChessBoardIndex.row)) {
                            // The combo is updated only for cells still hittable; the caster's
                            // entry exists because the caster is the local player set up above.
                            castingParams.playerTurnDataDict[castingParams.casterPlayerUin].currentActionCombo = TuitionBattleDataMgr.Instance.PlayerComboInOneRound(castingParams.casterPlayerUin);
                        }

                        gridPos.status = EGridStatus.EHit;



                        // Cells are grouped by the ship object that occupies them, so the sunk
                        // check below runs once per ship.
                        if (!hitCellDict.ContainsKey(cell.takenBy)) {
                            hitCellDict.Add(cell.takenBy, new List<ChessboardCell>());
                        }
                        hitCellDict[cell.takenBy].Add(cell);
                    }
                } else if (cell.takenStatus == ChessboardCellTakenStatus.None) {
                    if (Telnenex.SailCraft.Skill.Skill.IsFeelingSkill(skill.skillId)) {
                        gridPos.hitTargetType = 0;
                        gridPos.status = EGridStatus.ENone;
                    } else {
                        gridPos.hitTargetType = 9;
                        gridPos.status = EGridStatus.EMiss;
                    }
                }

                skillChainInfo.hitTargetGridList.Add(gridPos);
            }


            // A ship sinks when every formation cell not already hit, missed or excluded was hit
            // by this cast and the ship is not already dead. For example a three-cell ship with
            // one cell already hit and the other two hit now keeps two intact cells, loses both,
            // and is reported dead.
            foreach (var pair in hitCellDict) {
                GameObject shipGO = pair.Key;

                ShipComponent shipComponent = shipGO.GetComponent<ShipComponent>();
                ShipFormationItem shipFormationItem = targetPlayerModel.CurrentBattleFormation.GetShipFormation(shipComponent.ShipModel.Id);



                List<ChessboardCell> restChessboardCellTakenByShip = new List<ChessboardCell>();
                foreach (CellInChessBoardIndex cellInChessBoardIndex in shipFormationItem.positionList) {
                    EGridStatus cellStatus = targetChessboard.GetCellStatus(cellInChessBoardIndex.col, cellInChessBoardIndex.row);

                    if (cellStatus != EGridStatus.EHit && cellStatus != EGridStatus.EMiss && cellStatus != EGridStatus.EExclude) {
                        restChessboardCellTakenByShip.Add(targetChessboard.GetCell(cellInChessBoardIndex.col, cellInChessBoardIndex.row));
                    }
                }

                List<ChessboardCell> hitedChessboardCellTokenByShip = pair.Value;
                foreach (ChessboardCell chessboardCell in hitedChessboardCellTokenByShip) {
                    restChessboardCellTakenByShip.Remove(chessboardCell);
                }


                //all the cells of this ship have been attacked
                var ship = shipComponent;
                // A ship is reported dead when it is not dead yet and no intact cells remain.
                if (ship.State != BattleShipState.Dead && restChessboardCellTakenByShip.Count == 0) {
                    DeadObjectInfo deadShipInfo = new DeadObjectInfo();
                    deadShipInfo.deadShipId = shipComponent.ShipModel.Id;
                    deadShipInfo.ownerUin = targetPlayerUin;


                    skillChainInfo.deadObjectList.Add(deadShipInfo);

                    AppLogger.Info(string.Format("#Tuition# Ship: {0} has been destroy by player: {1} with skill: {2}", shipGO.transform.GetPath(), castingParams.casterPlayerUin, skill.skillId));
                }
            }


            // The turn passes when the skill always ends it, or when its continue mode requires a
            // hit and none landed; a normal shot into empty water with hit mode switches, a hit
            // keeps the turn.
            ESkillContinueMode continueMode = Telnenex.SailCraft.Skill.Skill.GetContinueMode(skill.skillId);
            if ((!hitSuccess && continueMode == ESkillContinueMode.eHit) ||
                (continueMode == ESkillContinueMode.eEnd)
                ) {
                // switch round in local player    
                TuitionBattleDataMgr.Instance.SwitchRound();
            }


            // Operation count and next player are read after the possible round switch, so they
            // describe the state after this cast.
            castingParams.battleOperationCount = TuitionBattleDataMgr.Instance.PlayersBattleOperationCount;
            castingParams.playerUinInTurnNext = TuitionBattleDataMgr.Instance.CurrentInTurnPlayerUin;


            //energy in player turn dict
            castingParams.playerTurnDataDict[LocalPlayer.Uin].currentEnergy = TuitionBattleDataMgr.Instance.LocalPlayerCurrentEnergy;


            // The simulated result uses the guide battle's id rather than one from the server.
            castingParams.battleId = TuitionBattleDataMgr.Instance.CurrentBattleId;


            castingParams.skillChainList.Add(skillChainInfo);
        }

        /// <summary>
        /// Picks the board cells a skill covers for the guide simulation; an unhandled skill kind
        /// returns an empty list. The default skill takes exactly the tapped cell without further
        /// checks, while the other kinds skip missing, filled or no longer hittable cells, so they
        /// can return fewer cells than their count.
        /// </summary>
        private List<ChessboardCell> GetSkillCastCellList(CastingParams castingParams, ChessBoard targetChessboard, GridUnit castToGrid, StShipSkill skill) {
            int attackCount;

            List<ChessboardCell> castCellList = new List<ChessboardCell>();

            if (Telnenex.SailCraft.Skill.Skill.IsDefaultSkill(skill.skillId)) {
                castCellList.Add(targetChessboard.GetCell(castToGrid.col, castToGrid.row));
            } else if (Telnenex.SailCraft.Skill.Skill.IsSalvo(skill.skillId, out attackCount)) {
                // Critical salvos take critical plus one shots from the _section_class2 config;
                // critical 2 gives 3. An empty tapped cell yields just that cell. A ship-taken
                // cell yields up to that many hittable cells of the same ship in formation order.
                // Any other status yields nothing.
                if (Telnenex.SailCraft.Skill.Skill.IsCriticalSkill(skill.skillId)) {
                    SkillProtype skillProtype = Telnenex.SailCraft.Skill.Skill.GetProtype(skill.skillId);
                    string jsonConfig = skillProtype._section_class2;
                    Hashtable jsonConfigTable = Utils.Utils.ConvertStringToHashtable(jsonConfig);
                    attackCount = Utils.Utils.LoadInt(jsonConfigTable, "critical", 0) + 1;

                    ChessboardCell cell = targetChessboard.GetCell(castToGrid.col, castToGrid.row);

                    //if hited, continue hit the ship else the ocean
                    if (cell.takenStatus == ChessboardCellTakenStatus.None) {
                        castCellList.Add(cell);
                    } else if (cell.takenStatus == ChessboardCellTakenStatus.Taken) {
                        ShipModel targetShipModel = cell.takenBy.GetComponent<ShipComponent>().ShipModel;

                        PlayerModel targetPlayerModel = targetChessboard.Player;
                        BattleFormation targetBattleFormation = targetPlayerModel.CurrentBattleFormation;

                        for (int i = 0; i < targetBattleFormation.ShipFormationList.Count; ++i) {
                            ShipFormationItem shipFormationItem = targetBattleFormation.ShipFormationList[i];
                            if (shipFormationItem.shipId == targetShipModel.Id) {
                                for (int j = 0; j < shipFormationItem.positionList.Count; ++j) {
                                    CellInChessBoardIndex cellInChessBoardIndex = shipFormationItem.positionList[j];

                                    ChessboardCell chessboardCell = targetChessboard.GetCell(cellInChessBoardIndex.col, cellInChessBoardIndex.row);
                                    if (chessboardCell != null && chessboardCell.takenStatus != ChessboardCellTakenStatus.Filled) {
                                        GridUnit gridUnit = chessboardCell.cellGO.GetComponent<GridUnit>();
                                        if (gridUnit != null && targetChessboard.CanCellBeHit(gridUnit.col, gridUnit.row)) {
                                            castCellList.Add(chessboardCell);

                                            // Returning as soon as the count is reached stops the
                                            // scan partway through the ship's cells.
                                            if (castCellList.Count == attackCount) {
                                                return castCellList;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                } else { // normal salvo
                    //top line
                    int centerColIndex = castingParams.skillCastBottomLeftColIndex;
                    int centerRowIndex = castingParams.skillCastBottomLeftRowIndex;
                    // A normal salvo fires up the column from the bottom-left cell: bottom-left
                    // (3,1) with count 3 tries (3,1), (3,2) and (3,3).
                    for (int i = 0; i < attackCount; ++i) {
                        int newColIndex = centerColIndex;
                        int newRowIndex = centerRowIndex + i;

                        ChessboardCell cell = targetChessboard.GetCell(newColIndex, newRowIndex);
                        if (cell != null && cell.takenStatus != ChessboardCellTakenStatus.Filled) {
                            GridUnit gridUnit = cell.cellGO.GetComponent<GridUnit>();
                            if (gridUnit != null && targetChessboard.CanCellBeHit(gridUnit.col, gridUnit.row)) {
                                castCellList.Add(cell);
                            }
                        }
                    }
                }
            } else if (Telnenex.SailCraft.Skill.Skill.IsMissile(skill.skillId, out attackCount)) {
                int widthAttackCount;
                int heightAttackCount;

                Skill.Skill.GetMissileAttackRange(skill.skillId, out widthAttackCount, out heightAttackCount);

                int leftBottomStartColIndex = castingParams.skillCastBottomLeftColIndex + widthAttackCount - 1;
                int leftBottomStartRowIndex = castingParams.skillCastBottomLeftRowIndex;

                //first time hit ship
                for (int i = 0; i < widthAttackCount; ++i) {
                    for (int j = 0; j < heightAttackCount; ++j) {
                        int newColIndex = leftBottomStartColIndex - i;
                        int newRowIndex = leftBottomStartRowIndex + j;

                        ChessboardCell cell = targetChessboard.GetCell(newColIndex, newRowIndex);
                        if (cell != null && cell.takenStatus == ChessboardCellTakenStatus.Taken) {
                            GridUnit gridUnit = cell.cellGO.GetComponent<GridUnit>();
                            if (gridUnit != null && targetChessboard.CanCellBeHit(gridUnit.col, gridUnit.row)) {
                                castCellList.Add(cell);

                                if (castCellList.Count == attackCount) {
                                    return castCellList;
                                }
                            }
                        }
                    }
                }

                //second time hit other cell can be attack
                if (castCellList.Count < attackCount) {
                    for (int i = 0; i < widthAttackCount; ++i) {
                        for (int j = 0; j < heightAttackCount; ++j) {
                            int newColIndex = leftBottomStartColIndex - i;
                            int newRowIndex = leftBottomStartRowIndex + j;

                            ChessboardCell cell = targetChessboard.GetCell(newColIndex, newRowIndex);
                            if (cell != null && cell.takenStatus != ChessboardCellTakenStatus.Filled) {
                                GridUnit gridUnit = cell.cellGO.GetComponent<GridUnit>();
                                // IndexOf keeps cells chosen in the first pass from being added
                                // twice.
                                if (gridUnit != null && targetChessboard.CanCellBeHit(gridUnit.col, gridUnit.row) && castCellList.IndexOf(cell) == -1) {
                                    castCellList.Add(cell);

                                    if (castCellList.Count == attackCount) {
                                        return castCellList;
                                    }
                                }
                            }
                        }
                    }
                }

            } else if (Telnenex.SailCraft.Skill.Skill.IsFeelingSkill(skill.skillId)) {
                // Feeling skills cover a rectangle read from _section_class1, growing right and up
                // from the bottom-left cell; 2 by 2 at (1,1) covers (1,1), (1,2), (2,1) and (2,2).
                SkillProtype skillProtype = skill.SkillProtype;

                Hashtable jsonConfigTable = Utils.Utils.ConvertStringToHashtable(skillProtype._section_class1);
                int heightAttackCount = Utils.Utils.LoadInt(jsonConfigTable, "height");
                int widthAttackCount = Utils.Utils.LoadInt(jsonConfigTable, "width");

                int leftBottomStartColIndex = castingParams.skillCastBottomLeftColIndex;
                int leftBottomStartRowIndex = castingParams.skillCastBottomLeftRowIndex;

                for (int i = 0; i < widthAttackCount; ++i) {
                    for (int j = 0; j < heightAttackCount; ++j) {
                        int newColIndex = leftBottomStartColIndex + i;
                        int newRowIndex = leftBottomStartRowIndex + j;

                        ChessboardCell cell = targetChessboard.GetCell(newColIndex, newRowIndex);
                        if (cell != null && cell.takenStatus != ChessboardCellTakenStatus.Filled) {
                            GridUnit gridUnit = cell.cellGO.GetComponent<GridUnit>();
                            if (gridUnit != null && targetChessboard.CanCellBeHit(gridUnit.col, gridUnit.row)) {
                                castCellList.Add(cell);
                            }
                        }
                    }
                }
            } else if (Telnenex.SailCraft.Skill.Skill.IsTorpedo(skill.skillId)) {
                // Torpedoes run left along the bottom-left row for width steps, and a width of 0
                // means the full board width. Cells already hit, excluded or missed are added and
                // passed through. The first other cell taken by a ship stops the run unless the
                // torpedo penetrates.
                bool penetrate = Telnenex.SailCraft.Skill.Skill.IsPenetrateTorpedo(skill.skillId);
                SkillProtype skillProtype = skill.SkillProtype;

                Hashtable jsonConfigTable = Utils.Utils.ConvertStringToHashtable(skillProtype._section_class1);

                int attackWidth = Utils.Utils.LoadInt(jsonConfigTable, "width");

                if (attackWidth == 0) {
                    attackWidth = targetChessboard.Cols;
                }

                int castingSkillCenterColIndex = castingParams.skillCastBottomLeftColIndex;
                int castingSkillCenterRowIndex = castingParams.skillCastBottomLeftRowIndex;

                //fire the left direction
                for (int i = 0; i < attackWidth; ++i) {
                    int newColIndex = castingSkillCenterColIndex - i;
                    int newRowIndex = castingSkillCenterRowIndex;
                    ChessboardCell cell = targetChessboard.GetCell(newColIndex, newRowIndex);

                    AppLogger.Info("Col: {0}, Row: {1}, ChessboardCell: {2}", newColIndex, newRowIndex, cell != null ? cell.cellGO : null);

                    if (cell != null && cell.takenStatus != ChessboardCellTakenStatus.Filled) {
                        GridUnit gridUnit = cell.cellGO.GetComponent<GridUnit>();
                        if (gridUnit != null) {
                            EGridStatus tupe = gridUnit.status;

                            // Both branches add the cell; they differ only in whether a fresh ship
                            // cell can end the run.
                            if (tupe == EGridStatus.EHit || tupe == EGridStatus.EExclude || tupe == EGridStatus.EMiss) {
                                castCellList.Add(cell);
                            } else {
                                // normal cell or hited shot
                                castCellList.Add(cell);

                                //hit the target and break if the ship was hited and has not the ability to penetrate other ship on the chessboard
                                if (!penetrate && cell.takenStatus == ChessboardCellTakenStatus.Taken) {
                                    break;
                                }
                            }
                        }
                    }
                }


            }

            return castCellList;
        }

        #endregion



        /// <summary>
        /// Stores the grid that CommandNormalAttack and a released sight-bead drag fire at.
        /// </summary>
        public void SetSkillIndicatorCastCenterGridUnit(GridUnit gridUnit) {
            UIBattleHud.Instance.SkillCastCenterGridUnit = gridUnit;
        }

        /// <summary>
        /// Moves the sight bead of the local player's active indicator to the given grid for that
        /// skill.
        /// </summary>
        private void UpdateSkillIndicatorSightBeadPosition(GridUnit gridUnit, int skillId) {
            Playground.Instance.UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCastGrid(gridUnit, skillId);
        }

        /// <summary>
        /// Creates the active indicator for a skill on the local player's board.
        /// </summary>
        public void InitSkillIndicator(int skillId) {
            Playground.Instance.InitLocalPlayerActiveSkillIndicatorInChessboard(skillId);
        }

        #region sight bead

        /// <summary>
        /// Set and cleared only by the start and stop methods; DragSkillIndicatorSightbead neither
        /// reads nor changes it.
        /// </summary>
        private bool mBeDragingSkillIndicatorSightBead;

        public bool IsDragingSkillIndicatorSightBead {
            get { return mBeDragingSkillIndicatorSightBead; }
        }

        public void StartDragSkillIndicatorSightBead() {
            mBeDragingSkillIndicatorSightBead = true;
        }

        public void StopDragSkillIndicatorSightBead() {
            mBeDragingSkillIndicatorSightBead = false;
        }

        /// <summary>
        /// Moves the skill sight bead with the finger. With no selected skill or outside the
        /// player's turn the indicator is dismissed. An invalid position stops a default-skill
        /// drag. Indicators that target a player skip the fire button. Other skills show the fire
        /// button on release and hide it while dragging; the default skill fires at the stored
        /// center grid on release.
        /// </summary>
        public void DragSkillIndicatorSightbead(Vector3 pos, bool dragEnd) {
            UIBattleHud battleHud = UIBattleHud.Instance;
            StShipSkill skill = battleHud.GetCastSkill();
            if (skill == null || !battleHud.IsInTurn) {
                IndicatorMgr.Instance.DismissIndicator();
                return;
            }


            bool validPosition = Playground.Instance.UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByPos(pos, skill.skillId);

            if (!validPosition && Telnenex.SailCraft.Skill.Skill.IsDefaultSkill(skill.skillId)) {
                return;
            }

            if (SkillIndicator.Instance != null && SkillIndicator.Instance.CastToPlayer) {
                return;
            }

            // except normal skill
            if (!Telnenex.SailCraft.Skill.Skill.IsDefaultSkill(skill.skillId)) {
                if (dragEnd) {
                    battleHud.ShowFireSureBtn(skill.skillId);
                } else {
                    battleHud.HideFireSureBtn();
                }
            } else {
                if (dragEnd) {
                    CastNormalSkill(battleHud.SkillCastCenterGridUnit);
                }
            }
        }

        #endregion

        #region common ops in camps
        /// <summary>
        /// Forwards a picked scene object to the current UI node while that node is active; an
        /// empty current node name means nothing receives it.
        /// </summary>
        public void PickGameObjectInLobbyState(GameObject gameObject) {
            if (!string.IsNullOrEmpty(UIMgr.Instance.CurrentNode)) {
                UINode currentUINode = UIMgr.Instance.GetUI(UIMgr.Instance.CurrentNode);

                if (currentUINode != null && currentUINode.gameObject.activeInHierarchy) {
                    currentUINode.OnSceneObjectPicked(gameObject);
                }
            }
        }
        #endregion

        #region battle mode operation

        /// <summary>
        /// Same forwarding as the lobby version, but the current node name is used without the
        /// empty check.
        /// </summary>
        public void PickGameObjectInBattleState(GameObject gameObject) {
            UINode currentUINode = UIMgr.Instance.GetUI(UIMgr.Instance.CurrentNode);
            if (currentUINode != null && currentUINode.gameObject.activeInHierarchy) {
                currentUINode.OnSceneObjectPicked(gameObject);
            }
        }

        /// <summary>
        /// Cancels a pick only while the battle HUD object is active; the passed object is not
        /// used.
        /// </summary>
        public void CancelPickGameObjectInBattleState(GameObject gameObject) {
            if (UIBattleHud.Instance.gameObject.activeSelf) {
                UIBattleHud.Instance.CancelPickUp();
            }
        }

        #region camera control

        #region drag and move

        /// <summary>
        /// When false, DragToStartMoveCamera clears the drag flag and leaves the camera alone.
        /// </summary>
        public bool EnableMoveCamera {
            get;
            set;
        }

        private bool mDragingToMoveCamera;

        /// <summary>
        /// Screen position of the previous drag sample, used to compute each step's movement on the
        /// sea surface.
        /// </summary>
        private Vector2 mLastDraggingPosition = Vector2.zero;
        private Vector2 mCurrentDraggingPosition = Vector2.zero;
        private DateTime mDraggingToMoveCameraTime;

        /// <summary>
        /// Begins a camera drag: any running spring move is stopped first so the finger takes over,
        /// the start point is stored for the first delta, and the battle HUD is told a drag started
        /// when it is active.
        /// </summary>
        public void DragToStartMoveCamera(Vector2 dragStartPosition) {
            if (!EnableMoveCamera) {
                mDragingToMoveCamera = false;
                return;
            }

            UnityEngine.Camera.main.GetComponent<MainCamera>().StopSpringMove(false);
            mDragingToMoveCamera = true;
            mLastDraggingPosition = dragStartPosition;

            mDraggingToMoveCameraTime = DateTime.Now;

            if (UIBattleHud.Instance != null && UIBattleHud.Instance.gameObject.activeInHierarchy) {
                UIBattleHud.Instance.OnDragBattleShip();
            }
        }

        /// <summary>
        /// Projects the previous and current screen points onto the sea surface and moves the
        /// camera by the negative difference, so the sea follows the finger. A drag whose sea point
        /// goes from (0,0,0) to (1,0,2) moves the camera by (-1,0,-2).
        /// </summary>
        public void DraggingToMoveCamera(Vector2 draggingPosition) {
            Vector3 lastDraggingPosition = Utils.Utils.ScreenPointToSeaSurfacePoint(mLastDraggingPosition);
            Vector3 currentDraggingPosition = Utils.Utils.ScreenPointToSeaSurfacePoint(draggingPosition);
            Vector3 deltaVector = currentDraggingPosition - lastDraggingPosition;

            mLastDraggingPosition = draggingPosition;

            mDraggingToMoveCameraTime = DateTime.Now;

            UnityEngine.Camera.main.GetComponent<MainCamera>().Move(-deltaVector);
        }

        /// <summary>
        /// The last segment's delta becomes a spring move, so the camera keeps coasting briefly
        /// after release, and the drag flag is cleared.
        /// </summary>
        public void EndDragToMoveCamera(Vector2 dragEndPosition) {
            Vector3 lastDraggingPosition = Utils.Utils.ScreenPointToSeaSurfacePoint(mLastDraggingPosition);
            Vector3 dragEndPositionVec = Utils.Utils.ScreenPointToSeaSurfacePoint(dragEndPosition);
            Vector3 deltaVector = dragEndPositionVec - lastDraggingPosition;

            UnityEngine.Camera.main.GetComponent<MainCamera>().SpringMove(-deltaVector);

            mDragingToMoveCamera = false;
        }

        public bool IsDraggingToMoveCamera() {
            return mDragingToMoveCamera;
        }
        #endregion

        /// <summary>
        /// True while any of the three spring motions, rotate, move or zoom, is still running.
        /// </summary>
        public bool CameraBeingSpringMotion() {
            MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<MainCamera>();
            return mainCamera.BeingSpringRotate || mainCamera.BeingSpringMove || mainCamera.BeingSpringZoom;
        }

        /// <summary>
        /// Springs the camera over the given time toward the world position of one board cell.
        /// </summary>
        public void TweenCameraToLookAtChessboardCell(int uin, int x, int y, float time) {
            Vector3 targetPosition = Playground.Instance.GetCellWorldPosition(uin, x, y);

            UnityEngine.Camera.main.GetComponent<MainCamera>().SpringMoveTo(targetPosition, time);
        }

        public void TweenCameraToLookAtChessboardCenter(int uin, float time) {
            Vector3 targetPosition = Playground.Instance.GetChessboardCenterWorldPosition(uin);

            UnityEngine.Camera.main.GetComponent<MainCamera>().SpringMoveTo(targetPosition, time);
        }

        public void TweenCameraToLookAt(Vector3 lookAt, float time) {
            UnityEngine.Camera.main.GetComponent<MainCamera>().SpringMoveTo(lookAt, time);
        }

        /// <summary>
        /// The camera is in range when its look-at point is within 2 units of the board center on
        /// both x and z; height is ignored. A look-at of (11.5, y, 3) against a center of (10, 0,
        /// 4) differs by 1.5 and 1, so it is in range.
        /// </summary>
        public bool CameraIsInRange(int lookAtChessboardOwnerPlayerUin) {
            // inside chessboard normal range
            Vector3 currentLookAt = UnityEngine.Camera.main.GetComponent<MainCamera>().CameraParams._lookAt;
            Vector3 targetLookAt = Playground.Instance.GetChessboardCenterWorldPosition(lookAtChessboardOwnerPlayerUin);

            Vector3 normalRange = new Vector3(2.0f, 0.0f, 2.0f);

            if (Math.Abs(currentLookAt.x - targetLookAt.x) <= normalRange.x && Math.Abs(currentLookAt.z - targetLookAt.z) <= normalRange.z) {
                return true;
            }

            return false;
        }
        #endregion

        #region zoom
        public bool EnableZoomCamera {
            get;
            set;
        }

        public bool IsPinchingToZoomCamera() {
            return mPinchingToZoomCamera;
        }

        /// <summary>
        /// Gap and delta from the previous pinch sample; EndZoomCamera reads the last delta to
        /// decide whether to spring-correct.
        /// </summary>
        private bool mPinchingToZoomCamera;
        private float mLastZoomGap;
        private float mLastZoomDelta;

        /// <summary>
        /// When zoom is disabled the pinch flag is cleared and the starting gap is not recorded.
        /// </summary>
        public void StartZoomCamera(float gap) {
            if (!EnableZoomCamera) {
                mPinchingToZoomCamera = false;
                return;
            }

            mPinchingToZoomCamera = true;
            mLastZoomGap = gap;
        }

        /// <summary>
        /// Zooms by the change in pinch gap since the last sample; a gap of 120 after 100 zooms by
        /// 20. A change no larger than float.Epsilon is stored but not applied.
        /// </summary>
        public void ZoomingCamera(float gap) {
            if (!EnableZoomCamera) {
                return;
            }

            float delta = gap - mLastZoomGap;
            mLastZoomGap = gap;
            mLastZoomDelta = delta;

            if (Math.Abs(delta) > float.Epsilon) {
                UnityEngine.Camera.main.GetComponent<MainCamera>().Zoom(delta);
            }
        }

        /// <summary>
        /// The pinch flag is cleared even when zoom is disabled; a spring correction runs only when
        /// the last sample actually changed the gap.
        /// </summary>
        public void EndZoomCamera() {
            mPinchingToZoomCamera = false;

            if (!EnableZoomCamera) {
                return;
            }

            if (Math.Abs(mLastZoomDelta) > float.Epsilon) {
                UnityEngine.Camera.main.GetComponent<MainCamera>().SpringZoomIfDistanceInvalid(true);
            }
        }

        /// <summary>
        /// Neither read nor written in this class; its value is managed by callers.
        /// </summary>
        public bool NeedZoomInCamera {
            get;
            set;
        }

        #endregion

        #region rotate
        public bool EnableRotateCamera {
            get;
            set;
        }

        public bool IsTwistingToRotateCamera() {
            return mTwistingToRotateCamera;
        }

        /// <summary>
        /// Set only by StartRotateCamera with a non-zero angle, cleared by EndRotateCamera.
        /// </summary>
        private bool mTwistingToRotateCamera;

        /// <summary>
        /// A zero angle or disabled rotation returns before the twisting flag is set, so such a
        /// gesture never counts as rotating.
        /// </summary>
        public void StartRotateCamera(float angleDegree) {
            if (!EnableRotateCamera || angleDegree == 0.0f) {
                return;
            }

            mTwistingToRotateCamera = true;
            UnityEngine.Camera.main.GetComponent<MainCamera>().Rotate(angleDegree);
        }

        public void RotatingCamera(float angleDegree) {
            if (!EnableRotateCamera || angleDegree == 0.0f) {
                return;
            }

            UnityEngine.Camera.main.GetComponent<MainCamera>().Rotate(angleDegree);
        }

        /// <summary>
        /// The flag is always cleared; the final angle drives a spring rotation only when rotation
        /// is enabled and the angle is not zero.
        /// </summary>
        public void EndRotateCamera(float angleDegree) {
            mTwistingToRotateCamera = false;

            if (!EnableRotateCamera || angleDegree == 0.0f) {
                return;
            }

            UnityEngine.Camera.main.GetComponent<MainCamera>().SpringRotate(angleDegree);
        }

        #endregion

        #endregion

    }
}
