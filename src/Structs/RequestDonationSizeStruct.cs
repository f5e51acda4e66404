/*
 * Decodes how many ships of each quality a donation request asks for. It reads the white, blue,
 * violet and orange keys into the common, rare, epic and legendary fields, each starting at 0.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
	public class RequestDonationSizeStruct
	{
		public int commonShip = 0;
		public int rareShip = 0;
		public int epicShip = 0;
		public int legendrayShip = 0;

		public static RequestDonationSizeStruct DecodeDataStuct(System.Collections.Hashtable tb){
			RequestDonationSizeStruct rd = new RequestDonationSizeStruct ();
			rd.commonShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "white");
			rd.rareShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "blue");
			rd.epicShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "violet");
			rd.legendrayShip = Telnenex.SailCraft.Utils.Utils.LoadInt (tb, "orange");
			return rd;
		}

	}
}
