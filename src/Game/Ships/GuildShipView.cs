/*
 * Guild ship view that greys out the ship while its model is locked. For the local player's ship,
 * it also floats an icon telling whether the player level already meets the unlock level. On
 * spawn, both cached flags are set opposite to the current state and HandleStatusChanged is
 * registered with TimeMgr, so the first run applies the look and the icon and later runs change
 * them only when the state flips. Despawning removes the timer and the icon. Selecting the ship
 * opens the lock, guild or other-player guild dialogs, chosen by lock state and ownership.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.Ships
{
	public class GuildShipView:ShipView
	{
		/// <summary>
		/// The lock state last applied to the ship's look; compared against the model in
		/// HandleStatusChanged.
		/// </summary>
		private bool mLockStatus;
		/// <summary>
		/// The unlock check last used for the icon; the icon is only changed when the freshly
		/// computed value differs.
		/// </summary>
		private bool mCouldBeUnlock;

		/// <summary>
		/// Created lazily under the ship's name01 child by ShowShipStatus.
		/// </summary>
		private UIShipStatusIcon mShipStatusIcon;

		// 公会船 前置公会信息
		private UIGuildShipStatusIcon mGuildShipStatusIcon;

		public override GameObject SpawnShipGameObject ()
		{
			// 加载
			GameObject shipGameObject = base.SpawnShipGameObject ();	
			
			GuildShipModel shipModel = ShipModel as GuildShipModel;
			// Set opposite to the model so that the first HandleStatusChanged sees a change and
			// applies the grey or normal look.
			mLockStatus = !shipModel.IsLock;
			// Also inverted, so a locked ship gets its icon on the first run; for an unlocked ship
			// the old value stays and the icon is hidden anyway.
			if (shipModel.IsLock)
				mCouldBeUnlock = !(ShareData.Instance.LocalPlayer.Level >= shipModel.Protype.RequirePlayerlevel);

			// 状态icon
			HandleStatusChanged ();
			
			// Stays registered until DespawnShipGameObject or StopShowAllFloatSigns removes it.
			TimeMgr.Instance.AddTimer (HandleStatusChanged);
			
			return shipGameObject;
		}
		
		public override void DespawnShipGameObject ()
		{
			// The timer is removed first so HandleStatusChanged stops running; TimeMgr.Instance is
			// null-checked because it may be gone at this point.
			if (TimeMgr.Instance != null)
				TimeMgr.Instance.RemoveTimer (HandleStatusChanged);

			HideShipStatus ();
			
			base.DespawnShipGameObject ();
		}
		
		/// <summary>
		/// Locked: the owner gets the UIGuildShipLock dialog with this model, and anyone else gets
		/// a red hint. Unlocked: the owner opens UIGuildMain without a guild or, with one, requests
		/// guild info, then chat history, then pushes UIGuild. For another player's ship, the guild
		/// is fetched by its id and shown if found, or a hint says that player has none.
		/// </summary>
		public override void OnShipSelected ()
		{
			PlayShipSelectedSFX ();

			GuildShipModel guildShipModel = ShipModel as GuildShipModel;

			if (guildShipModel.IsLock) {
				// 公会船未解锁

				// 玩家拥有
				if (ShipModel.OwnedByLocalPlayer) {
					UIDialogManager.Instance.OpenDialog ("UIGuildShipLock", true, null, guildShipModel);
				} else {
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_other_player_guild_ship_is_locked", true), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f);
				}
			} else {
				// 玩家拥有
				if (ShipModel.OwnedByLocalPlayer) {
					string guildId = ShareData.Instance.LocalPlayer.MyGuild.GuildId; 
					// 打开公会系统
					if (string.IsNullOrEmpty (guildId)) {
						UIDialogManager.Instance.OpenDialog ("UIGuildMain", true);
					} else {
						GuildUtils.RequesetGuildInfo (ShareData.Instance.LocalPlayer.MyGuild.GuildId, CallbackGuildInfoResponse);
					}
				} else {// 展示其他玩家公会 没有公会 不能打开
					if (!string.IsNullOrEmpty (guildShipModel.GuildId)) {
						GuildUtils.RequestGuild (guildShipModel.GuildId, guild => {
							if (guild != null) {
								UIDialogManager.Instance.OpenDialog ("UIPersonGuildInfo", true, null, guild);
							}
						});
					} else {
						UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString ("text_other_player_has_no_guild", true), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f);

					}
				}
			}
		}

		// 获取公会信息响应
		private void CallbackGuildInfoResponse ()
		{
			// Chat history is only fetched if the player still has a guild when the response
			// arrives.
			if (!string.IsNullOrEmpty (ShareData.Instance.LocalPlayer.MyGuild.GuildId)) {
				ShareData.Instance.LocalPlayer.MyChat.RequestGuildChatHistory (OnRequestGuildChatHistorySucceed);
			}
		}

		private void OnRequestGuildChatHistorySucceed ()
		{
			UIMgr.Instance.Push ("UIGuild", null, false, null);
		}
		
		
		public void HandleStatusChanged ()
		{
			GuildShipModel guildShipModel = ShipModel as GuildShipModel;
			// The lock flag and the ship's lock look are kept in step with the model here; the
			// icon refresh runs on every tick no matter what.
			if (mLockStatus != guildShipModel.IsLock) {
				mLockStatus = guildShipModel.IsLock;
				UpdateLockStatus ();
			}
			UpdateShipStatusIcon ();
		}
		
		/// <summary>
		/// Greys or restores the whole ship and hides or shows its body/effect01 child when that
		/// child exists.
		/// </summary>
		private void UpdateLockStatus ()
		{
			GuildShipModel guildShipModel = ShipModel as GuildShipModel;
			if (guildShipModel.IsLock) {
				GreyMaterial.GreyGameObject (ShipGameObject, true);
				Transform effect01 = ShipGameObject.transform.Find ("body/effect01");
				if (effect01 != null)
					effect01.gameObject.SetActive (false);
			} else {
				GreyMaterial.NormalizeGameObject (ShipGameObject, true);
				Transform effect01 = ShipGameObject.transform.Find ("body/effect01");
				if (effect01 != null)
					effect01.gameObject.SetActive (true);
			}
		}
		
		private void UpdateShipStatusIcon ()
		{
			if (!ShipModel.OwnedByLocalPlayer)
				return;
			GuildShipModel guildShipModel = ShipModel as GuildShipModel;
			if (guildShipModel.IsLock) {
				// True once the player level reaches the requirement: level 25 against 25 gives
				// true (WaitForUnlock), and level 20 gives false (UnableUnlock).
				bool couldBeUnlock = !(ShareData.Instance.LocalPlayer.Level < guildShipModel.Protype.RequirePlayerlevel);
				if (mCouldBeUnlock != couldBeUnlock) {
					if (couldBeUnlock) {
						ShowShipStatus (UIShipStatusIcon.EnumShipStatus.WaitForUnlock);
					} else {
						ShowShipStatus (UIShipStatusIcon.EnumShipStatus.UnableUnlock);
					}
					mCouldBeUnlock = couldBeUnlock;
				}
				
			} else {
				// An unlocked ship shows no status icon.
				HideShipStatus ();
			}
		}
		
		public void ShowShipStatus (UIShipStatusIcon.EnumShipStatus status)
		{
			if (mShipStatusIcon == null) {
				Transform container = ShipGameObject.transform.Find ("name01");
				mShipStatusIcon = UIShipStatusIcon.CreateShipStatusIcon (container, ShipComponent);
			}
			
			mShipStatusIcon.ShipStatus = status;
		}

		public void HideShipStatus ()
		{
			if (mShipStatusIcon != null) {
				Destroy (mShipStatusIcon.gameObject);
				mShipStatusIcon = null;
			}
		}

		#region 暂时屏蔽与恢复此船的浮动标志
		public void StopShowAllFloatSigns ()
		{
			// Flipping the flag makes the next HandleStatusChanged, as run by
			// ResumeShowAllFloatSigns, see a change and show again the icon hidden here.
			mCouldBeUnlock = !mCouldBeUnlock;
			HideShipStatus ();
			TimeMgr.Instance.RemoveTimer (HandleStatusChanged);
		}

		public void ResumeShowAllFloatSigns ()
		{
			HandleStatusChanged ();
			TimeMgr.Instance.AddTimer (HandleStatusChanged);
		}
		#endregion 

		#region 公会前置图标详情
		public void HideGuildShipStatusIconInfo ()
		{
			if (mGuildShipStatusIcon != null) {
				// At once, while the ship still has its model, so that the icon's OnDisable
				// unsubscribes from its owner's guild events.
				DestroyImmediate (mGuildShipStatusIcon.gameObject);
				mGuildShipStatusIcon = null;
			}
		}

		/// <summary>
		/// Only an unlocked guild ship that has no guild icon yet gets one, placed under its name01
		/// child.
		/// </summary>
		public void CreatGuildStatusIconInfo ()
		{
			GuildShipModel guildShipModel = ShipModel as GuildShipModel;
			if (guildShipModel != null && !guildShipModel.IsLock && mGuildShipStatusIcon == null) {
				Transform container = ShipGameObject.transform.Find ("name01");
				mGuildShipStatusIcon = UIGuildShipStatusIcon.CreateGuildShipStatusIcon (container, ShipComponent);
			}
		}

		/// <summary>
		/// Reuses and refreshes an existing icon, or creates one when none exists.
		/// </summary>
		public void ShowGuildShipStatusIcon ()
		{
			if (mGuildShipStatusIcon != null) {
				mGuildShipStatusIcon.gameObject.SetActive (true);
				mGuildShipStatusIcon.RefreshIconInfo ();
			} else
				CreatGuildStatusIconInfo ();
		}
		#endregion
	}
}
