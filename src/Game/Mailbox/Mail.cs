/*
 * Base record for an inbox mail read from a server hashtable, with a factory that builds the
 * matching subclass from the feed_type field.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Mailbox
{
	public class Mail
	{
		public string id;
		public MailInboxType type;
		public long sendTimeStamp; // timestamp of sending
		public String mailSource;
		
		public Mail ()
		{

		}
		
		public virtual void Load(Hashtable tb)
		{
			id = tb.LoadString("id");
			type = (MailInboxType)tb.LoadInt ("feed_type");
			sendTimeStamp = tb.LoadInt ("timestamp");
			mailSource = tb.LoadString("mail_source");
		}
		
		/// <summary>
		/// Notification, GuildInvitation and Reward each map to their own subclass, whose Load runs
		/// through the virtual method; any other feed_type returns null, and LoadInboxInfo skips
		/// such entries.
		/// </summary>
		public static Mail Parse(Hashtable hashtable)
		{
			Mail result = null;
			int feedType = hashtable.LoadInt ("feed_type");
			switch ((MailInboxType)feedType) {
			case MailInboxType.Notification:
				MailNotification mailNotification = new MailNotification();
				mailNotification.Load(hashtable);
				result = mailNotification;
				break;
			case MailInboxType.GuildInvitation:
				MailGuildInvitation mailGuildInvitation = new MailGuildInvitation();
				mailGuildInvitation.Load(hashtable);
				result = mailGuildInvitation;
				break;
			case MailInboxType.Reward:
				MailReward mailReward = new MailReward();
				mailReward.Load(hashtable);
				result = mailReward;
				break;
			default:
				break;
			}
			
			return result;
		}
	}
}
