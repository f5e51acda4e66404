/*
 * Keeps one lazily created, shared config object; LoadConfig copies the guild creation fee from a
 * hashtable into creatGuildCostCoin.
 */
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using System.Collections;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Game.ConfigData
{
	public class ConfigData
	{
		private const string resource_price_prefix = "prefix_resource_price_";

		private static ConfigData _instance;

		public static ConfigData Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ConfigData();
				}
				return _instance;
			}
		}

		public void LoadConfig(Hashtable tb)
		{
			// A missing key leaves the fee unchanged, which is 0 until some load supplies it.
			if (tb.Contains("create_guild_fee"))
			{
				creatGuildCostCoin = Utils.Utils.LoadInt(tb, "create_guild_fee");
			}
		}

		private Dictionary<string, string> matchDict = new Dictionary<string, string>();

		private Dictionary<EnumCostType, int> crystalToGemDict = new Dictionary<EnumCostType, int>();

		private List<int> sellShipPriceList = new List<int>();

		private int labShipLimitBattleShipUpgradeLevel;

		public int creatGuildCostCoin;
	}
}
