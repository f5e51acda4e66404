/*
 * Decodes the per-quality maximum donation counts from a hashtable. The white, blue, violet and
 * orange keys map to common, rare, epic and legendary ships, and every field starts at 0 before
 * decoding.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Db;

namespace Telnenex.SailCraft.Structs
{
	public class MaxDonationCountStruct
	{	
		public int commonShip = 0;
		public int rareShip = 0;
		public int epicShip = 0;
		public int legendaryShip = 0;

		public static MaxDonationCountStruct DecodeDataStruct(System.Collections.Hashtable tb){
			MaxDonationCountStruct ms = new MaxDonationCountStruct ();
			ms.commonShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "white");
			ms.rareShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "blue");
			ms.epicShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "violet");
			ms.legendaryShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "orange");
			return ms;
		}
	}
}
