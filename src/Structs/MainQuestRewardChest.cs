using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// Chest reward from the main quest. A positive league level scales the chest's contents with
	/// that league.
	/// </summary>
	public class MainQuestRewardChest : MainQuestRewardBase
	{
		public MainQuestRewardChest(string chestId, int chestLeagueLevel)
		{
			Type = MainQuestRewardType.Chest;
			ChestId = chestId;
			ChestLeagueLevel = chestLeagueLevel;
		}

		public string ChestId { get; private set; }
		public int ChestLeagueLevel { get; private set; }

		/// <summary>
		/// Reads "chest_id" and "league_level".
		/// </summary>
		public static MainQuestRewardChest Parse(Hashtable hashtable)
		{
			string chestId = Utils.Utils.LoadString(hashtable, "chest_id");
			int leagueLevel = Utils.Utils.LoadInt(hashtable, "league_level");
			return new MainQuestRewardChest(chestId, leagueLevel);
		}
	}
}
