/*
 * Builds, for one player, a list of the battleships the player does not own. Ships listed under
 * leagues above the player's league level become locked entries labelled with that league's name.
 * Ships from leagues already reached become exchange entries priced in honour. The list is rebuilt
 * in the constructor and on every league level upgrade event, and RemoveNotAvailableBattleShip and
 * AddCanExchangeBattleShip patch it between rebuilds. The four comparison methods sort that list,
 * each with its own first key and all ending on Id.
 */
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.ShipModels
{
    public class NotAvailableBattleShipsModel
    {//unlock exchange
        /// <summary>
        /// The player whose fleet, league level and league data drive every rebuild.
        /// </summary>
        private PlayerModel mPlayer;

        public NotAvailableBattleShipsModel(PlayerModel player)
        {
            mPlayer = player;
            // Subscribing here makes each league level upgrade rebuild the whole list, locked and
            // exchange entries alike.
            mPlayer.OnLeagueLevelUpgrade -= UpdateNotAvailableBattleShipList;
            mPlayer.OnLeagueLevelUpgrade += UpdateNotAvailableBattleShipList;
            // The list must exist before the first rebuild, because the rebuild starts by clearing
            // it.
            NotAvailableBattleShipList = new List<NotAvailableBattleShip>();
            GetNotAvailableBattleShipList();
        }

        public List<NotAvailableBattleShip> NotAvailableBattleShipList { get; private set; }

        private int LeagueLevel
        {
            get { return mPlayer.LeagueLevel; }
        }

        /// <summary>
        /// Clears and refills the list in two passes: first locked entries for every league key
        /// above LeagueLevel, then the exchange entries appended by GetExchangeBattleShipList. For
        /// example, at league level 3 with leagues 1 to 5, unowned ships of leagues 4 and 5 become
        /// locked entries and unowned ships of leagues 1 to 3 become exchange entries.
        /// </summary>
        private void GetNotAvailableBattleShipList()
        {
            NotAvailableBattleShipList.Clear();

            // Owned ship codes, gathered once so each candidate can be checked against the fleet.
            List<string> playerBattleShipList = new List<string>();
            int playerBattleShipCount = mPlayer.FleetModel.BattleShipModelList.Count;
            for (int i = 0; i < playerBattleShipCount; i++)
            {
                BattleShipModel battleShip = mPlayer.FleetModel.BattleShipModelList[i];
                playerBattleShipList.Add(battleShip.Protype.ShipCode);
            }

            Dictionary<int, LeagueData> leagueDataDict = DataBase.Instance.GetLeagueDataDict();

            foreach (KeyValuePair<int, LeagueData> pair in leagueDataDict)
            {
                if (pair.Key > LeagueLevel)
                {
                    for (int j = pair.Value.UnlockShips.Length, k = 0; k < j; k++)
                    {
                        string battleShipName = pair.Value.UnlockShips[k];
                        // Each listing is checked on its own, so a code listed under two higher
                        // leagues yields one locked entry per listing.
                        if (playerBattleShipList.Contains(battleShipName) == false)
                        {
                            BattleShipProtype bsp =
                            DataBase.Instance.GetBattleShipProtypeByShipCode(battleShipName);

                            NotAvailableBattleShip itemData = new NotAvailableBattleShip();
                            // The unlock condition is the name of the league whose list holds the
                            // ship, not a value read from the ship's prototype.
                            itemData.LoadLockShipInfo(bsp, GetUnlockCondition(pair.Key), true);

                            NotAvailableBattleShipList.Add(itemData);
                        }
                    }
                }
            }

            GetExchangeBattleShipList();
        }

        /// <summary>
        /// Looks the league up through the player's league and chest manager rather than the
        /// database dictionary used for the scan.
        /// </summary>
        private string GetUnlockCondition(int leagueLevel)
        {
            return mPlayer.MyLeagueAndChestModelMgr.GetLeagueData(leagueLevel).LeagueName;
        }

        /// <summary>
        /// The honour price for a quality is the Honor of that quality's level 1 upgrade prototype,
        /// so every ship of one quality costs the same.
        /// </summary>
        private int GetExchangeBattleShipHonourNum(EnumShipQuality shipQuality)
        {
            return DataBase.Instance.GetBattleShipUpgradeProtype(shipQuality, 1).Honor;
        }

        /// <summary>
        /// Appends exchange entries for ships listed under leagues at or below LeagueLevel that the
        /// fleet does not hold; it does not clear the list, so it has to run after the locked pass.
        /// </summary>
        private void GetExchangeBattleShipList()
        {
            List<string> canExchangeShipList = new List<string>(); //can show exchange ship

            Dictionary<int, LeagueData> leagueDataDict = DataBase.Instance.GetLeagueDataDict();
            foreach (KeyValuePair<int, LeagueData> pair in leagueDataDict)
            {
                if (pair.Key <= LeagueLevel)
                {
                    for (int i = pair.Value.UnlockShips.Length, j = 0; j < i; j++)
                    {
                        canExchangeShipList.Add(pair.Value.UnlockShips[j]);
                    }
                }
            }

            int battleShipCount = mPlayer.FleetModel.BattleShipModelList.Count;
            for (int i = 0; i < battleShipCount; i++)
            {
                BattleShipModel battleShip = mPlayer.FleetModel.BattleShipModelList[i];
                // List.Remove drops only the first match, so a code listed under two reached
                // leagues keeps one candidate after its owned copy is removed.
                if (canExchangeShipList.Contains(battleShip.Protype.ShipCode))
                {
                    canExchangeShipList.Remove(battleShip.Protype.ShipCode);
                }
            }

            for (int i = canExchangeShipList.Count, j = 0; j < i; j++)
            {
                string battleShipName = canExchangeShipList[j];
                BattleShipProtype bsp = DataBase.Instance.GetBattleShipProtypeByShipCode(battleShipName);

                NotAvailableBattleShip itemData = new NotAvailableBattleShip();
                // The unlock flag is left at its default of false for exchange entries.
                itemData.LoadExchangeShipInfo(bsp, GetExchangeBattleShipHonourNum(bsp.Quality));

                NotAvailableBattleShipList.Add(itemData);
            }
        }

        /// <summary>
        /// Removes the first entry whose ShipCode equals the given code, compared ordinally and
        /// case-sensitively; a code with no entry leaves the list unchanged.
        /// </summary>
        public void RemoveNotAvailableBattleShip(string shipName)
        {
            for (int i = NotAvailableBattleShipList.Count, j = 0; j < i; j++)
            {
                NotAvailableBattleShip itemData = NotAvailableBattleShipList[j];
                if (string.Equals(itemData.ShipCode, shipName))
                {
                    // Returning right after the removal keeps the loop from reading on with the
                    // count taken before the list shrank.
                    NotAvailableBattleShipList.Remove(itemData);
                    return;
                }
            }
        }

        /// <summary>
        /// Appends an exchange entry for the given code without checking for an existing one; the
        /// next rebuild recomputes the list from the fleet and league data.
        /// </summary>
        public void AddCanExchangeBattleShip(string shipName)
        {
            BattleShipProtype bsp = DataBase.Instance.GetBattleShipProtypeByShipCode(shipName);
            NotAvailableBattleShip itemData = new NotAvailableBattleShip();
            itemData.LoadExchangeShipInfo(bsp, GetExchangeBattleShipHonourNum(bsp.Quality));

            NotAvailableBattleShipList.Add(itemData);
        }

        private void UpdateNotAvailableBattleShipList()
        {
            GetNotAvailableBattleShipList();
        }

        /// <summary>
        /// Comparison for List.Sort, where a negative result places battleShip1 first. A null sorts
        /// before any entry; otherwise higher Quality comes first, then higher Hp, then higher Id.
        /// For example, with equal quality, battleShip1 at Hp 800 against battleShip2 at Hp 500
        /// returns -1, so the 800 ship goes first.
        /// </summary>
        public int BattleShipSortByQuality(NotAvailableBattleShip battleShip1, NotAvailableBattleShip battleShip2)
        {
            if (battleShip1 == null && battleShip2 == null)
            {
                return 0;
            }
            else if (battleShip1 != null && battleShip2 == null)
            {
                return 1;
            }
            else if (battleShip1 == null && battleShip2 != null)
            {
                return -1;
            }

            if (battleShip1.Protype.Quality < battleShip2.Protype.Quality)
            {
                return 1;
            }
            else if (battleShip1.Protype.Quality > battleShip2.Protype.Quality)
            {
                return -1;
            }

            if (battleShip1.Protype.Hp < battleShip2.Protype.Hp)
            {
                return 1;
            }
            else if (battleShip1.Protype.Hp > battleShip2.Protype.Hp)
            {
                return -1;
            }

            if (battleShip1.Protype.Id < battleShip2.Protype.Id)
            {
                return 1;
            }
            else if (battleShip1.Protype.Id > battleShip2.Protype.Id)
            {
                return -1;
            }

            // List.Sort is not stable, so entries equal on every key may come out in any order.
            return 0;
        }

        /// <summary>
        /// Same null rule as BattleShipSortByQuality, but Hp is the first key: higher Hp first,
        /// then higher Quality, then higher Id.
        /// </summary>
        public int BattleShipSortByHp(NotAvailableBattleShip battleShip1, NotAvailableBattleShip battleShip2)
        {
            if (battleShip1 == null && battleShip2 == null)
            {
                return 0;
            }
            else if (battleShip1 != null && battleShip2 == null)
            {
                return 1;
            }
            else if (battleShip1 == null && battleShip2 != null)
            {
                return -1;
            }

            if (battleShip1.Protype.Hp < battleShip2.Protype.Hp)
            {
                return 1;
            }
            else if (battleShip1.Protype.Hp > battleShip2.Protype.Hp)
            {
                return -1;
            }

            if (battleShip1.Protype.Quality < battleShip2.Protype.Quality)
            {
                return 1;
            }
            else if (battleShip1.Protype.Quality > battleShip2.Protype.Quality)
            {
                return -1;
            }

            if (battleShip1.Protype.Id < battleShip2.Protype.Id)
            {
                return 1;
            }
            else if (battleShip1.Protype.Id > battleShip2.Protype.Id)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Orders by the prototype's Level, highest first, then by higher Quality, higher Hp and
        /// higher Id; nulls sort first.
        /// </summary>
        public int BattleShipSortByLevel(NotAvailableBattleShip battleShip1, NotAvailableBattleShip battleShip2)
        {
            if (battleShip1 == null && battleShip2 == null)
            {
                return 0;
            }
            else if (battleShip1 != null && battleShip2 == null)
            {
                return 1;
            }
            else if (battleShip1 == null && battleShip2 != null)
            {
                return -1;
            }

            if (battleShip1.Protype.Level < battleShip2.Protype.Level)
            {
                return 1;
            }
            else if (battleShip1.Protype.Level > battleShip2.Protype.Level)
            {
                return -1;
            }

            if (battleShip1.Protype.Quality < battleShip2.Protype.Quality)
            {
                return 1;
            }
            else if (battleShip1.Protype.Quality > battleShip2.Protype.Quality)
            {
                return -1;
            }

            if (battleShip1.Protype.Hp < battleShip2.Protype.Hp)
            {
                return 1;
            }
            else if (battleShip1.Protype.Hp > battleShip2.Protype.Hp)
            {
                return -1;
            }

            if (battleShip1.Protype.Id < battleShip2.Protype.Id)
            {
                return 1;
            }
            else if (battleShip1.Protype.Id > battleShip2.Protype.Id)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Unlike the other comparisons, the first key here is ascending: a lower LeagueUnlockLevel
        /// returns -1 and comes first, so ships from earlier leagues lead. Ties fall back to higher
        /// Quality, higher Hp and higher Id first, and nulls sort first.
        /// </summary>
        public int BattleShipSortByLeagueUnlockLevel(NotAvailableBattleShip battleShip1,NotAvailableBattleShip battleShip2)
        {
            if (battleShip1 == null && battleShip2 == null)
            {
                return 0;
            }
            else if (battleShip1 != null && battleShip2 == null)
            {
                return 1;
            }
            else if (battleShip1 == null && battleShip2 != null)
            {
                return -1;
            }

            if (battleShip1.Protype.LeagueUnlockLevel < battleShip2.Protype.LeagueUnlockLevel)
            {
                return -1;
            }
            else if (battleShip1.Protype.LeagueUnlockLevel > battleShip2.Protype.LeagueUnlockLevel)
            {
                return 1;
            }

            if (battleShip1.Protype.Quality < battleShip2.Protype.Quality)
            {
                return 1;
            }
            else if (battleShip1.Protype.Quality > battleShip2.Protype.Quality)
            {
                return -1;
            }

            if (battleShip1.Protype.Hp < battleShip2.Protype.Hp)
            {
                return 1;
            }
            else if (battleShip1.Protype.Hp > battleShip2.Protype.Hp)
            {
                return -1;
            }

            if (battleShip1.Protype.Id < battleShip2.Protype.Id)
            {
                return 1;
            }
            else if (battleShip1.Protype.Id > battleShip2.Protype.Id)
            {
                return -1;
            }

            return 0;
        }
    }
}
