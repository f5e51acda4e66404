/*
 * Shows the local player's battleships in a scrollable screen, in two five-column grids: ships the
 * player owns, and ships not yet available, which are marked locked or unlocked. Opening the node
 * subscribes to the player's exchange, upgrade and donation-data events, each of which rebuilds
 * the view through Refresh, and closing it unsubscribes them. Refresh reads the saved sort order,
 * sorts both lists, resizes each grid to whole rows of cells and fills them through
 * RefreshScrollView. The sort button cycles Quality, Hp and LeagueLevel, stores the order just
 * applied in PlayerPrefs per player, and refills the existing cells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Localization;



namespace Telnenex.SailCraft.Game.Common
{
    public class UIMyAllBattleShips : UINode
    {
        public UILabel labelbattleShipNum;
        public UILabel labelSortText;
        public UISprite spriteDividingLine;
        public UIGrid gridMyBattleShip;
        public UIGrid gridNotAvailable;
        public UIScrollView scrollView;

        /// <summary>
        /// Template cloned into both grids for every cell; its UIMyBattleShipCtrl is what
        /// RefreshScrollView fills, and cells without one are left untouched.
        /// </summary>
        public GameObject gameObjectMyBattleShipItem;

        /// <summary>
        /// Holds the sort the next button press will apply, not the one shown: each case applies
        /// one order and stores its successor, so Quality leads to Hp, Hp to LeagueLevel and
        /// LeagueLevel back to Quality.
        /// </summary>
        EnumBattleShipSort mEnumBattleShipSort;
        /// <summary>
        /// Taken from the local player on each Refresh and sorted in place by Refresh and by the
        /// sort button; cell i in each grid shows entry i.
        /// </summary>
        List<BattleShipModel> mMyBattleShipList;
        List<NotAvailableBattleShip> mNotAvailableBattleShipList;

        PlayerModel LocalPlayer
        {
            get { return ShareData.Instance.LocalPlayer; }
        }

        /// <summary>
        /// Set from the first open parameter; when true, OnOpenNode scrolls the view back to its
        /// start after refilling it.
        /// </summary>
        private bool scrollRestPosition;

        #region Override
        public override bool OnInit(params object[] param)
        {
            // The first parameter must be a bool or the cast throws; with no parameters the scroll
            // position is kept.
            if (param.Length > 0)
            {
                scrollRestPosition = (bool)param[0];
            }
            else
            {
                scrollRestPosition = false;
            }
            return base.OnInit(param);
        }

        public override void OnOpenNode()
        {
            base.OnOpenNode();
            HomeTown.Instance.SetHomeTownSeaSurfaceActive(true);
            // Each Register method removes the handler before adding it, so opening the node twice
            // still leaves one subscription and one Refresh per event.
            RegisterBattleShipExchangeAndGainEvent();
            RegisterBattleShipUpgradeEvent();
            RegisterDonationShipDataUpdate();
            UIMgr.Instance.Blur(gameObject);
            // Refresh runs before the optional reset so the scroll view measures the rebuilt
            // grids.
            Refresh();
            if (scrollRestPosition)
            {
                scrollView.ResetPosition();
            }
        }

        public override void OnCloseNode()
        {
            // Clears the selection while the cells and lists still exist, before the event
            // handlers are removed.
            SetBattleShipUnSelectStatus();
            UIPopMessage.Close();
            UIMgr.Instance.DismissBlur();
            UnRegisterBattleShipExchangeEvent();
            UnRegisterBattleShipUpgradeEvent();
            UnRegisterDonationShipDataUpdate();
            base.OnCloseNode();
        }

        protected override void Start()
        {
            base.Start();
            // Resets the scroll view once, after the panel is first anchored and its size is
            // known; setting onAnchored to null afterwards drops this handler and any others, so
            // later anchoring no longer moves the list.
            scrollView.panel.onAnchored += () =>
            {
                scrollView.ResetPosition();
                scrollView.UpdatePosition();
                scrollView.panel.onAnchored = null;
            };
        }
        #endregion

        #region Public
        /// <summary>
        /// Turns both grids on or off together with the same flag.
        /// </summary>
        public void SetGridsShowable(bool isAvailable)
        {
            gridMyBattleShip.gameObject.SetActive(isAvailable);
            gridNotAvailable.gameObject.SetActive(isAvailable);
        }
        
        /// <summary>
        /// Rebuilds the whole view: sorts, sizes the grids to full rows, fills the cells and
        /// updates the count label. Used on open and whenever the player's ships change.
        /// </summary>
        void Refresh()
        {
            LoggerSingleton<AppLogger>.Debug("Refresh in UIMyAllBattleShips");

            mMyBattleShipList = LocalPlayer.FleetModel.BattleShipModelList;
            mNotAvailableBattleShipList = LocalPlayer.MyNotAvailableBattleShipModel.NotAvailableBattleShipList;

            string textSortMethod = string.Empty;

            // Applies the saved order, not mEnumBattleShipSort, then stores the next order in the
            // cycle. With nothing saved the order is LeagueLevel, so the first open sorts by
            // league unlock level and the first button press switches to quality.
            switch (GetOrderStatus())
            {
                case EnumBattleShipSort.Quality:
                    mEnumBattleShipSort = EnumBattleShipSort.Hp;
                    textSortMethod = MyLocalization.GetString("text_quality_sort", true);
                    mMyBattleShipList.Sort(FleetModel.BattleShipSortByQuality);
                    mNotAvailableBattleShipList.Sort(LocalPlayer.MyNotAvailableBattleShipModel.BattleShipSortByQuality);
                    break;

                case EnumBattleShipSort.Hp:
                    mEnumBattleShipSort = EnumBattleShipSort.LeagueLevel;
                    textSortMethod = MyLocalization.GetString("text_hp_sort", true);
                    mMyBattleShipList.Sort(FleetModel.BattleShipSortByHp);
                    mNotAvailableBattleShipList.Sort(LocalPlayer.MyNotAvailableBattleShipModel.BattleShipSortByHp);
                    break; 

                case EnumBattleShipSort.LeagueLevel:
                    mEnumBattleShipSort = EnumBattleShipSort.Quality;
                    textSortMethod = MyLocalization.GetString("text_leagueunlocklevel_sort", true);
                    mMyBattleShipList.Sort(FleetModel.BattleShipSortByLeagueUnlockLevel);
                    mNotAvailableBattleShipList.Sort(LocalPlayer.MyNotAvailableBattleShipModel.BattleShipSortByLeagueUnlockLevel);
                    break;

                default:
                    break;
            }

            labelSortText.text = textSortMethod;

            int battleShipCount = mMyBattleShipList.Count;
            int notAvailableBattleShipCount = mNotAvailableBattleShipList.Count;
            // Rounds the ship count up to whole rows of five: 12 ships give 12 / 5 = 2 in integer
            // division and 2.4 as a float, so the row count becomes 3.
            int battleShipLines = mMyBattleShipList.Count / 5;
            float battleShipLinesF = (float)mMyBattleShipList.Count / (float)5;

            if (battleShipLines <battleShipLinesF)
            {
                battleShipLines++;
            }

            // Moves the divider and the second grid down by one cell height per row of owned
            // ships, so with 3 rows and a cell height of 100 the divider sits at y = 459 - 300 =
            // 159 and the second grid at y = 245 - 300 = -55.
            spriteDividingLine.transform.localPosition = new Vector3(0, 459 - gridMyBattleShip.cellHeight * battleShipLines, 0);
            gridNotAvailable.transform.localPosition = new Vector3(-785, 245 - gridMyBattleShip.cellHeight * battleShipLines, 0);

            int notAvailableBattleShipLines = mNotAvailableBattleShipList.Count / 5;
            float notAvailableBattleShipLinesF = (float)mNotAvailableBattleShipList.Count / (float)5;

            if (notAvailableBattleShipLines < notAvailableBattleShipLinesF)
            {
                notAvailableBattleShipLines++;
            }

            // Makes each grid hold exactly five cells per row: 12 ships need 15 cells, so the
            // three extra cells are shown empty by RefreshScrollView. With zero ships the target
            // is zero and all cells are removed.
            if (5 * battleShipLines > gridMyBattleShip.transform.childCount)
            {
                while(5 * battleShipLines > gridMyBattleShip.transform.childCount)
                {
                    NGUITools.AddChild(gridMyBattleShip.gameObject, gameObjectMyBattleShipItem);
                }
            }
            else
            {
                // This loop ends only if destroying child 0 lowers childCount at once; the grid's
                // first child is removed each time until the count matches.
                while (5 * battleShipLines < gridMyBattleShip.transform.childCount)
                {
                    NGUITools.Destroy(gridMyBattleShip.GetChild(0).gameObject);
                }
            }

            if (5 * notAvailableBattleShipLines > gridNotAvailable.transform.childCount)
            {
                while (5 * notAvailableBattleShipLines > gridNotAvailable.transform.childCount)
                {
                    NGUITools.AddChild(gridNotAvailable.gameObject, gameObjectMyBattleShipItem);
                }
            }
            else
            {
                while (5 * notAvailableBattleShipLines < gridNotAvailable.transform.childCount)
                {
                    NGUITools.Destroy(gridNotAvailable.GetChild(0).gameObject);
                }
            }

            RefreshScrollView();

            // Shows owned ships against the total, for example 12 owned and 3 not available gives
            // "12/15".
            labelbattleShipNum.text = string.Format("{0}/{1}",mMyBattleShipList.Count, mMyBattleShipList.Count + mNotAvailableBattleShipList.Count);
        }

        /// <summary>
        /// Fills the cells that already exist without adding or removing any, so it relies on
        /// Refresh having sized both grids to at least the list lengths; the sort button calls it
        /// alone because sorting does not change the counts.
        /// </summary>
        void RefreshScrollView()
        {
            int currentBattleShipCellCount = gridMyBattleShip.transform.childCount;
            int battleShipCount = mMyBattleShipList.Count;
            int currentNotAvailableBattleShipCellCount = gridNotAvailable.transform.childCount;
            int notAvailableBattleShipCount = mNotAvailableBattleShipList.Count;

            for (int i = 0; i < currentBattleShipCellCount; i++)
            {
                UIMyBattleShipCtrl uiMyBattleShipItemCtrl = gridMyBattleShip.GetChild(i).transform.GetComponent<UIMyBattleShipCtrl>();

                // Cells past the end of the list, the padding of the last row, are cleared with
                // SetNoBattleShip.
                if (i < battleShipCount)
                {
                    BattleShipModel battleShip = mMyBattleShipList[i];

                    if (uiMyBattleShipItemCtrl != null)
                    {
                        bool isShipInFormation = LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip.Id);

                        // The formation check picks the status: ships in the current battle
                        // formation are shown as InFormation, all others as Idle; IsNewBattleShip
                        // supplies the new-ship flag.
                        if (isShipInFormation)
                        {
                            uiMyBattleShipItemCtrl.SetBattleShipData(this, battleShip, LocalPlayer.IsNewBattleShip(battleShip.Id), isShipInFormation, UIMyBattleShipCtrl.BattleShipStatusEnum.InFormation);
                        }
                        else
                        {
                            uiMyBattleShipItemCtrl.SetBattleShipData(this, battleShip, LocalPlayer.IsNewBattleShip(battleShip.Id), isShipInFormation, UIMyBattleShipCtrl.BattleShipStatusEnum.Idle);
                        }
                    }
                }
                else
                {
                    if (uiMyBattleShipItemCtrl != null)
                    {
                        uiMyBattleShipItemCtrl.SetNoBattleShip();
                    }
                }
            }

            // With no unavailable ships the second grid and the divider are hidden and their cells
            // are not filled.
            if (notAvailableBattleShipCount <= 0)
            {
                spriteDividingLine.gameObject.SetActive(false);
                gridNotAvailable.gameObject.SetActive(false);
            }
            else
            {
                gridNotAvailable.gameObject.SetActive(true);

                for (int i = 0; i < currentNotAvailableBattleShipCellCount; i++)
                {
                    UIMyBattleShipCtrl uiMyBattleShipItemCtrl = gridNotAvailable.transform.GetChild(i).GetComponent<UIMyBattleShipCtrl>();

                    if (i < notAvailableBattleShipCount)
                    {
                        NotAvailableBattleShip notAvaliableBattleShip = mNotAvailableBattleShipList[i];

                        if (uiMyBattleShipItemCtrl != null)
                        {
                            // The ship's Lock flag picks between the Locked and Unlocked status.
                            if (notAvaliableBattleShip.Lock)
                            {
                                uiMyBattleShipItemCtrl.SetNotAvailableBattleShip(this, notAvaliableBattleShip, UIMyBattleShipCtrl.BattleShipStatusEnum.Locked);
                            }
                            else
                            {
                                uiMyBattleShipItemCtrl.SetNotAvailableBattleShip(this, notAvaliableBattleShip, UIMyBattleShipCtrl.BattleShipStatusEnum.Unlocked);
                            }
                        }
                    }
                    else
                    {
                        if (uiMyBattleShipItemCtrl != null)
                        {
                            uiMyBattleShipItemCtrl.SetNoBattleShip();
                        }
                    }
                }

                // repositionNow asks each grid to lay out its cells again, needed after cells were
                // added, removed or refilled.
                gridNotAvailable.repositionNow = true;
            }

            gridMyBattleShip.repositionNow = true;
        }

        public void OnCloseButtonClick()
        {
            Close();
        }

        /// <summary>
        /// change ship order (by quality, hp or league unlock level)
        /// </summary>
        public void OnSortButtonClick()
        {
            // Clears any selection first, because after sorting the selected cell would show a
            // different ship.
            SetBattleShipUnSelectStatus();

            string textSortMethod = string.Empty;

            // Applies the order in mEnumBattleShipSort, shows its name on the label and as a
            // fading hint, saves it and moves on to the next order. For example, after opening
            // with LeagueLevel saved, the first press sorts by quality, saves Quality and leaves
            // Hp as the next order.
            switch (mEnumBattleShipSort)
            {
                case EnumBattleShipSort.Quality:
                    mEnumBattleShipSort = EnumBattleShipSort.Hp;
                    textSortMethod = MyLocalization.GetString("text_quality_sort", true);
                    mMyBattleShipList.Sort(FleetModel.BattleShipSortByQuality);
                    mNotAvailableBattleShipList.Sort(LocalPlayer.MyNotAvailableBattleShipModel.BattleShipSortByQuality);
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_quality_sort", true), Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1f, 300, true);
                    SaveOrderStatus(EnumBattleShipSort.Quality);
                    break;

                case EnumBattleShipSort.Hp:
                    mEnumBattleShipSort = EnumBattleShipSort.LeagueLevel;
                    textSortMethod = MyLocalization.GetString("text_hp_sort", true);
                    mMyBattleShipList.Sort(FleetModel.BattleShipSortByHp);
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_hp_sort", true), Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1f, 300, true);
                    mNotAvailableBattleShipList.Sort(LocalPlayer.MyNotAvailableBattleShipModel.BattleShipSortByHp);
                    SaveOrderStatus(EnumBattleShipSort.Hp);
                    break;

                case EnumBattleShipSort.LeagueLevel:
                    mEnumBattleShipSort = EnumBattleShipSort.Quality;
                    textSortMethod = MyLocalization.GetString("text_leagueunlocklevel_sort", true);
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_leagueunlocklevel_sort", true), Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1f, 300, true);
                    mMyBattleShipList.Sort(FleetModel.BattleShipSortByLeagueUnlockLevel);
                    mNotAvailableBattleShipList.Sort(LocalPlayer.MyNotAvailableBattleShipModel.BattleShipSortByLeagueUnlockLevel);
                    SaveOrderStatus(EnumBattleShipSort.LeagueLevel);
                    break;

                default:
                    break;
            }

            labelSortText.text = textSortMethod;
            RefreshScrollView();
        }

        /// <summary>
        /// battleship exchang and gain
        /// </summary>
        void RegisterBattleShipExchangeAndGainEvent()
        {
            LocalPlayer.OnBattleShipExchange -= BattleShipExchangeFinish;
            // Removing first keeps exactly one subscription even if the handler is already
            // attached.
            LocalPlayer.OnBattleShipExchange += BattleShipExchangeFinish;
        }

        /// <summary>
        /// battleship exchang and gain.
        /// </summary>
        void UnRegisterBattleShipExchangeEvent()
        {
            LocalPlayer.OnBattleShipExchange -= BattleShipExchangeFinish;
        }

        void RegisterDonationShipDataUpdate()
        {
            // Donation data updates call Refresh directly, since the handler takes no arguments.
            LocalPlayer.OnDoantionShipDataUpdate -= Refresh;
            LocalPlayer.OnDoantionShipDataUpdate += Refresh;
        }

        void UnRegisterDonationShipDataUpdate()
        {
            LocalPlayer.OnDoantionShipDataUpdate -= Refresh;
        }

        /// <summary>
        /// battleship exchang and gain.
        /// </summary>
        public void BattleShipExchangeFinish(ShipModel battleShip)
        {
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_exchange_newbattleship", true), battleShip.GetShipNameText()), Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3, 1f, 300, true);
            Refresh();
            SetBattleShipUnSelectStatus();
        }

        void RegisterBattleShipUpgradeEvent()
        {
            LocalPlayer.OnBattleShipUpgrade -= BattleShipUpgradeFinish;
            LocalPlayer.OnBattleShipUpgrade += BattleShipUpgradeFinish;
        }

        void UnRegisterBattleShipUpgradeEvent()
        {
            LocalPlayer.OnBattleShipUpgrade -= BattleShipUpgradeFinish;
        }

        /// <summary>
        /// Both arguments are ignored; any upgrade rebuilds the whole view.
        /// </summary>
        void BattleShipUpgradeFinish(ShipModel battleShip, bool battleFormationChanged)
        {
            Refresh();
        }

        /// <summary>
        /// get saved battleship order, defaults to league level
        /// </summary>
        EnumBattleShipSort GetOrderStatus()
        {
            // The key includes the player's Uin, so each account on the device keeps its own
            // order.
            string battleShipOrderKey = string.Format("{0}{1}", LocalPlayer.Uin, "_order_status");
            EnumBattleShipSort orderStatus = EnumBattleShipSort.LeagueLevel;

            // When no value is stored, the LeagueLevel default is written and saved at once, so
            // later reads find the key.
            if(PlayerPrefs.HasKey(battleShipOrderKey))
            {
                orderStatus = (EnumBattleShipSort)PlayerPrefs.GetInt(battleShipOrderKey);
            }
            else
            {
                PlayerPrefs.SetInt(battleShipOrderKey, (int)orderStatus);
                PlayerPrefs.Save();
            }

            return orderStatus;
        }
        
        /// <summary>
        /// Stores the order just applied, which GetOrderStatus returns on the next open.
        /// </summary>
        void SaveOrderStatus(EnumBattleShipSort sortStatus)
        {
            string battleShipOrderKey = string.Format("{0}{1}", LocalPlayer.Uin, "_order_status");

            PlayerPrefs.SetInt(battleShipOrderKey, (int)sortStatus);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Clears the first selected cell it finds and stops, so it removes at most one selection.
        /// It checks the owned grid first, then the unavailable one, and reads as many cells as
        /// each list has entries, which Refresh guarantees exist.
        /// </summary>
        public void SetBattleShipUnSelectStatus()
        {
            int battleShipsCount = mMyBattleShipList.Count;

            for (int i = 0; i < battleShipsCount; i++)
            {
                UIMyBattleShipCtrl uIMyBattleShipItemCtrl = gridMyBattleShip.GetChild(i).transform.GetComponent<UIMyBattleShipCtrl>();

                if (uIMyBattleShipItemCtrl.spriteSelect.gameObject.activeSelf == true)
                {
                    // Stops the highlight tween and hides the light frame and the selection mark.
                    uIMyBattleShipItemCtrl.tweenAlpha.enabled = false;
                    uIMyBattleShipItemCtrl.spriteLightFrame.alpha = 0;
                    uIMyBattleShipItemCtrl.spriteLightFrame.gameObject.SetActive(false);
                    uIMyBattleShipItemCtrl.spriteSelect.gameObject.SetActive(false);
                    return; 
                }
            }

            int notAvailableBattleShipsCount  =mNotAvailableBattleShipList.Count;

            for(int i = 0; i < notAvailableBattleShipsCount; i++)
            {
                UIMyBattleShipCtrl uIMyBattleShipItemCtrl = gridNotAvailable.transform.GetChild(i).GetComponent<UIMyBattleShipCtrl>();

                if(uIMyBattleShipItemCtrl.spriteSelect.gameObject.activeSelf == true)
                {
                    uIMyBattleShipItemCtrl.spriteLightFrame.alpha = 0;
                    uIMyBattleShipItemCtrl.tweenAlpha.enabled = false;
                    uIMyBattleShipItemCtrl.spriteLightFrame.gameObject.SetActive(false);
                    uIMyBattleShipItemCtrl.spriteSelect.gameObject.SetActive(false);
                    return; 
                }
            }
        }
        #endregion

        #region Enum
        /// <summary>
        /// PlayerPrefs stores these as their integer values 0, 1 and 2, so reordering or inserting
        /// members changes what an already saved order means.
        /// </summary>
        enum EnumBattleShipSort
        {
            Quality,
            Hp,
            LeagueLevel
        };
        #endregion
    }
}
