/*
 * Holds the state of one battle as sent by the server: identity, type, start time, time and round
 * limits, whose turn it is, an operation count, and per-player turn data keyed by uin. The
 * constructor reads the initial hashtable. Afterwards, RefreshPlayerTurnData merges further turn
 * data and UpdateWithCastingParams applies the result of a cast. The local-player getters look up
 * the uin of BattleProcess.Instance.LocalPlayer in that dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Battle;
namespace Telnenex.SailCraft.Game.Logic
{
	public class BattleInfo
	{
		public BattleInfo (Hashtable battleInfoHashtable)
		{
			mBattleId = Utils.Utils.LoadString (battleInfoHashtable, "battle_id");
			mBattleType = (BattleType)Utils.Utils.LoadInt (battleInfoHashtable, "battle_type");
			mBattleStartTime = Utils.Utils.LoadLong (battleInfoHashtable, "battle_start_time");
			mRoundTimeLimit = Utils.Utils.LoadInt (battleInfoHashtable, "round_time_limit");
			mRoundCountLimit = Utils.Utils.LoadInt (battleInfoHashtable, "round_count_limit");
			mPlayerUinInTurn = Utils.Utils.LoadInt (battleInfoHashtable, "whos_turn");
			// The round limit is passed as the third argument here, so mRoundTimeLimit must be
			// loaded before this line.
			mRoundTimeLeft = Utils.Utils.LoadInt (battleInfoHashtable, "round_time_left", mRoundTimeLimit);
			mBattleOperationCount = Utils.Utils.LoadInt (battleInfoHashtable, "battle_operation_count");

			ArrayList playerTurnDataList = Utils.Utils.LoadArrayList (battleInfoHashtable, "turn_data_by_player");
			if (playerTurnDataList != null) {
				RefreshPlayerTurnData (playerTurnDataList);
			}
		}

		private string mBattleId;

		private BattleType mBattleType;

		private long mBattleStartTime;

		private int mRoundTimeLeft;

		private int mRoundTimeLimit;
		private int mRoundCountLimit;

		private int mPlayerUinInTurn;
		private int mBattleOperationCount;

		private Dictionary<int,PlayerTurnData> mPlayerTurnDataDict = new Dictionary<int, PlayerTurnData> ();

		/// <summary>
		/// Takes the next player in turn and the operation count from the cast. It overwrites or
		/// adds turn data only for the uins the cast carries, so other players' entries and the
		/// round time left are kept.
		/// </summary>
		public void UpdateWithCastingParams(CastingParams cp){			
			mPlayerUinInTurn = cp.playerUinInTurnNext;
			mBattleOperationCount = cp.battleOperationCount;
			foreach (KeyValuePair<int,PlayerTurnData> kvp in cp.playerTurnDataDict) {
				mPlayerTurnDataDict [kvp.Key] = kvp.Value;
			}
		}

		/// <summary>
		/// Merges by uin. An existing entry is reloaded in place, so references to it stay current,
		/// while a new entry is added under the uin its LoadInfo read. Null entries are skipped.
		/// </summary>
		public void RefreshPlayerTurnData(ArrayList playerTurnDataList){
			foreach (Hashtable playerTurnDataHashtable in playerTurnDataList) {
				if (playerTurnDataHashtable != null) {
					PlayerTurnData ptd;
					int uin = Utils.Utils.LoadInt (playerTurnDataHashtable, "uin");
					if (mPlayerTurnDataDict.TryGetValue (uin, out ptd)) {
						ptd.LoadInfo (playerTurnDataHashtable);
					} else {
						ptd = new PlayerTurnData ();
						ptd.LoadInfo (playerTurnDataHashtable);
						mPlayerTurnDataDict.Add (ptd.uin, ptd);
					}
				}
			}
		}

		public int GetPlayerUinInTurn ()
		{
			return mPlayerUinInTurn;
		}

		/// <summary>
		/// This getter and the next two return 0 when the local player has no turn data yet.
		/// </summary>
		public int GetLocalPlayerEnergyLimit ()
		{
			if (mPlayerTurnDataDict.ContainsKey (BattleProcess.Instance.LocalPlayer.Uin)) {
				return mPlayerTurnDataDict [BattleProcess.Instance.LocalPlayer.Uin].energyLimit;
			} else {
				return 0;
			}
		}

		public int GetLocalPlayerCurrentEnergy ()
		{
			if (mPlayerTurnDataDict.ContainsKey (BattleProcess.Instance.LocalPlayer.Uin)) {
				return mPlayerTurnDataDict [BattleProcess.Instance.LocalPlayer.Uin].currentEnergy;
			} else {
				return 0;
			}
		}

		public int GetLocalPlayerEnergyOutputByEnergyShip ()
		{
			if (mPlayerTurnDataDict.ContainsKey (BattleProcess.Instance.LocalPlayer.Uin)) {
				return mPlayerTurnDataDict [BattleProcess.Instance.LocalPlayer.Uin].energyOutputByEnergyShip;
			} else {
				return 0;
			}
		}

		public int GetRoundTimeLimit ()
		{
			return mRoundTimeLimit;
		}

		public int GetCurrentRoundTimeLeft ()
		{
			return mRoundTimeLeft;
		}

		public string GetBattleId ()
		{
			return mBattleId;
		}

		public long GetBattleStartTime ()
		{
			return mBattleStartTime;
		}

		public int GetBattleOperationCount ()
		{
			return mBattleOperationCount;
		}

		public int GetBattleRoundCountLimit ()
		{
			return mRoundCountLimit;
		}

		/// <summary>
		/// The round count belongs to the player in turn. With no entry for that uin, the battle
		/// counts as round 1.
		/// </summary>
		public int GetCurrentBattleRound ()
		{
			int uinInTurn = GetPlayerUinInTurn ();
			if (mPlayerTurnDataDict.ContainsKey (uinInTurn)) {
				return mPlayerTurnDataDict [uinInTurn].roundCount;
			}
			return 1;
		}

		public BattleType GetBattleType ()
		{
			return mBattleType;
		}
	}
}
