/*
 * Builds one LeagueModel per league record from the database when constructed, then answers
 * lookups against that list for the owning player. The current league is found on each call by
 * matching the player's LeagueLevel. So the chest lookup and the donation getters follow the
 * player's level at the time of the call, not at construction. Each donation getter picks one ship
 * quality's value from the current league's prototype tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.ShipModels;
namespace Telnenex.SailCraft.Game.League
{
	public class LeagueAndChestModelMgr
	{
		private PlayerModel mPlayer;
		public LeagueAndChestModelMgr(PlayerModel player)
		{
			mPlayer = player;
			GetLeagueAndChestModelList();
		}

		public List<LeagueModel> LeagueAndChestModelList{ get; private set; }

		/// <summary>
		/// Clears and refills an existing list instead of replacing it, so anyone holding the list
		/// sees the refill. List order follows the enumeration order of the database dictionary.
		/// </summary>
		private void GetLeagueAndChestModelList()
		{
			if (LeagueAndChestModelList != null) {
				LeagueAndChestModelList.Clear ();
			} else {
				LeagueAndChestModelList = new List<LeagueModel> ();
			}

			Dictionary<int, LeagueData> dic = DataBase.Instance.GetLeagueDataDict ();
			foreach (KeyValuePair<int, LeagueData> kvp in dic) {
				LeagueModel model = new LeagueModel ();
				model.Parse (kvp.Value);
				LeagueAndChestModelList.Add (model);
			}
		}

		/// <summary>
		/// Linear scan that returns the first league whose LeagueLevel matches, or null when no
		/// league has that level.
		/// </summary>
		public LeagueModel GetLeagueData (int leagueLevel){
			int count = LeagueAndChestModelList.Count;
			for (int i = 0; i < count; i++) {
				LeagueModel m = LeagueAndChestModelList [i];
				if (m.LeagueLevel == leagueLevel) {
					return m;
				}
			}
			return null;
		}

		/// <summary>
		/// Same scan, keyed on the player's LeagueLevel read at call time.
		/// </summary>
		public LeagueModel GetCurrentLeagueData (){
			int count = LeagueAndChestModelList.Count;
			for (int i = 0; i < count; i++) {
				LeagueModel m = LeagueAndChestModelList [i];
				if (m.LeagueLevel == mPlayer.LeagueLevel) {
					return m;
				}
			}

			return null;
		}
			
		/// <summary>
		/// Searches only the chests of the player's current league, comparing prototype ids with
		/// ordinal string equality, and returns null when none matches.
		/// </summary>
		public ChestModel GetCurrentLeagueChestModel(string chestId){
			LeagueModel model = GetCurrentLeagueData ();

			int count = model.ChestModelList.Count;
			for (int i = 0; i < count; i++) {
				ChestModel m = model.ChestModelList [i];
				if (string.Equals(m.Protype.Id,chestId)) {
					return m;
				}
			}
			return null;
		}

		/// <summary>
		/// Any quality not listed in the switch falls back to the Common value. The three getters
		/// below follow the same rule for their own tables.
		/// </summary>
		public int GetRequestShipDonationCount(EnumShipQuality shipQuality){
			LeagueModel model = GetCurrentLeagueData ();
			switch (shipQuality) {
			case EnumShipQuality.Common:
				return model.Protype.RequestDonateSize.commonShip;
			case EnumShipQuality.Rare:
				return model.Protype.RequestDonateSize.rareShip;
			case EnumShipQuality.Epic:
				return model.Protype.RequestDonateSize.epicShip;
			default:
				break;
			}

			return model.Protype.RequestDonateSize.commonShip;
		}

		public int GetDonationShipExp(EnumShipQuality shipQuality){
			LeagueModel model = GetCurrentLeagueData ();
			switch (shipQuality) {
			case EnumShipQuality.Common:
				return model.Protype.DonateCardExp.commonShip;
			case EnumShipQuality.Rare:
				return model.Protype.DonateCardExp.rareShip;
			case EnumShipQuality.Epic:
				return model.Protype.DonateCardExp.epicShip;
			default:
				break;
			}

			return model.Protype.DonateCardExp.commonShip;
		}

		public int GetDonationShipGold(EnumShipQuality shipQuality){
			LeagueModel model = GetCurrentLeagueData ();
			switch (shipQuality) {
			case EnumShipQuality.Common:
				return model.Protype.DonateCardGold.commonShip;
			case EnumShipQuality.Rare:
				return model.Protype.DonateCardGold.rareShip;
			case EnumShipQuality.Epic:
				return model.Protype.DonateCardGold.epicShip;
			default:
				break;
			}

			return model.Protype.DonateCardGold.commonShip;
		}

		public int GetMaxDonationShipCount(EnumShipQuality shipQuality){
			LeagueModel model = GetCurrentLeagueData ();

			switch (shipQuality) {
			case EnumShipQuality.Common:
				return model.Protype.MaxDonateCount.commonShip;
			case EnumShipQuality.Rare:
				return model.Protype.MaxDonateCount.rareShip;
			case EnumShipQuality.Epic:
				return model.Protype.MaxDonateCount.epicShip;
			default:
				break;
			}

			return model.Protype.MaxDonateCount.commonShip;
		}
	}
}
