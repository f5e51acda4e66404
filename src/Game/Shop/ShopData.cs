/*
 * Holds the shop catalogue (chest, IAP gem, gold and battleship offers) as loaded from the server,
 * and sends every shop purchase request. Load parses a goods-list reply into four lists and
 * restarts a real-time countdown for the battleship offers; when it ends, the shop's battleship
 * dot is set and UIMyShop is asked to animate. Gold, chest and battleship purchases are single
 * server calls whose handlers update local state from the reply. Gem purchases first create an
 * order with RequestCreateOrder, then pass it to SDKBridge.Pay. Each request kind keeps its
 * callbacks in fields, so a new request replaces the callbacks of a pending one of the same kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MELVITIA.Neton;


namespace Telnenex.SailCraft.Game.Shop
{
    using SailCraft.Utils;
    using SailCraft.Common;
    using SailCraft.Bridge;
    using SailCraft.Game.UI;
    using SailCraft.Game.Chest;
    using SailCraft.Game.Common;

    using Structs;

    using UnityEngine;

    /// <summary>
    /// Lazily created singleton; the private constructor leaves Instance as the only way to get
    /// one.
    /// </summary>
    public class ShopData
    {
        static private ShopData _instance;

        private ShopData()
        {
        }

        public static ShopData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ShopData();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Stamp taken when timeToRefreshShip was last set; the getter measures elapsed time from
        /// it.
        /// </summary>
        public long mRefreshTimeStamp = 0;
        /// <summary>
        /// Countdown value as last set, normally the server's left_time_to_fresh.
        /// </summary>
        int mTimeToRefreshShip = 0;
        /// <summary>
        /// Running countdown coroutine, or null when none; the coroutine clears it itself when it
        /// finishes.
        /// </summary>
        Coroutine mRefreshCoroutine;
        /// <summary>
        /// Setting records a new start stamp and restarts the countdown coroutine. Reading
        /// subtracts elapsed stamp units: set to 120 and read when the stamp has advanced by 45
        /// gives 120 - 45 = 75, and it never goes below 0.
        /// </summary>
        public int timeToRefreshShip
        {
            set
            {
                mTimeToRefreshShip = value;
                mRefreshTimeStamp = TimeUtils.GetTimeStamp();

                // 刷新之前先停掉一次
                if (mRefreshCoroutine != null)
                {
                    CoroutineUtil.Instance.StopCoroutine(mRefreshCoroutine);
                    mRefreshCoroutine = null;
                }

                mRefreshCoroutine = CoroutineUtil.Instance.StartCoroutine(WaitForRefreshBattleShipStatusInShop(mTimeToRefreshShip));
            }

            get
            {
                long leftTime = (TimeUtils.GetTimeStamp() - mRefreshTimeStamp);
                int result = mTimeToRefreshShip - System.Convert.ToInt32(leftTime);
                return result > 0 ? result : 0;
            }
        }

        /// <summary>
        /// Nothing is stored here; this reads and writes the shop.battleship dot in the player's
        /// MyMessageDot, the same dot the countdown turns on. Any nonzero dot status counts as
        /// true.
        /// </summary>
        public bool HasBattleShipTabRefreshed
        {
            set
            {
                if (value)
                {
                    ShareData.Instance.LocalPlayer.MyMessageDot.EnableDotStatus("shop.battleship");
                }
                else
                {
                    ShareData.Instance.LocalPlayer.MyMessageDot.DisableDotStatus("shop.battleship");
                }
            }

            get
            {
                return ShareData.Instance.LocalPlayer.MyMessageDot.GetDotStatus("shop.battleship") != 0;
            }
        }

        /// <summary>
        /// Waits in real time, so the wait is not affected by time scaling. It then flags UIMyShop
        /// to animate if the UI exists, turns the dot on, and nulls mRefreshCoroutine so a later
        /// setter call has nothing to stop.
        /// </summary>
        IEnumerator WaitForRefreshBattleShipStatusInShop(float seconds)
        {
            // 进行刷新
            yield return CoroutineUtil.WaitForRealSeconds(seconds);

            if (UIMyShop.Instance != null)
            {
                UIMyShop.Instance.ShouldDoAnimation = true;
            }

            ShareData.Instance.LocalPlayer.MyMessageDot.EnableDotStatus("shop.battleship");

            mRefreshCoroutine = null;

            yield return null;
        }

        /// <summary>
        /// Public lists filled by Load; purchase replies also update their entries in place.
        /// </summary>
        public List<ChestShopItem> chestList = new List<ChestShopItem>();
        public List<IAPShopItem> iapList = new List<IAPShopItem>();
        public List<GoldShopItem> goldList = new List<GoldShopItem>();
        public List<BattleShipShopItem> battleShipList = new List<BattleShipShopItem>();

        /// <summary>
        /// A section is replaced only when its key is present, so a reply without gold keeps the
        /// previous gold list. Each replacement creates new item objects, so references to old
        /// items are not updated.
        /// </summary>
        public void Load(Hashtable tb)
        {
            ArrayList chestArray = Utils.LoadArrayList(tb, "chest");
            if (chestArray != null)
            {
                chestList.Clear();
                foreach (Hashtable chestTable in chestArray)
                {
                    ChestShopItem item = new ChestShopItem();
                    item.Load(chestTable);
                    chestList.Add(item);
                }
            }

            ArrayList iapArray = Utils.LoadArrayList(tb, "iap");
            if (iapArray != null)
            {
                iapList.Clear();
                foreach (Hashtable iapTable in iapArray)
                {
                    IAPShopItem item = new IAPShopItem();
                    item.Load(iapTable);
                    iapList.Add(item);
                }
            }

            ArrayList goldArray = Utils.LoadArrayList(tb, "gold");
            if (goldArray != null)
            {
                goldList.Clear();
                foreach (Hashtable item in goldArray)
                {
                    GoldShopItem gold = new GoldShopItem();
                    gold.Load(item);
                    goldList.Add(gold);
                }
            }

            // fresh_ship restarts the countdown even when ship_list is absent. Ships are sorted
            // highest quality first, then by higher prototype id.
            Hashtable freshShipInfo = Utils.LoadHashtable(tb, "fresh_ship");
            if (freshShipInfo != null)
            {
                int leftTimeToFresh = Utils.LoadInt(freshShipInfo, "left_time_to_fresh");
                this.timeToRefreshShip = leftTimeToFresh;

                ArrayList shipList = Utils.LoadArrayList(freshShipInfo, "ship_list");
                if (shipList != null)
                {
                    battleShipList.Clear();
                    foreach (Hashtable item in shipList)
                    {
                        BattleShipShopItem ship = new BattleShipShopItem();
                        ship.Load(item);
                        battleShipList.Add(ship);
                    }

                    battleShipList.Sort(BattleShipShopItem.BattleShipSortByQuality);
                }
            }
        }

        /// <summary>
        /// Reloads only the first offer with a matching protype_id; a null table or no match leaves
        /// the list unchanged.
        /// </summary>
        void UpdateBattleShipItem(Hashtable shipHashtable)
        {
            if (shipHashtable == null)
            {
                return;
            }

            int protypeId = Utils.LoadInt(shipHashtable, "protype_id");
            foreach (BattleShipShopItem item in this.battleShipList)
            {
                if (item.ProtypeId == protypeId)
                {
                    item.Load(shipHashtable);
                    break;
                }
            }
        }

        /// <summary>
        /// Every chest item with this id is reloaded, not only the first.
        /// </summary>
        void UpdateChestItem(Hashtable tb)
        {
            int chestId = Utils.LoadInt(tb, "id");
            foreach (ChestShopItem chestItem in this.chestList)
            {
                if (chestItem.Id == chestId)
                {
                    chestItem.Load(tb);
                }
            }
        }

        /// <summary>
        /// Linear search by shop id; returns null when no gold offer matches.
        /// </summary>
        public GoldShopItem GetGoldShopItem(int shopId)
        {
            for (int i = 0; i < goldList.Count; i++)
            {
                if (goldList[i].Id == shopId)
                {
                    return goldList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for a chest of Type 2 with purchases left. It also sets or clears the
        /// shop.restrictches dot to match its answer, so each call refreshes that dot.
        /// </summary>
        public bool CanBuyAnyRestrictChest()
        {
            for (int i = 0; i < chestList.Count; i++)
            {
                if (chestList[i].Type == 2 && chestList[i].LeftBuyTimes > 0)
                {
                    ShareData.Instance.LocalPlayer.MyMessageDot.EnableDotStatus("shop.restrictches");
                    return true;
                }
            }
            ShareData.Instance.LocalPlayer.MyMessageDot.DisableDotStatus("shop.restrictches");
            return false;
        }

        /// <summary>
        /// Any offer with LeftBuyTimes above 0 counts; unlike the chest check, no dot is touched.
        /// </summary>
        public bool CanBuyAnyRestrictBattleShip()
        {
            for (int i = 0; i < battleShipList.Count; i++)
            {
                if (battleShipList[i].LeftBuyTimes > 0)
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Matches the shop offer Id; the overload below matches the chest id string instead.
        /// </summary>
        public ChestShopItem GetChestShopItem(int shopId)
        {
            for (int i = 0; i < chestList.Count; i++)
            {
                if (chestList[i].Id == shopId)
                {
                    return chestList[i];
                }
            }

            return null;
        }

        public ChestShopItem GetChestShopItem(string chestId)
        {
            for (int i = 0; i < chestList.Count; i++)
            {
                if (chestList[i].ChestId == chestId)
                {
                    return chestList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Searches the gem list, then the first-purchase gift, then the on-sale gift, then the
        /// super gifts, and returns the first ProductId match or null. Reading FirstIAPGift and
        /// OnSaleGift creates them if needed through PackageData's properties.
        /// </summary>
        public IAPShopItem GetIAPShopItem(string iapId)
        {
            for (int i = 0; i < iapList.Count; i++)
            {
                if (iapList[i].ProductId == iapId)
                {
                    return iapList[i];
                }
            }

            if (PackageData.Instance.FirstIAPGift.ProductId == iapId)
            {
                return PackageData.Instance.FirstIAPGift;
            }

            if (PackageData.Instance.OnSaleGift.ProductId == iapId)
            {
                return PackageData.Instance.OnSaleGift;                
            }

            SuperIAPGift newItem = PackageData.Instance.SuperIAPGifts.Find( p =>
            {
                if (p.ProductId == iapId)
                {
                    return true;
                }

                return false;
            });

            if( newItem != null)
            {
                return newItem;
            }   

            return null;
        }

        /// <summary>
        /// Null entries are skipped, since the list sort also places nulls.
        /// </summary>
        public BattleShipShopItem GetBattleShipShopItem(int protypeId)
        {
            for (int i = 0; i < battleShipList.Count; i++)
            {
                if (battleShipList[i] != null &&
                    battleShipList[i].ProtypeId == protypeId)
                {
                    return battleShipList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Read once from the Resources text asset Conf/product_id as a JSON array of strings and
        /// cached. If the text is not an array, the cached list stays empty and the asset is not
        /// read again.
        /// </summary>
        List<string> mProductIds = null;
        public List<string> ProductIds
        {
            get
            {
                if (mProductIds == null)
                {
                    mProductIds = new List<string>();
                    TextAsset iapIds = Resources.Load<TextAsset>("Conf/product_id");
                    ArrayList productIdList = UtilsJson.JsonDecode(iapIds.text) as ArrayList;
                    if (productIdList != null)
                    {
                        foreach (string item in productIdList)
                        {
                            mProductIds.Add(item);
                        }
                    }
                }

                return mProductIds;
            }
        }

        /// <summary>
        /// Only the gem list's product ids, in list order; gift packs are not included.
        /// </summary>
        public string[] GetIAPItemProductIds()
        {
            string[] ids = new string[iapList.Count];

            for (int i = 0; i < iapList.Count; i++)
            {
                ids[i] = iapList[i].ProductId;
            }

            return ids;
        }

        #region Request Shop Data
        VoidDelegate mOnRequestGoodsListFailed = null;
        VoidDelegate mOnRequestGoodsListSuccess = null;

        /// <summary>
        /// Both a failed response and OnRequestGoodsListTimeOut end in onFailed, so callers get a
        /// single failure path.
        /// </summary>
        public void RequestGoodsList(VoidDelegate onSuccess, VoidDelegate onFailed)
        {
            mOnRequestGoodsListSuccess = onSuccess;
            mOnRequestGoodsListFailed = onFailed;

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();

            NetonMsgShop msg = new NetonMsgShop(payload);

            // 最大重试 10s
            NetonUtils.SendNetonMsg(msg, OnRequestGoodsListResponse, 10, OnRequestGoodsListTimeOut, false);
        }

        /// <summary>
        /// A negative code from CheckResponseSucc is treated as failure; otherwise the data table
        /// is loaded before the success callback runs.
        /// </summary>
        void OnRequestGoodsListResponse(NetonTalk talk)
        {
            int responseCode = UIUtils.CheckResponseSucc(talk);
            if (responseCode < 0)
            {
                LoggerSingleton<AppLogger>.Warn("Request goods list failed. code : {0}", responseCode);
                if (mOnRequestGoodsListFailed != null)
                {
                    mOnRequestGoodsListFailed();
                }
                return;
            }

            Hashtable payloadResponse = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable shopData = Utils.LoadHashtable(payloadResponse, "data");
            this.Load(shopData);

            if (mOnRequestGoodsListSuccess != null)
            {
                mOnRequestGoodsListSuccess();
            }
        }

        void OnRequestGoodsListTimeOut(NetonTalk talk)
        {
            LoggerSingleton<AppLogger>.Warn("Request goods list time out.");
            if (mOnRequestGoodsListFailed != null)
            {
                mOnRequestGoodsListFailed();
            }
        }

        VoidDelegate mOnRequestBuyGoldFailed = null;
        Action<int> mOnRequestBuyGoldSuccess = null;
        /// <summary>
        /// Only the shop id is sent. The response handler reads it back from the request payload,
        /// so no extra state is kept.
        /// </summary>
        public void RequestBuyGold(int id, Action<int> onSuccess, VoidDelegate onFailed)
        {
            mOnRequestBuyGoldSuccess = onSuccess;
            mOnRequestBuyGoldFailed = onFailed;

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("id", id);

            NetonMsgShopBuyGold msg = new NetonMsgShopBuyGold(payload);

            // 最大重试 10s
            NetonUtils.SendNetonMsg(msg, OnRequestBuyGoldResponse, 10, OnRequestBuyGoldTimeOut, false);
        }

        /// <summary>
        /// The purchase is reported to SDKBridge with the gold offer found by id, which is null if
        /// the list no longer has it, before the caller's callback.
        /// </summary>
        void OnRequestBuyGoldResponse(NetonTalk talk)
        {
            int responseCode = UIUtils.CheckResponseSucc(talk);
            if (responseCode < 0)
            {
                LoggerSingleton<AppLogger>.Warn("Request buy gold failed. code : {0}", responseCode);
                if (mOnRequestBuyGoldFailed != null)
                {
                    mOnRequestBuyGoldFailed();
                }
                return;
            }

            Hashtable payload = talk.GetRequestMsg().GetPayloadHashtable();
            int id = Utils.LoadInt(payload, "id");

            SDKBridge.Instance.OnEventShopBuyCoin(GetGoldShopItem(id));

            if (mOnRequestBuyGoldSuccess != null)
            {
                mOnRequestBuyGoldSuccess(id);
            }
        }

        void OnRequestBuyGoldTimeOut(NetonTalk talk)
        {
            LoggerSingleton<AppLogger>.Warn("Request buy gold time out.");
            if (mOnRequestBuyGoldFailed != null)
            {
                mOnRequestBuyGoldFailed();
            }
        }

        VoidDelegate mOnRequestBuyChestFailed = null;
        Action<int, ChestResult> mOnRequestBuyChestSuccess = null;
        public void RequestBuyChest(int id, Action<int, ChestResult> onSuccess, VoidDelegate onFailed)
        {
            mOnRequestBuyChestSuccess = onSuccess;
            mOnRequestBuyChestFailed = onFailed;

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("id", id);

            NetonMsgShopBuyChest msg = new NetonMsgShopBuyChest(payload);

            // 最大重试 10s
            NetonUtils.SendNetonMsg(msg, OnRequestBuyChestResponse, 10, OnRequestBuyChestTimeOut, false);
        }

        /// <summary>
        /// Order: build ChestResult from chest_result, apply its ships to the fleet, report to
        /// SDKBridge, reload matching chest offers from special_chest_info when present, then call
        /// back with the requested id.
        /// </summary>
        void OnRequestBuyChestResponse(NetonTalk talk)
        {
            int responseCode = UIUtils.CheckResponseSucc(talk);
            if (responseCode < 0)
            {
                LoggerSingleton<AppLogger>.Warn("Request buy chest failed. code : {0}", responseCode);
                if (mOnRequestBuyChestFailed != null)
                {
                    mOnRequestBuyChestFailed();
                }
                return;
            }

            Hashtable payload = talk.GetRequestMsg().GetPayloadHashtable();
            int id = Utils.LoadInt(payload, "id");

            Hashtable payloadResponse = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable dataHash = Utils.LoadHashtable(payloadResponse, "data");

            Hashtable chestResultHash = Utils.LoadHashtable(dataHash, "chest_result");
            ChestResult chestResult = new ChestResult();
            chestResult.Load(chestResultHash);

            ArrayList shipBattleArray = Utils.LoadArrayList(chestResultHash, "ship_battle");
            ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(shipBattleArray);
            SDKBridge.Instance.OnEventShopBuyChest(GetChestShopItem(id), chestResult);

            if (dataHash.ContainsKey("special_chest_info"))
            {
                Hashtable chestInfoHash = Utils.LoadHashtable(dataHash, "special_chest_info");
                UpdateChestItem(chestInfoHash);
            }

            if (mOnRequestBuyChestSuccess != null)
            {
                mOnRequestBuyChestSuccess(id, chestResult);
            }
        }

        void OnRequestBuyChestTimeOut(NetonTalk talk)
        {
            LoggerSingleton<AppLogger>.Warn("Request buy chest time out.");
            if (mOnRequestBuyChestFailed != null)
            {
                mOnRequestBuyChestFailed();
            }
        }

        #region Request Buy Gem

        VoidDelegate mOnRequestBuyGemFailed = null;
        Action<string> mOnRequestBuyGemSuccess = null;
        VoidDelegate mOnRequestBuyGemCanceled = null;
        /// <summary>
        /// Gems are bought in two steps: an order is created on the server, then
        /// OnCreateOrderForGemSuccess starts the store payment. failed is called for a failed
        /// order, an order timeout and a failed payment alike.
        /// </summary>
        public void RequestBuyGem(string iapId, Action<string> success, VoidDelegate failed, VoidDelegate cancel)
        {
            mOnRequestBuyGemSuccess = success;
            mOnRequestBuyGemFailed = failed;
            mOnRequestBuyGemCanceled = cancel;

            RequestCreateOrder(iapId, OnCreateOrderForGemSuccess, OnCreateOrderForGemFailed);
        }

        /// <summary>
        /// The item is looked up by product id, so it may be a gem pack or a gift pack. Pay is
        /// given product id and order id, while PackageData passes the pack itself. The stored
        /// callbacks are read when the store reports back.
        /// </summary>
        public void OnCreateOrderForGemSuccess(string productId, string orderId)
        {
            // 在请求购买宝石前 调用 OnEventShopBuyGemBegin
            IAPShopItem item = GetIAPShopItem(productId);
            SDKBridge.Instance.OnEventShopBuyGemBegin(item, orderId);

            SDKBridge.Instance.Pay(productId, orderId, (SDKBridge.VoidDelegate)(() =>
            {
                // on purchase faild
                SDKBridge.Instance.OnEventShopBuyGemFailed(item, orderId);
                if (mOnRequestBuyGemFailed != null)
                {
                    mOnRequestBuyGemFailed();
                }
            }),
	        (SDKBridge.VoidDelegate)(() =>
	        {
	            // on purchase success
	            SDKBridge.Instance.OnEventShopBuyGemSuccess(item, orderId); // Stat
	            if (mOnRequestBuyGemSuccess != null)
	            {
	                mOnRequestBuyGemSuccess(SDKBridge.Instance.CurrentTransId);
	            }
	        }),
	        (SDKBridge.VoidDelegate)(() =>
	        {
	            // on purchase cancel
	            SDKBridge.Instance.OnEventShopBuyGemCanceled(item, orderId);
	            if (mOnRequestBuyGemCanceled != null)
	            {
	                mOnRequestBuyGemCanceled();
	            }
	        }));
        }



        /// <summary>
        /// Reached from both a failed order response and an order timeout.
        /// </summary>
        public void OnCreateOrderForGemFailed()
        {
            if (mOnRequestBuyGemFailed != null)
            {
                mOnRequestBuyGemFailed();
            }
        }

        /// <summary>
        /// Key of the loading overlay shown for the whole order round trip; both the response and
        /// the timeout hide it.
        /// </summary>
        const string KEY_LOADING_CREATE_ORDER = "Key_Loading_Create_Order";
        /// <summary>
        /// Only one pending order's callbacks are kept. Gem purchases and PackageData's gift
        /// purchases both come through here, so a second order request replaces the first's
        /// callbacks.
        /// </summary>
        Action<string, string> mOnCreateOrderSuccess = null;
        Action mOnCreateOrderFailed = null;
        public void RequestCreateOrder(string productId, Action<string, string> onSuccess, Action onFailed)
        {
            mOnCreateOrderSuccess = onSuccess;
            mOnCreateOrderFailed = onFailed;

            UILoading.Instance.Show(KEY_LOADING_CREATE_ORDER, 0, -1);

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload["uq_user_id"] = ShareData.Instance.LocalPlayer.UqUserId;
            payload["product_id"] = productId;

            NetonMsgCreateOrder msg = new NetonMsgCreateOrder(payload);

            // 最大重试 10s
            NetonUtils.SendNetonMsg(msg, OnCreateOrderResponse, 10, OnCreateOrderTimeOut, false);
        }

        void OnCreateOrderTimeOut(NetonTalk talk)
        {
            UILoading.Instance.Hide(KEY_LOADING_CREATE_ORDER);
            if (mOnCreateOrderFailed != null)
            {
                mOnCreateOrderFailed();
            }
        }

        /// <summary>
        /// The overlay is hidden before anything else on every outcome. Raw payloads are decoded
        /// with UtilsJson; the product id comes from the request and product_order_id from the
        /// reply, and they are passed on as (productId, orderId).
        /// </summary>
        void OnCreateOrderResponse(NetonTalk talk)
        {
            UILoading.Instance.Hide(KEY_LOADING_CREATE_ORDER);
            int responseCode = UIUtils.CheckResponseSucc(talk);
            if (responseCode < 0)
            {
                if (mOnCreateOrderFailed != null)
                {
                    mOnCreateOrderFailed();
                }
                return;
            }

            Hashtable payload = UtilsJson.JsonDecode(talk.GetResponseMsg().payload) as Hashtable;
            Hashtable payloadRequest = UtilsJson.JsonDecode(talk.GetRequestMsg().payload) as Hashtable;

            string productId = Utils.LoadString(payloadRequest, "product_id");
            Hashtable dataHash = Utils.LoadHashtable(payload, "data");
            string orderId = Utils.LoadString(dataHash, "product_order_id");

            if (mOnCreateOrderSuccess != null)
            {
                mOnCreateOrderSuccess(productId, orderId);
            }
        }

        #endregion

        #endregion

        #region Request Buy BattleShip

        System.Action mOnBuyBattleShipSucces;
        System.Action mOnBuyBattleShipFailed;

        /// <summary>
        /// protype_id and buy_type are sent as given; the handler reads protype_id back from the
        /// request.
        /// </summary>
        public void RequestBuyBattleShip(int protypeId, int type, System.Action onSuccess, System.Action onFailed)
        {
            mOnBuyBattleShipSucces = onSuccess;
            mOnBuyBattleShipFailed = onFailed;

            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload["protype_id"] = protypeId;
            payload["buy_type"] = type; 

            NetonMsgShopBuyBattleShip msg = new NetonMsgShopBuyBattleShip(payload);

            NetonUtils.SendNetonMsg(msg, OnRequestBuyBattleShipResponse);
        }

        /// <summary>
        /// Applies the bought ship to the fleet, then reloads the matching shop offer from
        /// fresh_ship_changed, which does nothing when that key is absent. It reports to SDKBridge
        /// with the offer found by the requested protype id, then calls back.
        /// </summary>
        private void OnRequestBuyBattleShipResponse(NetonTalk talk)
        {
            int responseCode = UIUtils.CheckResponseSucc(talk);
            if (responseCode < 0)
            {
                if (mOnBuyBattleShipFailed != null)
                {
                    mOnBuyBattleShipFailed();
                }
                return;
            }

            Hashtable payloadResponse = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable dataHash = Utils.LoadHashtable(payloadResponse, "data");

            Hashtable shipHashtable = Utils.LoadHashtable(dataHash, "ship_battle");
            ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShip(shipHashtable);

            Hashtable freshShipHashtable = Utils.LoadHashtable(dataHash, "fresh_ship_changed");
            this.UpdateBattleShipItem(freshShipHashtable);

            Hashtable payload = talk.GetRequestMsg().GetPayloadHashtable();
            int protypeId = Utils.LoadInt(payload, "protype_id");
            SDKBridge.Instance.OnShopBuyBattleShip(GetBattleShipShopItem(protypeId));


            if (mOnBuyBattleShipSucces != null)
            {
                mOnBuyBattleShipSucces();
            }
        }

        #endregion
    }
}
