/*
 * Shows a request to join the guild in the chat list, with buttons to view the applicant, accept
 * or refuse. SetData must store a GuildChatRequestJoin first, because every handler reads the
 * applicant's uin and name from it. Accepting or refusing goes to the server only when
 * GuildUtils.IsNotNormalMemberInMyGuild passes for the local player. Otherwise the player sees an
 * alert.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.ShipModels;

namespace Telnenex.SailCraft.Game.GuildChat
{
	public class UIGuildChatRequestJoinCtrl : UIGuildChatPrefabBaseCtrl {

		public UILabel labelPlayerName;

		public UILabel labelTitle;
		public UILabel labelConent;
		public UISprite spriteViewPlayerInfo;

		private GuildChatRequestJoin mGuildChatRequestJoin;

		private PlayerModel LocalPlayer { get { return ShareData.Instance.LocalPlayer;}}

		public override void SetData(UI.InfiniteListDataBase guildChatBase){
			GuildChatRequestJoin guildChatRequestJoin = guildChatBase as GuildChatRequestJoin;
			
			if(guildChatRequestJoin == null){
				return;
			}
			
			mGuildChatRequestJoin = guildChatRequestJoin;
			
			SetDataType(5);
			
			Refresh();
		}
		
		public override void GetTimestamp ()
		{
			timestamp = mGuildChatRequestJoin.timestamp;
		}
		
		public void Refresh () {
		
			GetTimestamp();
			
			labelPlayerName.text = mGuildChatRequestJoin.userName;

			labelConent.text = mGuildChatRequestJoin.requestString;
			labelTitle.text = MyLocalization.GetString("text_approve_request", true);
		}

		/// <summary>
		/// Closes the donation item popup first. Then it opens the applicant's personal menu beside
		/// the view-info sprite, shifted 420 units left, with its right edge as the pivot.
		/// </summary>
		public void OnButtonPlayerInfoClick(){
			UIPopDonationShipItemInfo.Instance.Close();

			UIPopMenu_Personal.PopMenuHaveTitle (mGuildChatRequestJoin.uin,
			                                     mGuildChatRequestJoin.userName, 
			                                     PopMenuPersonalButton.Info, 
			                                     spriteViewPlayerInfo.transform.position, 
			                                     new Vector3(-420f,0f,0f), 
			                                     RelativePivot.Right);
		}
		
		public void OnButtonRefuseClick(){
			// The refusal is sent with the applicant's uin, the local player's guild id and no
			// callback.
			if(GuildUtils.IsNotNormalMemberInMyGuild()){
				GuildUtils.RefuseEnterGuildToSever(mGuildChatRequestJoin.uin,LocalPlayer.MyGuild.GuildId,null);
			}else{
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, MyLocalization.GetString("text_Invitation_limit", true), UIMessageBox.Btn_Sure,null,null);
			}
		}

		public void OnButtonAcceptClick(){
			if(GuildUtils.IsNotNormalMemberInMyGuild()){
				LoggerSingleton<AppLogger>.Info("UIInboxGuildInvitationItemControl.OnButtonJoinGuildClick");
				// Unlike refusing, accepting also passes the request item itself along with the
				// uin and guild id.
				GuildUtils.AgreeEnterGuildToSever(mGuildChatRequestJoin.uin,LocalPlayer.MyGuild.GuildId,mGuildChatRequestJoin,null);
			}else{
				UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, MyLocalization.GetString("text_Invitation_limit", true), UIMessageBox.Btn_Sure,null,null);
			}
		}
	}
}
