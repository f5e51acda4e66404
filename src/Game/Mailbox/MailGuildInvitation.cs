/*
 * Holds a guild invitation kept in the mailbox. It is filled from a server Hashtable: the base
 * Mail class loads the shared mail fields first, then the invitation-specific keys are read.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Game.Mailbox 
{
	public class MailGuildInvitation : Mail
	{
        public string inviterName;
		public string guildId;
        public string guildName;
        public int inviterId;
        public bool isReaded;
        public GuildSymbol guildSymbol = null;

		public MailGuildInvitation()
		{
		}

		/// <summary>
		/// base.Load must run first so the common mail fields are set from the same table.
		/// guild_symbol arrives as a string, and GuildSymbol.Parse turns it into the symbol object
		/// kept in guildSymbol.
		/// </summary>
		public override void Load(Hashtable hashtable)
		{
			base.Load(hashtable);
            this.inviterName = Utils.Utils.LoadString(hashtable, "inviter_name");
            this.inviterId = Utils.Utils.LoadInt(hashtable, "inviter");
            this.guildId = Utils.Utils.LoadString(hashtable, "guild_id");
            this.guildName = Utils.Utils.LoadString(hashtable, "guild_name");
            this.guildSymbol = GuildSymbol.Parse(Utils.Utils.LoadString(hashtable, "guild_symbol"));
            this.isReaded = Utils.Utils.LoadBool(hashtable, "is_read");
		}
	}
}
