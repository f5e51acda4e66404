/*
 * Runs the battle HUD for a two-player grid battle: it plays the opening sequence, turns queued
 * server casting results into timed skill effects, camera moves and turn changes, takes the local
 * player's skill choices and sends casts, watches the turn timer and idle auto combat, and pops
 * the result screen. Server data arrives through BattleProcess queues. Update takes one
 * CastingParams per frame while CanProcessBattleMsg is set and the step is Battling, and each
 * handler pauses that flag until its coroutine chain ends, so results play one after another.
 * BattleStep moves from Idle to Battling (or briefly Surrendering) to Result and gates most
 * handlers. Per-turn casting state lives in BattleProcess (selected skill, marker objects and
 * their cells), and Commander sends requests and moves the camera and indicators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.SetInstallation;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Game.UI.BattleHud;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.View;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Skill.Indicator;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Utils;
using UnityEngine;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.Game.UI
{
    using Skill = Telnenex.SailCraft.Skill.Skill;

    public class UIBattleHud : UINode
    {
        /// <summary>
        /// Durations here are seconds, fed to WaitForSeconds, DOTween tweens or camera tweens. The
        /// offsets are how far a HUD panel starts from its resting place when it slides in.
        /// GAME_OVER_HANDLE_DELAY_DURATION is how long HandleGameOverDelayed waits for a result
        /// push before it ends the battle locally.
        /// </summary>
        public const float GAME_OVER_HANDLE_DELAY_DURATION = 5.0f;
        public const float SHIP_MOVING_IN_DURATION = 1.5f;
        public const float SHIPS_STAY_DURATION = 0.6f;
        public const float SHIP_FADING_OUT_DURATION = 0.3f;
        public const float SHIP_FADING_IN_DURATION = 0.3f;
        public const float WAIT_FOR_VS_ANIMATION_DURATION = 0.5f;
        public const float TWEEN_UI_PANEL_DURATION = 0.3f;
        public const float RIVAL_INFO_PANEL_OFFSET_IN_Y = 300.0f;
        public const float LOCAL_PLAYER_SKILLS_PANEL_OFFSET_IN_X = 300.0f;
        public const float LOCAL_PLAYER_SPELL_SKILL_BUTTON_OFFSET_IN_Y = -300.0f;
        /// <summary>
        /// Remaining round time at which CountdownBattleTimeout starts the looping clock sound, but
        /// only in the local player's turn.
        /// </summary>
        public const int LOCAL_PLAYER_ROUND_TIME_TICK = 8;
        public const int RETRY_SEND_BATTLE_TURN_TIMEOUT_MSG_TIMES_MAX = 3;
        public const float TURN_INTERVAL_IN_PLAY_BACK = 1.0f;
        public const float TWEEN_CAMERA_TO_VIEW_TARGET_DURATION = 0.66f;
        public const float TURN_CHANGE_DURATION = 1.46f;
        public const float BATTLE_START_DELAY_DURATION = 0.4f;
        public const float PLAY_ACTIVE_SKILL_NAME_ANIMATION_DURATION = 0.2f;
        public const float WAIT_TO_CHANGE_TURN_DURATION = 0.25f;
        /// <summary>
        /// Time the battle-finished hint text stays up before the settlement screen is pushed. A
        /// surrender result passes 0 instead.
        /// </summary>
        public const float POP_BATTLE_RESULT_DURATION = 2.5f;
        public const float SHOW_RIVAL_SKILL_INDICATOR_DURATION = 0.5f;

        /// <summary>
        /// Set in Awake. OnDestroy clears it only if it still points at this object, so an older
        /// HUD being destroyed cannot unset a newer one.
        /// </summary>
        private static UIBattleHud mInstance;
        public UIWidget SkillItemsContainer
        {
            get
            {
                return gridSkill.transform.parent.GetComponent<UIWidget>();
            }
        }

        /// <summary>
        /// Needs the skill grid to have at least one child. SecondSkillItemTransform likewise needs
        /// two, because Transform.GetChild fails on an index past the last child.
        /// </summary>
        public Transform FirstSkillItemTransform
        {
            get
            {
                return gridSkill.transform.GetChild(0);
            }
        }

        public Transform SecondSkillItemTransform
        {
            get
            {
                return gridSkill.transform.GetChild(1);
            }
        }

        public UIBattleHud_RivalPlayerInfo RivalPlayerInfo
        {
            get { return rivalPlayerInfo; }
        }

        public Transform FirstRivalBattleShipItemTransform
        {
            get
            {
                return rivalPlayerInfo.FirstRivalBattleShipItem.transform;
            }
        }

        /// <summary>
        /// Each warning property reads the localization table on every access, so the text follows
        /// the current language.
        /// </summary>
        public static string Warning_Msg_Enermy_Turn
        {
            get { return MyLocalization.GetString("text_ingamelog_cannotmove"); }
        }

        public static string Warning_Msg_Not_Enough_Energy
        {
            get { return MyLocalization.GetString("text_ingamelog_notenoughenergy"); }
        }

        public static string Warning_Msg_Grid_Has_Been_Attacked
        {
            get { return MyLocalization.GetString("text_ingamelog_cannotattack"); }
        }

        public static string Warning_Msg_Grid_Cannot_Set_Installation_Any_More
        {
            get { return MyLocalization.GetString("text_ingamelog_cannotinstall"); }
        }

        public static string Warning_Msg_Not_Enough_Cast_Times
        {
            get { return MyLocalization.GetString("text_cannot_cast_skill_anymore"); }
        }

        public static string Warning_Msg_Find_No_Cell_To_Set_Installation
        {
            get { return MyLocalization.GetString("text_find_no_cell_to_set_installation"); }
        }

        public static string Warning_Msg_Has_No_Cells_To_Set_Decoy
        {
            get { return MyLocalization.GetString("text_has_no_cells_to_set_decoy"); }
        }

        public static UIBattleHud Instance
        {
            get
            {
                return mInstance;
            }
        }

        /// <summary>
        /// True only when the HUD exists, is active in the hierarchy and a state is running. In a
        /// GuideState both the local and rival panels must have slid in. In a BattleState only the
        /// local panel counts. Any other state gives false.
        /// </summary>
        public static bool AllUIPanelsVisible
        {
            get
            {
                if (!mInstance)
                {
                    return false;
                }

                if (!mInstance.gameObject.activeInHierarchy)
                {
                    return false;
                }

                if (GameStateMachine.Instance == null)
                {
                    return false;
                }

                GameState.GameState curGameState = GameStateMachine.Instance.Current;
                if (curGameState == null)
                {
                    return false;
                }

                if (curGameState is GuideState)
                {
                    return mInstance.mLocalPlayerUIVisible && mInstance.mRivalPlayerUIVisible;
                }
                else if (curGameState is BattleState)
                {
                    return mInstance.mLocalPlayerUIVisible;
                }

                return false;
            }
        }

        /// <summary>
        /// Idle from InitData until StartBattleCoroutine ends, Battling while turns are processed,
        /// Surrendering while a surrender request is pending, Result once a finish is known. Update
        /// only reads battle messages in Battling.
        /// </summary>
        public BattleStep BattleStep { get; private set; }

        public void SetBattleStep(BattleStep battleStep)
        {
            this.BattleStep = battleStep;
        }

        /// <summary>
        /// Static, so it can be set before the HUD opens. In playback the input handlers ignore
        /// clicks, chat is hidden, the exit button replaces the settings button, no turn timer is
        /// registered and a pause is added between turns.
        /// </summary>
        public static bool IsPlayBack
        {
            get;
            set;
        }
        /// <summary>
        /// When false, rival chat messages that Update takes from the queue are dropped instead of
        /// shown.
        /// </summary>
        public bool talkActive = true;

        private bool RivalTurnFirst
        {
            get
            {
                int inTurnUinNow = BattleProcess.Instance.BattleInfo.GetPlayerUinInTurn();
                return inTurnUinNow == RivalPlayer.Uin;
            }
        }

        /// <summary>
        /// Gate for Update's message loop, casting input and timeout requests.
        /// PauseProcessBattleMsg and ResumeProcessBattleMsg bracket every coroutine that plays a
        /// turn, so the next queued result waits until the current one has finished animating.
        /// </summary>
        public bool CanProcessBattleMsg
        {
            get;
            private set;
        }

        /// <summary>
        /// Cell the local player's indicator is centred on. CastSkill and SetSkillMarkerObject read
        /// it, CancelSkill clears it and AutoCombat sets it to a random rival cell.
        /// </summary>
        public GridUnit SkillCastCenterGridUnit { get; set; }

        private PlayerModel RivalPlayer
        {
            get { return BattleProcess.Instance.RivalPlayer; }
        }

        private PlayerModel LocalPlayer
        {
            get { return BattleProcess.Instance.LocalPlayer; }
        }

        private UIWarningText WarningText
        {
            get
            {
                return UIWarningText.Instance;
            }
        }

        /// <summary>
        /// Read from the energy ship's prototype on each access, so it needs LocalPlayer and its
        /// fleet to be loaded.
        /// </summary>
        public int EnergyRegenPerRound
        {
            get
            {
                return LocalPlayer.FleetModel.EnergyShipModel.Protype.EnergyOutput;
            }
        }

        public bool BattleHasFinished
        {
            get
            {
                return BattleStep == BattleStep.Result;
            }
        }

        public bool IsInBattling
        {
            get
            {
                return BattleStep == BattleStep.Battling;
            }
        }

        /// <summary>
        /// Built lazily with only the default skill id, so GetCastSkill can return a non-null skill
        /// when nothing is selected.
        /// </summary>
        private StShipSkill mNormalAttackSkill = null;
        private StShipSkill NormalAttackSkill
        {
            get {
                if(mNormalAttackSkill == null)
                {
                    mNormalAttackSkill = new StShipSkill();
                    mNormalAttackSkill.skillId = Skill.DEFAULT_SKILL_ID;
                }
                return mNormalAttackSkill;
            }
        }

        /// <summary>
        /// False while no local player exists; otherwise compares the in-turn uin held by
        /// BattleProcess with the local uin.
        /// </summary>
        public bool IsInTurn
        {
            get
            {
                if (LocalPlayer == null)
                {
                    return false;
                }
                return IsPlayerInTurn(LocalPlayer.Uin);
            }
        }

        #region private variables

        #region Folded Variables

        // 顶部房间的UI
        [SerializeField]
        private Transform fullScreenEventMask;
        [SerializeField]
        private UIBattleHud_BeginAnimation beginAnimation;
        [SerializeField]
        private UIBattleHud_RivalPlayerInfo rivalPlayerInfo;
        [SerializeField]
        private Transform rivalPlayerInfoGroup;
        [SerializeField]
        private UIPlayerInfoPK playerInfoPK;
        public UIBattleHud_LocalPlayerInfo localPlayerInfo;
        [SerializeField]
        private Transform btnSeting;
        [SerializeField]
        private UIButton buttonChat;
        // 底部主控制区域的UI
        [SerializeField]
        private UILabel labelTurn;
        [SerializeField]
        private UISprite spriteTurnHint;
        [SerializeField]
        private UILabel labelTurnHint;
        [SerializeField]
        private UIGrid gridSkill;
        [SerializeField]
        private UIBattleHud_SpellSkillButton spellSkillButton;
        [SerializeField]
        private Transform spellSkillGroup;
        [SerializeField]
        private GameObject fireGameObject;
        [SerializeField]
        private UIButton buttonCastSkill;
        [SerializeField]
        private UILabel labelFireSkillName;
        [SerializeField]
        private UISprite textureFireSkillIcon;
        // 战斗技能指示器
        [SerializeField]
        private GameObject uiFighting;
        [SerializeField]
        private GameObject uiActiveSkillItemPrefab;
        // 放技能
        [SerializeField]
        private UICastingActiveSkillNameControl castingActiveSkillName;

        public GameObject autoFight;

        public UIButton btnExitPlayback;

        #endregion

        /// <summary>
        /// Countdown view created from Resources in InitUI on every open and destroyed in
        /// OnCloseNode.
        /// </summary>
        private BattleTimeCountDown mBattleTimeCountDown;
        /// <summary>
        /// Controls bound by InitActiveSkillItemsGrid in the same order as
        /// BattleProcess.ActiveSkillList. RefreshActiveSkillItemsStatus reads both lists with one
        /// index, so they must be rebuilt together.
        /// </summary>
        private List<UIActiveSkillItemControl> mActiveUISkillList = new List<UIActiveSkillItemControl>();

        public UIBattleHud_CombosAnimation combosAnimation;

        public UIChatInBattleMgr chatInBattleMgr;

        /// <summary>
        /// Set by ShowRivalInfo and by the local skill panel's tween completing. AllUIPanelsVisible
        /// reads them.
        /// </summary>
        private bool mRivalPlayerUIVisible;
        private bool mLocalPlayerUIVisible;
        /// <summary>
        /// When set, PlayUsersTurn stores its CastingParams instead of running the turn change.
        /// ResumeChanageTurnAfterPlayUsersTurn later plays the stored params.
        /// </summary>
        private bool mShouldSkipChangeTurnInPlayUsersTurn = false;
        private CastingParams mSkippedCastingParams = null;
        /// <summary>
        /// Handle for the delayed game-over check. mBeingWaitingForGameOver is true while it waits,
        /// and HandleBattleTurnTimeout then sends no timeout request.
        /// </summary>
        private Coroutine mHandleGameOverDelayedCoroutine;
        private bool mBeingWaitingForGameOver;
        /// <summary>
        /// Auto combat state. mLastOperationTime is stamped whenever HasAnyOperation is set.
        /// mIsInTurnForAutoCombat is the last turn state CheckAutoCombatStatus saw, so it can spot
        /// turn changes.
        /// </summary>
        private bool mHasAnyOperation = false;
        private long mLastOperationTime = 0;
        private bool mInAutoCombat = false;
        private bool mIsInTurnForAutoCombat = false;
        private Coroutine mCheckAutoCombatCoroutine;
        private Coroutine mAutoCombatCoroutine;

        /// <summary>
        /// Both lists are cleared at the start of each PlayUsersTurn. The first collects local
        /// energy-charge skills, whose text plays after the turn change. The second holds buff,
        /// debuff and lifeboat entries, and skills triggered by them, whose effects play only after
        /// the turn has changed.
        /// </summary>
        private List<SkillChainInfo> mLocalPlayerChargeEnergySkillListInTurn = new List<SkillChainInfo>();
        private List<SkillChainInfo> mPendingToHandleSkillListAfterTurnChanged = new List<SkillChainInfo>();

        #endregion

        #region public functions

        /// <summary>
        /// Must be called before the running PlayUsersTurn reaches its turn handling, or that turn
        /// changes as usual.
        /// </summary>
        public void SkipChangeTurnInPlayUsersTurn()
        {
            mShouldSkipChangeTurnInPlayUsersTurn = true;
        }

        private void SaveSkippedCastingParams(CastingParams skippedCastingParams)
        {
            mSkippedCastingParams = skippedCastingParams;
        }

        /// <summary>
        /// Runs the turn change that PlayUsersTurn skipped, using the params it saved, then clears
        /// the flag and the saved params so the next turn is not held.
        /// </summary>
        public void ResumeChanageTurnAfterPlayUsersTurn()
        {
            StartCoroutine(HandleTurnProcessAfterPlaySkillChainEffects(mSkippedCastingParams));

            mShouldSkipChangeTurnInPlayUsersTurn = false;
            mSkippedCastingParams = null;
        }

        #endregion

        #region private functions

        /// <summary>
        /// Single-instance registration; Instance and AllUIPanelsVisible depend on it.
        /// </summary>
        private void Awake()
        {
            mInstance = this;
        }

        private void OnDestroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        /// <summary>
        /// Back opens the settings dialog only while the node is open and Battling and either the
        /// settings or the exit-playback button is showing. It is ignored during the splash-battle
        /// tuition.
        /// </summary>
        protected override void OnBackPressed()
        {
            if (cycle != UICycle.Openned)
            {
                return;
            }

            if (BattleStep == BattleStep.Battling)
            {
                if (btnExitPlayback.gameObject.activeSelf || btnSeting.gameObject.activeSelf)
                {
                    if (!GameStateMachine.Instance.InGuide || TuitionMgr.Instance.CurrentTuition == null || !(TuitionMgr.Instance.CurrentTuition is TuitionSplashBattle))
                    {
                        OnBattlehudSetButtonClick();
                    }
                }
            }
        }

        /// <summary>
        /// Processing is paused first, so Update handles no queued result while the opening
        /// sequence plays. StartBattleCoroutine resumes it at the end of that sequence.
        /// </summary>
        public override void OnOpenNode()
        {
            base.OnOpenNode();

            PauseProcessBattleMsg();

            InitData();

            EnableFullScreenEventMask();

            ShowFightingUI();

            InitUI();

            PlayTritonSFX();
        }

        /// <summary>
        /// Removing before adding keeps a single subscription even if StartBattle runs more than
        /// once.
        /// </summary>
        private void RegisterOnReconnectEvent()
        {
            if (ShareData.Instance.LocalPlayer != null)
            {
                ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
                ShareData.Instance.LocalPlayer.OnReconnect += OnReconnect;
            }
        }

        /// <summary>
        /// After a reconnect in a live battle, asks the server for the full battle status. The
        /// answer comes back as a TypeSyncBattleStatus CastingParams through Update.
        /// </summary>
        private void OnReconnect()
        {
            if (!IsPlayBack && ShareData.Instance.LocalPlayer != null)
            {
                LoggerSingleton<AppLogger>.Info("[UIBattleHud] OnReconnect not in playback, sync the battle status.");

                Commander.Instance.SyncBattleStatus();
            }
        }

        private void UnRegisterOnReconnectEvent()
        {
            if (ShareData.Instance.LocalPlayer != null)
            {
                ShareData.Instance.LocalPlayer.OnReconnect -= OnReconnect;
            }
        }

        /// <summary>
        /// Called when the skill panel's slide-in finishes, or by other code. Registration happens
        /// here and not on open, so reconnects during the intro do not trigger a sync.
        /// </summary>
        public void StartBattle()
        {
            RegisterOnReconnectEvent();

            StartCoroutine(StartBattleCoroutine());
        }

        /// <summary>
        /// Waits 0.4 s, refreshes skill items, plays the whose-turn banner and waits its full 1.46
        /// s, then resumes message processing. The turn timer is added only outside guide and
        /// playback. BattleStep becomes Battling last, so Update starts draining queued results
        /// from the next frame.
        /// </summary>
        private IEnumerator StartBattleCoroutine()
        {
            yield return new WaitForSeconds(BATTLE_START_DELAY_DURATION);

            RefreshActiveSkillItemsStatus();
            PlayWhosTurnAnimation(BattleProcess.Instance.GetPlayerUinInTurn());
            yield return new WaitForSeconds(TURN_CHANGE_DURATION);

            ResumeProcessBattleMsg();

            RefreshButtonSettingDisplay();

            if (!GameStateMachine.Instance.InGuide && !IsPlayBack)
            {
                TimeMgr.Instance.AddTimer(CountdownBattleTimeout);
            }

            HandleTuitionStart();

            BattleStep = BattleStep.Battling;
        }

        /// <summary>
        /// Optionally starts screen recording, then picks one of three camera-zoom paths. In the
        /// splash-battle tuition the zoom-end callback starts that tuition. For a new battle the
        /// ships sail in first and the VS sequence follows. When rejoining it goes straight to the
        /// panel slide-in. Every callback clears itself from Playground so it fires once.
        /// </summary>
        public override void EnterAnimation(EventDelegate.Callback onComplete)
        {
            if (SettingsData.Instance.IsOpenBattleVideo)
            {
                if (ScreenRecordManager.Instance.IsRecordingSupported)
                {
                    ScreenRecordManager.Instance.StartBattleRecording();
                }
            }

            if (GameStateMachine.Instance.InGuide && TuitionMgr.Instance.CurrentTuition != null && (TuitionMgr.Instance.CurrentTuition is TuitionSplashBattle))
            {
                Playground.Instance.onZoomCameraEndCallback = () =>
                {
                    base.EnterAnimation(onComplete);

                    TuitionSplashBattle splashBattle = (TuitionMgr.Instance.CurrentTuition as TuitionSplashBattle);
                    splashBattle.StartTuition();

                    Playground.Instance.onZoomCameraEndCallback = null;
                };
                Playground.Instance.AdjustCamera();
            }
            else
            {
                if (BattleProcess.Instance.BattleFlag == BattleProcess.EnumBattleFlag.StartNewBattle)
                {
                    MainCamera.SpringZoomEndCabllback callback = () =>
                    {
                        base.EnterAnimation(onComplete);
                    
                        StartCheckAutoCombatStatus();
                        Playground.Instance.onZoomCameraEndCallback = null;
                    };
                    Playground.Instance.onZoomCameraEndCallback = callback;

                    // Opening chain for a new battle: local ships move in over 1.5 s, stay 0.6 s,
                    // both fleets fade out over 0.3 s, the local grid and ships fade in over 0.3
                    // s, a 0.5 s pause, then the VS animation, the 0.3 s panel slide and
                    // StartBattle. The rival move gets no callback; its fade-out is started from
                    // WaitPlayerShipsToDisappearRoutine.
                    Playground.Instance.DoLocalPlayerShipMoving(SHIP_MOVING_IN_DURATION, OnLocalPlayerShipsMoveInCompleted);
                    // rival's ship is still outside
                    Playground.Instance.DoRivalPlayerShipMoving(SHIP_MOVING_IN_DURATION, null);
                }
                else
                {
                    MainCamera.SpringZoomEndCabllback callback = () =>
                    {
                        base.EnterAnimation(onComplete);

                        OnVSAnimationFinished();
                        StartCheckAutoCombatStatus();
                        Playground.Instance.onZoomCameraEndCallback = null;
                    };
                    Playground.Instance.onZoomCameraEndCallback = callback;
                }
                Playground.Instance.AdjustCamera();
            }
        }

        /// <summary>
        /// Fades both fleets out at the same moment once the stay time ends. Each fleet's
        /// completion callback rebuilds its own board.
        /// </summary>
        private IEnumerator WaitPlayerShipsToDisappearRoutine(float stayDuration)
        {
            yield return new WaitForSeconds(stayDuration);
            Playground.Instance.DoFormationShipDisappear(LocalPlayer.Uin, OnLocalPlayerShipsFadeOutCompleted, SHIP_FADING_OUT_DURATION);
            Playground.Instance.DoFormationShipDisappear(RivalPlayer.Uin, OnRivalPlayerShipsFadeOutCompleted, SHIP_FADING_OUT_DURATION);
        }

        private void OnLocalPlayerShipsMoveInCompleted()
        {
            StartCoroutine(WaitPlayerShipsToDisappearRoutine(SHIPS_STAY_DURATION));
        }

        private void OnLocalPlayerShipsFadeOutCompleted()
        {
            Playground.Instance.PlaceLocalPlayerCellsAndShips();
            Playground.Instance.DoChessboardCellAppear(LocalPlayer.Uin, SHIP_FADING_IN_DURATION, null);
            Playground.Instance.DoFormationShipAppear(LocalPlayer.Uin, OnLocalPlayerShipsFadeInCompleted, SHIP_FADING_IN_DURATION);
        }

        /// <summary>
        /// Restores the look of installation objects left by earlier rounds, then waits before the
        /// VS animation so the fade-in can settle.
        /// </summary>
        private void OnLocalPlayerShipsFadeInCompleted()
        {
            // refresh battle objects status which have been set in last battle
            Playground.Instance.RefreshSetInstallationObjectsStatus(BattleProcess.Instance.LocalPlayer.Uin, true);

            StartCoroutine(PlayVSAnimationDelayed(WAIT_FOR_VS_ANIMATION_DURATION));
        }

        private IEnumerator PlayVSAnimationDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);

            PlayVSAnimation(OnVSAnimationFinished);
        }

        /// <summary>
        /// Shared end point of the VS animation and of the rejoin path in EnterAnimation.
        /// </summary>
        private void OnVSAnimationFinished()
        {
            TweenUIPanelInToStartBattle();
        }

        /// <summary>
        /// Starts the battle music chosen for this pair of players. It slides both panels in and
        /// drops the full-screen input mask. StartBattle runs when the spell-skill group's tween
        /// completes.
        /// </summary>
        private void TweenUIPanelInToStartBattle()
        {
            SoundManager.Instance.PlayBGM(GameUtils.GetPlayBattleBackgroundMusic(LocalPlayer, RivalPlayer), 0);

            // move in ui
            TweenActiveAndSpellSkillsPanelMoveIn(StartBattle);
            TweenRivalInfoPanelMoveIn(null);

            DisableFullScreenEventMask();
        }

        private void OnRivalPlayerShipsMoveInCompleted()
        {
            Playground.Instance.DoFormationShipDisappear(RivalPlayer.Uin, OnRivalPlayerShipsFadeOutCompleted, SHIP_FADING_OUT_DURATION);
        }

        /// <summary>
        /// Places the rival board and ships, then fades in only the grid cells. In playback
        /// OnRivalPlayerChessboardAppear then makes the rival ships transparent and refreshes the
        /// rival's installation objects.
        /// </summary>
        private void OnRivalPlayerShipsFadeOutCompleted()
        {
            Playground.Instance.PlaceRivalPlayerCellsAndShips();
            Playground.Instance.DoChessboardCellAppear(RivalPlayer.Uin, SHIP_FADING_IN_DURATION, OnRivalPlayerChessboardAppear);
        }

        private void OnRivalPlayerChessboardAppear()
        {
            // If in play back, set the other half transparent
            if (IsPlayBack)
            {
                Playground.Instance.EnablePlayerBattleShipsTransparent(RivalPlayer);

                // refresh battle objects status which have been set in last battle
                Playground.Instance.RefreshSetInstallationObjectsStatus(RivalPlayer.Uin, true);
            }
        }

        /// <summary>
        /// Activates the VS object if needed and refreshes its data before playing, because InitUI
        /// leaves it inactive.
        /// </summary>
        private void PlayVSAnimation(System.Action onVSAnimationFinished)
        {
            if (!beginAnimation.gameObject.activeSelf)
            {
                beginAnimation.gameObject.SetActive(true);
            }

            beginAnimation.RefreshUI();
            beginAnimation.PlayAnimation(onVSAnimationFinished);
        }

        /// <summary>
        /// Takes at most one CastingParams per frame, and only while processing is allowed and
        /// Battling. Results from another battle id are logged and dropped. Normal pushes, timeout
        /// pushes and status syncs go to their handlers, and each handler pauses processing at
        /// once. Chat data is read in the same frame and shown only if its battle id matches.
        /// </summary>
        protected override void Update()
        {
            if (CanProcessBattleMsg && BattleStep == BattleStep.Battling)
            {
                CastingParams cp = BattleProcess.Instance.DequeueProcess();
                if (cp != null)
                {
                    string battleId = BattleProcess.Instance.GetBattleId();
                    if (cp.battleId == battleId)
                    {
                        if (cp.type == CastingParams.TypeNormalPush)
                        {
                            HandleBattleProcess(cp);
                        }
                        else if (cp.type == CastingParams.TypeTimeoutPush)
                        {
                            HandleBattleTimeoutProcess(cp);
                        }
                        else if (cp.type == CastingParams.TypeSyncBattleStatus)
                        {
                            HandleSyncBattleStatusProcess(cp);
                        }
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Warn(String.Format("WTF, Receive a casting params with battle id: {0}, not same as the current battle id: {1}",
                            cp.battleId, battleId));
                    }

                }

                //如果是战斗中发送给你的
                ChatInBattleData chatData = BattleProcess.Instance.DequeueChatData();
                if (chatData != null && chatData.BattleId == BattleProcess.Instance.GetBattleId())
                {
                    HandleChatDataInBattle(chatData);
                }

            }
            base.Update();
        }

        /// <summary>
        /// Tears down everything the HUD started: reconnect hook, turn timer, coroutines (including
        /// combo animation ones), blood effect, pooled UI effects, popups, the countdown object and
        /// rival highlight effects. The base close runs last.
        /// </summary>
        public override void OnCloseNode()
        {
            UnRegisterOnReconnectEvent();
            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(CountdownBattleTimeout);
            }
            StopAllCoroutines();
            combosAnimation.StopAllCoroutines();
            UIFullScreenEffect.Instance.StopBloodEffect();
            VO<UIFXSpawnPool>.It.DespawnAll();
            UIShipSkill.Instance.Hide();
            UIPopShowPlayerActiveSkill.Hide();
            if (mBattleTimeCountDown != null && mBattleTimeCountDown.gameObject != null)
            {
                Destroy(mBattleTimeCountDown.gameObject);
            }
            this.RivalPlayerInfo.StopHighlightEffectOnAliveShipItems();

            base.OnCloseNode();
        }

        /// <summary>
        /// Resets to Idle with both panels marked hidden, reloads the skill lists and clears
        /// per-turn data and any pending cast on the Commander before InitUI reads them.
        /// </summary>
        private void InitData()
        {
            BattleStep = BattleStep.Idle;
            mLocalPlayerUIVisible = false;
            mRivalPlayerUIVisible = false;

            playerInfoPK.gameObject.SetActive(false);

            BattleProcess.Instance.InitSkills();

            // reset battle process process data
            BattleProcess.Instance.ResetTurnData();

            // reset casting skill
            Commander.Instance.ResetCastingSkillNow();
            Commander.Instance.ClearCastRequestTransactionSet();
        }

        /// <summary>
        /// The spell button gets the current in-turn state. The active grid is rebuilt and then
        /// refreshed, so every item reflects energy and cast counts.
        /// </summary>
        private void InitSkillUI()
        {
            spellSkillButton.SetData(LocalPlayer, BattleProcess.Instance.SpellSkill, IsInTurn);
            InitActiveSkillItemsGrid();
            RefreshActiveSkillItemsStatus();
        }

        /// <summary>
        /// Makes the grid hold exactly one child per active skill, then binds each child in order
        /// and keeps it in mActiveUISkillList. With no skills every child is destroyed. Reposition
        /// re-lays the grid after the changes.
        /// </summary>
        private void InitActiveSkillItemsGrid()
        {
            mActiveUISkillList.Clear();

            List<StShipSkill> mActiveSkillList = BattleProcess.Instance.ActiveSkillList;
            if (mActiveSkillList != null && mActiveSkillList.Count > 0)
            {
                int count = mActiveSkillList.Count;

                //Destroy/Addchild children
                if (gridSkill.transform.childCount > count)
                {
                    // Destroys from the front until the count matches. The loop relies on each
                    // destroyed child leaving the child list at once, so childCount falls on every
                    // pass.
                    while (gridSkill.transform.childCount > count)
                    {
                        NGUITools.Destroy(gridSkill.transform.GetChild(0).gameObject);
                    }
                }
                else
                {
                    while (gridSkill.transform.childCount < count)
                    {
                        NGUITools.AddChild(gridSkill.gameObject, uiActiveSkillItemPrefab);
                    }
                }

                for (int i = 0; i < count; i++)
                {
                    UIActiveSkillItemControl activeSkillItem = gridSkill.transform.GetChild(i).GetComponent<UIActiveSkillItemControl>();
                    if (activeSkillItem != null)
                    {
                        activeSkillItem.SetData(mActiveSkillList[i], this);
                        mActiveUISkillList.Add(activeSkillItem);
                    }
                }
            }
            else
            {
                gridSkill.transform.DestroyChildren();
            }

            gridSkill.Reposition();
        }

        /// <summary>
        /// Fills the top bar, energy, turn label and skill items from BattleProcess, then hides the
        /// rival info, turn label and fighting UI so the intro can slide them in later. In guide
        /// mode the per-round energy comes from the tuition data instead of the energy ship.
        /// </summary>
        private void InitUI()
        {
            UIFullScreenEffect.Instance.StopBloodEffect();

            // begin animation
            beginAnimation.gameObject.SetActive(false);

            // topbar
            rivalPlayerInfo.SetData(RivalPlayer, BattleProcess.Instance.BattleType);
            playerInfoPK.SetData(LocalPlayer, RivalPlayer);
            chatInBattleMgr.SetData();

            // skill items
            int localPlayerEnergyOutputPerRound = GameStateMachine.Instance.InGuide ? TuitionBattleDataMgr.EnergyRegenPerRound : BattleProcess.Instance.BattleInfo.GetLocalPlayerEnergyOutputByEnergyShip();
            localPlayerInfo.Refresh(LocalPlayer, BattleProcess.Instance.GetLocalPlayerCurrentEnergy(), BattleProcess.Instance.GetLocalPlayerEnergyLimit(), localPlayerEnergyOutputPerRound);
            labelTurn.text = String.Format(MyLocalization.GetString("text_battle_turn"), BattleProcess.Instance.GetCurrentBattleRound(), BattleProcess.Instance.GetBattleRoundCountLimit());
            spriteTurnHint.gameObject.SetActive(false);
            fireGameObject.SetActive(false);

            castingActiveSkillName.InitUI();
            // The countdown sits at the playground's world position, turned 90 degrees further
            // round the Y axis than the playground. Example: playground yaw 30 gives a countdown
            // yaw of 120, keeping its own X and Z angles.
            mBattleTimeCountDown = Instantiate(Resources.Load<GameObject>("UIPrefabs/other/BattleHud/BattleTimeCountDown")).GetComponent<BattleTimeCountDown>();
            mBattleTimeCountDown.worldPosition = Playground.Instance.transform.position;

            var battleTimeCountDownPoint = mBattleTimeCountDown.transform.eulerAngles;
            battleTimeCountDownPoint = new Vector3(battleTimeCountDownPoint.x,
                Playground.Instance.transform.eulerAngles.y + 90, battleTimeCountDownPoint.z);


            mBattleTimeCountDown.transform.eulerAngles = battleTimeCountDownPoint;

            InitSkillUI();
            RefreshButtonSettingDisplay();
            RefreshBattleShipsBasicInfo();

            HideRivalInfo();
            HideFightingUI();

            buttonChat.gameObject.SetActive(true);
            // Chat starts visible and is then hidden again in playback or during any tuition.
            if (IsPlayBack && buttonChat.gameObject.activeSelf)
            {
                buttonChat.gameObject.SetActive(false);
            }

            if (TuitionMgr.Instance.IsInTuition)
            {
                buttonChat.gameObject.SetActive(false);
            }
        }

        private void PlayTritonSFX()
        {
            SoundManager.Instance.PlaySoundEffectWithDelayed("sfx_battlestart_once", PLAY_ACTIVE_SKILL_NAME_ANIMATION_DURATION);
        }

        /// <summary>
        /// Timeout pushes replay through the same turn coroutine as normal pushes.
        /// </summary>
        private IEnumerator PlayBattleTimeoutProcess(CastingParams cp)
        {
            yield return StartCoroutine(PlayUsersTurn(cp));
        }

        /// <summary>
        /// A status sync cancels any half-set cast, including placed markers, and loads the server
        /// status before redrawing.
        /// </summary>
        public void HandleSyncBattleStatusProcess(CastingParams cp)
        {
            BattleStep = BattleStep.Battling;

            CancelSkill(true);

            UIUtils.LoadSyncBattleStatus(cp.syncBattleStatusTalk, false);

            StartCoroutine(SyncBattleStatusProcess());
        }

        /// <summary>
        /// Redraws both formations from the synced status. It waits for the banner only when
        /// PlayWhosTurnAnimation moved the camera. Then it resets energy without animation,
        /// rebuilds all skill UI and the rival panel, and resumes processing.
        /// </summary>
        private IEnumerator SyncBattleStatusProcess()
        {
            PauseProcessBattleMsg();

            // Refresh Player's view formation
            Playground.Instance.RefreshPlayerBattleStatus(LocalPlayer.Uin);
            Playground.Instance.RefreshPlayerBattleStatus(RivalPlayer.Uin);

            // Refresh Player Turn
            bool turnChanged = PlayWhosTurnAnimation(BattleProcess.Instance.GetPlayerUinInTurn());
            if (turnChanged)
            {
                yield return new WaitForSeconds(TURN_CHANGE_DURATION);
            }

            // Refresh LocalPlayer data
            int localPlayerCurrentEnergy = BattleProcess.Instance.GetLocalPlayerCurrentEnergy();
            localPlayerInfo.SetCurrentEnergy(localPlayerCurrentEnergy, false, false);
            SyncAllSkillStatus();

            // Refresh RivalPlayer data
            SyncRivalPlayerInfo();

            ResumeProcessBattleMsg();

            // reset casting skill
            Commander.Instance.ResetCastingSkillNow();
        }

        /// <summary>
        /// The step follows the push's finished flag. The local selection is cancelled completely
        /// because the turn is ending on timeout.
        /// </summary>
        public void HandleBattleTimeoutProcess(CastingParams cp)
        {
            if (cp.battleFinished)
            {
                BattleStep = BattleStep.Result;
            }
            else
            {
                BattleStep = BattleStep.Battling;
            }
            CancelSkill(true);
            StartCoroutine(PlayBattleTimeoutProcess(cp));
        }

        /// <summary>
        /// Called on each timer tick. Once the in-turn player's time has reached the limit, a local
        /// half-set cast is cancelled. A timeout request is sent only while results are not being
        /// played, and while no finish is known or awaited. It carries the operation count so the
        /// server can reject stale requests.
        /// </summary>
        private void HandleBattleTurnTimeout()
        {
            if (BattleProcess.Instance.InTurnPlayerCurrentRoundTimePast >= BattleProcess.Instance.GetRoundTimeLimit())
            {
                if (IsInTurn)
                {
                    CancelSkill(true);
                }

                // Must wait the latest battle process data from server, do not request battle turn timeout
                if (!CanProcessBattleMsg)
                {
                    return;
                }

                // Battle has been finished, do not request battle turn timeout
                if (BattleHasFinished || mBeingWaitingForGameOver)
                {
                    return;
                }

                Commander.Instance.BattleTurnTimeout(BattleProcess.Instance.GetBattleOperationCount(), BattleProcess.Instance.GetBattleId(), OnBattleTurnTimeoutRequestFailed, OnBattleTurnTimeoutRequestTimeout);
            }
        }

        /// <summary>
        /// Ignored once the battle ended or the HUD is inactive. Status -105 only logs and leaves
        /// the countdown running. -112 requests a full status sync. -100 waits if results are still
        /// queued or the battle is finished; otherwise it starts the 5 s delayed game-over check.
        /// Any other code requests a sync unless the request was stale.
        /// </summary>
        private void OnBattleTurnTimeoutRequestFailed(NetonTalk talk)
        {
            if (BattleHasFinished || !gameObject.activeInHierarchy)
            {
                LoggerSingleton<AppLogger>.Debug("[UIBattleHud] OnBattleTurnTimeoutRequestFailed Battle has finished, skip OnBattleTurnTimeoutRequestFailed.");
                return;
            }

            int statusCode = UIUtils.CheckResponseSucc(talk);
            if (statusCode == -105)
            {
                LoggerSingleton<AppLogger>.Debug("[UIBattleHud] OnBattleTurnTimeoutRequestFailed Request battle timeout to change turn failed with timeout not yet, just wait the count down.");
            }
            else if (statusCode == -112)
            {
                LoggerSingleton<AppLogger>.Debug("[UIBattleHud] OnBattleTurnTimeoutRequestFailed Request battle timeout to change turn failed with crc32 check failed, sync the battle status.");

                Commander.Instance.SyncBattleStatus();
            }
            else if (statusCode == -100)
            {
                if (BattleProcess.Instance.PendingProcessCount > 0 || BattleHasFinished)
                {
                    LoggerSingleton<AppLogger>.Debug("[UIBattleHud] OnBattleTurnTimeoutRequestFailed Request battle timeout to change turn failed with GameOver failed, just wait the battle result to pop.");                    
                }
                else
                {
                    HandleGameOverDelayed();
                }
            }
            else
            {
                LoggerSingleton<AppLogger>.Debug("[UIBattleHud] OnBattleTurnTimeoutRequestFailed Request battle timeout to change turn failed with status code {0}", statusCode);

                // A request whose operation count is lower than the current one was overtaken by
                // newer turn data. Example: request sent at count 12, local count now 13, so
                // nothing more is done.
                NetonMsgBattleTimeout timeoutMsg = talk.GetRequestMsg() as NetonMsgBattleTimeout;
                if (timeoutMsg != null)
                {
                    Hashtable payload = timeoutMsg.GetPayloadHashtable();
                    int batteOperationCountFromMsg = Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "battle_operation_count");
                    if (batteOperationCountFromMsg < BattleProcess.Instance.GetBattleOperationCount())
                    {
                        LoggerSingleton<AppLogger>.Debug("[UIBattleHud] Has sync the latest round data from server, just skip it.");
                        return;
                    }
                }

                LoggerSingleton<AppLogger>.Debug("[UIBattleHud] OnBattleTurnTimeoutRequestFailed Request battle timeout to change turn failed with unknown error, so sync the battle status.");
                Commander.Instance.SyncBattleStatus();
            }
        }

        /// <summary>
        /// Skips stale requests the same way as the failure handler, then shows a retry box whose
        /// button resends with fresh operation count and battle id.
        /// </summary>
        private void OnBattleTurnTimeoutRequestTimeout(NetonTalk talk)
        {
            if (BattleHasFinished || !gameObject.activeInHierarchy)
            {
                LoggerSingleton<AppLogger>.Debug("[UIBattleHud] OnBattleTurnTimeoutRequestTimeout Battle has finished, skip OnBattleTurnTimeoutRequestTimeout.");
                return;
            }

            LoggerSingleton<AppLogger>.Info("[UIBattleHud] OnBattleTurnTimeoutRequestTimeout in UIBattleHud, Show Retry Hint");

            NetonMsgBattleTimeout timeoutMsg = talk.GetRequestMsg() as NetonMsgBattleTimeout;
            if (timeoutMsg != null)
            {
                Hashtable payload = timeoutMsg.GetPayloadHashtable();
                int batteOperationCountFromMsg = Telnenex.SailCraft.Utils.Utils.LoadInt(payload, "battle_operation_count");
                if (batteOperationCountFromMsg < BattleProcess.Instance.GetBattleOperationCount())
                {
                    LoggerSingleton<AppLogger>.Info("[UIBattleHud] OnBattleTurnTimeoutRequestTimeout Has sync the latest round data from server, just skip it.");
                    return;
                }
            }

            // Show Retry Box
            UINetworkError.ShowMsgTimeoutOnlyOK(talk, OnBattleTurnTimeoutButtonResendClick);
        }

        private void OnBattleTurnTimeoutButtonResendClick(NetonTalk talk)
        {
            Commander.Instance.BattleTurnTimeout(BattleProcess.Instance.GetBattleOperationCount(), BattleProcess.Instance.GetBattleId(), OnBattleTurnTimeoutRequestFailed, OnBattleTurnTimeoutRequestTimeout);
        }

        /// <summary>
        /// Refreshes the countdown display on every tick, even after the battle finished. The clock
        /// loop starts at exactly 8 seconds left in the local turn and stops when the turn is not
        /// local or more than 8 remain. Values 7 down to 0 in the local turn neither start nor stop
        /// it, so the loop keeps playing.
        /// </summary>
        private void CountdownBattleTimeout()
        {
            int timeLeft = BattleProcess.Instance.InTurnPlayerCurrentRoundTimeLeft;
            mBattleTimeCountDown.RefreshPlayersCurrentRoundTimeLeft(IsInTurn);

            if (BattleHasFinished)
            {
                return;
            }

            if (IsInTurn && timeLeft == LOCAL_PLAYER_ROUND_TIME_TICK)
            {
                PlayClockCountDownSFX();
            }
            else if (!IsInTurn || timeLeft > LOCAL_PLAYER_ROUND_TIME_TICK)
            {
                StopClockCountDownSFX();
            }

            HandleBattleTurnTimeout();
        }
        #region handle casting process

        /// <summary>
        /// BattleStep is set from the push before the staleness check, so even a dropped stale push
        /// can move the step to Result.
        /// </summary>
        public void HandleBattleProcess(CastingParams cp)
        {
            if (cp.battleFinished)
            {
                BattleStep = BattleStep.Result;
            }
            else
            {
                BattleStep = BattleStep.Battling;
            }

            // Compares the push's operation count with the local one. Example: local count 20,
            // push carries 19, so the push is ignored and processing stays enabled.
            if (cp.battleOperationCount < BattleProcess.Instance.GetBattleOperationCount())
            {
                LoggerSingleton<AppLogger>.Warn("[UIBattleHud] Battle process is out of date, just skp it.");
                return;
            }

            StartCoroutine(PlayUsersTurn(cp));
        }

        /// <summary>
        /// Plays one server result. It walks each skill chain entry in order, then updates local
        /// skill data, waits briefly if the turn changes, and either finishes the battle or runs
        /// the turn change. Processing stays paused throughout;
        /// HandleTurnProcessAfterPlaySkillChainEffects resumes it.
        /// </summary>
        private IEnumerator PlayUsersTurn(CastingParams cp)
        {
            PauseProcessBattleMsg();

            mLocalPlayerChargeEnergySkillListInTurn.Clear();
            mPendingToHandleSkillListAfterTurnChanged.Clear();
            // Play every single skill hit effect
            for (int skillChainIndex = 0; skillChainIndex < cp.skillChainList.Count; ++skillChainIndex)
            {
                bool skillShouldPendingHandleAfterTurnChanged = false;
                SkillChainInfo skillChainInfo = cp.skillChainList[skillChainIndex];

                SkillChainInfo triggeredBy;
                bool skillBeTriggeredByOtherSkillInCast = Skill.SkillBeTriggeredByOtherSkill(skillChainInfo, cp, out triggeredBy);
                // Only a directly cast, non-default active skill that is neither buff nor debuff
                // gets the cast presentation. Triggered skills and the default attack skip it.
                if (!skillBeTriggeredByOtherSkillInCast && !Skill.IsDefaultSkill(skillChainInfo.skillId) && Skill.IsActiveSkill(skillChainInfo.skillId) &&
                        !skillChainInfo.isBuffSkill && !skillChainInfo.isDebuffSkill)
                {
                    if (skillChainInfo.casterPlayerUin == LocalPlayer.Uin)
                    {
                        if (skillChainInfo.releaseByShipId > 0 || !String.IsNullOrEmpty(skillChainInfo.releaseBySetInstallationObjectKey))
                        {
                            SkillProtype skillProtype = Skill.GetProtype(skillChainInfo.skillId);
                            // The shown energy drops by the skill cost at once, floored at 0.
                            // Example: 3 energy and a cost of 5 show 0. The stored value is synced
                            // later in HandleTurnProcessAfterPlaySkillChainEffects.
                            int currentEnergyAmount = Mathf.Max(BattleProcess.Instance.GetLocalPlayerCurrentEnergy() - skillProtype._energy_cost, 0);
                            localPlayerInfo.SetCurrentEnergy(currentEnergyAmount, true, true);

                            // The cast stage animation can be switched off in settings; the energy
                            // change above still shows.
                            if (!SettingsData.Instance.ShouldSkipSkillCastingStage)
                            {
                                yield return StartCoroutine(PlayLocalPlayerCastActiveSkill(cp));
                            }
                        }
                    }
                    else
                    {
                        // Rival casts only show a popup and highlight; they do not hold up the
                        // chain.
                        PlayRivalPlayerCastActiveSkill(cp);
                    }
                }

                if (skillChainInfo.casterPlayerUin == LocalPlayer.Uin && Skill.IsEnergyCharge(skillChainInfo.skillId))
                {
                    mLocalPlayerChargeEnergySkillListInTurn.Add(skillChainInfo);
                }

                // Lifeboat, buff and debuff entries are queued and skip release and hit effects
                // here. HandlePendingSkillListAfterTurnChanged plays them after the turn banner.
                bool deferHandleDebuffSkillAfterTurnChanged = (Skill.IsLifeboat(skillChainInfo.skillId) ||
                       skillChainInfo.isDebuffSkill || skillChainInfo.isBuffSkill);//debuff skill will deal with damage after turn change
                if (deferHandleDebuffSkillAfterTurnChanged)
                {
                    skillShouldPendingHandleAfterTurnChanged = true;
                    mPendingToHandleSkillListAfterTurnChanged.Add(skillChainInfo);
                }

                // The look-at is saved before any move so the camera can go back after a triggered
                // skill's effect.
                bool triggeredSkillMovedTheCamera = false;
                // Save the camera look at to restore after triggered spiked boots skill's fx played
                Vector3 cameraLookAtBeforeTriggeredSkillMovedCamera = UnityEngine.Camera.main.GetComponent<MainCamera>().CameraParams._lookAt;
                // A skill triggered by a deferred skill is deferred too, so it plays after the
                // skill that caused it.
                if (skillBeTriggeredByOtherSkillInCast && (triggeredBy != null) &&
                    (triggeredBy.isDebuffSkill || triggeredBy.isBuffSkill || Skill.IsLifeboat(triggeredBy.skillId)))
                {
                    skillShouldPendingHandleAfterTurnChanged = true;
                    mPendingToHandleSkillListAfterTurnChanged.Add(skillChainInfo);
                }
                else
                {
                    // Trigger effect first. A triggered skill aimed at the other board may tween
                    // the camera, and the chain then waits the tween time before the release
                    // effect.
                    yield return StartCoroutine(BattleHitEffect.Instance.PlaySkillTriggerFX(cp, skillChainInfo));
                    if (skillBeTriggeredByOtherSkillInCast && !Skill.CastToSelf(skillChainInfo.skillId))
                    {
                        triggeredSkillMovedTheCamera = TweenCameraToPlayTriggeredSkillFX(cp, skillChainInfo);
                        if (triggeredSkillMovedTheCamera)
                        {
                            yield return new WaitForSeconds(TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                        }
                    }
                }

                // rival player cast active skill need show skill indicator
                if (skillChainInfo.casterPlayerUin == RivalPlayer.Uin && (cp.casterPlayerUin == skillChainInfo.casterPlayerUin) &&
                    !skillChainInfo.isBuffSkill && !skillChainInfo.isDebuffSkill &&
                    Skill.IsActiveSkill(skillChainInfo.skillId) && !skillBeTriggeredByOtherSkillInCast)
                {
                    // Rival active skills show their targeting indicator for 0.5 s first.
                    // Self-cast rival skills skip it unless in playback.
                    if (IsPlayBack || !Skill.CastToSelf(skillChainInfo.skillId))
                        yield return StartCoroutine(ShowRivalPlayerActiveSkillIndicator(skillChainInfo, cp));
                }

                // Release then hit effects; only the first chain entry plays the combo hit
                // animation. A local spell skill closes its button here, and a camera moved for a
                // triggered skill tweens back.
                if (!skillShouldPendingHandleAfterTurnChanged)
                {
                    yield return StartCoroutine(BattleHitEffect.Instance.PlaySkillReleaseFX(cp, skillChainInfo));
                    bool needPlayComboHitAnimation = skillChainIndex == 0;
                    yield return StartCoroutine(BattleHitEffect.Instance.PlaySkillHitFX(cp, skillChainInfo, needPlayComboHitAnimation));
                    if (skillChainInfo.skillId == BattleProcess.Instance.SpellSkill.skillId && skillChainInfo.casterPlayerUin == LocalPlayer.Uin)
                    {
                        LoggerSingleton<AppLogger>.Info("LocalPlayer cast spell skill, disable spell skill button.");
                        spellSkillButton.PlayCloseAnimation();
                    }

                    if (triggeredSkillMovedTheCamera)
                    {
                        LoggerSingleton<AppLogger>.Info("RestoreCameraLookAt {0} before tween to show trigger skill", cameraLookAtBeforeTriggeredSkillMovedCamera);
                        RestoreCameraLookAt(cameraLookAtBeforeTriggeredSkillMovedCamera);
                        yield return new WaitForSeconds(TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                    }

                    // After a local self-cast skill in continue mode, the camera returns to the
                    // rival board, where the player aims next.
                    if (skillChainInfo.casterPlayerUin == LocalPlayer.Uin && Skill.IsActiveSkill(skillChainInfo.skillId) &&
                        Skill.CastToSelf(skillChainInfo.skillId) && Skill.GetContinueMode(skillChainInfo.skillId) == ESkillContinueMode.eContinue)
                    {
                        TweenCameraToLookAtChessboardCenter(RivalPlayer.Uin, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                        yield return new WaitForSeconds(TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                    }
                }
            }

            // update local cached battle user info data
            UpdateUserSkillData(cp);

            // update skill status immediately when casting skill chain effect played complete
            RefreshActiveSkillItemsStatus();

            // A 0.25 s pause before the turn banner, only when the turn owner will change.
            if (BattleProcess.Instance.GetPlayerUinInTurn() != cp.playerUinInTurnNext)
            {
                yield return new WaitForSeconds(WAIT_TO_CHANGE_TURN_DURATION);
            }
            // The battle ends here only when nothing was deferred. Otherwise the turn handling
            // plays the deferred effects first and ends the battle itself when the push is marked
            // finished.
            if (cp.battleFinished && mPendingToHandleSkillListAfterTurnChanged.Count == 0)
            {
                yield return StartCoroutine(HandleBattleFinished(cp));
            }
            else
            {
                if (GameStateMachine.Instance.InGuide && TuitionMgr.Instance.CurrentTuition is TuitionBattleInterface)
                {
                    TuitionBattleInterface curTuition = TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface;
                    Playground.Instance.StopCellStateEffect(curTuition.StateEffectCellsToStop());
                }

                // Outside guide mode this returns true and HandleTuitionMoveToNext does nothing.
                // In guide mode the tuition decides whether its step advances before or after the
                // turn change.
                bool moveToNextAfterTurnChange = HandleTuitionMoveToNextAfterTurnChange();
                if (!moveToNextAfterTurnChange)
                {
                    HandleTuitionMoveToNext();
                }

                // While a skip is requested the params are stored and this coroutine ends with
                // processing still paused, until ResumeChanageTurnAfterPlayUsersTurn is called.
                if (mShouldSkipChangeTurnInPlayUsersTurn)
                {
                    SaveSkippedCastingParams(cp);
                }
                else
                {
                    yield return StartCoroutine(HandleTurnProcessAfterPlaySkillChainEffects(cp));
                }

                if (moveToNextAfterTurnChange)
                {
                    HandleTuitionMoveToNext();
                }

            }
        }

        /// <summary>
        /// Skipped in the splash-battle tuition. Otherwise it shows the caster's current combo
        /// count.
        /// </summary>
        public void PlayComboHitAnimation(CastingParams cp)
        {
            if (GameStateMachine.Instance.InGuide && TuitionMgr.Instance.CurrentTuition != null && (TuitionMgr.Instance.CurrentTuition is TuitionSplashBattle))
            {
                return;
            }
            combosAnimation.SetHits(cp.CasterPlayerTurnData.uin, cp.CasterPlayerTurnData.currentActionCombo);
        }

        /// <summary>
        /// The turn banner and wait run first, then the deferred effects and energy-charge texts.
        /// BattleInfo is updated only after those have played. The displayed energy, ship info and
        /// skill items are refreshed from it, processing resumes after an extra 1 s in playback,
        /// and then a finished battle is closed out.
        /// </summary>
        private IEnumerator HandleTurnProcessAfterPlaySkillChainEffects(CastingParams cp)
        {
            float changePlayerTurnDuration;
            bool turnChanged = HandleTurnChange(cp, out changePlayerTurnDuration);

            // change turn ui
            if (turnChanged)
            {
                yield return new WaitForSeconds(changePlayerTurnDuration);
            }

            yield return StartCoroutine(HandlePendingSkillListAfterTurnChanged(cp));

            if (mLocalPlayerChargeEnergySkillListInTurn.Count > 0)
            {
                yield return StartCoroutine(PlayLocalPlayerEnergyChargeSkillTextAnimation(mLocalPlayerChargeEnergySkillListInTurn));
            }

            int lastPlayerUinInTurn = BattleProcess.Instance.GetPlayerUinInTurn();
            // Applies the push to BattleInfo; the round label, settings button and Commander cast
            // state are refreshed from it.
            UpdateTurnData(cp);

            // update local player energy
            int localPlayerCurrentEnergy = BattleProcess.Instance.GetLocalPlayerCurrentEnergy();
            localPlayerInfo.SetCurrentEnergy(localPlayerCurrentEnergy, true, true);

            // update status icon
            RefreshBattleShipsBasicInfo();

            // update skill status
            RefreshActiveSkillItemsStatus();

            if (IsPlayBack)
            {
                yield return new WaitForSeconds(TURN_INTERVAL_IN_PLAY_BACK);
            }

            ResumeProcessBattleMsg();

            // check battle finished
            if (cp.battleFinished)
            {
                yield return StartCoroutine(HandleBattleFinished(cp));
            }
        }

        /// <summary>
        /// Hides the auto-fight badge and marks a battle tuition done before cleaning up, then
        /// shows the hint text and pushes the settlement UI.
        /// </summary>
        private IEnumerator HandleBattleFinished(CastingParams cp)
        {
            autoFight.gameObject.SetActive(false);
            HandleTuitionFinished();

            ClearUpOnBattleFinished();

            yield return StartCoroutine(PopBattleResult(cp, POP_BATTLE_RESULT_DURATION));
        }

        /// <summary>
        /// Deferred effects play only for the board the camera now faces. When the next turn is
        /// local the camera is on the rival board, otherwise on the local board. Debuffs play when
        /// their target owns that board; buffs and lifeboats play when their caster does. Entries
        /// that match nothing are dropped without effects.
        /// </summary>
        private IEnumerator HandlePendingSkillListAfterTurnChanged(CastingParams cp)
        {
            // Example: the local player moves next, so the rival board is watched. A debuff the
            // local player put on the rival plays, and a buff the local player cast does not.
            int cameraLookAtChessboardOwnerPlayerUin = LocalPlayer.Uin;
            int playerUinInTurnAfterTurnChanged = cp.playerUinInTurnNext;
            if (playerUinInTurnAfterTurnChanged == LocalPlayer.Uin)
            {
                cameraLookAtChessboardOwnerPlayerUin = RivalPlayer.Uin;
            }

            if (mPendingToHandleSkillListAfterTurnChanged.Count > 0)
            {
                for (int i = 0; i < mPendingToHandleSkillListAfterTurnChanged.Count; ++i)
                {
                    bool triggeredSkillMovedTheCamera = false;
                    // Save the camera look at to restore after triggered spiked boots skill's fx played
                    Vector3 cameraLookAtBeforeTriggeredSkillMovedCamera = UnityEngine.Camera.main.GetComponent<MainCamera>().CameraParams._lookAt;

                    bool shouldPlaySkillEffects = false;
                    SkillChainInfo skillChainInfo = mPendingToHandleSkillListAfterTurnChanged[i];
                    if (skillChainInfo.isDebuffSkill)
                    {
                        if (skillChainInfo.targetPlayerUin == cameraLookAtChessboardOwnerPlayerUin)
                        {
                            shouldPlaySkillEffects = true;
                        }
                    }
                    else if (skillChainInfo.isBuffSkill)
                    {
                        if (skillChainInfo.casterPlayerUin == cameraLookAtChessboardOwnerPlayerUin)
                        {
                            shouldPlaySkillEffects = true;
                        }
                    }
                    else if (Skill.IsLifeboat(skillChainInfo.skillId))
                    {
                        if (skillChainInfo.casterPlayerUin == cameraLookAtChessboardOwnerPlayerUin)
                        {
                            shouldPlaySkillEffects = true;
                        }
                    }
                    else
                    {
                        // Entries queued because their trigger was deferred always play, with the
                        // same trigger effect and camera move as in PlayUsersTurn.
                        SkillChainInfo triggeredBy;
                        if (Skill.SkillBeTriggeredByOtherSkill(skillChainInfo, cp, out triggeredBy))
                        {
                            shouldPlaySkillEffects = true;
                            yield return StartCoroutine(BattleHitEffect.Instance.PlaySkillTriggerFX(cp, skillChainInfo));
                            if (!Skill.CastToSelf(skillChainInfo.skillId))
                            {
                                triggeredSkillMovedTheCamera = TweenCameraToPlayTriggeredSkillFX(cp, skillChainInfo);
                                if (triggeredSkillMovedTheCamera)
                                {
                                    yield return new WaitForSeconds(TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                                }
                            }
                        }
                    }

                    if (shouldPlaySkillEffects)
                    {
                        yield return StartCoroutine(BattleHitEffect.Instance.PlaySkillReleaseFX(cp, skillChainInfo));
                        yield return StartCoroutine(BattleHitEffect.Instance.PlaySkillHitFX(cp, skillChainInfo, false));

                        if (triggeredSkillMovedTheCamera)
                        {
                            LoggerSingleton<AppLogger>.Info("RestoreCameraLookAt {0} before tween to show trigger skill", cameraLookAtBeforeTriggeredSkillMovedCamera);
                            RestoreCameraLookAt(cameraLookAtBeforeTriggeredSkillMovedCamera);
                            yield return new WaitForSeconds(TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public so other code can push turn data directly; it also resets the Commander's casting
        /// skill.
        /// </summary>
        public void UpdateTurnData(CastingParams cp)
        {
            BattleProcess.Instance.UpdateBattleInfo(cp);

            int currentBattleRound = BattleProcess.Instance.GetCurrentBattleRound();
            int currentBattleRoundCountLimit = BattleProcess.Instance.GetBattleRoundCountLimit();
            labelTurn.text = String.Format(MyLocalization.GetString("text_battle_turn"), currentBattleRound, currentBattleRoundCountLimit);
            RefreshButtonSettingDisplay();
            Commander.Instance.ResetCastingSkillNow();
        }
        #endregion

        #endregion


        #region cs call functions
        /// <summary>
        /// For the local player, BattleProcess updates skill availability and the cells the
        /// destroyed object held are freed for new installations. For the rival, the object is only
        /// marked dead in the rival panel.
        /// </summary>
        public void HandlePlayerSetInstallationObjectDead(int setInstallationOwnerPlayerUin, string setInstallationObjectKey)
        {
            if (setInstallationOwnerPlayerUin == LocalPlayer.Uin)
            {
                BattleProcess.Instance.HandleSkillStatusChangedOnSetInstallationObjectDead(setInstallationObjectKey);

                // Refresh battle statistic set section
                BattleProcess.Instance.LocalPlayerBattleStatus.ClearSetInstallationObjectTakenCell(setInstallationObjectKey);
            }
            else
            {
                rivalPlayerInfo.MarkSetInstallationObjectDead(setInstallationObjectKey);
            }
        }

        /// <summary>
        /// Records the indicator cell as taken, creates a marker named by the new count
        /// (SetMarker_1, SetMarker_2 and so on) and places it on the local board for self-cast
        /// skills, else on the rival board. When more than one object is needed it tries to move
        /// the indicator to a free cell and returns whether it found one.
        /// </summary>
        public bool SetSkillMarkerObject(StShipSkill skill, int installationObjectTotalCount)
        {
            int skillId = skill.skillId;
            CellInChessBoardIndex cellIndex = new CellInChessBoardIndex(SkillCastCenterGridUnit.col, SkillCastCenterGridUnit.row);
            BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Add(cellIndex);
            int ownerPlayerUin = LocalPlayer.Uin;
            if (!Skill.CastToSelf(skillId))
            {
                ownerPlayerUin = RivalPlayer.Uin;
            }
            GameObject newMarker = CreateMarkerObject("SetMarker", BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count, skill.skillId);
            newMarker.SetActive(true);
            Playground.Instance.PlaceObjectAtChessboardCell(newMarker, ownerPlayerUin, cellIndex.col, cellIndex.row);
            LoggerSingleton<AppLogger>.Info(String.Format("Place Skill Set Marker Object: {0} at col: {1}, row: {2}",
                newMarker.name, cellIndex.col, cellIndex.row));

            // With a total of 1 there is no next cell to look for, so the result is false and the
            // caller goes on to cast.
            if (installationObjectTotalCount > 1)
            {
                bool findNewCellForPlaceMarker = AdjustSkillIndicatorToNextCell(cellIndex.col, cellIndex.row, skill);
                if (findNewCellForPlaceMarker)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A local ship's death updates skill availability; a rival's marks its panel item. After
        /// the sink and crowd sounds, one explosion plays per occupied cell before the coroutine
        /// ends.
        /// </summary>
        public IEnumerator HandlePlayerShipDead(int shipOwnerPlayerUin, int shipId)
        {
            if (shipOwnerPlayerUin == LocalPlayer.Uin)
            {
                BattleProcess.Instance.HandleSkillStatusChangedOnShipDead(shipId);
            }
            else
            {
                rivalPlayerInfo.MarkShipDead(shipId, true);
            }


            SoundManager.Instance.PlaySoundEffect("sfx_explosion_sink_once");

            // play ship destroyed sfx
            PlayShipDestroyedSFX(shipOwnerPlayerUin, shipId);

            yield return StartCoroutine(PlayShipTakenCellsExplosionAnimation(shipOwnerPlayerUin, shipId));
        }

        /// <summary>
        /// With cancelAllSteps every marker is removed and false is returned, so CancelSkill
        /// carries on to a full cancel. Otherwise only the last marker is removed, and true (one
        /// was removed) stops the cancel there, keeping the skill selected.
        /// </summary>
        private bool HandleCancelBurstSkill(StShipSkill skill, bool cancelAllSteps = false)
        {
            if (Skill.IsBurst(skill.skillId))
            {
                if (cancelAllSteps)
                {
                    PopupAllSkillSetInstallationObject(skill);
                }
                else
                {
                    bool canPopupSkillSetInstallationObject = PopupSkillSetInstallationObject(skill);
                    return canPopupSkillSetInstallationObject;
                }
            }
            return false;
        }

        /// <summary>
        /// Returning true stops CastSkill: either a warning was shown, or another marker cell is
        /// still to be chosen. The cell check always uses the rival's board.
        /// </summary>
        private bool HandleBurstSkill(StShipSkill skill)
        {
            if (Skill.IsBurst(skill.skillId))
            {
                // Cast burst skill begin, check current cell can be set installation object
                bool canCastCell = CanSetInstallationObjectInPlayerChessboardCell(skill.skillId, RivalPlayer.Uin, SkillCastCenterGridUnit.col, SkillCastCenterGridUnit.row);
                if (!canCastCell)
                {
                    PlayWarningMsg(Warning_Msg_Grid_Has_Been_Attacked);
                    return true;
                }

                SkillProtype skillProtype = Skill.GetProtype(skill.skillId);
                Hashtable paramHashTable = skillProtype._section_class1.ConvertStringToHashtable();
                // The marker count comes from the num key of the prototype's section string.
                // Example with num 3: the first two fire presses each place a marker and return
                // true. On the third the count reaches 3, the check fails, false is returned and
                // the cast is sent.
                int installationObjectTotalCount = paramHashTable.LoadInt("num");
                if (BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count < installationObjectTotalCount)
                {
                    bool findNewCellForPlaceMarker = SetSkillMarkerObject(skill, installationObjectTotalCount);
                    if (findNewCellForPlaceMarker && BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count < installationObjectTotalCount)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Decoy skills only check for enough adjacent idle cells on the local board and place no
        /// markers. Other set-installation skills place markers on the local board like
        /// HandleBurstSkill, but read num from the installation string.
        /// </summary>
        private bool HandleSetInstallationSkill(StShipSkill skill)
        {
            if (Skill.IsSetDecoyShip(skill.skillId))
            {
                int installationObjectTotalCount = Skill.GetSetDecoyShipTakenCellsCount(skill.skillId);
                ChessBoard srcPlayerChessboard = Playground.Instance.GetChessboard(LocalPlayer.Uin);
                if (!srcPlayerChessboard.HasEnoughAdjacentIdleCellsToSetInstallation(installationObjectTotalCount))
                {
                    PlayWarningMsg(Warning_Msg_Has_No_Cells_To_Set_Decoy);
                    return true;
                }
                return false;
            }
            else if (Skill.IsSetInstallation(skill.skillId))
            {
                // Cast set installation skill begin, check current cell can set installation object
                bool canCastCell = CanSetInstallationObjectInPlayerChessboardCell(skill.skillId, LocalPlayer.Uin, SkillCastCenterGridUnit.col, SkillCastCenterGridUnit.row);
                if (!canCastCell)
                {
                    PlayWarningMsg(Warning_Msg_Grid_Cannot_Set_Installation_Any_More);
                    return true;
                }
                SkillProtype skillProtype = Skill.GetProtype(skill.skillId);
                Hashtable paramHashTable = skillProtype._installation.ConvertStringToHashtable();
                int installationObjectTotalCount = paramHashTable.LoadInt("num");
                if (BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count < installationObjectTotalCount)
                {
                    bool findNewCellForPlaceMarker = SetSkillMarkerObject(skill, installationObjectTotalCount);
                    if (findNewCellForPlaceMarker && BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count < installationObjectTotalCount)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool HandleCancelInstallationSkill(StShipSkill skill, bool cancelAllSteps = false)
        {
            if (Skill.IsSetInstallation(skill.skillId))
            {
                if (cancelAllSteps)
                {
                    PopupAllSkillSetInstallationObject(skill);
                }
                else
                {
                    bool shouldContinueToSetInstallationObject = PopupSkillSetInstallationObject(skill);
                    return shouldContinueToSetInstallationObject;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the newest marker and its cell together and moves the indicator back onto that
        /// cell, so the player can re-aim it. Returns false when nothing is placed.
        /// </summary>
        public bool PopupSkillSetInstallationObject(StShipSkill skill)
        {
            if (BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count > 0
                    && BattleProcess.Instance.currentTurnSetMarkerObjects.Count > 0)
            {
                int markIndex = BattleProcess.Instance.currentTurnSetMarkerObjects.Count - 1;
                GameObject markerObject = BattleProcess.Instance.currentTurnSetMarkerObjects[markIndex];
                BattleProcess.Instance.currentTurnSetMarkerObjects.RemoveAt(markIndex);
                markerObject.SetActive(false);
                Destroy(markerObject);


                int cellIndex = BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count - 1;
                CellInChessBoardIndex cell = BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells[cellIndex];
                Playground.Instance.UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCellIndex(cell.col, cell.row, skill.skillId);
                BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.RemoveAt(cellIndex);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Destroys every marker and clears every taken cell, leaving both per-turn lists empty.
        /// </summary>
        public void PopupAllSkillSetInstallationObject(StShipSkill skill)
        {
            while (BattleProcess.Instance.currentTurnSetMarkerObjects.Count > 0)
            {
                GameObject markerObject = BattleProcess.Instance.currentTurnSetMarkerObjects[0];
                BattleProcess.Instance.currentTurnSetMarkerObjects.RemoveAt(0);
                markerObject.SetActive(false);
                Destroy(markerObject);
            }
            BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Clear();
        }

        #endregion

        /// <summary>
        /// Fire-button path. It needs processing enabled, no playback and the local turn. Marker
        /// skills may stop here to collect more cells. Salvo skills whose chain parameter is 1
        /// refuse a cell that cannot be hit again. Otherwise the indicator is hidden and Commander
        /// sends the cast for the centre cell.
        /// </summary>
        private void CastSkill()
        {
            if (!CanProcessBattleMsg || IsPlayBack)
            {
                return;
            }
            
            if(UIActiveSkillItemControl.HighlightActiveSkillControl!=null)
            {
                UIActiveSkillItemControl.HighlightActiveSkillControl.Highlight(false);
            }

            if (!IsInTurn)
            {
                PlayWarningMsg(Warning_Msg_Enermy_Turn);
                return;
            }

            StShipSkill skill = BattleProcess.Instance.currentTurnCastSkill;
            if (skill != null)
            {
                if (HandleSetInstallationSkill(skill))
                {
                    return;
                }

                if (HandleBurstSkill(skill))
                {
                    return;
                }

                if (SkillCastCenterGridUnit != null && !Skill.IsDefaultSkill(skill.skillId))
                {
                    int chainDelayParam = 0;
                    if (Skill.IsSalvo(skill.skillId, out chainDelayParam))
                    {
                        if (chainDelayParam == 1)
                        {
                            int targetPlayerUin = RivalPlayer.Uin;
                            if (Skill.CastToSelf(skill.skillId))
                            {
                                targetPlayerUin = LocalPlayer.Uin;
                            }
                            ChessBoard chessboard = Playground.Instance.GetChessboard(targetPlayerUin);
                            if (!chessboard.CanCellBeHit(SkillCastCenterGridUnit.col, SkillCastCenterGridUnit.row))
                            {
                                LoggerSingleton<AppLogger>.Info(String.Format("Chessboard cell: ({0}, {1}) has been hit cannot cast skill {2} to it anymore.",
                                    SkillCastCenterGridUnit.col, SkillCastCenterGridUnit.row, skill.skillId));
                                PlayWarningMsg(Warning_Msg_Grid_Has_Been_Attacked);
                                return;
                            }
                        }
                    }

                    HideIndicatorAndFireBtn(skill.skillId);
                    Commander.Instance.CastSkill(SkillCastCenterGridUnit, skill);
                }
                else
                {
                    // Reached when no indicator cell is set or the selection is the default
                    // attack; the warning shows the raw cell and skill id.
                    PlayWarningMsg(String.Format("CurrentCastGridUnit: {0}, skillId: {1}", SkillCastCenterGridUnit, skill.skillId));
                }
            }
        }

        /// <summary>
        /// GetCastSkill falls back to the default attack, so even with no selection this hides the
        /// indicator and resets turn data. Marker skills may stop earlier after removing one
        /// marker. Self-cast skills also send the camera back to the rival board.
        /// </summary>
        public void CancelSkill(bool cancelAllSteps = false)
        {
            if (UIActiveSkillItemControl.HighlightActiveSkillControl != null)
            {
                UIActiveSkillItemControl.HighlightActiveSkillControl.Highlight(false);
            }

            StShipSkill skill = GetCastSkill();

            if (skill != null)
            {
                if (HandleCancelInstallationSkill(skill, cancelAllSteps))
                {
                    return;
                }

                if (HandleCancelBurstSkill(skill, cancelAllSteps))
                {
                    return;
                }

                HideIndicatorAndFireBtn(skill.skillId);
                if (Skill.CastToSelf(skill.skillId))
                {
                    TweenCameraToLookAtChessboardCenter(RivalPlayer.Uin, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                }

                BattleProcess.Instance.ResetTurnData();

                SkillCastCenterGridUnit = null;

                // stop drag anyway
                if (Commander.Instance != null)
                {
                    Commander.Instance.StopDragSkillIndicatorSightBead();
                }
            }
        }

        /// <summary>
        /// Checks, in order, remaining casts, energy against the prototype cost and, for
        /// set-installation skills, that some free cell exists. That cell comes back in castOnCell
        /// so the camera can frame it. Example: cost 4 with 3 energy shows the not-enough-energy
        /// warning.
        /// </summary>
        private bool CanCastSkill(StShipSkill skill, out ChessboardCell castOnCell)
        {
            castOnCell = null;

            int skillId = skill.skillId;
            SkillProtype skillProtype = Skill.GetProtype(skillId);
            if (skill.castTimesRemain <= 0)
            {
                PlayWarningMsg(Warning_Msg_Not_Enough_Cast_Times);
                return false;
            }

            if (skillProtype._energy_cost > BattleProcess.Instance.GetLocalPlayerCurrentEnergy())
            {
                PlayWarningMsg(Warning_Msg_Not_Enough_Energy);
                return false;
            }

            if (Skill.IsSetInstallation(skillId))
            {
                ChessboardCell cell = FindCellToSetInstallation(skill.skillId);
                if (cell == null)
                {
                    PlayWarningMsg(Warning_Msg_Find_No_Cell_To_Set_Installation);
                    return false;
                }

                castOnCell = cell;
            }

            return true;
        }

        public StShipSkill GetCastSkill()
        {
            StShipSkill skill = BattleProcess.Instance.currentTurnCastSkill;
            if (skill != null)
            {
                return skill;
            }

            return NormalAttackSkill;
        }

        #region Update UI
        /// <summary>
        /// Only the local player's counts change here. The spell skill's remaining casts drop by
        /// one at once, floored at 0, and the battle status is also decremented. Other non-default
        /// skills decrement the count on the releasing ship or installation.
        /// </summary>
        public void UpdateUserSkillData(CastingParams cp)
        {
            if (cp.casterPlayerUin == LocalPlayer.Uin)
            {
                StShipSkill spellSkill = BattleProcess.Instance.SpellSkill;
                if (cp.skillId == spellSkill.skillId)
                {
                    // decrease spell skill cast times immediately
                    spellSkill.castTimesRemain = Mathf.Max(0, spellSkill.castTimesRemain - 1);

                    BattleProcess.Instance.LocalPlayerBattleStatus.DecreaseSpellSkillCastTimes();
                }
                else if (cp.skillId > 0 && !Skill.IsDefaultSkill(cp.skillId))
                {
                    if (cp.skillReleaseByShipId > 0)
                    {
                        // decrease ship skill cast times
                        BattleProcess.Instance.LocalPlayerBattleStatus.DecreaseShipSkillCastTimes(cp.skillReleaseByShipId, cp.skillId);
                    }
                    else if (!String.IsNullOrEmpty(cp.skillReleaseBySetInstallationObjectKey))
                    {
                        // decrease set installation skill cast times
                        BattleProcess.Instance.LocalPlayerBattleStatus.DecreaseSetInstallationSkillCastTimes(cp.skillReleaseBySetInstallationObjectKey, cp.skillId);
                    }
                }
            }
        }

        /// <summary>
        /// Clears local and Commander cast state after a rejected cast, so the player can pick
        /// again.
        /// </summary>
        public void HandleCastSkillFailed()
        {
            BattleProcess.Instance.ResetTurnData();
            Commander.Instance.ResetCastingSkillNow();
        }
        #endregion

        #region Indicator

        /// <summary>
        /// Sorts non-null cells by column, highest first, then by row, highest first; null entries
        /// come first. Example: (2,1), (3,0), (2,4) become (3,0), (2,4), (2,1).
        /// </summary>
        private static int SortCellIndexCompare(CellInChessBoardIndex obj1, CellInChessBoardIndex obj2)
        {
            int sortedValue = 0;

            if (obj1 == null && obj2 == null)
            {
                return 0;
            }
            else if (obj1 != null && obj2 == null)
            {
                return -1;
            }
            else if (obj1 == null && obj2 != null)
            {
                return 1;
            }

            if (obj1.col > obj2.col)
            {
                sortedValue = -1;
            }
            else if (obj1.col == obj2.col)
            {
                if (obj1.row > obj2.row)
                {
                    sortedValue = -1;
                }
                else if (obj1.row < obj2.row)
                {
                    sortedValue = 1;
                }
            }
            else
            {
                sortedValue = 1;
            }

            return sortedValue;
        }

        /// <summary>
        /// A cell is usable when it is on the target board, can still be hit and is not already
        /// marked this turn. On the local board it also must not hold an installation from an
        /// earlier round or a ship.
        /// </summary>
        private bool CanSetInstallationObjectInPlayerChessboardCell(int skillId, int targetChessboardOwnerUin, int col, int row)
        {
            // check cell is valid
            if (!Playground.Instance.IsCellInPlayerChessboard(targetChessboardOwnerUin, col, row))
            {
                LoggerSingleton<AppLogger>.Info(String.Format("Player: {0} chessboard cell: ({1}, {2}) is out of chessboard, can not set installation on it.",
                            targetChessboardOwnerUin, col, row));
                return false;
            }

            // check cell can be hit again
            PlayerModel totalIndicatorShouldCheckCell = BattleProcess.Instance.GetPlayer(targetChessboardOwnerUin);
            ChessBoard indicatorShouldCheckCell = Playground.Instance.GetChessboard(targetChessboardOwnerUin);
            if (!indicatorShouldCheckCell.CanCellBeHit(col, row))
            {
                LoggerSingleton<AppLogger>.Info(String.Format("Player: {0} chessboard cell: ({1}, {2}) has been hit cannot set installation object anymore.",
                            targetChessboardOwnerUin, col, row));
                return false;
            }

            // check cell has been taken by set installation object in this round
            for (int i = 0; i < BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells.Count; ++i)
            {
                CellInChessBoardIndex takenCell = BattleProcess.Instance.currentTurnSetMarkerObjectsTakenCells[i];
                if (takenCell.col == col && takenCell.row == row)
                {
                    LoggerSingleton<AppLogger>.Info(String.Format("Has set installation object in player:{0} chessboard cell: ({1}, {2}) with skill: {3} in this round, cannot set anymore",
                            targetChessboardOwnerUin, col, row, skillId));
                    return false;
                }
            }

            if (targetChessboardOwnerUin == LocalPlayer.Uin)
            {
                // check local player cell has been taken by previous round's set installation object
                if (BattleProcess.Instance.LocalPlayerBattleStatus.HasCellBeenTakenBySetInstallationObject(col, row))
                {
                    LoggerSingleton<AppLogger>.Info(String.Format("Player: {0} chessboard cell: ({1}, {2}) is has been set installation in other round, can not set installation on it anymore.",
                            targetChessboardOwnerUin, col, row));
                    return false;
                }

                // check local player set installation hit cell not ship cell
                ChessboardCell cell = Playground.Instance.GetCell(targetChessboardOwnerUin, col, row);
                if (cell.takenStatus == ChessboardCellTakenStatus.Taken)
                {
                    LoggerSingleton<AppLogger>.Info(String.Format("Player: {0} has place ship {1} in cell: ({2}, {3})",
                            targetChessboardOwnerUin, cell.takenBy.name, col, row));
                    return false;
                }
            }
            return true; // all conditions are ok
        }

        /// <summary>
        /// A response that converts to CastingParams ends the battle at once with no hint delay.
        /// Otherwise a pending surrender returns to Battling.
        /// </summary>
        private void OnBattleSurrenderResponse(NetonTalk talk)
        {
            NetonMsg respMsg = talk.GetResponseMsg();
            CastingParams cp = UIUtils.ConvertBattleMsgToCastingParams(respMsg);

            if (cp != null)
            {
                ClearUpOnBattleFinished();
                StartCoroutine(PopBattleResult(cp, 0f));
            }
            else if (BattleStep == BattleStep.Surrendering)
            {
                BattleStep = BattleStep.Battling;
            }
        }

        private void OnBattleSurrenderTimeout(NetonTalk talk)
        {
            BattleStep = BattleStep.Battling;
            UINetworkError.ShowMsgTimeout(talk);
        }

        /// <summary>
        /// Finds the rival ship behind a cast: the releasing ship directly, or the ship that
        /// released the installation that cast it. Returns null when neither applies.
        /// </summary>
        private ShipModels.BattleShipModel FindRivalBattleShipReleasedActiveSkill(CastingParams castingParams)
        {
            if (castingParams.skillReleaseByShipId != 0)
            {
                return RivalPlayer.FleetModel.GetBattleShipModel(castingParams.skillReleaseByShipId);
            }
            else if (!String.IsNullOrEmpty(castingParams.skillReleaseBySetInstallationObjectKey))
            {
                SetInstallationObjectStatus setInstallationStatus = BattleStatusMgr.Instance.RivalPlayerBattleStatus.GetSetInstallationStatus(castingParams.skillReleaseBySetInstallationObjectKey);
                if (setInstallationStatus.ReleaseByShipId != 0)
                {
                    return RivalPlayer.FleetModel.GetBattleShipModel(setInstallationStatus.ReleaseByShipId);
                }
            }

            return null;
        }

        /// <summary>
        /// The cast sound always plays. A skill without a ship or installation source pops over the
        /// rival info background. Otherwise the source ship's panel item is highlighted and given a
        /// sorted effect and popup, and the highlight stops after 0.4 * 8 = 3.2 s. If no source
        /// ship is found, only the sound plays.
        /// </summary>
        private void PlayRivalPlayerCastActiveSkill(CastingParams castingParams)
        {
            string skillName = Skill.GetSkillName(castingParams.skillId);
            SkillProtype skillProtype = Skill.GetProtype(castingParams.skillId);
            string iconName = skillProtype._icon;

            SoundManager.Instance.PlaySoundEffect("sfx_shipskill_cast_once");

            if (castingParams.skillReleaseByShipId == 0 && String.IsNullOrEmpty(castingParams.skillReleaseBySetInstallationObjectKey))
            {
                UIPopShowPlayerActiveSkill.ShowRivalActiveSkill(skillName, iconName, rivalPlayerInfo.SpriteRivalBasicInfoBackground, new Vector3(0, -10, 0));
            }
            else
            {
                ShipModels.BattleShipModel releaseSkillShipModel = FindRivalBattleShipReleasedActiveSkill(castingParams);
                if (releaseSkillShipModel == null)
                {
                    return;
                }

                UIBattleHud_RivalBattleShipItem battleShipItem = rivalPlayerInfo.GetBattleShipItem(releaseSkillShipModel);
                battleShipItem.PlayHightlightEffect();
                UISprite spriteParent = battleShipItem.SpriteBackground;
                Transform fxTransform = VO<UIFXSpawnPool>.It.SpawnFXToPoint("UIEffect/prefab/eff_enemyship_cast", spriteParent.transform);
                SetUIFXSort(fxTransform, battleShipItem.SpriteShipIcon, this.gameObject.GetComponent<UIPanel>());

                UIPopShowPlayerActiveSkill.ShowRivalActiveSkill(skillName, iconName, spriteParent, new Vector3(0, -10, 0));
                StartCoroutine(StopBattleShipItemHightlightEffect(battleShipItem, 0.4f * 8));
            }
        }

        private IEnumerator StopBattleShipItemHightlightEffect(UIBattleHud_RivalBattleShipItem battleShipItem, float delay)
        {
            yield return new WaitForSeconds(delay);
            battleShipItem.StopHighlightEffect();
        }

        /// <summary>
        /// Adds or reuses the sort component on the effect so it draws in front of the given widget
        /// within the panel, and registers it with the panel.
        /// </summary>
        private void SetUIFXSort(Transform fxTransform, UIWidget referToWidget, UIPanel referToPanel)
        {
            UIEffectSortBehavior ops = NGUITools.AddMissingComponent<UIEffectSortBehavior>(fxTransform.gameObject);
            ops.widgetInFrontOfMe = referToWidget;
            ops.panel = referToPanel;
            referToPanel.AddUISort(ops);
            ops.UpdateSortUI();
        }

        /// <summary>
        /// Moves the camera to the local board if needed and starts the cast stage. After two
        /// thirds of its duration it turns to the rival board, unless the skill is self-cast or
        /// that board is already in view. Example: a 1.5 s stage waits 1.0 s.
        /// </summary>
        private IEnumerator PlayLocalPlayerCastActiveSkill(CastingParams castingParams)
        {
            int localPlayerUin = LocalPlayer.Uin;
            // camera move to local player
            if (!Commander.Instance.CameraIsInRange(localPlayerUin))
            {
                yield return StartCoroutine(TweenCameraToCastSkillOnChessboard(localPlayerUin, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION));
            }

            float castingDuration = Commander.Instance.PlaySkillCastStage(castingParams);
            ShowLocalPlayerActiveSkillPopup(castingParams);

            yield return new WaitForSeconds(castingDuration * 2 / 3);

            int rivalPlayerUin = RivalPlayer.Uin;
            if (!Skill.CastToSelf(castingParams.skillId) && !Commander.Instance.CameraIsInRange(rivalPlayerUin))
            {
                yield return StartCoroutine(TweenCameraToCastSkillOnChessboard(rivalPlayerUin, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION));
            }
        }

        public void PauseProcessBattleMsg()
        {
            CanProcessBattleMsg = false;
        }

        public void ResumeProcessBattleMsg()
        {
            CanProcessBattleMsg = true;
        }

        public bool IsPlayerInTurn(int playerUin)
        {
            return BattleProcess.Instance.GetPlayerUinInTurn() == playerUin;
        }

        /// <summary>
        /// Resets per-turn data whether or not the turn changes. On a change it cancels any local
        /// selection, stops the clock sound, plays the banner, resets the next player's combo to 0
        /// and reports 1.46 s as the wait.
        /// </summary>
        private bool HandleTurnChange(CastingParams castingParams, out float turnChangeDuration)
        {
            turnChangeDuration = 0;

            BattleProcess.Instance.ResetTurnData();

            int nextPlayerUinInTurn = castingParams.playerUinInTurnNext;

            LoggerSingleton<AppLogger>.Debug("InTurnPlayer: {0}, PlayerUinInTurnNext: {1}", BattleProcess.Instance.GetPlayerUinInTurn(), nextPlayerUinInTurn);

            // change turn ui
            if (BattleProcess.Instance.GetPlayerUinInTurn() != nextPlayerUinInTurn)
            {
                // if local player skill button is highlight, cancel skill
                if (IsInTurn)
                {
                    CancelSkill(true);
                    StopClockCountDownSFX();
                }

                PlayWhosTurnAnimation(nextPlayerUinInTurn);

                turnChangeDuration = TURN_CHANGE_DURATION;

                combosAnimation.SetHits(nextPlayerUinInTurn, 0);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Recolours the turn label and hint for the player about to move and plays the matching
        /// sound. The camera heads for the board that player attacks: the rival's when it is the
        /// local turn, the local one otherwise. Returns true only when a camera tween was started.
        /// </summary>
        private bool PlayWhosTurnAnimation(int playerUinInTurnNext)
        {
            LoggerSingleton<AppLogger>.Debug("PlayWhosTurnAnimation: {0}", playerUinInTurnNext);

            bool localPlayerTurn = playerUinInTurnNext == LocalPlayer.Uin;
            int inTurnPlayerCurrentRoundTimeLeft = BattleProcess.Instance.GetPlayerCurrentRoundTimeLeft(playerUinInTurnNext);

            LoggerSingleton<AppLogger>.Debug("InTurnPlayerCurrentRoundTimeLeft: {0}", inTurnPlayerCurrentRoundTimeLeft);

            // refresh turn count time
            mBattleTimeCountDown.RefreshRoundTimeOnTurnChanged(localPlayerTurn);

            StopClockCountDownSFX();

            if (localPlayerTurn)
            {
                // Local player turn
                labelTurn.gradientTop = new Color(86.0f / 255.0f, 185.0f / 255.0f, 242.0f / 255.0f);
                labelTurn.gradientBottom = new Color(74.0f / 255.0f, 112.0f / 255.0f, 182.0f / 255.0f);
                labelTurn.effectColor = new Color(0 / 255.0f, 4.0f / 255.0f, 63.0f / 255.0f);
                labelTurn.effect2Color = new Color(21.0f / 255.0f, 28.0f / 255.0f, 62.0f / 255.0f);

                labelTurnHint.text = MyLocalization.GetString("text_swicthturn_yourturn");
                labelTurnHint.gradientTop = new Color(86.0f / 255.0f, 185.0f / 255.0f, 242.0f / 255.0f);
                labelTurnHint.gradientBottom = new Color(74.0f / 255.0f, 112.0f / 255.0f, 182.0f / 255.0f);
                labelTurnHint.effectColor = new Color(0 / 255.0f, 4.0f / 255.0f, 63.0f / 255.0f);
                labelTurnHint.effect2Color = new Color(21.0f / 255.0f, 28.0f / 255.0f, 62.0f / 255.0f);

                spriteTurnHint.gameObject.SetActive(true);
                spriteTurnHint.spriteName = "bg_round_blue";
                UIPlayTween playTween = spriteTurnHint.GetComponent<UIPlayTween>();
                if (playTween != null)
                {
                    playTween.Play(true);
                }

                SoundManager.Instance.PlaySoundEffect("sfx_turn_player_once");
            }
            else
            {
                // Rival turn
                labelTurn.gradientTop = new Color(241.0f / 255.0f, 82.0f / 255.0f, 82 / 255.0f);
                labelTurn.gradientBottom = new Color(168.0f / 255.0f, 53.0f / 255.0f, 72.0f / 255.0f);
                labelTurn.effectColor = new Color(0 / 255.0f, 4.0f / 255.0f, 63.0f / 255.0f);
                labelTurn.effect2Color = new Color(62.0f / 255.0f, 21.0f / 255.0f, 32.0f / 255.0f);

                labelTurnHint.text = MyLocalization.GetString("text_switchturn_enemyturn");
                labelTurnHint.gradientTop = new Color(241.0f / 255.0f, 82.0f / 255.0f, 82 / 255.0f);
                labelTurnHint.gradientBottom = new Color(168.0f / 255.0f, 53.0f / 255.0f, 72.0f / 255.0f);
                labelTurnHint.effectColor = new Color(0 / 255.0f, 4.0f / 255.0f, 63.0f / 255.0f);
                labelTurnHint.effect2Color = new Color(62.0f / 255.0f, 21.0f / 255.0f, 32.0f / 255.0f);

                spriteTurnHint.gameObject.SetActive(true);
                spriteTurnHint.spriteName = "bg_round_red";
                UIPlayTween playTween = spriteTurnHint.GetComponent<UIPlayTween>();
                if (playTween != null)
                {
                    playTween.Play(true);
                }

                SoundManager.Instance.PlaySoundEffect("sfx_turn_oppernet_once");
            }

            int cameraLookAtWhichPlayerChessboard = LocalPlayer.Uin;
            if (localPlayerTurn)
            {
                cameraLookAtWhichPlayerChessboard = RivalPlayer.Uin;
            }

            if (Commander.Instance.CameraIsInRange(cameraLookAtWhichPlayerChessboard))
            {
                return false;
            }
            else
            {
                TweenCameraToLookAtChessboardCenter(cameraLookAtWhichPlayerChessboard, TURN_CHANGE_DURATION);
                return true;
            }
        }

        //点击并松开
        public override void OnSceneObjectPicked(GameObject pickedObject)
        {
            // Picking a ship shows its skill panel when its model is a battle ship; picking
            // something else shows installation info when it carries a SetInstallationComponent.
            if (pickedObject != null)
            {
                ShipComponent shipComp = pickedObject.GetComponent<ShipComponent>();
                if (shipComp == null)
                {
                    SetInstallationComponent siComponent = pickedObject.GetComponent<SetInstallationComponent>();
                    if (siComponent != null)
                    {
                        // show set installation info
                        UIShipSkill.Instance.Show(siComponent.SetInstallationStatus, RelativePivot.BottomRight);
                    }
                }
                else
                {
                    ShipModels.BattleShipModel bsModel = shipComp.ShipView.ShipModel as ShipModels.BattleShipModel;
                    if (bsModel != null)
                    {
                        UIShipSkill.Instance.Show(shipComp.ShipView, RelativePivot.Right);
                    }

                }
            }
        }

        /// <summary>
        /// 当取消点击的时候
        /// </summary>
        public void CancelPickUp()
        {
            DismisSkillDescription();
        }

        /// <summary>
        /// Undoes what HandleIndicatorSkill set up: indicator, fire button and the colliders
        /// switched off for aiming.
        /// </summary>
        public void HideIndicatorAndFireBtn(int skillId)
        {
            IndicatorMgr.Instance.DismissIndicator();
            HideFireSureBtn();
            EnableAllOnSeaObjectsColliderAfterCastSkill(skillId);
        }

        /// <summary>
        /// Shows what the rival targeted for 0.5 s. Burst skills get a temporary marker on each hit
        /// cell, destroyed afterwards. Other skills show the indicator at the cast centre and then
        /// dismiss it. Self-cast skills are shown on the caster's own board.
        /// </summary>
        private IEnumerator ShowRivalPlayerActiveSkillIndicator(SkillChainInfo skillChainInfo, CastingParams cp)
        {
            int skillCastToTargetPlayerUin = skillChainInfo.targetPlayerUin;
            if (Skill.CastToSelf(skillChainInfo.skillId))
            {
                skillCastToTargetPlayerUin = skillChainInfo.casterPlayerUin;
            }

            if (Skill.IsBurst(skillChainInfo.skillId))
            {
                ChessBoard targetPlayerChessboard = Playground.Instance.GetChessboard(skillCastToTargetPlayerUin);
                List<GameObject> markerObjects = new List<GameObject>();
                if (skillChainInfo.hitTargetGridList != null && skillChainInfo.hitTargetGridList.Count > 0)
                {
                    foreach (GridPos hitGridPos in skillChainInfo.hitTargetGridList)
                    {
                        GameObject markerObject = Skill.CreateBurstMarkerObject(skillChainInfo.skillId);
                        targetPlayerChessboard.PlaceObjectAtCell(markerObject, hitGridPos.colIndexInChessboard, hitGridPos.rowIndexInChessboard);
                        markerObjects.Add(markerObject);
                    }
                }

                yield return new WaitForSeconds(SHOW_RIVAL_SKILL_INDICATOR_DURATION);

                foreach (GameObject markerObject in markerObjects)
                {
                    Destroy(markerObject);
                }
            }
            else
            {
                LoggerSingleton<AppLogger>.Info("ShowRivalActiveSkillIndicator SkillId: {0}, at LocalPlayer's chessboard cell({1}, {2})",
                    skillChainInfo.skillId, cp.skillCastCenterColIndex, cp.skillCastCenterRowIndex);
                Playground.Instance.ShowSkillIndicatorInChessboard(skillCastToTargetPlayerUin, cp.skillCastCenterColIndex, cp.skillCastCenterRowIndex, skillChainInfo.skillId);

                yield return new WaitForSeconds(SHOW_RIVAL_SKILL_INDICATOR_DURATION);

                IndicatorMgr.Instance.DismissIndicator();
            }
        }

        /// <summary>
        /// Switches colliders off so taps land on the grid while aiming, then sets up the indicator
        /// and the fire button.
        /// </summary>
        private void HandleIndicatorSkill(StShipSkill skill)
        {
            if (skill != null)
            {
                DisableAllOnSeaObjectsColliderBeforeCastSkill(skill.skillId); // 在放技能的时候，禁用所有的舰船碰撞盒
                InitSkillIndicator(skill.skillId);
                ShowFireSureBtn(skill.skillId);
            }
        }
        #endregion

        private void InitSkillIndicator(int skillId)
        {
            Commander.Instance.InitSkillIndicator(skillId);
        }

        /// <summary>
        /// Burst skills use their own marker prefab; other skills load the set prefab from the
        /// battledefault asset bundle. The marker starts inactive and is added to the per-turn
        /// list, which the pop methods use to destroy it.
        /// </summary>
        private GameObject CreateMarkerObject(string markerNamePrefix, int index, int skillId)
        {
            GameObject newMarker = null;
            if (Skill.IsBurst(skillId))
            {
                newMarker = Skill.CreateBurstMarkerObject(skillId);
            }
            else
            {
                GameObject markerPrefab = AssetBundleUtils.Load<GameObject>("battledefault.assetbundle", "prefab_set");
                newMarker = Instantiate(markerPrefab) as GameObject;
            }
            newMarker.SetActive(false);
            newMarker.name = string.Format("{0}_{1}", markerNamePrefix, index);
            BattleProcess.Instance.currentTurnSetMarkerObjects.Add(newMarker);

            return newMarker;
        }

        #region find cell

        /// <summary>
        /// Scans the chosen board row by row from (0,0), skipping Filled cells, and returns the
        /// first cell that passes CanSetInstallationObjectInPlayerChessboardCell, or null.
        /// </summary>
        public ChessboardCell FindCellToSetInstallation(int skillId)
        {
            int chessboardOwnerPlayerUin = LocalPlayer.Uin;
            if (!Skill.CastToSelf(skillId))
            {
                chessboardOwnerPlayerUin = RivalPlayer.Uin;
            }

            ChessBoard TotalIndicatorShouldCheckCell = Playground.Instance.GetChessboard(chessboardOwnerPlayerUin);

            for (int row = 0; row < TotalIndicatorShouldCheckCell.Rows; ++row)
            {
                for (int col = 0; col < TotalIndicatorShouldCheckCell.Cols; ++col)
                {
                    ChessboardCell cell = TotalIndicatorShouldCheckCell.GetCell(col, row);
                    if (cell.takenStatus != ChessboardCellTakenStatus.Filled && CanSetInstallationObjectInPlayerChessboardCell(skillId, chessboardOwnerPlayerUin, cell.cellInChessBoardIndex.col, cell.cellInChessBoardIndex.row))
                    {
                        LoggerSingleton<AppLogger>.Info(String.Format("Found cell: ({0}, {1}) to set installation for skill: {2}",
                                cell.cellInChessBoardIndex.col, cell.cellInChessBoardIndex.row, skillId));
                        return cell;
                    }
                }
            }


            LoggerSingleton<AppLogger>.Info(String.Format("Not found cell to set skill: {0} installation", skillId));
            return null;
        }
        #endregion

        #region adjust indicator
        /// <summary>
        /// Tries the eight neighbours in a fixed order: the left column (same, upper, lower row),
        /// then above and below, then the right column. Example at (3,3): (2,3), (2,2), (2,4),
        /// (3,2), (3,4), (4,3), (4,2), (4,4). If none is usable it falls back to the first free
        /// cell on the board, and returns false only when the board has none.
        /// </summary>
        private bool AdjustSkillIndicatorToNextCell(int col, int row, StShipSkill skill)
        {
            int skillId = skill.skillId;

            int chessboardOwnerPlayerUin = LocalPlayer.Uin;
            if (!Skill.CastToSelf(skillId))
            {
                chessboardOwnerPlayerUin = RivalPlayer.Uin;
            }
            GameObject indicator = IndicatorMgr.Instance.GetIndicator(chessboardOwnerPlayerUin, skillId).gameObject;

            int[] cols = new int[8] { col - 1, col - 1, col - 1,
                                      col,     col,
                                      col + 1, col + 1, col + 1 };

            int[] rows = new int[8] { row,     row - 1, row + 1,
                                      row - 1, row + 1,
                                      row,     row - 1, row + 1 };

            for (int i = 0; i < cols.Length; ++i)
            {
                int c = cols[i];
                int r = rows[i];

                if (CanSetInstallationObjectInPlayerChessboardCell(skill.skillId, chessboardOwnerPlayerUin, c, r))
                {
                    Playground.Instance.UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCellIndex(c, r, skill.skillId);
                    return true;
                }
            }

            ChessboardCell cell = FindCellToSetInstallation(skill.skillId);
            if (cell != null)
            {
                CellInChessBoardIndex cellIndex = cell.cellInChessBoardIndex;
                Playground.Instance.UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCellIndex(cellIndex.col, cellIndex.row, skill.skillId);
                return true;
            }

            return false;
        }
        #endregion

        #region Colliders
        private void DisableAllOnSeaObjectsColliderBeforeCastSkill(int skillId)
        {
            if (Skill.CastToSelf(skillId))
            {
                EnablePlayerOnSeaObjectsCollider(LocalPlayer, false);
            }

            EnablePlayerOnSeaObjectsCollider(RivalPlayer, false);
        }

        private void EnableAllOnSeaObjectsColliderAfterCastSkill(int skillId)
        {
            EnablePlayerOnSeaObjectsCollider(RivalPlayer, false);

            if (Skill.CastToSelf(skillId))
            {
                EnablePlayerOnSeaObjectsCollider(LocalPlayer, true);
            }
        }

        /// <summary>
        /// Switches colliders on the player's visible formation ships and on every collider under
        /// that player's installation objects. The installation list comes from the rival or local
        /// battle status, depending on whose uin is passed.
        /// </summary>
        private void EnablePlayerOnSeaObjectsCollider(PlayerModel player, bool enable)
        {
            List<ShipFormationItem> formationItems = player.CurrentBattleFormation.ShipFormationList;
            foreach (ShipFormationItem item in formationItems)
            {
                ShipView view = Logic.RoomMgr.Instance.GetFleetView(player).GetBattleShipView(item.shipId);

                if (view != null && view.ShipGameObjectVisible)
                {
                    view.ShipComponent.EnableCollider(enable);
                }
            }

            BattleStatus battleStatus = BattleStatusMgr.Instance.LocalPlayerBattleStatus;
            if (player.Uin == RivalPlayer.Uin)
            {
                battleStatus = BattleStatusMgr.Instance.RivalPlayerBattleStatus;
            }
            Dictionary<string, SetInstallationObjectStatus> setInstallationObjectStatusDict = battleStatus.setInstallationObjectStatusDict;
            foreach (KeyValuePair<string, SetInstallationObjectStatus> setInstallationKVP in setInstallationObjectStatusDict)
            {
                SetInstallationObjectStatus setInstallationStatus = setInstallationKVP.Value;
                GameObject setInstallationGO = BattleSetInstallationObjectMgr.Instance.GetSetInstallationGameObject(setInstallationStatus.setInstallationObjectKey);
                if (setInstallationGO != null)
                {
                    Collider[] setInstallationColliders = setInstallationGO.GetComponentsInChildren<Collider>();
                    if (setInstallationColliders != null)
                    {
                        for (int i = 0; i < setInstallationColliders.Length; ++i)
                        {
                            Collider si = setInstallationColliders[i];
                            si.enabled = enable;
                        }
                    }
                }
            }
        }
        #endregion

        #region Camera Control

        /// <summary>
        /// All camera helpers go through Commander; this one tweens back to a saved look-at point
        /// over the standard 0.66 s.
        /// </summary>
        private void RestoreCameraLookAt(Vector3 lookAt)
        {
            Commander.Instance.TweenCameraToLookAt(lookAt, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
        }

        /// <summary>
        /// Coroutine form, so callers can wait for the camera to arrive.
        /// </summary>
        private IEnumerator TweenCameraToCastSkillOnChessboard(int uin, float time)
        {
            Commander.Instance.TweenCameraToLookAtChessboardCenter(uin, time);
            yield return new WaitForSeconds(time);
        }

        private void TweenCameraToLookAtChessboardCenter(int chessboardOwnerPlayerUin, float time)
        {
            Commander.Instance.TweenCameraToLookAtChessboardCenter(chessboardOwnerPlayerUin, time);
        }

        private void TweenCameraToLookAtChessboardCell(int uin, int col, int row, float tweenDuration)
        {
            Commander.Instance.TweenCameraToLookAtChessboardCell(uin, col, row, tweenDuration);
        }

        /// <summary>
        /// Turns to the board the skill targets (own board for self-cast skills), unless it is
        /// already in view.
        /// </summary>
        private void TweenCameraToCastSkill(StShipSkill skill)
        {
            if (skill == null)
            {
                return;
            }

            // check current camera is in range
            int chessboardOwnerPlayerUin = RivalPlayer.Uin;
            if (Skill.CastToSelf(skill.skillId))
            {
                chessboardOwnerPlayerUin = LocalPlayer.Uin;
            }
            if (Commander.Instance.CameraIsInRange(chessboardOwnerPlayerUin))
            {
                return;
            }

            StartCoroutine(TweenCameraToCastSkillOnChessboard(chessboardOwnerPlayerUin, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION));
        }

        /// <summary>
        /// Switches between the two boards. When both are in view the turn decides: the rival board
        /// in the local turn, the local board otherwise. When only one is in view it goes to the
        /// other. When neither is, it goes to the rival board.
        /// </summary>
        public void HandleDoubleTapToChangeCameraViewChessboard()
        {

            bool localCameraInRange = Commander.Instance.CameraIsInRange(LocalPlayer.Uin);
            bool rivalCameraInRange = Commander.Instance.CameraIsInRange(RivalPlayer.Uin);

            if (localCameraInRange && rivalCameraInRange)
            {  // both in range
                if (IsInTurn)
                {
                    TweenCameraToLookAtChessboardCenter(RivalPlayer.Uin, TURN_CHANGE_DURATION);
                }
                else
                {
                    TweenCameraToLookAtChessboardCenter(LocalPlayer.Uin, TURN_CHANGE_DURATION);
                }
            }
            else if (localCameraInRange)
            {
                TweenCameraToLookAtChessboardCenter(RivalPlayer.Uin, TURN_CHANGE_DURATION);
            }
            else if (rivalCameraInRange)
            {
                TweenCameraToLookAtChessboardCenter(LocalPlayer.Uin, TURN_CHANGE_DURATION);
            }
            // both not in range, default is to the chessboard which in turn
            else
            {
                TweenCameraToLookAtChessboardCenter(RivalPlayer.Uin, TURN_CHANGE_DURATION);
            }
        }
        #endregion

        #region Tuition
        void HandleTuitionStart()
        {
            if (GameStateMachine.Instance.InGuide)
            {
                TuitionBattleInterface tuitionBattleFast = (TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface);
                if (!(tuitionBattleFast is TuitionSplashBattle))
                {
                    tuitionBattleFast.StartTuition();
                }
            }
        }

        /// <summary>
        /// Lets the guide tuition decide whether its step advance waits until after the turn
        /// change.
        /// </summary>
        bool HandleTuitionMoveToNextAfterTurnChange()
        {
            if (GameStateMachine.Instance.InGuide)
            {
                TuitionBattleInterface tuitionBattleFast = (TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface);
                return tuitionBattleFast.MoveToNextAfterTurnChange();
            }
            return true;
        }


        void HandleTuitionMoveToNext()
        {
            if (GameStateMachine.Instance.InGuide)
            {
                TuitionBattleInterface tuitionBattleFast = (TuitionMgr.Instance.CurrentTuition as TuitionBattleInterface);
                tuitionBattleFast.MoveToNextStep();
            }
        }

        /// <summary>
        /// Marks a battle tuition done when the battle ends in guide mode.
        /// </summary>
        void HandleTuitionFinished()
        {
            if (GameStateMachine.Instance.InGuide &&
                TuitionMgr.Instance.CurrentTuition != null &&
                (TuitionMgr.Instance.CurrentTuition is TuitionBattleInterface))
            {
                TuitionMgr.Instance.CurrentTuition.Done();
            }
        }

        #endregion
        #region 聊天数据
        public void AddEnemyLifeBoatSetInstallationObject(string setInstallationObjectKey)
        {
            rivalPlayerInfo.AddSetInstallationShip(setInstallationObjectKey);
            rivalPlayerInfo.RefreshBattleShipListScrollView();
        }

        /// <summary>
        /// Rebuilds the skill grid only when BattleProcess reports that the new installation
        /// changed the skill list.
        /// </summary>
        public void HandleSkillStatusChangedOnSpawnSetInstallationObject(string setInstallationObjectKey)
        {
            if (BattleProcess.Instance.HandleSkillStatusChangedOnSpawnSetInstallationObject(setInstallationObjectKey))
            {
                InitActiveSkillItemsGrid();
                RefreshActiveSkillItemsStatus();
            }
        }
        #endregion

        #region Common UI handle function
        /// <summary>
        /// The mask is a full-screen object that is shown during the intro to block input and
        /// hidden when the panels slide in.
        /// </summary>
        public void DisableFullScreenEventMask()
        {
            LoggerSingleton<AppLogger>.Info("DisableFullScreenEventMask");
            fullScreenEventMask.gameObject.SetActive(false);
        }
        public void DismisSkillDescription()
        {
            UIShipSkill.Instance.Hide();
        }

        public void EnableFullScreenEventMask()
        {
            LoggerSingleton<AppLogger>.Info("EnableFullScreenEventMask");
            fullScreenEventMask.gameObject.SetActive(true);
        }

        public UIButton GetCastSkillButton()
        {
            return buttonCastSkill;
        }

        public UIEventTrigger GetSpellSkillButton()
        {
            return spellSkillButton.GetComponent<UIEventTrigger>();
        }

        /// <summary>
        /// Returns the first item whose holder is still alive and whose cost the current energy
        /// covers, or null.
        /// </summary>
        public UIActiveSkillItemControl GetFirstActiveSkillItem()
        {
            if (mActiveUISkillList != null && mActiveUISkillList.Count > 0)
            {
                for (int index = 0; index < mActiveUISkillList.Count; ++index)
                {
                    UIActiveSkillItemControl item = mActiveUISkillList[index];
                    if (item.Skill.holderHasBeenDestroyed == false && item.Skill.castCostEnergy <= BattleProcess.Instance.GetLocalPlayerCurrentEnergy())
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        public void HideFightingUI()
        {
            uiFighting.SetActive(false);
        }

        public void HideFireSureBtn()
        {
            fireGameObject.SetActive(false);
        }

        private void HideRivalInfo()
        {
            mRivalPlayerUIVisible = false;

            rivalPlayerInfo.gameObject.SetActive(false);
            labelTurn.gameObject.SetActive(false);
        }

        private void ShowRivalInfo()
        {
            rivalPlayerInfo.gameObject.SetActive(true);
            labelTurn.gameObject.SetActive(true);

            mRivalPlayerUIVisible = true;
        }

        /// <summary>
        /// DOTween From() animates from the offset position back to the resting one, so the rival
        /// panel slides down from 300 units above.
        /// </summary>
        public void TweenRivalInfoPanelMoveIn(TweenCallback onCompleted)
        {
            ShowRivalInfo();
            Vector3 oldPos = rivalPlayerInfoGroup.localPosition;
            rivalPlayerInfoGroup.DOLocalMove(new Vector3(oldPos.x, oldPos.y + RIVAL_INFO_PANEL_OFFSET_IN_Y, oldPos.z), TWEEN_UI_PANEL_DURATION).From().OnComplete(onCompleted);
        }

        public void PlayWarningMsg(string msg)
        {
            if (WarningText != null)
            {
                WarningText.Play(msg);
            }
        }

        /// <summary>
        /// Exit is allowed in playback and in normal battles, but not in guide battles.
        /// </summary>
        public bool CanExitBattle()
        {
            if (IsPlayBack)
            {
                return true;
            }

            if (!GameStateMachine.Instance.InGuide)
            {
                return true;
            }

            return false;
        }

        public void ShowFightingUI()
        {
            uiFighting.SetActive(true);
        }

        /// <summary>
        /// Fills the fire button with the skill's localized name and icon; the icon atlas is taken
        /// from the skillicons asset bundle each time. An unknown skill clears both.
        /// </summary>
        public void ShowFireSureBtn(int skillId)
        {
            int chessboardOwnerPlayerUin = RivalPlayer.Uin;
            if (Skill.CastToSelf(skillId))
            {
                chessboardOwnerPlayerUin = LocalPlayer.Uin;
            }
            SkillIndicator skillIndicator = IndicatorMgr.Instance.GetIndicator(chessboardOwnerPlayerUin, skillId);

            SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(skillId);
            if (skillProtype != null)
            {
                labelFireSkillName.text = MyLocalization.GetString(skillProtype._name);
                textureFireSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
                textureFireSkillIcon.spriteName = skillProtype._icon;
            }
            else
            {
                labelFireSkillName.text = String.Empty;
                textureFireSkillIcon.atlas = null;
                textureFireSkillIcon.spriteName = null;
            }

            fireGameObject.SetActive(true);
        }

        private void ShowLocalPlayerUI()
        {
            localPlayerInfo.gameObject.SetActive(true);
            spellSkillButton.Show();
            gridSkill.gameObject.SetActive(true);
        }

        /// <summary>
        /// The skill grid slides in from 300 units to the right and the spell group up from 300
        /// units below, both over 0.3 s. The local panel counts as visible when the grid tween
        /// ends, and the caller's callback runs when the spell group's tween ends.
        /// </summary>
        public void TweenActiveAndSpellSkillsPanelMoveIn(TweenCallback onTweenCompleted)
        {
            ShowFightingUI();
            ShowLocalPlayerUI();
            Vector3 oldSkillPanelLocalPos = gridSkill.transform.localPosition;
            gridSkill.transform.DOLocalMove(new Vector3(oldSkillPanelLocalPos.x + LOCAL_PLAYER_SKILLS_PANEL_OFFSET_IN_X, oldSkillPanelLocalPos.y, oldSkillPanelLocalPos.z), TWEEN_UI_PANEL_DURATION).From().OnComplete(OnLocalPlayerActiveSkillUIPanelTweenCompleted);
            Vector3 oldSpellSkillButtonLocalPos = spellSkillGroup.localPosition;
            spellSkillGroup.DOLocalMove(new Vector3(oldSpellSkillButtonLocalPos.x, oldSpellSkillButtonLocalPos.y + LOCAL_PLAYER_SPELL_SKILL_BUTTON_OFFSET_IN_Y, oldSkillPanelLocalPos.z), TWEEN_UI_PANEL_DURATION).From().OnComplete(onTweenCompleted);
        }

        private void OnLocalPlayerActiveSkillUIPanelTweenCompleted()
        {
            mLocalPlayerUIVisible = true;
        }

        /// <summary>
        /// Reloads skills from BattleProcess and rebuilds the UI, then plays the spell button's
        /// close animation if it has no casts left and is not closed yet.
        /// </summary>
        public void SyncAllSkillStatus()
        {
            BattleProcess.Instance.InitSkills();
            InitSkillUI();

            StShipSkill spellSkill = BattleProcess.Instance.SpellSkill;
            if (spellSkill != null && spellSkill.castTimesRemain < 1 && !spellSkillButton.IsClosed)
            {
                LoggerSingleton<AppLogger>.Info("Spell skill button PlayCloseAnimation in SyncAllSkillStatus");
                spellSkillButton.PlayCloseAnimation();
            }
        }

        public void SyncRivalPlayerInfo()
        {
            rivalPlayerInfo.SetData(RivalPlayer, BattleProcess.Instance.BattleType);
        }

        private void HightActiveSkillItem(UIActiveSkillItemControl activeSkillItem, bool highlight)
        {
            if (activeSkillItem == null)
            {
                return;
            }

            activeSkillItem.Highlight(highlight);
        }

        /// <summary>
        /// The popup anchors to the releasing ship, or to the installation object if that released
        /// the skill; the cast sound plays only for the ship case.
        /// </summary>
        private void ShowLocalPlayerActiveSkillPopup(CastingParams cp)
        {
            SkillProtype skillProtype = Skill.GetProtype(cp.skillId);
            string skillName = Skill.GetSkillName(cp.skillId);
            string iconName = skillProtype._icon;
            LoggerSingleton<AppLogger>.Debug(String.Format("Local Player PlayActiveSkillNameAnimation in UIBattleHud {0}", skillName));
            if (cp.skillReleaseByShipId != 0)
            {
                FleetView fleetView = Logic.RoomMgr.Instance.GetFleetView(LocalPlayer);
                ShipView releaseSkillShip = fleetView.GetBattleShipView(cp.skillReleaseByShipId);
                ShipComponent releaseSkillShipComponent = releaseSkillShip.ShipGameObject.GetComponent<ShipComponent>();
                if (releaseSkillShipComponent != null)
                {
                    UIPopShowPlayerActiveSkill.ShowLocalActiveSkill(skillName, iconName, releaseSkillShipComponent, Vector3.zero);
                    SoundManager.Instance.PlaySoundEffect("sfx_shipskill_cast_once");
                }
            }
            else if (!String.IsNullOrEmpty(cp.skillReleaseBySetInstallationObjectKey))
            {
                GameObject setInstallationGO = BattleSetInstallationObjectMgr.Instance.GetSetInstallationGameObject(cp.skillReleaseBySetInstallationObjectKey);
                if (setInstallationGO != null)
                {
                    SetInstallationComponent setInstallationComp = setInstallationGO.GetComponent<SetInstallationComponent>();
                    if (setInstallationComp != null)
                    {
                        UIPopShowPlayerActiveSkill.ShowLocalActiveSkill(skillName, iconName, setInstallationComp, Vector3.zero);
                    }
                }
            }
        }

        public void ShowCastingActiveSkillName(string skillName, bool showLocalPlayerCastingSkill)
        {
            castingActiveSkillName.ShowCastingSkillName(skillName, showLocalPlayerCastingSkill);
        }

        /// <summary>
        /// Plays one text per energy-charge skill, one frame apart. The shown energy rises by each
        /// charge and is capped at the limit. Example: 8 energy, limit 10, charge 3 shows 10.
        /// </summary>
        private IEnumerator PlayLocalPlayerEnergyChargeSkillTextAnimation(List<SkillChainInfo> localPlayerChargeEnergykillListInTurn)
        {
            if (localPlayerChargeEnergykillListInTurn != null && localPlayerChargeEnergykillListInTurn.Count > 0)
            {
                int localPlayerCurrentEnergyAmount = BattleProcess.Instance.GetLocalPlayerCurrentEnergy();
                int localPlayerEnergyLimit = BattleProcess.Instance.GetLocalPlayerEnergyLimit();
                foreach (SkillChainInfo chargeEnergySkillChainInfo in localPlayerChargeEnergykillListInTurn)
                {
                    string skillName = Skill.GetSkillName(chargeEnergySkillChainInfo.skillId);
                    int energyChargePoint = Skill.GetSkillEnergyChargePoints(chargeEnergySkillChainInfo.skillId);
                    String hintText = String.Format(MyLocalization.GetString("text_buff_skill_energy_charge_template"), energyChargePoint, skillName);
                    LoggerSingleton<AppLogger>.Info("PlayLocalPlayerEnergyChargeSkillTextAnimation Skill: {0}, HintText: {1}", chargeEnergySkillChainInfo.skillId, hintText);
                    localPlayerInfo.PlayEnergyChangeTextAnimation(hintText);

                    localPlayerCurrentEnergyAmount = Mathf.Min(localPlayerCurrentEnergyAmount + energyChargePoint, localPlayerEnergyLimit);
                    localPlayerInfo.SetCurrentEnergy(localPlayerCurrentEnergyAmount, true, false);

                    yield return null;
                }
            }
        }

        /// <summary>
        /// Moves the grid left by one cell width for every full line beyond the first. Example: 5
        /// skills with 4 per line gives (5 - 1) / 4 = 1, so x = cellWidth. It also refreshes the
        /// spell button and each item.
        /// </summary>
        private void RefreshActiveSkillItemsStatus()
        {
            List<StShipSkill> mActiveSkillList = BattleProcess.Instance.ActiveSkillList;
            int count = mActiveSkillList.Count;
            int lineNum = (count - 1) / gridSkill.maxPerLine;
            gridSkill.transform.localPosition = new Vector3(gridSkill.cellWidth * lineNum, 0, 0);
            RefreshSpellSkillButton();

            for (int i = 0; i < count; ++i)
            {
                UIActiveSkillItemControl activeSkillItem = mActiveUISkillList[i];
                activeSkillItem.Refresh();
            }
        }

        /// <summary>
        /// Playback shows only the exit button; live battles show only the settings button.
        /// </summary>
        private void RefreshButtonSettingDisplay()
        {
            int playerInTurnUin = BattleProcess.Instance.GetPlayerUinInTurn();

            if (IsPlayBack)
            {
                // show back to lobby button
                if (btnSeting.gameObject.activeSelf)
                {
                    btnSeting.gameObject.SetActive(false);
                }

                btnExitPlayback.gameObject.SetActive(true);
            }
            else
            {
                // show set button
                if (!btnSeting.gameObject.activeSelf)
                {
                    btnSeting.gameObject.SetActive(true);
                }

                btnExitPlayback.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Updates ship count and HP. The blood effect loops while HP is below 20% of the
        /// formation's fleet HP. Example: 150 of 1000 is 0.15, so it plays.
        /// </summary>
        private void RefreshBattleShipsBasicInfo()
        {
            localPlayerInfo.SetShipNum(BattleProcess.Instance.LocalPlayerBattleStatus.GetAliveShipsCount());
            localPlayerInfo.SetHP(BattleProcess.Instance.LocalPlayerBattleStatus.GetActiveShipsHP());
            if (BattleProcess.Instance.LocalPlayerBattleStatus.GetActiveShipsHP() * 1.0f / LocalPlayer.CurrentBattleFormation.FleetHP < 0.2f)
            {
                UIFullScreenEffect.Instance.PlayBloodEffectLooping();
            }
            else
            {
                UIFullScreenEffect.Instance.StopBloodEffect();
            }
        }

        private void RefreshSpellSkillButton()
        {
            if (BattleProcess.Instance.SpellSkill != null)
            {
                spellSkillButton.RefreshUI(IsInTurn);
            }
            else
            {
                spellSkillButton.Hide();
            }
        }

        /// <summary>
        /// Shows the holding ship's skill info; if the skill also names an installation with a
        /// known status, that info is shown too.
        /// </summary>
        private void ShowSkillDescription(UIWidget attachWidget, StShipSkill skill)
        {
            if (skill == null)
            {
                return;
            }
            if (LocalPlayer.FleetModel.GetBattleShipModel(skill.holdByShipId) != null)
            {
                UIShipSkill.Instance.ShowSkillInfo(LocalPlayer.FleetModel.GetBattleShipModel(skill.holdByShipId), skill, attachWidget, RelativePivot.TopLeft, new Vector3(-61f, 0, 0));
            }


            if (!String.IsNullOrEmpty(skill.holdBySetInstallation))
            {
                SetInstallationObjectStatus status = BattleProcess.Instance.LocalPlayerBattleStatus.GetSetInstallationStatus(skill.holdBySetInstallation);
                if (status != null)
                {
                    UIShipSkill.Instance.ShowSkillInfo(status, skill, attachWidget, RelativePivot.TopLeft);
                }
            }

        }


        /// <summary>
        /// Puts the HUD into Result: it stops the delayed game-over check, message processing, auto
        /// combat, the clock sound and the turn timer, and resets turn data. Local ships and
        /// installations get their colliders back.
        /// </summary>
        private void ClearUpOnBattleFinished()
        {
            BattleStep = BattleStep.Result;

            // If waiting for game over delayed during, stop it
            if (mHandleGameOverDelayedCoroutine != null)
            {
                mBeingWaitingForGameOver = false;
                StopCoroutine(mHandleGameOverDelayedCoroutine);
            }

            PauseProcessBattleMsg();
            StopCheckAutoCombatStatus();

            CancelPickUp();

            StopClockCountDownSFX();

            BattleProcess.Instance.ResetTurnData();

            if (TimeMgr.Instance != null)
            {
                TimeMgr.Instance.RemoveTimer(CountdownBattleTimeout);
            }

            // Enable drag and up after battle over
            EnablePlayerOnSeaObjectsCollider(LocalPlayer, true);
            DismisSkillDescription();
        }

        private void PopFriendBattleResult(CastingParams cp)
        {
            HideFightingUI();
            if (UIMessageBox.Instance != null && UIMessageBox.Instance.gameObject.activeInHierarchy)
            {
                UIMessageBox.Instance.OnButtonCloseClick();
            }

            UIMgr.Instance.Push("UIBattleSettlement", null, false, new object[] { UIBattleSettlementCtrl.BattleResultEnum.FriendWarResult, cp });
        }

        private void PopPVPBattleResult(CastingParams cp)
        {
            HideFightingUI();

            UIMgr.Instance.Push("UIBattleSettlement", null, false, new object[] { UIBattleSettlementCtrl.BattleResultEnum.PVPResult, cp });
        }

        /// <summary>
        /// Picks a finish hint by finish type and result. For a forced end the hint shows only when
        /// the local player did not cause it. The hint stays for the given time, then its tween is
        /// completed. The settings button is hidden, the PVP or friend settlement is pushed, the
        /// music fades and a win or lose sound plays.
        /// </summary>
        private IEnumerator PopBattleResult(CastingParams cp, float battleFinishHintTextShowDuration)
        {
            Color topColor = new Color(252.0f / 255.0f, 252.0f / 255.0f, 252.0f / 255.0f);
            Color bottomColor = new Color(184.0f / 255.0f, 184.0f / 255.0f, 184.0f / 255.0f);
            Color effectShadowColor = new Color(0 / 255.0f, 4.0f / 255.0f, 63.0f / 255.0f);
            Color effectOutline2Color = new Color(42.0f / 255.0f, 50.0f / 255.0f, 68.0f / 255.0f);

            float ledFadeInAndMoveDuration = 1.0f;
            float ledKeepingDuration = 1f;
            float ledFadeOutDuration = 0.5f;
            UILed battleFinishHintTextLed = null;
            // Each hint fades in over 1 s, holds 1 s and fades out over 0.5 s. Each branch first
            // closes the settings dialog.
            if (cp.battleFinishType == (int)BattleFinishType.GameOverByNone)
            {
                // fight result UI setting btn remove
                CloseBattlehudSetUI();
                // show text and pop battle result UI
                battleFinishHintTextLed = UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_battleover_des"), Vector3.zero, Color.white, false, 90, UILabel.Effect.Outline,
                                                                                                        ledFadeInAndMoveDuration, ledKeepingDuration, ledFadeOutDuration, 0);
            }
            else if (cp.battleFinishType == (int)BattleFinishType.GameOverByRound)
            {
                // fight result UI setting btn remove
                CloseBattlehudSetUI();

                // get is win
                int battleRoundCountRemain = BattleProcess.Instance.GetCurrentBattleRound();
                int battleRoundCountLimit = BattleProcess.Instance.GetBattleRoundCountLimit();
                if (cp.battleResult != (int)BattleResultSide.BattleResultWin)
                {
                    battleFinishHintTextLed = UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_roundshasrunoutdefeat_des"), Vector3.zero, Color.white, false, 90, UILabel.Effect.Outline,
                                                                                                           ledFadeInAndMoveDuration, ledKeepingDuration, ledFadeOutDuration, 0);
                }
                else
                {
                    battleFinishHintTextLed = UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_roundshasrunoutwin_des"), Vector3.zero, Color.white, false, 90, UILabel.Effect.Outline,
                                                                                                           ledFadeInAndMoveDuration, ledKeepingDuration, ledFadeOutDuration, 0);
                }
            }
            else if (cp.battleFinishType == (int)BattleFinishType.GameOverByFunction)
            {
                // fight result UI setting btn remove
                CloseBattlehudSetUI();

                // check is win
                if (BattleProcess.Instance.LocalPlayerUin == cp.battleFinishUin)
                {
                    battleFinishHintTextLed = UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_yourself_down_des"), Vector3.zero, Color.white, false, 90, UILabel.Effect.Outline,
                                                                                                           ledFadeInAndMoveDuration, ledKeepingDuration, ledFadeOutDuration, 0);
                }
                else
                {
                    battleFinishHintTextLed = UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_youropponetdownyouwin_des"), Vector3.zero, Color.white, false, 90, UILabel.Effect.Outline,
                                                                                                           ledFadeInAndMoveDuration, ledKeepingDuration, ledFadeOutDuration, 0);
                }
            }
            else if (cp.battleFinishType == (int)BattleFinishType.GameOverByForceOver)
            {
                // fight result UI setting btn remove
                CloseBattlehudSetUI();

                // check is win
                if (cp.battleFinishUin != LocalPlayer.Uin)
                {
                    battleFinishHintTextLed = UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_youropponentyouwin_des"), Vector3.zero, Color.white, false, 90, UILabel.Effect.Outline,
                                                                                                            ledFadeInAndMoveDuration, ledKeepingDuration, ledFadeOutDuration, 0);
                }
            }

            if (battleFinishHintTextLed != null)
            {
                battleFinishHintTextLed.SetLabelStyle(topColor, bottomColor, effectShadowColor, effectOutline2Color);
            }
            yield return new WaitForSeconds(battleFinishHintTextShowDuration);

            if (battleFinishHintTextLed != null)
            {
                battleFinishHintTextLed.CompleteTweenAnimation();
            }

            btnSeting.gameObject.SetActive(false);
            CancelPickUp();
            if (BattleProcess.Instance.BattleType == BattleType.PVP)
            {
                PopPVPBattleResult(cp);
            }
            else if (BattleProcess.Instance.BattleType == BattleType.Friend)
            {
                PopFriendBattleResult(cp);
            }

            SoundManager.Instance.StopBGM(1f);
            if (cp.battleResult == (int)BattleResultSide.BattleResultWin)
            {
                SoundManager.Instance.PlaySoundEffect("sfx_win_once");
            }
            else
            {
                SoundManager.Instance.PlaySoundEffect("sfx_lose_once");
            }
        }
        /// <summary>
        /// Closes the settings dialog if open, so it cannot overlap the surrender box or the
        /// result.
        /// </summary>
        void CloseBattlehudSetUI()//打开结算UI后关闭设置界面
        {
            UIDialogManager.Instance.CloseDialog("UIBattleHudSet");
        }
        #endregion

        #region Auto combat

        /// <summary>
        /// Every write stamps the time, and this is what idle detection measures from. Setting true
        /// also leaves auto combat.
        /// </summary>
        public bool HasAnyOperation
        {
            set
            {
                mHasAnyOperation = value;
                mLastOperationTime = TimeUtils.GetTimeStamp();
                if (mHasAnyOperation)
                {
                    mInAutoCombat = false;
                }
            }
            get
            {
                return mHasAnyOperation;
            }
        }

        public bool InAutoCombat
        {
            get
            {
                return mInAutoCombat;
            }
        }

        /// <summary>
        /// Restarts the watcher from a clean state; it is started when the entry camera zoom ends.
        /// </summary>
        public void StartCheckAutoCombatStatus()
        {
            StopCheckAutoCombatStatus();
            mCheckAutoCombatCoroutine = StartCoroutine(CheckAutoCombatStatus());
        }

        public void StopCheckAutoCombatStatus()
        {
            if (mCheckAutoCombatCoroutine != null)
            {
                StopCoroutine(mCheckAutoCombatCoroutine);
                mCheckAutoCombatCoroutine = null;
            }

            HasAnyOperation = false;
            mInAutoCombat = false;

            StopAutoCombat();
            HideAutoCombatUI();
        }

        /// <summary>
        /// Checks once per frame. It does nothing in playback or guide mode and cancels auto combat
        /// when disconnected. On entering the local turn it resets the idle timer and restarts auto
        /// attacks if auto combat is on; on leaving it stops them. Without a turn change it enters
        /// auto combat once the time since the last operation exceeds 60.
        /// </summary>
        IEnumerator CheckAutoCombatStatus()
        {
            while (true)
            {
                if (IsPlayBack || GameStateMachine.Instance.InGuide)
                {
                    // do nothing
                }
                else if (!NetonClient.Instance.IsConnected)
                {
                    CancelAutoCombatManually();
                }
                else if (IsInTurn != mIsInTurnForAutoCombat)
                {
                    mIsInTurnForAutoCombat = IsInTurn;

                    // turn changed
                    if (mIsInTurnForAutoCombat)
                    {
                        ResetAutoCombatOperationState();

                        // reset auto combat if in auto combat
                        if (mInAutoCombat)
                        {
                            StartAutoCombat();

                        }
                    }
                    else
                    {
                        StopAutoCombat();
                    }
                }
                    // no any operation
                else if (mIsInTurnForAutoCombat && !mInAutoCombat)
                {
                    // The difference uses TimeUtils.GetTimeStamp values, so the 60 is in that
                    // function's units.
                    long timePast = TimeUtils.GetTimeStamp() - mLastOperationTime;
                    if (timePast > 60)
                    {
                        mInAutoCombat = true;

                        CancelSkill(true);
                        ShowAutoCombatUI();
                        StartAutoCombat();
                    }
                }

                yield return null;
            }
        }

        private void ResetAutoCombatOperationState()
        {
            HasAnyOperation = false;
        }

        public void ShowAutoCombatUI()
        {
            autoFight.SetActive(true);
        }

        public void HideAutoCombatUI()
        {
            autoFight.SetActive(false);
        }


        /// <summary>
        /// Only one attack coroutine runs; the first attack comes after a 5 s delay.
        /// </summary>
        private void StartAutoCombat()
        {
            StopAutoCombat();
            mAutoCombatCoroutine = StartCoroutine(AutoCombat(5f));
        }

        private void StopAutoCombat()
        {
            if (mAutoCombatCoroutine != null)
            {
                StopCoroutine(mAutoCombatCoroutine);
                mAutoCombatCoroutine = null;
            }
        }

        /// <summary>
        /// While it is the local turn, auto combat is on and the battle goes on, it picks a random
        /// rival cell, shows the default indicator there for 0.1 s and commands a normal attack,
        /// then waits 1 s. While results are playing it checks each frame. When disconnected it
        /// skips the attack but still waits 1 s. It exits when any condition fails.
        /// </summary>
        IEnumerator AutoCombat(float delay)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            ChessBoard chessBoard = Playground.Instance.GetChessboard(RivalPlayer.Uin);
            while (true)
            {
                if (IsInTurn && mInAutoCombat && !BattleHasFinished)
                {
                    if (CanProcessBattleMsg)
                    {
                        if (NetonClient.Instance.IsConnected)
                        {
                            ChessboardCell cell = chessBoard.RandomACellToHit();
                            GridUnit unit = cell.cellGO.GetComponent<GridUnit>();
                            SkillCastCenterGridUnit = unit;

                            Commander.Instance.ShowNormalAttackSkillIndictorAtGrid(unit);

                            yield return new WaitForSeconds(0.1f);

                            Commander.Instance.CommandNormalAttack();
                        }

                        yield return new WaitForSeconds(1f);
                    }
                    else
                    {
                        yield return null;
                    }
                }
                else
                {
                    break;
                }
            }

            mAutoCombatCoroutine = null;
        }
        #endregion
        #region Hit Effect
        /// <summary>
        /// Explodes each cell the ship held, then, for a rival ship, plays the medal effect after a
        /// further 0.1 s per cell. Example: a 4-cell ship waits 0.4 s of explosions and then 0.4 s
        /// more.
        /// </summary>
        private IEnumerator PlayShipTakenCellsExplosionAnimation(int uin, int shipId)
        {
            List<CellInChessBoardIndex> shipTakenCellIndexList = null;
            PlayerModel player = BattleProcess.Instance.GetPlayer(uin);
            ShipView shipView = null;
            if (player != null)
            {
                ShipFormationItem shipFormationItem = player.CurrentBattleFormation.GetShipFormation(shipId);
                shipTakenCellIndexList = shipFormationItem.positionList;
                shipView = Logic.RoomMgr.Instance.GetFleetView(player).GetBattleShipView(shipId);

                yield return StartCoroutine(PlayShipTakenCellsExplosionAnimation(uin, shipTakenCellIndexList));

                if (shipView != null && LocalPlayer.Uin != uin)
                {
                    StartCoroutine(PlayHonourAnimation(shipTakenCellIndexList.Count * 0.1f, shipView));
                }
            }
        }

        /// <summary>
        /// The medal effect is parented to the ship's selection01 child at zero offset.
        /// </summary>
        private IEnumerator PlayHonourAnimation(float time, ShipView shipView)
        {
            yield return new WaitForSeconds(time);
            SoundManager.Instance.PlaySoundEffect("sfx_collect_medal_once");
            Transform fxTransform = VO<BattleFXSpawnPool>.It.SpawnFX("eff_huizhang");
            fxTransform.parent = shipView.ShipGameObject.transform.Find("selection01");
            fxTransform.localPosition = Vector3.zero;
        }


        /// <summary>
        /// Chooses the board to watch: the target's, or the caster's for self-cast or
        /// round-switching triggers. Returns false without moving when it is already in view.
        /// Otherwise it centres on the average set-installation cells, or hit cells, or the board
        /// centre when there are none.
        /// </summary>
        private bool TweenCameraToPlayTriggeredSkillFX(CastingParams cp, SkillChainInfo skillInfo)
        {
            int chessboardOwnerPlayerUin = skillInfo.targetPlayerUin;
            if (Skill.CastToSelf(skillInfo.skillId) || Skill.TriggerSkillSwitchRound(skillInfo.skillId))
            {
                chessboardOwnerPlayerUin = skillInfo.casterPlayerUin;
            }

            if (Commander.Instance.CameraIsInRange(chessboardOwnerPlayerUin))
            {
                LoggerSingleton<AppLogger>.Info("Do not need to tween camera to play trigger skill: {0} FX, target player {1}'s chessboard is in camera range",
                                       Skill.GetSkillName(skillInfo.skillId), chessboardOwnerPlayerUin);
                return false;
            }

            // save the camera lookat
            Vector3 lookAtToLookBack = UnityEngine.Camera.main.GetComponent<MainCamera>().CameraParams._lookAt;

            // tween to the target player's chessboard center and play fx
            List<GridPos> cellsToLook = skillInfo.hitTargetGridList;
            if (skillInfo.setInstallationGridList.Count > 0)
            {
                cellsToLook = skillInfo.setInstallationGridList;
            }
            if (cellsToLook.Count > 0)
            {
                // Integer average. Example: cells (1,2) and (4,3) give (5/2, 5/2) = (2,2).
                int avgCol = 0;
                int avgRow = 0;
                for (int i = 0; i < cellsToLook.Count; ++i)
                {
                    avgCol += cellsToLook[i].colIndexInChessboard;
                    avgRow += cellsToLook[i].rowIndexInChessboard;
                }
                avgCol /= cellsToLook.Count;
                avgRow /= cellsToLook.Count;
                TweenCameraToLookAtChessboardCell(chessboardOwnerPlayerUin, avgCol, avgRow, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                lookAtToLookBack = Playground.Instance.GetCellWorldPosition(chessboardOwnerPlayerUin, avgCol, avgRow);
            }
            else
            {
                TweenCameraToLookAtChessboardCenter(chessboardOwnerPlayerUin, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                lookAtToLookBack = Playground.Instance.GetChessboardCenterWorldPosition(chessboardOwnerPlayerUin);
            }

            LoggerSingleton<AppLogger>.Info("TweenCameraLookAt to {0} to play trigger skill: {1} FX", lookAtToLookBack, Skill.GetSkillName(skillInfo.skillId));
            return true;
        }

        public void PlayShipDestroyedSFX(int shipOwnerPlayerUin, int shipid)
        {
            if (shipOwnerPlayerUin == LocalPlayer.Uin)
            {
                SoundManager.Instance.PlaySoundEffect("vo_audience_boo_once");
            }
            else
            {
                SoundManager.Instance.PlaySoundEffect("vo_audience_cheer_once");
            }
        }

        /// <summary>
        /// Sorts the list in place with SortCellIndexCompare and plays one explosion every 0.1 s.
        /// </summary>
        private IEnumerator PlayShipTakenCellsExplosionAnimation(int uin, List<CellInChessBoardIndex> cellIndexList)
        {
            cellIndexList.Sort(SortCellIndexCompare);
            foreach (CellInChessBoardIndex cellIndex in cellIndexList)
            {
                Playground.Instance.PlaySkillFX(uin, cellIndex.col, cellIndex.row, "ship_explosion_once");
                yield return new WaitForSeconds(0.1f);
            }
        }

        private void PlayClockCountDownSFX()
        {            
            LoggerSingleton<AppLogger>.Info("PlayClockCountDownSFX: {0}", "sfx_countdown_loop");
            SoundManager.Instance.PlaySoundEffect("sfx_countdown_loop");
        }

        private void StopClockCountDownSFX()
        {
            SoundManager.Instance.StopSoundEffect("sfx_countdown_loop");
        }
        #endregion


        #region Control

        /// <summary>
        /// Ignored during playback or while results play, and warns outside the local turn.
        /// Clicking the selected skill again does nothing; any other selection is fully cancelled
        /// first. If CanCastSkill passes, the skill becomes current, the camera frames the target
        /// board or the found installation cell, and the item is highlighted with the indicator
        /// shown.
        /// </summary>
        public void OnActiveSkillItemClick(UIActiveSkillItemControl activeSkillItem)//onClick
        {
            if (!CanProcessBattleMsg || IsPlayBack)
            {

                return;
            }

            if (!IsInTurn)
            {
                PlayWarningMsg(Warning_Msg_Enermy_Turn);
                return;
            }

            if (activeSkillItem != null)
            {
                if (activeSkillItem.Skill != null)
                {
                    StShipSkill skill = activeSkillItem.Skill;
                    if (skill == BattleProcess.Instance.currentTurnCastSkill)
                    {
                        return;
                    }

                    if (BattleProcess.Instance.currentTurnCastSkill != null)
                    {
                        CancelSkill(true);
                    }

                    ChessboardCell castOnCell;
                    if (CanCastSkill(skill, out castOnCell))
                    {
                        BattleProcess.Instance.currentTurnCastSkill = skill;
                        // tween camera to show the skill cast result
                        if (castOnCell == null)
                        {
                            TweenCameraToCastSkill(skill);
                        }
                        // setInstallation skill
                        else
                        {
                            int col = castOnCell.cellInChessBoardIndex.col;
                            int row = castOnCell.cellInChessBoardIndex.row;
                            TweenCameraToLookAtChessboardCell(castOnCell.ownerPlayerUin, col, row, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                        }

                        HightActiveSkillItem(activeSkillItem, true);
                        HandleIndicatorSkill(skill);
                    }
                }
            }
        }

        public void OnActiveSkillItemPress(UIActiveSkillItemControl activeSkillItem)
        {
            ShowSkillDescription(activeSkillItem.GetComponent<UIWidget>(), activeSkillItem.Skill);
        }

        public void OnActiveSkillItemRelease(UIActiveSkillItemControl activeSkillItem)
        {
            DismisSkillDescription();
        }

        /// <summary>
        /// Does nothing once the battle has finished, apart from closing the skill description.
        /// </summary>
        public void OnBattlehudSetButtonClick()//onclick
        {
            DismisSkillDescription();
            if (BattleHasFinished)
            {
                return;
            }

            UIDialogManager.Instance.OpenDialog("UIBattleHudSet");
        }

        public void OnButtonCancelAutoCombatClick()
        {
            CancelAutoCombatManually();
        }

        /// <summary>
        /// Leaves auto combat, restamps the idle time, stops the attack coroutine and hides the
        /// badge. The watcher keeps running and may turn it on again after further idle time.
        /// </summary>
        public void CancelAutoCombatManually()
        {
            DismisSkillDescription();

            mInAutoCombat = false;
            ResetAutoCombatOperationState();
            StopAutoCombat();

            HideAutoCombatUI();
        }

        /// <summary>
        /// Without cancelAllSteps a marker skill only removes its last marker.
        /// </summary>
        public void OnButtonCancelCastSkillClick()//onclick
        {
            CancelSkill();
        }

        public void OnButtonSpellSkillLongPress()
        {
            UIShipSkill.Instance.ShowSpellSkillInfo(BattleProcess.Instance.SpellSkill.SkillProtype, spellSkillButton.GetComponent<UIWidget>(), RelativePivot.Left);
        }

        /// <summary>
        /// Same guards and selection flow as OnActiveSkillItemClick, applied to the spell skill,
        /// but no skill item is highlighted.
        /// </summary>
        public void OnButtonSpellSkillClick()
        {
            if (!CanProcessBattleMsg || IsPlayBack)
            {
                return;
            }

            if (!IsInTurn)
            {
                PlayWarningMsg(Warning_Msg_Enermy_Turn);
                return;
            }

            StShipSkill skill = BattleProcess.Instance.SpellSkill;
            if (skill == null)
            {
                return;
            }
            if (skill == BattleProcess.Instance.currentTurnCastSkill)
            {
                return;
            }
            if (BattleProcess.Instance.currentTurnCastSkill != null)
            {
                CancelSkill(true);
            }

            ChessboardCell castOnCell;
            if (CanCastSkill(skill, out castOnCell))
            {
                BattleProcess.Instance.currentTurnCastSkill = skill;
                // tween camera to show the skill cast result
                if (castOnCell == null)
                {
                    TweenCameraToCastSkill(skill);
                }
                // setInstallation skill
                else
                {
                    int col = castOnCell.cellInChessBoardIndex.col;
                    int row = castOnCell.cellInChessBoardIndex.row;
                    TweenCameraToLookAtChessboardCell(castOnCell.ownerPlayerUin, col, row, TWEEN_CAMERA_TO_VIEW_TARGET_DURATION);
                }


                DisableAllOnSeaObjectsColliderBeforeCastSkill(skill.skillId); // 在放技能的时候，禁用所有的舰船碰撞盒
                InitSkillIndicator(skill.skillId);
                ShowFireSureBtn(skill.skillId);                
            }
        }

        public void OnButtonSpellSkillRelease()
        {
            DismisSkillDescription();
        }


        public void OnButtonFireCastSkillClick()
        {
            CastSkill();
        }

        public void OnDragBattleShip()
        {
            if (UIShipSkill.Instance.gameObject.activeSelf)
            {
                CancelPickUp();
            }
        }

        /// <summary>
        /// Playback leaves straight to the lobby. A live battle asks for confirmation first, and
        /// surrenders only if still Battling when confirmed.
        /// </summary>
        public void ReallyExitBattle()
        {
            if (IsPlayBack)
            {
                StopAllCoroutines();

                LobbyState state = new LobbyState(1);
                UIBattleTransition.Instance.BackToHometown(state);
            }
            else
            {
                // hide set button first
                CloseBattlehudSetUI();

                UIMessageBox.Instance.Show(UIMessageBox.Title_Surrender, UIMessageBox.Desc_Surrender, UIMessageBox.Btn_Sure, () =>
                {
                    // Surrendering blocks a second request. The response or timeout handler sets
                    // the step back to Battling unless a result arrives.
                    if (BattleStep == BattleStep.Battling)
                    {
                        BattleStep = BattleStep.Surrendering;

                        // Clear the skill indictor and re init the menu
                        CancelSkill(true);

                        Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
                        payload.Add("src", LocalPlayer.Uin);
                        payload.Add("rival", RivalPlayer.Uin);
                        payload.Add("battle_id", BattleProcess.Instance.GetBattleId());

                        NetonMsgBattleSurrender msg = new NetonMsgBattleSurrender(payload);
                        NetonUtils.SendNetonMsg(msg, OnBattleSurrenderResponse, 10f,
                            OnBattleSurrenderTimeout);
                    }
                });
            }
        }

        public void OnPlayerInfoPKClick()
        {
            if (playerInfoPK.gameObject.activeSelf)
            {
                playerInfoPK.gameObject.SetActive(false);
                return;
            }

            playerInfoPK.gameObject.SetActive(true);
            playerInfoPK.Refresh();
        }

        /// <summary>
        /// Tapping toggles the chat panel. It opens only when more than 1 GetTimeStamp unit has
        /// passed since the last send.
        /// </summary>
        public void OnButtonChatClick()
        {
            if (chatInBattleMgr.tranformChatContent.gameObject.activeSelf)
            {
                chatInBattleMgr.tranformChatContent.gameObject.SetActive(false);
                return;
            }
            if (TimeUtils.GetTimeStamp() - chatInBattleMgr.lastSendTime > 1)
                chatInBattleMgr.tranformChatContent.gameObject.SetActive(true);
        }

        /// <summary>
        /// The rival bubble is hidden before the new message is set, so a showing bubble restarts
        /// with the new text.
        /// </summary>
        void HandleChatDataInBattle(ChatInBattleData chatData)
        {
            if (talkActive)
            {
                if (chatInBattleMgr.rivalChatContent.activeSelf)
                {
                    chatInBattleMgr.rivalChatContent.SetActive(false);
                }
                chatInBattleMgr.EnableRivalChatContent(chatData);

            }

        }
        #endregion
        /// <summary>
        /// Restarts the check if one is running, so only one delayed game-over wait exists.
        /// </summary>
        public void HandleGameOverDelayed()
        {
            if (mHandleGameOverDelayedCoroutine != null)
            {
                LoggerSingleton<AppLogger>.Info("StopCoroutine(mHandleGameOverDelayedCoroutine)!!!!");
                mBeingWaitingForGameOver = false;
                StopCoroutine(mHandleGameOverDelayedCoroutine);
            }

            mHandleGameOverDelayedCoroutine = StartCoroutine(HandleGameOverDelayedCoroutine(GAME_OVER_HANDLE_DELAY_DURATION));
        }

        /// <summary>
        /// If no result push has moved the step to Result within 5 s, it clears cast state, sets
        /// Result and shows an alert whose OK pushes the lobby state. The waiting flag is cleared
        /// on both outcomes.
        /// </summary>
        private IEnumerator HandleGameOverDelayedCoroutine(float delay)
        {
            mBeingWaitingForGameOver = true;
            LoggerSingleton<AppLogger>.Info("HandleGameOverDelayedCoroutine!!!!!");
            yield return new WaitForSeconds(delay);

            if (BattleStep != BattleStep.Result)
            {
                HandleCastSkillFailed();
                SetBattleStep(BattleStep.Result);

                UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Alert, MyLocalization.GetString("text_battle_has_finished_hint_in_battle"), UIMessageBox.Btn_Sure, () =>
                {
                    LobbyState state = new LobbyState(1);
                    GameStateMachine.Instance.Push(state);
                });
            }
            else
            {
                LoggerSingleton<AppLogger>.Info("有新的战斗结果推送过来了，并且已经处理了！!!!!!");
            }

            mBeingWaitingForGameOver = false;
        }
    }
}
