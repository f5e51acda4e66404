/*
 * Keeps the client's copy of the gift packs (one first-purchase gift, one on-sale gift and a list
 * of super gifts) and exchanges them with the server. RequestGiftPackageData pulls all three and
 * reloads them. RequestReceiveGift claims a pack's reward and marks it Received.
 * RequestBuyGiftPackage creates an order through ShopData and then hands payment to SDKBridge. Two
 * push handlers refresh the same objects when the server sends a league-change or bought-success
 * push. Each request kind keeps its callbacks in single fields, so a newer request of that kind
 * replaces the callbacks of one still waiting for its reply.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MELVITIA.Neton;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Chest;

namespace Telnenex.SailCraft.Game.Shop
{
	/// <summary>
	/// Created lazily on first access to Instance, without locking; the private constructor makes
	/// Instance the only way to obtain one.
	/// </summary>
	public class PackageData
	{
		private static PackageData mInstance;
		
		/// <summary>
		/// These stay null until first read through the FirstIAPGift and OnSaleGift properties,
		/// which create them. Use the properties, not the fields.
		/// </summary>
		private FirstIAPGift mFirstIAPGift;
		private OnSaleGift mOnSaleGift;
		/// <summary>
		/// Emptied and refilled on each full pull and on each league-change push that carries
		/// super_iap_list; entries are found by Id.
		/// </summary>
		private List<SuperIAPGift> mSuperIAPGifts = new List<SuperIAPGift>();
		/// <summary>
		/// Callbacks of the latest request of each kind, overwritten before each send and read only
		/// when the reply arrives.
		/// </summary>
		private System.Action mOnRequestGiftPackageDataSuccess;
		private System.Action mOnRequestGiftPackageDataFailed;
		private System.Action<string, ChestResult, GiftPack> mOnReceiveGiftSuccess;
		private System.Action mOnReceiveGiftFailed;
		
		/// <summary>
		/// mCurrentGiftPack is read in OnCreateOrderForGiftsPackageSuccess, after
		/// RequestBuyGiftPackage has returned, so it must be set before the order request goes out.
		/// </summary>
		private System.Action<string> mOnRequestBuyGiftsPackageSuccess;
		private System.Action mOnRequestBuyGiftsPackageCanceled;
		private System.Action mOnRequestBuyGiftsPackageFailed;
		private GiftPack mCurrentGiftPack;

		private PackageData()
		{
		}

		public static PackageData Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new PackageData();
				}

				return mInstance;
			}
		}
		
		public FirstIAPGift FirstIAPGift
		{
			get
			{
				if ( mFirstIAPGift == null )
				{
					mFirstIAPGift = new FirstIAPGift();
				}
				return mFirstIAPGift;
			}
		}
		
		public OnSaleGift OnSaleGift
		{
			get 
			{
				if ( mOnSaleGift == null )
				{
					mOnSaleGift = new OnSaleGift();
				}
				return mOnSaleGift;
			}
		}
		
		public List<SuperIAPGift> SuperIAPGifts
		{
			get { return mSuperIAPGifts; }
		}
		
		/// <summary>
		/// True as soon as one valid super gift is in PurchaseStatus.Arrival; an empty list gives
		/// false.
		/// </summary>
		public bool CanAnyGiftsReceive
		{
			get 
			{
				foreach( SuperIAPGift gift in SuperIAPGifts )
				{
					if( gift.Valid && gift.PurchaseStatus == PurchaseStatus.Arrival )
						return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Invalid gifts and gifts in status Unkown are ignored. Any other valid gift not yet
		/// Received makes this false, and an empty list gives true.
		/// </summary>
		public bool IsSuperGiftsAllReceived
		{
			get
			{
				foreach( SuperIAPGift gift in SuperIAPGifts )
				{
					if( gift.Valid && gift.PurchaseStatus != PurchaseStatus.Received && gift.PurchaseStatus != PurchaseStatus.Unkown )
						return false;
				}
				return true;
			}
		}
		
		/// <summary>
		/// List.Find returns the first gift with this id, or null when none matches.
		/// </summary>
		public SuperIAPGift FindSuperIAPGiftById( int id )
		{
			return SuperIAPGifts.Find( ( SuperIAPGift gift ) => { 
				return gift.Id == id;	
			});
		}
		
		/// <summary>
		/// Only the common params are sent; OnPullGiftPackageDataResponse handles the reply.
		/// </summary>
		public void RequestGiftPackageData( System.Action onSuccess, System.Action onFailed = null )
		{
			mOnRequestGiftPackageDataSuccess = onSuccess;
			mOnRequestGiftPackageDataFailed = onFailed;
			
			Hashtable payload_hashtable = NetonUtils.CreatePayloadWithCommonParams();
			
			NetonMsgPullGiftPackage msg = new NetonMsgPullGiftPackage( payload_hashtable );
			
			NetonUtils.SendNetonMsg( msg , OnPullGiftPackageDataResponse );
		}
		
		public void OnPullGiftPackageDataResponse( NetonTalk talk )
		{
			if (UIUtils.CheckResponseSucc(talk) < 0)
			{
				AppLogger.Error( "Pull gift package data failed.");
			
				if( mOnRequestGiftPackageDataFailed != null )
				{
					mOnRequestGiftPackageDataFailed();
				}
				return;
			}
			
			Hashtable ret = talk.GetResponseMsg().GetPayloadHashtable();
			Hashtable data = Utils.Utils.LoadHashtable( ret, "data" );
			
			// The two single packs are reloaded in place, so references held elsewhere see the new
			// values.
			Hashtable firstIAPInfo = Utils.Utils.LoadHashtable( data, "first_iap_info" );
			this.FirstIAPGift.Load( firstIAPInfo );
			
			Hashtable onSaleGift = Utils.Utils.LoadHashtable( data, "on_sale_gift" );
			this.OnSaleGift.Load( onSaleGift );
			
			// Super gifts are rebuilt as new objects, so old SuperIAPGift references are no longer
			// in the list. A reply without super_iap_list leaves the list empty.
			SuperIAPGifts.Clear();
			ArrayList superIAPList = Utils.Utils.LoadArrayList( data, "super_iap_list" );
			if( superIAPList != null )
			{
				foreach ( Hashtable tb in superIAPList )
				{
					SuperIAPGift gift = new SuperIAPGift();
					gift.Load( tb );
					SuperIAPGifts.Add( gift );
				}
			}
			
			// Only this callback reports the refresh; this path posts no giftspackage.changed
			// notification.
			if( mOnRequestGiftPackageDataSuccess != null )
			{
				mOnRequestGiftPackageDataSuccess();
			}
		}
		
		/// <summary>
		/// The payload key is chosen by the pack's runtime type, and OnReceiveGiftResponse later
		/// reads that key back from the request to learn which pack was claimed. A GiftPack of any
		/// other type sends only the common params.
		/// </summary>
		public void RequestReceiveGift( GiftPack giftPack, System.Action<string, ChestResult, GiftPack> onSuccess, System.Action onFailed = null )
		{	
			mOnReceiveGiftSuccess = onSuccess;
			mOnReceiveGiftFailed = onFailed;
			
			Hashtable payload_hashtable = NetonUtils.CreatePayloadWithCommonParams();
			
			if( giftPack is FirstIAPGift )
			{
				Hashtable firstIAP = new Hashtable();
				firstIAP[ "id" ] = giftPack.Id;
				
				payload_hashtable[ "first_iap_info" ] = firstIAP;
			}
			else if ( giftPack is OnSaleGift )
			{
				Hashtable onSaleGift = new Hashtable();
				onSaleGift[ "id" ] = giftPack.Id;
				// gift_type is taken from this singleton's OnSaleGift, not from the giftPack
				// argument.
				onSaleGift[ "gift_type" ] = this.OnSaleGift.GiftType;
				
				payload_hashtable[ "on_sale_gift" ] = onSaleGift;
			}
			else if ( giftPack is SuperIAPGift )
			{
				Hashtable superIAP = new Hashtable();
				superIAP[ "id" ] = giftPack.Id;
				
				payload_hashtable[ "super_iap_info" ] = superIAP;
			}
			
			NetonMsgReceiveGiftPackage msg = new NetonMsgReceiveGiftPackage( payload_hashtable );
			NetonUtils.SendNetonMsg( msg, OnReceiveGiftResponse );
		}
		
		private void OnReceiveGiftResponse( NetonTalk talk )
		{
			if (UIUtils.CheckResponseSucc(talk) < 0)
			{
				AppLogger.Error( "Receive Gift Error." );
			
				if( mOnReceiveGiftFailed != null )
				{
					mOnReceiveGiftFailed();
				}
				return;
			}
			
			Hashtable ret = talk.GetResponseMsg().GetPayloadHashtable();
			Hashtable data = Utils.Utils.LoadHashtable( ret, "data" );
			Hashtable chestResult = Utils.Utils.LoadHashtable( data, "chest_result" );
			
			// Ships listed in chest_result are applied to the local fleet before the chest result
			// itself is built.
			ArrayList shipBattle = Utils.Utils.LoadArrayList( chestResult, "ship_battle" );
			ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips( shipBattle );
			
			// result stays null when the reply has no chest_result, and the success callback then
			// receives null.
			ChestResult result = null;
			if( chestResult != null )
			{
				result = new ChestResult();
				result.Load( chestResult );
			}
			
			string giftId = string.Empty;
			// The claimed pack is identified from the request that was sent, not from the reply,
			// checking on_sale_gift, then first_iap_info, then super_iap_info.
			Hashtable request = talk.GetRequestMsg().GetPayloadHashtable();
			
			GiftPack pack = null;
			if( request.ContainsKey( "on_sale_gift" ) )
			{
				// For the single packs giftId is the chest id of the pack's content. For a super
				// gift it is the numeric Id as a string.
				giftId = this.OnSaleGift.Content.ChestItem.ChestId;
				pack = this.OnSaleGift;
				this.OnSaleGift.SetPurchaseStatus( PurchaseStatus.Received );
			}
			else if ( request.ContainsKey( "first_iap_info" ) )
			{
				giftId = this.FirstIAPGift.Content.ChestItem.ChestId;
				pack = this.FirstIAPGift;
				this.FirstIAPGift.SetPurchaseStatus( PurchaseStatus.Received );
			}
			else if ( request.ContainsKey( "super_iap_info" ) )
			{
				// The super gift id is read back from the request and looked up in SuperIAPGifts.
				// This path also applies a ship_battle list taken from data itself rather than
				// from chest_result.
				Hashtable superIAP = Utils.Utils.LoadHashtable( request, "super_iap_info" );
				int giftBigId = Utils.Utils.LoadInt( superIAP, "id" );
				SuperIAPGift gift = PackageData.Instance.FindSuperIAPGiftById( giftBigId );
				gift.SetPurchaseStatus( PurchaseStatus.Received );
				giftId = gift.Id.ToString();
				
				ArrayList shipBattleSuper = Utils.Utils.LoadArrayList( data, "ship_battle" );
				ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips( shipBattleSuper );
			}
			
			// Listeners are notified before the caller's success callback runs.
			NotificationCenter.GetInstance().PostNotification( "giftspackage.changed" );			
			if( mOnReceiveGiftSuccess != null )
			{
				mOnReceiveGiftSuccess( giftId, result, pack );
			}
		}
		
		/// <summary>
		/// An order is started only when the pack's real-money cost is above float.Epsilon. For a
		/// pack with RealDollar 0, nothing is sent and none of the stored callbacks is ever called.
		/// </summary>
		public void RequestBuyGiftPackage( GiftPack pack, System.Action<string> onSuccess, System.Action onFailed = null, System.Action onCancel = null )
		{
			mOnRequestBuyGiftsPackageSuccess = onSuccess;
			mOnRequestBuyGiftsPackageCanceled = onCancel;
			mOnRequestBuyGiftsPackageFailed = onFailed;
			mCurrentGiftPack = pack;
			
			if( pack.Cost.RealDollar > float.Epsilon )
			{
				ShopData.Instance.RequestCreateOrder( pack.ProductId
				            , new System.Action<string, string>( OnCreateOrderForGiftsPackageSuccess )
				            , new System.Action( OnCreateOrderForGiftsPackageFailed ) );
			}
		}
		
		/// <summary>
		/// The pack is copied to a local so the three payment lambdas keep it. The begin event is
		/// reported first, then Pay receives the failure, success and cancel handlers in that
		/// order. Each handler reports its event to SDKBridge and then calls the stored callback,
		/// which is read from the field at that moment. Success passes SDKBridge.CurrentTransId to
		/// the caller.
		/// </summary>
		private void OnCreateOrderForGiftsPackageSuccess( string productId , string orderId )
		{
			GiftPack itemPack = mCurrentGiftPack;
			
			SDKBridge.Instance.OnEventShopBuyGemBegin( itemPack, orderId );
			SDKBridge.Instance.Pay( orderId, itemPack,
			                       () => { 
				SDKBridge.Instance.OnEventShopBuyGemFailed( itemPack, orderId );
				if( mOnRequestBuyGiftsPackageFailed != null )
				{
						mOnRequestBuyGiftsPackageFailed();
				}
			},
			() => {
				SDKBridge.Instance.OnEventShopBuyGemSuccess( itemPack, orderId );
				if( mOnRequestBuyGiftsPackageSuccess != null )
				{
					mOnRequestBuyGiftsPackageSuccess( SDKBridge.Instance.CurrentTransId );
				}
			},
			() => {
				SDKBridge.Instance.OnEventShopBuyGemCanceled( itemPack, orderId );
				if( mOnRequestBuyGiftsPackageCanceled != null )
				{
						mOnRequestBuyGiftsPackageCanceled();
				}
			});
		}
		
		/// <summary>
		/// ShopData calls this both when order creation gets a failed response and when it times
		/// out.
		/// </summary>
		private void OnCreateOrderForGiftsPackageFailed()
		{
			if( mOnRequestBuyGiftsPackageFailed != null )
			{
					mOnRequestBuyGiftsPackageFailed();
			}
		}
		
		/// <summary>
		/// message must be the league-change push type, since it is cast directly. Each section is
		/// applied only when its key is present, and the super list is rebuilt only when
		/// super_iap_list is sent. The notification is posted even when data is missing.
		/// </summary>
		public void OnGiftPackageForLeagueLevelChangePush( object message )
		{
			NetonMsgGiftPackageForLeagueLevelChangePush giftPackMsg = (NetonMsgGiftPackageForLeagueLevelChangePush)message;
            Hashtable ht = giftPackMsg.GetPayloadHashtable();
			Hashtable data = Utils.Utils.LoadHashtable( ht, "data" );
			if( data != null && data.ContainsKey( "on_sale_gift" ) )
			{
				Hashtable giftOnSale = Utils.Utils.LoadHashtable( data, "on_sale_gift" );
				this.OnSaleGift.Load( giftOnSale );
			}
			
			if( data != null && data.ContainsKey( "first_iap_info" ) )
			{
				Hashtable giftFirstIAPInfo = Utils.Utils.LoadHashtable( data, "first_iap_info" );
				this.FirstIAPGift.Load( giftFirstIAPInfo );
			}
			
			if( data != null && data.ContainsKey( "super_iap_list" ) )
			{
				SuperIAPGifts.Clear();
				ArrayList superIAPList = Utils.Utils.LoadArrayList( data, "super_iap_list" );
				if( superIAPList != null )
				{
					foreach ( Hashtable tb in superIAPList )
					{
						SuperIAPGift gift = new SuperIAPGift();
						gift.Load( tb );
						SuperIAPGifts.Add( gift );
					}
				}
			}
			
	        NotificationCenter.GetInstance().PostNotification( "giftspackage.changed" );
		}
		
		/// <summary>
		/// Unlike the league push, this updates one existing super gift in place, found by
		/// gift_config_info.id; an unknown id is only logged. The payment is then marked received
		/// in SDKBridge under the current trans id before listeners are notified.
		/// </summary>
		public void OnBuyGiftPackageSuccessPush( object message )
		{
	        NetonMsgGiftPackageBoughtSuccessPush giftPackMsg = (NetonMsgGiftPackageBoughtSuccessPush)message;
            Hashtable ht = giftPackMsg.GetPayloadHashtable();
			Hashtable data = Utils.Utils.LoadHashtable( ht, "data" );
			if( data != null && data.ContainsKey( "on_sale_gift" ) )
			{
				Hashtable giftOnSale = Utils.Utils.LoadHashtable( data, "on_sale_gift" );
				this.OnSaleGift.Load( giftOnSale );
			}
			
			if( data != null && data.ContainsKey( "first_iap_info" ) )
			{
				Hashtable giftFirstIAPInfo = Utils.Utils.LoadHashtable( data, "first_iap_info" );
				this.FirstIAPGift.Load( giftFirstIAPInfo );
			}
			
			if( data != null && data.ContainsKey( "super_gift_info" ) )
			{
				Hashtable giftSuperGiftInfo = Utils.Utils.LoadHashtable( data, "super_gift_info" );
				Hashtable giftConfigInfo = Utils.Utils.LoadHashtable( giftSuperGiftInfo, "gift_config_info" );
				int id = Utils.Utils.LoadInt( giftConfigInfo, "id" );
				SuperIAPGift gift = PackageData.Instance.FindSuperIAPGiftById( id );
				if( gift != null )
				{
					gift.Load( giftSuperGiftInfo );
					AppLogger.Info("Gift new status : {0}",gift.PurchaseStatus );
				}
				else
				{
					AppLogger.Error("There is no super gift which id equals {0}", id );
				}
			}
			
			SDKBridge.Instance.OnPayReceived( SDKBridge.Instance.CurrentTransId );
	        NotificationCenter.GetInstance().PostNotification( "giftspackage.changed" );
		}
	}
}
