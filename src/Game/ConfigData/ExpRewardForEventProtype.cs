using System;
using System.Collections;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.ConfigData
{
	/// <summary>
	/// One row of the Exp_Reward_For_Event table: the player experience an event brings, e.g.
	/// upgrading a function ship to level eventTypeValue.
	/// </summary>
	[Serializable]
	public class ExpRewardForEventProtype : Protype
	{
		/// <summary>
		/// The table's event type numbers; the ship upgrades follow the numbering of
		/// EnumShipType (mother ship 1 to merchant ship 5).
		/// </summary>
		public enum EventType
		{
			UpgradeMotherShip = 1,
			UpgradeGuildShip = 2,
			UpgradeEnergyShip = 3,
			UpgradeLabShip = 4,
			UpgradeMerchantShip = 5,
			UpgradeMineralShip = 6,
			UpgradeSupplyShip = 7,
		}

		public int eventType;
		public int eventTypeValue;
		public int expAward;

		public ExpRewardForEventProtype()
		{
		}

		public override void Load(Hashtable tb)
		{
			eventType = Utils.Utils.LoadInt(tb, "event_type");
			eventTypeValue = Utils.Utils.LoadInt(tb, "event_type_value");
			expAward = Utils.Utils.LoadInt(tb, "exp_award");
		}
	}
}
