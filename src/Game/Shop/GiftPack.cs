/*
 * Models in-app gift packs built from server Hashtables. GiftPack reads the shared fields and maps
 * the numeric Status code to a PurchaseStatus, which drives Valid. Each subclass first reads its
 * own fields from the outer table, often including status, and passes the nested
 * "gift_config_info" table to GiftPack.Load. OnSaleGift adds a countdown measured from load time,
 * and SuperIAPGift adds a poster icon, a refund, an original price and a quality.
 */
using System.Collections;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Game.Shop
{
    public class GiftPack : IAPShopItem
    {
        public GiftPack() {
        }

        public string LocalizedDescription {
            get {
                return MyLocalization.GetString(this.DescriptionKey);
            }
        }

        public string LocalizedName {
            get {
                return MyLocalization.GetString(this.NameKey);
            }
        }

        /// <summary>
        /// 礼包内容。

        /// </summary>
        public GiftPackContent Content {
            get;
            private set;
        }
        /// <summary>
        /// 折扣。

        /// </summary>
        public int ValueRatio {
            get;
            private set;
        }

        public string PackageId {
            get;
            private set;
        }

        public virtual bool Valid {
            get
            {
                // A pack is offered only while its status code is known and not yet claimed; any
                // code outside 1, 2, 3 and 101 maps to Unkown and counts as invalid.
                if (this.PurchaseStatus == PurchaseStatus.Unkown || this.PurchaseStatus == PurchaseStatus.Received) {
                    return false;
                }

                return true;
            }
        }

        /**
         * 1: 未支付 2: 已提交资源抵扣 3： 已领取 101: 已付款
         */
        public int Status {
            get;
            protected set;
        }

        public PurchaseStatus PurchaseStatus {
            get
            {
                switch (this.Status) {
                    case 1:
                        return PurchaseStatus.PendingPayment;
                    case 101:
                        return PurchaseStatus.Paid;
                    case 2:
                        return PurchaseStatus.Arrival;
                    case 3:
                        return PurchaseStatus.Received;
                    default:
                        return PurchaseStatus.Unkown;
                }
            }
        }

        public override IAPShopItemType ItemType {
            get
            {
                return IAPShopItemType.GiftsPackage;
            }
        }

        /// <summary>
        /// Builds a new Content on each load so values from an earlier load don't carry over, and
        /// passes the same table to IAPShopItem.Load last.
        /// </summary>
        public override void Load(Hashtable tb) {
            Hashtable costTb = Utils.Utils.LoadHashtable(tb, "cost");

            Hashtable giftContentTb = Utils.Utils.LoadHashtable(tb, "package_contents");
            this.Content = new GiftPackContent();
            this.Content.Load(giftContentTb);

            this.ValueRatio = Utils.Utils.LoadInt(tb, "value_ratio");

            this.PackageId = Utils.Utils.LoadString(tb, "package_id");

            base.Load(tb);
        }

        /// <summary>
        /// Any value other than PendingPayment, Paid or Arrival is stored as 3, so
        /// SetPurchaseStatus(Unkown) reads back as Received.
        /// </summary>
        public void SetPurchaseStatus(PurchaseStatus st)
        {
            switch (st) {
                case PurchaseStatus.PendingPayment:
                    this.Status = 1;
                    break;

                case PurchaseStatus.Paid:
                    this.Status = 101;
                    break;

                case PurchaseStatus.Arrival:
                    this.Status = 2;
                    break;

                default:
                    this.Status = 3;
                    break;
            }
        }
    }

    public class FirstIAPGift : GiftPack
    {
        public FirstIAPGift() : base()
        {
        }

        public override void Load(Hashtable tb) {
            // Status sits in the outer table, while the rest of the pack comes from the nested
            // "gift_config_info" table.
            this.Status = Utils.Utils.LoadInt(tb, "status");

            Hashtable giftTb = Utils.Utils.LoadHashtable(tb, "gift_config_info");
            base.Load(giftTb);
        }
    }

    public class OnSaleGift : GiftPack
    {
        /// <summary>
        /// Seconds or ticks remaining as delivered at load; this is paired with the timestamp below
        /// to compute time left.
        /// </summary>
        private long mLeftTimeToRefresh;
        /// <summary>
        /// TimeUtils timestamp taken when the countdown was set, used to subtract the time elapsed
        /// since then.
        /// </summary>
        private long mLeftTimeToRefreshStamp;

        public OnSaleGift() : base()
        {
        }

        /// <summary>
        /// 倒计时时间。值为0时表示礼包过期。

        /// </summary>
        public long LeftTimeToRefresh {
            get
            {
                // The getter subtracts the time elapsed since load, e.g. 600 loaded and 100
                // timestamp units later gives 500, and it never returns less than 0.
                if (this.mLeftTimeToRefresh <= 0) {
                    return 0;
                }

                long timeLeft = this.mLeftTimeToRefresh - (Telnenex.SailCraft.Common.TimeUtils.GetTimeStamp() - mLeftTimeToRefreshStamp);
                return timeLeft > 0 ? timeLeft : 0;
            }
            private set
            {
                this.mLeftTimeToRefreshStamp = Telnenex.SailCraft.Common.TimeUtils.GetTimeStamp();
                this.mLeftTimeToRefresh = value;
            }
        }

        /// <summary>
        /// 礼包的ID。

        /// </summary>
        public string GiftId {
            get;
            private set;
        }

        /// <summary>
        /// 礼包类型。

        /// </summary>
        public int GiftType {
            get;
            private set;
        }

        public bool FirstEnterLeague {
            get;
            private set;
        }

        public int ActiveTS {
            get;
            private set;
        }

        public override bool Valid {
            get
            {
                // A pending-payment sale (status 1) whose countdown has run out is invalid even
                // though its status alone would pass.
                if (this.Status == 1 && this.LeftTimeToRefresh <= 0) {
                    return false;
                }

                return base.Valid;
            }
        }

        public override void Load(Hashtable tb) {
            // Assigning through the property also records the current timestamp, which starts the
            // countdown.
            this.LeftTimeToRefresh = Utils.Utils.LoadInt(tb, "left_time_to_fresh");

            Hashtable contentTb = Utils.Utils.LoadHashtable(tb, "content");
            this.GiftId = Utils.Utils.LoadString(contentTb, "gift_id");
            this.GiftType = Utils.Utils.LoadInt(contentTb, "gift_type");
            int fel = Utils.Utils.LoadInt(contentTb, "first_enter_league");
            this.FirstEnterLeague = fel == 1;
            this.ActiveTS = Utils.Utils.LoadInt(contentTb, "active_ts");
            // Unlike the other subclasses, this one reads status from the nested "content" table.
            this.Status = Utils.Utils.LoadInt(contentTb, "status");

            Hashtable giftTb = Utils.Utils.LoadHashtable(tb, "gift_config_info");
            base.Load(giftTb);
        }
    }

    public class SuperIAPGift : GiftPack
    {
        private string mPoster;

        public SuperIAPGift() : base()
        {
        }

        public int Refund {
            get;
            private set;
        }

        /// <summary>
        /// The poster string is returned as the icon in place of the base item's icon.
        /// </summary>
        public override string Icon {
            get {
                return this.mPoster;
            }
        }

        public Structs.CostStruct OriginalCost {
            get;
            private set;
        }

        public Structs.EnumShipQuality Quality {
            get;
            private set;
        }

        public override IAPShopItemType ItemType {
            get
            {
                return IAPShopItemType.SuperGiftPackage;
            }
        }

        public override void Load(Hashtable tb) {
            this.Status = Utils.Utils.LoadInt(tb, "status");

            Hashtable giftTb = Utils.Utils.LoadHashtable(tb, "gift_config_info");
            // Runs the base load on the config table first, then reads the extra fields from that
            // same table.
            base.Load(giftTb);
            this.mPoster = Utils.Utils.LoadString(giftTb, "poster");
            this.Refund = Utils.Utils.LoadInt(giftTb, "refund");

            Hashtable originalCostTb = Utils.Utils.LoadHashtable(giftTb, "original_price");
            this.OriginalCost = Structs.CostStruct.DecodeCostStruct(originalCostTb);

            // Quality is parsed from the price-background colour field.
            this.Quality = Utils.Utils.ParseShipQuality(Utils.Utils.LoadString(giftTb, "bottom_price_background_color"));
        }
    }
}
