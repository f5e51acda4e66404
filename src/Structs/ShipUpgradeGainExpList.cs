/*
 * Holds the experience gained at each upgrade level for one ship type. AddItem appends each level
 * and exp pair in call order, without sorting or checking for duplicates.
 */
using System.Collections.Generic;

namespace Telnenex.SailCraft.Structs
{
	public class ShipUpgradeGainExpList
	{
		public EnumShipType shipType;
		public List<ShipUpgradeGainExpItem> data;
		public ShipUpgradeGainExpList(EnumShipType type)
		{
			shipType = type;
			data = new List<ShipUpgradeGainExpItem>();
		}

		public void AddItem(int level, int exp)
		{
			data.Add(new ShipUpgradeGainExpItem(level, exp));
		}
	}

	public class ShipUpgradeGainExpItem
	{
		public int level;
		public int exp;
		public ShipUpgradeGainExpItem(int level, int exp)
		{
			this.level = level;
			this.exp = exp;
		}
	}
}
