/*
 * Holds the per-cast battle data parsed from hashtables: cell hit results, rewards, triggered
 * skills, dead objects, skill chains and each player's turn statistics. CastingParams is the
 * container for one cast; it holds a SkillChainInfo list and a PlayerTurnData per player uin, and
 * casts sort by operation count, then timestamp. PlayerTurnData.LoadInfo merges partial updates
 * into the values it already has and can push a lineup into the rival player. ChatInBattleData
 * parses in-battle chat and maps each content id to a text key.
 */
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;
using UnityEngine;

namespace Telnenex.SailCraft.Skill
{
	/// <summary>
	/// Result for one chessboard cell, plus details of any object installed on it.
	/// </summary>
	public class GridPos
	{
		public int colIndexInChessboard;
		public int rowIndexInChessboard;
		/// <summary>
		/// Cast straight from the integer under the hit key, so the server value must match an
		/// EGridStatus member.
		/// </summary>
		public EGridStatus status;

		public int hitTargetType;
		public string setInstallationObjectKey;
		public int installationSetBySkillId;
		public int installationSetByShipId;
		public int installationSetByPlayerUin;
		public bool installationObjectDestroyed;
		/// <summary>
		/// Holds only skills whose id is above zero; each LoadInfo call appends to it rather than
		/// replacing it.
		/// </summary>
		public List<StShipSkill> installationObjectOwnSkillList = new List<StShipSkill>();

		public class GridPosComparer : IComparer<GridPos>
		{
			/// <summary>
			/// Orders by column, then row, both ascending: (1,5) sorts before (2,0), and (2,0)
			/// before (2,3).
			/// </summary>
			public int Compare(GridPos x, GridPos y)
			{
				if (x.colIndexInChessboard < y.colIndexInChessboard)
				{
					return -1;
				}
				if (x.colIndexInChessboard > y.colIndexInChessboard)
				{
					return 1;
				}
				if (x.rowIndexInChessboard < y.rowIndexInChessboard)
				{
					return -1;
				}
				if (x.rowIndexInChessboard > y.rowIndexInChessboard)
				{
					return 1;
				}
				return 0;
			}
		}

		public static GridPosComparer Comparer = new GridPosComparer();

		public GridPos()
		{

		}

		/// <summary>
		/// Maps x, y, hit, target_type and target_status onto the fields; destroyed is true only
		/// when target_status is exactly 1. The installation fields keep their previous values when
		/// target_info is absent or not a hashtable.
		/// </summary>
		public void LoadInfo(Hashtable hashtable)
		{
			colIndexInChessboard = Utils.Utils.LoadInt(hashtable, "x");
			rowIndexInChessboard = Utils.Utils.LoadInt(hashtable, "y");
			status = (EGridStatus)Utils.Utils.LoadInt(hashtable, "hit");
			hitTargetType = Utils.Utils.LoadInt(hashtable, "target_type");
			installationObjectDestroyed = Utils.Utils.LoadInt(hashtable, "target_status") == 1;
			Hashtable infoHashtable = hashtable["target_info"] as Hashtable;
			if (infoHashtable != null)
			{
				setInstallationObjectKey = Utils.Utils.LoadString(infoHashtable, "setinstallation_name");
				//install object was set by skill
				Hashtable releasedBySkillHashtable = infoHashtable["released_by_skill"] as Hashtable;
				// The setter's skill, ship and player ids keep their previous values when
				// released_by_skill is missing.
				if (releasedBySkillHashtable != null)
				{
					installationSetBySkillId = Utils.Utils.LoadInt(releasedBySkillHashtable, "skill_id");
					installationSetByShipId = Utils.Utils.LoadInt(releasedBySkillHashtable, "ship_id");
					installationSetByPlayerUin = Utils.Utils.LoadInt(releasedBySkillHashtable, "uin");
				}
//				skills
				ArrayList installationOwnSkillsArrayList = infoHashtable["skills"] as ArrayList;
				if (installationOwnSkillsArrayList != null)
				{
					for (int i = 0; i < installationOwnSkillsArrayList.Count; i++)
					{
						Hashtable installationSkillHashtable = installationOwnSkillsArrayList[i] as Hashtable;
						StShipSkill shipSkill = new StShipSkill();
						// Ship id 0 together with the installation key marks the skill as held by
						// the installed object instead of a ship.
						shipSkill.holdByShipId = 0;
						shipSkill.holdBySetInstallation = setInstallationObjectKey;
						shipSkill.skillId = Utils.Utils.LoadInt(installationSkillHashtable, "id");
						shipSkill.castTimesRemain = Utils.Utils.LoadInt(installationSkillHashtable, "amount");
						// Entries with id 0 or less are dropped; the energy cost is read from the
						// database protype.
						if (shipSkill.skillId > 0)
						{
							installationObjectOwnSkillList.Add(shipSkill);
							SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(shipSkill.skillId);
							shipSkill.castCostEnergy = skillProtype._energy_cost;
						}
					}
				}
			}
		}
	}

	public class Reward
	{
		public int coin;
		public int mineral;
		public int medal;
		public int honour;
		public int goldGainTimes;		//金币累积次数限制
		public int honorGainTimes;		//荣誉累积次数限制

		public bool goldGainTimesReachLimit;
		public bool mineralGainReachLimit;

		public bool hasRewardChest;

		public Reward()
		{
		}

		/// <summary>
		/// Leaves every field unchanged on a null table. Each flag becomes true only for a value of
		/// exactly 1, so 2 still reads as false.
		/// </summary>
		public void LoadInfo(Hashtable tb)
		{
			if (tb == null) return;

			coin = Utils.Utils.LoadInt(tb, "gold");
			mineral = Utils.Utils.LoadInt(tb, "mineral");
			medal = Utils.Utils.LoadInt(tb, "medal");
			honour = Utils.Utils.LoadInt(tb, "honor");
			goldGainTimes = Utils.Utils.LoadInt(tb, "gold_gain_times_perday");
			honorGainTimes = Utils.Utils.LoadInt(tb, "honor_gain_times_perday");
			goldGainTimesReachLimit = Utils.Utils.LoadInt(tb, "if_gold_times_useup") == 1 ? true : false;
			mineralGainReachLimit = Utils.Utils.LoadInt(tb, "if_mineral_exceed_limit") == 1 ? true : false;
			hasRewardChest = Utils.Utils.LoadInt(tb, "league_promote_reward_flag") == 1 ? true : false;
		}
	}

	/// <summary>
	/// A skill set off during a cast, with its owner and the triggering cell;
	/// SkillBeTriggeredByOtherSkill matches these entries by skillId alone.
	/// </summary>
	public class TriggerSkill
	{
		public int skillId;
		public int skillReleasedByShipId;
		public string skillReleasedBySetInstallationKey;
		public int ownerUin;
		public int triggerColIndexInChessboard;
		public int triggerRowIndexInChessboard;
	}

	public class DeadObjectInfo
	{
		public int ownerUin;
		public int deadShipId;		// 0表示无
		public string deadSetInstallationKey;	//null表示无
		public int releasedBySkillId;
		public int releasedByShipId;
		public Hashtable deadObjectHashtable;
	}

	/// <summary>
	/// One skill step within a cast; CastingParams keeps these in skillChainList.
	/// </summary>
	public class SkillChainInfo
	{
		public int skillId;
		public int releaseByShipId;
		public string releaseBySetInstallationObjectKey;

		public int casterPlayerUin;
		public int targetPlayerUin;

		public bool isDebuffSkill;
		public bool isBuffSkill;

		/// <summary>
		/// All four lists are created empty, so they can be iterated without null checks.
		/// </summary>
		public List<DeadObjectInfo> deadObjectList = new List<DeadObjectInfo>();
		public List<GridPos> hitTargetGridList = new List<GridPos>();
		public List<GridPos> setInstallationGridList = new List<GridPos>();
		public List<TriggerSkill> triggerSkillList = new List<TriggerSkill>();

		public SkillChainInfo()
		{
		}

		/// <summary>
		/// Both properties query the database on every access; nothing is cached here.
		/// </summary>
		public SkillProtype SkillProtype
		{
			get
			{
				return DataBase.Instance.GetSkillProtype(skillId);
			}
		}

		public SkillEffectInfo SkillEffect
		{
			get
			{
				return DataBase.Instance.GetSkillEffect(skillId);
			}
		}
	}

	/// <summary>
	/// One player's running turn statistics, updated through LoadInfo.
	/// </summary>
	public class PlayerTurnData
	{
		public int uin;
		public int roundCount;
		public int currentEnergy;
		public int energyLimit;

		public int currentActionCombo;
		public int maxComboInOneRound;
		public int maxComboInAllRound;
		public int currentActionShipKilling;
		public int maxShipKillingInOneRound;
		public int nrActiveSkillCasted;

		public int starNum;
		public int fleetHp;
		public int battleShipsNum;
		public int leftBattleShipsNum;
		public int hitGridNum;
		public int missGridNum;
		public int hitRate;
		public int energyOutputByEnergyShip;

		public Reward reward = new Reward();

		public int LeagueLevelChange;
		public bool haveLeagueSeason;

		public PlayerTurnData()
		{
		}

		/// <summary>
		/// Each key passes the current field value as its fallback, so a table holding only some
		/// keys updates those fields and leaves the rest unchanged. A null table changes nothing.
		/// </summary>
		public void LoadInfo(Hashtable hashtable)
		{
			if (hashtable == null) return;
			uin = Utils.Utils.LoadInt(hashtable, "uin", uin);
			roundCount = Utils.Utils.LoadInt(hashtable, "round_count", roundCount);
			currentEnergy = Utils.Utils.LoadInt(hashtable, "current_energy", currentEnergy);
			energyLimit = Utils.Utils.LoadInt(hashtable, "energy_limit", energyLimit);
			currentActionCombo = Utils.Utils.LoadInt(hashtable, "current_round_count_combo", currentActionCombo);
			maxComboInOneRound = Utils.Utils.LoadInt(hashtable, "max_combo_in_one_round", maxComboInOneRound);
			maxComboInAllRound = Utils.Utils.LoadInt(hashtable, "max_combo_in_all_round_count", maxComboInAllRound);
			currentActionShipKilling = Utils.Utils.LoadInt(hashtable, "current_action_ship_killing", currentActionShipKilling);
			maxShipKillingInOneRound = Utils.Utils.LoadInt(hashtable, "max_ship_killing_in_one_round", maxShipKillingInOneRound);
			nrActiveSkillCasted = Utils.Utils.LoadInt(hashtable, "nr_active_skill_casted", nrActiveSkillCasted);
			starNum = Utils.Utils.LoadInt(hashtable, "star", starNum);
			fleetHp = Utils.Utils.LoadInt(hashtable, "hp", fleetHp);
			battleShipsNum = Utils.Utils.LoadInt(hashtable, "total_battleship_number", battleShipsNum);
			leftBattleShipsNum = Utils.Utils.LoadInt(hashtable, "left_battleship_number", leftBattleShipsNum);
			hitGridNum = Utils.Utils.LoadInt(hashtable, "total_hit_grid_number", hitGridNum);
			missGridNum = Utils.Utils.LoadInt(hashtable, "total_miss_grid_number", missGridNum);
			hitRate = Utils.Utils.LoadInt(hashtable, "hit_rate", hitRate);
			energyOutputByEnergyShip = Utils.Utils.LoadInt(hashtable, "energy_output_by_energyship", energyOutputByEnergyShip);
			// Reward keeps its old values when the table has no reward key.
			if (hashtable.ContainsKey("reward"))
			{
				Hashtable tb = Utils.Utils.LoadHashtable(hashtable, "reward");
				reward.LoadInfo(tb);
			}
			if (hashtable.ContainsKey("lineup"))
			{
				// uin is read at the top of this call, so the lineup is applied only when this
				// data belongs to the current rival and a rival exists.
				if(BattleProcess.Instance.RivalPlayer != null && uin == BattleProcess.Instance.RivalPlayer.Uin)
				{
					Hashtable lineupTable = Utils.Utils.LoadHashtable(hashtable, "lineup");
					BattleProcess.Instance.RivalPlayer.LoadInFormationLineup(lineupTable);
				}
			}

		}
	}

	public class CastingParams
	{
		public class CastingParamsComparer : Comparer<CastingParams>
		{
			/// <summary>
			/// Sorts casts by battleOperationCount, then by castingTimestamp, both ascending; pairs
			/// equal on both compare as 0.
			/// </summary>
			public override int Compare(CastingParams x, CastingParams y)
			{
				if (x.battleOperationCount < y.battleOperationCount)
				{
					return -1;
				}
				if (x.battleOperationCount > y.battleOperationCount)
				{
					return 1;
				}
				if (x.castingTimestamp < y.castingTimestamp)
				{
					return -1;
				}
				if (x.castingTimestamp > y.castingTimestamp)
				{
					return 1;
				}
				return 0;
			}
		}

		public static CastingParamsComparer DefaultComparer = new CastingParamsComparer();

		public const int TypeNormalPush = 1;
		public const int TypeTimeoutPush = 2;
		public const int TypeSyncBattleStatus = 3;

		/// <summary>
		/// Holds one of the three Type constants above.
		/// </summary>
		public int type;

		public int casterPlayerUin;
		public int targetPlayerUin;
		public int skillId;
		public int skillReleaseByShipId;
		public bool validCasting;
		public string skillReleaseBySetInstallationObjectKey;
		public int skillCastCenterColIndex;
		public int skillCastCenterRowIndex;
		public int skillCastBottomLeftColIndex;
		public int skillCastBottomLeftRowIndex;
		public int playerUinInTurnNext;
		public int battleOperationCount;
		public List<SkillChainInfo> skillChainList = new List<SkillChainInfo>();
		/// <summary>
		/// Keyed by player uin; reading CasterPlayerTurnData can add an entry.
		/// </summary>
		public Dictionary<int, PlayerTurnData> playerTurnDataDict = new Dictionary<int, PlayerTurnData>();
		public string battleId;

		public int battleResult		//1:player win ; -1:rival win; 0:no one win;
		{
			get
			{
				// Returns 1 when the stored winner uin is the local player's, 0 when it is 0, and
				// -1 for any other uin.
				if(battleWinnerUin == BattleProcess.Instance.LocalPlayer.Uin)
				{
					return 1;
				}
				else if(battleWinnerUin == 0)
				{
					return 0;
				}
				return -1;
			}
			// Any value other than 1 or 0 stores the rival as winner when a rival exists;
			// 0 is stored for a value of 0 or when there is no rival.
			set
			{
				if(value == 1)
				{
					battleWinnerUin = BattleProcess.Instance.LocalPlayer.Uin;
				}
				else if(value != 0 && BattleProcess.Instance.RivalPlayer != null)
				{
					battleWinnerUin = BattleProcess.Instance.RivalPlayer.Uin;
				}
				else
				{
					battleWinnerUin = 0;
				}
			}
		}
		/// <summary>
		/// Backing value for battleResult; 0 is read as no winner.
		/// </summary>
		public int battleWinnerUin;
		public bool battleFinished;
		public int battleFinishUin;
		public int battleFinishType;	// BattleProcess.EManualFinishBattleType

		public long castingTimestamp;

		public NetonTalk syncBattleStatusTalk;

		/// <summary>
		/// Returns null when the local player has no entry yet.
		/// </summary>
		public PlayerTurnData GetMyTurnData()
		{
			int playerUin = BattleProcess.Instance.LocalPlayerUin;
			PlayerTurnData pd;
			if (playerTurnDataDict.TryGetValue(playerUin, out pd))
			{
				return pd;
			}
			return null;
		}

		public PlayerTurnData GetRivalTurnData()
		{
			// Reads RivalPlayer.Uin directly, so a rival must exist before this is called.
			int rivalUin = BattleProcess.Instance.RivalPlayer.Uin;
			PlayerTurnData pd;
			if (playerTurnDataDict.TryGetValue(rivalUin, out pd))
			{
				return pd;
			}
			return null;
		}

		/// <summary>
		/// Unlike the two lookups above, a missing caster entry is created empty and stored, so
		/// reading this property can grow playerTurnDataDict.
		/// </summary>
		public PlayerTurnData CasterPlayerTurnData
		{
			get
			{
				PlayerTurnData playerTurnData;
				if (!playerTurnDataDict.TryGetValue(casterPlayerUin, out playerTurnData))
				{
					playerTurnData = new PlayerTurnData();
					playerTurnDataDict.Add(casterPlayerUin, playerTurnData);
				}
				return playerTurnData;
			}
		}
	}

	/// <summary>
	/// One chat message in a battle; TextKey is derived from ContentId whenever that is set through
	/// the two-argument constructor or Parse.
	/// </summary>
	public class ChatInBattleData
	{
		public string BattleId { get; private set; }
		public string ContentId { get; private set; }
		public int ContentUin { get; private set; }
		public string TextKey { get; private set; }
		public long timeStamp;

		public static ChatInBattleDataComparer DefaultComparer = new ChatInBattleDataComparer();

		public class ChatInBattleDataComparer : Comparer<ChatInBattleData>
		{
			/// <summary>
			/// Orders messages by timeStamp ascending; neither constructor nor Parse sets
			/// timeStamp, so callers must fill it before sorting.
			/// </summary>
			public override int Compare(ChatInBattleData x, ChatInBattleData y)
			{
				if (x.timeStamp < y.timeStamp)
				{
					return -1;
				}
				if (x.timeStamp > y.timeStamp)
				{
					return 1;
				}
				return 0;
			}
		}

		public ChatInBattleData() { }
		public ChatInBattleData(string battleId, string contentId)
		{
			this.BattleId = battleId;
			this.ContentId = contentId;
			this.TextKey = GetTextKey(contentId);
		}

		public void Parse(Hashtable infoTable)
		{
			this.BattleId = Utils.Utils.LoadString(infoTable, "battle_id");
			this.ContentId = Utils.Utils.LoadString(infoTable, "content_id");
			// ContentUin is set only here; the two-argument constructor leaves it at 0.
			this.ContentUin = Utils.Utils.LoadInt(infoTable, "content_uin");
			this.TextKey = GetTextKey(ContentId);
		}

		/// <summary>
		/// Maps a bt_msg_ content id to its text_ key; an unknown or null id falls to default and
		/// yields text_good_game.
		/// </summary>
		private string GetTextKey(string contentId)
		{
			// Kept when no case picks a different key.
			string textKey = "text_good_game";
			switch (contentId)
			{
				case "bt_msg_good_luck":
					textKey = "text_good_luck";
					break;

				case "bt_msg_hurry_up":
					textKey = "text_hurry_up";
					break;

				case "bt_msg_finger_slip":
					textKey = "text_finger_slip";
					break;

				case "bt_msg_good_game":
					this.TextKey = "text_good_game";
					break;

				case "bt_msg_awesome":
					textKey = "text_awesome";
					break;

				case "bt_msg_fault":
					textKey = "text_fault";
					break;
				default:
					textKey = "text_good_game";
					break;
			}
			return textKey;
		}
	}
}
