using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	/// <summary>
	/// Resources a PVP win brings in one league.
	/// </summary>
	public class PvpVictoryRewardStruct
	{
		public int Gold;
		public int Mineral;

		/// <summary>
		/// Keys are "gold" and "mineral".
		/// </summary>
		public static PvpVictoryRewardStruct DecodeDataStruct(Hashtable tb)
		{
			return new PvpVictoryRewardStruct
			{
				Gold = Utils.Utils.LoadInt(tb, "gold"),
				Mineral = Utils.Utils.LoadInt(tb, "mineral")
			};
		}
	}
}
