/*
 * Runs the fleet lineup screen. It draws the selected battle formation as a chessboard of cells
 * with the local fleet's ships placed on it, sums the formation's ship stats and skill effects
 * into labels, and lets the player switch formations or enter an edit mode to drag and rotate
 * ships. OnOpenNode subscribes to player events, picks the formation, fills the labels, builds the
 * board and places the camera, and OnCloseNode undoes this. Moving between normal and edit mode
 * rotates the main camera; a blocking collider stays active until the rotation's completion
 * callback swaps panels and sets mLineUpMode. mCurrentSelectedBattleFormation is the shared state,
 * and GenerateChessboard with RefreshFleetInfo is called after each change to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Tuition;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Structs;
using MELVITIA.Neton;

namespace Telnenex.SailCraft.Game.UI {
    public class UIFleet : UINode {
        /// <summary>
        /// Singleton handle, set in Awake and cleared in OnDestroy, so Instance is null before the
        /// node awakes and after it is destroyed; OnDragStatusHasShipPickUp reads the rotate button
        /// through it.
        /// </summary>
        private static UIFleet mInstance;
        public static UIFleet Instance {
            get {
                return mInstance;
            }
        }
        
        public enum FleetLineUpMode {
            None,
            NormalMode,
            EditMode,
        }
        #region UI Controls
        public Transform contentRightTransform;
        public Transform contentLineUpTransform;
        public Transform boxColliderTransform;
        public UIButton rotateButton;
        public UIButton editModeAutoLayoutButton;
        public UILabel labelBattleFormationTakeHP;
        public UILabel labelBattleFormationTakeSeaArea;
        public UILabel labelBattleFormationTakeLuckValue;
        public UISprite spriteHP;
        public UISprite spriteSeaArea;
        public UISprite spriteLuck;
        public UIWidget widgetSpellSkill;
        public UISprite spriteActiveSpellSkillIcon;
        public UISprite spriteSpellSkillNotice;
        public UILabel labelActiveSpellSkillName;
        public UIGrid battleShipActiveSkillGrid;
        public UISprite spriteChangeBattleShipButton;
        public GameObject activeSkillItem;
        public UIGrid grideMyBattleShip;
        public UILabel labelEnergyRestore;
        public UILabel labelBattleFormationEnergy;
        public UISlider sliderEnergy;
        public UILabel labelHintLongPressToChangeFormation;
        public UISprite spriteCloseBtn;
        public UIFleetTitleLineupItemsMgr lineupItemsMgr;
        #endregion

        private ShipModels.FleetModel mFleet;
        private List<ShipShapeCellControl> mShipShapeCellControlList = new List<ShipShapeCellControl>();
        public FleetLineUpMode CurrentFleetLineUpMode {
            get {
                return mLineUpMode;
            }
        }
        public ShipModels.FleetModel Fleet {
            get {
                return mFleet;
            }
        }
        public ChessBoard Chessboard {
            get {
                return mChessboard;
            }
        }
        private ShipModels.PlayerModel LocalPlayer {
            get {
                return ShareData.Instance.LocalPlayer;
            }
        }
        private Ships.FleetView LocalFleetView {
            get {
                return ShareData.Instance.LocalFleetView;
            }
        }
        /// <summary>
        /// Per-player PlayerPrefs key, so each account on the device keeps its own flag; for a
        /// player whose Uin is 42 the key reads key_has_changed_battle_formation_42.
        /// </summary>
        private string PlayerHasChangedFormationPrefsKey {
            get {
                return string.Format("{0}_{1}","key_has_changed_battle_formation",LocalPlayer.Uin);
            }
        }

        private bool mNeedConstrainFleetItemsToPanel = true;
        /// <summary>
        /// When true, the next OnOpenNode copies the player's current formation into
        /// mCurrentSelectedBattleFormation; it is set back to true whenever the node closes through
        /// OnCloseButtonClick or a successful lineup change, so a reopened screen starts from the
        /// player's live formation instead of the last browsed one.
        /// </summary>
        private bool mNeedInitCurrentSelectedFormationOnOpenNode = true;
        private Material mShipSeaAreaCellMat;
        private Transform mChessboardDummyPoint;
        private GameObject mChessboardGameObject;        
        private ChessBoard mChessboard;               
        private Ships.ShipView mSelectBattleShipView;
        /// <summary>
        /// Rebuilt on every RefreshFleetInfo; holds only each ship's first two skill slots, sorted,
        /// and drives the skill icon grid one child per entry.
        /// </summary>
        private List<StShipSkill> mBattleShipActiveSkillList = new List<StShipSkill>();
        /// <summary>
        /// Formation shown and edited on screen; it can differ from
        /// LocalPlayer.CurrentBattleFormation until a change_in_formation_lineup request succeeds
        /// on close.
        /// </summary>
        private BattleFormation mCurrentSelectedBattleFormation;
        // 进入编辑状态前阵型
        private BattleFormation mBattleFormationBackupBeforeEnterEditMode;
        private int mUpdateFrameCount;
        public BattleFormation CurrentSelectedBattleFormation {
            get {
                return mCurrentSelectedBattleFormation;
            }
        }
        public UIWidget panelRealWidget;
        public UIWidget cameraAdjustViewPort;
        public UIWidget lineupCameraAdjustViewPort;
        // 升级后FrameCount
        private int mOnBattleShipUpgradeFrameCount;
        /// <summary>
        /// Starts at the enum default None until OnOpenNode sets NormalMode; EditMode is entered
        /// only from DisplayEditModeUI, after the camera rotation completes.
        /// </summary>
        private FleetLineUpMode mLineUpMode;         
        /// <summary>
        /// Energy popup text, rebuilt in RefreshFleetInfo from the same energy and capacity numbers
        /// shown on the label, and read by OnButtonEnergyClick.
        /// </summary>
        private string energyDes = string.Empty;
        
        #region regist/unregist listener
        /// <summary>
        /// Registers the battle ship upgrade event.
        /// </summary>
        private void RegisterBattleShipUpgradeEvent() {
            // Removing before adding keeps exactly one subscription even if OnOpenNode runs twice
            // without a close, because removing a handler that is not attached does nothing in C#;
            // the other Register methods follow the same pattern.
            LocalPlayer.OnBattleShipUpgrade -= OnBattleShipUpgrade;
            LocalPlayer.OnBattleShipUpgrade += OnBattleShipUpgrade;
        }

        /// <summary>
        /// Unregisters the battle ship upgrade event.
        /// </summary>
        private void UnRegisterBattleShipUpgradeEvent() {
            LocalPlayer.OnBattleShipUpgrade -= OnBattleShipUpgrade;
        }

        /// <summary>
        /// Registers the player level up event.
        /// </summary>
        private void RegisterPlayerLevelUpEvent() {
            LocalPlayer.OnPlayerLevelUp -= OnPlayerLevelUp;
            LocalPlayer.OnPlayerLevelUp += OnPlayerLevelUp;
        }

        /// <summary>
        /// Unregisters the player level up event.
        /// </summary>
        private void UnRegisterPlayerLevelUpEvent() {
            LocalPlayer.OnPlayerLevelUp -= OnPlayerLevelUp;
        }

        /// <summary>
        /// Registers the battle formation changed event.
        /// </summary>
        private void RegisterBattleFormationChangedEvent() {
            LocalPlayer.OnBattleFormationChanged -= OnBattleFormationChanged;
            LocalPlayer.OnBattleFormationChanged += OnBattleFormationChanged;
        }

        /// <summary>
        /// Unregisters the battle formation changed event.
        /// </summary>
        private void UnRegisterBattleFormationChangedEvent() {
            LocalPlayer.OnBattleFormationChanged -= OnBattleFormationChanged;
        }

        private void RegisterSpellSkillChangeEvent() {
            LocalPlayer.SpellSkill.OnSpellSkillChanged -= RefreshSpellSkill;
            LocalPlayer.SpellSkill.OnSpellSkillChanged += RefreshSpellSkill;
        }

        private void UnRegisterSpellSkillChangeEvent() {
            LocalPlayer.SpellSkill.OnSpellSkillChanged -= RefreshSpellSkill;
        }
        #endregion

        // Use this for initialization
        void Awake() {
            // Sets the singleton before any other callback can use it.
            mInstance = this;

            // The cell material is loaded once here; if the bundle is missing, mShipSeaAreaCellMat
            // stays null and that null is what GenerateChessboard hands to PlaceAllCells.
            var battleBundle = AssetBundleMgr.Instance.GetAssetBundle("battledefault.assetbundle");
            if(battleBundle){
                mShipSeaAreaCellMat = battleBundle.LoadAsset("mtr_cell_self_default") as Material;				
            }            
        }

        /// <summary>
        /// The long-press hint label is hidden on every enable;
        /// HandleLabelHintLongPressToChangeBattleFormation only ever switches it off.
        /// </summary>
        protected override void OnEnable() {
            // 判断是否弹出长按提示
            HandleLabelHintLongPressToChangeBattleFormation();
            base.OnEnable();
        }

        void OnDestroy() {
            mInstance = null;
        }

        #region UINode events
        /// <summary>
        /// Order matters: mFleet must be set before RefreshFleetInfo reads its mother ship HP, and
        /// the formation must be chosen before the labels and board are built from it.
        /// </summary>
        public override void OnOpenNode() {
            base.OnOpenNode();
            UIUtils.CloseFloatInfo();
            // 对战阵容数据
            mFleet = LocalPlayer.FleetModel;
            // 注册升级事件            
            RegisterBattleShipUpgradeEvent();
            // 注册阵型改变
            RegisterBattleFormationChangedEvent();

            // 注册开始释放技能事件
            RegisterSpellSkillChangeEvent();
            // 注册升级事件
            RegisterPlayerLevelUpEvent();

            // 激活海洋SeaSurface
            HomeTown.Instance.SetFleetSeaSurfaceActive(true);
            // 当前阵型
            if (mNeedInitCurrentSelectedFormationOnOpenNode) {
                // Taken by reference from the player model, so later edits made through DumpFrom
                // on the selected formation act on the player's own formation object while they
                // are the same object.
                mCurrentSelectedBattleFormation = LocalPlayer.CurrentBattleFormation;
                mNeedInitCurrentSelectedFormationOnOpenNode = false;
            }
            RefreshFleetInfo();            
            RefreshSpellSkill();
            GenerateChessboard();
            
            // SetupCamera must follow GenerateChessboard, since GetTargetDistance frames the
            // camera on the corner cells of mChessboard.
            SetupCamera();
            mLineUpMode = FleetLineUpMode.NormalMode;
        }

        protected override void OnBackPressed() {
            // Back is ignored while a change_in_formation_lineup request is pending, so the
            // selected formation cannot change under the in-flight reply.
            if (cycle == UICycle.Openned && !mBeingChangeInFormationLineupId) {
                // The collider is active only while a camera rotation runs (it is switched on
                // before MainCameraRotateAroundPoint and off in the completion callbacks), so back
                // presses during the animation and during unfinished tutorials are dropped.
                if (!boxColliderTransform.gameObject.activeSelf 
                    && !TuitionMgr.Instance.IsInTuition
                    && TuitionMgr.Instance.IsAllTuitionDone()) {
                    switch (mLineUpMode) {
                    case FleetLineUpMode.None:
                        OnCloseButtonClick();
                        break;
                    case FleetLineUpMode.NormalMode:
                        HandleNormalLineModeBackPressed();
                        break;
                    case FleetLineUpMode.EditMode:
                        HandleEditLineModeBackPressed();
                        break;
                    default:
                        OnCloseButtonClick();
                        break;
                    }
                }
            }
        }

        private void HandleNormalLineModeBackPressed() {
            OnCloseButtonClick();
        }

        private void HandleEditLineModeBackPressed() {
            OnBackFleetButtonClick();
        }

        private void HandleLabelHintLongPressToChangeBattleFormation() {
            // Always hides the hint; the PlayerPrefs flag set in
            // HandlePlayerHasChangedBattleFormation is not read back here.
            labelHintLongPressToChangeFormation.gameObject.SetActive(false);
        }

        /// <summary>
        /// 玩家调整过战队阵型时不再显示提示
        /// </summary>
        private void HandlePlayerHasChangedBattleFormation() {
            if (labelHintLongPressToChangeFormation.gameObject.activeSelf) {
                labelHintLongPressToChangeFormation.gameObject.SetActive(false);
            }
            // Writes the flag only the first time, so PlayerPrefs.Save is not called on every
            // entry into edit mode.
            if (PlayerPrefs.GetInt(PlayerHasChangedFormationPrefsKey,0) == 0) {
                PlayerPrefs.SetInt(PlayerHasChangedFormationPrefsKey, 1);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Setups the camera.
        /// </summary>
        private void SetupCamera() {
            // Runs once per open: the mark keyed by this transform is set after positioning and
            // only cleared in OnCloseNode, so reopening after a close repositions the camera but
            // repeated calls while open do not.
            if (!SeaSurface.SeaSurfaceManager.Instance.HasMainCameraAdjustPositionInUI (transform)) {
                UIUtils.CopyPresetCameraParams(UnityEngine.Camera.main, HomeTown.Instance.FleetCameraPreset);
                Vector3 targetCameraPosition = Vector3.zero;
                Vector3 targetCameraLookAt = Vector3.zero;
                // The camera keeps the preset rotation; only position, look-at and distance are
                // computed so the board fills cameraAdjustViewPort.
                float targetDistance = GetTargetDistance(cameraAdjustViewPort, UnityEngine.Camera.main.transform.rotation, out targetCameraPosition, out targetCameraLookAt);
                UnityEngine.Camera.main.transform.position = targetCameraPosition;
                MainCamera cameraParams = UnityEngine.Camera.main.GetComponent<MainCamera>();
                cameraParams.CameraParams._lookAt = targetCameraLookAt;
                cameraParams.CameraParams._distance.z = targetDistance;
                SeaSurface.SeaSurfaceManager.Instance.MarkMainCameraHasAdjustPositionInUI (transform);
                UIFollowPosition.FollowAll();
            }            
        }

        /// <summary>
        /// Extents the cell to real post.
        /// </summary>
        /// <param name="cellPosition">Cell position.</param>
        internal void ExtentsCellPosition(ref Vector3 cellPosition) {
            // Pushes each nonzero x and z component 0.5 further from the origin and leaves zero
            // components and y unchanged; for example (2, 0.3, -1) becomes (2.5, 0.3, -1.5),
            // widening the corner points the camera frames.
            float offsetposition = 0.5f;
            if (cellPosition.x > 0f) {
                cellPosition.x += offsetposition;
            } else if (cellPosition.x < 0f) {
                cellPosition.x -= offsetposition;
            }

            if (cellPosition.z > 0f) {
                cellPosition.z += offsetposition;
            } else if (cellPosition.z < 0f) {
                cellPosition.z -= offsetposition;
            }


        }

        public void GenerateChessboard() {
            // Skipped while the node is inactive, leaving the previous board and ships as they
            // were.
            if (!gameObject.activeInHierarchy) {
                return;
            }
            // 清空战斗区战队
            if (mChessboard != null) {
                mChessboard.DespawnAllCells();
            }
            // 清除选择界面阵型
            if (mChessboardGameObject != null) {
                // Ships of the formation being replaced are despawned before its board object is
                // destroyed; HandleLineupItemSelected does this for the old formation itself,
                // because by the time this runs the field already points at the new one.
                LocalFleetView.DespawnBattleFormationShips(mCurrentSelectedBattleFormation);
                Destroy(mChessboardGameObject);
            }
            // The dummy parent is created once and kept under the fleet view, so every new board
            // hangs from the same transform.
            if (mChessboardDummyPoint == null) {
                mChessboardDummyPoint = new GameObject("BattleFormationChessboardDummy").transform;
                mChessboardDummyPoint.parent = Common.ShareData.Instance.LocalFleetView.transform;
            }
            mChessboard = new ChessBoard();
            Vector3 basePost = new Vector3(0, 0, 0);

            // Each rebuild creates a fresh ChessBoard at the origin, turns it 90 degrees, places
            // cells with the loaded material and hides the formation's filler cells before any
            // ship is placed.
            mChessboardGameObject = mChessboard.Init(mChessboardDummyPoint, basePost, mCurrentSelectedBattleFormation);
            mChessboard.Rotate(90);
            mChessboard.PlaceAllCells(mShipSeaAreaCellMat);
            mChessboard.HideAllFillersCell(mCurrentSelectedBattleFormation.FillerList);

            for (int index = 0; index < mCurrentSelectedBattleFormation.ShipFormationList.Count; index++) {
                ShipFormationItem item = mCurrentSelectedBattleFormation.ShipFormationList[index];
                ShipView battleShipView = LocalFleetView.GetBattleShipView(item.shipId);
                mChessboard.PlaceShip(battleShipView, item);
                // 归位拖动脚本
                battleShipView.ShipComponent.InitShipShapeCellControl(
                    ShipShapeCellControl.LineUpMode.UIFleet,
                    mCurrentSelectedBattleFormation);
                // 初始化阵容编辑状态
                battleShipView.ShipComponent.ShipShapeCellControl.SetShipShapeEditState(
                    ShipShapeCellControl.ShipShapeEditState.None
                );                
                BattleShipModel battleShipModel = LocalPlayer.FleetModel.GetBattleShipModel(item.shipId);
                // Offset y is 1.5 minus the target's current world height, so target height plus
                // offset is 1.5 for every ship; a target at 0.4 gives an offset of 1.1.
                Vector3 offset = new Vector3(0,1.5f-battleShipView.FloatInfoTarget.Target.position.y,0);
                battleShipView.ShowBattleShipFloatTitle(offset,1,1.2f,battleShipModel,
                                                        UIBattleShipFloatInfo.ViewMode.BattleShip);
            }
        }

        public void HandleLineupItemSelected(BattleFormation battleFormation) {
            // Selecting the formation already shown does nothing, which avoids tearing down and
            // rebuilding the same board.
            if (mCurrentSelectedBattleFormation == battleFormation) {
                return;
            }
            // 取消上一次选择
            if (mSelectBattleShipView != null) {
                mSelectBattleShipView.EnableShading(false);
                mSelectBattleShipView = null;
            }
            // 清除选择界面阵型
            if (mCurrentSelectedBattleFormation != null) {
                // Old ships are despawned here because mCurrentSelectedBattleFormation still names
                // the old formation; once it is reassigned below, GenerateChessboard can only
                // despawn the new one.
                LocalFleetView.DespawnBattleFormationShips(mCurrentSelectedBattleFormation);
            }
            if (mChessboard != null) {
                mChessboard.DespawnAllCells();
            }
            if (mChessboardGameObject != null) {
                Destroy(mChessboardGameObject);
            }
            mCurrentSelectedBattleFormation = battleFormation;
            RefreshFleetInfo();
            GenerateChessboard();
        }

        /// <summary>
        /// Raises the battle ship upgrade event.
        /// </summary>
        /// <param name="shipModel">Ship model.</param>
        private void OnBattleShipUpgrade(ShipModel shipModel, bool battleFormationChanged) {
            // 记录升级FrameCount，battleFormationChanged应该后调用，兼容这种情况
            mOnBattleShipUpgradeFrameCount = Time.frameCount;                       
            if (battleFormationChanged) {
                HandleBattleFormationChanged();
            }
            // The board and labels are rebuilt after an upgrade whether or not the formation
            // changed, since ship stats feed the totals and float titles.
            GenerateChessboard();
            RefreshFleetInfo();
        }

        /// <summary>
        /// Raises the player level up event.
        /// </summary>
        /// <param name="levelBeforeLevelUp">Level before level up.</param>
        /// <param name="expBeforeLevelUp">Exp before level up.</param>
        private void OnPlayerLevelUp(int levelBeforeLevelUp,int expBeforeLevelUp) {
            RefreshSpellSkillNotice();
        }
        /// <summary>
        /// Handles the battle formation changed.
        /// </summary>
        private void HandleBattleFormationChanged() {
            // Rebinds the selection to the list entry with the same Id, so the screen follows the
            // player's updated formation object; if no entry matches the old object is kept, and
            // with duplicate Ids the last match wins.
            for (int index = 0; index < LocalPlayer.BattleFormationList.Count; index++) {
                BattleFormation battleFormation = LocalPlayer.BattleFormationList[index];
                if (mCurrentSelectedBattleFormation.Id.Equals(battleFormation.Id)) {
                    mCurrentSelectedBattleFormation = battleFormation;
                }
            }
        }

        /// <summary>
        /// Raises the battle formation changed event.
        /// </summary>
        private void OnBattleFormationChanged() {
            int frameCount = Time.frameCount;
            // A formation-change event in the same frame as an upgrade is skipped, because
            // OnBattleShipUpgrade already rebound, rebuilt and refreshed for that frame.
            if (frameCount != mOnBattleShipUpgradeFrameCount) {
                HandleBattleFormationChanged();
                GenerateChessboard();
                RefreshFleetInfo();
            } else {
                LoggerSingleton<AppLogger>.Debug("OnBattleFormationChanged at frameCount: {0}, same as the OnBattleShipUpgrade frameCount, just skip it.", frameCount);
            }
        }

        private void RefreshSpellSkill() {
            PlayerModel localPlayer = LocalPlayer;  
            // Nothing is updated when the player has no active spell skill; the notice refresh
            // runs only after the icon and name are set.
            if (localPlayer.SpellSkill != null
                && localPlayer.SpellSkill.ActiveSkill != null) {
                SkillProtype stype = localPlayer.SpellSkill.ActiveSkill.GetSkillProtype();
                spriteActiveSpellSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
                spriteActiveSpellSkillIcon.spriteName = stype._icon;
                labelActiveSpellSkillName.text = MyLocalization.GetString(stype._name);
                RefreshSpellSkillNotice();
            }
        }

        private void RefreshSpellSkillNotice() {
            PlayerModel localPlayer = LocalPlayer;
            if (localPlayer.SpellSkill != null
                && localPlayer.SpellSkill.ActiveSkill != null) {
                // The red notice turns on at the first skill the player can act on: a locked skill
                // whose own upgrade entry requires at most the player's level (level 10 and
                // requirement 8 qualifies), or an unlocked skill whose next level entry exists and
                // requires at most the player's level.
                bool hasSkillForUpgrade = false;
                for (int index = 0; index < localPlayer.SpellSkill.SpellSkillList.Count; index++) {
                    SpellSkillItem item = localPlayer.SpellSkill.SpellSkillList[index];
                    Skill.SpellSkillUpgradeProtype spellSkillUpgradeProtype = item.GetUpgradeProtype();
                    if (item.isLocked) {
                        if (localPlayer.Level >= spellSkillUpgradeProtype.requirePlayerLevel) {
                            hasSkillForUpgrade = true;
                            break;
                        }
                    } else {
                        Skill.SpellSkillUpgradeProtype nextSkillUpgradeProtype
                            = SpellSkillUpgradeConfigUtils.Instance.GetSpellSkillUpgradeProtype(spellSkillUpgradeProtype.nextLevelSkillId);
                        if (nextSkillUpgradeProtype != null &&
                            localPlayer.Level >= nextSkillUpgradeProtype.requirePlayerLevel) {
                            hasSkillForUpgrade = true;
                            break;
                        }
                    }
                }
                // 显示
                if (hasSkillForUpgrade) {
                    if (!spriteSpellSkillNotice.gameObject.activeSelf) {
                        spriteSpellSkillNotice.gameObject.SetActive(true);
                    }
                } else {
                    if (spriteSpellSkillNotice.gameObject.activeSelf) {
                        spriteSpellSkillNotice.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void OnCloseButtonClick() {
            // When the selected formation differs from the player's current one, this returns
            // false after sending a change request, and closing happens in
            // OnChangeCurrentBattleFormationResponse instead.
            if (HandleCurrentBattleFormationChangedOnCloseUIFleet()) {
                // The tooltip is not hidden in the frame it was shown, so the same tap that opened
                // it does not close it again.
                if(Common.UIShipSkill.Instance.gameObject.activeSelf
                   && Common.UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount){
                    Common.UIShipSkill.Instance.Hide();
                }
                // Makes the next open re-read the player's current formation.
                mNeedInitCurrentSelectedFormationOnOpenNode = true;
                Close();
            }
        }

        public void OnEditModeAutoLayoutBattleFormationButtonClick() {
            // The rearranged formation is computed from the current one and copied into it, so the
            // selected object keeps its identity for the board and the player model.
            BattleFormation battleFormation = BattleShipRandomPut.GetInstance().CalculateNewBattleFormation(mCurrentSelectedBattleFormation, 5);
            mCurrentSelectedBattleFormation.DumpFrom(battleFormation);
            GenerateChessboard();
            ShowAndHideBattleShipTitle(false);
            // GenerateChessboard does not clear the selection, so the selected ship gets its
            // shading back and all cell indicators are redrawn for edit mode.
            if (mSelectBattleShipView != null) {
                mSelectBattleShipView.EnableShading(true);
                RefreshAllBattleShipsTakenCellsDisplay();
            }
            // EventBI
            SDKBridge.Instance.OnEventLineUpRandom ();
            UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (
                MyLocalization.GetString ("text_battleshipautolineup_des"),
                Vector3.zero,
                Color.white,
                true,
                50,
                UILabel.Effect.Shadow,
                .5f,
                3f,
				1f
                , 300
            );
        }
        /// <summary>
        /// 长按显示主角技能提示
        /// </summary>
        public void OnLongPressSpellSkillButton() {
            PlayerModel localPlayer = LocalPlayer;  
            // Assumes an active spell skill exists; RefreshSpellSkill guards this case but this
            // long-press handler does not.
            Common.UIShipSkill.Instance.ShowSpellSkillInfo(localPlayer.SpellSkill.ActiveSkill.GetSkillProtype(),widgetSpellSkill,RelativePivot.Left,false);
        }

        public void OnButtonSpellSkillClick() {                             
            UIDialogManager.Instance.OpenDialog("UISpellSkills",true);            
        }
        #endregion
        public void RemoveShipShapeCellControl(ShipShapeCellControl shipShapeCellControl) {
            // Controls registered here receive finger-up events from
            // NotifyFingerUpEventToShapeControls; null arguments are ignored, and since List.Add
            // allows duplicates, Remove takes out only the first match.
            if (mShipShapeCellControlList != null && shipShapeCellControl != null) {
                mShipShapeCellControlList.Remove (shipShapeCellControl);
            }
        }

        public void AddShipShapeCellControl(ShipShapeCellControl shipShapeCellControl) {
            if (mShipShapeCellControlList != null && shipShapeCellControl != null) {
                mShipShapeCellControlList.Add (shipShapeCellControl);
            }
        }
        #region 界面切换
        public override void OnCloseNode() {
            base.OnCloseNode();
            UIPopMessage.Close();
            // 注销升级事件
            UnRegisterBattleShipUpgradeEvent();
            // 注销阵型改变
            UnRegisterBattleFormationChangedEvent();
            // 注销开始释放技能事件
            UnRegisterSpellSkillChangeEvent();
            // 注销玩家升级事件
            UnRegisterPlayerLevelUpEvent();
            // Mirrors OnOpenNode: every event is unsubscribed before the ships, cells and board
            // object are torn down, so no handler rebuilds a board during teardown.
            if(mCurrentSelectedBattleFormation != null){
                LocalFleetView.DespawnBattleFormationShips(mCurrentSelectedBattleFormation);
            }
            if (mChessboard != null) {
                mChessboard.DespawnAllCells();	
            }					
            if (mChessboardGameObject != null) {
                Destroy(mChessboardGameObject);
            }
			// Clearing the mark lets SetupCamera position the camera again on the next open.
			SeaSurface.SeaSurfaceManager.Instance.ClearMainCameraAdjustPositionInUIMark (transform);
        }

        /// <summary>
        /// 处理当前阵型改变时-各种Return时弹出保存对话框
        /// </summary>
        private bool HandleCurrentBattleFormationChangedOnCloseUIFleet() {
            // Formations are matched by Id, not by reference, so the same formation under a
            // different object still closes at once.
            if (LocalPlayer.CurrentBattleFormation.Id.Equals(mCurrentSelectedBattleFormation.Id)) {
                return true;
            } 
            // Blocks OnBackPressed until the reply or timeout clears the flag.
            mBeingChangeInFormationLineupId = true;
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("type","change_in_formation_lineup");
            payload.Add("lineup_id", mCurrentSelectedBattleFormation.Id);
            NetonMsgFleet netonMsg = new NetonMsgFleet(payload);
            // The 10 is passed alongside the timeout callback, which also clears the busy flag and
            // shows a network error without closing.
            NetonUtils.SendNetonMsg(netonMsg, OnChangeCurrentBattleFormationResponse,10,OnChangeCurrentBattleFormationTimeout);
            // 不能再点击任何东西-包括返回键，否则修改当前战队阵型前通信状态被改变再切换阵型会导致混乱
            return false;
        }
        private bool mBeingChangeInFormationLineupId = false;
        private void OnChangeCurrentBattleFormationTimeout (NetonTalk talk) {
            mBeingChangeInFormationLineupId = false;
            UINetworkError.ShowMsgTimeout(talk, null, null);
        }

        private void OnChangeCurrentBattleFormationResponse (NetonTalk talk) {
            mBeingChangeInFormationLineupId = false;
            // The lineup id is read back from the request payload only for logging.
            NetonMsg requestMsg = talk.GetRequestMsg();
            Hashtable requestPayload = requestMsg.GetPayloadHashtable();
            string lineupId = SailCraft.Utils.Utils.LoadString(requestPayload,"lineup_id");

            if (UIUtils.CheckResponseSucc(talk) != 0) {
                LoggerSingleton<AppLogger>.Debug("Failed to change in formation lineup to: {0}",lineupId);
                UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (
                    MyLocalization.GetString("text_change_in_formation_lineup_failed"),
                    Vector3.zero,
                    SailCraft.Common.ColorUtils.red,
                    true,
                    50,
                    UILabel.Effect.Shadow,
                    .5f,
                    3f,
                    1f
                    , 300
                );
            } else {
                LoggerSingleton<AppLogger>.Debug("Change in formation lineup to: {0} succeed",lineupId);
                // On success the player's current formation becomes the selected object and the
                // init flag is reset, so the next open starts from it; on failure only a red hint
                // is shown and the screen stays open.
                LocalPlayer.CurrentBattleFormation = mCurrentSelectedBattleFormation;
                LocalFleetView.DespawnBattleFormationShips(mCurrentSelectedBattleFormation);
                lineupItemsMgr.Clear();
                mNeedInitCurrentSelectedFormationOnOpenNode = true;

                Close();
            }
        }

        #endregion

        #region Scene Events
        /// <summary>
        /// Handles a tap in the scene: the old selection loses its shading, a tap on anything
        /// without a ShipComponent clears the selection, and a tap on a ship selects it. In edit
        /// mode the ship gets the rotate button and its cell indicators; in normal mode the ship
        /// info dialog opens. In edit mode, ResetShipFormation runs while mSelectBattleShipView
        /// still names the previous ship, so an illegal drop of that ship is undone before the
        /// selection moves.
        /// </summary>
        public override void OnSceneObjectPicked(GameObject shipGameObject) {
            // 取消上次选择飞船的影子
            if (mSelectBattleShipView != null) {
                mSelectBattleShipView.EnableShading(false);
            }
            // 关闭技能描述
            if(Common.UIShipSkill.Instance.gameObject.activeSelf 
               && Common.UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount){
                Common.UIShipSkill.Instance.Hide();
            }
            // 判断选择是否为飞船
            if (shipGameObject == null || shipGameObject.GetComponent<ShipComponent>() == null) {
                // 取消选择
                if (mLineUpMode == FleetLineUpMode.EditMode) {
                    // EDIT是否关闭旋转按钮
                    rotateButton.gameObject.SetActive(false);
                    // 还原飞船当前姿态
                    ResetShipFormation();
                    // The previous ship is put back to idle after its placement is reset.
                    if (mSelectBattleShipView != null) {
                        ShipShapeCellControl shipShapeCellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                        shipShapeCellControl.SetShipIdleStatus();
                    }
                }
                mSelectBattleShipView = null;                
            } else {
                // 处理EDIT模式BUG
                if(mLineUpMode == FleetLineUpMode.EditMode){
                    if(mSelectBattleShipView != null){
                        // Picking the same ship again skips the reset and keeps its edit state.
                        if(mSelectBattleShipView.ShipGameObject != shipGameObject){
                            ResetShipFormation();
                            ShipShapeCellControl preShipShapeCellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                            preShipShapeCellControl.SetShipIdleStatus();
                        }
                    }
                }
                ShipView selectedBattleShipView = shipGameObject.GetComponent<ShipComponent>().ShipView;
                mSelectBattleShipView = selectedBattleShipView;
                if(mLineUpMode == FleetLineUpMode.EditMode){
                    rotateButton.gameObject.SetActive(true);
                    ShipShapeCellControl shipShapeCellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                    // Only a ship in the None state moves to Picked, so picking a ship that is
                    // already being dragged or picked leaves its state alone.
                    if(shipShapeCellControl.GetShipShapeEditState() == ShipShapeCellControl.ShipShapeEditState.None){
                        shipShapeCellControl.SetShipShapeEditState(ShipShapeCellControl.ShipShapeEditState.Picked);
                        shipShapeCellControl.ActivateAllCellIndicators();
                    }
                } else if(mLineUpMode == FleetLineUpMode.NormalMode){
                    // 飞船技能描述
                    UIDialogManager.Instance.OpenDialog("UIBattleShipInfo",true,null,mSelectBattleShipView.ShipModel as BattleShipModel);
                }
                // The pickup sound and shading apply to every ship pick in either mode.
                SoundManager.Instance.PlaySoundEffect("sfx_battleship_pickup_once");

                mSelectBattleShipView.EnableShading(true);
            }
        }
        #endregion
        private void OnChangeBattleShipInForamtionResponse (NetonTalk talk) {
            // On a failed reply nothing changes and the completion callback stored by
            // ChangeBattleShipsInFormation is not invoked.
            if (UIUtils.CheckResponseSucc (talk) != 0) {
                return;
            }
            NetonMsg respMsg = talk.GetResponseMsg ();
            Hashtable responsePayload = respMsg.GetPayloadHashtable ();
            // 解析战队阵型
            Hashtable lineupData = responsePayload ["data"] as Hashtable;
            // The server's formation is copied into the selected object instead of replacing it,
            // so references held by the board and the player model stay valid.
            BattleFormation battleFormation = BattleFormation.Parse (LocalPlayer, lineupData);
            mCurrentSelectedBattleFormation.DumpFrom(battleFormation);
            // 添加保存到PlayerModel的battleFormationList
            for (int index = 0; index < LocalPlayer.BattleFormationList.Count; index++) {
                BattleFormation formation = LocalPlayer.BattleFormationList [index];
                // The list entry with the same Id is pointed at the selected object, so later
                // lookups by Id return it.
                if (mCurrentSelectedBattleFormation.Id.Equals (formation.Id)) {
                    LocalPlayer.BattleFormationList [index] = mCurrentSelectedBattleFormation;
                }                
                // This check does not depend on the loop index; it rebinds the player's current
                // formation whenever its Id matches the selected one, once for each list entry.
                if(LocalPlayer.CurrentBattleFormation.Id.Equals(mCurrentSelectedBattleFormation.Id)){
                    LocalPlayer.CurrentBattleFormation = mCurrentSelectedBattleFormation;
                }
            }
            GenerateChessboard();
            RefreshFleetInfo();
            // The callback runs only after the board and labels reflect the new ships.
            if (mOnChangeBattleShipsInFormationCompleted != null) {
                mOnChangeBattleShipsInFormationCompleted();                
            }
        }
                        
        /// <summary>
        /// 刷新对战阵容信息
        /// </summary>
        public void RefreshFleetInfo() {
            // Sums per-ship prototype values over the selected formation. HP and luck are plain
            // totals. All four skill slots (a value above 0 means the slot is filled) add
            // energy-limit and initial-energy bonuses and can set the sea-area flag, but only
            // Pskill1 and Pskill2 enter the active skill list that the grid shows.
            PlayerModel localPlayer = LocalPlayer;
            // 舰队总生命            
            int totalHp = 0;            
            // 幸运值
            int totalLucky = 0;
            // 占海域
            bool increaseSeaArea = false;
            
            // 增加释放技能上限
            int increaseEnergyLimit = 0;
            // 增加能量潮值
            int increaseEnergyInit = 0;

            // The list is cleared first, so repeated refreshes do not stack skills.
            mBattleShipActiveSkillList.Clear();
            foreach (ShipFormationItem shipItem in mCurrentSelectedBattleFormation.ShipFormationList) {
                BattleShipModel battleShipModel = localPlayer.FleetModel.GetBattleShipModel(shipItem.shipId);
                // Assumes every shipId in the formation resolves to a model; each ship adds its
                // prototype HP and luck.
                totalHp += battleShipModel.Protype.Hp;
                totalLucky += battleShipModel.Protype.Lucky;
                // 技能1
                if (battleShipModel.Protype.Pskill1 > 0) {
                    // Bonuses from every matching skill add up; two ships each raising the limit
                    // by 2 give increaseEnergyLimit 4.
                    StShipSkill stPskill1 = StShipSkill.CreateStShipSkill(battleShipModel.Protype.Pskill1, shipItem.shipId);
                    // 更新储能上限
                    int incEnergyLimit1;
                    if (Skill.Skill.IsIncreaseEnergyLimit(stPskill1.skillId, out incEnergyLimit1)) {
                        increaseEnergyLimit += incEnergyLimit1;
                    }
                    // 更新储能潮值
                    int incEnergyInit1;
                    if (Skill. Skill.IsIncreaseEnergyInit(stPskill1.skillId, out incEnergyInit1)) {
                        increaseEnergyInit += incEnergyInit1;
                    }
                    if (Skill. Skill.IsIncreaseSeaArea(stPskill1.skillId)) {
                        increaseSeaArea = true;
                    }
                    mBattleShipActiveSkillList.Add(stPskill1);
                }
                
                // Pskill2 joins the active list before its bonuses are checked, while Pskill1
                // joins after; the list is sorted later, so this order does not show.
                if (battleShipModel.Protype.Pskill2 > 0) {
                    StShipSkill stPskill2 = StShipSkill.CreateStShipSkill(battleShipModel.Protype.Pskill2, shipItem.shipId);
                    mBattleShipActiveSkillList.Add(stPskill2);                    
                    // 更新储能上限
                    int incEnergyLimit1;
                    if (Skill. Skill.IsIncreaseEnergyLimit(stPskill2.skillId, out incEnergyLimit1)) {
                        increaseEnergyLimit += incEnergyLimit1;
                    }
                    // 更新储能潮值
                    int incEnergyInit1;
                    if (Skill. Skill.IsIncreaseEnergyInit(stPskill2.skillId, out incEnergyInit1)) {
                        increaseEnergyInit += incEnergyInit1;
                    }
                    if (Skill.Skill.IsIncreaseSeaArea(stPskill2.skillId)) {
                        increaseSeaArea = true;
                    }
                }
                // 技能1
                if (battleShipModel.Protype.Nskill1 > 0) {
                    // Nskill slots count toward the energy and sea-area bonuses but are not added
                    // to mBattleShipActiveSkillList.
                    StShipSkill stPskill3 = StShipSkill.CreateStShipSkill(battleShipModel.Protype.Nskill1, shipItem.shipId);
                    // 更新储能上限
                    int incEnergyLimit1;
                    if (Skill. Skill.IsIncreaseEnergyLimit(stPskill3.skillId, out incEnergyLimit1)) {
                        increaseEnergyLimit += incEnergyLimit1;
                    }
                    // 更新储能潮值
                    int incEnergyInit1;
                    if (Skill. Skill.IsIncreaseEnergyInit(stPskill3.skillId, out incEnergyInit1)) {
                        increaseEnergyInit += incEnergyInit1;
                    }
                    if (Skill. Skill.IsIncreaseSeaArea(stPskill3.skillId)) {
                        increaseSeaArea = true;
                    }
                }

                if (battleShipModel.Protype.Nskill2 > 0) {
                    StShipSkill stPskill4 = StShipSkill.CreateStShipSkill(battleShipModel.Protype.Nskill2, shipItem.shipId);
                    // 更新储能上限
                    int incEnergyLimit1;
                    if (Skill. Skill.IsIncreaseEnergyLimit(stPskill4.skillId, out incEnergyLimit1)) {
                        increaseEnergyLimit += incEnergyLimit1;
                    }
                    // 更新储能潮值
                    int incEnergyInit1;
                    if (Skill. Skill.IsIncreaseEnergyInit(stPskill4.skillId, out incEnergyInit1)) {
                        increaseEnergyInit += incEnergyInit1;
                    }
                    if (Skill. Skill.IsIncreaseSeaArea(stPskill4.skillId)) {
                        increaseSeaArea = true;
                    }
                }
            }
            // 技能排序
            mBattleShipActiveSkillList.Sort(Battle.BattleProcess.SortShipSkillCompare);
            // HP below the mother ship's fleet cap is tinted with NGUI color markup; 900 against a
            // cap of 1000 renders as [43BCFEFF]900[-]/[FFFFFFFF]1000[-], while at or above the cap
            // the label is white plain text.
            if (totalHp < mFleet.MotherShipModel.Protype.FleetHp) {
                labelBattleFormationTakeHP.text = string.Format("[43BCFEFF]{0}[-]/[FFFFFFFF]{1}[-]", totalHp, mFleet.MotherShipModel.Protype.FleetHp);
            } else {
                labelBattleFormationTakeHP.color = Color.white;
                labelBattleFormationTakeHP.text = string.Format("{0}/{1}", totalHp, mFleet.MotherShipModel.Protype.FleetHp);
            }
            if (increaseSeaArea) {
                labelBattleFormationTakeSeaArea.color = SailCraft.Common.ColorUtils.green;
            } else {
                labelBattleFormationTakeSeaArea.color = Color.white;
            }
            // The restore label is the energy ship's output with a plus sign, for example +3.
            labelEnergyRestore.text = "+"+localPlayer.FleetModel.EnergyShipModel.Protype.EnergyOutput;
            // Capacity and starting energy add the summed skill bonuses to the energy ship's base
            // values; EnergyMax 8 with limit bonus 2 and BaseEnergy 3 with init bonus 2 gives
            // 5/10.
            int capacity = localPlayer.FleetModel.EnergyShipModel.Protype.EnergyMax 
                                        + increaseEnergyLimit;
            int energy = localPlayer.FleetModel.EnergyShipModel.Protype.BaseEnergy
                                        + increaseEnergyInit;
            labelBattleFormationEnergy.text = string.Format("{0}/{1}", energy, capacity);
            // Float division gives the slider fill; 5 of 10 sets it to 0.5.
            sliderEnergy.value = energy * 1.0f / capacity;
            // Green markup marks whichever side has a bonus: both sides when both bonuses are
            // positive, otherwise only the capacity or only the energy, and plain white text when
            // neither applies.
            if (increaseEnergyLimit > 0 && increaseEnergyInit > 0) {
                labelBattleFormationEnergy.text = string.Format("[2AB55EFF]{0}[-]/[2AB55EFF]{1}[-]", energy, capacity);
            } else {
                if (increaseEnergyLimit > 0) {
                    labelBattleFormationEnergy.text = string.Format("{0}/[2AB55EFF]{1}[-]", energy, capacity);
                } else if (increaseEnergyInit > 0) {
                    labelBattleFormationEnergy.text = string.Format("[2AB55EFF]{0}[-]/{1}", energy, capacity);
                } else {   
                    labelBattleFormationEnergy.color = Color.white;
                    labelBattleFormationEnergy.text = string.Format("{0}/{1}", energy, capacity);
                }
            }
            
            labelBattleFormationTakeSeaArea.text = mCurrentSelectedBattleFormation.FleetArea.ToString();                       
            labelBattleFormationTakeLuckValue.text = totalLucky.ToString();
            // 对战阵型技能列表
            if (battleShipActiveSkillGrid.transform.childCount < mBattleShipActiveSkillList.Count){
                while (battleShipActiveSkillGrid.transform.childCount < mBattleShipActiveSkillList.Count) {
                    NGUITools.AddChild(battleShipActiveSkillGrid.gameObject, activeSkillItem);
                }
            } else {
                // This loop relies on childCount dropping as each child is destroyed, so it ends
                // when the counts match.
                while (battleShipActiveSkillGrid.transform.childCount > mBattleShipActiveSkillList.Count) {
                    NGUITools.Destroy(battleShipActiveSkillGrid.transform.GetChild(0).gameObject);
                }   
            }
                        
            // Children without UIActiveSkillItemControlFleet are skipped, so a grid item lacking
            // that component shows no data.
            for (int index = 0; index < mBattleShipActiveSkillList.Count; index++) {
                UIActiveSkillItemControlFleet activeSkillItemControl = 
                    battleShipActiveSkillGrid.transform.GetChild(index).GetComponent<UIActiveSkillItemControlFleet>();
                if (activeSkillItemControl != null) {
                    activeSkillItemControl.SetData(mBattleShipActiveSkillList[index],this);
                }             
            }
            // Flags the grid to lay out its children again after the count changed.
            battleShipActiveSkillGrid.repositionNow = true;

            // 我的对战飞船列表            
            energyDes=string.Format(MyLocalization.GetString("text_fleet_enerypop_des"),energy,localPlayer.FleetModel.EnergyShipModel.Protype.EnergyOutput,capacity);
            List<BattleShipModel> bs = new List<BattleShipModel>();
            bs = localPlayer.FleetModel.GetBattleShipModelListInFormation();
            bs.Sort(FleetModel.BattleShipSortByQuality);
            
            // The lineup title items are filled from the formation last, after all other labels
            // are set.
            lineupItemsMgr.InitItems(mCurrentSelectedBattleFormation,this);
        }

        /// <summary>
        /// Shows the energy text built in the last RefreshFleetInfo above the energy label.
        /// </summary>
        public void OnButtonEnergyClick(){
            UIPopMessage.Instance.ShowPopMessage(
                UIPopMessage.ShowType.Normal, 
                energyDes, 
                labelBattleFormationEnergy.gameObject.GetComponent<UIWidget>(), 
                Vector3.zero, 
                RelativePivot.Top,
                true);
        }
        public void SendSaveCurrentFleetBattleFormationMsg() {
            // The formation is serialized to a table and only its lineup_data part is sent with
            // the save type and the lineup id.
            Hashtable battleFormation = mCurrentSelectedBattleFormation.ToHashtable();
            Hashtable lineupData = SailCraft.Utils.Utils.LoadHashtable(battleFormation, "lineup_data");
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            payload.Add("type", "save");
            payload.Add("lineup_id", mCurrentSelectedBattleFormation.Id);            
            payload.Add("lineup_data", lineupData);
            NetonMsgFleet netonMsgFleet = new NetonMsgFleet(payload);
            NetonUtils.SendNetonMsg(netonMsgFleet, OnSaveCurrentFleetBattleFormationResponse);
        }

        private void OnSaveCurrentFleetBattleFormationResponse(NetonTalk talk){
			// When the server refuses the save, confirming the alert restores the pre-edit backup
			// and saves that, so both screen and server go back to the formation held before edit
			// mode.
			if (UIUtils.CheckResponseSucc (talk) != 0) {
				UIMessageBox.Instance.ShowOnlyOK(
					UIMessageBox.Title_Alert,
					MyLocalization.GetString ("text_lineupisnotlegal_des"),
					UIMessageBox.Btn_Sure,
					() => {
                        // CancelSaveBattleShipFormation also starts the camera's rotation back to
                        // normal mode before the resend.
                        CancelSaveBattleShipFormation();
                        SendSaveCurrentFleetBattleFormationMsg();
					},
					null
				);
				return;
			}
            // EventBI
            SDKBridge.Instance.OnEventLineUpSave ();
            // 取消飞船选择状态
            if (mSelectBattleShipView != null) {
                mSelectBattleShipView.EnableShading(false);
                mSelectBattleShipView = null;                
            }
            // A successful save leaves edit mode: the selection is cleared and the camera rotates
            // back, with DisplayNormalModeUI running when the rotation finishes.
            MainCamera mainCamera = UnityEngine.Camera.main.gameObject.GetComponent<MainCamera> ();
            if (mainCamera != null) {
                boxColliderTransform.gameObject.SetActive(true);
                Vector3 targetCameraPosition;
                Vector3 targetLookAt;
                // sideOfW is the horizontal axis perpendicular to the camera's offset from its
                // look-at point; it serves as the tilt axis.
                Vector3 sideOfW = Vector3.Cross(Vector3.up, UnityEngine.Camera.main.transform.localPosition - mainCamera.CameraParams._lookAt);
                // Straight down tilted 40 degrees about that axis gives the normal-mode view
                // direction; edit mode uses 5 degrees, a near top-down view.
                Vector3 targetLookAtForward = Quaternion.AngleAxis (40, sideOfW) * Vector3.down;
                Quaternion rotation = Quaternion.LookRotation(targetLookAtForward, Vector3.Cross(sideOfW, targetLookAtForward));
                float targetDistance = GetTargetDistance(cameraAdjustViewPort, rotation, out targetCameraPosition, out targetLookAt);
                // Normal mode rotates counterclockwise by the configured angle;
                // OnLineUpButtonClick uses the negated angle clockwise, so the two transitions
                // cancel out.
                mainCamera.MainCameraRotateAroundPoint (SailCraftGlobalConfig.Instance.lineUpCameraRotateAngle, DisplayNormalModeUI, MainCamera.MainCameraRotateStatus.Counterclockwise, true, targetLookAt, true, targetDistance);
            }
		}

        /// <summary>
        /// Opens the shop to purchase gem.
        /// </summary>
        public  void OpenShopToPurchaseGem(){
            UIMyShop.OpenShop(MyShopSubType.TYPE_GEM);
        }
        /// <summary>
        /// 打开海兽之心商店
        /// </summary>
        /// <param name="go">Go.</param>
        public void OnButtonShopClick(GameObject go){
            UIMyShop.OpenShop(MyShopSubType.TYPE_TREASURECHEST);
        }
        /// <summary>
        /// 飞船取消拖拽
        /// </summary>
        /// <param name="ndFingerUpEvent">Nd finger up event.</param>
        public  void NotifyFingerUpEventToShapeControls(FingerUpEvent ndFingerUpEvent) {
            if (mShipShapeCellControlList != null) {
                foreach (ShipShapeCellControl shipShapeCellControl in  mShipShapeCellControlList) {
                    if (shipShapeCellControl != null) {
                        shipShapeCellControl.OnFingerUp(ndFingerUpEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Places the skill tooltip at the top-left of the clicked grid item, shifted 61 units to
        /// the left, for the ship that holds the skill.
        /// </summary>
        public void ShowBattleShipSkillInfo(UIActiveSkillItemControlFleet activeSkillItem) {
            StShipSkill shipSkill = activeSkillItem.mShipSkill;
            Common.UIShipSkill.Instance.ShowSkillInfo(
                LocalPlayer.FleetModel.GetBattleShipModel(shipSkill.holdByShipId),
                shipSkill,
                activeSkillItem.GetComponent<UIWidget>(),
                RelativePivot.TopLeft,
                new Vector3(-61,0,0),
                false, 
                true,
                true,
                false);
        }

        public void HideBattleShipSkillInfo() {
            Common.UIShipSkill.Instance.Hide();
        }

        #region 战队编辑
        /// <summary>
        /// 主界面点击编辑按钮-进入战队阵型编辑状态
        /// </summary>
        public void OnLineUpButtonClick() {
            // Entering edit mode first closes any skill tooltip not opened in this same frame.
            if(Common.UIShipSkill.Instance.gameObject.activeSelf
               && Common.UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount){
                Common.UIShipSkill.Instance.Hide();
            }
            // The collider blocks input until DisplayEditModeUI runs at the end of the rotation;
            // with no MainCamera component nothing happens and edit mode is not entered.
            MainCamera mainCamera = UnityEngine.Camera.main.gameObject.GetComponent<MainCamera>();
            if (mainCamera != null) {
                boxColliderTransform.gameObject.SetActive(true);
                
                Vector3 targetCameraPosition;
                Vector3 targetLookAt;
                Vector3 sideOfW = Vector3.Cross(Vector3.up, UnityEngine.Camera.main.transform.localPosition - mainCamera.CameraParams._lookAt);
                Vector3 targetLookAtForward = Quaternion.AngleAxis (5, sideOfW) * Vector3.down;
                Quaternion rotation = Quaternion.LookRotation(targetLookAtForward, Vector3.Cross(sideOfW, targetLookAtForward));
                // Edit mode frames the board in lineupCameraAdjustViewPort, while normal mode uses
                // cameraAdjustViewPort.
                float targetDistance = GetTargetDistance(lineupCameraAdjustViewPort, rotation, out targetCameraPosition, out targetLookAt);
                mainCamera.MainCameraRotateAroundPoint(-SailCraftGlobalConfig.Instance.lineUpCameraRotateAngle, DisplayEditModeUI, MainCamera.MainCameraRotateStatus.Clockwise, true, targetLookAt, true, targetDistance);
            }
        }


        private float GetTargetDistance(UIWidget viewPortWidget,Quaternion targetCameraQuaternion, out Vector3 targetPosition, out Vector3 targetLookAt) {
            // Frames the board by its four corner cells at column 0 or Cols-1 and row 0 or Rows-1,
            // so it requires a built chessboard.
            int maxCol = mChessboard.Cols;
            int maxRow = mChessboard.Rows;
            ChessboardCell cell00 = mChessboard.GetCell(0, 0);
            ChessboardCell cell01 = mChessboard.GetCell(0, maxRow - 1);
            ChessboardCell cell10 = mChessboard.GetCell(maxCol - 1, 0);
            ChessboardCell cell11 = mChessboard.GetCell(maxCol - 1, maxRow - 1);

            Vector3[] extentsCellPosition = new Vector3[4];
            extentsCellPosition[0] = cell00.cellGO.transform.position;
            extentsCellPosition[1] = cell01.cellGO.transform.position;
            extentsCellPosition[2] = cell10.cellGO.transform.position;
            extentsCellPosition[3] = cell11.cellGO.transform.position;
            ExtentsCellPosition(ref extentsCellPosition[0]);
            ExtentsCellPosition(ref extentsCellPosition[1]);
            ExtentsCellPosition(ref extentsCellPosition[2]);
            ExtentsCellPosition(ref extentsCellPosition[3]);

            MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<MainCamera>();           
            Vector3 targetCameraForward = targetCameraQuaternion * Vector3.forward;
            Vector3 cameraAdjustViewPortPostion = viewPortWidget.transform.localPosition;
            // The viewport widget's local position and size are divided by the panel's real size,
            // giving fractions of the panel; a 400 by 300 widget in an 800 by 600 panel is 0.5 by
            // 0.5.
            Rect cameraAdjustViewPotrRect = new Rect(cameraAdjustViewPortPostion.x/panelRealWidget.width,cameraAdjustViewPortPostion.y/panelRealWidget.height,viewPortWidget.width*1.0f/panelRealWidget.width,viewPortWidget.height*1.0f/panelRealWidget.height);
            // CameraTools returns a camera position that fits the four widened corners inside that
            // viewport fraction at the given rotation.
            targetPosition = SailCraft.Utils.CameraTools.GetAdjustCameraPositionAccurate(targetCameraQuaternion, UnityEngine.Camera.main.fieldOfView, UnityEngine.Camera.main.aspect, cameraAdjustViewPotrRect, extentsCellPosition);
            // Look-at is where the view ray from that position meets the plane y = 0; a position
            // (0, 10, -5) looking along (0, -0.8, 0.6) gives t = -12.5 and look-at (0, 0, 2.5).
            targetLookAt = targetPosition - targetPosition.y/targetCameraForward.y * targetCameraForward;
            // The distance is clamped between the camera's minimum plus 3 and its maximum, and
            // then raised to 14 if lower, so 14 applies even if it is above the configured
            // maximum.
            float targetDistance = Mathf.Clamp(Vector3.Distance(targetLookAt, targetPosition), mainCamera.CameraParams._distance.x+3,mainCamera.CameraParams._distance.y);
            if(targetDistance < 14){
                targetDistance = 14;
            }
            // The returned position is recomputed from the look-at point along the view direction
            // at the final distance, so the ray still passes through the look-at.
            targetPosition = targetLookAt - targetCameraForward.normalized *targetDistance;
            return targetDistance;
        }

        private void DisplayEditModeUI() {
            // When nothing is selected, the first ship of the formation is selected by default, so
            // the formation must hold at least one ship.
            if (mSelectBattleShipView == null) {
                mSelectBattleShipView = ShareData.Instance.LocalFleetView.GetBattleShipView(mCurrentSelectedBattleFormation.ShipFormationList[0].shipId);
            }
            ShowAndHideBattleShipTitle(false);
            contentRightTransform.gameObject.SetActive (false);            
            boxColliderTransform.gameObject.SetActive(false);
            contentLineUpTransform.gameObject.SetActive (true);
            mSelectBattleShipView.EnableShading(true);
            rotateButton.gameObject.SetActive (true);
            // The backup is copied only after the camera rotation finishes; OnBackFleetButtonClick
            // treats a null backup as never having entered edit mode, and cancel or an illegal
            // save restores from this copy.
            mBattleFormationBackupBeforeEnterEditMode = new BattleFormation(mCurrentSelectedBattleFormation);
            // The mode switches only here at the end of the rotation, so OnBackPressed keeps
            // normal-mode handling during the animation, which the collider blocks anyway.
            mLineUpMode = FleetLineUpMode.EditMode;
            // 刷新当前阵型中的所有单元格的显示状态
            RefreshAllBattleShipsTakenCellsDisplay();
            HandlePlayerHasChangedBattleFormation();
        }

        /// <summary>
        /// 刷新当前阵型中的所有飞船的占位标示状态
        /// </summary>
        private  void RefreshAllBattleShipsTakenCellsDisplay() {            
            for (int index = 0; index < mCurrentSelectedBattleFormation.ShipFormationList.Count; index++) {
                ShipFormationItem item = mCurrentSelectedBattleFormation.ShipFormationList[index];
                ShipView shipView = LocalFleetView.GetBattleShipView(item.shipId);
                ShipShapeCellControl shipShapeCellControl = shipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                // The selected ship shows its full indicators; every other ship shows the blue
                // set, so only one ship reads as being edited.
                if (shipView == mSelectBattleShipView) {
                    shipShapeCellControl.ActivateAllCellIndicators();                    
                } else  {
                    shipShapeCellControl.SetAllCellIndicatorsBlueMaterial();
                }
            }
        }
        
        private void SetAllBattleShipDeactiveAllCell() {            
            // Clears every ship's indicators; used when leaving edit state after saving or
            // cancelling.
            for (int index = 0; index < mCurrentSelectedBattleFormation.ShipFormationList.Count; index++) {
                ShipFormationItem item = mCurrentSelectedBattleFormation.ShipFormationList[index];
                ShipView shipView = LocalFleetView.GetBattleShipView(item.shipId);
                ShipShapeCellControl shipShapeCellControl = shipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                  shipShapeCellControl.DeactivateAllCellIndicators();
            }
        }
        
        /// <summary>
        /// 普通模式UI
        /// </summary>
        private void DisplayNormalModeUI() {
            // Restores the normal panels and float titles and drops the collider; this is the
            // completion callback of the rotations back from edit mode.
            contentRightTransform.gameObject.SetActive(true);
            contentLineUpTransform.gameObject.SetActive(false);
            boxColliderTransform.gameObject.SetActive(false);
            ShowAndHideBattleShipTitle(true);
            mLineUpMode = FleetLineUpMode.NormalMode;
        }

        /// <summary>
        /// 切换当前编队状态
        /// </summary>
        /// <param name="type"></param>
        public void ChangeFleetLineUpMode(FleetLineUpMode type){
            // NormalMode goes through HandleEditModeData, which rotates back without restoring the
            // backup, and EditMode goes through the same path as the lineup button; None does
            // nothing.
            switch (type) {
                case FleetLineUpMode.None:
                    break;
                case FleetLineUpMode.NormalMode:
                    HandleEditModeData();                    
                    break;
                case FleetLineUpMode.EditMode:
                    OnLineUpButtonClick();
                    break;
            }
        }

        public void OnDragStatusHasShipPickUp(GameObject gameObject){
            // 但是有选中的飞船时设置该飞船不选中
            if(mSelectBattleShipView != null){
                // Dragging a different ship idles the previous one and undoes its illegal
                // placement while mSelectBattleShipView still names it, before the dragged ship
                // becomes the selection.
                if (mSelectBattleShipView.ShipGameObject != gameObject) {
                    mSelectBattleShipView.EnableShading(false);
                    ShipShapeCellControl preShipShapeCellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                    preShipShapeCellControl.SetShipIdleStatus();
                    // 还原飞船当前姿态
                    ResetShipFormation();
                }
            }
            ShipView shipView = gameObject.GetComponent<ShipComponent>().ShipView;
            mSelectBattleShipView = shipView;
            mSelectBattleShipView.EnableShading(true);
            // The rotate button is reached through the singleton and is only switched on, never
            // off, here.
            if(!Instance.rotateButton.gameObject.activeSelf){
                Instance.rotateButton.gameObject.SetActive(true);
            }
        }
        private void ResetShipFormation() {
            if (mSelectBattleShipView != null) {
                ShipShapeCellControl shipShapeCellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                // Only an illegal placement is rolled back; a legal one stays where the player
                // dropped it.
                if (!shipShapeCellControl.shipPositionisLegal) {
                    shipShapeCellControl.ResetToLatestValidShipFormation();
                }
            }
        }

        public void SetRotateButtonActive(bool active){
            // The rotate button changes only while the lineup panel is open and a ship is
            // selected, so callers cannot show it with nothing to rotate.
            if(contentLineUpTransform.gameObject.activeSelf && mSelectBattleShipView !=null){
                rotateButton.gameObject.SetActive(active);
            }
        }


        /// <summary>
        /// 处理EDIT模式下数据 
        /// 取消船只的持续EDIT
        /// </summary>
        private void HandleEditModeData() {
            // The selection is cleared before the rotation, so the ship is already idle when
            // AdjustUIAndRefreshChessboard rebuilds the board.
            if (mSelectBattleShipView != null) {
                // 取消上次选择飞船的影子
                mSelectBattleShipView.EnableShading(false);
                ShipShapeCellControl preShipShapeCellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                preShipShapeCellControl.SetShipIdleStatus();
                mSelectBattleShipView = null;
            }
            MainCamera mainCamera = UnityEngine.Camera.main.gameObject.GetComponent<MainCamera>();
            if (mainCamera != null) {
                boxColliderTransform.gameObject.SetActive(true);
                Vector3 targetCameraPosition;
                Vector3 targetLookAt;
                Vector3 sideOfW = Vector3.Cross(Vector3.up, UnityEngine.Camera.main.transform.localPosition - mainCamera.CameraParams._lookAt);
                Vector3 targetLookAtForward = Quaternion.AngleAxis(40, sideOfW) * Vector3.down;
                Quaternion rotation = Quaternion.LookRotation(targetLookAtForward,Vector3.Cross(sideOfW,targetLookAtForward));
                float targetDistance = GetTargetDistance(cameraAdjustViewPort,rotation, out targetCameraPosition, out targetLookAt);
                // Unlike CancelSaveBattleShipFormation, this path keeps the current formation; the
                // completion callback also rebuilds the board and refreshes the labels after the
                // normal panels are shown.
                mainCamera.MainCameraRotateAroundPoint(SailCraftGlobalConfig.Instance.lineUpCameraRotateAngle, AdjustUIAndRefreshChessboard, MainCamera.MainCameraRotateStatus.Counterclockwise, true, targetLookAt, true, targetDistance);
            }
        }


        private void AdjustUIAndRefreshChessboard() {
            // Rebuilds after the panels switch back, so the board and stats reflect any change
            // made while in edit mode.
            DisplayNormalModeUI();
            GenerateChessboard();
            RefreshFleetInfo();
        }                   
        #endregion
        public void OnLongPressStatusHasPickUp(GameObject gameobject){
            // 关闭技能描述
            if(Common.UIShipSkill.Instance.gameObject.activeSelf 
               && Common.UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount){
                Common.UIShipSkill.Instance.Hide();
            }
            ShipView shipView = gameobject.GetComponent<ShipComponent>().ShipView;
            if (mSelectBattleShipView != null) {
                // Ships are compared by model Id here instead of by game object, so a long press
                // on the ship already selected keeps its shading untouched.
                if (mSelectBattleShipView.ShipModel.Id != shipView.ShipModel.Id) {
                    mSelectBattleShipView.EnableShading(false);
                    mSelectBattleShipView = shipView;
                    mSelectBattleShipView.EnableShading(true);
                }
            } else {
                mSelectBattleShipView = shipView;
                mSelectBattleShipView.EnableShading(true);
            }
        }        
        
        private System.Action mOnChangeBattleShipsInFormationCompleted;
        public void ChangeBattleShipsInFormation(List<BattleShipModel> battleShipModelList,System.Action OnChangeBattleShipsCompleted) {
            // Only one completion callback is held; a second call before the first reply replaces
            // it.
            mOnChangeBattleShipsInFormationCompleted = OnChangeBattleShipsCompleted;
            ArrayList battleShipIdList = new ArrayList();
            foreach (BattleShipModel shipModel  in battleShipModelList) {
                battleShipIdList.Add(shipModel.Id);
            }
            Hashtable payload = NetonUtils.CreatePayloadWithCommonParams();
            // The request carries the ship Ids in list order under the random type;
            // OnChangeBattleShipInForamtionResponse applies the server's resulting formation.
            payload.Add("type", "random");
            payload.Add("lineup_id",mCurrentSelectedBattleFormation.Id);
            payload.Add("list", battleShipIdList);
            NetonMsgFleet netonMsgFleet = new NetonMsgFleet(payload);
            NetonUtils.SendNetonMsg(netonMsgFleet,OnChangeBattleShipInForamtionResponse);
        }

        /// <summary>
        /// 显示界面所有飞船的血条
        /// </summary>
        public void ShowAndHideBattleShipTitle(bool enable) {
            for (int index = 0; index < mCurrentSelectedBattleFormation.ShipFormationList.Count; index++) {
                ShipFormationItem item = mCurrentSelectedBattleFormation.ShipFormationList[index];
                ShipView shipView = LocalFleetView.GetBattleShipView(item.shipId);
                // Showing titles uses the same 1.5 height offset as GenerateChessboard; hiding
                // removes them for edit mode.
                if (enable) {
                    BattleShipModel battleShipModel = LocalPlayer.FleetModel.GetBattleShipModel(item.shipId);
                    Vector3 offset = new Vector3(0,1.5f-shipView.FloatInfoTarget.Target.position.y,0);
                    shipView.ShowBattleShipFloatTitle(offset,1,1.2f,battleShipModel,
                                                        UIBattleShipFloatInfo.ViewMode.BattleShip);
                } else {
                    shipView.HideFloatTitle();
                }
            }
        }

        public void OnChangeBattleShipButtonClick() {
            // 关闭技能描述
            if(Common.UIShipSkill.Instance.gameObject.activeSelf 
               && Common.UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount){
                Common.UIShipSkill.Instance.Hide();
            }
            if (mSelectBattleShipView != null) {
                mSelectBattleShipView.EnableShading(false);
                mSelectBattleShipView = null;
            }
            // The selection is cleared first and the selected formation object is passed to the
            // pushed screen as its argument.
            UIMgr.Instance.Push("UIChangeBattleShip", null, false, new object[]{mCurrentSelectedBattleFormation});
        }

        public void OnRotateButtonClick() {
            // Requires a selected ship; the rotate button is only made visible while one is
            // selected.
            ShipShapeCellControl cellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
            cellControl.RotateShip();
        }

        public void OnCompleteButtonClick() {
            if (mSelectBattleShipView != null) {
                ShipShapeCellControl cellControl = mSelectBattleShipView.ShipGameObject.GetComponent<ShipShapeCellControl>();
                // Ignored while the selected ship is still being dragged, so its position is final
                // before saving.
                if(cellControl.mState == ShipShapeCellControl.ShipShapeEditState.Drag){
                    return;
                }
                // An illegal placement is not saved as is; confirming the alert restores the
                // backup, rebuilds the board and saves the restored formation instead.
                if (!cellControl.shipPositionisLegal) {
                    UIMessageBox.Instance.Show (UIMessageBox.Title_Alert, MyLocalization.GetString ("text_lineupisnotlegal_des"), UIMessageBox.Btn_Sure, () => {
                        mCurrentSelectedBattleFormation.DumpFrom(mBattleFormationBackupBeforeEnterEditMode);
                        GenerateChessboard();
                        // 发送持久化-还原方法指阵型
                        SendSaveCurrentFleetBattleFormationMsg();
                        // 编辑状态转为普通状态
                        mChessboard.UpdateChessboardAllCellsStatus();
                        SetAllBattleShipDeactiveAllCell();
                    }, null);                    
                    return;
                }
            }
            // With a legal or no selected ship the formation is saved; the switch to normal mode
            // happens in OnSaveCurrentFleetBattleFormationResponse once the server accepts.
            SendSaveCurrentFleetBattleFormationMsg();
            // 编辑状态转为普通状态
            mChessboard.UpdateChessboardAllCellsStatus();
            SetAllBattleShipDeactiveAllCell();
        }

        public void OnBackFleetButtonClick() {
            // A null backup means edit mode was never completed in this session, so there is
            // nothing to compare or restore.
            if (mBattleFormationBackupBeforeEnterEditMode == null) {
                return;
            }
            // With changes, Leave discards them through CancelSaveBattleShipFormation and Save
            // goes through OnCompleteButtonClick; without changes the screen leaves edit mode at
            // once.
            if (BattleShipFormationIsChange(mCurrentSelectedBattleFormation, mBattleFormationBackupBeforeEnterEditMode)) {
                UIMessageBox.Instance.ShowWithTwoButtons(
                    UIMessageBox.Title_Alert,
                    MyLocalization.GetString("text_sure_leave"),
                    UIMessageBox.Btn_Leave,
                    UIMessageBox.Btn_Save,
                    CancelSaveBattleShipFormation,
                    OnCompleteButtonClick,
                    null,
                    null
                );
            } else {
                CancelSaveBattleShipFormation ();
            }
        }
        private void CancelSaveBattleShipFormation() {
            // Restores the pre-edit formation into the same object, rebuilds the board, clears
            // indicators and selection, then rotates the camera back to normal mode like a
            // successful save.
            mCurrentSelectedBattleFormation.DumpFrom(mBattleFormationBackupBeforeEnterEditMode);
            GenerateChessboard();
            SetAllBattleShipDeactiveAllCell();
            // 取消飞船选择状态
            if (mSelectBattleShipView != null) {
                mSelectBattleShipView.EnableShading(false);
                mSelectBattleShipView = null;                
            }
            MainCamera mainCamera = UnityEngine.Camera.main.gameObject.GetComponent<MainCamera>();
            if (mainCamera != null) {
                boxColliderTransform.gameObject.SetActive(true);
                Vector3 targetCameraPosition;
                Vector3 targetLookAt;
                Vector3 sideOfW = Vector3.Cross(Vector3.up, UnityEngine.Camera.main.transform.localPosition - mainCamera.CameraParams._lookAt);
                Vector3 targetLookAtForward = Quaternion.AngleAxis(40, sideOfW) * Vector3.down;
                Quaternion rotation = Quaternion.LookRotation(targetLookAtForward,Vector3.Cross(sideOfW,targetLookAtForward));
                float targetDistance = GetTargetDistance(cameraAdjustViewPort, rotation, out targetCameraPosition, out targetLookAt);
                mainCamera.MainCameraRotateAroundPoint(SailCraftGlobalConfig.Instance.lineUpCameraRotateAngle, DisplayNormalModeUI, MainCamera.MainCameraRotateStatus.Counterclockwise, true, targetLookAt, true, targetDistance);
            }
            // Cell status is updated right away, while the rotation still runs.
            mChessboard.UpdateChessboardAllCellsStatus();
        }

        /// <summary>
        /// 唯一点 判断当前位置与之前的位置一样
        /// </summary>
        /// <param name="nowFormation">Now formation.</param>
        /// <param name="originFormation">Origin formation.</param>
        private bool BattleShipFormationIsChange(BattleFormation nowFormation, BattleFormation originFormation) {
            // 1判断障碍物
            if (nowFormation.FillerList.Count == originFormation.FillerList.Count) {
                // Any difference in filler count, or any filler of the current formation not found
                // in the original, counts as a change.
                foreach (CellInChessBoardIndex item in nowFormation.FillerList) {
                    if (!item.PostitionListContains(originFormation.FillerList, item)) {
                        return true;
                    }
                }
            } else {
                return true;
            }
            // 2判断阵型位置飞船的方向
            if (nowFormation.ShipFormationList.Count == originFormation.ShipFormationList.Count) {
                // Ship counts must match; then each ship's live placement from its drag control is
                // compared with the original item bearing the same shipId, and the first
                // difference counts as a change.
                for (int nowFormationIndex = 0; nowFormationIndex < nowFormation.ShipFormationList.Count; nowFormationIndex++) {
                    ShipFormationItem item = nowFormation.ShipFormationList[nowFormationIndex];
                    ShipView shipview = LocalFleetView.GetBattleShipView(item.shipId);
                    // The live control's item is used instead of the formation list entry, so an
                    // unsaved drag or rotation is detected.
                    ShipFormationItem nowShipFormationItem = shipview.ShipComponent.ShipShapeCellControl.NowShipFormaitonItem;
                    for (int orginFormationIndex = 0; orginFormationIndex < originFormation.ShipFormationList.Count; orginFormationIndex++) {
                        ShipFormationItem originShipFormationItem = originFormation.ShipFormationList[orginFormationIndex];
                        // 船的ID相同再判断方向是否一致
                        if (nowShipFormationItem.shipId == originShipFormationItem.shipId) {
                            if (!nowShipFormationItem.ShipFormationItemIsSame(nowShipFormationItem, originShipFormationItem)) {
                                // 如果发现不相同直接返回
                                return true;
                            }
                        }
                    }
                }
            } else {
                return true;
            }            
            return false;
        }

        public void OnHpButtonClick() {
            // The HP, sea area and luck buttons each show a localized explanation anchored below
            // their own sprite.
            UIPopMessage.Instance.ShowPopMessage
                (
                    UIPopMessage.ShowType.Normal,
				    MyLocalization.GetString ("text_mothership_attr_hp_des"),
                    spriteHP.gameObject.GetComponent<UIWidget>(),
                    Vector3.zero,
                    RelativePivot.Bottom,
				    true,
				    null
                );
        }
        
        public void OnSeaAreaButtonClick() {
            UIPopMessage.Instance.ShowPopMessage
            (
                UIPopMessage.ShowType.Normal,
                MyLocalization.GetString("text_battleship_supplyarea_des"),
                spriteSeaArea.gameObject.GetComponent<UIWidget>(),
                Vector3.zero,
                RelativePivot.Bottom,
                true,
                null
            );
        }
        
        public void OnLuckValueButtonClick() {
            UIPopMessage.Instance.ShowPopMessage
            (
                UIPopMessage.ShowType.Normal,
                MyLocalization.GetString("text_battleship_luckyvalue_des"),
                spriteLuck.gameObject.GetComponent<UIWidget>(),
                Vector3.zero,
                RelativePivot.Bottom,
                true,
                null
            );
        }
    }
}
