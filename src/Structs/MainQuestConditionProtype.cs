using System.Collections;
using Telnenex.SailCraft.Game.MainQuest;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// One row of the MainMissionCondition table. Description and Guide hold the localized texts;
	/// Guide is empty when the row names no guide text.
	/// </summary>
	public class MainQuestConditionProtype
	{
		public MainQuestConditionProtype()
		{
		}

		public int Id { get; private set; }
		public MainQuestConditionType Type { get; private set; }
		public string Description { get; private set; }
		public string Guide { get; private set; }

		/// <summary>
		/// Reads "id", "type", "description_key" and "guide_key". A null table gives null.
		/// </summary>
		public static MainQuestConditionProtype Parse(Hashtable hashtable)
		{
			if (hashtable == null)
			{
				return null;
			}

			MainQuestConditionProtype protype = new MainQuestConditionProtype();
			protype.Id = Utils.Utils.LoadInt(hashtable, "id");
			protype.Type = (MainQuestConditionType)Utils.Utils.LoadInt(hashtable, "type");
			protype.Description = GetText(Utils.Utils.LoadString(hashtable, "description_key"));
			protype.Guide = GetText(Utils.Utils.LoadString(hashtable, "guide_key"));
			return protype;
		}

		private static string GetText(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			return MyLocalization.GetString(key, true);
		}
	}
}
