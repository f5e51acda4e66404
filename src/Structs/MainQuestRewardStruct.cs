/*
 * Collects up to four main-quest rewards from one Hashtable. Parse looks for "gold", "gem", "ship"
 * and "chest" sub-tables and passes each one present to that reward type's Parse. A missing key
 * leaves the matching property null, and a null input gives an object with all four null.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	public class MainQuestRewardStruct
	{
		public MainQuestRewardStruct()
		{
		}

		public MainQuestRewardChest Chest { get; private set; }
		public MainQuestRewardBattleShip BattleShip { get; private set; }
		public MainQuestRewardGem Gem { get; private set; }
		public MainQuestRewardGold Gold { get; private set; }

		public static MainQuestRewardStruct Parse(Hashtable hashtable)
		{
			MainQuestRewardStruct rewardStruct = new MainQuestRewardStruct();
			
			if (hashtable != null)
			{
				Hashtable goldHashtable = Utils.Utils.LoadHashtable(hashtable, "gold");
				if (goldHashtable != null)
				{
					rewardStruct.Gold = MainQuestRewardGold.Parse(goldHashtable);
				}

				Hashtable gemHashtable = Utils.Utils.LoadHashtable(hashtable, "gem");
				if (gemHashtable != null)
				{
					rewardStruct.Gem = MainQuestRewardGem.Parse(gemHashtable);
				}

				Hashtable shipHashtable = Utils.Utils.LoadHashtable(hashtable, "ship");
				if (shipHashtable != null)
				{
					rewardStruct.BattleShip = MainQuestRewardBattleShip.Parse(shipHashtable);
				}

				Hashtable chestHashtable = Utils.Utils.LoadHashtable(hashtable, "chest");
				if (chestHashtable != null)
				{
					rewardStruct.Chest = MainQuestRewardChest.Parse(chestHashtable);
				}
			}
			// Never returns null, so callers check each reward property rather than the result
			// itself.
			return rewardStruct;
		}
	}
}
