/*
 * Shows one player's chat message in the guild chat list. SetData keeps the item only if it is a
 * GuildChatContent. Refresh then copies the message's timestamp, sender name, guild rank and text
 * into the labels and sizes the background to fit the text.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.GuildChat
{
	public class UIGuildChatContentCtrl : UIGuildChatPrefabBaseCtrl {
	
		public UISprite spriteBackground;

		public UILabel labelPlayerName;

		public UILabel labelContent;

		public UILabel labelGuildPosition;

		public GuildChatBase GuildChatBase;
	
		private GuildChatContent mGuildChatContent;
	
		public GuildChatContent GuildChatContent{
			get{ return mGuildChatContent; }
		}
	
		public override void GetTimestamp ()
		{
			timestamp = mGuildChatContent.timestamp;
		}
		
		public override void SetData(UI.InfiniteListDataBase guildChatBase){
			this.GuildChatBase = (GuildChatBase)guildChatBase;

			GuildChatContent guildChatContent = guildChatBase as GuildChatContent;

			if(guildChatContent == null){
				return;
			}

			mGuildChatContent = guildChatContent;

			SetDataType(1);

			Refresh();
		}
	
		public void Refresh(){
	
			GetTimestamp();

			// If the message's uin matches the local player's, the name label shows the localized
			// "you" string in green. Other senders get their own name in a pale gold color, whose
			// red channel is 254/255 ≈ 0.996.
			if(ISSelfOrNot(mGuildChatContent.uin)){
				labelPlayerName.text = MyLocalization.GetString("text_chat_you", true);
				labelPlayerName.color = ColorUtils.green;
				spriteBackground.spriteName = "bg_chat_item";
			}else{
				labelPlayerName.text = mGuildChatContent.userName;
				labelPlayerName.color = new Color(254.0f / 255.0f, 231.0f / 255.0f, 175.0f / 255.0f, 1.0f);
				spriteBackground.spriteName = "bg_chat_item";
			}

			labelGuildPosition.text = GuildUtils.GetGuildMemberStrPosition(mGuildChatContent.guildPositionType);
			labelGuildPosition.color = new Color(180.0f / 255.0f, 218.0f / 255.0f, 245.0f / 255.0f, 1.0f);
			labelContent.text = mGuildChatContent.content;

			SetBackGroundHeight();
		}
		
		private bool ISSelfOrNot(int uin){
			if(ShareData.Instance.LocalPlayer.Uin == uin){
				return true;
			}else{
				return false;
			}
		}
	
		public void SetBackGroundHeight(){
			// This runs last in Refresh, so it reads the label height after the new text is set. A
			// label 40 units tall gives a background 130 units tall.
			spriteBackground.height = labelContent.height + 90;
		}
	}
}
