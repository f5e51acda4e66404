/*
 * Fills a main quest reward card for a chest: name, gold amount, total card count, icon and one
 * row per ship rarity. One SetData overload reads a ChestModel with its actual per-rarity card
 * counts. The other reads a ChestProtype and derives epic and rare counts from the total card
 * count and the card weights. Both clear the rarity list, fill it and then call
 * RefreshGainBattleShipTypeCountPairs, which resizes the grid to the list and toggles the gain
 * label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Chest;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIMainQuestRewardChestCtrl : MonoBehaviour
    {

        public UILabel labelChestName;
        public UILabel labelCoinNum;
        public UILabel labelTotalShipNum;

        public UISprite spriteChestIcon;

        public UIGrid gridBattleShip;
        public UILabel labelGain;
        public GameObject gameObjectBattleShip;

        private ChestProtype mChestProtype;
        private Chest.ChestModel mChestModel;

        /// <summary>
        /// One rarity row: the icon sprite name and how many cards of that rarity the chest holds.
        /// </summary>
        private struct BattleShipTypeCountPair
        {
            public string icon;
            public int count;
        }

        private List<BattleShipTypeCountPair> BattleShipTypeCountPairList = new List<BattleShipTypeCountPair>();

        public void SetData(ChestModel chestModel)
        {
            mChestModel = chestModel;

            // Clearing first keeps rows from an earlier SetData call from piling up.
            this.BattleShipTypeCountPairList.Clear();
            labelChestName.text = mChestModel.ChestName;
            // Equal minimum and maximum show one number; otherwise a range, e.g. 100 and 250 give
            // "100-250".
            if (mChestModel.MinGold == mChestModel.MaxGold)
            {
                labelCoinNum.text = mChestModel.MinGold.ToString();
            }
            else
            {
                labelCoinNum.text = string.Format("{0}-{1}", mChestModel.MinGold, mChestModel.MaxGold);
            }
            
            labelTotalShipNum.text = mChestModel.TotalCardNum.ToString();
           

            // Only rarities with at least one card get a row, added in the order epic, rare,
            // legendary.
            if (mChestModel.epicCardNum > 0)
            {
                BattleShipTypeCountPair pair;
                pair.icon = "img_ship_epic";
                pair.count = mChestModel.epicCardNum;
                BattleShipTypeCountPairList.Add(pair);
            }

            if (mChestModel.rareCardNum > 0)
            {
                BattleShipTypeCountPair pair;
                pair.icon = "img_ship_rare";
                pair.count = mChestModel.rareCardNum;
                BattleShipTypeCountPairList.Add(pair);
            }

            if (mChestModel.legendaryCardNum > 0)
            {
                BattleShipTypeCountPair pair;
                pair.icon = "img_ship_legendary";
                pair.count = mChestModel.legendaryCardNum;
                BattleShipTypeCountPairList.Add(pair);
            }

            spriteChestIcon.spriteName = mChestModel.Protype.Icon;

            RefreshGainBattleShipTypeCountPairs();
        }

        public void SetData(ChestProtype chestProtype)
        {
            mChestProtype = chestProtype;

            this.BattleShipTypeCountPairList.Clear();
            labelChestName.text = MyLocalization.GetString(mChestProtype.NameKey, true);
            if (mChestProtype.MinGold == mChestProtype.MaxGold)
            {
                labelCoinNum.text = mChestProtype.MinGold.ToString();
            }
            else
            {
                labelCoinNum.text = string.Format("{0}-{1}", mChestProtype.MinGold, mChestProtype.MaxGold);
            }
            labelTotalShipNum.text = mChestProtype.TotalCardCount.ToString();

            spriteChestIcon.spriteName = mChestProtype.Icon;

            // Each estimate is the total card count divided by that rarity's weight, floored; e.g.
            // 20 cards with a violet weight of 8 give an epic count of 2. A prototype yields no
            // legendary row.
            int epicNum = Convert.ToInt32(Math.Floor(Convert.ToDouble(mChestProtype.TotalCardCount / mChestProtype.VioletCardWeight)));
            int rareNum = Convert.ToInt32(Math.Floor(Convert.ToDouble(mChestProtype.TotalCardCount / mChestProtype.BlueCardWeight)));

            if (epicNum > 0)
            {
                BattleShipTypeCountPair pair;
                pair.icon = "img_ship_epic";
                pair.count = epicNum;
                BattleShipTypeCountPairList.Add(pair);
            }

            if (rareNum > 0)
            {
                BattleShipTypeCountPair pair;
                pair.icon = "img_ship_rare";
                pair.count = rareNum;
                BattleShipTypeCountPairList.Add(pair);
            }

            RefreshGainBattleShipTypeCountPairs();
        }

        /// <summary>
        /// Matches the grid's child count to the row count before filling, adding copies of
        /// gameObjectBattleShip or removing children from the front.
        /// </summary>
        private void RefreshGainBattleShipTypeCountPairs()
        {
            int listCount = BattleShipTypeCountPairList.Count;
            if (listCount > gridBattleShip.transform.childCount)
            {
                while (listCount > gridBattleShip.transform.childCount)
                {
                    NGUITools.AddChild(gridBattleShip.gameObject, gameObjectBattleShip);
                }
            }
            else
            {
                while (listCount < gridBattleShip.transform.childCount)
                {
                    NGUITools.Destroy(gridBattleShip.transform.GetChild(0));
                }
            }

            for (int i = 0; i < listCount; i++)
            {
                // Each child has to carry UIBattleShipTypeAndNumCtrl, since the result is used
                // without a null check.
                UIBattleShipTypeAndNumCtrl ctrl = gridBattleShip.GetChild(i).GetComponent<UIBattleShipTypeAndNumCtrl>();
                BattleShipTypeCountPair pair = BattleShipTypeCountPairList[i];
                ctrl.SetData(pair.icon, pair.count);
            }

            gridBattleShip.repositionNow = true;

            // The gain label shows only when at least one rarity row exists.
            if (listCount > 0)
            {
                labelGain.gameObject.SetActive(true);
            }
            else
            {
                labelGain.gameObject.SetActive(false);
            }
        }
    }
}
