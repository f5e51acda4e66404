/*
 * Lab ship model whose prototype comes from the lab ship table by current level. A locked ship
 * loads no prototype, which leaves Protype, NextLevelProtype and the inherited upgrade data as
 * they were. Responses reload the ship and fire the upgrade hook. They also refresh the player's
 * lineups when the server sends them and report the upgrade cost to SDKBridge.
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

	public class LabShipModel : FunctionShipModel
	{
		#region Contructor

		public LabShipModel (int ownerPlayerUin)
		{
			this.OwnerPlayerUin = ownerPlayerUin;
		}
		#endregion

		#region Property

		public LabShipProtype Protype { get; private set; }

		public LabShipProtype NextLevelProtype { get; private set; }
		#endregion

		public override void LoadInfo (System.Collections.Hashtable infoHashtable)
		{
			base.LoadInfo (infoHashtable);

			if (!IsLock) {
				
				this.Protype = DataBase.Instance.GetFunctionShipProtype<LabShipProtype> (this.Level);
				this.NextLevelProtype = this.Protype.GetNextLevelProtype () as LabShipProtype;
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

						// The cost is read before LoadInfo, because after an upgrade the reload
						// moves NextLevelProtype on to the following level.
						CostStruct cost = null;
						if (subcmd == KeySubcmdUpgrade) {

							cost = this.NextLevelProtype.Cost;
						}

						Hashtable data = Utils.Utils.LoadHashtable (httResp, "data");

						Hashtable htShip = Utils.Utils.LoadHashtable (data, KeyShipInfo);
						this.LoadInfo(htShip);

						if (subcmd == KeySubcmdUpgrade && ShareData.Instance.LocalPlayer.OnLabShipUpgrade != null) {
							ShareData.Instance.LocalPlayer.OnLabShipUpgrade (this);
						}

						// Lineup data is optional; when present, the player's lineups are reloaded
						// and formation listeners are notified.
						if (data.Contains ("lineup_info")) {
							
							Hashtable htLineup = Utils.Utils.LoadHashtable (data, "lineup_info");

							ShareData.Instance.LocalPlayer.LoadLineupsInfo(htLineup);

							if (ShareData.Instance.LocalPlayer.OnBattleFormationChanged != null) {
								ShareData.Instance.LocalPlayer.OnBattleFormationChanged ();
							}

						}

						if (cost != null && subcmd == KeySubcmdUpgrade) {
							SDKBridge.Instance.OnEventLabShipUpgrade(this, cost);
						}
					}


					// The callback is completed with None for any pending transaction, even when
					// the response has no data.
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
			
			// The largest level key in the lab ship table, or 0 if the table is empty.
			foreach(KeyValuePair<int, LabShipProtype> kv in DataBase.Instance.DictLabShipProtype)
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
