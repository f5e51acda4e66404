/*
 * Keeps a fixed list of lineup entry controls in step with the formations of one owner. InitItems
 * must run first: it stores the UIFleet and binds entry i to the owner's formation i, marking the
 * entry whose Id matches the current formation. OnItemSelected, reached from an entry's click,
 * re-marks the entries by Id and forwards the choice to UIFleet. Clear unselects and unbinds them
 * all.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;

using DG.Tweening;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFleetTitleLineupItemsMgr : MonoBehaviour
    {
        public List<UIFleetTitleLineupItemCtrl> itemList;

        private BattleFormation mSelectedBattleFormationItem;

        public BattleFormation SelectedBattleFormationItem
        {
            get { return mSelectedBattleFormationItem; }
        }

        private UIFleet mUIFleet;

        public void OnItemSelected(BattleFormation selectedBattleFormationItem)
        {
            this.mSelectedBattleFormationItem = selectedBattleFormationItem;
            // Compares by Id rather than by reference, so a different object for the same
            // formation still matches. Example: with entries bound to Ids 1, 2 and 3, a click on 2
            // leaves only the second entry selected.
            for (int i = 0; i < itemList.Count; i++)
            {
                var item = itemList[i];
                if (item.BattleFormation.Id.Equals(mSelectedBattleFormationItem.Id))
                {
                    item.SetSelected(true);
                }else
                {
                    item.SetSelected(false);
                }
            }

            mUIFleet.HandleLineupItemSelected(selectedBattleFormationItem);
        }
        
        public void InitItems(BattleFormation selectedBattleFormation, UIFleet uiFleet)
        {
            mUIFleet = uiFleet;
            mSelectedBattleFormationItem = selectedBattleFormation;
            for (int i = 0; i < itemList.Count; i++)
            {
                var item = itemList[i];
                // Assumes the owner's BattleFormationList has at least as many entries as
                // itemList.
                var itemBattleFormation = selectedBattleFormation.Owner.BattleFormationList[i];
                item.SetData(itemBattleFormation, this);
                if (mSelectedBattleFormationItem.Id.Equals(itemBattleFormation.Id))
                {
                    item.SetSelected(true);
                }
                else
                {
                    item.SetSelected(false);
                }
            }
        }

        public void Clear()
        {
            this.mSelectedBattleFormationItem = null;
            for (int i = 0; i < itemList.Count; i++)
            {
                var item = itemList[i];
                item.SetSelected(false);
                item.SetData(null, this);
            }

        }
    }
}
