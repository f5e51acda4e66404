/*
 * Shows a list of newly gained battle ships with their counts. OnInit reads a list of
 * BattleShipCountPair from the first parameter and returns false, without calling the base OnInit,
 * when that list is missing or empty. Once the dialog opens, Refresh resizes the grid's children
 * to match the list and hands each pair to the UIGainBattleShipItemCtrl on the child at the same
 * index.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Ships;

namespace Telnenex.SailCraft.Game.UI.Dialog
{
    /// <summary>
    /// 获得的所有新的海船
    /// </summary>
    public class UIGainBattleShips : UIDialog
    {
        public UIGrid gridGainBattleShips;
        public GameObject prefabBattleShipCountItem;

        List<BattleShipCountPair> mGainedBattleShipCountPairs;

        public override bool OnInit(params object[] param)
        {
            if (param != null && param.Length > 0)
            {
                // Only the first parameter is read, and it must be a List of BattleShipCountPair
                // or this cast throws.
                mGainedBattleShipCountPairs = (List<BattleShipCountPair>)param[0];
                if (mGainedBattleShipCountPairs != null && mGainedBattleShipCountPairs.Count > 0)
                {
                    return base.OnInit(param);
                }
            }
            return false;
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            Refresh();
        }

        void Refresh()
        {
            //调整子节点个数
            if (gridGainBattleShips.transform.childCount > mGainedBattleShipCountPairs.Count)
            {
                // childCount is read again on each pass and the child at index Count is removed
                // each time, so the loop ends only if each destroy takes the child off the grid at
                // once. With 5 children and 3 pairs, index 3 is destroyed twice.
                while (gridGainBattleShips.transform.childCount > mGainedBattleShipCountPairs.Count)
                {
                    NGUITools.Destroy(
                        gridGainBattleShips.transform.GetChild(mGainedBattleShipCountPairs.Count).gameObject);
                }
            }
            else
            {
                while (gridGainBattleShips.transform.childCount < mGainedBattleShipCountPairs.Count)
                {
                    // With 1 child and 3 pairs, two prefab copies are added, leaving exactly one
                    // child per pair.
                    NGUITools.AddChild(gridGainBattleShips.gameObject, prefabBattleShipCountItem);
                }
            }

            //设置数据
            for (int i = 0; i < mGainedBattleShipCountPairs.Count; i++)
            {
                BattleShipCountPair battleShipCountPair = mGainedBattleShipCountPairs[i];

                // Child order matches list order, and every child, old or new, needs this
                // component for SetData to be reached.
                UIGainBattleShipItemCtrl itemCtrl =
                    gridGainBattleShips.transform.GetChild(i).GetComponent<UIGainBattleShipItemCtrl>();

                itemCtrl.SetData(battleShipCountPair);
            }

            // Asks the NGUI grid to lay out its children again now that their number may have
            // changed.
            gridGainBattleShips.repositionNow = true;
        }

        #region 点击事件

        public void OnTapToCloseClick()
        {
            Close();
        }

        #endregion
    }
}
