/*
 * Guild ship model that loads a guild id along with the ship data and maps the ship level to a
 * GuildShipProtype. The response handler reloads the ship from the returned shipinfo and raises
 * the local player's guild ship upgrade hook for upgrades. It then completes the pending callback
 * and reports an activation to SDKBridge.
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
	public class GuildShipModel : FunctionShipModel
	{
		#region Contructor

		public GuildShipModel (int ownerPlayerUin)
		{
			this.OwnerPlayerUin = ownerPlayerUin;
		}
		#endregion

		#region Property

		public GuildShipProtype Protype { get; private set; }


		public GuildShipProtype NextLevelProtype { get; private set; }

		public string GuildId { get; private set;}
		#endregion

		public override void LoadInfo (System.Collections.Hashtable infoHashtable)
		{
			base.LoadInfo (infoHashtable);

			this.GuildId = Utils.Utils.LoadString (infoHashtable, "guild_id");

			// A locked ship still takes the level 1 prototype, so NextLevelProtype and the
			// inherited upgrade requirement and cost are set before activation.
			if (!IsLock) {
				this.Protype = DataBase.Instance.GetFunctionShipProtype<GuildShipProtype> (this.Level);
			}
			else {

				this.Protype = DataBase.Instance.GetFunctionShipProtype<GuildShipProtype> (1);

			}

			this.NextLevelProtype = this.Protype.GetNextLevelProtype() as GuildShipProtype;
			
			this.ReadProtype (this.Protype);
		}

		#region Logic

		protected override void OnRequestShipOperationResponse (NetonTalk talk)
		{
			if (HandleRequestErrorTalk (talk)) {
				
				NetonMsg responseMsg = talk.GetResponseMsg ();
				System.Collections.Hashtable httResp = responseMsg.GetPayloadHashtable ();
				// In this handler the pending callback is completed only when the response carries
				// data.
				if (DictOnRequestShipOperationResponse.ContainsKey (responseMsg.transaction)) {
					if (httResp.Contains ("data")) {
						
						Hashtable payloadRequest = talk.GetRequestMsg ().GetPayloadHashtable ();

						string subcmd = Utils.Utils.LoadString (payloadRequest, "subcmd");

						Hashtable data = Utils.Utils.LoadHashtable (httResp, "data");

						Hashtable htShip = Utils.Utils.LoadHashtable (data, KeyShipInfo);


						// Reloading replaces Protype, so the Cost reported below for an activation
						// comes from the prototype loaded from the new ship state.
						this.LoadInfo(htShip);

						if (subcmd == KeySubcmdUpgrade && ShareData.Instance.LocalPlayer.OnGuildShipUpgrade != null) {
							ShareData.Instance.LocalPlayer.OnGuildShipUpgrade (this);
						}

						DictOnRequestShipOperationResponse [responseMsg.transaction] (EnumFaildType.None);
						DictOnRequestShipOperationResponse.Remove (responseMsg.transaction);

						if (subcmd == KeySubcmdActive) {
							SDKBridge.Instance.OnEventGuildShipUnlock(this, this.Protype.Cost);
						}
					}
				}
			}
		}
		#endregion

		#region implemented abstract members of ShipModel

		public override int TopLevel ()
		{
			int maxLevel = 0;
			
			// Top level is the largest key in the prototype table; for example, keys 1, 2 and 5
			// give 5, and an empty table gives 0.
			foreach(KeyValuePair<int, GuildShipProtype> kv in DataBase.Instance.DictGuildShipProtype)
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
