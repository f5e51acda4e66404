/*
 * Turns a guild membership event into a typed notification with a localized message. The
 * three-argument constructor handles accept or refuse replies built locally. Load reads the event
 * name and the acting officer from a server table and then formats the text. Each event string
 * maps to one NotifyType and one localization key, whose placeholders receive the member and
 * officer names.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Localization;
namespace Telnenex.SailCraft.Game.GuildChat 
{
	using Utils = Telnenex.SailCraft.Utils.Utils;
	public class GuildChatNotification : GuildChatBase 
	{
		public string notifyContent;
		public string powerPlayerName;
		public int powerPlayerUin;
		/// <summary>
		/// Stays Remove when no known event string matches, and notifyContent then stays null.
		/// </summary>
		public NotifyType notifyType=NotifyType.Remove;
		
		public GuildChatNotification ()
			:base()
		{
			
		}
		
		/// <summary>
		/// Only "agree" and "refuse" set a type and text; any other value keeps the defaults but
		/// still marks the entry as a notification.
		/// </summary>
		public GuildChatNotification (string text,string userName,string powerPlayerName):base()
		{
			if(string.Equals("agree", text))
			{
				this.notifyType = NotifyType.Join;
				this.notifyContent = string.Format(MyLocalization.GetString("text_remind_accepted", true),powerPlayerName,userName);
			}
			else if(string.Equals("refuse", text))
			{
				this.notifyType =NotifyType.Quit;
				this.notifyContent = string.Format(MyLocalization.GetString("text_remind_rejected", true),powerPlayerName,userName);
			}
			this.mGuildChatType = GuildChatType.Notification;
		}
		
		public override void Load(Hashtable hashtable)
		{
			base.Load(hashtable);
			// The officer name and uin are read before LoadContentText because several formatted
			// messages use powerPlayerName.
			string notifyTypeStr = Utils.LoadString( hashtable, "notifytype");
			this.powerPlayerName = Utils.LoadString(hashtable, "master_user_name");
			this.powerPlayerUin = Utils.LoadInt(hashtable, "master_uin");
			this.mGuildChatType = GuildChatType.Notification;
			SetDataType((int)mGuildChatType);
			LoadContentText(notifyTypeStr);
		}
		/// <summary>
		/// Argument order differs per key: the kicked, promoted and demoted texts take the member
		/// and then the officer, while the joined and left texts take only the member name.
		/// </summary>
		private void LoadContentText(string notifyTypeStr)
		{
			if(string.Equals("remove", notifyTypeStr))
			{
				this.notifyType = NotifyType.Remove;
				this.notifyContent = string.Format(MyLocalization.GetString("text_remind_kicked", true),userName,powerPlayerName);
			}
			else if(string.Equals("join", notifyTypeStr))
			{
				this.notifyType = NotifyType.Join;
				this.notifyContent = string.Format(MyLocalization.GetString("text_remind_joined", true),userName);
			}else if(string.Equals("promotion", notifyTypeStr)){
				this.notifyType = NotifyType.Promotion;	
				this.notifyContent = string.Format(MyLocalization.GetString("text_remind_promoted", true),userName,powerPlayerName);
			}
			else if(string.Equals("demotion", notifyTypeStr))
			{
				this.notifyType=NotifyType.Demotion;	
				this.notifyContent=string.Format(MyLocalization.GetString("text_remind_demoted", true),userName,powerPlayerName);
			}
			else if(string.Equals("quit", notifyTypeStr)){
				this.notifyType=NotifyType.Quit;	
				this.notifyContent=string.Format(MyLocalization.GetString("text_remind_left", true),userName);
			}else if("agree_apply".Equals(notifyTypeStr))
			{
				notifyType = NotifyType.AgreeApply;
				ApplyProcessMsg(NotifyType.AgreeApply);
			}else if("refuse_apply".Equals(notifyTypeStr))
			{
				notifyType = NotifyType.RefuseApply;
				ApplyProcessMsg(NotifyType.RefuseApply);
			}

		}

		/// <summary>
		/// Branches on the notifyType field, not on its argument, so the caller sets the field
		/// first; the accepted and rejected texts take the officer name before the member name.
		/// </summary>
		private void ApplyProcessMsg(NotifyType currentNotifyType)
		{
			if (notifyType == NotifyType.AgreeApply)
			{
				this.notifyType = NotifyType.AgreeApply;
				this.notifyContent = string.Format(MyLocalization.GetString("text_remind_accepted", true),powerPlayerName,userName);
			}else if(notifyType == NotifyType.RefuseApply){
				this.notifyType = NotifyType.RefuseApply;
				this.notifyContent = string.Format(MyLocalization.GetString("text_remind_rejected", true),powerPlayerName,userName);
			}
			mGuildChatType = GuildChatType.Notification;
		}
}

}
