/*
 * Decodes per-quality donation gold amounts from a table, reading the white, blue, violet and
 * orange keys into the common, rare, epic and legendary fields.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	public class DonateCardGoldStruct
	{
		public int commonShip;
		public int rareShip;
		public int legendaryShip;
		public int epicShip;

		public static DonateCardGoldStruct DecodeDataStruct(Hashtable tb)
		{
			return new DonateCardGoldStruct
			{
				commonShip = Utils.Utils.LoadInt(tb, "white"),
				rareShip = Utils.Utils.LoadInt(tb, "blue"),
				epicShip = Utils.Utils.LoadInt(tb, "violet"),
				legendaryShip = Utils.Utils.LoadInt(tb, "orange")
			};
		}
	}
}
