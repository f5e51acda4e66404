/*
 * Mother ship model that maps the current level to a MotherShipProtype when the ship is unlocked
 * and feeds it to the shared upgrade data. Its response handler reloads the ship from shipinfo and
 * fires the local player's mother ship upgrade hook. It then reports the paid cost to SDKBridge
 * and finally completes and removes the pending callback.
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
	public class MotherShipModel : FunctionShipModel
	{
		#region Contructor

		public MotherShipModel (int ownerPlayerUin)
		{
			this.OwnerPlayerUin = ownerPlayerUin;
		}
		#endregion

		#region Property

		public MotherShipProtype Protype { get; private set; }



		public MotherShipProtype NextLevelProtype { get; private set; }
		#endregion

		public override void LoadInfo (System.Collections.Hashtable infoHashtable)
		{
			base.LoadInfo (infoHashtable);

			// Locked ships skip prototype loading, so Protype and NextLevelProtype keep their
			// previous values, which may be null.
			if (!IsLock) {
				
				this.Protype = DataBase.Instance.GetFunctionShipProtype<MotherShipProtype> (this.Level);
				this.NextLevelProtype = this.Protype.GetNextLevelProtype () as MotherShipProtype;
				
				this.ReadProtype (this.Protype);
			}
		}

		#region Logic

		protected override void OnRequestShipOperationResponse (NetonTalk talk)
		{
			if (HandleRequestErrorTalk (talk)) {
				
				NetonMsg responseMsg = talk.GetResponseMsg ();
				System.Collections.Hashtable httResp = responseMsg.GetPayloadHashtable ();
				if (DictOnRequestShipOperationResponse.ContainsKey (responseMsg.transaction)) {
					if (httResp.Contains ("data")) {

						Hashtable payloadRequest = talk.GetRequestMsg ().GetPayloadHashtable ();

						string subcmd = Utils.Utils.LoadString (payloadRequest, "subcmd");

						CostStruct cost = null;
						// The cost is read before LoadInfo, because an upgrade reload advances
						// NextLevelProtype to the following level.
						if (subcmd == KeySubcmdUpgrade) {

							cost = this.NextLevelProtype.Cost;
						
						}

						Hashtable data = Utils.Utils.LoadHashtable (httResp, "data");

						Hashtable htShip = Utils.Utils.LoadHashtable (data, KeyShipInfo);


						this.LoadInfo(htShip);

						if (subcmd == KeySubcmdUpgrade && ShareData.Instance.LocalPlayer.OnMotherShipUpgrade != null) {
							ShareData.Instance.LocalPlayer.OnMotherShipUpgrade (this);
						}

						if (cost != null && subcmd == KeySubcmdUpgrade) {
							SDKBridge.Instance.OnEventMotherShipUpgrade(this, cost);
						}
					}


					// Runs for any pending transaction, whether or not the response had data.
					DictOnRequestShipOperationResponse [responseMsg.transaction] (EnumFaildType.None);
					DictOnRequestShipOperationResponse.Remove (responseMsg.transaction);
				}
			}
		}
		#endregion

		#region implemented abstract members of ShipModel

		public override int TopLevel ()
		{
			int maxLevel = 0;
			
			// The largest level key in the mother ship table, or 0 if the table is empty.
			foreach(KeyValuePair<int, MotherShipProtype> kv in DataBase.Instance.DictMotherShipProtype)
			{
				if (maxLevel < kv.Key)
				{
					maxLevel = kv.Key;
				}
			}
			return maxLevel;
		}
		#endregion
	}
}
