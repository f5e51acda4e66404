using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// One row of the MainMission table: a main quest, its place in the chain (Number), its
	/// conditions and its rewards.
	/// </summary>
	public class MainQuestItemProtype
	{
		public MainQuestItemProtype()
		{
		}

		public int Id { get; private set; }
		public int Number { get; private set; }
		public string NameKey { get; private set; }
		public List<MainQuestConditionProtype> ConditionProtypes { get; private set; }
		public MainQuestRewardStruct RewardStruct { get; private set; }

		/// <summary>
		/// Reads "id", "number", "name_key", "conditions" (condition ids, looked up in the
		/// conditions already loaded; unknown ids are left out) and "reward". A null table gives
		/// null.
		/// </summary>
		public static MainQuestItemProtype Parse(Hashtable hashtable)
		{
			if (hashtable == null)
			{
				return null;
			}

			MainQuestItemProtype protype = new MainQuestItemProtype();
			protype.Id = Utils.Utils.LoadInt(hashtable, "id");
			protype.Number = Utils.Utils.LoadInt(hashtable, "number");
			protype.NameKey = Utils.Utils.LoadString(hashtable, "name_key");

			protype.ConditionProtypes = new List<MainQuestConditionProtype>();
			ArrayList conditionIds = Utils.Utils.LoadArrayList(hashtable, "conditions");
			if (conditionIds != null)
			{
				for (int i = 0; i < conditionIds.Count; ++i)
				{
					MainQuestConditionProtype condition = DataBase.Instance.GetMainQuestConditionProtype(System.Convert.ToInt32(conditionIds[i]));
					if (condition != null)
					{
						protype.ConditionProtypes.Add(condition);
					}
				}
			}

			protype.RewardStruct = MainQuestRewardStruct.Parse(Utils.Utils.LoadHashtable(hashtable, "reward"));
			return protype;
		}
	}
}
