/*
 * Builds a gold reward for a main quest from a Hashtable. Parse translates the "name_key" value
 * through MyLocalization into the displayed title and takes "count" and "icon" as they are. The
 * icon atlas is always "Shop", and its setter ignores any assigned value.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	public class MainQuestRewardGold : MainQuestRewardResource
	{
		public MainQuestRewardGold(string title, int count, string iconName)
		{
			Type = MainQuestRewardType.Gold;
			Title = title;
			Count = count;
			IconName = iconName;
		}

		public override string IconAtlasName {
			get {
				return "Shop";
			}
			protected set {
			}
		}

		public override string Title {
			get;
			protected set;
		}

		public static MainQuestRewardGold Parse(Hashtable hashtable)
		{
			string nameKey = Utils.Utils.LoadString(hashtable, "name_key");
			string name = MyLocalization.GetString(nameKey, true);
			int count = Utils.Utils.LoadInt(hashtable, "count");
			string icon = Utils.Utils.LoadString(hashtable, "icon");
			return new MainQuestRewardGold(name, count, icon);
		}
	}
}
