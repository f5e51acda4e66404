/*
 * Defines the shop offer types parsed from server hashtables. ShopItem reads the id and cost.
 * ChestShopItem, IAPShopItem, GoldShopItem and BattleShipShopItem each call base.Load and then
 * read their own keys. Every field passes its current value as the fallback argument to the Utils
 * loaders, and the cost tables are decoded only when present, which is how ShopData reloads
 * existing items from later reply tables.
 */
using UnityEngine;
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.Shop
{
    public class ShopItem
    {
        public ShopItem()
        {
        }

        /// <summary>
        /// Virtual with a protected setter so subclasses can override or set it.
        /// </summary>
        public virtual int Id
        {
            get;
            protected set;
        }

        public virtual CostStruct Cost
        {
            get;
            protected set;
        }

        /// <summary>
        /// Cost keeps its previous value when the table has no cost entry.
        /// </summary>
        public virtual void Load(Hashtable tb)
        {
            this.Id = Utils.Utils.LoadInt(tb, "id", this.Id);  
            Hashtable cost = Utils.Utils.LoadHashtable(tb, "cost");
            if (cost != null)
            {
                this.Cost = CostStruct.DecodeCostStruct(cost);
            }
        }
		
    }
	
    public class ChestShopItem : ShopItem
    {
		/// <summary>
		/// Refresh countdown as received, plus the stamp taken at load; LeftRefreshTime subtracts
		/// the elapsed time.
		/// </summary>
		private int mLeftTimeToRefresh;
		private long mBeginTime;
	    public ChestShopItem()
	        : base()
	    {            
	    }
	
	    public int Type
	    {
	        get;
	        private set;
	    }
	
	    public int BuyLimit
	    {
	        get;
	        private set;
	    }
	
	    public int LeftBuyTimes
	    {
	        get;
	        private set;
	    }
	
	    /// <summary>
	    /// A value of 0 or below returns 0 at once. Otherwise, for left_time_to_fresh 300 and a
	    /// stamp that has advanced by 120, it returns 180, floored at 0.
	    /// </summary>
	    public int LeftRefreshTime
	    {
	        get
	        {
	            if (this.mLeftTimeToRefresh <= 0)
	            {
	                return 0;
	            }
				
				int time = Mathf.Max(0, this.mLeftTimeToRefresh - System.Convert.ToInt32( TimeUtils.GetTimeStamp() - this.mBeginTime ));
	            return time;
	        }
	    }
	
	    public string ChestId
	    {
	        get;
	        private set;
	    }
	
		public ChestProtype Protype
		{
			get;
			private set;
		}
		
	    public override void Load(Hashtable tb)
	    {
	        base.Load(tb);
	
	        this.ChestId = Utils.Utils.LoadString(tb, "chest_id", this.ChestId);
	       	// The prototype is looked up from DataBase by ChestId on every Load.
	       	this.Protype = DataBase.Instance.GetChestProtype( this.ChestId );
	        this.Type = Utils.Utils.LoadInt(tb, "type", this.Type);
	        this.BuyLimit = Utils.Utils.LoadInt(tb, "buy_limit", this.BuyLimit);
	        this.LeftBuyTimes = Utils.Utils.LoadInt(tb, "left_buy_times", this.LeftBuyTimes);
	
			// The stamp is reset on every Load even when left_time_to_fresh is missing, so such a
			// reload restarts the countdown from the previous value.
			this.mBeginTime = TimeUtils.GetTimeStamp();
	        this.mLeftTimeToRefresh = Utils.Utils.LoadInt(tb, "left_time_to_fresh", this.mLeftTimeToRefresh);
	    }
    }
	
    public class IAPShopItem : ShopItem
    {
	    public IAPShopItem()
	        : base()
	    {
	    }
	

		public int Num
		{
			get;
			private set;
		}
		
		public string DescriptionKey
		{
			get;
			private set;
		}
		
		public virtual string Icon
		{
			get;
			private set;
		}
		
		public string NameKey
		{
			get;
			private set;
		}
		
		public int Tier
		{
			get;
			private set;
		}
		
	    public string ProductId
	    {
	        get;
	        private set;
	    }

        /// <summary>
        /// Gem unless a subclass overrides it; PayData sends it as product_type.
        /// </summary>
        public virtual IAPShopItemType ItemType
        {
            get { return IAPShopItemType.Gem; }
        }
        
        
	    public override void Load(Hashtable tb)
	    {
	        base.Load(tb);
	
	        this.Num = Utils.Utils.LoadInt(tb, "num", this.Num);
			this.DescriptionKey = Utils.Utils.LoadString(tb, "description", this.DescriptionKey);
			this.Icon = Utils.Utils.LoadString(tb, "icon", this.Icon);
			this.NameKey = Utils.Utils.LoadString(tb, "name", this.NameKey);
			this.Tier = Utils.Utils.LoadInt(tb, "tier", this.Tier);
			// The store product id is read from the iapid key.
			this.ProductId = Utils.Utils.LoadString(tb, "iapid", this.ProductId);
	    }
    }
    public class GoldShopItem : ShopItem
    {
        /// <summary>
        /// Plain public fields, filled by Load with the same fallback pattern.
        /// </summary>
        public int count;
        public string nameKey;
        public string icon;
        public GoldShopItem()
            : base()
        {
        }

        public override void Load(Hashtable tb)
        {
            base.Load(tb);

            this.count = Utils.Utils.LoadInt(tb, "count", this.count);
            this.nameKey = Utils.Utils.LoadString(tb, "name_key", this.nameKey);
            this.icon = Utils.Utils.LoadString(tb, "icon", this.icon);
        }
    }
	
	public class BattleShipShopItem : ShopItem
	{
		/// <summary>
		/// Raw color string from the server; Color does not use it and takes quality from the
		/// prototype instead.
		/// </summary>
		public string mColor;
		
	    public BattleShipShopItem()
	        : base()
	    {
	    }
	
		public int LeftBuyTimes
		{
			get;
			private set;
		}
		
		public int CostIncrease
		{
			get;
			private set;
		}
		
		public int ProtypeId
		{
			get;
			private set;
		}
		
		public CostStruct BuyAllCost
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Looked up in DataBase on each access; Color treats a null result as Common.
		/// </summary>
		public BattleShipProtype Protype
		{
			get
			{
				return DataBase.Instance.GetBattleShipProtype( ProtypeId );
			}
		}
		
		public EnumShipQuality Color
		{
			get
			{
				if( Protype != null )
				{
					return Protype.Quality;
				}
				return EnumShipQuality.Common;
			}
		}
		
		/// <summary>
		/// Sorts descending: higher quality first, and for equal quality the larger Protype.Id
		/// first. A null entry sorts before a non-null one. For two non-null items both prototypes
		/// must resolve, since Protype is dereferenced directly. Example: qualities 3 and 1 return
		/// -1, so the first item stays ahead.
		/// </summary>
		public static int BattleShipSortByQuality( BattleShipShopItem battleShip1, BattleShipShopItem battleShip2 )
		{
			if( battleShip1 == null && battleShip2 == null )
			{
				return 0;
			}
			else if( battleShip1 != null && battleShip2 == null )
			{
				return 1;
			}
			else if( battleShip1 == null && battleShip2 != null )
			{
				return -1;
			}
			
			if( battleShip1.Protype.Quality < battleShip2.Protype.Quality )
			{
				return 1;
			}
			else if( battleShip1.Protype.Quality > battleShip2.Protype.Quality )
			{
				return -1;
			}
			
			if( battleShip1.Protype.Id < battleShip2.Protype.Id )
			{
				return 1;
			}
			else if( battleShip1.Protype.Id > battleShip2.Protype.Id )
			{
				return -1;
			}
			return 0;
		}
		
	    public override void Load(Hashtable tb)
	    {
	        base.Load(tb);
			
			this.LeftBuyTimes = Utils.Utils.LoadInt(tb, "left_buy_times", this.LeftBuyTimes);
			this.CostIncrease = Utils.Utils.LoadInt(tb, "cost_increase", this.CostIncrease);
			this.ProtypeId = Utils.Utils.LoadInt(tb, "protype_id", this.ProtypeId);

			this.mColor = Utils.Utils.LoadString(tb, "color",this.mColor );
			
			// BuyAllCost comes from left_buy_cost and keeps its old value when that table is
			// absent.
			Hashtable leftBuyCost = Utils.Utils.LoadHashtable(tb, "left_buy_cost");
			if (leftBuyCost != null)
			{
				BuyAllCost = CostStruct.DecodeCostStruct(leftBuyCost);
			}
	    }	
		
	}
}
