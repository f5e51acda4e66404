/*
 * Tracks an exploration ship on the client: its prototype, its exploration and hire countdowns,
 * its lock state and the chest it brings back. LoadInfo fills these from a server table. The
 * derived properties WorkingStatus, IsLock and LockStatus gate the public request methods, which
 * send a subcommand through RequestWithSubCmd. Replies arrive in OnRequestShipOperationResponse,
 * which refreshes the local fleet's exploration ships from the returned list, reports the action
 * and its cost through the SDK bridge, and completes the pending callback. Opening a chest is the
 * exception: its result goes to a separately stored delegate.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Chest;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.Game.ShipModels
{
    public class ExplorationShipModel : FunctionShipModel
    {
        /// <summary>
        /// These subcommand values are sent in the request and matched again in the response
        /// handler. The chest value also names the chest sub-table that LoadInfo reads.
        /// </summary>
        public const string KeySubcmdHire = "hire";
        public const string KeySubcmdOpenChest = "chest";
        public const string KeySubcmdExplorate = "explorate";
        public const string KeySubcmdFinishAtOnce = "quicken";

        /// <summary>
        /// Each countdown is kept as the remaining amount at the moment it was set, plus the
        /// timestamp of that moment, so it runs down without further updates.
        /// </summary>
        private long mRestTime;
        private long mResetStampForRestTime;
        private bool mIsHire;
        private long mHireBeginTime;
        private long mRestHireTime;
        private long mResetStampForRestHireTime;
        private bool mIsLock;
        private CostStruct mHireCost = null;
        /// <summary>
        /// Set by OpenChest and invoked only when an open-chest reply arrives.
        /// </summary>
        private Action<EnumFaildType, ChestResult, int> mOnOpenChestSuccess;

        public ExplorationShipProtype Protype { get; private set; }

        public long BeginTime { get; private set; }

        public long RestTime
        {
            get
            {
                // Example: setting 300 at stamp 1000 and reading at stamp 1120 gives 180. Reading
                // at stamp 1400 gives 0, because the result is clamped rather than going negative.
                long stamp = TimeUtils.GetTimeStamp();
                long passed = stamp - mResetStampForRestTime;
                long over = mRestTime - passed;
                return over > 0 ? over : 0;
            }
            set
            {
                mRestTime = value;
                mResetStampForRestTime = TimeUtils.GetTimeStamp();
            }
        }

        public bool IsFirstHire { get; private set; }

        public string ChestId { get; private set; }

        public int ChestCount { get; private set; }

        public ChestProtype ChestProtype { get; private set; }

        public bool IsHire
        {
            get
            {
                // A hire counts only while its countdown lasts. The raw flag stays true after
                // expiry, but this property then reads false.
                return mIsHire ? (RestHireTime > 0) : mIsHire;
            }
            private set
            {
                mIsHire = value;
            }
        }

        public long RestHireTime
        {
            get
            {
                long stamp = TimeUtils.GetTimeStamp();
                long passed = stamp - mResetStampForRestHireTime;
                long over = mRestHireTime - passed;
                return over > 0 ? over : 0;
            }
            set
            {
                mRestHireTime = value;
                mResetStampForRestHireTime = TimeUtils.GetTimeStamp();
            }
        }

        public override bool IsLock
        {
            get
            {
                // For a hired ship the lock follows the hire, so the ship reads as locked again
                // once RestHireTime reaches 0. The setter stores only the non-hire lock flag.
                if (mIsHire)
                {
                    return !IsHire;
                }
                return mIsLock;
            }
            set
            {
                mIsLock = value;
            }
        }

        public CostStruct HireCost
        {
            get
            {
                if (IsFirstHire)
                {
                    // The first-hire price is a copy of the prototype cost multiplied by the
                    // global hire discount. It is built once and reused on later reads.
                    if (mHireCost == null)
                    {
                        mHireCost = new CostStruct(Protype.HireCost);
                        mHireCost *= SailCraftGlobalConfig.Instance.hireDiscount;
                    }
                    return mHireCost;
                }
                return Protype.HireCost;
            }
        }

        public ExplorationShipWorkingStatus WorkingStatus
        {
            get
            {
                switch ((ExplorationShipWorkingStatus)Status)
                {
                    case ExplorationShipWorkingStatus.Idle:
                        return ExplorationShipWorkingStatus.Idle;
                    case ExplorationShipWorkingStatus.Busy:
                        // Other players' ships never show as busy. A local busy ship whose
                        // countdown has reached 0 reports Finish before the server changes its
                        // status.
                        if (!OwnedByLocalPlayer)
                        {
                            return ExplorationShipWorkingStatus.Idle;
                        }
                        else
                        {
                            if (RestTime <= 0)
                            {
                                return ExplorationShipWorkingStatus.Finish;
                            }
                            else
                            {
                                return ExplorationShipWorkingStatus.Busy;
                            }
                        }
                    case ExplorationShipWorkingStatus.Finish:
                        return ExplorationShipWorkingStatus.Finish;
                }
                // Status values outside the three known cases fall back to Idle.
                return ExplorationShipWorkingStatus.Idle;
            }
        }

        public ExplorationShipLockStatus LockStatus
        {
            get
            {
                if (!IsLock)
                {
                    return ExplorationShipLockStatus.UnLocked;
                }
                // A locked ship is waiting for unlock when the ship it requires is absent from the
                // local fleet or already unlocked. It cannot unlock while that required ship is
                // still locked.
                ExplorationShipModel explorationShipModel = ShareData.Instance.LocalPlayer.FleetModel.GetExplorationShipModelByProtypeId(Protype.RequiredId);
                if (explorationShipModel == null || !explorationShipModel.IsLock)
                {
                    return ExplorationShipLockStatus.WaitingForUnLock;
                }
                return ExplorationShipLockStatus.CanNotUnLock;
            }
        }

        public ExplorationShipModel(int ownerPlayerUin)
        {
            OwnerPlayerUin = ownerPlayerUin;
        }

        public override void LoadInfo(Hashtable infoHashtable)
        {
            base.LoadInfo(infoHashtable);
            // Uses the ProtypeId filled in by base.LoadInfo, so the base call must come first.
            Protype = DataBase.Instance.GetExplorationShipProtype(ProtypeId);
            // Each field passes its current value as the default, so keys missing from the table
            // leave that field unchanged.
            BeginTime = Utils.Utils.LoadLong(infoHashtable, "begintime", BeginTime);
            IsHire = Utils.Utils.LoadBool(infoHashtable, "ishire", IsHire);
            IsFirstHire = Utils.Utils.LoadBool(infoHashtable, "isfirsthire", IsFirstHire);
            mHireBeginTime = Utils.Utils.LoadLong(infoHashtable, "hiretime", mHireBeginTime);
            // Assigning through the countdown setters re-bases them on the present stamp. When the
            // key is missing, the default is the current remaining time, so the countdown keeps
            // its value.
            RestHireTime = Utils.Utils.LoadLong(infoHashtable, "lefthiretime", RestHireTime);
            RestTime = Utils.Utils.LoadLong(infoHashtable, "leftexplorationtime", RestTime);

            Hashtable chestHashtable = Utils.Utils.LoadHashtable(infoHashtable, KeySubcmdOpenChest);
            ChestId = Utils.Utils.LoadString(chestHashtable, "chestid", ChestId);
            ChestCount = Utils.Utils.LoadInt(chestHashtable, "chestnum", ChestCount);
            ChestProtype = DataBase.Instance.GetChestProtype(ChestId);
            // The level comes from the prototype rather than from the table.
            Level = Protype.Level;
            ReadProtype(Protype);
        }

        protected override void OnRequestShipOperationResponse(NetonTalk talk)
        {
            if (!HandleRequestErrorTalk(talk))
            {
                return;
            }
            Hashtable requestHashtable = talk.GetRequestMsg().GetPayloadHashtable();
            string subCmd = Utils.Utils.LoadString(requestHashtable, "subcmd");
            // Replies to requests without a subcommand are ignored, and no pending callback is
            // completed for them.
            if (string.IsNullOrEmpty(subCmd))
            {
                return;
            }
            string transaction = talk.GetResponseMsg().transaction;
            Hashtable responseHashtable = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable dataHashtable = Utils.Utils.LoadHashtable(responseHashtable, "data");
            // Every branch reloads the local fleet's exploration ships from the returned list
            // before reporting through the SDK bridge.
            switch (subCmd)
            {
                case KeySubcmdHire:
                    ArrayList dataArrayList = Utils.Utils.LoadArrayList(dataHashtable, KeyShipInfo);
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateExplorationShips(dataArrayList);
                    SDKBridge.Instance.OnEventExplorationShipHire(this, Protype.HireCost);
                    break;
                case KeySubcmdActive:
                    ArrayList activeArrayList = Utils.Utils.LoadArrayList(dataHashtable, KeyShipInfo);
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateExplorationShips(activeArrayList);
                    SDKBridge.Instance.OnEventExplorationShipUnlock(this, Protype.UnlockCost);
                    break;
                case KeySubcmdExplorate:
                    ArrayList exploArrayList = Utils.Utils.LoadArrayList(dataHashtable, KeyShipInfo);
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateExplorationShips(exploArrayList);
                    SDKBridge.Instance.OnEventExplorationShipExplorate(this, Protype.ExplorationCost);
                    break;
                case KeySubcmdFinishAtOnce:
                    ArrayList finishArrayList = Utils.Utils.LoadArrayList(dataHashtable, KeyShipInfo);
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateExplorationShips(finishArrayList);
                    CostStruct cost = new CostStruct();
                    // The gem cost is computed from RestTime as read after the fleet update,
                    // converted to int.
                    cost.Gem = GameUtils.GetGemCostByLeftTime(Convert.ToInt32(RestTime));
                    SDKBridge.Instance.OnEventExplorationShipExplorationSpeedUp(this, cost);
                    break;
                case KeySubcmdOpenChest:
                    ArrayList chestShipArrayList = Utils.Utils.LoadArrayList(dataHashtable, KeyShipInfo);
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateExplorationShips(chestShipArrayList);

                    // The league level from the reply is passed to the chest delegate as its third
                    // argument.
                    int ships = Utils.Utils.LoadInt(dataHashtable, "chest_league_level");
                    Hashtable chestResultHashtable = Utils.Utils.LoadHashtable(dataHashtable, "chest_result");
                    ArrayList battleShipArrayList = Utils.Utils.LoadArrayList(chestResultHashtable, "ship_battle");
                    ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(battleShipArrayList);
                    // Clearing ChestProtype drops the opened chest's prototype. The delegate
                    // stored by OpenChest then receives the parsed result.
                    ChestProtype = null;
                    ChestResult chestResult = new ChestResult();
                    chestResult.Load(chestResultHashtable);
                    SDKBridge.Instance.OnEventExplorationShipOpenBox(this, chestResult);
                    mOnOpenChestSuccess(EnumFaildType.None, chestResult, ships);
                    break;
                default:
                    break;
            }
            // OpenChest passes null as its callback, so the dictionary may hold no entry for this
            // transaction.
            if (ShipModel.DictOnRequestShipOperationResponse.ContainsKey(transaction))
            {
                ShipModel.DictOnRequestShipOperationResponse[transaction](EnumFaildType.None);
                ShipModel.DictOnRequestShipOperationResponse.Remove(transaction);
            }
        }

        public override int TopLevel()
        {
            // An exploration ship's top level is its own prototype level, not a maximum over a
            // table.
            return Protype.Level;
        }

        public void OpenChest(Action<EnumFaildType, ChestResult, int> result)
        {
            // Each request method returns silently, without invoking the given callback, when its
            // precondition fails. Opening a chest needs the Finish state.
            if (WorkingStatus != ExplorationShipWorkingStatus.Finish)
            {
                return;
            }
            mOnOpenChestSuccess = result;
            RequestWithSubCmd(null, KeySubcmdOpenChest);
        }

        public void Explorate(Action<EnumFaildType> result)
        {
            if (WorkingStatus != ExplorationShipWorkingStatus.Idle)
            {
                return;
            }
            RequestWithSubCmd(result, KeySubcmdExplorate);
        }

        public void FinishExplorationAtOnce(Action<EnumFaildType> result)
        {
            if (WorkingStatus != ExplorationShipWorkingStatus.Busy)
            {
                return;
            }
            RequestWithSubCmd(result, KeySubcmdFinishAtOnce);
        }

        public void Hire(Action<EnumFaildType> result)
        {
            // Hiring requires an idle ship that is locked and not currently hired.
            if (WorkingStatus != ExplorationShipWorkingStatus.Idle || !IsLock || IsHire)
            {
                return;
            }
            RequestWithSubCmd(result, KeySubcmdHire);
        }
    }
}
