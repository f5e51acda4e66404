/*
 * Merchant ship model that tracks how long the ship has been producing gold. From that time and
 * its prototype's Output, Capacity and CollectTime it derives the gold produced and the time left.
 * The server sends a work duration, and the model records when it received it so it can keep
 * counting locally between loads. CollectGold sends the gather subcommand through the shared
 * request path. The response handler reports either the upgrade cost or the gold gained to
 * SDKBridge.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using System.Collections.Generic;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Bridge;
using UnityEngine;


namespace Telnenex.SailCraft.Game.ShipModels
{

	public class MerchantShipModel : FunctionShipModel
	{
		#region Contructor
		public const string KeyMerchantShipWorkStartTimestamp = "progress";
		public const string KeyMerchantShipWorkDurationTimeStamp = "work_duration_time";
		
		public MerchantShipModel (int ownerPlayerUin)
		{
			this.OwnerPlayerUin = ownerPlayerUin;
		}
		#endregion

		#region Property

		public MerchantShipProtype Protype { get; private set; }
		public long WorkStartTimestamp = 0;
		/// <summary>
		/// Reference timestamp and base duration behind WorkDurationTimeInSeconds.
		/// </summary>
		private long mWorkDurationTimeStamp = 0;
		private long mWorkDurationTimeInSeconds = 0;

		public MerchantShipProtype NextLevelProtype { get; private set; }
		#endregion

		public long WorkDurationTimeInSeconds{
			get{
				// Base duration plus time elapsed since it was set; a value of 100 loaded when the
				// timestamp reads T returns 130 once it reads T+30.
				return TimeUtils.GetTimeStamp() - mWorkDurationTimeStamp + mWorkDurationTimeInSeconds;
			}
			private set{
				mWorkDurationTimeStamp = TimeUtils.GetTimeStamp();
				mWorkDurationTimeInSeconds = value;
			}
		}

		public override void LoadInfo (System.Collections.Hashtable infoHashtable)
		{
			base.LoadInfo (infoHashtable);
			// Both timing keys are optional, and a missing key keeps the previous value; setting
			// the duration restarts the local elapsed count.
			if (infoHashtable.ContainsKey(KeyMerchantShipWorkStartTimestamp))
			{
				this.WorkStartTimestamp = Utils.Utils.LoadLong(infoHashtable, KeyMerchantShipWorkStartTimestamp);
			}

			if (infoHashtable.ContainsKey(KeyMerchantShipWorkDurationTimeStamp))
			{
				WorkDurationTimeInSeconds = Utils.Utils.LoadLong(infoHashtable, KeyMerchantShipWorkDurationTimeStamp);
			}

			if (!IsLock) {
				
				this.Protype = DataBase.Instance.GetFunctionShipProtype<MerchantShipProtype> (this.Level);
				this.NextLevelProtype = this.Protype.GetNextLevelProtype () as MerchantShipProtype;
				this.ReadProtype (this.Protype);
			}
		}

		#region Logic

		protected override void OnRequestShipOperationResponse (NetonTalk talk)
		{
			Hashtable payloadRequest = talk.GetRequestMsg ().GetPayloadHashtable ();
			
			string subcmd = Utils.Utils.LoadString (payloadRequest, "subcmd");
			CostStruct cost = null;
			int originalCount = 0;
			// The cost is captured before LoadInfo moves NextLevelProtype on. For other
			// subcommands the gold balance is recorded now so the change can be reported after the
			// callback runs.
			if (subcmd == KeySubcmdUpgrade) {
				
				cost = this.NextLevelProtype.Cost;
			}
			else {
				originalCount = ShareData.Instance.LocalPlayer.Gold;
			}
			
			if (HandleRequestErrorTalk (talk)) {

				NetonMsg responseMsg = talk.GetResponseMsg ();
				System.Collections.Hashtable httResp = responseMsg.GetPayloadHashtable ();
				if (DictOnRequestShipOperationResponse.ContainsKey (responseMsg.transaction)) {
					if (httResp.Contains ("data")) {

						Hashtable data = Utils.Utils.LoadHashtable (httResp, "data");

						Hashtable htShip = Utils.Utils.LoadHashtable (data, KeyShipInfo);

						this.LoadInfo(htShip);
					}

					// Unlike the ship reload, the upgrade hook and callback run even when the
					// response carries no data.
					if (subcmd == KeySubcmdUpgrade && ShareData.Instance.LocalPlayer.OnMerchantShipUpgrade != null) {
						ShareData.Instance.LocalPlayer.OnMerchantShipUpgrade (this);
					}

					DictOnRequestShipOperationResponse [responseMsg.transaction] (EnumFaildType.None);
					DictOnRequestShipOperationResponse.Remove (responseMsg.transaction);



					if (subcmd == KeySubcmdUpgrade) {
						SDKBridge.Instance.OnEventMerchantShipUpgrade(this, cost);
					} 
					else if (subcmd == KeySubcmdCollectGold)
					{
						// Reports Gold read after the callback minus the balance captured at the
						// start of the handler.
						SDKBridge.Instance.OnEventMerchantShipCollected(this, ShareData.Instance.LocalPlayer.Gold - originalCount);
					}
				}
			}
		}
		#endregion

		#region implemented abstract members of ShipModel

		public override int TopLevel ()
		{
			int maxLevel = 0;
			
			foreach(KeyValuePair<int, MerchantShipProtype> kv in DataBase.Instance.DictMerchantShipProtype)
			{
				if (maxLevel < kv.Key)
				{
					maxLevel = kv.Key;
				}
			}
			return maxLevel;
		}
		#endregion

		public void CollectGold(System.Action<EnumFaildType> result)
		{
			// When collection is not allowed, no request is sent and result is never called.
			if (CouldCollectGold)
			{
				RequestWithSubCmd(result, KeySubcmdCollectGold);
			}
		}
		
		//收集金币
		public const string KeySubcmdCollectGold =  "gather";
		
		//是否可以收集金币
		public bool CouldCollectGold
		{
			get{
				if (!this.OwnedByLocalPlayer){
					return false;
				}

				// Only the owner can collect, and only once the counted duration reaches the
				// prototype's CollectTime.
				return WorkDurationTimeInSeconds >= Protype.CollectTime;
			}
		}
		
		//已生产金币数量
		public int	OutputedGoldCount{
			get{
				// This holds seconds per coin; an Output of 60 per hour gives 3600 / 60 = 60
				// seconds.
				float baseProducePerSecond = 3600.0f / (float)Protype.Output;	//每Ｎ秒生产一块金币
			
				// Example: 150 seconds of work at 60 seconds per coin floors to 2, which is then
				// capped at Capacity; zero or negative counts become 0.
				int produceCount = Mathf.FloorToInt(this.WorkDurationTimeInSeconds / baseProducePerSecond);
				if (produceCount > 0) {
					produceCount = Mathf.Min (produceCount, this.Protype.Capacity);
				} else {
					produceCount = 0;
				}
				return produceCount;
			}
		}

		//生产完成还需要的时间
		public long OutputGoldToReachCapacityLimitRestTimeInSeconds{
			get{
				long restTime = 0;

				// Remaining coins times seconds per coin; Capacity 10 with 2 produced leaves 8 ×
				// 60 = 480 seconds, and a full ship gives 0.
				int goldToProduce = Mathf.Max(0, Protype.Capacity - OutputedGoldCount);
				
					float baseProducePerSecond = 3600.0f / Protype.Output;	//每Ｎ秒生产一块金币
					restTime = Mathf.FloorToInt(baseProducePerSecond * goldToProduce);
				return restTime;
			}
		}
	}
}
