/*
 * Keeps one player's ships as models built from server hashtables: up to five single function
 * ships, a list of exploration ships and a list of battle ships. Load methods create the models
 * from payloads, update methods reload existing models in place, and lookups scan the lists one by
 * one. A battle-ship exchange sends a request and parks its result callback in a static dictionary
 * keyed by the message transaction; the response or the timeout handler then takes it out. The
 * battle-ship list and lineup requests keep their callbacks in fields so a timeout retry can
 * resend with them, and static comparators order battle ships for display.
 */
namespace Telnenex.SailCraft.Game.ShipModels {

using System;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Utils = Telnenex.SailCraft.Utils;
using MELVITIA.Neton;

public class FleetModel {
	/// <summary>
	/// Keys of the ships hashtable: each function-ship key maps to one hashtable, and the
	/// exploration key maps to an array of hashtables.
	/// </summary>
	public const string ExplorationShipKey  = "ship_exploration";
	public const string MotherShipKey  		= "ship_mother";
	public const string GuildShipKey   		= "ship_guild";
	public const string LabShipKey     		= "ship_lab";
	public const string MerchantShipKey		= "ship_merchant";
	public const string EnergyShipKey		= "ship_energy";

	public const string ShipStatusKey  		= "ship_status";
	public const string ShipLockedKey  		= "islock";
	/// <summary>
	/// Key under which LoadInFormationBattleshipsFromShips reads the lineup's battle-ship array.
	/// </summary>
	public const string InFormationBattleShipsKey	= "lineup_battleships";

	/// <summary>
	/// Callbacks of the latest RequestBattleShipList call; a new call overwrites them, and the
	/// timeout retry resends with whatever is stored here.
	/// </summary>
	private Action         mRequestBattleShipListSucceed;
	private Action<string> mRequestBattleShipListFailed;
	/// <summary>
	/// Callbacks of the latest RequestLineupInfo call, kept for the same overwrite and retry use as
	/// the battle-ship list pair.
	/// </summary>
	private Action         mOnRequestLineupInfoSucceed;
	private Action<string> mOnRequestLineupInfoFailed;

	public MotherShipModel            MotherShipModel           { get; private set; }

	public MerchantShipModel          MerchantShipModel         { get; private set; }

	public GuildShipModel             GuildShipModel            { get; private set; }

	public LabShipModel               LabShipModel              { get; private set; }

	public EnergyShipModel            EnergyShipModel           { get; private set; }

	public List<ExplorationShipModel> ExplorationShipModelList  { get; private set; }

	public List<BattleShipModel>      BattleShipModelList       { get; private set; }

	public PlayerModel Player { get; private set; }

	public FleetModel(PlayerModel player) {
		this.Player = player;
	}

	/// <summary>
	/// Builds a new model for each function-ship key present and loads it from that key's
	/// hashtable; a key that is absent leaves the previous model, or null, in place.
	/// </summary>
	public void LoadFunctionShips(Hashtable shipsHashtable) {
		if (shipsHashtable.Contains(MotherShipKey)) {
			this.MotherShipModel = new MotherShipModel(Player.Uin);
			this.MotherShipModel.LoadInfo(shipsHashtable[MotherShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(GuildShipKey)) {
			this.GuildShipModel = new GuildShipModel(Player.Uin);
			this.GuildShipModel.LoadInfo(shipsHashtable[GuildShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(MerchantShipKey)) {
			this.MerchantShipModel = new MerchantShipModel(Player.Uin);
			this.MerchantShipModel.LoadInfo(shipsHashtable[MerchantShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(LabShipKey)) {
			this.LabShipModel = new LabShipModel(Player.Uin);
			this.LabShipModel.LoadInfo(shipsHashtable[LabShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(EnergyShipKey)) {
			this.EnergyShipModel = new EnergyShipModel(Player.Uin);
			this.EnergyShipModel.LoadInfo(shipsHashtable[EnergyShipKey] as Hashtable);
		}

		// The exploration list is replaced by a new empty list whenever the key is present, so a
		// null array still leaves an empty list rather than the old one.
		if (shipsHashtable.ContainsKey(ExplorationShipKey)) {
			ExplorationShipModelList = new List<ExplorationShipModel>();
			ArrayList explorationShipArrayList = Utils.Utils.LoadArrayList(shipsHashtable, ExplorationShipKey);
			if (explorationShipArrayList != null) {
				for (int i = 0; i < explorationShipArrayList.Count; i++) {
					Hashtable hashtable = explorationShipArrayList[i] as Hashtable;
					ExplorationShipModel explorationShipModel = new ExplorationShipModel(Player.Uin);
					explorationShipModel.LoadInfo(hashtable);
					// Entries whose base prototype id is 10003 are not added, so later lookups and
					// UpdateExplorationShips never find them.
					if (explorationShipModel.BaseProtype.Id != 10003) {
						ExplorationShipModelList.Add(explorationShipModel);
					}
				}
			}
		}
	}

	/// <summary>
	/// Reloads the existing function-ship models in place without creating them, so it expects
	/// LoadFunctionShips to have run first for every key it receives.
	/// </summary>
	public void UpdateFunctionShips(Hashtable shipsHashtable) {
		if (shipsHashtable.Contains(MotherShipKey)) {
			this.MotherShipModel.LoadInfo(shipsHashtable[MotherShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(GuildShipKey)) {
			this.GuildShipModel.LoadInfo(shipsHashtable[GuildShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(MerchantShipKey)) {
			this.MerchantShipModel.LoadInfo(shipsHashtable[MerchantShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(LabShipKey)) {
			this.LabShipModel.LoadInfo(shipsHashtable[LabShipKey] as Hashtable);
		}

		if (shipsHashtable.Contains(EnergyShipKey)) {
			this.EnergyShipModel.LoadInfo(shipsHashtable[EnergyShipKey] as Hashtable);
		}

		if (shipsHashtable.ContainsKey(ExplorationShipKey)) {
			ArrayList explorationShipArrayList = Utils.Utils.LoadArrayList(shipsHashtable, ExplorationShipKey);
			UpdateExplorationShips(explorationShipArrayList);
		}
	}

	/// <summary>
	/// Each entry is matched by its "id" against the existing exploration models; an id with no
	/// loaded model is skipped, so this never adds or removes ships.
	/// </summary>
	public void UpdateExplorationShips(ArrayList explorationShipArrayList) {
		if (explorationShipArrayList == null) {
			return;
		}

		for (int i = 0; i < explorationShipArrayList.Count; i++) {
			Hashtable hashtable = explorationShipArrayList[i] as Hashtable;

			int id = Utils.Utils.LoadInt(hashtable, "id");
			ExplorationShipModel explorationShipModel = GetExplorationShipModel(id);
			if (explorationShipModel != null) {
				explorationShipModel.LoadInfo(hashtable);
			}
		}
	}

	/// <summary>
	/// A null array leaves the current list untouched; otherwise the list is emptied and rebuilt in
	/// array order.
	/// </summary>
	public void LoadBattleShips(ArrayList battleShipArrayList) {
		if (battleShipArrayList == null) {
			return;
		}
		if (BattleShipModelList == null) {
			BattleShipModelList = new List<BattleShipModel>();
		}
		else {
			// Clearing keeps the same list instance, so code holding a reference to
			// BattleShipModelList sees the new contents.
			BattleShipModelList.Clear();
		}

		for (int i = 0; i < battleShipArrayList.Count; i++) {
			Hashtable hashtable = battleShipArrayList[i] as Hashtable;

			BattleShipModel battleShipModel = new BattleShipModel(Player.Uin);
			battleShipModel.LoadInfo(hashtable);
			BattleShipModelList.Add(battleShipModel);
		}
	}

	// 在线推送新船入库使用
	public void UpdateBattleShips(ArrayList battleShipArrayList) {
		// Applies UpdateBattleShip to each entry in turn, so new ships are appended and known ones
		// reloaded.
		if (battleShipArrayList == null) {
			return;
		}

		for (int i = 0; i < battleShipArrayList.Count; i++) {
			Hashtable battleShipHashtable = battleShipArrayList[i] as Hashtable;
			UpdateBattleShip(battleShipHashtable);
		}
	}

	/// <summary>
	/// Inserts or updates one battle ship by its "id", creating the list on first use.
	/// </summary>
	public void UpdateBattleShip(Hashtable battleShipHashtable) {
		if (battleShipHashtable == null) {
			return;
		}

		if (BattleShipModelList == null) {
			BattleShipModelList = new List<BattleShipModel>();
		}

		int battleShipId = Utils.Utils.LoadInt(battleShipHashtable, "id");
		BattleShipModel exsitBattleShipModel = GetBattleShipModel(battleShipId);
		// Only a ship not yet in the list is reported to the player as gained; a reload of a known
		// ship is not reported.
		if (exsitBattleShipModel == null) {
			exsitBattleShipModel = new BattleShipModel(Player.Uin);
			exsitBattleShipModel.LoadInfo(battleShipHashtable);
			BattleShipModelList.Add(exsitBattleShipModel);

			// 接到新船，更新任务状态
			Player.HandleGainAndExchangeBattleShipData(exsitBattleShipModel);
		}
		else {
			// 更新
			exsitBattleShipModel.LoadInfo(battleShipHashtable);
		}
	}

	/// <summary>
	/// Loads the lineup's battle ships into BattleShipModelList only when that replaces a shorter
	/// list.
	/// </summary>
	public void LoadInFormationBattleshipsFromShips(Hashtable shipsHashtable) {
		if (shipsHashtable == null) {
			return;
		}

		ArrayList battleShipArrayList = Utils.Utils.LoadArrayList(shipsHashtable, InFormationBattleShipsKey);
		if (battleShipArrayList == null) {
			return;
		}

		// For example, with 5 ships already loaded and 3 in the lineup array this returns and
		// keeps all 5; with 2 loaded and 3 in the array, the list is rebuilt from the 3.
		if (BattleShipModelList != null && BattleShipModelList.Count >= battleShipArrayList.Count) {
			return;
		}

		this.LoadBattleShips(battleShipArrayList);
	}

	/// <summary>
	/// Walks league levels 1 up to the player's league level and collects every unlock code there
	/// that no owned battle ship has.
	/// </summary>
	public List<string> GetUnlockableBattleShips() {
		List<string> unlockableBattleShipCodes = new List<string>();
		for (int lv = 1; lv <= Player.LeagueLevel; lv++) {
			string[] battleShipCodes = DataBase.Instance.GetLeagueData(lv).UnlockShips;
			for (int i = 0; i < battleShipCodes.Length; i++) {
				if (!this.IsAlreadyGetBattleShip(battleShipCodes[i])) {
					unlockableBattleShipCodes.Add(battleShipCodes[i]);
				}
			}
		}
		return unlockableBattleShipCodes;
	}

	/// <summary>
	/// Matches on the owned ship's prototype code, so any owned ship of that prototype counts.
	/// </summary>
	public bool IsAlreadyGetBattleShip(string shipCode) {
		for (int i = 0; i < BattleShipModelList.Count; i++) {
			if (BattleShipModelList[i].Protype.ShipCode.Equals(shipCode)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Result callbacks of pending exchange requests keyed by message transaction; it is static, so
	/// it is shared by every FleetModel.
	/// </summary>
	public static Dictionary<string, Action<EnumFaildType>> DictOnRequestShipResponse = new Dictionary<string, Action<EnumFaildType>>();

	/// <summary>
	/// Checks honor first, then league level, and only sends the request when both pass; when both
	/// are short, only HonorNotEnough is reported.
	/// </summary>
	public void ExchangeShip(string shipCode, Action<EnumFaildType> result) {
		BattleShipProtype battleShipProtype = DataBase.Instance.GetBattleShipProtypeByShipCode(shipCode);
		BattleShipUpgradeProtype protype = DataBase.Instance.GetBattleShipUpgradeProtype(battleShipProtype.Quality, 1);
		// The honor price is that of the level-1 upgrade prototype for the ship's quality.
		if (Player.Honor >= protype.Honor) {
			LeagueData leagueData = GetLeagueDataByShipCode(shipCode);
			// A null league, meaning no league lists this code, is reported as
			// LeagueLevelNotEnough.
			if (leagueData != null && Player.LeagueLevel >= leagueData.Id) {
				this.RequestExchangeBattleShip(shipCode, result);
			}
			else {
				result(EnumFaildType.LeagueLevelNotEnough);
			}
		}
		else {
			result(EnumFaildType.HonorNotEnough);
		}
	}

	/// <summary>
	/// The parameter holds a ship code; returns the first league whose UnlockShips contains it, in
	/// the dictionary's enumeration order, or null.
	/// </summary>
	public LeagueData GetLeagueDataByShipCode(string leagueData) {
		foreach (KeyValuePair<int, LeagueData> pair in DataBase.Instance.GetLeagueDataDict()) {
			for (int i = 0; i < pair.Value.UnlockShips.Length; i++) {
				if (leagueData.Equals(pair.Value.UnlockShips[i])) {
					return pair.Value;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Looks up by instance id; returns null when the list is null, empty or has no match.
	/// </summary>
	public ExplorationShipModel GetExplorationShipModel(int explorationShipId) {
		if (ExplorationShipModelList != null && ExplorationShipModelList.Count > 0) {
			for (int i = 0; i < ExplorationShipModelList.Count; i++) {
				if (ExplorationShipModelList[i].Id == explorationShipId) {
					return ExplorationShipModelList[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same scan as GetExplorationShipModel but keyed on the prototype id, returning the first
	/// match.
	/// </summary>
	public ExplorationShipModel GetExplorationShipModelByProtypeId(int explorationShipProtypeId) {
		if (ExplorationShipModelList != null && ExplorationShipModelList.Count > 0) {
			for (int i = 0; i < ExplorationShipModelList.Count; i++) {
				if (ExplorationShipModelList[i].ProtypeId == explorationShipProtypeId) {
					return ExplorationShipModelList[i];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Drops the pending callback without calling it and shows the timeout message; a response
	/// arriving afterwards finds no entry and is ignored.
	/// </summary>
	public void OnRequestShipOperationTimeout(NetonTalk talk) {
		NetonMsg requestMsg = talk.GetRequestMsg();
		if (DictOnRequestShipResponse.ContainsKey(requestMsg.transaction)) {
			DictOnRequestShipResponse.Remove(requestMsg.transaction);

			UINetworkError.ShowMsgTimeout(talk, null, null);
		}
	}

	/// <summary>
	/// Sends the exchange with a 10-second timeout and registers the caller's callback under the
	/// message's transaction.
	/// </summary>
	protected void RequestExchangeBattleShip(string shipCode, Action<EnumFaildType> result) {
		Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
		payload["uin"] = Player.Uin;
		payload["ship_code"] = shipCode;
		NetonMsgExchangeBattleShip msg = new NetonMsgExchangeBattleShip(payload);
		NetonUtils.SendNetonMsg(msg, OnRequestExchangeBattleShipResponse, 10f, OnRequestShipOperationTimeout, false);
		DictOnRequestShipResponse.Add(msg.transaction, result);
	}

	/// <summary>
	/// Settles the callback registered by RequestExchangeBattleShip, invoking it once and then
	/// removing its entry.
	/// </summary>
	protected void OnRequestExchangeBattleShipResponse(NetonTalk talk) {
		NetonMsg responseMsg = talk.GetResponseMsg();

		// A failed response reports ServerError to the waiting callback and adds no ship.
		if (UIUtils.CheckResponseSucc(talk) != 0) {
			if (DictOnRequestShipResponse.ContainsKey(responseMsg.transaction)) {
				DictOnRequestShipResponse[responseMsg.transaction](EnumFaildType.ServerError);
				DictOnRequestShipResponse.Remove(responseMsg.transaction);
			}
			return;
		}

		// Without a registered entry, for instance after a timeout removed it, a successful
		// response changes nothing.
		if (DictOnRequestShipResponse.ContainsKey(responseMsg.transaction)) {
			Hashtable payloadHashtable = responseMsg.GetPayloadHashtable();
			if (payloadHashtable.Contains("data")) {
				// The new ship is read from data.ship_battle and appended to BattleShipModelList.
				Hashtable dataHashtable = Utils.Utils.LoadHashtable(Utils.Utils.LoadHashtable(payloadHashtable, "data"), "ship_battle");
				BattleShipModel battleShipModel = new BattleShipModel(Player.Uin);
				battleShipModel.LoadInfo(dataHashtable);
				BattleShipModelList.Add(battleShipModel);

				// 接到新船，更新任务状态
				Player.HandleGainAndExchangeBattleShipData(battleShipModel);

				if (Player.OnBattleShipExchange != null) {
					Player.OnBattleShipExchange(battleShipModel);
				}

				//埋点 新船舶获得
                Hashtable requestPayLoadHashtable = talk.GetRequestMsg().GetPayloadHashtable();
				// The ship code is taken from the request payload, and the level-1 upgrade cost
				// for its quality is passed to the SDK event.
				string shipCode = Utils.Utils.LoadString(requestPayLoadHashtable, "ship_code");
				BattleShipProtype shipLevel1SameQualityProtype = DataBase.Instance.GetBattleShipProtypeByShipCode(shipCode);
				BattleShipUpgradeProtype protype = DataBase.Instance.GetBattleShipUpgradeProtype(shipLevel1SameQualityProtype.Quality, 1);
				Bridge.SDKBridge.Instance.OnEventBattleShipExchange(battleShipModel, protype.Cost);
			}

			// The callback gets None even when the payload has no "data" and no ship was added.
			DictOnRequestShipResponse[responseMsg.transaction](EnumFaildType.None);
			DictOnRequestShipResponse.Remove(responseMsg.transaction);
		}
	}

	/// <summary>
	/// Linear scan by instance id; null when the list is null, empty or has no match.
	/// </summary>
	public BattleShipModel GetBattleShipModel(int battleShipId) {
		if (BattleShipModelList != null && BattleShipModelList.Count > 0) {
			for (int i = 0; i < BattleShipModelList.Count; i++) {
				BattleShipModel model = BattleShipModelList[i];
				if (model.Id == battleShipId) {
					return model;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first owned ship with this prototype code, or null.
	/// </summary>
	public BattleShipModel GetBattleShipModel(string shipCode) {
		if (BattleShipModelList != null && BattleShipModelList.Count > 0) {
			for (int i = 0; i < BattleShipModelList.Count; i++) {
				BattleShipModel model = BattleShipModelList[i];
				if (model.Protype.ShipCode == shipCode) {
					return model;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Compares against PrimaryLevelProtype rather than Protype, so the argument must be the
	/// primary-level prototype id.
	/// </summary>
	public BattleShipModel GetBattleShipModeByProtypeId(int battleShipProtypeId) {
		if (BattleShipModelList != null && BattleShipModelList.Count > 0) {
			for (int i = 0; i < BattleShipModelList.Count; i++) {
				BattleShipModel model = BattleShipModelList[i];
				if (model.PrimaryLevelProtype.Id == battleShipProtypeId) {
					return model;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Resolves the current formation's ship ids to owned models, in formation order; ids with no
	/// owned model are skipped.
	/// </summary>
	public List<BattleShipModel> GetBattleShipModelListInFormation() {
		List<BattleShipModel> battleShipModelListInFormation = new List<BattleShipModel>();
		int formationShipCount = Player.CurrentBattleFormation.ShipFormationList.Count;
		int battleShipModelCount = BattleShipModelList.Count;
		for (int i = 0; i < formationShipCount; i++) {
			Game.Ships.ShipFormationItem shipFormationItem = Player.CurrentBattleFormation.ShipFormationList[i];
			for (int j = 0; j < battleShipModelCount; j++) {
				BattleShipModel battleShipModel = BattleShipModelList[j];
				if (shipFormationItem.shipId == battleShipModel.Id) {
					battleShipModelListInFormation.Add(BattleShipModelList[j]);
				}
			}
		}

		return battleShipModelListInFormation;
	}

	/// <summary>
	/// Same resolution as GetBattleShipModelListInFormation but for any formation passed in.
	/// </summary>
	public List<BattleShipModel> GetBattleFromationShipModelList(BattleFormation battleFormation) {
		List<BattleShipModel> battleShipModelListInFormation = new List<BattleShipModel>();
		int formationShipCount = battleFormation.ShipFormationList.Count;
		int battleShipModelCount = BattleShipModelList.Count;
		for (int i = 0; i < formationShipCount; i++) {
			Game.Ships.ShipFormationItem shipFormationItem = battleFormation.ShipFormationList[i];
			for (int j = 0; j < battleShipModelCount; j++) {
				BattleShipModel battleShipModel = BattleShipModelList[j];
				if (shipFormationItem.shipId == battleShipModel.Id) {
					battleShipModelListInFormation.Add(battleShipModel);
				}
			}
		}
		return battleShipModelListInFormation;
	}

	/// <summary>
	/// Comparator for List.Sort: ships in the current formation first, then higher quality, then
	/// higher HP, then higher prototype id.
	/// </summary>
	public static int BattleShipSortByQuality(BattleShipModel battleShip1, BattleShipModel battleShip2) {
		// A null ship sorts before any non-null one, since a non-null first argument against null
		// returns 1.
		if (battleShip1 == null && battleShip2 == null) {
			return 0;
		} else if (battleShip1 != null && battleShip2 == null) {
			return 1;
		} else if (battleShip1 == null && battleShip2 != null) {
			return -1;
		}

		// Formation membership is read from the shared local player, not from this model's Player.
		bool battleShip1IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip1.Id);
		bool battleShip2IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip2.Id);

		if (!battleShip1IsInFormation && battleShip2IsInFormation) {
			return 1;
		}

		if (battleShip1IsInFormation && !battleShip2IsInFormation) {
			return -1;
		}

		// 品质
		if (battleShip1.Protype.Quality < battleShip2.Protype.Quality) {
			// Returning 1 when the first ship is lower puts it later, so quality runs from high to
			// low.
			return 1;
		}

		if (battleShip1.Protype.Quality > battleShip2.Protype.Quality) {
			return -1;
		}

		// 生命值
		if (battleShip1.Protype.Hp < battleShip2.Protype.Hp) {
			return 1;
		}

		if (battleShip1.Protype.Hp > battleShip2.Protype.Hp) {
			return -1;
		}

		// Last tie-break, also descending: prototype ids 7 and 5 return -1, so 7 comes first.
		if (battleShip1.ProtypeId < battleShip2.ProtypeId) {
			return 1;
		}

		if (battleShip1.ProtypeId > battleShip2.ProtypeId) {
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Same ordering rules as BattleShipSortByQuality, but HP is compared before quality.
	/// </summary>
	public static int BattleShipSortByHp(BattleShipModel battleShip1, BattleShipModel battleShip2) {
		if (battleShip1 == null && battleShip2 == null) {
			return 0;
		} else if (battleShip1 != null && battleShip2 == null) {
			return 1;
		} else if (battleShip1 == null && battleShip2 != null) {
			return -1;
		}

		bool battleShip1IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip1.Id);
		bool battleShip2IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip2.Id);

		if (!battleShip1IsInFormation && battleShip2IsInFormation) {
			return 1;
		}

		if (battleShip1IsInFormation && !battleShip2IsInFormation) {
			return -1;
		}

		// 生命值
		if (battleShip1.Protype.Hp < battleShip2.Protype.Hp) {
			return 1;
		}

		if (battleShip1.Protype.Hp > battleShip2.Protype.Hp) {
			return -1;
		}

		// 品质
		if (battleShip1.Protype.Quality < battleShip2.Protype.Quality) {
			return 1;
		}

		if (battleShip1.Protype.Quality > battleShip2.Protype.Quality) {
			return -1;
		}

		if (battleShip1.ProtypeId < battleShip2.ProtypeId) {
			return 1;
		}

		if (battleShip1.ProtypeId > battleShip2.ProtypeId) {
			return -1;
		}

		return 0;
	}

	/// <summary>
	/// Formation first, then level, quality and HP, all from high to low, then prototype id
	/// descending.
	/// </summary>
	public static int BattleShipSortByLevel(BattleShipModel battleShip1, BattleShipModel battleShip2){
		if (battleShip1 == null && battleShip2 == null) 	{
			return 0;
		} else if (battleShip1 != null && battleShip2 == null) {
			return 1;
		} else if (battleShip1 == null && battleShip2 != null) {
			return -1;
		}

		bool battleShip1IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip1.Id);
		bool battleShip2IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip2.Id);

		if (!battleShip1IsInFormation && battleShip2IsInFormation) {
			return 1;
		}

		if (battleShip1IsInFormation && !battleShip2IsInFormation) {
			return -1;
		}

		// 等级
		if (battleShip1.Protype.Level < battleShip2.Protype.Level) {
			return 1;
		}

		if (battleShip1.Protype.Level > battleShip2.Protype.Level) {
			return -1;
		}

		// 品质
		if (battleShip1.Protype.Quality < battleShip2.Protype.Quality) {
			return 1;
		}

		if (battleShip1.Protype.Quality > battleShip2.Protype.Quality) {
			return -1;
		}

		// 生命值
		if (battleShip1.Protype.Hp < battleShip2.Protype.Hp) {
			return 1;
		}

		if (battleShip1.Protype.Hp > battleShip2.Protype.Hp) {
			return -1;
		}

		if (battleShip1.ProtypeId < battleShip2.ProtypeId) {
			return 1;
		}

		if (battleShip1.ProtypeId > battleShip2.ProtypeId) {
			return -1;
		}

		return 0;
	}

	/// <summary>
	/// Formation first, then league unlock level from low to high, then quality, HP and prototype
	/// id from high to low.
	/// </summary>
	public static int BattleShipSortByLeagueUnlockLevel(BattleShipModel battleShip1, BattleShipModel battleShip2){
		if (battleShip1 == null && battleShip2 == null) 	{
			return 0;
		} else if (battleShip1 != null && battleShip2 == null) {
			return 1;
		} else if (battleShip1 == null && battleShip2 != null) {
			return -1;
		}

		bool battleShip1IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip1.Id);
		bool battleShip2IsInFormation = Common.ShareData.Instance.LocalPlayer.CurrentBattleFormation.IsShipInFormation(battleShip2.Id);

		if (!battleShip1IsInFormation && battleShip2IsInFormation) {
			return 1;
		}

		if (battleShip1IsInFormation && !battleShip2IsInFormation) {
			return -1;
		}

		// 联赛
		if (battleShip1.Protype.LeagueUnlockLevel < battleShip2.Protype.LeagueUnlockLevel) {
			// Unlike the other keys this one is ascending: unlock levels 1 and 3 return -1, so the
			// level-1 ship comes first.
			return -1;
		}

		if (battleShip1.Protype.LeagueUnlockLevel > battleShip2.Protype.LeagueUnlockLevel) {
			return 1;
		}

		// 品质
		if (battleShip1.Protype.Quality < battleShip2.Protype.Quality) {
			return 1;
		}

		if (battleShip1.Protype.Quality > battleShip2.Protype.Quality) {
			return -1;
		}

		// 生命值
		if (battleShip1.Protype.Hp < battleShip2.Protype.Hp) {
			return 1;
		}

		if (battleShip1.Protype.Hp > battleShip2.Protype.Hp) {
			return -1;
		}

		if (battleShip1.ProtypeId < battleShip2.ProtypeId) {
			return 1;
		}

		if (battleShip1.ProtypeId > battleShip2.ProtypeId) {
			return -1;
		}

		return 0;
	}

	/// <summary>
	/// Same as BattleShipSortByQuality without the formation step, so it does not read the shared
	/// local player.
	/// </summary>
	public static int BattleShipSortByQualityNotInfomation(BattleShipModel battleShip1, BattleShipModel battleShip2) {
		if (battleShip1 == null && battleShip2 == null) {
			return 0;
		} else if (battleShip1 != null && battleShip2 == null) {
			return 1;
		} else if (battleShip1 == null && battleShip2 != null) {
			return -1;
		}

		// 品质
		if (battleShip1.Protype.Quality < battleShip2.Protype.Quality) {
			return 1;
		}

		if (battleShip1.Protype.Quality > battleShip2.Protype.Quality) {
			return -1;
		}

		// 生命值
		if (battleShip1.Protype.Hp < battleShip2.Protype.Hp) {
			return 1;
		}

		if (battleShip1.Protype.Hp > battleShip2.Protype.Hp) {
			return -1;
		}

		if (battleShip1.ProtypeId < battleShip2.ProtypeId) {
			return 1;
		}

		if (battleShip1.ProtypeId > battleShip2.ProtypeId) {
			return -1;
		}

		return 0;
	}

	/// <summary>
	/// Stores the callbacks, then fetches the full battle-ship list with a 10-second timeout.
	/// </summary>
	public void RequestBattleShipList(Action onRequestSucceed, Action<string> onRequestFailed) {
		mRequestBattleShipListSucceed = onRequestSucceed;
		mRequestBattleShipListFailed = onRequestFailed;

		Hashtable payloadHashtable =  NetonUtils.CreatePayloadWithCommonParams();

		NetonMsgBattleShipList requestMsg = new NetonMsgBattleShipList(payloadHashtable);
		NetonUtils.SendNetonMsg(requestMsg, OnRequestBattleShipListResponse, 10f, OnRequestBattleShipListTimeout, false);
	}

	/// <summary>
	/// On failure passes the response's "msg" to the failure callback; on success rebuilds the list
	/// and calls the success callback.
	/// </summary>
	private void OnRequestBattleShipListResponse(NetonTalk talk) {
		int response = UIUtils.CheckResponseSucc(talk);
		if (response != 0) {
			if (mRequestBattleShipListFailed != null) {
				string message = Utils.Utils.LoadString(talk.GetResponseMsg().GetPayloadHashtable(), "msg");
				mRequestBattleShipListFailed(message);
			}
		} else {
			NetonMsg responseMsg = talk.GetResponseMsg();
			Hashtable payloadHashtable = responseMsg.GetPayloadHashtable();

			Hashtable dataHashtable = Utils.Utils.LoadHashtable(payloadHashtable, "data");
			Hashtable shipsHashtable = Utils.Utils.LoadHashtable(dataHashtable, "ships");

			// Through LoadBattleShips, a missing array leaves the current list unchanged while
			// success is still reported.
			ArrayList battleShipsArray = Utils.Utils.LoadArrayList(shipsHashtable, "ship_battle");
			LoadBattleShips(battleShipsArray);

			if (mRequestBattleShipListSucceed != null) {
				mRequestBattleShipListSucceed();
			}
		}
	}

	/// <summary>
	/// Shows an OK-only timeout dialog whose button resends the request.
	/// </summary>
	void OnRequestBattleShipListTimeout(NetonTalk talk) {
		NetonLogger.Info("OnRequestBattleShipListTimeout");
		UINetworkError.ShowMsgTimeoutOnlyOK(talk, OnRequestBattleShipListTimeoutRetryButtonClick);
	}

	/// <summary>
	/// Resends with the stored callbacks, so the original caller still gets the eventual result.
	/// </summary>
	void OnRequestBattleShipListTimeoutRetryButtonClick(NetonTalk talk) {
		this.RequestBattleShipList(mRequestBattleShipListSucceed, mRequestBattleShipListFailed);
	}

	/// <summary>
	/// Stores the callbacks and asks the fleet endpoint for lineup info with type "info".
	/// </summary>
	public void RequestLineupInfo(Action onRequestSucceed, Action<string> onRequestFailed) {
		mOnRequestLineupInfoSucceed = onRequestSucceed;
		mOnRequestLineupInfoFailed = onRequestFailed;

		Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
		payload.Add("type", "info");
		NetonMsgFleet msg = new NetonMsgFleet(payload);
		NetonUtils.SendNetonMsg(msg, OnRequestLineupInfosResponse, 10f, OnRequestLineupInfoTimeout, false);
	}

	private void OnRequestLineupInfosResponse(NetonTalk talk) {
		int response = UIUtils.CheckResponseSucc(talk);
		if (response != 0) {
			if (mOnRequestLineupInfoFailed != null) {
				string message = Utils.Utils.LoadString(talk.GetResponseMsg().GetPayloadHashtable(), "msg");
				mOnRequestLineupInfoFailed(message);
			}
		} else {
			NetonMsg responseMsg = talk.GetResponseMsg();
			Hashtable payloadHashtable = responseMsg.GetPayloadHashtable();

			Hashtable dataHashtable = Utils.Utils.LoadHashtable(payloadHashtable, "data");
			// Lineups are loaded into the player only when "data" is present; success is reported
			// either way.
			if (dataHashtable != null) {
				Hashtable lineupInfosHashtable = Utils.Utils.LoadHashtable(dataHashtable, "lineup_info");
				Player.LoadLineupsInfo(lineupInfosHashtable);
			}

			if (mOnRequestLineupInfoSucceed != null) {
				mOnRequestLineupInfoSucceed();
			}
		}
	}

	/// <summary>
	/// Shows an OK-only timeout dialog whose button resends the lineup request.
	/// </summary>
	void OnRequestLineupInfoTimeout(NetonTalk talk) {
		NetonLogger.Info("OnRequestLineupInfoTimeout");
		UINetworkError.ShowMsgTimeoutOnlyOK(talk, OnRequestLineupInfoTimeoutRetryButtonClick);
	}

	/// <summary>
	/// Resends with the stored callbacks so the original caller still receives the outcome.
	/// </summary>
	void OnRequestLineupInfoTimeoutRetryButtonClick(NetonTalk talk) {
		this.RequestLineupInfo(mOnRequestLineupInfoSucceed, mOnRequestLineupInfoFailed);
	}
}
}
