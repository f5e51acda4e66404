/*
 * Shows the rival player's battle formation on a sandbox board, with a list of their ships beside
 * it. On open it builds a board under a dummy point parented to the local fleet view and places
 * the rival's ship views on it with floating titles. It then fills the UI grid with the rival's
 * battle ships in sorted order and frames the main camera on the board's four corner cells.
 * Picking a ship toggles its shading and the skill panel. On close it despawns the previewed ships
 * and cells, destroys the board object and pushes the lobby state captured in OnInit.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.GameState;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Game.UI.BattleHud;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Game.Camera;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIViewRivalLineup : UINode
    {
        /// <summary>
        /// Rival battle ships shown in the grid, in sorted order; SetData clears and refills it on
        /// every open.
        /// </summary>
        private List<BattleShipModel> mBattleShipList = new List<BattleShipModel>();

        public UILabel labelRivalName;

        //////////////////////////////////////////////////////////////////////////
        //
        // 棋盘矩阵相关
        //
        // 沙盘停靠点：沙盘会附着在这个节点上，移动这个节点，整体沙盘会跟着移动
        Material mShipSeaAreaCellMat;                                       // 棋盘材质

        /// <summary>
        /// Created once and reused across openings; because it is parented to the local fleet view
        /// transform, the board moves with that fleet view.
        /// </summary>
        Transform mChessboardDummyPoint;
        /// <summary>
        /// Root object returned by ChessBoard.Init; destroyed both when a new board replaces it and
        /// in OnCloseNode.
        /// </summary>
        GameObject mChessboardGameObject;
        ChessBoard mChessboard;
        /// <summary>
        /// Ship currently shaded and showing the skill panel, or null when nothing is selected.
        /// </summary>
        ShipView mSelectShipView;

        public UILabel labelRivalLevel;
        public UIGrid grideBattleShip;
        public GameObject gameObjectBattleShipItem;
        public UIWidget panelRealWidget;
        public UIWidget cameraAdjustViewPort;
        /// <summary>
        /// Taken from the first OnInit parameter and pushed onto the state machine when the node
        /// closes.
        /// </summary>
        LobbyState lobbyState;

        //设置为静态
        static UIViewRivalLineup mInstance;


        //提供单例
        public static UIViewRivalLineup Instance
        {
            get
            {
                return mInstance;
            }
        }
        public static bool IsActive
        {
            get
            {
                // True only while an instance exists and its object is active in the hierarchy.
                return (mInstance != null && mInstance.gameObject.activeInHierarchy);
            }
        }

        #region Engine Function
        public override bool OnInit(params object[] param)
        {
            // The lobby state parameter is optional; without it the field keeps its previous
            // value.
            if (param.Length > 0)
            {
                lobbyState = (LobbyState)param[0];
            }

            return base.OnInit(param);
        }

        void Awake()
        {
            mInstance = this;
            // If the bundle is not loaded, the cell material stays unset and PlaceAllCells
            // receives null.
            UnityEngine.AssetBundle abTmp = AssetBundleMgr.Instance.GetAssetBundle("battledefault.assetbundle");
            if (abTmp != null)
	        {
                mShipSeaAreaCellMat = abTmp.LoadAsset("mtr_cell_enemy_default") as Material;
	        }
        }

        void OnDestory()
        {
            mInstance = null;
        }

        public override void OnOpenNode()
        {
            base.OnOpenNode();
            HomeTown.Instance.SetFleetSeaSurfaceActive(true);

            // The board must exist before SetupCamera, because the camera framing reads the
            // board's corner cells.
            GenerateChessboard();

            SetData();

            SetupCamera();
        }

        void GenerateChessboard()
        {
            PlayerModel tmpPlayerModel = BattleProcess.Instance.RivalPlayer;
            FleetView tmpFleetView = RoomMgr.Instance.GetFleetView(tmpPlayerModel);
            // Cells and preview ships from a previous opening are released before the board is
            // rebuilt.
            if (mChessboard != null)
            {
                mChessboard.DespawnAllCells();
            }
            #region 结束之前Chessboard以及显现的战舰

            if (mChessboardGameObject != null)
            {
                // 结束上一局阵型的预览
                tmpFleetView.DespawnInFormationBattleShips();
                Destroy(mChessboardGameObject);
            }

            #endregion

            // 创建阵型沙盘的停靠点
            if (mChessboardDummyPoint == null)
            {
                mChessboardDummyPoint = new GameObject("RivalBattleFormationChessboardDummy").transform;
                mChessboardDummyPoint.parent = ShareData.Instance.LocalFleetView.transform;
            }
            // A new board is made on each opening and placed at the dummy point's origin, then
            // turned 90 degrees and given the cell material.
            mChessboard = new ChessBoard();
           
            Vector3 position = Vector3.zero;
            mChessboardGameObject = mChessboard.Init(mChessboardDummyPoint, position, tmpPlayerModel.CurrentBattleFormation);
            // 转向
            mChessboard.Rotate(-90f);

            // 指定材质
            mChessboard.PlaceAllCells(mShipSeaAreaCellMat);

            // 填充障碍物
            mChessboard.HideAllFillersCell(tmpPlayerModel.CurrentBattleFormation.FillerList);

            // 布置舰船
            for (int i = 0; i < tmpPlayerModel.CurrentBattleFormation.ShipFormationList.Count; i++)
            {
                // Each formation entry's ship view is looked up by ship id in the rival's fleet
                // view, so every id in the formation needs a matching view there.
                ShipFormationItem tmpFormationItem = tmpPlayerModel.CurrentBattleFormation.ShipFormationList[i];

                ShipView shipView = tmpFleetView.GetBattleShipView(tmpFormationItem.shipId);

                mChessboard.PlaceShip(shipView, tmpFormationItem, true);
                
                // Shape-cell editing is set to None, so the placed ships are shown only and cannot
                // be rearranged.
                shipView.ShipComponent.InitShipShapeCellControl(ShipShapeCellControl.LineUpMode.None, tmpPlayerModel.CurrentBattleFormation);
                shipView.ShipComponent.ShipShapeCellControl.SetShipShapeEditState(ShipShapeCellControl.ShipShapeEditState.None);
                
                #region 舰队阵型编辑时需要用到
                
                string titleText, levelText;
                // The cast assumes every ship in the formation holds a BattleShipModel.
                ShipUtils.GetBattleShipTitleAndLevel(((BattleShipModel)shipView.ShipModel).Protype, shipView.ShipModel.Level, out titleText, out levelText);
                Color normalColor = ShipUtils.GetBattleShipTitleTextNormalColor(((BattleShipModel)shipView.ShipModel).Protype.Quality);
                // The vertical offset cancels the float target's world height, so target height
                // plus offset is always 1.5; for a target at y 0.4 the offset is 1.1.
                Vector3 offset = new Vector3(0, 1.5f - shipView.FloatInfoTarget.Target.position.y, 0);
                shipView.ShowCommonFloatTitle(offset, 
                                                    0.1f, 
                                                    1.2f, 
                                                    titleText,
                                                    levelText, 
                                                    normalColor, 
                                                    Color.white, 
                                                    string.Empty, 
                                                    string.Empty
                                                );
                #endregion
            }
        }

        void SetData()
        {
            PlayerModel rivalPlayerModel = BattleProcess.Instance.RivalPlayer;

            labelRivalName.text = rivalPlayerModel.Name;
            labelRivalLevel.text = rivalPlayerModel.Level.ToString();
            mBattleShipList.Clear();
            foreach (ShipFormationItem shipFormationItem in rivalPlayerModel.CurrentBattleFormation.ShipFormationList)
	        {
                // Ids with no battle ship model are logged and skipped, so the grid can hold fewer
                // entries than the formation has ships.
                BattleShipModel battleShipModel = rivalPlayerModel.FleetModel.GetBattleShipModel(shipFormationItem.shipId);
                if (battleShipModel == null)
                {
                    LoggerSingleton<AppLogger>.Warn("Holy Shit, BattleShip: " + shipFormationItem.shipId + " is null");
                    continue;
                }

                mBattleShipList.Add(battleShipModel);
	        }

            mBattleShipList.Sort(EnemyBattleShipComparer.DefaultComparer);

            // Resizes the grid to match the list: with 5 children and 3 ships the first child is
            // destroyed twice; with 1 child and 3 ships two item clones are added. The loop relies
            // on each destroy lowering childCount right away.
            if (grideBattleShip.transform.childCount > mBattleShipList.Count)
            {
                while (grideBattleShip.transform.childCount > mBattleShipList.Count)
                {
                    NGUITools.Destroy(grideBattleShip.transform.GetChild(0));
                }
            }
            else
            {
                while (grideBattleShip.transform.childCount < mBattleShipList.Count)
                {
                    NGUITools.AddChild(grideBattleShip.gameObject, gameObjectBattleShipItem);
                }
            }

            for (int i = 0; i < mBattleShipList.Count; i++)
            {
                // Children without the item component are skipped and keep their current scale.
                UIBattleHud_RivalBattleShipItem uiBattleHud_RivalBattleShipItem = grideBattleShip.GetChild(i).GetComponent<UIBattleHud_RivalBattleShipItem>();
                if (uiBattleHud_RivalBattleShipItem != null)
                {
                    uiBattleHud_RivalBattleShipItem.Refresh(mBattleShipList[i], false, null);

                    grideBattleShip.GetChild(i).transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                }
            }

            // Asks the grid to lay its children out again after the count and scale changes.
            grideBattleShip.repositionNow = true;
        }

        void SetupCamera()
        {
            // The preset is copied first so that its rotation is the one the framing calculation
            // uses.
            UIUtils.CopyPresetCameraParams(UnityEngine.Camera.main, HomeTown.Instance.FleetCameraPreset);

            // 摄像机位置，摄像机朝向的点，摄像机与朝向点的距离
            Vector3 targetCameraPosition = Vector3.zero;
            Vector3 targetLookAt = Vector3.zero;

            float targetDistance = GetTargetDistance(cameraAdjustViewPort, UnityEngine.Camera.main.transform.rotation, out targetCameraPosition, out targetLookAt);

            UnityEngine.Camera.main.transform.position = targetCameraPosition;
            MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<MainCamera>();
            // Look-at and distance are written into the MainCamera parameters so that they match
            // the transform just placed.
            mainCamera.CameraParams._lookAt = targetLookAt;
            mainCamera.CameraParams._distance.z = targetDistance;
        }

        /// <summary>
        /// Picking the selected ship again deselects it. Any other pick clears the old shading,
        /// closes the skill panel and selects the picked ship if it has a ShipComponent. A pick on
        /// anything else leaves no selection and plays no sound.
        /// </summary>
        public override void OnSceneObjectPicked(GameObject shipGameObject)
        {
            if (mSelectShipView != null)
            {
                mSelectShipView.EnableShading(false);

                ShipComponent sc = shipGameObject.GetComponent<ShipComponent>();
                if (sc != null && (sc.ShipView.ShipModel.Id == mSelectShipView.ShipModel.Id))
                {
                    if (UIShipSkill.Instance.gameObject.activeSelf)
                    {
                        // A panel shown in this same frame is left open, so the pick that opened
                        // it does not close it again.
                        if (UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount)
                        {
                            UIShipSkill.Instance.Hide();
                        }
                    }

                    mSelectShipView = null;
                    SoundManager.Instance.PlaySoundEffect("sfx_button_selected_once");
                    return;
                }
            }

            if (UIShipSkill.Instance.gameObject.activeSelf)
            {
                if (UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount)
                {
                    UIShipSkill.Instance.Hide();
                }
            }
            ShipComponent shipComponent = shipGameObject.GetComponent<ShipComponent>();
            if (shipComponent != null)
            {
                mSelectShipView = shipComponent.ShipView;
                UIShipSkill.Instance.Show(mSelectShipView, RelativePivot.Left);
                mSelectShipView.EnableShading(true);
            }
            else
            {
                mSelectShipView = null;
                return;
            }
            SoundManager.Instance.PlaySoundEffect("sfx_button_selected_once");
        }

        /// <summary>
        /// Fits the four corner cells of the board into the viewport widget, then derives the
        /// look-at point on the ground and a clamped distance along the sight line.
        /// </summary>
        float GetTargetDistance(UIWidget viewPortWidget, Quaternion targetCameraQuaternion, out Vector3 targetPosition, out Vector3 targetLookAt)
        {
            // 获取四方格的4个位置
            int chCols = mChessboard.Cols;
            int chRows = mChessboard.Rows;
            // Corners for a board with 6 columns and 4 rows are (0,0), (0,3), (5,0) and (5,3); the
            // board needs at least one row and one column.
            ChessboardCell leftInFront = mChessboard.GetCell(0 ,0);
            ChessboardCell leftInBack = mChessboard.GetCell(0, chRows - 1);
            ChessboardCell rightInFront = mChessboard.GetCell(chCols - 1, 0);
            ChessboardCell rightInBack = mChessboard.GetCell(chCols - 1, chRows - 1);
            Vector3[] allCalPositions = new Vector3[] { 
                                                leftInFront.cellGO.transform.position, 
                                                leftInBack.cellGO.transform.position, 
                                                rightInFront.cellGO.transform.position, 
                                                rightInBack.cellGO.transform.position 
                                            };
            MainCamera mainCameraScript = UnityEngine.Camera.main.GetComponent<MainCamera>();

            // 获取视线方向
            Vector3 targetSight = targetCameraQuaternion * Vector3.forward;

            // 摄像机窗口的视口
            Vector3 widgetPosition = viewPortWidget.transform.localPosition;
            // Widget position and size as fractions of the panel: a 400x250 widget at (100, 50) in
            // a 1000x500 panel gives x 0.1, y 0.1, width 0.4, height 0.5. The *1f keeps the size
            // division from being integer division.
            Rect cameraAdjustPortRect = new Rect(widgetPosition.x / panelRealWidget.width, widgetPosition.y / panelRealWidget.height,
                viewPortWidget.width * 1f / panelRealWidget.width, viewPortWidget.height * 1f / panelRealWidget.height);

            targetPosition = CameraTools.GetAdjustCameraPositionAccurate(UnityEngine.Camera.main, cameraAdjustPortRect, allCalPositions);
            // Moves along the sight line to the y = 0 plane: for a position at y 10 with sight.y
            // -0.5, it moves 20 units forward to reach y 0. sight.y must not be zero.
            targetLookAt = targetPosition - targetPosition.y / targetSight.y * targetSight;

            // 距离控制在范围内
            float tmpDistance = Mathf.Clamp(Vector3.Distance(targetLookAt, targetPosition), mainCameraScript.CameraParams._distance.x + 3, mainCameraScript.CameraParams._distance.y);
            if (tmpDistance < 9)
            {
                tmpDistance = 9;
            }
            // The camera position is recomputed from the look-at point, so it agrees with the
            // clamped distance.
            targetPosition = targetLookAt - targetSight.normalized * tmpDistance;

            return tmpDistance;
        }

        /// <summary>
        /// Pushes x and z half a unit further from the origin and leaves zero components alone: (2,
        /// 1, -3) becomes (2.5, 1, -3.5).
        /// </summary>
        internal void ExtentsCellPosition(ref Vector3 cellPosition)
        {
            float extentsDistance = 0.5f;
            if (cellPosition.x > 0)
            {
                cellPosition.x += extentsDistance;
            }
            else if (cellPosition.x < 0)
            {
                cellPosition.x -= extentsDistance;
            }
            if (cellPosition.z > 0)
            {
                cellPosition.z += extentsDistance;
            }
            else if (cellPosition.z < 0)
            {
                cellPosition.z -= extentsDistance;
            }
        }
        
        /// <summary>
        /// The dummy point is kept for the next opening; the ships, the cells and the board object
        /// are released.
        /// </summary>
        public override void OnCloseNode()
        {
            base.OnCloseNode();
            if (UIShipSkill.Instance.gameObject.activeSelf)
            {
                if (UIShipSkill.Instance.FrameCountSinceWhenShow != Time.frameCount)
                {
                    // This deactivates the panel object directly, where the pick handler calls
                    // Hide.
                    UIShipSkill.Instance.gameObject.SetActive(false);
                }
            }

            PlayerModel tmpPlayerModel = BattleProcess.Instance.RivalPlayer;
            FleetView tmpFleetView = RoomMgr.Instance.GetFleetView(tmpPlayerModel);

            // 结束战舰的阵型预览
            tmpFleetView.DespawnInFormationBattleShips();
            if (mChessboard != null)
            {
                mChessboard.DespawnAllCells();
            }
            if (mChessboardGameObject != null)
            {
                Destroy(mChessboardGameObject);
            }

            GameStateMachine.Instance.Push(lobbyState);
        }

        //关闭按钮
        public void OnCloseButtonClick()
        {
            // Pops every node held by the UI manager, not only this one.
            UIMgr.Instance.PopAll();
        }
        #endregion
    }//E.ps
}
