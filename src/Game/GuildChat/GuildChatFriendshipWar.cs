/*
 * A guild-chat entry type that adds no fields; its Load only passes the table to the base loader.
 */
using UnityEngine;
using System.Collections;
using Telnenex.SailCraft.Localization;
using Utils = Telnenex.SailCraft.Utils.Utils;
namespace Telnenex.SailCraft.Game.GuildChat 
{
	public class GuildChatFriendshipWar : GuildChatBase 
	{
		
		public GuildChatFriendshipWar()
			:base()
		{
			
		}
		
		public override void Load(Hashtable tb)
		{
			base.Load(tb);
		}
}
}
