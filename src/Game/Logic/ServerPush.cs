/*
 * Receives server push messages from NetonClient and routes each one by message type to a handler
 * that updates shared player data, feeds battle queues or drives UI. RegisterServerPushCallback
 * binds every handler to its push type and UnRegisterServerPushCallback removes the same set, so
 * the two lists must change together when a push type is added. Most handlers cast the untyped
 * message to the class they were registered for, then either parse it through UIUtils or read the
 * payload's "data" table. Battle, timeout and in-battle chat pushes reach Commander only while
 * BattleProcess reports a battle type other than NONE. Friend-battle pushes open, refuse, cancel
 * or confirm invitation flows, and one confirm outcome sends a sync request whose response can
 * enter battle.
 */
namespace Telnenex.SailCraft.Game.Logic
{
	using Telnenex.SailCraft.Bridge;
	using Telnenex.SailCraft.Common;
	using Telnenex.SailCraft.Game.Battle;
	using Telnenex.SailCraft.Game.Common;
	using Telnenex.SailCraft.Game.GameState;
	using Telnenex.SailCraft.Game.MainQuest;
	using Telnenex.SailCraft.Game.Shop;
	using Telnenex.SailCraft.Game.UI;
	using Telnenex.SailCraft.Game.UI.Dialog;
	using Telnenex.SailCraft.Localization;
	using Telnenex.SailCraft.Skill;
	using Telnenex.SailCraft.Structs;
	using Telnenex.SailCraft.UICommon;
	using Telnenex.SailCraft.Utils;
	using MELVITIA.Neton;
	using System.Collections;
    using UnityEngine;

	/// <summary>
	/// Process-wide dispatcher for push messages; it holds no state of its own beyond the singleton
	/// reference, so every handler reads and writes shared singletons such as ShareData,
	/// BattleProcess and the UI managers.
	/// </summary>
	public class ServerPush
	{
		/// <summary>
		/// Created on first read of Instance and kept for the process lifetime; later reads return
		/// the same object, which is what lets UnRegisterServerPushCallback match the handlers that
		/// were registered.
		/// </summary>
		private static ServerPush mInstance;

		public static ServerPush Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new ServerPush();
				}
				return mInstance;
			}
		}

		/// <summary>
		/// Only a result of 1 counts as a successful match; any other value is logged. The -106
		/// case is handed to the finding-enemy screen, and every other failure shows a red hint.
		/// </summary>
		private void OnMatchPushMsgReceived(object message)
		{
			NetonMsgMatchPush pushMsg = (NetonMsgMatchPush)message;
			int result = UIUtils.HandleMatchOnlineRivalPlayer(pushMsg);
			if (result != 1)
			{
				AppLogger.Info(string.Format("Failed to match online rival player, result: {0}", result));
				// When -106 arrives but the finding-enemy screen is closed, nothing beyond the log
				// line happens and no hint is shown.
				if (result == -106)
				{
					//	处理 异步进入战斗
					if (UIFindingEnemy.IsActive)
					{
						UIFindingEnemy.Instance.HandleMatchRivalFailedWithBattleGoesOn(pushMsg);
					}
				}
				else
				{
					string tips = MyLocalization.GetString("text_match_rival_player_faild");
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(tips, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1, 300f, true);
				}
				return;
			}
			// On success the finding-enemy screen is told only if it is open; with it closed the
			// push has no visible effect here.
			if (UIFindingEnemy.IsActive)
			{
				UIFindingEnemy.Instance.HandleMatchOnlineRivalPlayerPushMsgReceived();
			}
		}
		
		/// <summary>
		/// Converts a battle push into casting parameters and queues them on Commander. A null
		/// conversion result is dropped without logging.
		/// </summary>
		private void OnBattlePushMsgReceived(object message)
		{
			// Pushes arriving outside a battle are skipped, so stale actions are never queued once
			// BattleType is back to NONE.
			if (BattleProcess.Instance.BattleType != BattleType.NONE)
			{
				NetonMsgBattlePush pushMsg = (NetonMsgBattlePush)message;
				CastingParams castingParams = UIUtils.ConvertBattleMsgToCastingParams(pushMsg);
				if (castingParams != null)
				{
					Commander.Instance.EnqueueBattleMsg(castingParams);
				}
				return;
			}
			AppLogger.Info("OnBattlePushMsgReceived when player is not in battle, just skip it.");
		}
		/// <summary>
		/// Same battle guard as the battle push, but a chat push skipped outside battle is dropped
		/// without a log line, and unparsable chat data is ignored.
		/// </summary>
		private void OnChatOnBattlePushMsgReceived(object message)
		{
			if (BattleProcess.Instance.BattleType != BattleType.NONE)
			{
				NetonMsgChatInBattlePush pushMsg = (NetonMsgChatInBattlePush)message;

				ChatInBattleData chatdata = UIUtils.ParseChatInBattleData(pushMsg);
				if (chatdata != null)
				{
					Commander.Instance.EnqueueChatDataMsg(chatdata);
				}
			}
		}
		/// <summary>
		/// Mirrors OnBattlePushMsgReceived but uses the timeout converter and Commander's separate
		/// timeout queue.
		/// </summary>
		private void OnBattleTimeoutPushMsgReceived(object message)
		{
			if (BattleProcess.Instance.BattleType != BattleType.NONE)
			{
				NetonMsgBattleTimeoutPush pushMsg = (NetonMsgBattleTimeoutPush)message;
				CastingParams castingParams = UIUtils.ConvertBattleTimeoutMsgToCastingParams(pushMsg);
				if (castingParams != null)
				{
					Commander.Instance.EnqueueBattleTimeoutMsg(castingParams);
				}
				return;
			}
			AppLogger.Info("OnBattleTimeoutPushMsgReceived when player is not in battle, just skip it.");
		}
		
		/// <summary>
		/// Handles an incoming friend-battle invitation. On a load result of 0 it either refuses
		/// automatically or shows the invitation; any other result shows a red failure hint
		/// instead.
		/// </summary>
		private void OnInviteFriendBattlePushMsgReceived(object message)
		{
			NetonMsgInvateFriendBattlePush pushMsg = (NetonMsgInvateFriendBattlePush)message;
			string battleId;
			int inviterPlayerUin;
			string inviterPlayerNickname;
			int inviteePlayerUin;
			int result = UIUtils.LoadInviteFriendBattlePushMsg(pushMsg, out battleId, out inviterPlayerUin, out inviterPlayerNickname, out inviteePlayerUin);
			if (result == 0)
			{
				// The invitation is refused when the player is busy: in a battle state,
				// matchmaking, on the splash, in another invite, transition or chest effect, or
				// with the league chest reward dialog open.
				if (GameStateMachine.Instance.Current is BattleState || UIFindingEnemy.IsActive ||
					UISplash.IsActive || UIFriend.IsInviteBattleUIActive || UINotifyBattle.IsActive || UIBattleTransition.IsActive
					|| Telnenex.SailCraft.Game.Common.UIChestEffect.IsActive || UIDialogManager.Instance.IsDialogOpen("UILeagueChestReward"))
				{
					// Refusing sends the cancel request back with both ids and returns, so no
					// invitation UI is shown.
					RequestToCancelFriendBattle(inviterPlayerUin, inviteePlayerUin);
					return;
				}

				// Only reached when none of the busy checks matched; the battle id and inviter uin
				// are what the notification needs to accept or track the invite.
				UINotifyBattle.Instance.Show(battleId, inviterPlayerUin);
			}
			else
			{
				string tips = MyLocalization.GetString("text_accept_friend_Challenge_failed");
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(tips, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1, 300f, true);
			}
		}
		/// <summary>
		/// Builds a cancel request on top of the common payload, with "src" set to the inviter,
		/// "rival" to the invitee and "auto_refuse" true. It is sent without a response callback.
		/// </summary>
		private void RequestToCancelFriendBattle(int inviterPlayerUin, int inviteePlayerUin)
		{
			Hashtable paramsToSend = NetonUtils.CreatePayloadWithCommonParams();
			paramsToSend.Add("src", inviterPlayerUin);
			paramsToSend.Add("rival", inviteePlayerUin);
			paramsToSend.Add("auto_refuse", true);
			var request = new NetonMsgCancelFriendBattle(paramsToSend);
			NetonUtils.SendNetonMsg(request);
		}

		/// <summary>
		/// Handles the server's answer to a friend-battle confirmation. Every branch first closes
		/// the friend screen if it is open; a result of 0 reports the battle start to the SDK
		/// bridge and enters battle, while -111, -107 and -106 each show a different message box.
		/// Any other result does nothing.
		/// </summary>
		private void OnConfirmFriendBattlePushMsgReceived(object message)
		{
			NetonMsgConfirmFriendBattlePush pushMsg = (NetonMsgConfirmFriendBattlePush)message;
			int result = UIUtils.HandleConfirmFriendBattlePushMsg(pushMsg);
			if (result == 0)
			{
				if (UIFriend.IsActive)
				{
					UIFriend.Instance.Close();
				}

				// Reports the battle start with the rival uin taken from BattleProcess, before the
				// transition begins.
				SDKBridge.Instance.OnEventBattleBegin(BattleType.Friend, BattleProcess.Instance.RivalPlayer.Uin);

				UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);
			}
			else if (result == -111)
			{
				if (UIFriend.IsActive)
				{
					UIFriend.Instance.Close();
				}

				string title = MyLocalization.GetString("text_has_battle_goes_on_hint_title");
				string tips = MyLocalization.GetString("text_opponent_is_offline");
				UIMessageBox.Instance.ShowOnlyOK(title, tips, UIMessageBox.Btn_Sure);
			}
			else if (result == -107)
			{
				if (UIFriend.IsActive)
				{
					UIFriend.Instance.Close();
				}

				string title = MyLocalization.GetString("text_has_battle_goes_on_hint_title");
				string tips = MyLocalization.GetString("text_friendisbattle_des");
				UIMessageBox.Instance.ShowOnlyOK(title, tips, UIMessageBox.Btn_Sure);
			}
			else if (result == -106)
			{
				if (UIFriend.IsActive)
				{
					UIFriend.Instance.Close();
				}

				// The ongoing battle id comes from the push payload's "data" table and is captured
				// by the OK callback below.
				Hashtable payload = pushMsg.GetPayloadHashtable();
				Hashtable payloadData = Utils.LoadHashtable(payload, "data");
				string goesOnBattleId = Utils.LoadString(payloadData, "battle_id");

				string title = MyLocalization.GetString("text_has_battle_goes_on_hint_title");
				string tips = MyLocalization.GetString("text_has_battle_goes_on_hint");
				// The sync request is sent only when the player taps OK; closing the box any other
				// way sends nothing.
				UIMessageBox.Instance.ShowOnlyOK(title, tips, UIMessageBox.Btn_Sure, () => {
					Hashtable paramsToSend = NetonUtils.CreatePayloadWithCommonParams();
					paramsToSend.Add("battle_id", goesOnBattleId);
					var request = new NetonMsgSyncBattleStatus(paramsToSend);
					NetonUtils.SendNetonMsg(request, OnSyncBattleStatusResponse);
				});
			}
		}
		/// <summary>
		/// Handles the sync-battle-status reply. Result -100 shows a battle-over alert, any other
		/// negative value shows a red hint, and zero or above sets the sync-latest-battle flag and
		/// enters battle.
		/// </summary>
		private void OnSyncBattleStatusResponse(NetonTalk talk)
		{
			int result = UIUtils.LoadSyncBattleStatus(talk, true);
			if (result == -100)
			{
				//	对战结束
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, MyLocalization.GetString("text_battleover_des"), UIMessageBox.Btn_Sure);
			}
			else if (result < 0)
			{
				//	失败
				string tips = MyLocalization.GetString("text_start_friend_battle_failed");
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(tips, Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1, 300f, true);
			}
			else
			{
				//	成功
				BattleProcess.Instance.SetBattleFlag(BattleProcess.EnumBattleFlag.SyncLatestBattle);
				UIBattleTransition.Instance.EnterBattle(UIBattleTransition.PreloadGameState.Battle);
			}
		}
		/// <summary>
		/// Handles a cancellation that reaches the player's own side of an invite. It uses the same
		/// loader as OnCancelFriendBattlePushMsgReceived but passes the inviter nickname and the
		/// offline-reward flag to the friend screen, and does nothing if that screen is closed or
		/// the load fails.
		/// </summary>
		private void OnPassiveCancelFriendBattlePushMsgReceived(object message)
		{
			NetonMsgPassiveCancelFriendBattlePush pushMsg = (NetonMsgPassiveCancelFriendBattlePush)message;
			string battleId;
			int inviterPlayerUin;
			string inviterPlayerNickname;
			int inviteePlayerUin;
			bool hasOfflineReward;
			int result = UIUtils.LoadCancelFriendBattlePushMsg(pushMsg, out battleId, out inviterPlayerUin, out inviterPlayerNickname, out inviteePlayerUin, out hasOfflineReward);
			if (result == 0)
			{
				if (UIFriend.IsActive)
				{
					UIFriend.Instance.HandleFriendBattleCanceledBy(inviterPlayerNickname, hasOfflineReward);
				}
			}
		}
		/// <summary>
		/// Handles a cancellation by the inviter: on a load result of 0 the open invitation notice
		/// is told which battle id was cancelled. With the notice closed, the push is ignored.
		/// </summary>
		private void OnCancelFriendBattlePushMsgReceived(object message)
		{
			NetonMsgCancelFriendBattlePush pushMsg = (NetonMsgCancelFriendBattlePush)message;
			string battleId;
			int inviterPlayerUin;
			string inviterPlayerNickname;
			int inviteePlayerUin;
			bool hasOfflineReward;
			int result = UIUtils.LoadCancelFriendBattlePushMsg(pushMsg, out battleId, out inviterPlayerUin, out inviterPlayerNickname, out inviteePlayerUin, out hasOfflineReward);
			if (result == 0)
			{
				if (UINotifyBattle.IsActive)
				{
					UINotifyBattle.Instance.HandleBattleCanceledByInviter(battleId);
				}
			}
		}
		/// <summary>
		/// All handling of this push, including any red-dot updates, happens inside
		/// UIUtils.ConvertMessageDotPush.
		/// </summary>
		private void OnMessageDotPushMsgReceived(object message)
		{
			NetonMsgMessageDotPush pushMsg = (NetonMsgMessageDotPush)message;
			UIUtils.ConvertMessageDotPush(pushMsg);
		}
		/// <summary>
		/// Applies the gem purchase through UIUtils, then reports the product order id from the
		/// payload's "data" table to the SDK bridge. The conversion runs first, so the bridge is
		/// notified after the purchase has been applied.
		/// </summary>
		private void OnBuyGemPushMsgReceived(object message)
		{
			NetonMsgBuyGemPush pushMsg = (NetonMsgBuyGemPush)message;
			UIUtils.ConvertBuyGemPush(pushMsg);
			{
				Hashtable payload = pushMsg.GetPayloadHashtable();
				Hashtable payloadData = Utils.LoadHashtable(payload, "data");
				string productOrderId = Utils.LoadString(payloadData, "product_order_id");
				SDKBridge.Instance.OnPayReceived(productOrderId);
			}
		}

		/// <summary>
		/// Binds each push type to its handler on NetonClient. Each type registered here has a
		/// matching removal in UnRegisterServerPushCallback, which must be kept in step.
		/// </summary>
		public void RegisterServerPushCallback()
		{
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgMatchPush), new NetonClient.OnMessageDelegate(OnMatchPushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgBattlePush), new NetonClient.OnMessageDelegate(OnBattlePushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgBattleTimeoutPush), new NetonClient.OnMessageDelegate(OnBattleTimeoutPushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgInvateFriendBattlePush), new NetonClient.OnMessageDelegate(OnInviteFriendBattlePushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgConfirmFriendBattlePush), new NetonClient.OnMessageDelegate(OnConfirmFriendBattlePushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgCancelFriendBattlePush), new NetonClient.OnMessageDelegate(OnCancelFriendBattlePushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgPassiveCancelFriendBattlePush), new NetonClient.OnMessageDelegate(OnPassiveCancelFriendBattlePushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgMessageDotPush), new NetonClient.OnMessageDelegate(OnMessageDotPushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgBuyGemPush), new NetonClient.OnMessageDelegate(OnBuyGemPushMsgReceived));

			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgJoinGuildPush), new NetonClient.OnMessageDelegate(OnJoinGuildPushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgGuildChatPush), new NetonClient.OnMessageDelegate(OnGuildChatPushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgLeagueSettlement), new NetonClient.OnMessageDelegate(OnLeagueSettlementPushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgUserInfoChangedPush), new NetonClient.OnMessageDelegate(OnUserInfoChangedPushMsgReceived));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgChatInBattlePush), new NetonClient.OnMessageDelegate(OnChatOnBattlePushMsgReceived));

			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgGiftPackageForLeagueLevelChangePush), new NetonClient.OnMessageDelegate(OnGiftPackageForLeagueLevelChangePush));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgGiftPackageBoughtSuccessPush), new NetonClient.OnMessageDelegate(OnBuyGiftPackageSuccessPush));
			NetonClient.Instance.RegisterToNotification(typeof(NetonMsgMainQuestPush), new NetonClient.OnMessageDelegate(OnMainQuestPush));
		}
		
		/// <summary>
		/// The delegates are built from the same instance methods on the same object, so under C#
		/// delegate equality they compare equal to the ones passed at registration.
		/// </summary>
		public void UnRegisterServerPushCallback()
		{
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgMatchPush), new NetonClient.OnMessageDelegate(OnMatchPushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgBattlePush), new NetonClient.OnMessageDelegate(OnBattlePushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgBattleTimeoutPush), new NetonClient.OnMessageDelegate(OnBattleTimeoutPushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgInvateFriendBattlePush), new NetonClient.OnMessageDelegate(OnInviteFriendBattlePushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgConfirmFriendBattlePush), new NetonClient.OnMessageDelegate(OnConfirmFriendBattlePushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgCancelFriendBattlePush), new NetonClient.OnMessageDelegate(OnCancelFriendBattlePushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgPassiveCancelFriendBattlePush), new NetonClient.OnMessageDelegate(OnPassiveCancelFriendBattlePushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgMessageDotPush), new NetonClient.OnMessageDelegate(OnMessageDotPushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgBuyGemPush), new NetonClient.OnMessageDelegate(OnBuyGemPushMsgReceived));

			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgJoinGuildPush), new NetonClient.OnMessageDelegate(OnJoinGuildPushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgGuildChatPush), new NetonClient.OnMessageDelegate(OnGuildChatPushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgLeagueSettlement), new NetonClient.OnMessageDelegate(OnLeagueSettlementPushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgUserInfoChangedPush), new NetonClient.OnMessageDelegate(OnUserInfoChangedPushMsgReceived));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgChatInBattlePush), new NetonClient.OnMessageDelegate(OnChatOnBattlePushMsgReceived));

			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgGiftPackageForLeagueLevelChangePush), new NetonClient.OnMessageDelegate(OnGiftPackageForLeagueLevelChangePush));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgGiftPackageBoughtSuccessPush), new NetonClient.OnMessageDelegate(OnBuyGiftPackageSuccessPush));
			NetonClient.Instance.UnRegisterFromNotification(typeof(NetonMsgMainQuestPush), new NetonClient.OnMessageDelegate(OnMainQuestPush));
		}

		/// <summary>
		/// Applies the "user_info_changed" table from the push to the local player. The push is
		/// ignored when there is no local player or the table is absent.
		/// </summary>
		public void OnUserInfoChangedPushMsgReceived(object message)
		{
			NetonMsgUserInfoChangedPush pushMsg = (NetonMsgUserInfoChangedPush)message;
			Hashtable payload = pushMsg.GetPayloadHashtable();
			Hashtable payloadData = Utils.LoadHashtable(payload, "data");
			if (ShareData.Instance.LocalPlayer != null)
			{
				Hashtable userInfoChangedHt = Utils.LoadHashtable(payloadData, "user_info_changed");
				if (userInfoChangedHt != null)
				{
					ShareData.Instance.LocalPlayer.LoadUserInfoChanged(userInfoChangedHt);
				}
			}
		}

		/// <summary>
		/// Loads league and season reward info, applies any user info changes, then decides how to
		/// surface the season reward: a red dot while the player is busy, the reward dialog when
		/// the town HUD is ready and idle.
		/// </summary>
		public void OnLeagueSettlementPushMsgReceived(object message)
		{
			NetonMsgLeagueSettlement pushMsg = (NetonMsgLeagueSettlement)message;
			Hashtable payload = pushMsg.GetPayloadHashtable();
			Hashtable payloadData = Utils.LoadHashtable(payload, "data");
			if (ShareData.Instance.LocalPlayer != null)
			{
				ShareData.Instance.LocalPlayer.LoadLeagueInfo(payloadData);
				ShareData.Instance.LocalPlayer.LoadSeasonRewardInfo(payloadData);
				Hashtable userInfoChangedHt = Utils.LoadHashtable(payloadData, "user_info_changed");
				if (userInfoChangedHt != null)
				{
					ShareData.Instance.LocalPlayer.LoadUserInfoChanged(userInfoChangedHt);
				}
				// Busy means in battle, the current UI node is not the town HUD, any dialog is
				// open, or a topmost UI is active. In that case the dialog is not opened; the dot
				// is only lit when the reward status is 1 and the HUD exists.
				if (GameStateMachine.Instance.Current is BattleState || !(UIMgr.Instance.GetUI(UIMgr.Instance.CurrentNode) is UITownHud) || UIDialogManager.Instance.GetOpennedDialogs().Length > 0 || UIMgr.Instance.HasUIToppestUIActive())
				{
					if(ShareData.Instance.LocalPlayer.SeasonRewardStatus == 1 && UITownHud.Instance != null)
					{
						UITownHud.Instance.gameobjectLeagueSettlementRewardDot.SetActive(true);
					}
					return;
				}
				// Without a town HUD there is nowhere to show either the dot or the dialog, so the
				// push ends here after the data updates above.
				if (UITownHud.Instance == null)
				{
					return ;
				}
				// If the camera still needs zooming in or the HUD is hidden, the dot is lit
				// instead of opening the dialog, even when the reward status is not 1.
				if (UITownHud.Instance.NeedZoomInCamera || !UITownHud.Instance.gameObject.activeInHierarchy)
				{
					UITownHud.Instance.gameobjectLeagueSettlementRewardDot.SetActive(true);
					return;
				}
				// The dialog opens only when reward info was loaded and the status is 1, with true
				// as its single argument.
				if (ShareData.Instance.LocalPlayer.SeasonRewardInfo != null && ShareData.Instance.LocalPlayer.SeasonRewardStatus == 1)
				{
					UIDialogManager.Instance.OpenDialog("UILeagueChestReward", true, null, new object[]{true});
				}
			}
		}

		/// <summary>
		/// Applies a guild membership push. A "guild_info" entry loads the new guild and closes
		/// guild preview dialogs and any message box. A "subtype" entry shows a join or kick hint,
		/// and a kick also clears guild and chat data. The enter/exit event fires at the end in
		/// every case.
		/// </summary>
		public void OnJoinGuildPushMsgReceived(object message)
		{
			NetonMsgJoinGuildPush pushMsg = (NetonMsgJoinGuildPush)message;
			Hashtable payload = pushMsg.GetPayloadHashtable();
			Hashtable payloadData = Utils.LoadHashtable(payload, "data");
			if (payloadData.Contains("guild_info"))
			{
				ShareData.Instance.LocalPlayer.MyGuild.LoadBaseInfo(payloadData);
				UIDialogManager.Instance.CloseDialog("UIGuildPreview", false);
				UIDialogManager.Instance.CloseDialog("UIPersonGuildInfo", false);
				if (UIMessageBox.Instance.gameObject.activeSelf)
				{
					UIMessageBox.Instance.OnButtonCloseClick();
				}
			}
			if (payloadData.Contains("subtype"))
			{
				string subType = Utils.LoadString(payloadData, "subtype");
				// Both checks are substring matches and "apply" is tested first, so a subtype
				// containing both words takes the join branch.
				if (subType.Contains("apply"))
				{
					// The guild name is read after LoadBaseInfo above, so when the same push
					// carried "guild_info" the hint shows the newly joined guild.
					string guildApplyOKText = string.Format(MyLocalization.GetString("text_mailbox_guildjoin_ok"), ShareData.Instance.LocalPlayer.MyGuild.guildName);
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(guildApplyOKText, Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1, 300f, true);
				}
				else if (subType.Contains("remove"))
				{
					string removeText = MyLocalization.GetString("text_guild_kick");
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(removeText, Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1, 300f, true);
					if (ShareData.Instance.LocalPlayer != null)
					{
						ShareData.Instance.LocalPlayer.MyGuild.Clear();
						ShareData.Instance.LocalPlayer.MyChat.ClearGuildChat();
						if (UIGuild.IsActive())
						{
							UIGuild.Instance.OnCloseButtonClick();
						}
						// The member-type listener gets null after a kick, since the cleared guild
						// leaves no member type to report.
						if (ShareData.Instance.LocalPlayer.OnGuildMemberTypeChanged != null)
						{
							ShareData.Instance.LocalPlayer.OnGuildMemberTypeChanged(null);
						}
					}
				}
			}
			// Raised whichever branches ran, so listeners refresh after joins, kicks and pushes
			// that carry neither key.
			if (ShareData.Instance.LocalPlayer != null && ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange != null)
			{
				ShareData.Instance.LocalPlayer.OnGuildMemberEnterOrExitGuildChange();
			}
		}
		/// <summary>
		/// Forwards the raw message to the local player's chat model, which does its own parsing.
		/// </summary>
		private void OnGuildChatPushMsgReceived(object message)
		{
			ShareData.Instance.LocalPlayer.MyChat.GuildChatPushCallback(message);
		}

		/// <summary>
		/// Both gift package pushes are forwarded unparsed to PackageData, which owns their
		/// handling.
		/// </summary>
		private void OnGiftPackageForLeagueLevelChangePush(object message)
		{
			PackageData.Instance.OnGiftPackageForLeagueLevelChangePush(message);
		}
		private void OnBuyGiftPackageSuccessPush(object message)
		{
			PackageData.Instance.OnBuyGiftPackageSuccessPush(message);
		}
		/// <summary>
		/// Uses as instead of a cast, so a message of another type is ignored rather than throwing.
		/// The "main_mission" table is parsed into a MainQuestItem that replaces the current quest,
		/// and listeners are then notified.
		/// </summary>
		private void OnMainQuestPush(object message)
		{
			var msg = message as NetonMsgMainQuestPush;
			if (msg != null)
			{
				Hashtable payload = msg.GetPayloadHashtable();
				Hashtable payloadData = Utils.LoadHashtable(payload, "data");
				Hashtable mainMissionData = Utils.LoadHashtable(payloadData, "main_mission");
				MainQuestItem mainQuest = MainQuestItem.Parse(mainMissionData);
				ShareData.Instance.LocalPlayer.MainQuestDataCrtl.CurrentQuest = mainQuest;
				if (ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged != null)
				{
					ShareData.Instance.LocalPlayer.OnMainQuestStatusChanged();
				}
			}

		}
	}
}
