using System.Collections;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// Gem reward from the main quest. Like gold, its icon always comes from the "Shop" atlas.
	/// </summary>
	public class MainQuestRewardGem : MainQuestRewardResource
	{
		public MainQuestRewardGem(string title, int count, string iconName)
		{
			Type = MainQuestRewardType.Gem;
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

		/// <summary>
		/// Reads "name_key", "count" and "icon", as MainQuestRewardGold does.
		/// </summary>
		public static MainQuestRewardGem Parse(Hashtable hashtable)
		{
			string nameKey = Utils.Utils.LoadString(hashtable, "name_key");
			string name = MyLocalization.GetString(nameKey, true);
			int count = Utils.Utils.LoadInt(hashtable, "count");
			string icon = Utils.Utils.LoadString(hashtable, "icon");
			return new MainQuestRewardGem(name, count, icon);
		}
	}
}
