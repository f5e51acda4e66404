using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// Medal change at a season's end for one league: the extra medals granted and the medal count
	/// the player is set back to.
	/// </summary>
	public class SeasonMedalAdjustStruct
	{
		public int ExtraMedalNum;
		public int AdjustToMedalNum;

		/// <summary>
		/// Keys are "extra_medal_num" and "adjust_to_medal_num".
		/// </summary>
		public static SeasonMedalAdjustStruct DecodeDataStruct(Hashtable tb)
		{
			return new SeasonMedalAdjustStruct
			{
				ExtraMedalNum = Utils.Utils.LoadInt(tb, "extra_medal_num"),
				AdjustToMedalNum = Utils.Utils.LoadInt(tb, "adjust_to_medal_num")
			};
		}
	}
}
