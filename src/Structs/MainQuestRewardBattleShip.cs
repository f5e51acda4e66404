using System.Collections;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// Ship card reward from the main quest: Count cards of the ship with ShipCode.
	/// </summary>
	public class MainQuestRewardBattleShip : MainQuestRewardBase
	{
		public MainQuestRewardBattleShip(string shipCode, int count)
		{
			Type = MainQuestRewardType.BattleShip;
			ShipCode = shipCode;
			Count = count;
		}

		public string ShipCode { get; private set; }
		public int Count { get; private set; }

		/// <summary>
		/// Looked up from the database on every access; an unknown ship code gives null.
		/// </summary>
		public BattleShipProtype Protype
		{
			get
			{
				return DataBase.Instance.GetBattleShipProtypeByShipCode(ShipCode);
			}
		}

		/// <summary>
		/// Reads "ship_code" and "count".
		/// </summary>
		public static MainQuestRewardBattleShip Parse(Hashtable hashtable)
		{
			string shipCode = Utils.Utils.LoadString(hashtable, "ship_code");
			int count = Utils.Utils.LoadInt(hashtable, "count");
			return new MainQuestRewardBattleShip(shipCode, count);
		}
	}
}
