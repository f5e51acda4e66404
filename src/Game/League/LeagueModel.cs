/*
 * Builds a display model of one league from its data row: localized name, star count, one ship
 * model per unlocked ship code, and chest models scaled by the league's chest output factor. Parse
 * must be called before the lists are read, and repeated calls clear and reuse the same lists.
 */
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.League
{
	public class LeagueModel
	{	
		public int MaxLeagueLevel;

		public LeagueModel()
		{

		}
		
		public LeagueData Protype {get; private set;}
		public int LeagueLevel { get; private set; }
		public string LeagueName { get; private set; }
		public List<BattleShipModel> BattleShipModelList { get; private set; }
		public List<ChestModel> ChestModelList { get; private set; }
		public int StarNum { get; private set; }
		public void Parse(LeagueData leagueData)
		{
			Protype = leagueData;
			LeagueLevel = leagueData.Id;
			LeagueName = MyLocalization.GetString(leagueData.Name, true);
			// Stars cycle from 1 to 3 by id: id 4 gives 4 % 3 = 1, and id 3 gives 0, which becomes
			// 3.
			StarNum = leagueData.Id % 3;
			if (StarNum == 0)
			{
				StarNum = 3;
			}
			// Both helpers read Protype, so it must be assigned first.
			GetBattleShipModelList();
			GetTreasureChestInLeagueModelList();
		}

		private void GetTreasureChestInLeagueModelList()
		{
			if (ChestModelList ==null)
			{
				ChestModelList =new List<ChestModel>(); 
			}
			else
			{
				ChestModelList.Clear();
			}
			Dictionary<string, ChestProtype> allChestList = DataBase.Instance.GetChestProtypeDict();
			foreach (var oneChect in allChestList)
			{
				 // Only chests marked as depending on league level are included.
				 if (oneChect.Value.LeagueLevelDepended == 1)
				{
					ChestModel tempChestModel = new ChestModel();
					tempChestModel.Parse(oneChect.Value, Protype.ChestOutputFactor);
					ChestModelList.Add(tempChestModel);
				}
			}
		}

		private void GetBattleShipModelList()
		{
			if (BattleShipModelList == null)
			{
				BattleShipModelList =new List<BattleShipModel>(); 
			}
			else
			{
				BattleShipModelList.Clear();
			}



			int length = Protype.UnlockShips.Length;
			for (int i = 0; i < length; i++)
			{
				// Ship models keep the order of UnlockShips.
				string shipCode = Protype.UnlockShips[i];
				BattleShipModel tempShipModel = new BattleShipModel(DataBase.Instance.GetBattleShipProtypeByShipCode(shipCode));
				BattleShipModelList.Add(tempShipModel);
			}
		}
	}
}
