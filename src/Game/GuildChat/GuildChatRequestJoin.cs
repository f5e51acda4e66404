/*
 * A guild-chat entry for a join request; after the base fields it keeps the request text and the
 * message id from the server table.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Localization;
namespace Telnenex.SailCraft.Game.GuildChat 
{
	using Utils = Telnenex.SailCraft.Utils.Utils;
	public class GuildChatRequestJoin : GuildChatBase
	{
		
		public string requestString;
		public string messageId;
		
		public GuildChatRequestJoin()
			:base()
		{
			
		}
		
		public override void Load(Hashtable tb)
		{
			base.Load(tb);
			
			requestString = Utils.LoadString(tb, "content");
			
			messageId = Utils.LoadString( tb, "msgid");
		}
		
}
}
