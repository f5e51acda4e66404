/*
 * Base class for guild chat list items. Each subclass's GetTimestamp copies its own message's time
 * into the shared timestamp field.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game;

namespace Telnenex.SailCraft.Game
{
	public abstract class UIGuildChatPrefabBaseCtrl : UIInfiniteListItemPrefabBaseCtrl{
	
		public long timestamp;

		public abstract void GetTimestamp();
	}
}
