/*
 * Shared base for function ships. It loads status and lock state from a server hashtable, keeps
 * the next level's player-level requirement and cost, and sends ship operations to the server.
 * Upgrade, activate and refresh requests all go through RequestWithSubCmd. That method tags the
 * payload with a subcommand and stores the caller's callback in the shared ShipModel dictionary,
 * keyed by message transaction. Each subclass's OnRequestShipOperationResponse calls
 * HandleRequestErrorTalk first, then invokes and removes that callback. Subclasses call
 * ReadProtype after choosing a prototype so the upgrade checks have data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MELVITIA.Neton;
using System.Collections;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Bridge;

namespace Telnenex.SailCraft.Game.ShipModels
{
	public abstract class FunctionShipModel : ShipModel
	{
		#region Member

		public const string KeySubcmdUpgrade = "upgrade";
		public const string KeySubcmdActive = "activate";
		public const string KeySubcmdGetInfo = "getinfo";
		public const string KeyShipInfo = "shipinfo";

		/// <summary>
		/// Both values describe the next level, not the current one; once the ship is at top level
		/// they keep whatever they held before.
		/// </summary>
		protected int _requirePlayerlevel;
		protected CostStruct _cost;

		public int Status;
		#endregion

		protected abstract void OnRequestShipOperationResponse(NetonTalk talk);

		protected FunctionShipModel()
		{
		}

		public virtual bool IsLock{set;get;}

		public override void LoadInfo (System.Collections.Hashtable infoHashtable)
		{
			base.LoadInfo (infoHashtable);

			Status = 		Utils.Utils.LoadInt (infoHashtable, "ship_status");
			IsLock =		Utils.Utils.LoadBool (infoHashtable, "islock");
		}

		#region Logic
		public void ReadProtype(FunctionShipBaseProtype protype)
		{
			base.ReadProtype (protype);
			FunctionShipBaseProtype nextlevelProtype = null;
			if (protype.GetNextLevelProtype () != null)
				nextlevelProtype = protype.GetNextLevelProtype () as FunctionShipBaseProtype;

			// With no next level the fields are left untouched, so IsLevelAllowUpgrade is only
			// meaningful after IsCanUpgrade has ruled out top level.
			if (nextlevelProtype != null) {
				this._requirePlayerlevel = nextlevelProtype.RequirePlayerlevel;
				this._cost = nextlevelProtype.Cost;
			}


		}

		public bool IsLevelAllowUpgrade()
		{
			return ShareData.Instance.LocalPlayer.Level >= _requirePlayerlevel;
		}

		public override string GetShipTitleText()
		{
			string titleText = string.Format (MyLocalization.GetString ("text_shipnameandlevel"), GetShipNameText (), BaseProtype.Level);
			return titleText;
		}

		public override void IsCanUpgrade(System.Action<EnumFaildType> result)
		{
			// Top level is tested first, so a maxed ship reports AlreadyTopLevel even when the
			// player level is also too low.
			if (IsTopLevel ()) {
				result (EnumFaildType.AlreadyTopLevel);
			}
			else if (!IsLevelAllowUpgrade ()) {
				result (EnumFaildType.PlayerLevelNotEnough);
			}
			else {
				result (EnumFaildType.None);
			}
		}

		public void ActiveShip(System.Action<EnumFaildType> result)
		{
			// An ship that is already unlocked needs no server call and reports success at once.
			if (this.IsLock) {
				RequestWithSubCmd (result, KeySubcmdActive);
			}
			else {
				result (EnumFaildType.None);
			}
		}

		public void RefreshInfo(System.Action<EnumFaildType> result)
		{
			RequestWithSubCmd (result, KeySubcmdGetInfo);
		}

		public override void UpgradeShip(System.Action<EnumFaildType> result)
		{
			// IsCanUpgrade answers synchronously through its callback; only None sends the upgrade
			// request, and any other reason goes straight back to the caller.
			this.IsCanUpgrade ((faildType) => {

				if (faildType == EnumFaildType.None) {
					RequestWithSubCmd(result, KeySubcmdUpgrade);
				}
				else {
					result(faildType);
				}
			});
		}

		protected void RequestWithSubCmd(System.Action<EnumFaildType> result, string subcmd)
		{
			Hashtable htPayload = NetonUtils.CreatePayloadWithCommonParams ();
			htPayload ["shiptype"] = this.ShipType.ToString ();
            htPayload ["uin"] = ShareData.Instance.LocalPlayer.Uin;
            htPayload ["subcmd"] = subcmd;

			htPayload ["id"] = this.Id;
			NetonMsgShipOperation msg = new NetonMsgShipOperation (htPayload);

			// The response goes to the subclass handler, and after 10 seconds without one the
			// timeout handler runs instead.
			NetonUtils.SendNetonMsg (msg, this.OnRequestShipOperationResponse, 10.0f, this.OnRequestShipOperationTimeout);

			// A null callback is never registered, and every subclass handler gates its work on
			// finding the transaction here, so such a response is not processed.
			if (result != null) {

				ShipModel.DictOnRequestShipOperationResponse.Add (msg.transaction, result);
			}
		}

		protected bool HandleRequestErrorTalk(NetonTalk talk)
		{
			NetonMsg responseMsg = talk.GetResponseMsg ();
			int requestMsgHandlerResult = UIUtils.CheckResponseSucc (talk);
			
			//网络出错，返回
			if (requestMsgHandlerResult != 0) {

				// The pending callback gets ServerError and is removed so it cannot fire again;
				// returning false tells the subclass handler to stop.
				if (DictOnRequestShipOperationResponse.ContainsKey (responseMsg.transaction)) {
					
					DictOnRequestShipOperationResponse [responseMsg.transaction] (EnumFaildType.ServerError);
					DictOnRequestShipOperationResponse.Remove (responseMsg.transaction);
				}

				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (MyLocalization.GetString("text_network_error_title"),
				                                                               UnityEngine.Vector3.zero,
				                                                               ColorUtils.red,
				                                                               true,
				                                                               50);
				
				return false;
			}

			return true;
		}

		public override string GetShipNameText()
		{
			string titleText = MyLocalization.GetString(this.BaseProtype.NameKey);
			return titleText;
		}
		#endregion
	}
}
