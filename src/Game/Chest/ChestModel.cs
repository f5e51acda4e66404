/*
 * Scales a chest prototype's card and gold amounts by a league output factor, floors each result
 * to a whole number, and looks up the chest's localized name.
 */
using System;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.Chest
{
	public class ChestModel
	{
		public ChestModel ()
		{
		}

		public ChestProtype Protype  {get; private set;}
		public string ChestName { get; private set; }
		public int TotalCardNum { get; private set;}
		public int legendaryCardNum { get; private set;}
		public int epicCardNum { get; private set;}
		public int rareCardNum { get; private set;}
		public int MinGold { get; private set;}
		public int MaxGold { get; private set;}
		/// <summary>
		/// Each amount is the prototype value times the factor, floored; e.g. 7 cards at factor 1.5
		/// give 10.5, stored as 10.
		/// </summary>
		public void Parse(ChestProtype chestProtype, float chestOutpPutFactor)
		{
			Protype = chestProtype;
			ChestName = MyLocalization.GetString(Protype.NameKey, true);
			TotalCardNum = (int)System.Math.Floor( Convert.ToDouble( chestProtype.TotalCardCount * chestOutpPutFactor) );
			MinGold = (int)System.Math.Floor( Convert.ToDouble( chestProtype.MinGold * chestOutpPutFactor)) ;
			MaxGold = (int)System.Math.Floor( Convert.ToDouble( chestProtype.MaxGold * chestOutpPutFactor) );
			// Epic and rare counts divide the scaled total by the violet and blue weights, so 10.5
			// with a weight of 4 gives 2.625, stored as 2.
			epicCardNum = (int)System.Math.Floor( Convert.ToDouble( chestProtype.TotalCardCount * chestOutpPutFactor / chestProtype.VioletCardWeight ) );
			rareCardNum = (int)System.Math.Floor( Convert.ToDouble( chestProtype.TotalCardCount * chestOutpPutFactor / chestProtype.BlueCardWeight ) );
		}
	}
}
