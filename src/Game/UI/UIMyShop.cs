/*
 * Runs the in-game shop screen, which has four tabs (coins, battleships, treasure chests and
 * gems), each a scroll view that draws its cells from the matching list in ShopData. OpenShop
 * either pushes the node with a tab type, which OnInit reads, or switches the tab on a shop that
 * is already showing. OnOpenNode selects that tab and asks the server for the goods list, and a
 * successful reply refreshes whichever tab is on. Each tab handles clicks in its own way: coins
 * ask for confirmation and then buy, chests open an info dialog and buy through RequestBuyChest,
 * gems start an in-app purchase, and battleships open an info dialog and refresh the list when it
 * closes. While the battleship tab is on, a TimeMgr timer counts down to the next ship refresh and
 * reloads the list when the countdown runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Telnenex.SailCraft;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.UI.UIScrollItems;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIMyShop : UINode
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so Instance is null whenever no shop object is
        /// alive.
        /// </summary>
        private static UIMyShop mInstance;
        public static UIMyShop Instance
        {
            get { return UIMyShop.mInstance; }
        }
        /// <summary>
        /// Defaults to the battleship tab. OnInit, OpenShop, SetTabActive and each tab handler
        /// overwrite it, so it always holds the tab that was opened most recently.
        /// </summary>
        MyShopSubType mShopSubType = MyShopSubType.TYPE_BATTLESHIP;

        public UIResourceProgress goldResourceBar;

        [Space(10)]
        public GameObject treasureChestObject;
        public GameObject battleShipObject;
        public GameObject coinObject;
        public GameObject gemObject;

        [Space(10)]
        public UIToggle toggleTreasureChest;
        public UIToggle toggleBattleShip;
        public UIToggle toggleCoin;
        public UIToggle toggleGem;

        [Space(10)]
        public UISuperScrollViewImpl scrollViewTreasureChest;
        public UISuperScrollViewImpl scrollViewBattleShip;
        public UISuperScrollViewImpl scrollViewCoin;
        public UISuperScrollViewImpl scrollViewGem;

        [Space(10)]
        public UISprite spriteNoticeTreasureChest;
        public UISprite spriteNoticeBattleShip;
        public UISprite spriteNoticeCoin;
        public UISprite spriteNoticeGem;

        [Space(10)]
        public GameObject waitting;
        public UILabel labelRefreshCountDown;

        /// <summary>
        /// The cell and click delegates are wired here, before Start or OnOpenNode refresh any
        /// scroll view. A refresh that ran before this wiring would have no callbacks to fill the
        /// cells.
        /// </summary>
        void Awake()
        {
            mInstance = this;
            scrollViewCoin._onInitializeItemDelegate = RefreshCoinItem;
            scrollViewCoin._onClickItemDelegate = OnCoinItemClick;

            scrollViewTreasureChest._onInitializeItemDelegate = RefreshTreasureChestItem;
            scrollViewTreasureChest._onClickItemDelegate = OnTreasureChestItemClick;

            scrollViewGem._onInitializeItemDelegate = RefreshGemItem;
            scrollViewGem._onClickItemDelegate = OnGemItemClick;

            scrollViewBattleShip._onInitializeItemDelegate = RefreshBattleShipItem;
            scrollViewBattleShip._onClickItemDelegate = OnBattleShipItemClick;
        }

        public override bool OnInit(params object[] param)
        {
            // When a parameter is passed, param[0] must be a boxed MyShopSubType or the cast
            // throws. With no parameters the previous or default tab is kept.
            if (param.Length > 0)
            {
                mShopSubType = (MyShopSubType)param[0];
            }
            HomeTown.Instance.SetHomeTownSeaSurfaceActive(true);
            return base.OnInit();
        }

        public override void OnOpenNode()
        {
            base.OnOpenNode();
            // Paired with DismissBlur in OnCloseNode.
            UIMgr.Instance.Blur(gameObject);
            // The tab is selected before the request, so its toggle handler first shows whatever
            // ShopData already holds. RequestGoodsList then redraws it when fresh data arrives.
            SetTabActive(this.mShopSubType);
            RequestGoodsList();

            this.GetComponent<UIPanel>().Refresh();

            SDKBridge.Instance.OnUIMyShopOpen();
        }

        protected override void Start()
        {
            base.Start();
            // Start runs once per object and refreshes every tab whose toggle is already on.
            RefreshScrollView();
        }

        public override void OnCloseNode()
        {
            UIMgr.Instance.DismissBlur();
            // Drops the battleship countdown timer so it stops ticking and stops requesting the
            // list while the shop is closed.
            TimeMgr.Instance.RemoveTimer(RefreshLabelCountDown);
            base.OnCloseNode();
        }

        void OnDestroy()
        {
            // TimeMgr may already be gone during teardown, so it is checked before the timer is
            // removed.
            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(RefreshLabelCountDown);
            }
            mInstance = null;
        }

        //Coin
        public void OnTabCoinSelected()
        {
            // The handler only acts when this toggle is the one raising the change. SetTabState
            // sets UIToggle.current by hand to pass this check when it re-fires a toggle that is
            // already on.
            if(UIToggle.current != null && UIToggle.current == toggleCoin)
            {
                if(toggleCoin.value)
                {
                    coinObject.SetActive(true);
                    scrollViewCoin.RefreshScrollView(ShopData.Instance.goldList.Count, true);
                    mShopSubType = MyShopSubType.TYPE_COIN;
                }
                else
                {
                    coinObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starting point for the coin fly effect after a purchase. If no cell has been clicked it
        /// is null, and OnBuyCoinSuccess starts the effect from the scroll view instead.
        /// </summary>
        private GameObject mLastClickCoinItem;
        private void RefreshCoinItem(GameObject go, int finalIndex)
        {
            // An index outside goldList hides the cell rather than binding stale data. The same
            // guard appears in every Refresh…Item method.
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.goldList.Count)
            {
                go.SetActive(false);
                return;
            }

            GoldShopItem data = ShopData.Instance.goldList[finalIndex];
            UIMyShopScrollItem_Coin item = go.GetComponent<UIMyShopScrollItem_Coin>();
            item.SetData(data);
        }

        private void OnCoinItemClick(GameObject go, int finalIndex)
        {
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.goldList.Count)
            {
                return;
            }

            mLastClickCoinItem = go;
            UIMyShopScrollItem_Coin scrollItem = go.GetComponent<UIMyShopScrollItem_Coin>();
            if(scrollItem.Data != null)
            {
                SDKBridge.Instance.OnUIMyShopGoldItemClick(scrollItem.Data);

                // Only GemNotEnough cuts the flow short, by sending the player to the gem
                // shortfall handling. Every other result goes on to the confirmation box.
                if(CostStruct.IsEnoughCost(scrollItem.Data.Cost) == EnumFaildType.GemNotEnough)
                {
                    UIUtils.HandleGemNotEnough();
                    return;
                }

                // The buy request is sent only from the confirm button's callback. Its success and
                // failure are handled by OnBuyCoinSuccess and OnBuyCoinFailed.
                UIMessageBox.Instance.Show(UIMessageBox.Title_Buy, string.Format(UIMessageBox.Desc_Ensure_Buy, MyLocalization.GetString(scrollItem.Data.nameKey)),
                                           UIMessageBox.Btn_Sure, () =>
                                           {
                                               ShopData.Instance.RequestBuyGold(scrollItem.Data.Id, OnBuyCoinSuccess, OnBuyCoinFailed);
                                           }, null, null);
            }
        }

        /// <summary>
        /// Reloads the goods list only after the coin effect has finished, so the list redraws once
        /// the animation is over.
        /// </summary>
        void OnGetCoinEffectFinished()
        {
            RequestGoodsList();
        }

        private void OnBuyCoinSuccess(int itemId)
        {
            // Looks the purchased item up again by the id the server returned, and uses its count
            // both in the hint text and as the effect amount.
            GoldShopItem data = ShopData.Instance.GetGoldShopItem(itemId);
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(string.Format(MyLocalization.GetString("text_tips_buy_gold_received"), data.count), 
                                                          Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f);
            Transform t;
            if(mLastClickCoinItem != null)
            {
                t = mLastClickCoinItem.transform;
            }
            else
            {
                t = scrollViewCoin.transform;
            }
            SoundManager.Instance.PlaySoundEffect("sfx_menu_collectcoins_once");
            // The label of the scroll view's first cell is passed to the effect. GetItem(0) must
            // return a cell carrying UIMyShopScrollItem_Coin.
            UIMyShopScrollItem_Coin item = scrollViewCoin.GetItem(0).GetComponent<UIMyShopScrollItem_Coin>();
            EffectManager.PlayUIEffect(UIEffecType.Coin, t.gameObject.layer, t.position, goldResourceBar,
                                        scrollViewCoin.ScrollView.panel, item.labelCoinCount, Quaternion.identity, false, data.count, true, OnGetCoinEffectFinished);
        }

        private void OnBuyCoinFailed()
        {
            // Once the player presses OK, the list is requested again so the tab matches the
            // server after the failed purchase.
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Buy, UIMessageBox.Desc_Buy_Failed, UIMessageBox.Btn_Sure,
                                             () =>
                                             {
                                                 RequestGoodsList();
                                             }, null);
        }

        //TreasureChest
        public void OnTabTreasureChestSelected()
        {
            if(UIToggle.current != null && UIToggle.current == toggleTreasureChest)
            {
                if(toggleTreasureChest.value)
                {
                    treasureChestObject.SetActive(true);
                    // Same pattern as the coin tab: show the content, rebuild the scroll view for
                    // chestList.Count cells and record the tab.
                    scrollViewTreasureChest.RefreshScrollView(ShopData.Instance.chestList.Count, true);
                    mShopSubType = MyShopSubType.TYPE_TREASURECHEST;
                }
                else
                {
                    treasureChestObject.SetActive(false);
                }
            }
        }

        private void RefreshTreasureChestItem(GameObject go, int finalIndex)
        {
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.chestList.Count)
            {
                go.SetActive(false);
                return;
            }

            ChestShopItem data = ShopData.Instance.chestList[finalIndex];
            UIMyShopScrollItem_TreasureChest item = go.GetComponent<UIMyShopScrollItem_TreasureChest>();
            item.SetData(data);
        }

        private void OnTreasureChestItemClick(GameObject go, int finalIndex)
        {
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.chestList.Count)
            {
                return;
            }

            UIMyShopScrollItem_TreasureChest scrollItem = go.GetComponent<UIMyShopScrollItem_TreasureChest>();
            if(scrollItem.Data != null)
            {
                SDKBridge.Instance.OnUIMyShopChestItemClick(scrollItem.Data);

                // No purchase happens here. The dialog receives the chest id, cost and shop item
                // id, and RequestBuyChest is public so a caller can start the buy.
                UIDialogManager.Instance.OpenDialog("UITreasureChestInfo", true, null, 
                                      TreasureChestShowType.OnlyLeagueInLeft,
                                      scrollItem.Data.ChestId,
                                      scrollItem.Data.Cost,
                                      scrollItem.Data.Id);
            }
        }

        /// <summary>
        /// Chains OnBuyTreasureChestSuccess after the caller's callback, if one was given. If
        /// onCompleted is null, the combined delegate is just OnBuyTreasureChestSuccess.
        /// </summary>
        public void RequestBuyChest(int itemId, Action<int, ChestResult> onCompleted = null)
        {
            onCompleted += OnBuyTreasureChestSuccess;
            ShopData.Instance.RequestBuyChest(itemId, onCompleted, OnBuyTreasureChestFailed);
        }

        private void OnBuyTreasureChestSuccess(int chestId, ChestResult result)
        {
            // Ship assets are loaded in a coroutine, so the purchase callback returns at once and
            // the chest screen opens only when the assets are ready.
            CoroutineUtil.StartMonoCoroutine(PreloadShips(chestId, result));
        }

        /// <summary>
        /// Builds the OpenedChest description from the shop item's prototype, the player's league
        /// level and the server result, waits for its ship assets, and then pushes the
        /// chest-opening screen with that description and the id as a string.
        /// </summary>
        IEnumerator PreloadShips(int chestId, ChestResult result)
        {
            // The same key is used in Hide below, which closes this loading indicator once the
            // preload has finished.
            UILoading.Instance.Show("loading_chest_ship", 0f, -1f);
            // GetChestShopItem must return an item for this id, because shopItem is used without a
            // null check.
            ChestShopItem shopItem = ShopData.Instance.GetChestShopItem(chestId);
            OpenedChest openedChesstInfo = new OpenedChest();
            openedChesstInfo.leagueLevel = ShareData.Instance.LocalPlayer.LeagueLevel;
            openedChesstInfo.ComeFromShop = true;
            openedChesstInfo.ChestProtype = shopItem.Protype;
            openedChesstInfo.ChestResult = result;
			openedChesstInfo.CreateShipView();
            yield return CoroutineUtil.StartMonoCoroutine(openedChesstInfo.PreLoadShipAssets());
            UILoading.Instance.Hide("loading_chest_ship");

            UINode node = UIMgr.Instance.GetUI("UIOpenChest");
            // A UIOpenChest that is still showing is closed first, so the push below starts from a
            // fresh screen.
            if(node != null && node.gameObject.activeSelf)
            {
                node.Close();
            }

            UIMgr.Instance.Push("UIOpenChest", null, false, openedChesstInfo, chestId.ToString());
        }

        private void OnBuyTreasureChestFailed()
        {
            // Same recovery as the coin failure: confirm, then reload the list.
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Buy, UIMessageBox.Desc_Buy_Failed, UIMessageBox.Btn_Sure,
                                             () =>
                                             {
                                                 RequestGoodsList();
                                             }, null);
        }

        //Gem
        public void OnTabGemSelected()
        {
            if(UIToggle.current != null && UIToggle.current == toggleGem)
            {
                if(toggleGem.value)
                {
                    gemObject.SetActive(true);
                    scrollViewGem.RefreshScrollView(ShopData.Instance.iapList.Count, true);
                    mShopSubType = MyShopSubType.TYPE_GEM;
                    // Scrolls the gem list from its end back to the front. mEnableMove limits this
                    // to the first time it runs on this object.
                    MoveFromEndToFront();
                }
                else
                {
                    gemObject.SetActive(false);
                }
            }
        }

        private void RefreshGemItem(GameObject go, int finalIndex)
        {
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.iapList.Count)
            {
                go.SetActive(false);
                return;
            }

            IAPShopItem data = ShopData.Instance.iapList[finalIndex];
            UIMyShopScrollItem_Gem item = go.GetComponent<UIMyShopScrollItem_Gem>();
            item.SetData(data);
        }

        private void OnGemItemClick(GameObject go, int finalIndex)
        {
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.iapList.Count)
            {
                return;
            }

            UIMyShopScrollItem_Gem scrollItem = go.GetComponent<UIMyShopScrollItem_Gem>();
            if(scrollItem.Data != null)
            {
                SDKBridge.Instance.OnUIMyShopIAPItemClick(scrollItem.Data);
                // Purchases go by store product id. The three callbacks cover success, failure and
                // cancellation.
                ShopData.Instance.RequestBuyGem(scrollItem.Data.ProductId, OnBuyGemSuccess, OnBuyGemFailed, OnBuyGemCanceled);
            }
        }

        private void OnBuyGemFailed()
        {
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Buy, UIMessageBox.Desc_Buy_Failed, UIMessageBox.Btn_Sure);
        }

        private void OnBuyGemSuccess(string transId)
        {
            LoggerSingleton<AppLogger>.Info("Buy Gem Success, transId : {0}", transId);
            // Logs the call stack along with the transaction id.
            LoggerSingleton<AppLogger>.Info(UnityEngine.StackTraceUtility.ExtractStackTrace());
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Buy, UIMessageBox.Desc_Buy_Success, UIMessageBox.Btn_Sure);
        }

        private void OnBuyGemCanceled()
        {
            LoggerSingleton<AppLogger>.Warn("Buy Gem Canceled.");
        }

        /// <summary>
        /// Jumps the gem list without animation to the last position, clamped to the scroll
        /// maximum, then animates it back to index 0. With itemSize 200, six items and an 800-wide
        /// panel, the max is ceil(1200 − 800) = 400, so the list jumps to 400 and tweens back to 0.
        /// mEnableMove is cleared only after a move has run, so an empty list leaves the move
        /// pending for a later call.
        /// </summary>
        void MoveFromEndToFront()
        {
            if(mEnableMove == false)
            {
                return;
            }
            if(ShopData.Instance.iapList.Count <= 0)
            {
                return;
            }
            MoveToIndex(scrollViewGem, ShopData.Instance.iapList.Count, false);
            MoveToIndex(scrollViewGem, 0, true);
            mEnableMove = false;
        }

        //BattleShip
        public void OnTabBattleShipSelected()
        {
            if(UIToggle.current != null && UIToggle.current == toggleBattleShip)
            {
                if(toggleBattleShip.value)
                {
                    battleShipObject.SetActive(true);
                    // Cells are rebuilt before DoShipCardAnimation, because that method animates
                    // the child objects that are active at this point.
                    scrollViewBattleShip.RefreshScrollView(ShopData.Instance.battleShipList.Count, true);
                    DoShipCardAnimation();
                    // This raw-seconds text is replaced at once by RefreshLabelCountDown's
                    // formatted text whenever time remains. It stays only when the countdown has
                    // already run out.
                    labelRefreshCountDown.text = string.Format(MyLocalization.GetString("text_shop_refresh_count_down"), ShopData.Instance.timeToRefreshShip);
                    RefreshLabelCountDown();
                    // Added each time the tab is turned on and removed when it is turned off or
                    // the shop closes.
                    TimeMgr.Instance.AddTimer(RefreshLabelCountDown);
                    mShopSubType = MyShopSubType.TYPE_BATTLESHIP;
                    // Opening the tab counts as seeing the ship refresh, so the flag is cleared
                    // and the tab's notice dot is hidden.
                    ShopData.Instance.HasBattleShipTabRefreshed = false;
                    spriteNoticeBattleShip.gameObject.SetActive(false);
                }
                else
                {
                    battleShipObject.SetActive(false);
                    TimeMgr.Instance.RemoveTimer(RefreshLabelCountDown);
                }
            }
        }

        /// <summary>
        /// Called on every TimeMgr tick while the battleship tab is on. Once timeToRefreshShip is
        /// zero or less, it requests the goods list instead, and does so again on each tick for as
        /// long as the value stays there.
        /// </summary>
        private void RefreshLabelCountDown()
        {
            if(ShopData.Instance.timeToRefreshShip > 0)
            {
                labelRefreshCountDown.text = string.Format(MyLocalization.GetString("text_shop_refresh_count_down"), TimeUtils.GetTimeString(ShopData.Instance.timeToRefreshShip));
            }
            else
            {
                RequestGoodsList();
            }
        }

        private void RefreshBattleShipItem(GameObject go, int finalIndex)
        {
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.battleShipList.Count)
            {
                go.SetActive(false);
                return;
            }

            BattleShipShopItem data = ShopData.Instance.battleShipList[finalIndex];
            UIMyShopScrollItem_BattleShip item = go.GetComponent<UIMyShopScrollItem_BattleShip>();
            item.SetData(data);
        }

        private void OnBattleShipItemClick(GameObject go, int finalIndex)
        {
            if(finalIndex < 0 || finalIndex >= ShopData.Instance.battleShipList.Count)
            {
                return;
            }

            BattleShipShopItem data = ShopData.Instance.battleShipList[finalIndex];

            // The dialog is opened first and then looked up by the same name to subscribe to its
            // close event. GetDialog must return a UIShopBattleShipInfo here.
            UIDialogManager.Instance.OpenDialog("UIShopBattleShipInfo", true, null, data);

            UIShopBattleShipInfo info = UIDialogManager.Instance.GetDialog("UIShopBattleShipInfo") as UIShopBattleShipInfo;
            info.onDialogClosed += OnUIShopBattleShipInfoClosed;
        }

        private void OnUIShopBattleShipInfoClosed()
        {
            UIShopBattleShipInfo info = UIDialogManager.Instance.GetDialog("UIShopBattleShipInfo") as UIShopBattleShipInfo;
            // Unsubscribes on close so that opening the dialog again does not stack a second
            // handler.
            info.onDialogClosed -= OnUIShopBattleShipInfoClosed;

            // Redraws the active tabs after the dialog closes.
            RefreshScrollView();
        }

        /// <summary>
        /// Lets the card-turn animation play once. DoShipCardAnimation clears it, OnMessageDot
        /// clears it while the battleship tab is on, and only the ShouldDoAnimation setter can turn
        /// it back on.
        /// </summary>
        private bool mShouldDoAnimation = true;
        public bool ShouldDoAnimation
        {
            get { return mShouldDoAnimation; }
            set { mShouldDoAnimation = value; }
        }

        /// <summary>
        /// Do the "card turn" animation for the battleship list.
        /// </summary>
        void DoShipCardAnimation()
        {
            // Skips the animation when it has already played or when there are no ships to show.
            if(mShouldDoAnimation == false || ShopData.Instance.battleShipList.Count <= 0)
            {
                return;
            }

            mShouldDoAnimation = false;
            mCardCount = 0;

            SoundManager.Instance.PlaySoundEffect("sfx_shop_shipcard_once");

            //--增加动画延迟播放
            for(int i = 0; i < scrollViewBattleShip.SuperWrapContent.transform.childCount; i++)
            {
                Transform tra = scrollViewBattleShip.SuperWrapContent.transform.GetChild(i);

                if(tra.gameObject.activeSelf)
                {
                    mCardCount++;
                    UIMyShopScrollItem_BattleShip scrollItem = tra.GetComponent<UIMyShopScrollItem_BattleShip>();
                    scrollItem.DoTurnAnimation(0.1f * (i + 1), OnSingleBattleShipItemAnimationFinished);
                }
            }
        }

        /// <summary>
        /// Raised for each card animation started and lowered by each completion callback.
        /// </summary>
        private int mCardCount = 0;

        void OnSingleBattleShipItemAnimationFinished()
        {
            mCardCount--;
        }

        //Scroll View Related.
        void RefreshScrollView()
        {
            if(toggleCoin.value)
            {
                scrollViewCoin.RefreshScrollView(ShopData.Instance.goldList.Count, true);
                scrollViewCoin.ScrollView.ResetPosition();
            }

            if(toggleGem.value)
            {
                scrollViewGem.RefreshScrollView(ShopData.Instance.iapList.Count, true);
                scrollViewGem.ScrollView.ResetPosition();
                MoveFromEndToFront();
            }

            if(toggleTreasureChest.value)
            {
                scrollViewTreasureChest.RefreshScrollView(ShopData.Instance.chestList.Count, true);
                scrollViewTreasureChest.ScrollView.ResetPosition();
            }

            if(toggleBattleShip.value)
            {
                scrollViewBattleShip.RefreshScrollView(ShopData.Instance.battleShipList.Count, true);
                scrollViewBattleShip.ScrollView.ResetPosition();
                DoShipCardAnimation();
            }
        }

        /// <summary>
        /// Request the goods list from the server.
        /// </summary>
        private void RequestGoodsList()
        {
            waitting.SetActive(true);
            // Both callbacks clear the waiting indicator, so one of them must always be invoked
            // for it to go away.
            ShopData.Instance.RequestGoodsList(OnRequestGoodsListSuccess, OnRequestGoodsListFailed);
        }

        private void OnRequestGoodsListSuccess()
        {
            waitting.SetActive(false);
            RefreshScrollView();
            // The chest notice follows whether any restricted chest can be bought. The battleship
            // notice follows the refresh flag, which opening the battleship tab clears.
            spriteNoticeTreasureChest.gameObject.SetActive(ShopData.Instance.CanBuyAnyRestrictChest());
            spriteNoticeBattleShip.gameObject.SetActive(ShopData.Instance.HasBattleShipTabRefreshed);
        }

        /// <summary>
        /// On failure all four content objects are hidden, while the toggles keep their state.
        /// </summary>
        private void OnRequestGoodsListFailed()
        {
            waitting.SetActive(false);
            coinObject.SetActive(false);
            gemObject.SetActive(false);
            treasureChestObject.SetActive(false);
            battleShipObject.SetActive(false);
        }

        public override void OnMessageDot(params object[] args)
        {
            // Expects a feature id string in args[0] and a boxed int in args[1]. Fewer than two
            // arguments are passed to nothing, not even the base handler.
            if(args.Length < 2)
            {
                return;
            }

            string featureID = args[0] as string;
            int dotCount = (int)args[1];
            if(featureID == "shop.battleship")
            {
                // While the battleship tab is on, the new refresh counts as seen and the card
                // animation is suppressed, so the reload below does not replay it.
                if(toggleBattleShip.value)
                {
                    ShopData.Instance.HasBattleShipTabRefreshed = false;
                    mShouldDoAnimation = false;
                }

                spriteNoticeBattleShip.gameObject.SetActive(ShopData.Instance.HasBattleShipTabRefreshed);
                //重新请求商品数据，并刷新列表
                RequestGoodsList();
            }
            base.OnMessageDot(args);
        }

        //Tab Select Related.

        public void SetTabState(UIToggle toggle, bool value)
        {
            // Setting value to true on a toggle that is already on raises no change, so its
            // onChange is executed by hand, with UIToggle.current pointing at it so the tab
            // handler's check passes. current is then reset to null. When the toggle is off, value
            // is simply assigned.
            if(toggle.value)
            {
                UIToggle.current = toggle;
                EventDelegate.Execute(toggle.onChange);
                UIToggle.current = null;
            }
            else
            {
                toggle.value = value;
            }
        }

        /// <summary>
        /// 设置标签按钮的状态(只允许EventDelegate设置)
        /// </summary>
        /// <param name="tab">Tab.</param>
        public void SetTabActive(MyShopSubType tab)
        {
            // An unknown tab value still updates mShopSubType but leaves every toggle as it is.
            mShopSubType = tab;
            switch(tab)
            {
            case MyShopSubType.TYPE_COIN:
                SetTabState(toggleCoin, true);
                break;
            case MyShopSubType.TYPE_GEM:
                SetTabState(toggleGem, true);
                break;
            case MyShopSubType.TYPE_TREASURECHEST:
                SetTabState(toggleTreasureChest, true);
                break;
            case MyShopSubType.TYPE_BATTLESHIP:
                SetTabState(toggleBattleShip, true);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Moves the scroll view to a item.
        /// </summary>
        /// <param name="scrollView">Scroll view.</param>
        /// <param name="index">Index.</param>
        /// <param name="animate">If set to <c>true</c> animate.</param>
        #region Gem Scroll View Related
        private void MoveToIndex(UISuperScrollViewImpl scrollView, int index, bool animate = false)
        {
            UIPanel panel = scrollView.GetComponent<UIPanel>();
            UIScrollView scrollView1 = scrollView.ScrollView;
            // max is how far the content can scroll, meaning the total item width minus the
            // visible panel width, rounded up. The target for an index is its item offset clamped
            // to 0..max. With itemSize 200, six items and an 800-wide panel, index 1 gives 200 and
            // index 6 gives 400.
            int max = Mathf.CeilToInt(scrollView.SuperWrapContent._itemSize * scrollView.SuperWrapContent._dataCount - panel.width);
            float target = Mathf.Clamp(scrollView.SuperWrapContent._itemSize * index, 0, max);

            // When the panel is already within 0.001 of the target, no move is made and the wrap
            // content is only forced to lay out its cells again.
            if(Mathf.Abs(panel.transform.localPosition.x - target) > 0.001f)
            {
                if(animate)
                {
                    // The SpringPanel is disabled so its spring does not pull against the tween.
                    SpringPanel centerPanel = panel.GetComponent<SpringPanel>();
                    if(centerPanel != null)
                    {
                        centerPanel.enabled = false;
                    }

                    // Touch stays off until the tween completes. A killed tween does not run its
                    // OnComplete, but the new tween started next re-enables touch when it
                    // finishes.
                    UIMgr.Instance.DisableTouch();
                    if(mScrollTween != null && mScrollTween.IsComplete() == false)
                    {
                        mScrollTween.Kill();
                    }
                    // Shifts the panel position and its clip offset in opposite directions each
                    // frame, so the content appears to scroll while the clipped area stays in
                    // place. The move waits 0.8 s and then lasts 1.5 s.
                    mScrollTween = DOTween.To(value =>
                    {
                        panel.transform.localPosition = new Vector3(value, panel.transform.localPosition.y, panel.transform.localPosition.z);
                        panel.clipOffset = new Vector2(-value, panel.clipOffset.y);
                    }, panel.transform.localPosition.x, target, 1.5f).OnComplete(() =>
                    {
                        UIMgr.Instance.EnableTouch();
                    }).SetDelay(0.8f);
                }
                else
                {
                    // The instant path writes −target to the position and +target to the clip
                    // offset, then marks the panel dirty so it redraws at once.
                    panel.transform.localPosition = new Vector3(-target, panel.transform.localPosition.y, panel.transform.localPosition.z);

                    panel.clipOffset = new Vector2(target, panel.clipOffset.y);
                    panel.SetDirty();
                }
            }
            else
            {
                scrollView.SuperWrapContent.ForceWrapContent();
            }

        }

        /// <summary>
        /// Holds the running gem-list scroll tween so that a new move can kill an unfinished one.
        /// </summary>
        private Tween mScrollTween = null;
        /// <summary>
        /// Cleared by MoveFromEndToFront after its first successful move, so the end-to-front
        /// scroll happens once per shop object.
        /// </summary>
        private bool mEnableMove = true;
        #endregion

        public void OnButtonCloseClick()
        {
            Close();
        }

        public override void Close()
        {
            base.Close();

            // Closing the shop also closes any UIPopMessage.
            UIPopMessage.Close();
        }

        public static void OpenShop(MyShopSubType subType, bool closeBackToTownHud = false)
        {
            //如果UIMyShop已经打开，直接设置Tag，不用Push
            if(!string.IsNullOrEmpty(UIMgr.Instance.CurrentNode) && UIMgr.Instance.CurrentNode.Equals("UIMyShop"))
            {
                // Tells UIDialogManager that the shop node has closed before the tab changes.
                UIDialogManager.Instance.OnUINodeClosed("UIMyShop");
                UIMyShop myShop = UIMgr.Instance.GetUI("UIMyShop") as UIMyShop;
                myShop.mShopSubType = subType;
                myShop.SetTabActive(subType);
                return;
            }

            if(closeBackToTownHud)
            {
                if(!string.IsNullOrEmpty(UIMgr.Instance.CurrentNode))
                {
                    // Pops nodes until UITownHud is the current node, so the shop is pushed
                    // directly above the town HUD.
                    while(!UIMgr.Instance.CurrentNode.Equals("UITownHud"))
                    {
                        UIMgr.Instance.PopCurrent(null);
                    }
                }
            }

            // subType becomes param[0], which OnInit reads to choose the starting tab.
            UIMgr.Instance.Push("UIMyShop", null, false, subType);
        }
    }
}
