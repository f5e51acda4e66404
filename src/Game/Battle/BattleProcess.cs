/*
 * Parses a battle snapshot hashtable into player models, battle info, the latest battle status and
 * a queue of casting params that is kept sorted, with a separate sorted queue for battle chat.
 * BattleProcess is a singleton that wraps one BattleProcessData. It works out which side is local
 * by comparing LocalPlayerUin with the two players. It keeps a start timestamp for each player's
 * round to drive the turn timers, and it builds the local player's skill lists from that player's
 * battle status. Parse has to run first, because nearly every getter goes through BattleInfo or
 * the player models, and InitSkills also needs the local status to resolve. Incoming casting
 * params pass through EnqueueProcess, which may restart a round timer, and DequeueProcess moves
 * each one into the handled queue.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrainTechLLC.ThreadSafeObjects;

namespace Telnenex.SailCraft.Game.Battle
{

	public class BattleProcessData
	{
		/// <summary>
		/// Read from scene_data_version, defaulting to 1. Only version 1 has a loader, so any other
		/// value leaves the players null after Parse.
		/// </summary>
		private int version;
		/// <summary>
		/// The raw table last given to Parse, or null after Reset.
		/// </summary>
		private Hashtable mDataTable;
		
		/// <summary>
		/// Every casting param enqueued since the last reset. Dequeuing does not remove entries
		/// from this list.
		/// </summary>
		private ThreadSafeList<CastingParams> mAllProcess = new ThreadSafeList<CastingParams>();
		/// <summary>
		/// Receives each casting param as DequeueProcess takes it from pendingProcess.
		/// </summary>
		public ThreadSafeQueue<CastingParams> handledProcess = new ThreadSafeQueue<CastingParams>();
		/// <summary>
		/// Re-sorted by CastingParams.DefaultComparer after each enqueue, so dequeue order follows
		/// that comparer, not arrival order.
		/// </summary>
		public ThreadSafeQueue<CastingParams> pendingProcess = new ThreadSafeQueue<CastingParams>();	
		
		/// <summary>
		/// Chat counterparts of mAllProcess and pendingProcess. chatDataQueue is re-sorted with
		/// ChatInBattleData.DefaultComparer in the same way.
		/// </summary>
		private ThreadSafeList<ChatInBattleData> mAllChatInBattleData = new ThreadSafeList<ChatInBattleData>();
		public ThreadSafeQueue<ChatInBattleData> chatDataQueue = new ThreadSafeQueue<ChatInBattleData>();
		
		public Hashtable DataTable
		{
			get { return mDataTable; }
		}
		
		public PlayerModel SrcPlayer { get; set; }
		public PlayerModel RivalPlayer { get; set; }
		public BattleInfo BattleInfo { get; set; }
		
		/// <summary>
		/// Returns the shared BattleStatusMgr singleton, so Reset here does not clear battle
		/// status.
		/// </summary>
		public BattleStatusMgr StatusMgr{get{return BattleStatusMgr.Instance;}}
		
		public BattleType BattleType { get; set; }
		
		public ThreadSafeList<CastingParams> AllProcess
		{
			get{return mAllProcess;}
		}
		
		
		
		public BattleProcessData()
		{
		}
		
		
		/// <summary>
		/// Reset runs first, so players, queues and the stored table from the previous battle are
		/// dropped. BattleInfo is not reset and keeps its old value if the version is not 1.
		/// </summary>
		public void Parse(Hashtable dataTable)
		{
			Reset();
			mDataTable = dataTable;
			
			version = Utils.Utils.LoadInt(dataTable, "scene_data_version", 1);
			if(version == 1)
			{
				LoadVersion1Data(dataTable);
			}
			
		}
		
		private void LoadVersion1Data(Hashtable dataTable)
		{
			// Each player is registered with RoomMgr as soon as it is built. BattleProcess.Clear
			// removes both again.
			Hashtable srcPlayerDataTable = Utils.Utils.LoadHashtable(dataTable, "src_player");
			SrcPlayer = new PlayerModel(srcPlayerDataTable);
			RoomMgr.Instance.AddPlayer(SrcPlayer);

			
			Hashtable rivalPlayerDataTable = Utils.Utils.LoadHashtable(dataTable, "rival_player");
			RivalPlayer = new PlayerModel(rivalPlayerDataTable);
			RoomMgr.Instance.AddPlayer(RivalPlayer);

			
			Hashtable battleInfoDataTable = Utils.Utils.LoadHashtable(dataTable, "battle_info");
			BattleInfo = new BattleInfo(battleInfoDataTable);
			// The battle type comes from the battle_info sub-table, not from the top level.
			BattleType = (BattleType)Utils.Utils.LoadInt(battleInfoDataTable, "battle_type");
			
			
			Hashtable battleStatusDataTable = Utils.Utils.LoadHashtable(dataTable, "battle_status");
			// Each player's spell_skill list and uin are written into the src or rival table taken
			// from battle_status before LoadLatestBattleStatus runs. A player with no spell_skill
			// list gets neither entry.
			ArrayList srcPlayerSpellSkillArrayList = Utils.Utils.LoadArrayList(srcPlayerDataTable, "spell_skill");
			ArrayList rivalPlayerSpellSkillArrayList = Utils.Utils.LoadArrayList(rivalPlayerDataTable, "spell_skill");
			if(srcPlayerSpellSkillArrayList != null)
			{
				Hashtable srcPlayerBattleStatus = Utils.Utils.LoadHashtable(battleStatusDataTable, "src");
				srcPlayerBattleStatus["spell_skill"] = srcPlayerSpellSkillArrayList;
				srcPlayerBattleStatus["uin"] = SrcPlayer.Uin;
			}
			
			if(rivalPlayerSpellSkillArrayList != null)
			{
				Hashtable rivalPlayerBattleStatus = Utils.Utils.LoadHashtable(battleStatusDataTable, "rival");
				rivalPlayerBattleStatus["spell_skill"] = rivalPlayerSpellSkillArrayList;
				rivalPlayerBattleStatus["uin"] = RivalPlayer.Uin;
			}
			
			StatusMgr.LoadLatestBattleStatus(battleStatusDataTable);
			
			// The queues were already emptied by Reset, and they are cleared again right before
			// the recorded process list is replayed into them.
			mAllProcess.Clear();
			handledProcess.Clear();
			pendingProcess.Clear();
			mAllChatInBattleData.Clear();
			chatDataQueue.Clear();
			// Each entry's req_result becomes a CastingParams. Its type then depends on
			// req_params.request_type: the exact string "CastSkill" gets the integer value of
			// EnumBattleFlag.SyncLatestBattle (1), and anything else gets TypeTimeoutPush.
			// Replayed entries go through this class's EnqueueProcess, so round timers are not
			// touched.
			ArrayList battleProcessListArrayList = Utils.Utils.LoadArrayList(dataTable, "battleprocess");
			if(battleProcessListArrayList != null)
			{
				foreach(Hashtable processHashTable in battleProcessListArrayList)
				{
					Hashtable reqResultHashtable = Utils.Utils.LoadHashtable(processHashTable, "req_result");
					CastingParams cp = ConvertToCastingParams(reqResultHashtable);
					
					Hashtable reqParamsHashtable = Utils.Utils.LoadHashtable(processHashTable, "req_params");
					string reqType = Utils.Utils.LoadString(reqParamsHashtable, "request_type");
					if(reqType == "CastSkill")
					{
						cp.type = (int)BattleProcess.EnumBattleFlag.SyncLatestBattle;
					}
					else
					{
						cp.type = CastingParams.TypeTimeoutPush;
					}
					
					EnqueueProcess(cp);
				}
			}
		}
		
		private CastingParams ConvertToCastingParams(Hashtable processHashTable)
		{
			return UIUtils.ConvertDataHashtableToCastingParams(processHashTable);
		}
		
		/// <summary>
		/// The new item is added to the history and queued. When more than one item is waiting, the
		/// queue is copied out, emptied, sorted and refilled. List.Sort is not stable, so items the
		/// comparer ranks equal may change order.
		/// </summary>
		public void EnqueueChatInBattle(ChatInBattleData chatData)
		{
			mAllChatInBattleData.Add(chatData);
			
			chatDataQueue.Enqueue(chatData);
			
			if(chatDataQueue.Count > 1)
			{
				var arr = chatDataQueue.ArrayOfItems;
				chatDataQueue.Clear();
				List<ChatInBattleData> aList = new List<ChatInBattleData>(arr);
				aList.Sort(ChatInBattleData.DefaultComparer);
				chatDataQueue.EnqueueMultiple(aList);
			}
		}
		
		/// <summary>
		/// Returns null when no chat item is waiting.
		/// </summary>
		public ChatInBattleData DequeueChatInBattle()
		{
			ChatInBattleData data = null;
			if(chatDataQueue.Count > 0)
			{
				chatDataQueue.Dequeue(out data);
			}
			return data;
		}
		
		
		/// <summary>
		/// Same re-sort pattern as chat, so each enqueue re-sorts the whole pending queue.
		/// </summary>
		public void EnqueueProcess(CastingParams cp)
		{
			mAllProcess.Add(cp);
			
			pendingProcess.Enqueue(cp);
			
			if(pendingProcess.Count > 1)
			{
				var arr = pendingProcess.ArrayOfItems;
				pendingProcess.Clear();
				List<CastingParams> aList = new List<CastingParams>(arr);
				aList.Sort(CastingParams.DefaultComparer);
				pendingProcess.EnqueueMultiple(aList);
			}
		}
		
		/// <summary>
		/// Only an item that was actually dequeued is pushed onto handledProcess. An empty queue
		/// yields null.
		/// </summary>
		public CastingParams DequeueProcess()
		{
			CastingParams cp = null;
			if(pendingProcess.Count > 0)
			{
				if(pendingProcess.Dequeue(out cp))
				{
					handledProcess.Enqueue(cp);
				}
			}
			return cp;
		}
		
		/// <summary>
		/// Drops only the pending items. The full history and the handled queue are kept.
		/// </summary>
		public void ClearProcessQueue()
		{
			pendingProcess.Clear();
		}
		
		public int PendingProcessCount
		{
			get
			{
				return pendingProcess.Count;
			}
		}
		
		/// <summary>
		/// Clears the type, the players, every queue and the stored table. BattleInfo and the
		/// RoomMgr registrations are left as they are.
		/// </summary>
		public void Reset()
		{
			BattleType = global::Telnenex.SailCraft.Structs.BattleType.None;
			if(SrcPlayer != null)
			{
				SrcPlayer = null;
			}
			if(RivalPlayer != null)
			{
				RivalPlayer = null;
			}
			
			mAllProcess.Clear();
			handledProcess.Clear();
			pendingProcess.Clear();
			mAllChatInBattleData.Clear();
			chatDataQueue.Clear();
			mDataTable = null;
		}
			
	}
	
	public class BattleProcess
	{
		#region functions that totally deal with Singleton
		
		/// <summary>
		/// Created lazily on first access. BattleProcess.Instance and this are the same object
		/// everywhere below.
		/// </summary>
		public static BattleProcess Instance 
		{ 
			get
			{
            	if(mInstance == null)
            	{
            	    mInstance = new BattleProcess();
            	}
				return mInstance;
			}
		}
		
		#region Command Start
		
		/// <summary>
		/// SyncLatestBattle's integer value also serves as a CastingParams type for replayed
		/// CastSkill entries.
		/// </summary>
		public enum EnumBattleFlag
		{
			/// <summary>
			/// 开始新战斗
			/// </summary>
			StartNewBattle = 0,
			
			/// <summary>
			/// 同步战况
			/// </summary>
			SyncLatestBattle
		}
		
		#endregion
		
		private static BattleProcess mInstance;
		
		private BattleProcess()
		{
			
		}
		
		/// <summary>
		/// Created once with the singleton and reused for every battle. Parse and Clear reset its
		/// contents instead of replacing it.
		/// </summary>
		private BattleProcessData mData = new BattleProcessData();
		
		/// <summary>
		/// Maps a player uin to the millisecond timestamp at which that player's current round
		/// counts as started. Elapsed time is now minus this value. Clear does not empty it.
		/// </summary>
		private Dictionary<int, long> mPlayerCurrentRoundStartAtTimestampInMillisecondDict = new Dictionary<int, long>();

		/// <summary>
		/// Per-turn state: the skill being cast and the marker objects placed this turn with the
		/// cells they take up. ResetTurnData clears all of it.
		/// </summary>
		public StShipSkill currentTurnCastSkill;
		public List<GameObject> currentTurnSetMarkerObjects = new List<GameObject>();
		public List<CellInChessBoardIndex> currentTurnSetMarkerObjectsTakenCells = new List<CellInChessBoardIndex>();
				
		#endregion
			
		
		private EnumBattleFlag mBattleFlag;
		public EnumBattleFlag BattleFlag { get { return mBattleFlag; } }
		
		/// <summary>
		/// Elapsed seconds for the player that BattleInfo says is in turn.
		/// </summary>
		public int InTurnPlayerCurrentRoundTimePast 
		{ 
			get
			{
				int playerUinInTurn = GetPlayerUinInTurn();
				return GetPlayerCurrentRoundTimePast(playerUinInTurn);
			}
		}
		
		/// <summary>
		/// Clamped at zero: with a 30 s limit and 45 s elapsed, the result is 0, not -15.
		/// </summary>
		public int InTurnPlayerCurrentRoundTimeLeft
		{ 
			get
			{
				return Mathf.Max(0, GetRoundTimeLimit() - InTurnPlayerCurrentRoundTimePast);
			}
		}
		
		/// <summary>
		/// Integer division truncates, so a start at 10000 ms and now at 17500 ms gives 7500 ms,
		/// which is 7 s. A player with no recorded start gets 0. Convert.ToInt32 throws
		/// OverflowException if the value does not fit in an int.
		/// </summary>
		public int GetPlayerCurrentRoundTimePast(int playerUin)
		{
			if(mPlayerCurrentRoundStartAtTimestampInMillisecondDict.ContainsKey(playerUin))
			{
				long startAt = mPlayerCurrentRoundStartAtTimestampInMillisecondDict[playerUin];
				long diff = TimeUtils.GetTimeStampInMilliseconds() - startAt;
				long pastInSeconds = diff / 1000;
				return System.Convert.ToInt32(pastInSeconds);
			}
			return 0;
		}
		
		public int GetPlayerCurrentRoundTimeLeft(int playerUin)
		{
			int past = GetPlayerCurrentRoundTimePast(playerUin);
			return Mathf.Max(0, GetRoundTimeLimit() - past);
		}
		
		/// <summary>
		/// Set by Parse. It decides which of the source and rival players counts as local.
		/// </summary>
		public int LocalPlayerUin
		{
			get;
			set;
		}
		
		/// <summary>
		/// Whichever of SrcPlayer and RivalPlayer has LocalPlayerUin, with SrcPlayer checked first.
		/// Null before Parse or when neither matches.
		/// </summary>
		public PlayerModel LocalPlayer
		{
			get
			{
				if(mData == null)
				{
					return null;
				}
				
				if(mData.SrcPlayer != null && mData.SrcPlayer.Uin == LocalPlayerUin)
				{
					return mData.SrcPlayer;
				}
				else if(mData.RivalPlayer != null && mData.RivalPlayer.Uin == LocalPlayerUin)
				{
					return mData.RivalPlayer;
				}
				return null;
				
			}
		}
		
		/// <summary>
		/// The opposite side of whichever player matches LocalPlayerUin. It can be null if that
		/// side was not loaded.
		/// </summary>
		public PlayerModel RivalPlayer
		{
			get
			{
				if(mData == null)
				{
					return null;
				}
				
				if(mData.SrcPlayer != null && mData.SrcPlayer.Uin == LocalPlayerUin)
				{
					return mData.RivalPlayer;
				}
				else if(mData.RivalPlayer != null && mData.RivalPlayer.Uin == LocalPlayerUin)
				{
					return mData.SrcPlayer;
				}
				return null;
			}
		}
		
		
		
		public Hashtable DataTable
		{
			get
			{
				if(mData != null)
				{
					return mData.DataTable;
				}
				return null;
			}
		}
		
		public BattleStatusMgr StatusMgr
		{
			get
			{
				return mData.StatusMgr;
			}
		}
		
		
		/// <summary>
		/// The status manager's LocalPlayerBattleStatus slot goes with SrcPlayer and its
		/// RivalPlayerBattleStatus slot with RivalPlayer, so when the local player is the rival
		/// side the slots are swapped.
		/// </summary>
		public BattleStatus LocalPlayerBattleStatus
		{
			get
			{
				if(mData == null)
				{
					return null;
				}
				
				if(mData.SrcPlayer != null && mData.SrcPlayer.Uin == LocalPlayerUin)
				{
					return StatusMgr.LocalPlayerBattleStatus;
				}
				else if(mData.RivalPlayer != null && mData.RivalPlayer.Uin == LocalPlayerUin)
				{
					return StatusMgr.RivalPlayerBattleStatus;
				}
				return null;
				
			}
		}
		
		public BattleStatus RivalPlayerBattleStatus
		{
			get
			{
				if(mData == null)
				{
					return null;
				}
				
				if(mData.SrcPlayer != null && mData.SrcPlayer.Uin == LocalPlayerUin)
				{
					return StatusMgr.RivalPlayerBattleStatus;
				}
				else if(mData.RivalPlayer != null && mData.RivalPlayer.Uin == LocalPlayerUin)
				{
					return StatusMgr.LocalPlayerBattleStatus;
				}
				return null;
			}
		}
		
		
		/// <summary>
		/// Every Get helper below calls into BattleInfo, so they need a Parse that loaded
		/// battle_info first.
		/// </summary>
		public BattleInfo BattleInfo 
		{ 
			get
			{
				return mData.BattleInfo;
			}
			set
			{
				mData.BattleInfo = value;
			}
		}
		
		public BattleType BattleType
		{
			get
			{
				return mData.BattleType;
			}
		}
		
		#region BattleInfo
		
		/// <summary>
		/// LocalPlayerUin is set before parsing so that later lookups resolve. With
		/// resetRoundPastTime, the turn holder's timer is back-dated by limit minus remaining: a 60
		/// s limit with 45 s left gives 15 s, so the start becomes now minus 15000 ms. If the time
		/// left exceeds the limit, the elapsed time is clamped to 0.
		/// </summary>
		public void Parse(Hashtable dataTable, int localPlayerUin, bool resetRoundPastTime)
		{
			LocalPlayerUin = localPlayerUin;
			mData.Parse(dataTable);
			
			if(resetRoundPastTime)
			{
				int npcUinInTurn = GetPlayerUinInTurn();
				int roundTimeLeft = GetCurrentRoundTimeLeft();
				int roundTimeLimit = GetRoundTimeLimit();
				int roundTimePast = Mathf.Max(0, roundTimeLimit - roundTimeLeft);
				
				
				BattleProcess.Instance.ResetPlayerCurrentRoundPastTime(npcUinInTurn, roundTimePast);
				
			}
		}
		
		/// <summary>
		/// The timer check must run before mLastEnqueuedProcess is updated, because it compares the
		/// new item with the previous one.
		/// </summary>
		public void EnqueueProcess(CastingParams cp)
		{
			HandleResetRountTimeOnReceiveCastingParams(cp);
			
			mData.EnqueueProcess(cp);
			
			mLastEnqueuedProcess = cp;
		}
		
		public void EnqueueChatData(ChatInBattleData chatData)
		{
			mData.EnqueueChatInBattle(chatData);
		}
		
		/// <summary>
		/// Resetting mLastEnqueuedProcess makes the next enqueue compare against BattleInfo's turn
		/// holder instead of a dropped item.
		/// </summary>
		public void ClearProcessQueue()
		{
			mData.ClearProcessQueue();
			mLastEnqueuedProcess = null;
		}
		
		public int PendingProcessCount
		{
			get
			{
				return mData.PendingProcessCount;
			}
		}
		
		/// <summary>
		/// The last item given to EnqueueProcess. It is the baseline for spotting a change of turn.
		/// </summary>
		CastingParams mLastEnqueuedProcess = null;
		
		/// <summary>
		/// A sync-status message carries whos_turn and the remaining time, so that player's timer
		/// is back-dated to match. round_time_left defaults to the limit, which means 0 s elapsed.
		/// Any other item restarts the timer of the player it hands the turn to, at 0 s, only when
		/// that player differs from the one named by the previous item (or by BattleInfo when there
		/// is none). If the last item passed the turn to A and the new one passes it to B, B's
		/// round starts now; if both name A, A's timer keeps running.
		/// </summary>
		private void HandleResetRountTimeOnReceiveCastingParams(CastingParams cp)
		{
			if(cp.type == CastingParams.TypeSyncBattleStatus)
			{
				Hashtable responseMsgData = cp.syncBattleStatusTalk.GetResponseMsg().GetPayloadHashtable();
				Hashtable data = Utils.Utils.LoadHashtable(responseMsgData, "data");
				Hashtable battleInfoBattleData = Utils.Utils.LoadHashtable(data, "battle_info");
				int uinInturn = Utils.Utils.LoadInt(battleInfoBattleData, "whos_turn");
				int roundTimeLimit = Utils.Utils.LoadInt(battleInfoBattleData, "round_time_limit");
				int roundTimeLeft = Utils.Utils.LoadInt(battleInfoBattleData, "round_time_left", roundTimeLimit);
				int roundTimePast = Mathf.Max(0, roundTimeLimit - roundTimeLeft);


				BattleProcess.Instance.ResetPlayerCurrentRoundPastTime(uinInturn, roundTimePast);
				return;
			}
			
			
			int playerUinInTurnFromCP = cp.playerUinInTurnNext;
			
			if(
				(mLastEnqueuedProcess == null && GetPlayerUinInTurn() != playerUinInTurnFromCP) 
				||
				( mLastEnqueuedProcess != null && mLastEnqueuedProcess.playerUinInTurnNext != playerUinInTurnFromCP)
			)
			{
				ResetPlayerCurrentRoundPastTime(playerUinInTurnFromCP, 0);

			}
		}
		
		/// <summary>
		/// The dequeued item is also recorded in the handled queue.
		/// </summary>
		public CastingParams DequeueProcess()
		{
			return mData.DequeueProcess();
		}
		
		public ChatInBattleData DequeueChatData()
		{
			return mData.DequeueChatInBattle();
		}
		
		/// <summary>
		/// Both players must resolve here, and they are removed from RoomMgr before mData.Reset,
		/// because after Reset both lookups return null. The flag goes back to StartNewBattle.
		/// </summary>
		public void Clear()
		{
			global::Telnenex.SailCraft.Game.Logic.RoomMgr.Instance.RemovePlayer(this.LocalPlayer.Uin);
			global::Telnenex.SailCraft.Game.Logic.RoomMgr.Instance.RemovePlayer(this.RivalPlayer.Uin);
			
			
			mBattleFlag = EnumBattleFlag.StartNewBattle;
			
			mLastEnqueuedProcess = null;
			
			mData.Reset();
		}
		

		public void SetBattleFlag(BattleProcess.EnumBattleFlag battleFlag)
		{
			mBattleFlag = battleFlag;
		}
		
		/// <summary>
		/// Any uin other than LocalPlayerUin, including an unknown one, returns the rival.
		/// </summary>
		public PlayerModel GetPlayer(int uin)
		{
			if(uin == LocalPlayerUin)
			{
				return LocalPlayer;
			}
			else
			{
				return RivalPlayer;
			}
		}
		
		public int GetPlayerUinInTurn()
		{
			return BattleInfo.GetPlayerUinInTurn();
		}

		
		public int GetLocalPlayerCurrentEnergy()
		{
			return BattleInfo.GetLocalPlayerCurrentEnergy();
		}
		
		public int GetLocalPlayerEnergyLimit()
		{
			return BattleInfo.GetLocalPlayerEnergyLimit();
		}
		
		public int GetLocalPlayerEnergyOutputByEnergyShip() 
		{
			return BattleInfo.GetLocalPlayerEnergyOutputByEnergyShip();
		}
		
		public int GetRoundTimeLimit() 
		{
			return BattleInfo.GetRoundTimeLimit();
		}
		
		public int GetCurrentRoundTimeLeft()
		{
			return BattleInfo.GetCurrentRoundTimeLeft();
		}

		
		public string GetBattleId()
		{
			return BattleInfo.GetBattleId();
		}
		
		public int GetBattleOperationCount()
		{
			return BattleInfo.GetBattleOperationCount();
		}
		
		public int GetCurrentBattleRound()
		{
			return BattleInfo.GetCurrentBattleRound();
		}
		
		public int GetBattleRoundCountLimit()
		{
			return BattleInfo.GetBattleRoundCountLimit();
		}
		
		/// <summary>
		/// Back-dates the stored start so that the elapsed time reads as the given seconds: 20
		/// gives now minus 20000 ms. Negative input is clamped to 0, which means the round starts
		/// now.
		/// </summary>
		public void ResetPlayerCurrentRoundPastTime(int playerUin, int timePastInSeconds)
		{
			LoggerSingleton<AppLogger>.Debug("ResetPlayerCurrentRoundPastTime playerUin: {0}, timePastInSeconds: {1}", playerUin, timePastInSeconds);
			long timeInLong = TimeUtils.GetTimeStampInMilliseconds();
			long newTimeInLong = timeInLong - Mathf.Max(0, timePastInSeconds * 1000);
			mPlayerCurrentRoundStartAtTimestampInMillisecondDict[playerUin] = newTimeInLong;
		}
		


		public void ResetTurnData()
		{
			currentTurnCastSkill = null;
			ClearCurrentTuranSetMarkerObjects();
		}
		
		/// <summary>
		/// Unity's Destroy takes effect later in the frame, so each marker is first deactivated to
		/// hide it at once. Null or already destroyed markers are skipped.
		/// </summary>
		void ClearCurrentTuranSetMarkerObjects()
		{
			currentTurnSetMarkerObjectsTakenCells.Clear();
			
			foreach(GameObject setMarkerObject in currentTurnSetMarkerObjects)
			{
				if(setMarkerObject != null)
				{
					setMarkerObject.SetActive(false);
					UnityEngine.Object.Destroy(setMarkerObject);
				}
			}
			currentTurnSetMarkerObjects.Clear();
		}
		

		
		/// <summary>
		/// 根据 backend 接口返回的战斗信息来更新战斗相关信息，比如战场的时间，战场当前氧气的消耗量
		/// </summary>
		/// <param name="cp">Casting parameters</param>
		public void UpdateBattleInfo(CastingParams cp)
		{
			BattleInfo.UpdateWithCastingParams(cp);
		}
		
		
		#endregion
		
		
		#region Skills
		
		/// <summary>
		/// Built from LocalPlayerBattleStatus by InitSkills. The properties expose the same list
		/// instances, not copies.
		/// </summary>
		private List<StShipSkill> mActiveSkillList = new List<StShipSkill>();
		public List<StShipSkill> ActiveSkillList { get {return mActiveSkillList;} }
		
		private List<StShipSkill> mPassiveSkillList = new List<StShipSkill>();
		public List<StShipSkill> PassiveSkillList { get {return mPassiveSkillList;} }
		
		private StShipSkill mSpellSkill = null;
		public StShipSkill SpellSkill
		{
			get{return mSpellSkill;}
		}
		
		
		/// <summary>
		/// Needs LocalPlayerBattleStatus to resolve, so it must follow a Parse whose LocalPlayerUin
		/// matches one of the players.
		/// </summary>
		public void InitSkills()
		{
			InitSpellSkill();
			InitShipActiveSkillList();
			InitShipPassiveSkillList();
		}
		
		/// <summary>
		/// The id and remaining casts come from the battle status, and the energy cost comes from
		/// the skill prototype in DataBase.
		/// </summary>
		void InitSpellSkill()
		{
			mSpellSkill = new StShipSkill();
			SpellSkill mySpellSkill = Instance.LocalPlayerBattleStatus.spellSkill;
			mSpellSkill.skillId = mySpellSkill.skillId;
			SkillProtype spellSkillProtype = DataBase.Instance.GetSkillProtype(mSpellSkill.skillId);
			mSpellSkill.castCostEnergy = spellSkillProtype._energy_cost;
			mSpellSkill.castTimesRemain = mySpellSkill.castTimesRemain;
		}
		
		/// <summary>
		/// Ship skills are collected and sorted first. Skills of set installation objects are
		/// appended after the sort, so they stay unsorted at the end of the list.
		/// </summary>
		void InitShipPassiveSkillList()
		{
			mPassiveSkillList.Clear();
			foreach(KeyValuePair<int, ShipStatus> kp in Instance.LocalPlayerBattleStatus.shipStatusDict)
			{
				ShipStatus shipStatus = kp.Value;
				
				List<StShipSkill> SkillList = shipStatus.shipSkillList;

				foreach(StShipSkill skillInfo in SkillList)
				{
					if(!Skill.Skill.IsActiveSkill(skillInfo.skillId))
					{
						mPassiveSkillList.Add(skillInfo);
					}
				}
			}
			mPassiveSkillList.Sort(SortShipSkillCompare);
			
			foreach(KeyValuePair<string, SetInstallationObjectStatus> kp in Instance.LocalPlayerBattleStatus.setInstallationObjectStatusDict)
			{
				SetInstallationObjectStatus setInstallationObjectStatus = kp.Value;
				
				List<StShipSkill> SkillList = setInstallationObjectStatus.shipSkillList;

				foreach(StShipSkill skillInfo in SkillList)
				{
					if(!Skill.Skill.IsActiveSkill(skillInfo.skillId))
					{
						mPassiveSkillList.Add(skillInfo);
					}
				}
			}	
			
		}
		
		/// <summary>
		/// Cleared first, so calling it again rebuilds the list. It uses the same
		/// ships-sorted-then-installations layout as the passive list.
		/// </summary>
		void InitShipActiveSkillList()
		{
			mActiveSkillList.Clear();
			foreach(KeyValuePair<int, ShipStatus> kp in Instance.LocalPlayerBattleStatus.shipStatusDict)
			{
				ShipStatus shipStatus = kp.Value;
				
				List<StShipSkill> SkillList = shipStatus.shipSkillList;
				
				foreach(StShipSkill skillInfo in SkillList)
				{
					if(Skill.Skill.IsActiveSkill(skillInfo.skillId))
					{
						mActiveSkillList.Add(skillInfo);
					}
				}
			}
			mActiveSkillList.Sort(SortShipSkillCompare);
			
			foreach(KeyValuePair<string, SetInstallationObjectStatus> kp in Instance.LocalPlayerBattleStatus.setInstallationObjectStatusDict)
			{
				SetInstallationObjectStatus setInstallationObjectStatus = kp.Value;
				
				List<StShipSkill> SkillList = setInstallationObjectStatus.shipSkillList;

				foreach(StShipSkill skillInfo in SkillList)
				{
					if(Skill.Skill.IsActiveSkill(skillInfo.skillId))
					{
						mActiveSkillList.Add(skillInfo);
					}
				}
			}
		}
		
		/// <summary>
		/// Both lists are scanned from the end. Only the last matching passive skill is flagged and
		/// removed, and only the last matching active skill is flagged; the active skill stays in
		/// its list.
		/// </summary>
		public void HandleSkillStatusChangedOnSetInstallationObjectDead(string setInstallationObjectKey)
		{
			for(int i=mPassiveSkillList.Count-1; i>=0; i--)
			{
				if(setInstallationObjectKey == mPassiveSkillList[i].holdBySetInstallation)
				{
					mPassiveSkillList[i].holderHasBeenDestroyed = true;
					mPassiveSkillList.RemoveAt(i);
					break;
				}
			}
			
			for(int i=mActiveSkillList.Count-1; i>=0; i--)
			{
				if(setInstallationObjectKey == mActiveSkillList[i].holdBySetInstallation)
				{
					mActiveSkillList[i].holderHasBeenDestroyed = true;
					break;
				}
			}
		}
		
		/// <summary>
		/// Same scan as for installation objects, matched on holdByShipId.
		/// </summary>
		public void HandleSkillStatusChangedOnShipDead(int shipId)
		{
			for(int i=mPassiveSkillList.Count-1; i>=0; i--)
			{
				if(shipId == mPassiveSkillList[i].holdByShipId)
				{
					mPassiveSkillList[i].holderHasBeenDestroyed = true;
					mPassiveSkillList.RemoveAt(i);
					break;
				}
			}
			
			for(int i=mActiveSkillList.Count-1; i>=0; i--)
			{
				if(shipId == mActiveSkillList[i].holdByShipId)
				{
					mActiveSkillList[i].holderHasBeenDestroyed = true;
					break;
				}
			}
		}
		
		/// <summary>
		/// The new object's skills are appended unsorted. The result is true only when at least one
		/// active skill was added; a missing key, an empty list or passive-only skills give false.
		/// </summary>
		public bool HandleSkillStatusChangedOnSpawnSetInstallationObject(string installationObjectKey)
		{
			bool needRefreshShipStatusGUI = false;
			// 如果角色舰船放置了新增技能的物体，供玩家使用。
			if(Instance.LocalPlayerBattleStatus.setInstallationObjectStatusDict.ContainsKey(installationObjectKey))
			{
				SetInstallationObjectStatus setInstallationObjectStatus = Instance.LocalPlayerBattleStatus.setInstallationObjectStatusDict[installationObjectKey];
				
				List<StShipSkill> skillListArrayList = setInstallationObjectStatus.shipSkillList;
				if(skillListArrayList != null && skillListArrayList.Count > 0)
				{
					foreach(StShipSkill skillInfo in skillListArrayList)
					{
						if(Skill.Skill.IsActiveSkill(skillInfo.skillId))
						{
							mActiveSkillList.Add(skillInfo);
							needRefreshShipStatusGUI = true;
						}
						else
						{
							mPassiveSkillList.Add(skillInfo);
						}
					}
				}
			}
			return needRefreshShipStatusGUI;
		}
		
		/// <summary>
		/// Nulls sort first, then skills with holdByShipId above 0 come before the rest, then
		/// energy cost ascends. A ship skill costing 3 beats an installation skill costing 1, and
		/// two ship skills costing 5 and 2 put the 2 first.
		/// </summary>
		public static int SortShipSkillCompare(StShipSkill skill1, StShipSkill skill2)
		{
			int diff = 0;
			if(skill1 == null && skill2 == null){
				return 0;
			} 
			else if(skill1 != null && skill2 == null){
				return 1;
			}
			else if(skill1 == null && skill2 != null){
				return -1;
			}
			else if(skill1.holdByShipId <= 0 && skill2.holdByShipId > 0){
				return 1;
			}
			else if(skill1.holdByShipId > 0 && skill2.holdByShipId <= 0){
				return -1;
			}
			else if(skill1.castCostEnergy > skill2.castCostEnergy){
				diff = 1;
			}
			else if(skill1.castCostEnergy < skill2.castCostEnergy){
				diff = -1;
			}
			return diff;
		}
		
		#endregion



	}

}
