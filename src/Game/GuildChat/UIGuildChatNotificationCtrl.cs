/*
 * Shows a guild event notice in the guild chat list. SetData first accepts a
 * GuildChatNotification, and Refresh then colors the notice text by event kind.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.GuildChat
{
	public class UIGuildChatNotificationCtrl : UIGuildChatPrefabBaseCtrl {

		public UILabel labelContent;

		private GuildChatNotification mGuildChatNotification;
	
		public override void SetData(UI.InfiniteListDataBase guildChatBase){

			GuildChatNotification guildChatNotification = guildChatBase as GuildChatNotification;

			if(guildChatNotification == null){
				return;
			}

			mGuildChatNotification = guildChatNotification;

			SetDataType(2);

			Refresh();
		}
		
		/// <summary>
		/// Reads the stored notification, so it is only valid after SetData has accepted one.
		/// </summary>
		public override void GetTimestamp ()
		{
			timestamp = mGuildChatNotification.timestamp;
		}
		
		public void Refresh(){

			GetTimestamp();
			
			// Removals, demotions, quits and refused applications turn the text red. Joins,
			// promotions and accepted applications turn it green. Any other kind keeps whatever
			// color the label already had.
			switch(mGuildChatNotification.notifyType){
				case NotifyType.Remove:
					labelContent.color = ColorUtils.red;
					break;
				case NotifyType.Join:
					labelContent.color = ColorUtils.green;
					break;
				case NotifyType.Promotion:
					labelContent.color = ColorUtils.green;
					break;
				case NotifyType.Demotion:
					labelContent.color = ColorUtils.red;
					break;
				case NotifyType.Quit:
					labelContent.color = ColorUtils.red;
					break;
				case NotifyType.AgreeApply:
					labelContent.color = ColorUtils.green;
					break;
				case NotifyType.RefuseApply:
					labelContent.color = ColorUtils.red;
					break;
				default:
					break;
			}

			labelContent.text = mGuildChatNotification.notifyContent;
					
		}
	}
}
