/*
 * Keeps the shared tutorial state in a MonoBehaviour singleton on the GameStateMachine object.
 * That state is the IsInTuition flag and current tutorial that TuitionInterface claims and
 * releases, a registry of instances by key, and a map from key to bit index in the uint
 * tuitionState mask. SetTuitionState sets the mask, CheckServerState reads it, and
 * SyncTuitionStateToServer grows it and sends the whole mask when it changes. BeginTuitionFromUI
 * with UITownHud leads to DoUITownHudGuidance, which begins the first unfinished tutorial in a
 * fixed order.
 */
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.MainQuest;
using Telnenex.SailCraft.Game.UI;
using MELVITIA.Neton;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Tuition
{
    public class TuitionMgr : MonoBehaviour
    {
        #region Singleton

        private static TuitionMgr mInstance;

        #endregion

        /// <summary>
        /// Step numbers of the first-login report (SendTuitionStepReportEvent), in the order of the
        /// SDKBridgeEventName FIRST_ events; 35-38 are TuitionType, 47 the first hometown entry.
        /// </summary>
        public enum TuitionStep
        {
            SystemCheckResorceUpdateAfterLoginSuccess = 30,
            SystemResourceUpdateCompleteAfterLoginSuccess = 31,
            PlayerClickGuestLoginBtnOnLoginPage = 32,
            GuestLoginRequestServerOnLoginPage = 33,
            GuestLoginRequestServerConnectSuccessOnLoginPage = 34,
            BindThirdPartyAccount = 39,
            GuestLoginRequestServerQueryLocalAccountInfoSuccessOnLoginPage = 40,
            SystemLoadingCommonResourcesAfterLoginSuccess = 41,
            SystemLoadSeaSurfaceInHometownAfterLoginSuccess = 42,
            SystemLoadHomeFriendShipsAfterLoginSuccess = 43,
            SystemLoadFormationShipsAfterLoginSuccess = 44,
            SystemLoadHometownMainUiAfterLoginSuccess = 45,
            SystemPrepareHometownDueToLoginSuccess = 46,
        }


        public static TuitionMgr Instance
        {
            get
            {
                if (mInstance == null)
                {
                    // The component is added on first access; its Awake calls Init, which fills
                    // both dictionaries.
                    mInstance = GameStateMachine.Instance.gameObject.AddMissingComponent<TuitionMgr>();
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Acts as a single-slot lock: Begin refuses while it is true. It is public, so code
        /// outside the tutorials can also clear it.
        /// </summary>
        public bool IsInTuition = false;

        private TuitionInterface mCurrentTuition = null;

        public TuitionInterface CurrentTuition
        {
            get
            {
                return mCurrentTuition;
            }
        }

		/// <summary>
		/// Bit i set means the tutorial with id i is done. The setter is private, so writes go only
		/// through SetTuitionState and SyncTuitionStateToServer.
		/// </summary>
		public uint tuitionState
		{
			get;
			private set;
		}

        /// <summary>
        /// Maps key to bit index, 0 to 5. A key missing here never reads as done and is never
        /// saved. SplashBattle has an instance but no index, and TuitionLeagueLevelUp has an index
        /// but no instance.
        /// </summary>
        private Dictionary<string, int> mDictTuitionId = new Dictionary<string, int>();

        public Dictionary<string, int> DictTuitionId
        {
            get
            {
                return mDictTuitionId;
            }
        }
        
        /// <summary>
        /// QuitTuition, DoneTuition and GetTuition use this registry; unknown keys are ignored or
        /// give null.
        /// </summary>
        private Dictionary<string, TuitionInterface> mDictTuition = new Dictionary<string, TuitionInterface>();

        private void Awake()
        {
            Init();
        }

        public void OnUINodeOpen(string uiName)
        {
        }

        /// <summary>
        /// Returns true only if every key in mDictTuitionId has its bit set, stopping at the first
        /// missing one. With indexes 0 to 5 all set, mask 63, it returns true.
        /// </summary>
        public bool IsAllTuitionDone()
        {
            var ret = true;
            var e = mDictTuitionId.GetEnumerator();
            while (e.MoveNext())
            {
                if (!CheckServerState(e.Current.Key))
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        public void BeginTuitionFromUI(string uiName)
        {
            LoggerSingleton<AppLogger>.Info("BeginTuitionFromUI: {0}", uiName);

            switch (uiName)
            {
                case "UITownHud":
                    DoUITownHudGuidance();
                    break;
                default:
                    break;
            }
        }

        public void QuitTuition(string key)
        {
            if (mDictTuition.ContainsKey(key))
            {
                mDictTuition[key].Quit();
            }
        }

        public void DoneTuition(string key)
        {
            if (mDictTuition.ContainsKey(key))
            {
                mDictTuition[key].Done();
            }
        }
        
        public TuitionInterface GetTuition(string key)
        {
            if (mDictTuition.ContainsKey(key))
            {
                return mDictTuition[key];
            }
            return null;
        }

        public bool CheckServerState(string key)
        {
            if (!mDictTuitionId.ContainsKey(key))
            {
                return false;
            }

            int index = mDictTuitionId[key];
            // Example: TuitionChangeBattleShip has index 3, so the mask is 1 << 3 = 8. State 12
            // (bits 2 and 3) reads as done; state 7 does not.
            int mask = 1 << index;

            return (tuitionState & mask) != 0;
        }

		public void SetTuitionState(uint state)
		{
			tuitionState = state;
		}

        public void SyncTuitionStateToServer(string key)
        {
            if (!mDictTuitionId.ContainsKey(key))
            {
                return;
            }
            
            int index = mDictTuitionId[key];

            // All earlier tutorials are considered done
            LoggerSingleton<AppLogger>.Debug("Before turn on all lower mask, the tuitionState is {0}", tuitionState);
            for (var i = 0; i < index;++i)
            {
                tuitionState |= 1u << i;
            }
            LoggerSingleton<AppLogger>.Debug("After turn on all lower mask, the tuitionState is {0}", tuitionState);

            // The snapshot is taken after the lower bits are filled, so only the key's own bit
            // decides whether to send. Starting from 0 with index 2, the loop gives 3, bit 2 makes
            // 7 and a save is sent. Calling again leaves 7 and sends nothing.
            uint oldTuitionState = tuitionState;

            // Set turned on bit to the current state
            tuitionState |= (1u << index);
            
			if (oldTuitionState != tuitionState)
			{
				SendTuitionSaveRequest();
			}
        }

        /// <summary>
        /// These indexes fix the bit layout of the saved mask, so changing one reinterprets saved
        /// progress. Dictionary.Add throws on a duplicate key, so Init can run only once per
        /// instance.
        /// </summary>
        private void Init()
        {
            var tuitionSplashBattle = new TuitionSplashBattle();
            var tuitionSecondBattle = new TuitionSecondBattle();
            var tuitionOpenBox = new TuitionOpenBox();
            var tuitionChangeBattleShip = new TuitionChangeBattleShip();
            var tuitionStartPVP = new TuitionStartPVP();
            var tuitionMainQuest = new TuitionMainQuest();
            
            mDictTuition.Add("SplashBattle", tuitionSplashBattle);
            mDictTuitionId.Add("SecondBattle", 0);
            mDictTuition.Add("SecondBattle", tuitionSecondBattle);
            mDictTuitionId.Add(TuitionLeagueLevelUp.TKey, 1);
            mDictTuitionId.Add("TuitionOpenBox", 2);
            mDictTuition.Add("TuitionOpenBox", tuitionOpenBox);
            mDictTuitionId.Add(TuitionChangeBattleShip.Tkey, 3);
            mDictTuition.Add(TuitionChangeBattleShip.Tkey, tuitionChangeBattleShip);
            mDictTuitionId.Add("TuitionStartPVP", 4);
            mDictTuition.Add("TuitionStartPVP", tuitionStartPVP);
            mDictTuitionId.Add(TuitionMainQuest.Tkey, 5);
            mDictTuition.Add(TuitionMainQuest.Tkey, tuitionMainQuest);
        }
        
        public void SetCurrentTuition(TuitionInterface tuition)
        {
            mCurrentTuition = tuition;
        }

        public void ResetCurrentTuition()
        {
            mCurrentTuition = null;
        }

        public void SendTuitionSaveRequest()
        {
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();

            // The whole mask is sent, not just the changed bit; the reply is not read.
            payload["newbie_guide"] = tuitionState;

            NetonMsgTuition msg = new NetonMsgTuition(payload);
            NetonUtils.SendNetonMsg(msg, SendTuitionSaveResponse);
        }

        private void SendTuitionSaveResponse(NetonTalk talk)
        {
            // No need to parse
        }

        /// <summary>
        /// If Begin returns false (already done, or another tutorial running), the callback is
        /// called directly, so the caller continues either way. If no SplashBattle instance exists,
        /// nothing is called.
        /// </summary>
        public void EneterSplashBattle(TuitionInterface.TuitionDoneCallback onCompleted)
        {
            var tuition = GetTuition("SplashBattle");

            if (tuition != null)
            {
                if (!tuition.Begin(onCompleted))
                {
                    if (onCompleted != null)
                    {
                        onCompleted();
                    }
                }
            }
        }

        /// <summary>
        /// Checks SecondBattle, TuitionOpenBox, TuitionChangeBattleShip, TuitionStartPVP, then
        /// TuitionMainQuest. The first that is not done is begun and the method returns, so at most
        /// one starts per call. Reading IsDone can itself run Done on a tutorial whose CheckDone
        /// passes.
        /// </summary>
        public void DoUITownHudGuidance()
        {
            TuitionSecondBattle tuitionSecondBattle = GetTuition("SecondBattle") as TuitionSecondBattle;

            if (!tuitionSecondBattle.IsDone)
            {
                // We must fake the resource for tuitiont to buy the weapon

                LoggerSingleton<AppLogger>.Info("Fake local player basic info before second battle tuition");
                ShareData.Instance.LocalPlayer.MedalNum = 60;
                ShareData.Instance.LocalPlayer.LeagueLevel = 1;
                ShareData.Instance.LocalPlayer.Mineral = 10;
                ShareData.Instance.LocalPlayer.Gold = 1005;
                // Raising OnUserInfoChanged lets listeners pick up the overwritten values before
                // the tutorial begins.
                if (ShareData.Instance.LocalPlayer.OnUserInfoChanged != null)
                {
                    ShareData.Instance.LocalPlayer.OnUserInfoChanged.Invoke();
                }
                
                tuitionSecondBattle.Begin(null);
                return;
            }

            var tuitionOpenBox = GetTuition("TuitionOpenBox") as TuitionOpenBox;

            if (!tuitionOpenBox.IsDone)
            {
                LoggerSingleton<AppLogger>.Info("Fake local player basic info after second battle tuition");
                ShareData.Instance.LocalPlayer.MedalNum = 120;
                ShareData.Instance.LocalPlayer.LeagueLevel = 2;
                ShareData.Instance.LocalPlayer.Mineral = 20;
                ShareData.Instance.LocalPlayer.Gold = 1010;
                if (ShareData.Instance.LocalPlayer.OnUserInfoChanged != null)
                {
                    ShareData.Instance.LocalPlayer.OnUserInfoChanged.Invoke();
                }

                tuitionOpenBox.Begin(null);
                return;
            }

            var tuitionChangeBattleShip = GetTuition(TuitionChangeBattleShip.Tkey) as TuitionChangeBattleShip;

            if (!tuitionChangeBattleShip.IsDone)
            {
                tuitionChangeBattleShip.Begin(null);
                return;
            }

            var tuitionStartPVP = GetTuition("TuitionStartPVP") as TuitionStartPVP;

            if (!tuitionStartPVP.IsDone)
            {
                tuitionStartPVP.Begin(null);
                return;
            }

            var tuitionMainQuest = GetTuition(TuitionMainQuest.Tkey) as TuitionMainQuest;

            var currentQuest = ShareData.Instance.LocalPlayer.MainQuestDataCrtl.CurrentQuest;

            // The main-quest tutorial also needs a current quest whose reward is unclaimed;
            // otherwise nothing begins.
            if (!tuitionMainQuest.IsDone && currentQuest != null && !currentQuest.RewardClaimed)
            {
                tuitionMainQuest.Begin(null);
                return;
            }
        }
    }
}
