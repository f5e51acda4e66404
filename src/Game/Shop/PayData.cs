/*
 * Confirms a store transaction with the server by polling. QueryOrderInfo stores a callback under
 * the transaction id and starts QueryProcess, which sends up to three query messages, waiting 1, 2
 * and 4 seconds before them. The stored callback doubles as the stop signal: StopQueryOrderInfo,
 * called when polling ends or from elsewhere, invokes and removes it, and the coroutine quits as
 * soon as it finds the entry gone. HandleResponse decides success and applies any gift data in the
 * reply to PackageData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MELVITIA.Neton;

using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Shop
{
	public class PayData 
	{
		/// <summary>
		/// Formatted with the trans id, so each transaction shows and hides its own loading
		/// overlay.
		/// </summary>
		private const string LOADING_FORMAT_IDENTITY = "query_order_result_{0}";
		
		private static PayData mInstance;
        /// <summary>
        /// An entry existing for a trans id is what keeps that transaction's QueryProcess running.
        /// </summary>
        private Dictionary<string, System.Action<bool>> mQueryOrderCallback = new Dictionary<string, System.Action<bool>>();

		private PayData()
		{
		}

		public static PayData Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new PayData();
				}

				return mInstance;
			}
		}

		/// <summary>
		/// Invalid input is only logged, and onResponse is then never called. A repeated call for
		/// the same transId replaces the stored callback and starts another coroutine.
		/// </summary>
		public void QueryOrderInfo( IAPShopItem item, string transId, string orderId, System.Action<bool> onResponse )
		{
			if( string.IsNullOrEmpty( transId ) || item == null || string.IsNullOrEmpty( item.ProductId ) )
			{
				AppLogger.Warn( "You are query a order that trans_id or product_id is null." );
				return;
			}
			
			mQueryOrderCallback[ transId ] = onResponse;
			CoroutineUtil.StartMonoCoroutine( QueryProcess( item, transId, orderId ) );
		}
		
		/// <summary>
		/// The overlay is hidden before the id check, so it is hidden even for an empty id. The
		/// entry is removed after its callback runs.
		/// </summary>
		public void StopQueryOrderInfo( string transId , bool success )
		{
			AppLogger.Info("Stop Query Order Info");
			AppLogger.Info( StackTraceUtility.ExtractStackTrace() );
			
			UILoading.Instance.Hide( string.Format( LOADING_FORMAT_IDENTITY, transId ));
			if( string.IsNullOrEmpty( transId ) )
			{
				return;
			}
			
			if( mQueryOrderCallback.ContainsKey( transId ) )
			{
				System.Action<bool> callback = mQueryOrderCallback[ transId ];
				if( callback != null )
				{
					callback( success );
				}
				
				mQueryOrderCallback.Remove( transId );
			}
		}
		
		/// <summary>
		/// The entry is checked before and after each wait, while waiting for the reply, and after
		/// it, so removing the entry ends polling at the next check.
		/// </summary>
		private IEnumerator QueryProcess( IAPShopItem item, string transId, string orderId )
		{
			int counter = 0;
			float waitSeconds = 1.0f;
			bool success = false;
			bool response = false;
			
			UILoading.Instance.Show( string.Format( LOADING_FORMAT_IDENTITY, transId ), 0.0f );
			
			while ( true )
			{
				{
					if( !mQueryOrderCallback.ContainsKey( transId ) )
					{
						break;
					}
				}
				
				if( waitSeconds > 0.0f )
				{	
					yield return new WaitForSeconds( waitSeconds );
				}
				
				{
					if( !mQueryOrderCallback.ContainsKey( transId ) )
					{
						break;
					}
				}
				
				// response and success are set by the reply lambda; the inner loop yields one
				// frame at a time until it fires.
				response = false;
				counter ++;
				
				AppLogger.Info( "{0}. Query Order Info", counter );
				
				NetonMsgQueryOrderInfo msg = CreateMsg( item, transId, orderId, counter );
				NetonUtils.SendNetonMsg( msg, ( NetonTalk talk ) => {
					response = true;
					
					if( !mQueryOrderCallback.ContainsKey( transId ) )
					{
						success = false;
					}
					
					success = HandleResponse( talk );
				});
				
				while( !response )
				{
					if( !mQueryOrderCallback.ContainsKey( transId ) )
					{
						break;
					}
					yield return null;	
				}
				
				if( !mQueryOrderCallback.ContainsKey( transId ) )
				{
					break;
				}
				
				// Stops on the first successful reply or after the third attempt. Waits double
				// from 1 to 2 to 4 seconds, so an order that never succeeds is given up after
				// about 7 seconds of waiting plus reply times.
				if( success || counter >= 3 )
				{
					break;
				}
				
				waitSeconds *= 2;
				yield return null;
			};
			
			if( mQueryOrderCallback.ContainsKey( transId ) )
			{
				yield return null;
			}
			
			// StopQueryOrderInfo reports success only if the entry still exists; otherwise it only
			// hides the overlay.
			UILoading.Instance.Hide( string.Format( LOADING_FORMAT_IDENTITY, transId ));
			StopQueryOrderInfo( transId , success );
		}
		
		/// <summary>
		/// Success needs a good response code, a data table and a result other than -1. Gift data
		/// is then applied from the first key found among first_iap_info, on_sale_gift and
		/// super_gift_info, and returns true even when no gift key is present.
		/// </summary>
		private bool HandleResponse( NetonTalk talk )
		{
			if (UIUtils.CheckResponseSucc(talk) < 0)
			{
				return false;
			}
			
			Hashtable ret = talk.GetResponseMsg().GetPayloadHashtable();
			Hashtable data = Utils.Utils.LoadHashtable( ret, "data" );
			if( data == null )
			{
				return false;
			}
			
			int result = Utils.Utils.LoadInt( data, "result" );
			if( result == -1 )
			{
				return false;
			}
			
			if( data.ContainsKey( "first_iap_info" ) )
			{
				Hashtable firstIAPInfo = Utils.Utils.LoadHashtable( data, "first_iap_info" );
				PackageData.Instance.FirstIAPGift.Load( firstIAPInfo );
				Telnenex.SailCraft.Notification.NotificationCenter.GetInstance().PostNotification( "giftspackage.changed" );
			}
			else if( data.ContainsKey( "on_sale_gift" ) )
			{
				Hashtable onSaleGift = Utils.Utils.LoadHashtable( data, "on_sale_gift" );
				PackageData.Instance.OnSaleGift.Load( onSaleGift );
				Telnenex.SailCraft.Notification.NotificationCenter.GetInstance().PostNotification( "giftspackage.changed" );
			}
			else if( data.ContainsKey( "super_gift_info" ) )
			{
				Hashtable superIAPGift = Utils.Utils.LoadHashtable( data, "super_gift_info" );
				Hashtable giftConfigInfo = Utils.Utils.LoadHashtable( superIAPGift, "gift_config_info" );
				int id = Utils.Utils.LoadInt( giftConfigInfo, "id" );
				SuperIAPGift gift = PackageData.Instance.FindSuperIAPGiftById( id );
				if( gift != null )
				{
					gift.Load( superIAPGift );
					AppLogger.Info("Gift new status : {0}", gift.PurchaseStatus );
				}
				else
				{
					AppLogger.Error("There is no super gift which id equals {0}", id );
				}
				Telnenex.SailCraft.Notification.NotificationCenter.GetInstance().PostNotification( "giftspackage.changed" );
			}
			
			return true;
		}
		
		/// <summary>
		/// counter tells the server which attempt this is; product_id carries the shop item Id
		/// while iap_id carries its store ProductId.
		/// </summary>
		private NetonMsgQueryOrderInfo CreateMsg( IAPShopItem item, string transId, string orderId, int counter )
		{
			Hashtable payload_hashtable = NetonUtils.CreatePayloadWithCommonParams();
			payload_hashtable["trans_id"] = transId;
			payload_hashtable["counter"] = counter;
			payload_hashtable[ "product_type" ] = (int)item.ItemType;
			payload_hashtable[ "order_id" ] = orderId;
			payload_hashtable[ "product_id" ] = item.Id;
			payload_hashtable[ "iap_id" ]  = item.ProductId;
			
			NetonMsgQueryOrderInfo msg = new NetonMsgQueryOrderInfo( payload_hashtable );
			return msg;
		}
	}
}
