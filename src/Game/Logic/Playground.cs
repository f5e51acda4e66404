/*
 * Builds and runs the visible field of a two-player grid battle. It loads cell materials and
 * installation prefabs from an asset bundle, creates one ChessBoard per player keyed by uin, and
 * places each fleet's ship views on it. It then updates cell materials, FX, text and skill
 * indicators as hit results arrive. Start runs setup in a fixed order (prefabs, sea surface,
 * camera, formations, status refresh, state init), and GameOver tears those pieces down. Most
 * public methods look up a board in mChessBoardDict by owner uin, so LoadBattleFormation must have
 * run for that uin first. Live skill results go through HandleHitCellStatusChanged and stored
 * BattleStatus snapshots through RefreshPlayerChessboardCellStatus.
 */
namespace Telnenex.SailCraft.Game.Logic
{
    using DG.Tweening;
    using Telnenex.SailCraft.AssetBundle;
    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Game.Base;
    using Telnenex.SailCraft.Game.Battle;
    using Telnenex.SailCraft.Game.Camera;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Game.GameState;
    using Telnenex.SailCraft.Game.SeaSurface;
    using Telnenex.SailCraft.Game.ShipModels;
    using Telnenex.SailCraft.Game.Ships;
    using Telnenex.SailCraft.Game.UI;
    using Telnenex.SailCraft.Game.View;
    using Telnenex.SailCraft.Skill;
    using Telnenex.SailCraft.Skill.Indicator;
    using Telnenex.SailCraft.Structs;
    using Telnenex.SailCraft.Utils;
    using SWS;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Unity component that owns both players' boards, the marker caches and the loaded cell
    /// materials for one battle scene; Awake keeps a single copy reachable through Instance and
    /// OnDestroy releases it.
    /// </summary>
    public class Playground : MonoBehaviour
    {
        /// <summary>
        /// Default distance on x of each board from the origin. The spawn points start at -3.6 and
        /// +3.6, and the ship move-in methods fall back to plus or minus this value when the sea
        /// surface has no fleet target node. AdjustChessBoardSpawnPoints overwrites the spawn x
        /// values before the boards are built.
        /// </summary>
        private const float DEFAULT_CHESSBOARD_CENTER = 3.6f;
        private static Playground mInstance = null;
        /// <summary>
        /// Passed unchanged to MainCamera.AutoAjustCameraDistance by AdjustCamera. Whatever is
        /// assigned here before AdjustCamera runs is what the camera calls when that move ends, and
        /// it may be null.
        /// </summary>
        public Telnenex.SailCraft.Game.Camera.MainCamera.SpringZoomEndCabllback onZoomCameraEndCallback;
        [SerializeField]
        private GameObject mPrefabTorpedo;
        /// <summary>
        /// These asset names double as keys of mCellMaterialsDict, so
        /// CreateXXBurstSkillHitCellMarker can look up any of the materials by the same string it
        /// was loaded with.
        /// </summary>
        public const string MATERIAL_CELL_RIVAL_DEFAULT = "mtr_cell_enemy_default";
        public const string MATERIAL_CELL_RIVAL_MISS = "mtr_cell_enemy_hit_miss";
        public const string MATERIAL_CELL_RIVAL_HIT = "mtr_cell_enemy_hit";
        public const string MATERIAL_CELL_RIVAL_INVESTIGATE = "mtr_cell_enemy_investigate";
        [SerializeField]
        private Material mRivalCellDefaultMaterial;
        [SerializeField]
        private Material mRivalCellMissMaterial;
        [SerializeField]
        private Material mRivalCellHitMaterial;
        [SerializeField]
        private Material mRivalCellInvestigateMaterial;
        public const string MATERIAL_CELL_SELF_DEFAULT = "mtr_cell_self_default";
        public const string MATERIAL_CELL_SELF_HIT = "mtr_cell_self_hit";
        public const string MATERIAL_CELL_SELF_MISS = "mtr_cell_self_hit_miss";
        public const string MATERIAL_CELL_SELF_INVESTIGATE = "mtr_cell_self_investigate";
        /// <summary>
        /// The taken material marks local cells covered by a ship or an installation.
        /// ChangeMaterialOfCellsTakenByShip and
        /// MarkCellTakenBySetInstallationAndRefreshCellMaterial apply it only to the local player's
        /// board.
        /// </summary>
        public const string MATERIAL_CELL_SELF_TAKEN = "mtr_cell_self_ship_related";
        [SerializeField]
        private Material mSelfCellDefaultMaterial;
        [SerializeField]
        private Material mSelfCellHitMaterial;
        [SerializeField]
        private Material mSelfCellMissMaterial;
        [SerializeField]
        private Material mSelfCellInvestigateMaterial;
        [SerializeField]
        private Material mSelfCellTakenMaterial;
        /// <summary>
        /// Root of the sea surface enabled by LoadScene. AdjustIsland and the ship move methods
        /// find named children under it (islands, fleet roots, target nodes), so they can only run
        /// after LoadScene.
        /// </summary>
        private GameObject mBattleSeaSurface;
        public const string CELL_BURNING_LOOP_FX = "ship_burning_01_loop";
        /// <summary>
        /// Render queue of the rival default material. InitPrefabs gives each later cell material
        /// the next higher queue, so in Unity's queue order the eight cell materials draw one after
        /// another: rival default first and self taken last.
        /// </summary>
        public const int BasicCellRenderQ = 0xbaf;
        /// <summary>
        /// Index 0 is the local board's position and index 1 the rival's, matching the two index
        /// constants below. LoadBattleFormation picks between them by isLocalPlayer.
        /// </summary>
        private Vector3[] chessBoardSpawnPoints = new Vector3[] { new Vector3(-DEFAULT_CHESSBOARD_CENTER, 0f, 0f), new Vector3(DEFAULT_CHESSBOARD_CENTER, 0f, 0f) };
        private const int LocalPlayerFleetSpawnPositionIndex = 0;
        private const int RivalPlayerFleetSpawnPositionIndex = 1;
        /// <summary>
        /// Filled only by InitPrefabs with Add, so a second InitPrefabs call would throw on the
        /// repeated keys.
        /// </summary>
        private Dictionary<string, Material> mCellMaterialsDict = new Dictionary<string, Material>();
        /// <summary>
        /// Keys are asset names with their "prefab_" prefix; SpawnSetInstallationGameObject also
        /// accepts a name without it.
        /// </summary>
        private Dictionary<string, GameObject> mSetInstallationObjectPrefabsDict = new Dictionary<string, GameObject>();
        private const float GapChessboardEdgeToPlaygroundCenter = 0.75f;
        /// <summary>
        /// One board per player uin, added by LoadBattleFormation and never removed here. Methods
        /// using the indexer throw KeyNotFoundException for an unknown uin. GetCell,
        /// GetCellTransform, GetCenterCellTransform and GetChessboard check ContainsKey first and
        /// return null instead.
        /// </summary>
        private Dictionary<int, ChessBoard> mChessBoardDict = new Dictionary<int, ChessBoard>();
        /// <summary>
        /// Spawned placement markers per cell: green for allowed and red for forbidden. The two
        /// maps are separate, so one cell may hold both. Each marker stays until
        /// StopCellStateEffect or StopAllCellStateEffect despawns it.
        /// </summary>
        private Dictionary<ChessboardCell, Transform> mGreenCellDict = new Dictionary<ChessboardCell, Transform>();
        private Dictionary<ChessboardCell, Transform> mRedForbidDict = new Dictionary<ChessboardCell, Transform>();
        /// <summary>
        /// Render queue set on every field FX that PlaySkillFieldEffect spawns.
        /// </summary>
        public const int FieldRenderQueue = 3010;

        /// <summary>
        /// Ignores null prefabs and keeps the first prefab registered under a name, so a later call
        /// with the same name changes nothing.
        /// </summary>
        private void AddSetInstallationObjectPrefab(string setInstallationPrefabName, GameObject setInstallationPrefab)
        {
            if ((setInstallationPrefab != null) && !this.mSetInstallationObjectPrefabsDict.ContainsKey(setInstallationPrefabName))
            {
                this.mSetInstallationObjectPrefabsDict.Add(setInstallationPrefabName, setInstallationPrefab);
            }
        }

        /// <summary>
        /// Frames the camera on the larger of the two boards. Rows are compared first; if the local
        /// board has at least as many rows, columns decide. Example: local 8 rows by 6 columns
        /// against rival 6 by 8. Rows don't favour the rival, but 6 &lt; 8 columns does, so the
        /// rival board is framed. Four cells at the indices below are pushed one unit outward in x
        /// and z and handed to the camera with a full-screen viewport rect. The camera eases with
        /// InOutCubic and then calls onZoomCameraEndCallback.
        /// </summary>
        public void AdjustCamera()
        {
            int uin = this.LocalPlayer.Uin;
            if (this.LocalPlayer.CurrentBattleFormationRows < this.RivalPlayer.CurrentBattleFormationRows)
            {
                uin = this.RivalPlayer.Uin;
            }
            else if (this.LocalPlayer.CurrentBattleFormationCols < this.RivalPlayer.CurrentBattleFormationCols)
            {
                uin = this.RivalPlayer.Uin;
            }
            ChessBoard chessboard = this.GetChessboard(uin);
            if (chessboard != null)
            {
                int lastCol = chessboard.Cols - 1;
                int lastRow = chessboard.Rows - 1;
                ChessboardCell bottomLeft = chessboard.GetCell(0, 0);
                ChessboardCell topLeft = chessboard.GetCell(0, lastRow - 1);
                ChessboardCell bottomRight = chessboard.GetCell(lastCol - 1, 0);
                ChessboardCell topRight = chessboard.GetCell(lastCol - 1, lastRow - 1);
                Vector3 center = chessboard.GetCenterWorldPosition();
                Vector3[] corners = new Vector3[4];
                corners[0] = bottomLeft.cellGO.transform.position + new Vector3(-1f, 0f, -1f);
                corners[1] = topLeft.cellGO.transform.position + new Vector3(-1f, 0f, 1f);
                corners[2] = bottomRight.cellGO.transform.position + new Vector3(1f, 0f, -1f);
                corners[3] = topRight.cellGO.transform.position + new Vector3(1f, 0f, 1f);
                MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<MainCamera>();
                mainCamera.AutoAjustCameraDistance(new Rect(0f, 0f, 1f, 1f), corners, 30f, true, 2f, Ease.InOutCubic, this.onZoomCameraEndCallback);
            }
        }

        /// <summary>
        /// Sets the x of both spawn points from the fleet widths: half the column count plus the
        /// edge gap, negative for the local side. With 6 local and 8 rival columns and the 0.75
        /// gap, the local board goes to x = -3.75 and the rival board to x = 4.75. This must run
        /// before LoadBattleFormation reads the points.
        /// </summary>
        private void AdjustChessBoardSpawnPoints(int selfFleetColumns, int rivalFleetColumns)
        {
            float edgeGap = this.ChessboardEdgeGapToPlaygroundCenter;
            this.chessBoardSpawnPoints[0].x = -((selfFleetColumns / 2f) + edgeGap);
            this.chessBoardSpawnPoints[1].x = (rivalFleetColumns / 2f) + edgeGap;
        }

        /// <summary>
        /// Moves the two island children to mirrored z positions beyond the tallest board and
        /// restarts their spline motion. For row = 8 the offset is (8 + 2) / 2 + 0.5 = 5.5, so
        /// island01 sits at z = 5.5 and island02 at z = -5.5, both at world x = 0. Both children
        /// must exist under the sea surface: Find returns null otherwise, and the calls that follow
        /// would fail.
        /// </summary>
        private void AdjustIsland(int row)
        {
            float islandOffsetZ = ((row + 2) / 2f) + 0.5f;
            Transform island01 = this.mBattleSeaSurface.transform.Find("prefab_bf_island01");
            Transform island02 = this.mBattleSeaSurface.transform.Find("prefab_bf_island02");
            // Both islands are registered with the quality manager at the Medium level and moved
            // to the TransparentFX layer before being positioned.
            GraphicQualityManager.GetInstance().EnableEffect(GraphicQualityManager.GraphicQuality.Medium, island01);
            GraphicQualityManager.GetInstance().EnableEffect(GraphicQualityManager.GraphicQuality.Medium, island02);
            NGUITools.SetLayer(island01.gameObject, LayerUtils.LayerTransparentFX);
            NGUITools.SetLayer(island02.gameObject, LayerUtils.LayerTransparentFX);
            Vector3 island01Position = Vector3.zero;
            Vector3 island02Position = Vector3.zero;
            island01Position.z += islandOffsetZ;
            island02Position.z -= islandOffsetZ;
            island01.position = island01Position;
            island02.position = island02Position;
            splineMove island01Move = island01.GetComponentInChildren<splineMove>();
            // Each island's splineMove, if any, is rewound before it starts, so a reused surface
            // begins its path from the start again.
            if (island01Move != null)
            {
                island01Move.ResetToStart();
                island01Move.StartMove();
            }
            splineMove island02Move = island02.GetComponentInChildren<splineMove>();
            if (island02Move != null)
            {
                island02Move.ResetToStart();
                island02Move.StartMove();
            }
        }

        /// <summary>
        /// Keeps the first Playground as the singleton. Any later one logs a warning and destroys
        /// its own GameObject, leaving mInstance on the first.
        /// </summary>
        private void Awake()
        {
            if (mInstance != null)
            {
                LoggerSingleton<AppLogger>.Warn("Playground: Another Playground has already been created previously. " + base.gameObject.name + " is goning to be destroyed.");
                UnityEngine.Object.Destroy(base.gameObject);
            }
            else
            {
                mInstance = this;
            }
        }

        /// <summary>
        /// While enabled, the chessboard cell layer is taken out of UserInput's ignore mask, and
        /// OnDisable puts it back. Both steps are skipped when no UserInput exists.
        /// </summary>
        private void OnEnable()
        {
            if (UserInput.Instance != null)
            {
                UserInput.Instance.ToggleIgnoreLayerMask(LayerUtils.LayerMaskChessBoardCell, false);
            }
        }

        /// <summary>
        /// The setup order matters. InitPrefabs supplies the default cell materials that
        /// LoadBattleFormation paints with, and LoadScene sets mBattleSeaSurface, which
        /// AdjustIsland needs. Formations load only when a game state exists. For a new battle,
        /// buff and field FX are not reapplied, and both fleets' ships and cells are hidden right
        /// after loading. For a resumed battle, the stored status is replayed with FX and
        /// everything stays visible. The current state is then switched to its init sub-state.
        /// </summary>
        private void Start()
        {
            this.InitPrefabs();
            this.LoadScene();
            this.PreAdjustCamera();
            GameState current = GameStateMachine.Instance.Current;
            if (current != null)
            {
                bool isNewBattle = BattleProcess.Instance.BattleFlag == BattleProcess.EnumBattleFlag.StartNewBattle;
                this.LoadPlayersBattleFormation();
                this.RefreshPlayersBattleStatus(!isNewBattle);
                if (isNewBattle)
                {
                    this.HideShipsAndCells(this.LocalPlayer);
                    this.HideShipsAndCells(this.RivalPlayer);
                }
                if (current is GuideState)
                {
                    GuideState guideState = current as GuideState;
                    guideState.SwitchSubState(GameState.SubState.eInit);
                }
                else
                {
                    // Any state that is not a GuideState is cast to BattleState. A different state
                    // type would make the cast null and this call would fail.
                    BattleState battleState = current as BattleState;
                    battleState.SwitchSubState(GameState.SubState.eInit);
                }
            }
            // Created whether or not a game state existed; GameOver destroys it.
            SkillIndicator.NewInstance();
        }

        private void OnDisable()
        {
            if (UserInput.Instance != null)
            {
                UserInput.Instance.ToggleIgnoreLayerMask(LayerUtils.LayerMaskChessBoardCell, true);
            }
        }

        /// <summary>
        /// Clears the singleton only when this object holds it, so destroying a rejected duplicate
        /// leaves the live instance reachable.
        /// </summary>
        private void OnDestroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        /// <summary>
        /// Looks the board up with the indexer, so the owner uin must already be registered; the
        /// null check only guards against a null stored entry.
        /// </summary>
        private void ChangeCellMaterial(int chessboardOwnerPlayerUin, int col, int row, UnityEngine.Material material)
        {
            ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
            if (chessboard != null)
            {
                chessboard.ChangeCellMaterial(material, col, row);
            }
        }

        /// <summary>
        /// Only the local player's board changes: each listed cell of the formation gets the taken
        /// material. For the rival nothing happens, and rival cells keep whatever material they
        /// already had.
        /// </summary>
        public void ChangeMaterialOfCellsTakenByShip(int uin, ShipFormationItem formation)
        {
            PlayerModel localPlayer = this.LocalPlayer;
            if (uin == localPlayer.Uin)
            {
                foreach (CellInChessBoardIndex index in formation.positionList)
                {
                    this.ChangeCellMaterial(uin, index.col, index.row, this.mSelfCellTakenMaterial);
                }
            }
        }

        /// <summary>
        /// For each cell, spawns a red forbidden marker or a green allowed marker from the
        /// chessboard pool, places it at the cell's col and row on the owner's board, and caches it
        /// by cell. A cell whose cached marker is still non-null is skipped, so repeated calls do
        /// not stack markers. An entry holding null is replaced by a fresh spawn. The owner uin
        /// must be registered.
        /// </summary>
        public List<List<UnityEngine.Material>> CreateCellStateEffectMaterialsOnChessBoardCell(int chessboardOwnerPlayerUin, bool isForbiden, params ChessboardCell[] cells)
        {
            ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
            List<List<UnityEngine.Material>> list = new List<List<UnityEngine.Material>>();
            for (int i = 0; i < cells.Length; i++)
            {
                ChessboardCell key = cells[i];
                Transform transform = null;
                if (isForbiden)
                {
                    if (this.mRedForbidDict.ContainsKey(key) && (this.mRedForbidDict[key] != null))
                    {
                        transform = this.mRedForbidDict[key];
                        continue;
                    }
                    transform = VO<ChessboardSpawnPool>.It.SpawnImpossibleShipCell(null);
                    chessboard.PlaceFXAtCell(transform, key.cellInChessBoardIndex.col, key.cellInChessBoardIndex.row);
                    this.mRedForbidDict[key] = transform;
                    continue;
                }
                if (this.mGreenCellDict.ContainsKey(key) && (this.mGreenCellDict[key] != null))
                {
                    transform = this.mGreenCellDict[key];
                    continue;
                }
                transform = VO<ChessboardSpawnPool>.It.SpawnPossibleShipCell(null);
                chessboard.PlaceFXAtCell(transform, key.cellInChessBoardIndex.col, key.cellInChessBoardIndex.row);
                this.mGreenCellDict[key] = transform;
            }
            return list;
        }

        /// <summary>
        /// Takes a cell object from the chessboard pool. When the given name is one of the
        /// MATERIAL_CELL_* keys loaded by InitPrefabs, its sharedMaterial is set to the Material
        /// instance stored under that key. An unknown name leaves the pooled object's material
        /// unchanged.
        /// </summary>
        public GameObject CreateXXBurstSkillHitCellMarker(string cellMarkerMaterialName)
        {
            Transform transform = VO<ChessboardSpawnPool>.It.SpawnInBattleChessboardCell(null);
            GameObject gameObject = transform.gameObject;
            if (this.mCellMaterialsDict.ContainsKey(cellMarkerMaterialName))
            {
                gameObject.GetComponent<Renderer>().sharedMaterial = this.mCellMaterialsDict[cellMarkerMaterialName];
            }
            return gameObject;
        }

        /// <summary>
        /// Despawns the cells on every registered board but keeps the boards in mChessBoardDict, so
        /// PlaceAllCells can fill them again later.
        /// </summary>
        public void DespawnAllChessboardCells()
        {
            foreach (KeyValuePair<int, ChessBoard> pair in this.mChessBoardDict)
            {
                ChessBoard chessboard = pair.Value;
                if (chessboard != null)
                {
                    chessboard.DespawnAllCells();
                }
            }
        }

        /// <summary>
        /// For each ship in the current formation whose view and ShipComponent exist, activates its
        /// GameObject and turns transparency off; EnablePlayerBattleShipsTransparent is the mirror.
        /// Does nothing for a null player or for a fleet without a battle ship list.
        /// </summary>
        public void DisablePlayerBattleShipsTransparent(PlayerModel player)
        {
            if (((player != null) && (player.FleetModel != null)) && (player.FleetModel.BattleShipModelList != null))
            {
                FleetView fleetView = RoomMgr.Instance.GetFleetView(player);
                foreach (ShipFormationItem item in player.CurrentBattleFormation.ShipFormationList)
                {
                    if (item != null)
                    {
                        ShipView battleShipView = fleetView.GetBattleShipView(item.shipId);
                        if ((battleShipView != null) && (battleShipView.ShipComponent != null))
                        {
                            battleShipView.ShipGameObject.SetActive(true);
                            battleShipView.ShipComponent.DisableTransparent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forces all cells to alpha 0 before tweening to 1, so the fade starts from fully hidden
        /// even if an earlier fade stopped half-way. The board's tween runs onCompleted.
        /// DoChessboardCellDisappear does the same from 1 to 0.
        /// </summary>
        public void DoChessboardCellAppear(int playerUin, float duration = 0.5f, TweenCallback onCompleted = null)
        {
            ChessBoard chessboard = this.mChessBoardDict[playerUin];
            if (chessboard != null)
            {
                chessboard.ChangeChessboardCellsAlpha(0f);
                chessboard.DoChessboardCellTweenAlpha(0f, 1f, duration, onCompleted);
            }
        }

        public void DoChessboardCellDisappear(int playerUin, float duration = 0.5f, TweenCallback onCompleted = null)
        {
            ChessBoard chessboard = this.mChessBoardDict[playerUin];
            if (chessboard != null)
            {
                chessboard.ChangeChessboardCellsAlpha(1f);
                chessboard.DoChessboardCellTweenAlpha(1f, 0f, duration, onCompleted);
            }
        }

        /// <summary>
        /// Builds one DOTween sequence whose fade-in tweens are joined, so every ship fades at the
        /// same time. onCompleted is appended and runs after the longest fade. The ship views are
        /// activated only after the tweens are set up. With an empty formation the sequence holds
        /// only the callback.
        /// </summary>
        public void DoFormationShipAppear(int playerUin, TweenCallback onCompleted, float duration = 1.125f)
        {
            PlayerModel player = BattleProcess.Instance.GetPlayer(playerUin);
            Sequence s = DOTween.Sequence();
            foreach (ShipFormationItem item in player.CurrentBattleFormation.ShipFormationList)
            {
                ShipView battleShipView = RoomMgr.Instance.GetFleetView(player).GetBattleShipView(item.shipId);
                Tween t = battleShipView.ShipComponent.ShipMaterial.StartFadeIn(item.BattleShipProtype.Quality, duration, null, 3100);
                s.Join(t);
            }
            s.AppendCallback(onCompleted);
            foreach (ShipFormationItem item in player.CurrentBattleFormation.ShipFormationList)
            {
                ShipView battleShipView = RoomMgr.Instance.GetFleetView(player).GetBattleShipView(item.shipId);
                battleShipView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Joins a fade-out per ship and appends onCompleted after them. The ships' particle
        /// systems are cleared and stopped at once, not at the end of the fade.
        /// </summary>
        public void DoFormationShipDisappear(int playerUin, TweenCallback onCompleted, float duration = 1.125f)
        {
            PlayerModel player = BattleProcess.Instance.GetPlayer(playerUin);
            Sequence s = DOTween.Sequence();
            foreach (ShipFormationItem item in player.CurrentBattleFormation.ShipFormationList)
            {
                ShipView battleShipView = RoomMgr.Instance.GetFleetView(player).GetBattleShipView(item.shipId);
                Tween t = battleShipView.ShipComponent.ShipMaterial.StartFadeOut(item.BattleShipProtype.Quality, duration, true, null);
                s.Join(t);
                ParticleSystem[] particleSystems = battleShipView.ShipGameObject.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    particleSystems[i].Clear();
                    particleSystems[i].Stop();
                }
            }
            s.AppendCallback(onCompleted);
        }

        /// <summary>
        /// Slides the local fleet in along x. Anchors are the "dummy_NN" children of "my_fleet",
        /// tried from dummy_01 up to the child count, with missing names skipped. Each ship is put
        /// on its anchor's position and rotation, starts wave FX and the Move animation, and tweens
        /// by offsetX to its destination. Each tween removes its ship's wave FX when done, and
        /// onCompleted runs after all of them. At least one anchor must exist.
        /// </summary>
        public void DoLocalPlayerShipMoving(float duration, TweenCallback onCompleted)
        {
            LoggerSingleton<AppLogger>.Info("DoLocalPlayerShipMoving");
            List<Transform> anchors = new List<Transform>();
            Transform fleetRoot = this.mBattleSeaSurface.transform.Find("my_fleet");
            for (int i = 1; i <= fleetRoot.childCount; i++)
            {
                Transform anchor = fleetRoot.Find(string.Format("dummy_{0:D2}", i));
                if (anchor != null)
                {
                    anchors.Add(anchor);
                }
            }
            Vector3 targetPos = new Vector3(-DEFAULT_CHESSBOARD_CENTER, 0f, 0f);
            Transform targetNode = this.mBattleSeaSurface.transform.Find("my_fleet_target");
            if (targetNode)
            {
                targetPos = targetNode.position;
            }
            // Shift applied to every ship: target x minus the fleet root's x. With no target node
            // and a root at x = -12, the shift is -3.6 - (-12) = 8.4, so a ship anchored at x =
            // -11 ends at x = -2.6.
            float offsetX = targetPos.x - fleetRoot.position.x;
            Sequence s = DOTween.Sequence();
            PlayerModel player = BattleProcess.Instance.GetPlayer(this.LocalPlayer.Uin);
            List<ShipView> shipViews = RoomMgr.Instance.GetFleetView(player).InFormationBattleShipViewList;
            for (int j = 0; j < shipViews.Count; j++)
            {
                ShipView view = shipViews[j];
                view.ShipGameObject.SetActive(true);
                // Extra ships share the last anchor: with 3 anchors and 5 ships, ships 0, 1 and 2
                // use their own anchors, and ships 3 and 4 both use anchor 2.
                int index = Mathf.Min(j, anchors.Count - 1);
                Transform shipAnchor = anchors[index];
                view.ShipGameObject.transform.position = shipAnchor.position;
                view.ShipGameObject.transform.rotation = shipAnchor.rotation;
                view.ShipComponent.SpawnWaveFX();
                view.ShipComponent.PlayAnimation(ShipAnimatorState.Move, false);
                Vector3 dstPos = this.GetShipMoveInDestination(shipAnchor, offsetX);
                // The lambda captures view, which is declared inside the loop, so each completion
                // despawns the wave FX of its own ship.
                s.Join(view.ShipGameObject.transform.DOMove(dstPos, duration, false).OnComplete<Tweener>(delegate
                {
                    view.ShipComponent.DespawnWaveFX();
                }));
            }
            s.AppendCallback(onCompleted);
        }

        /// <summary>
        /// Same steps as DoLocalPlayerShipMoving for the rival fleet, using the "enemy_fleet" root,
        /// the "enemy_fleet_target" node and +DEFAULT_CHESSBOARD_CENTER as the fallback target x.
        /// </summary>
        public void DoRivalPlayerShipMoving(float duration, TweenCallback onCompleted)
        {
            LoggerSingleton<AppLogger>.Info("DoRivalPlayerShipMoving");
            List<Transform> anchors = new List<Transform>();
            Transform fleetRoot = this.mBattleSeaSurface.transform.Find("enemy_fleet");
            for (int i = 1; i <= fleetRoot.childCount; i++)
            {
                Transform anchor = fleetRoot.Find(string.Format("dummy_{0:D2}", i));
                if (anchor != null)
                {
                    anchors.Add(anchor);
                }
            }
            Vector3 targetPos = new Vector3(DEFAULT_CHESSBOARD_CENTER, 0f, 0f);
            Transform targetNode = this.mBattleSeaSurface.transform.Find("enemy_fleet_target");
            if (targetNode)
            {
                targetPos = targetNode.position;
            }
            float offsetX = targetPos.x - fleetRoot.position.x;
            Sequence s = DOTween.Sequence();
            PlayerModel player = BattleProcess.Instance.GetPlayer(this.RivalPlayer.Uin);
            List<ShipView> shipViews = RoomMgr.Instance.GetFleetView(player).InFormationBattleShipViewList;
            for (int j = 0; j < shipViews.Count; j++)
            {
                ShipView view = shipViews[j];
                view.ShipGameObject.SetActive(true);
                int index = Mathf.Min(j, anchors.Count - 1);
                Transform shipAnchor = anchors[index];
                view.ShipGameObject.transform.position = shipAnchor.position;
                view.ShipGameObject.transform.rotation = shipAnchor.rotation;
                view.ShipComponent.SpawnWaveFX();
                view.ShipComponent.PlayAnimation(ShipAnimatorState.Move, false);
                Vector3 dstPos = this.GetShipMoveInDestination(shipAnchor, offsetX);
                s.Join(view.ShipGameObject.transform.DOMove(dstPos, duration, false).OnComplete<Tweener>(delegate
                {
                    view.ShipComponent.DespawnWaveFX();
                }));
            }
            s.AppendCallback(onCompleted);
        }

        /// <summary>
        /// Lets the board choose the cell; the uin must be registered because the indexer is used.
        /// </summary>
        public ChessboardCell FindCellToHitInPlayerChessboard(int targetChessboardOwnerUin)
        {
            ChessBoard chessboard = this.mChessBoardDict[targetChessboardOwnerUin];
            if (chessboard == null)
            {
                return null;
            }
            return chessboard.FindCellToHit();
        }

        /// <summary>
        /// Tears down the battle view in this order: the skill indicator, transparency on rival
        /// ships, all battle FX and their pool, installations, cell state markers, board cells, and
        /// finally each ship object of both fleets. Rival ships are activated before being
        /// despawned; local ships are despawned as they are. The boards stay in mChessBoardDict.
        /// </summary>
        public void GameOver()
        {
            SkillIndicator.DestroyInstance();
            this.DisablePlayerBattleShipsTransparent(this.RivalPlayer);
            BattleFXMgr.Instance.ClearAllFX();
            VO<BattleFXSpawnPool>.It.DespawnAll();
            VO<BattleFXSpawnPool>.It.DestroyPool();
            BattleSetInstallationObjectMgr.Instance.Clear();
            this.StopAllCellStateEffect();
            this.DespawnAllChessboardCells();
            BattleFormation currentBattleFormation = this.LocalPlayer.CurrentBattleFormation;
            foreach (ShipFormationItem item in currentBattleFormation.ShipFormationList)
            {
                ShipView battleShipView = RoomMgr.Instance.GetFleetView(this.LocalPlayer).GetBattleShipView(item.shipId);
                if ((battleShipView != null) && (battleShipView.ShipGameObject != null))
                {
                    battleShipView.DespawnShipGameObject();
                }
            }
            BattleFormation rivalFormation = this.RivalPlayer.CurrentBattleFormation;
            foreach (ShipFormationItem rivalItem in rivalFormation.ShipFormationList)
            {
                ShipView rivalShipView = RoomMgr.Instance.GetFleetView(this.RivalPlayer).GetBattleShipView(rivalItem.shipId);
                if ((rivalShipView != null) && (rivalShipView.ShipGameObject != null))
                {
                    rivalShipView.ShipGameObject.SetActive(true);
                    rivalShipView.DespawnShipGameObject();
                }
            }
        }

        /// <summary>
        /// Returns two Hashtables, local player first and rival second, each holding "uin" and the
        /// board's CRC32 under "code". Outside the Release server environment, each also carries
        /// the CRC32 text under "crc32". Both boards must be registered, since GetChessboard's
        /// result is used without a null check.
        /// </summary>
        public System.Collections.ArrayList GetPlayersChessboardCrc32Hashtable()
        {
            ArrayList list = new ArrayList();
            Hashtable localEntry = new Hashtable();
            localEntry.Add("uin", this.LocalPlayer.Uin);
            ChessBoard localBoard = this.GetChessboard(this.LocalPlayer.Uin);
            localEntry.Add("code", localBoard.GetCRC32());
            if (LocalConfiguration.Instance.ServerEnvironment != LocalConfiguration.EnumServerEnviroment.Release)
            {
                localEntry.Add("crc32", localBoard.GetCRC32String());
            }
            list.Add(localEntry);
            Hashtable rivalEntry = new Hashtable();
            rivalEntry.Add("uin", this.RivalPlayer.Uin);
            ChessBoard rivalBoard = this.GetChessboard(this.RivalPlayer.Uin);
            rivalEntry.Add("code", rivalBoard.GetCRC32());
            if (LocalConfiguration.Instance.ServerEnvironment != LocalConfiguration.EnumServerEnviroment.Release)
            {
                rivalEntry.Add("crc32", rivalBoard.GetCRC32String());
            }
            list.Add(rivalEntry);
            return list;
        }

        /// <summary>
        /// Returns null instead of throwing when the uin has no board or the stored board is null;
        /// the board decides what an out-of-range col or row gives.
        /// </summary>
        public ChessboardCell GetCell(int chessboardOwnerPlayerUin, int col, int row)
        {
            if (this.mChessBoardDict.ContainsKey(chessboardOwnerPlayerUin))
            {
                ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
                if (chessboard != null)
                {
                    return chessboard.GetCell(col, row);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the stored cell status. The player's uin must be registered, and a null board
        /// entry gives ENone.
        /// </summary>
        public EGridStatus GetCellStatus(PlayerModel player, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[player.Uin];
            if (chessboard != null)
            {
                return chessboard.GetCellStatus(col, row);
            }
            return EGridStatus.ENone;
        }

        /// <summary>
        /// Like GetCell, returns null for an unregistered uin or a null board.
        /// </summary>
        public UnityEngine.Transform GetCellTransform(int chessboardOwnerPlayerUin, int col, int row)
        {
            if (this.mChessBoardDict.ContainsKey(chessboardOwnerPlayerUin))
            {
                ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
                if (chessboard != null)
                {
                    return chessboard.GetCellTransform(col, row);
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to Vector3.zero only for a null stored board; an unregistered uin throws.
        /// </summary>
        public Vector3 GetCellWorldPosition(int chessboardOwnerPlayerUin, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
            if (chessboard != null)
            {
                return chessboard.GetCellWorldPosition(col, row);
            }
            return Vector3.zero;
        }

        public UnityEngine.Transform GetCenterCellTransform(int chessboardOwnerPlayerUin)
        {
            if (this.mChessBoardDict.ContainsKey(chessboardOwnerPlayerUin))
            {
                ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
                if (chessboard != null)
                {
                    return chessboard.GetCenterCellTransform();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown uin, so callers can test whether a board exists.
        /// HideShipsAndCells, PlacePlayerCellsAndShips, RefreshBattleShipsStatus and
        /// GetPlayersChessboardCrc32Hashtable use the result without a null check.
        /// </summary>
        public ChessBoard GetChessboard(int chessboardOwnerUin)
        {
            if (this.mChessBoardDict.ContainsKey(chessboardOwnerUin))
            {
                ChessBoard board = this.mChessBoardDict[chessboardOwnerUin];
                return board;
            }
            return null;
        }

        public Vector3 GetChessboardCenterWorldPosition(int chessboardOwnerPlayerUin)
        {
            ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
            if (chessboard != null)
            {
                return chessboard.GetCenterWorldPosition();
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Chooses the board a skill acts on: the rival's by default, or the local player's when
        /// Skill.CastToSelf says the skill targets its caster. The chosen uin comes back through
        /// the out parameter, so callers can fetch the matching indicator.
        /// </summary>
        public ChessBoard GetLocalPlayerActiveSkillCastTargetChessBoard(int skillId, out int skillCastToTargetPlayerUin)
        {
            skillCastToTargetPlayerUin = this.RivalPlayer.Uin;
            if (Skill.CastToSelf(skillId))
            {
                skillCastToTargetPlayerUin = this.LocalPlayer.Uin;
            }
            ChessBoard board = this.mChessBoardDict[skillCastToTargetPlayerUin];
            return board;
        }

        /// <summary>
        /// Deactivates one cell object on the board; used for excluded cells and for the cells of a
        /// dead ship.
        /// </summary>
        public void HideCell(int chessboardPlayerUin, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[chessboardPlayerUin];
            if (chessboard != null)
            {
                chessboard.SetCellDeactive(col, row);
            }
        }

        /// <summary>
        /// Deactivates each formation ship's object and despawns all of the player's board cells.
        /// Start calls this for a new battle, and PlacePlayerCellsAndShips later brings the cells
        /// and ships back. The board must exist.
        /// </summary>
        private void HideShipsAndCells(PlayerModel player)
        {
            BattleFormation currentBattleFormation = player.CurrentBattleFormation;
            FleetView fleetView = RoomMgr.Instance.GetFleetView(player);
            for (int i = 0; i < currentBattleFormation.ShipFormationList.Count; i++)
            {
                ShipView battleShipView = fleetView.GetBattleShipView(currentBattleFormation.ShipFormationList[i].shipId);
                if (battleShipView.ShipGameObject != null)
                {
                    battleShipView.ShipGameObject.SetActive(false);
                }
            }
            ChessBoard chessboard = this.GetChessboard(player.Uin);
            chessboard.DespawnAllCells();
        }

        /// <summary>
        /// Hides every cell the ship occupied and clears all cell FX on those cells, such as
        /// burning loops; an unknown ship id changes nothing.
        /// </summary>
        private void HideShipTakenCellsAndClearFX(int playerUin, int shipId)
        {
            PlayerModel player = BattleProcess.Instance.GetPlayer(playerUin);
            ShipFormationItem item = player.CurrentBattleFormation.GetShipFormation(shipId);
            if (item != null)
            {
                List<CellInChessBoardIndex> positionList = item.positionList;
                foreach (CellInChessBoardIndex index in positionList)
                {
                    this.HideCell(playerUin, index.col, index.row);
                    BattleFXMgr.Instance.ClearCellFX(playerUin, index.col, index.row);
                }
            }
        }

        /// <summary>
        /// Puts the indicator on the skill's starting cell of the target board chosen by
        /// GetLocalPlayerActiveSkillCastTargetChessBoard.
        /// </summary>
        public void InitLocalPlayerActiveSkillIndicatorInChessboard(int skillId)
        {
            int col;
            int row;
            int chessboardOwnerPlayerUin;
            ChessBoard localPlayerActiveSkillCastTargetChessBoard = this.GetLocalPlayerActiveSkillCastTargetChessBoard(skillId, out chessboardOwnerPlayerUin);
            if (localPlayerActiveSkillCastTargetChessBoard != null)
            {
                SkillIndicator indicator = IndicatorMgr.Instance.GetIndicator(chessboardOwnerPlayerUin, skillId);
                localPlayerActiveSkillCastTargetChessBoard.InitSkillIndicatorSightBeadPosition(indicator, skillId, out col, out row);
            }
        }

        /// <summary>
        /// Loads everything from "battledefault.assetbundle"; when the bundle is missing, nothing
        /// is loaded and the fields keep their inspector values. Each cell material gets its own
        /// render queue, rising by one from BasicCellRenderQ in load order, and is registered in
        /// mCellMaterialsDict even if null. Installation prefabs go into
        /// mSetInstallationObjectPrefabsDict only when found. Call this once: Dictionary.Add throws
        /// on a second call.
        /// </summary>
        public void InitPrefabs()
        {
            UnityEngine.AssetBundle assetBundle = AssetBundleMgr.Instance.GetAssetBundle("battledefault.assetbundle");
            if (assetBundle != null)
            {
                this.mRivalCellDefaultMaterial = assetBundle.LoadAsset(MATERIAL_CELL_RIVAL_DEFAULT) as Material;
                if (this.mRivalCellDefaultMaterial != null)
                {
                    this.mRivalCellDefaultMaterial.renderQueue = BasicCellRenderQ;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_RIVAL_DEFAULT, this.mRivalCellDefaultMaterial);
                this.mRivalCellMissMaterial = assetBundle.LoadAsset(MATERIAL_CELL_RIVAL_MISS) as Material;
                if (this.mRivalCellMissMaterial != null)
                {
                    this.mRivalCellMissMaterial.renderQueue = 0xbb0;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_RIVAL_MISS, this.mRivalCellMissMaterial);
                this.mRivalCellHitMaterial = assetBundle.LoadAsset(MATERIAL_CELL_RIVAL_HIT) as Material;
                if (this.mRivalCellHitMaterial != null)
                {
                    this.mRivalCellHitMaterial.renderQueue = 0xbb1;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_RIVAL_HIT, this.mRivalCellHitMaterial);
                this.mRivalCellInvestigateMaterial = assetBundle.LoadAsset(MATERIAL_CELL_RIVAL_INVESTIGATE) as Material;
                if (this.mRivalCellInvestigateMaterial != null)
                {
                    this.mRivalCellInvestigateMaterial.renderQueue = 0xbb2;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_RIVAL_INVESTIGATE, this.mRivalCellInvestigateMaterial);
                this.mSelfCellDefaultMaterial = assetBundle.LoadAsset(MATERIAL_CELL_SELF_DEFAULT) as Material;
                if (this.mSelfCellDefaultMaterial != null)
                {
                    this.mSelfCellDefaultMaterial.renderQueue = 0xbb3;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_SELF_DEFAULT, this.mSelfCellDefaultMaterial);
                this.mSelfCellHitMaterial = assetBundle.LoadAsset(MATERIAL_CELL_SELF_HIT) as Material;
                if (this.mSelfCellHitMaterial != null)
                {
                    this.mSelfCellHitMaterial.renderQueue = 0xbb4;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_SELF_HIT, this.mSelfCellHitMaterial);
                this.mSelfCellMissMaterial = assetBundle.LoadAsset(MATERIAL_CELL_SELF_MISS) as Material;
                if (this.mSelfCellMissMaterial != null)
                {
                    this.mSelfCellMissMaterial.renderQueue = 0xbb5;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_SELF_MISS, this.mSelfCellMissMaterial);
                this.mSelfCellInvestigateMaterial = assetBundle.LoadAsset(MATERIAL_CELL_SELF_INVESTIGATE) as Material;
                if (this.mSelfCellInvestigateMaterial != null)
                {
                    this.mSelfCellInvestigateMaterial.renderQueue = 0xbb6;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_SELF_INVESTIGATE, this.mSelfCellInvestigateMaterial);
                this.mSelfCellTakenMaterial = assetBundle.LoadAsset(MATERIAL_CELL_SELF_TAKEN) as Material;
                if (this.mSelfCellTakenMaterial != null)
                {
                    this.mSelfCellTakenMaterial.renderQueue = 0xbb7;
                }
                this.mCellMaterialsDict.Add(MATERIAL_CELL_SELF_TAKEN, this.mSelfCellTakenMaterial);
                this.mPrefabTorpedo = assetBundle.LoadAsset("prefab_torpedo") as GameObject;
                // Each installation prefab is registered under the asset name it was loaded by.
                // SpawnSetInstallationGameObject later receives that name with or without the
                // "prefab_" prefix.
                GameObject mortarTowerPrefab = assetBundle.LoadAsset("prefab_mortartower") as GameObject;
                GameObject salvoTowerPrefab = assetBundle.LoadAsset("prefab_salvotower") as GameObject;
                GameObject lifeboatPrefab = assetBundle.LoadAsset("prefab_lifeboat") as GameObject;
                GameObject counterminePrefab = assetBundle.LoadAsset("prefab_countermine") as GameObject;
                GameObject magnetminePrefab = assetBundle.LoadAsset("prefab_magnetmine") as GameObject;
                GameObject ew2aasaDecoyPrefab = assetBundle.LoadAsset("prefab_ew2aasa_decoy") as GameObject;
                GameObject eg3aasaDecoyPrefab = assetBundle.LoadAsset("prefab_eg3aasa_decoy") as GameObject;
                GameObject ev4aasaDecoyPrefab = assetBundle.LoadAsset("prefab_ev4aasa_decoy") as GameObject;
                GameObject burstMarkerPrefab = assetBundle.LoadAsset("prefab_burst_marker") as GameObject;
                this.AddSetInstallationObjectPrefab("prefab_mortartower", mortarTowerPrefab);
                this.AddSetInstallationObjectPrefab("prefab_salvotower", salvoTowerPrefab);
                this.AddSetInstallationObjectPrefab("prefab_lifeboat", lifeboatPrefab);
                this.AddSetInstallationObjectPrefab("prefab_countermine", counterminePrefab);
                this.AddSetInstallationObjectPrefab("prefab_magnetmine", magnetminePrefab);
                this.AddSetInstallationObjectPrefab("prefab_eg3aasa_decoy", eg3aasaDecoyPrefab);
                this.AddSetInstallationObjectPrefab("prefab_ev4aasa_decoy", ev4aasaDecoyPrefab);
                this.AddSetInstallationObjectPrefab("prefab_ew2aasa_decoy", ew2aasaDecoyPrefab);
                this.AddSetInstallationObjectPrefab("prefab_burst_marker", burstMarkerPrefab);
            }
        }

        /// <summary>
        /// Asks the board whether col and row fall inside it; the uin must be registered.
        /// </summary>
        public bool IsCellInPlayerChessboard(int uin, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[uin];
            if (chessboard != null)
            {
                return chessboard.IsCellInChessboard(col, row);
            }
            return false;
        }

        /// <summary>
        /// Plays the Hit animation on each local ship that has a cell among the EHit grids, at most
        /// once per ship per call; the set records ships already animated. For a ship at (2,3) and
        /// (2,4) hit on both cells, the first grid animates it and the second skips it. Grids with
        /// any other status are ignored.
        /// </summary>
        public void LocalPlayerHitShipsPlayHitAnimation(List<GridPos> hitGrids)
        {
            HashSet<ShipView> set = new HashSet<ShipView>();
            PlayerModel localPlayer = this.LocalPlayer;
            FleetView fleetView = RoomMgr.Instance.GetFleetView(localPlayer);
            List<ShipFormationItem> shipFormationList = localPlayer.CurrentBattleFormation.ShipFormationList;
            for (int i = 0; i < hitGrids.Count; i++)
            {
                GridPos pos = hitGrids[i];
                if (pos.status == EGridStatus.EHit)
                {
                    for (int j = 0; j < shipFormationList.Count; j++)
                    {
                        ShipFormationItem item = shipFormationList[j];
                        ShipView battleShipView = fleetView.GetBattleShipView(item.shipId);
                        if ((battleShipView != null) && !set.Contains(battleShipView))
                        {
                            List<CellInChessBoardIndex> positionList = item.positionList;
                            for (int k = 0; k < positionList.Count; k++)
                            {
                                CellInChessBoardIndex shipCell = positionList[k];
                                if ((shipCell.col == pos.colIndexInChessboard) && (shipCell.row == pos.rowIndexInChessboard))
                                {
                                    battleShipView.ShipComponent.PlayAnimation(ShipAnimatorState.Hit, false);
                                    set.Add(battleShipView);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and registers the player's board at the matching spawn point, fills it with that
        /// side's default cell material, and turns the rival board by 180 degrees. Each formation
        /// ship is then placed: local ships always with true, rival ships with
        /// UIBattleHud.IsPlayBack. Visible ships lose shading and their ShipShapeCellControl, and
        /// the local player's ship cells get the taken material. Filler cells are hidden last. A
        /// second call for the same uin throws, because Dictionary.Add rejects the key.
        /// </summary>
        public void LoadBattleFormation(PlayerModel player, bool isLocalPlayer)
        {
            ChessBoard board = new ChessBoard();
            Vector3 localPosition = isLocalPlayer ? this.chessBoardSpawnPoints[0] : this.chessBoardSpawnPoints[1];
            board.Init(base.transform, localPosition, player.CurrentBattleFormation);
            if (isLocalPlayer)
            {
                board.PlaceAllCells(this.mSelfCellDefaultMaterial);
            }
            else
            {
                board.PlaceAllCells(this.mRivalCellDefaultMaterial);
                board.Rotate(180f);
            }
            this.mChessBoardDict.Add(player.Uin, board);
            BattleFormation currentBattleFormation = player.CurrentBattleFormation;
            List<ShipFormationItem> shipFormationList = currentBattleFormation.ShipFormationList;
            foreach (ShipFormationItem item in shipFormationList)
            {
                ShipView battleShipView = RoomMgr.Instance.GetFleetView(player).GetBattleShipView(item.shipId);
                if (isLocalPlayer)
                {
                    board.PlaceShip(battleShipView, item, true);
                }
                else
                {
                    board.PlaceShip(battleShipView, item, UIBattleHud.IsPlayBack);
                }
                if (battleShipView.ShipGameObjectVisible)
                {
                    battleShipView.ShipComponent.EnableShading(false);
                    ShipShapeCellControl component = battleShipView.ShipComponent.GetComponent<ShipShapeCellControl>();
                    if (component)
                    {
                        UnityEngine.Object.Destroy(component);
                    }
                }
                this.ChangeMaterialOfCellsTakenByShip(player.Uin, item);
            }
            board.HideAllFillersCell(currentBattleFormation.FillerList);
        }

        /// <summary>
        /// Spawn points and island positions are adjusted before either board is built, because
        /// LoadBattleFormation reads chessBoardSpawnPoints. The islands use the larger row count of
        /// the two fleets.
        /// </summary>
        private void LoadPlayersBattleFormation()
        {
            PlayerModel rivalPlayer = this.RivalPlayer;
            PlayerModel localPlayer = this.LocalPlayer;
            this.AdjustChessBoardSpawnPoints(localPlayer.CurrentBattleFormationCols, rivalPlayer.CurrentBattleFormationCols);
            int row = Mathf.Max(localPlayer.CurrentBattleFormationRows, rivalPlayer.CurrentBattleFormationRows);
            this.AdjustIsland(row);
            this.LoadBattleFormation(localPlayer, true);
            this.LoadBattleFormation(rivalPlayer, false);
        }

        /// <summary>
        /// Enables only the sea surface named for this pair of players and keeps its root in
        /// mBattleSeaSurface. This must run before any method that searches that root for children.
        /// </summary>
        private void LoadScene()
        {
            string playBattleSeaSurfaceName = GameUtils.GetPlayBattleSeaSurfaceName(this.LocalPlayer, this.RivalPlayer);
            Telnenex.SailCraft.Game.SeaSurface.SeaSurface surface = SeaSurfaceManager.Instance.EnableSingleSurface(playBattleSeaSurfaceName);
            this.mBattleSeaSurface = surface.gameObject;
            UIUtils.LoadSceneCamera(UnityEngine.Camera.main, this.mBattleSeaSurface, "Camera");
        }

        /// <summary>
        /// Repaints an installation's cell by its current status. With ENone, only the local board
        /// gets the taken material; with EHit, each side gets its own hit material; other statuses
        /// keep the material. The cell is then recorded as taken by the installation object, but
        /// only if nothing has claimed it yet, so a cell already taken by a ship or filled stays as
        /// it was.
        /// </summary>
        public void MarkCellTakenBySetInstallationAndRefreshCellMaterial(int targetPlayerUin, GridPos setInstallationGridPos, GameObject setInstallationGameObject)
        {
            PlayerModel player = BattleProcess.Instance.GetPlayer(targetPlayerUin);
            EGridStatus cellStatus = Instance.GetCellStatus(player, setInstallationGridPos.colIndexInChessboard, setInstallationGridPos.rowIndexInChessboard);
            switch (cellStatus)
            {
                case EGridStatus.ENone:
                    if (targetPlayerUin == this.LocalPlayer.Uin)
                    {
                        this.ChangeCellMaterial(targetPlayerUin, setInstallationGridPos.colIndexInChessboard, setInstallationGridPos.rowIndexInChessboard, this.mSelfCellTakenMaterial);
                    }
                    break;

                case EGridStatus.EHit:
                    if (targetPlayerUin == this.LocalPlayer.Uin)
                    {
                        this.ChangeCellMaterial(targetPlayerUin, setInstallationGridPos.colIndexInChessboard, setInstallationGridPos.rowIndexInChessboard, this.mSelfCellHitMaterial);
                    }
                    else
                    {
                        this.ChangeCellMaterial(targetPlayerUin, setInstallationGridPos.colIndexInChessboard, setInstallationGridPos.rowIndexInChessboard, this.mRivalCellHitMaterial);
                    }
                    break;
            }
            ChessboardCell cell = this.GetCell(targetPlayerUin, setInstallationGridPos.colIndexInChessboard, setInstallationGridPos.rowIndexInChessboard);
            if ((cell != null) && (cell.takenStatus == ChessboardCellTakenStatus.None))
            {
                cell.takenStatus = ChessboardCellTakenStatus.Taken;
                cell.takenBy = setInstallationGameObject;
            }
        }

        /// <summary>
        /// Re-places each formation ship on an existing board. The ship object is deactivated
        /// first, then placed with isCurrentPlayer, and its collider is enabled only for the local
        /// player. Visible ships lose shading and ShipShapeCellControl, and the local board
        /// repaints ship cells as taken.
        /// </summary>
        private void PlaceBattleFormactionShip(PlayerModel player, bool isCurrentPlayer)
        {
            ChessBoard chessboard = this.mChessBoardDict[player.Uin];
            BattleFormation currentBattleFormation = player.CurrentBattleFormation;
            List<ShipFormationItem> shipFormationList = currentBattleFormation.ShipFormationList;
            foreach (ShipFormationItem item in shipFormationList)
            {
                ShipView battleShipView = RoomMgr.Instance.GetFleetView(player).GetBattleShipView(item.shipId);
                battleShipView.ShipComponent.gameObject.SetActive(false);
                chessboard.PlaceShip(battleShipView, item, isCurrentPlayer);
                battleShipView.EnableShipCollider(isCurrentPlayer);
                if (battleShipView.ShipGameObjectVisible)
                {
                    battleShipView.ShipComponent.EnableShading(false);
                    ShipShapeCellControl component = battleShipView.ShipComponent.GetComponent<ShipShapeCellControl>();
                    if (component)
                    {
                        UnityEngine.Object.Destroy(component);
                    }
                }
                this.ChangeMaterialOfCellsTakenByShip(player.Uin, item);
            }
        }

        /// <summary>
        /// Does nothing for an unknown uin or an empty cell list, so no marker is spawned in those
        /// cases. PlaceCellStateEffectOnChessBoardWithSequence makes the same call under the same
        /// guard.
        /// </summary>
        public void PlaceCellStateEffectOnChessBoard(int playerUin, bool isForbiden, params ChessboardCell[] cell)
        {
            if (this.mChessBoardDict.ContainsKey(playerUin) && (cell.Length > 0))
            {
                this.CreateCellStateEffectMaterialsOnChessBoardCell(playerUin, isForbiden, cell);
            }
        }

        public void PlaceCellStateEffectOnChessBoardWithSequence(int playerUin, bool isForbiden, params ChessboardCell[] cell)
        {
            if (this.mChessBoardDict.ContainsKey(playerUin) && (cell.Length > 0))
            {
                this.CreateCellStateEffectMaterialsOnChessBoardCell(playerUin, isForbiden, cell);
            }
        }

        /// <summary>
        /// Positions an FX transform at a cell through the board; the uin must be registered.
        /// </summary>
        public void PlaceFXAtChessboardCell(UnityEngine.Transform fxTransform, int uin, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[uin];
            if (chessboard != null)
            {
                chessboard.PlaceFXAtCell(fxTransform, col, row);
            }
        }

        /// <summary>
        /// Same as PlaceFXAtChessboardCell, but uses the board's edge-forward placement.
        /// </summary>
        public void PlaceFXAtChessboardCellEdgeForward(UnityEngine.Transform fxTransform, int uin, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[uin];
            if (chessboard != null)
            {
                chessboard.PlaceFXAtCellEdgeForward(fxTransform, col, row);
            }
        }

        /// <summary>
        /// Re-places the local cells and ships after HideShipsAndCells or DespawnAllChessboardCells
        /// emptied the board.
        /// </summary>
        public void PlaceLocalPlayerCellsAndShips()
        {
            this.PlacePlayerCellsAndShips(this.LocalPlayer);
        }

        /// <summary>
        /// Jumps the local fleet straight to where DoLocalPlayerShipMoving would end, using the
        /// same anchors and offset. It starts wave FX and the Move animation but runs no tween and
        /// has no completion callback.
        /// </summary>
        public void PlaceLocalPlayerShipsAtDstPosition()
        {
            LoggerSingleton<AppLogger>.Info("PlaceLocalPlayerShipsAtDstPosition");
            List<Transform> anchors = new List<Transform>();
            Transform fleetRoot = this.mBattleSeaSurface.transform.Find("my_fleet");
            for (int i = 1; i <= fleetRoot.childCount; i++)
            {
                Transform anchor = fleetRoot.Find(string.Format("dummy_{0:D2}", i));
                if (anchor != null)
                {
                    anchors.Add(anchor);
                }
            }
            Vector3 targetPos = new Vector3(-DEFAULT_CHESSBOARD_CENTER, 0f, 0f);
            Transform targetNode = this.mBattleSeaSurface.transform.Find("my_fleet_target");
            if (targetNode)
            {
                targetPos = targetNode.position;
            }
            float offsetX = targetPos.x - fleetRoot.position.x;
            Sequence sequence = DOTween.Sequence();
            PlayerModel player = BattleProcess.Instance.GetPlayer(this.LocalPlayer.Uin);
            List<ShipView> shipViews = RoomMgr.Instance.GetFleetView(player).InFormationBattleShipViewList;
            for (int j = 0; j < shipViews.Count; j++)
            {
                ShipView view = shipViews[j];
                view.ShipGameObject.SetActive(true);
                int index = Mathf.Min(j, anchors.Count - 1);
                Transform shipAnchor = anchors[index];
                view.ShipGameObject.transform.position = shipAnchor.position;
                view.ShipGameObject.transform.rotation = shipAnchor.rotation;
                view.ShipComponent.SpawnWaveFX();
                view.ShipComponent.PlayAnimation(ShipAnimatorState.Move, false);
                Vector3 dstPos = this.GetShipMoveInDestination(shipAnchor, offsetX);
                view.ShipGameObject.transform.position = dstPos;
            }
        }

        public void PlaceObjectAtChessboardCell(GameObject go, int uin, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[uin];
            if (chessboard != null)
            {
                chessboard.PlaceObjectAtCell(go, col, row);
            }
        }

        /// <summary>
        /// Refills the board with the side's default material, re-places the ships (collider on
        /// only for the local side), and then hides filler cells. Fillers go last, so cells that
        /// PlaceAllCells laid on them end up hidden.
        /// </summary>
        private void PlacePlayerCellsAndShips(PlayerModel player)
        {
            bool isLocalPlayer = player.Uin == this.LocalPlayer.Uin;
            ChessBoard chessboard = this.GetChessboard(player.Uin);
            if (isLocalPlayer)
            {
                chessboard.PlaceAllCells(this.mSelfCellDefaultMaterial);
            }
            else
            {
                chessboard.PlaceAllCells(this.mRivalCellDefaultMaterial);
            }
            BattleFormation currentBattleFormation = player.CurrentBattleFormation;
            this.PlaceBattleFormactionShip(player, isLocalPlayer);
            chessboard.HideAllFillersCell(currentBattleFormation.FillerList);
        }

        /// <summary>
        /// Rival counterpart of PlaceLocalPlayerCellsAndShips.
        /// </summary>
        public void PlaceRivalPlayerCellsAndShips()
        {
            this.PlacePlayerCellsAndShips(this.RivalPlayer);
        }

        /// <summary>
        /// Rival counterpart of PlaceLocalPlayerShipsAtDstPosition, using "enemy_fleet",
        /// "enemy_fleet_target" and +DEFAULT_CHESSBOARD_CENTER as the fallback target x.
        /// </summary>
        public void PlaceRivalPlayerShipsAtDstPosition()
        {
            LoggerSingleton<AppLogger>.Info("PlaceRivalPlayerShipsAtDstPosition");
            List<Transform> anchors = new List<Transform>();
            Transform fleetRoot = this.mBattleSeaSurface.transform.Find("enemy_fleet");
            for (int i = 1; i <= fleetRoot.childCount; i++)
            {
                Transform anchor = fleetRoot.Find(string.Format("dummy_{0:D2}", i));
                if (anchor != null)
                {
                    anchors.Add(anchor);
                }
            }
            Vector3 targetPos = new Vector3(DEFAULT_CHESSBOARD_CENTER, 0f, 0f);
            Transform targetNode = this.mBattleSeaSurface.transform.Find("enemy_fleet_target");
            if (targetNode)
            {
                targetPos = targetNode.position;
            }
            float offsetX = targetPos.x - fleetRoot.position.x;
            Sequence sequence = DOTween.Sequence();
            PlayerModel player = BattleProcess.Instance.GetPlayer(this.RivalPlayer.Uin);
            List<ShipView> shipViews = RoomMgr.Instance.GetFleetView(player).InFormationBattleShipViewList;
            for (int j = 0; j < shipViews.Count; j++)
            {
                ShipView view = shipViews[j];
                view.ShipGameObject.SetActive(true);
                int index = Mathf.Min(j, anchors.Count - 1);
                Transform shipAnchor = anchors[index];
                view.ShipGameObject.transform.position = shipAnchor.position;
                view.ShipGameObject.transform.rotation = shipAnchor.rotation;
                view.ShipComponent.SpawnWaveFX();
                view.ShipComponent.PlayAnimation(ShipAnimatorState.Move, false);
                Vector3 dstPos = this.GetShipMoveInDestination(shipAnchor, offsetX);
                view.ShipGameObject.transform.position = dstPos;
            }
        }

        /// <summary>
        /// Places an installation object at a cell through the board; the uin must be registered.
        /// </summary>
        public void PlaceSetInstallationObject(GameObject installationGameObject, int uin, int col, int row)
        {
            ChessBoard chessboard = this.mChessBoardDict[uin];
            if (chessboard != null)
            {
                chessboard.PlaceSetInstalltionObject(installationGameObject, col, row);
            }
        }

        /// <summary>
        /// Starts the "recon_lock_loop" FX at the grid once per cell. If BattleFXMgr already has it
        /// there, nothing happens; otherwise the spawned FX is registered as an Investigate item
        /// under that cell, so later clears and duplicate checks find it.
        /// </summary>
        public void PlayInvestigateFXAtCell(GridPos grid, SkillChainInfo skillChainInfo)
        {
            string fxPrefabName = "recon_lock_loop";
            if (!BattleFXMgr.Instance.HasFXAtCell(skillChainInfo.targetPlayerUin, grid.colIndexInChessboard, grid.rowIndexInChessboard, fxPrefabName))
            {
                UnityEngine.Transform fxTransform = Instance.PlaySkillFX(skillChainInfo, grid, fxPrefabName);
                if (fxTransform != null)
                {
                    FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.Investigate, fxPrefabName);
                    BattleFXMgr.Instance.AddCellFX(skillChainInfo.targetPlayerUin, grid.colIndexInChessboard, grid.rowIndexInChessboard, fx);
                }
            }
        }

        /// <summary>
        /// Perception counterpart of PlayInvestigateFXAtCell, with "perception_lock_loop"
        /// registered as a Perception item.
        /// </summary>
        public void PlayPerceptionFXAtCell(GridPos grid, SkillChainInfo skillChainInfo)
        {
            string fxPrefabName = "perception_lock_loop";
            if (!BattleFXMgr.Instance.HasFXAtCell(skillChainInfo.targetPlayerUin, grid.colIndexInChessboard, grid.rowIndexInChessboard, fxPrefabName))
            {
                UnityEngine.Transform fxTransform = Instance.PlaySkillFX(skillChainInfo, grid, fxPrefabName);
                if (fxTransform != null)
                {
                    FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.Perception, fxPrefabName);
                    BattleFXMgr.Instance.AddCellFX(skillChainInfo.targetPlayerUin, grid.colIndexInChessboard, grid.rowIndexInChessboard, fx);
                }
            }
        }

        /// <summary>
        /// Spawns a buff FX once per buff key and item name. The owning side is the target, or the
        /// caster for self-cast skills. The FX is anchored on the releasing ship's transform when
        /// that ship is visible, otherwise on the cell of the first hit grid; with neither, a null
        /// point is passed to the pool. A failed spawn only logs a warning.
        /// </summary>
        public void PlaySkillBuffEffect(SkillChainInfo skillChainInfo, SkillFXInfo buffFX)
        {
            if ((buffFX != null) && !string.IsNullOrEmpty(buffFX.fxPrefabName))
            {
                int key = skillChainInfo.targetPlayerUin;
                if (Skill.CastToSelf(skillChainInfo.skillId))
                {
                    key = skillChainInfo.casterPlayerUin;
                }
                PlayerModel player = RoomMgr.Instance.GetPlayer(key);
                FleetView fleetView = RoomMgr.Instance.GetFleetView(player);
                ShipView battleShipView = fleetView.GetBattleShipView(skillChainInfo.releaseByShipId);
                UnityEngine.Transform point = null;
                if ((battleShipView != null) && battleShipView.ShipGameObjectVisible)
                {
                    point = battleShipView.ShipGameObject.transform;
                }
                // The cell fallback goes through GetCellTransform with the same owner uin as the
                // ship lookup, which gives null for an unknown uin.
                if ((point == null) && ((skillChainInfo.hitTargetGridList != null) && (skillChainInfo.hitTargetGridList.Count > 0)))
                {
                    GridPos pos = skillChainInfo.hitTargetGridList[0];
                    UnityEngine.Transform cellTransform = Instance.GetCellTransform(key, pos.colIndexInChessboard, pos.rowIndexInChessboard);
                    if (cellTransform != null)
                    {
                        point = cellTransform;
                    }
                }
                string skillBuffFXKey = BuffSkill.GetSkillBuffFXKey(skillChainInfo);
                string itemName = buffFX.fxPrefabName;
                if (!BattleFXMgr.Instance.HasFXWithKeyAndItemName(skillBuffFXKey, itemName))
                {
                    LoggerSingleton<AppLogger>.Info("PlaySkillBuffEffect effect: {0} with key: {1}", new object[] { buffFX.fxPrefabName, skillBuffFXKey });
                    UnityEngine.Transform fxTransform = VO<BattleFXSpawnPool>.It.SpawnFXToPoint(buffFX.fxPrefabName, point, point);
                    if (fxTransform == null)
                    {
                        LoggerSingleton<AppLogger>.Warn(string.Format("PlaySkillBuffEffect: {0} with key {1} is missing.", buffFX.fxPrefabName, skillBuffFXKey));
                    }
                    else
                    {
                        FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.Buff, itemName);
                        BattleFXMgr.Instance.AddFXWithKey(skillBuffFXKey, fx);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a field FX for a cast grid unless the installation key already has an FX with
        /// this item name, which is built from col, row and prefab name. The FX goes to the cell's
        /// forward edge or to the cell itself depending on castTarget; any other target leaves it
        /// where the pool spawned it. It is registered under the installation key only when the key
        /// is non-empty; otherwise a warning is logged and the FX stays unregistered.
        /// </summary>
        public void PlaySkillFieldEffect(SkillChainInfo skillChainInfo, SkillFXInfo fieldFX, GridPos castGrid)
        {
            if ((fieldFX != null) && !string.IsNullOrEmpty(fieldFX.fxPrefabName))
            {
                int colIndexInChessboard = castGrid.colIndexInChessboard;
                int rowIndexInChessboard = castGrid.rowIndexInChessboard;
                string setInstallationObjectKey = castGrid.setInstallationObjectKey;
                string skillFieldFXItemName = BuffSkill.GetSkillFieldFXItemName(castGrid.colIndexInChessboard, castGrid.rowIndexInChessboard, fieldFX.fxPrefabName);
                if (!BattleFXMgr.Instance.HasFXWithKeyAndItemName(setInstallationObjectKey, skillFieldFXItemName))
                {
                    UnityEngine.Transform fxTransform = VO<BattleFXSpawnPool>.It.SpawnFX(fieldFX.fxPrefabName);
                    Telnenex.SailCraft.Utils.Utils.SetRenderQueue(fxTransform, FieldRenderQueue);
                    if (fxTransform != null)
                    {
                        int skillId = skillChainInfo.skillId;
                        int key = skillChainInfo.targetPlayerUin;
                        if (Skill.CastToSelf(skillId))
                        {
                            key = skillChainInfo.casterPlayerUin;
                        }
                        if (fieldFX.castTarget == SkillFXCastTarget.CellEdgeForward)
                        {
                            this.PlaceFXAtChessboardCellEdgeForward(fxTransform.transform, key, colIndexInChessboard, rowIndexInChessboard);
                        }
                        else if (fieldFX.castTarget == SkillFXCastTarget.CellField)
                        {
                            this.PlaceFXAtChessboardCell(fxTransform.transform, key, colIndexInChessboard, rowIndexInChessboard);
                        }
                    }
                    if (!string.IsNullOrEmpty(setInstallationObjectKey) && (fxTransform != null))
                    {
                        FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.Buff, skillFieldFXItemName);
                        BattleFXMgr.Instance.AddFXWithKey(setInstallationObjectKey, fx);
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Warn(string.Format("PlaySkillFieldEffect: {0} with key: {1} is missing.", fieldFX.fxPrefabName, setInstallationObjectKey));
                    }
                }
            }
        }

        /// <summary>
        /// The three overloads chain: a GridPos is split into col and row, a SkillChainInfo is
        /// turned into the board owner's uin (caster for self-cast, target otherwise), and the uin
        /// form spawns and places the FX.
        /// </summary>
        public UnityEngine.Transform PlaySkillFX(SkillChainInfo skillChainInfo, GridPos gridPos, string fxPrefabName)
        {
            return this.PlaySkillFX(skillChainInfo, gridPos.colIndexInChessboard, gridPos.rowIndexInChessboard, fxPrefabName);
        }

        /// <summary>
        /// Returns null without placing anything when the pool cannot spawn the prefab. Otherwise
        /// the FX sits on the cell and is returned for the caller to register.
        /// </summary>
        public UnityEngine.Transform PlaySkillFX(int skillCastToTargetPlayerUin, int colIndexInChessboard, int rowIndexInChessboard, string fxPrefabName)
        {
            UnityEngine.Transform fxTransform = VO<BattleFXSpawnPool>.It.SpawnFX(fxPrefabName);
            if (fxTransform != null)
            {
                this.PlaceFXAtChessboardCell(fxTransform.transform, skillCastToTargetPlayerUin, colIndexInChessboard, rowIndexInChessboard);
            }
            return fxTransform;
        }

        public UnityEngine.Transform PlaySkillFX(SkillChainInfo skillChainInfo, int colIndexInChessboard, int rowIndexInChessboard, string fxPrefabName)
        {
            int skillId = skillChainInfo.skillId;
            int key = skillChainInfo.targetPlayerUin;
            if (Skill.CastToSelf(skillId))
            {
                key = skillChainInfo.casterPlayerUin;
            }
            return this.PlaySkillFX(key, colIndexInChessboard, rowIndexInChessboard, fxPrefabName);
        }

        /// <summary>
        /// Runs through a coroutine so the text can wait. With a delay of 0 or less, the text is
        /// placed during this call, since a coroutine runs synchronously up to its first yield.
        /// Unity stops the coroutine if this GameObject is deactivated or destroyed, so a pending
        /// delayed text is then never shown.
        /// </summary>
        public void PlaySkillTextAnimationDelayed(SkillChainInfo skillInfo, int cellIndexInChessboard, int rowIndexInChessboard, string text, bool showTextRed = false, float delay = 0f)
        {
            base.StartCoroutine(this.PlaySkillTextAnimationDelayedRoutine(skillInfo, cellIndexInChessboard, rowIndexInChessboard, text, showTextRed, delay));
        }

        private IEnumerator PlaySkillTextAnimationDelayedRoutine(SkillChainInfo skillInfo, int cellIndexInChessboard, int rowIndexInChessboard, string text, bool showTextRed = false, float delay = 0f)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            // The board is the caster's for self-cast skills and the target's otherwise, as in
            // PlaySkillFX.
            int skillId = skillInfo.skillId;
            int targetPlayerUin = skillInfo.targetPlayerUin;
            if (Skill.CastToSelf(skillInfo.skillId))
            {
                targetPlayerUin = skillInfo.casterPlayerUin;
            }
            this.PlayTextAnimation(text, targetPlayerUin, cellIndexInChessboard, rowIndexInChessboard, showTextRed);
        }

        /// <summary>
        /// Null or empty text is logged and skipped. Otherwise the board places the text at the
        /// cell and the call is logged. The owner uin must be registered.
        /// </summary>
        public void PlayTextAnimation(string text, int chessboardOwnerPlayerUin, int colIndexInChessboard, int rowIndexInChessboard, bool showTextRed = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                LoggerSingleton<AppLogger>.Info("Play empty text animation in {0}'s cell: ({1}, {2}), just skip it", new object[] { chessboardOwnerPlayerUin, colIndexInChessboard, rowIndexInChessboard });
            }
            else
            {
                ChessBoard chessboard = this.mChessBoardDict[chessboardOwnerPlayerUin];
                if (chessboard != null)
                {
                    chessboard.PlaceTextAnimation(text, colIndexInChessboard, rowIndexInChessboard, showTextRed);
                    LoggerSingleton<AppLogger>.Info("PlayTextAnimation {0} in {1}'s cell: ({2}, {3})", new object[] { text, chessboardOwnerPlayerUin, colIndexInChessboard, rowIndexInChessboard });
                }
            }
        }

        /// <summary>
        /// Always instantiates a torpedo and returns its transform, even when the board entry is
        /// null. Its yaw is the board root's yaw minus 90 degrees, so a root yaw of 180 gives the
        /// torpedo 90. The board then runs the torpedo animation from the start cell to the end
        /// cell with the hit data.
        /// </summary>
        public UnityEngine.Transform PlayTorpedoFX(int uin, int torpedoHitStartCellColIndex, int torpedoHitStartCellRowIndex, int torpedoHitEndCellColIndex, int torpedoHitEndCellRowIndex, List<CellInChessBoardIndex> hitCellsHasObject, int hit, SkillChainInfo skillChainInfo, CastingParams castingParams)
        {
            GameObject torpedo = UnityEngine.Object.Instantiate<GameObject>(this.mPrefabTorpedo);
            ChessBoard chessboard = this.mChessBoardDict[uin];
            if (chessboard != null)
            {
                Vector3 eulerAngles = chessboard.RootTransform.eulerAngles;
                torpedo.transform.eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y - 90f, eulerAngles.z);
                chessboard.PlayTorpedoFXAnimation(torpedo, torpedoHitStartCellColIndex, torpedoHitStartCellRowIndex, torpedoHitEndCellColIndex, torpedoHitEndCellRowIndex, hitCellsHasObject, hit, skillChainInfo, castingParams);
            }
            return torpedo.transform;
        }

        /// <summary>
        /// Applies a large fixed zoom step to the main camera before the formations load;
        /// AdjustCamera later moves the camera to fit the chosen board.
        /// </summary>
        private void PreAdjustCamera()
        {
            MainCamera mainCamera = UnityEngine.Camera.main.GetComponent<MainCamera>();
            mainCamera.Zoom(-1000f);
        }

        /// <summary>
        /// Applies one live grid result to the board of the player the skill acts on (caster for
        /// self-cast, target otherwise) and returns grid.status unchanged. The status is stored
        /// first. EInvestigate and EPerception only repaint the cell, and EExclude hides it. A ship
        /// hit gets the hit material and one burning loop FX, unless the cell's ship is already
        /// dead. A water miss gets the miss material. Other combinations only store the status.
        /// </summary>
        public EGridStatus HandleHitCellStatusChanged(SkillChainInfo skillChainInfo, GridPos grid)
        {
            PlayerModel localPlayer = this.LocalPlayer;
            PlayerModel player = null;
            if (Skill.CastToSelf(skillChainInfo.skillId))
            {
                player = BattleProcess.Instance.GetPlayer(skillChainInfo.casterPlayerUin);
            }
            else
            {
                player = BattleProcess.Instance.GetPlayer(skillChainInfo.targetPlayerUin);
            }
            Instance.SetCellStatus(player, grid.colIndexInChessboard, grid.rowIndexInChessboard, grid.status);
            if (grid.status == EGridStatus.EInvestigate)
            {
                this.ChangeCellMaterial(player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard, this.GetMaterialByGridStatus(player.Uin, grid.status));
                return grid.status;
            }
            // EPerception does not return here, but every check below needs EHit or EMiss, so
            // nothing else happens for it.
            if (grid.status == EGridStatus.EPerception)
            {
                this.ChangeCellMaterial(player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard, this.GetMaterialByGridStatus(player.Uin, grid.status));
            }
            else if (grid.status == EGridStatus.EExclude)
            {
                this.HideCell(player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard);
                return grid.status;
            }
            EHitTargetType hitTargetType = (EHitTargetType) grid.hitTargetType;
            if (hitTargetType == EHitTargetType.eShip)
            {
                if (grid.status == EGridStatus.EHit)
                {
                    // A hit on a cell whose taking ship is already dead keeps its current material
                    // and gets no FX.
                    ChessboardCell cell = this.GetChessboard(player.Uin).GetCell(grid.colIndexInChessboard, grid.rowIndexInChessboard);
                    if ((cell != null) && (cell.takenBy != null))
                    {
                        ShipComponent component = cell.takenBy.GetComponent<ShipComponent>();
                        if (((component != null) && (component.ShipModel != null)) && (component.State == BattleShipState.Dead))
                        {
                            LoggerSingleton<AppLogger>.Debug("Hit cell {0} taken by a dead ship {1}", new object[] { cell.cellGO.name, component.gameObject.name });
                            return grid.status;
                        }
                    }
                    this.ChangeCellMaterial(player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard, this.GetMaterialByGridStatus(player.Uin, grid.status));
                    // The burning loop is added only once per cell, checked through BattleFXMgr by
                    // its prefab name.
                    if (!BattleFXMgr.Instance.HasFXAtCell(player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard, CELL_BURNING_LOOP_FX))
                    {
                        UnityEngine.Transform fxTransform = this.PlaySkillFX(skillChainInfo, grid, CELL_BURNING_LOOP_FX);
                        if (fxTransform != null)
                        {
                            FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.ShipHit, CELL_BURNING_LOOP_FX);
                            BattleFXMgr.Instance.AddCellFX(player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard, fx);
                            // On the local board, the burning FX is moved from the cell to the
                            // taking ship's hit dummy point nearest the cell position. Rival
                            // burning FX stay on the cell.
                            if (((player.Uin == localPlayer.Uin) && (cell != null)) && ((cell.takenBy != null) && (cell.cellGO != null)))
                            {
                                ShipComponent shipComponent = cell.takenBy.GetComponent<ShipComponent>();
                                if (shipComponent != null)
                                {
                                    Transform nearestHitDummyPoint = shipComponent.GetNearestHitDummyPoint(cell.cellGO.transform.position);
                                    if (nearestHitDummyPoint != null)
                                    {
                                        fxTransform.transform.position = nearestHitDummyPoint.position;
                                        LoggerSingleton<AppLogger>.Debug("Apply Ship Burning FX to ShipModel: {0} Hit Dummy Point: {1}", new object[] { shipComponent.gameObject.name, nearestHitDummyPoint.name });
                                    }
                                }
                            }
                        }
                        else
                        {
                            LoggerSingleton<AppLogger>.Debug("Player: {0} PlaySkillFX {1} at cell ({2}, {3}) failed", new object[] { player.Uin, CELL_BURNING_LOOP_FX, grid.colIndexInChessboard, grid.rowIndexInChessboard });
                        }
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Debug("Player: {0} cell: ({1}, {2}) has fx: {3} already, skip it.", new object[] { player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard, CELL_BURNING_LOOP_FX });
                    }
                }
            }
            else if ((hitTargetType == EHitTargetType.eWater) && (grid.status == EGridStatus.EMiss))
            {
                this.ChangeCellMaterial(player.Uin, grid.colIndexInChessboard, grid.rowIndexInChessboard, this.GetMaterialByGridStatus(player.Uin, grid.status));
            }
            return grid.status;
        }

        /// <summary>
        /// Stores the status on the owner's board; the player's uin must be registered.
        /// </summary>
        public void SetCellStatus(PlayerModel player, int col, int row, EGridStatus status)
        {
            ChessBoard chessboard = this.mChessBoardDict[player.Uin];
            if (chessboard != null)
            {
                chessboard.SetCellStatus(col, row, status);
            }
        }

        /// <summary>
        /// Shows the skill indicator at col,row on the given board. The position is first reset to
        /// the skill's start cell and then moved to the requested cell, and only then is the
        /// indicator activated.
        /// </summary>
        public void ShowSkillIndicatorInChessboard(int targetChessboardOwnerPlayerUin, int col, int row, int skillId)
        {
            ChessBoard chessboard = this.GetChessboard(targetChessboardOwnerPlayerUin);
            if (chessboard != null)
            {
                SkillIndicator indicator = IndicatorMgr.Instance.GetIndicator(targetChessboardOwnerPlayerUin, skillId);
                int initCol;
                int initRow;
                chessboard.InitSkillIndicatorSightBeadPosition(indicator, skillId, out initCol, out initRow);
                chessboard.UpdateSkillIndicatorSightBeadPosition(indicator, skillId, col, row);
                indicator.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Looks the name up as given and, failing that, with "prefab_" in front, so "lifeboat" and
        /// "prefab_lifeboat" both find the lifeboat prefab. Returns a new Instantiate copy, not a
        /// pooled one, or null when neither name is registered.
        /// </summary>
        public GameObject SpawnSetInstallationGameObject(string setInstallationPrefabName)
        {
            GameObject prefab = null;
            if (this.mSetInstallationObjectPrefabsDict.ContainsKey(setInstallationPrefabName))
            {
                prefab = this.mSetInstallationObjectPrefabsDict[setInstallationPrefabName];
            }
            else
            {
                setInstallationPrefabName = "prefab_" + setInstallationPrefabName;
                if (this.mSetInstallationObjectPrefabsDict.ContainsKey(setInstallationPrefabName))
                {
                    prefab = this.mSetInstallationObjectPrefabsDict[setInstallationPrefabName];
                }
            }
            GameObject instance = null;
            if (prefab != null)
            {
                instance = UnityEngine.Object.Instantiate<GameObject>(prefab);
            }
            return instance;
        }

        /// <summary>
        /// Despawns every green and red marker back to the chessboard pool and empties both maps;
        /// GameOver calls this before despawning the cells.
        /// </summary>
        public void StopAllCellStateEffect()
        {
            foreach (KeyValuePair<ChessboardCell, Transform> pair in this.mGreenCellDict)
            {
                ChessboardCell key = pair.Key;
                if (key != null)
                {
                    Transform instance = pair.Value;
                    VO<ChessboardSpawnPool>.It.Despawn(instance);
                }
            }
            this.mGreenCellDict.Clear();
            foreach (KeyValuePair<ChessboardCell, Transform> pair in this.mRedForbidDict)
            {
                ChessboardCell key = pair.Key;
                if (key != null)
                {
                    Transform instance = pair.Value;
                    VO<ChessboardSpawnPool>.It.Despawn(instance);
                }
            }
            this.mRedForbidDict.Clear();
        }

        /// <summary>
        /// For each given cell, despawns and forgets its green and its red marker if present. Cells
        /// without a marker are ignored, and a null or empty array does nothing.
        /// </summary>
        public void StopCellStateEffect(params ChessboardCell[] cells)
        {
            if ((cells != null) && (cells.Length != 0))
            {
                for (int i = 0; i < cells.Length; i++)
                {
                    ChessboardCell key = cells[i];
                    if (this.mGreenCellDict.ContainsKey(key))
                    {
                        Transform instance = this.mGreenCellDict[key];
                        VO<ChessboardSpawnPool>.It.Despawn(instance);
                        this.mGreenCellDict.Remove(key);
                    }
                    if (this.mRedForbidDict.ContainsKey(key))
                    {
                        Transform instance = this.mRedForbidDict[key];
                        VO<ChessboardSpawnPool>.It.Despawn(instance);
                        this.mRedForbidDict.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks the grid's col and row and defers to the cell-index overload.
        /// </summary>
        public void UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCastGrid(Telnenex.SailCraft.Game.View.GridUnit castGrid, int skillId)
        {
            int col = castGrid.col;
            int row = castGrid.row;
            this.UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCellIndex(col, row, skillId);
        }

        /// <summary>
        /// Moves the indicator on the local player's cast target board to col,row; a skill without
        /// an indicator only logs.
        /// </summary>
        public void UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByCellIndex(int col, int row, int skillId)
        {
            int chessboardOwnerPlayerUin;
            ChessBoard localPlayerActiveSkillCastTargetChessBoard = this.GetLocalPlayerActiveSkillCastTargetChessBoard(skillId, out chessboardOwnerPlayerUin);
            if (localPlayerActiveSkillCastTargetChessBoard != null)
            {
                SkillIndicator indicator = IndicatorMgr.Instance.GetIndicator(chessboardOwnerPlayerUin, skillId);
                if (indicator == null)
                {
                    LoggerSingleton<AppLogger>.Info(string.Format("Skill: {0} has no indicator.", skillId));
                }
                else
                {
                    localPlayerActiveSkillCastTargetChessBoard.UpdateSkillIndicatorSightBeadPosition(indicator, skillId, col, row);
                }
            }
        }

        /// <summary>
        /// Maps a world position to a cell of the cast target board, moves the indicator there, and
        /// returns whether the position fell inside the board. Torpedo skills snap the column to
        /// the last one and keep the row: on an 8-column board, a touch at (3,5) becomes (7,5).
        /// Filled cells do not move the indicator, though the call still returns true. Outside the
        /// board, default skills dismiss the indicator and other skills leave it in place.
        /// </summary>
        public bool UpdateLocalPlayerActiveSkillIndicatorSightBeadPositionByPos(Vector3 pos, int skillId)
        {
            bool isInBoard = false;
            int chessboardOwnerPlayerUin = 0;
            int cellIndexX = 0;
            int cellIndexZ = 0;
            ChessBoard localPlayerActiveSkillCastTargetChessBoard = this.GetLocalPlayerActiveSkillCastTargetChessBoard(skillId, out chessboardOwnerPlayerUin);
            if (localPlayerActiveSkillCastTargetChessBoard != null)
            {
                SkillIndicator indicator = IndicatorMgr.Instance.GetIndicator(chessboardOwnerPlayerUin, skillId);
                Vector3 localPos = localPlayerActiveSkillCastTargetChessBoard.WorldSpace2LocalPos(pos);
                isInBoard = localPlayerActiveSkillCastTargetChessBoard.Pos2CellIndex(localPos, out cellIndexX, out cellIndexZ);
                if (isInBoard)
                {
                    if (Skill.IsTorpedo(skillId))
                    {
                        cellIndexX = localPlayerActiveSkillCastTargetChessBoard.Cols - 1;
                    }
                    ChessboardCell cell = localPlayerActiveSkillCastTargetChessBoard.GetCell(cellIndexX, cellIndexZ);
                    if ((cell != null) && (cell.takenStatus != ChessboardCellTakenStatus.Filled))
                    {
                        localPlayerActiveSkillCastTargetChessBoard.UpdateSkillIndicatorSightBeadPosition(indicator, skillId, cellIndexX, cellIndexZ);
                    }
                }
                else if (Skill.IsDefaultSkill(skillId))
                {
                    IndicatorMgr.Instance.DismissIndicator();
                }
            }
            return isInBoard;
        }

        /// <summary>
        /// Returns null for an unknown uin or a null board entry; otherwise asks the board for the
        /// cell.
        /// </summary>
        private ChessboardCell GetChessboardCell(int uin, int col, int row)
        {
            if (!this.mChessBoardDict.ContainsKey(uin))
            {
                return null;
            }
            ChessBoard chessboard = this.mChessBoardDict[uin];
            if (chessboard == null)
            {
                return null;
            }
            return chessboard.GetCell(col, row);
        }

        /// <summary>
        /// Chooses by board side, then by status: local cells use the self set and rival cells the
        /// rival set. EPerception shares the investigate material, and any other status, such as
        /// ENone or EExclude, gives that side's default. For example, EPerception on the rival
        /// board gives mRivalCellInvestigateMaterial.
        /// </summary>
        private UnityEngine.Material GetMaterialByGridStatus(int chessboardOwnerPlayerUin, EGridStatus status)
        {
            if (chessboardOwnerPlayerUin == this.LocalPlayer.Uin)
            {
                if (status == EGridStatus.EHit)
                {
                    return this.mSelfCellHitMaterial;
                }
                if (status == EGridStatus.EMiss)
                {
                    return this.mSelfCellMissMaterial;
                }
                if (status == EGridStatus.EInvestigate)
                {
                    return this.mSelfCellInvestigateMaterial;
                }
                if (status == EGridStatus.EPerception)
                {
                    return this.mSelfCellInvestigateMaterial;
                }
                return this.mSelfCellDefaultMaterial;
            }
            if (status == EGridStatus.EHit)
            {
                return this.mRivalCellHitMaterial;
            }
            if (status == EGridStatus.EMiss)
            {
                return this.mRivalCellMissMaterial;
            }
            if (status == EGridStatus.EInvestigate)
            {
                return this.mRivalCellInvestigateMaterial;
            }
            if (status == EGridStatus.EPerception)
            {
                return this.mRivalCellInvestigateMaterial;
            }
            return this.mRivalCellDefaultMaterial;
        }

        /// <summary>
        /// Keeps the anchor's y and z and adds moveDistance to its x only, so the ships move
        /// straight along x.
        /// </summary>
        private Vector3 GetShipMoveInDestination(UnityEngine.Transform startPos, float moveDistance)
        {
            return new Vector3(startPos.position.x + moveDistance, startPos.position.y, startPos.position.z);
        }

        /// <summary>
        /// Snapshot form of PlayInvestigateFXAtCell that takes the board uin directly. It does
        /// nothing unless the status is EInvestigate, and adds the loop only once per cell.
        /// </summary>
        private void PlayInvestigateFXAtCell(int chessboardOwnerPlayerUin, Telnenex.SailCraft.Game.Battle.GridStatusInfo gridStatusInfo)
        {
            if (gridStatusInfo.status == EGridStatus.EInvestigate)
            {
                int col = gridStatusInfo.col;
                int row = gridStatusInfo.row;
                string fxPrefabName = "recon_lock_loop";
                if (!BattleFXMgr.Instance.HasFXAtCell(chessboardOwnerPlayerUin, col, row, fxPrefabName))
                {
                    UnityEngine.Transform fxTransform = this.PlaySkillFX(chessboardOwnerPlayerUin, col, row, fxPrefabName);
                    if (fxTransform != null)
                    {
                        FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.Investigate, fxPrefabName);
                        BattleFXMgr.Instance.AddCellFX(chessboardOwnerPlayerUin, col, row, fx);
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot form for EPerception, with the same once-per-cell rule.
        /// </summary>
        private void PlayPerceptionFXAtCell(int chessboardOwnerPlayerUin, Telnenex.SailCraft.Game.Battle.GridStatusInfo gridStatusInfo)
        {
            if (gridStatusInfo.status == EGridStatus.EPerception)
            {
                int col = gridStatusInfo.col;
                int row = gridStatusInfo.row;
                string fxPrefabName = "perception_lock_loop";
                if (!BattleFXMgr.Instance.HasFXAtCell(chessboardOwnerPlayerUin, col, row, fxPrefabName))
                {
                    UnityEngine.Transform fxTransform = this.PlaySkillFX(chessboardOwnerPlayerUin, col, row, fxPrefabName);
                    if (fxTransform != null)
                    {
                        FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.Perception, fxPrefabName);
                        BattleFXMgr.Instance.AddCellFX(chessboardOwnerPlayerUin, col, row, fx);
                    }
                }
            }
        }

        /// <summary>
        /// Replays ship deaths from the stored BattleStatus: the rival's when uin is the rival's,
        /// the local one otherwise. For each dead ship, a DeadObjectInfo is filled from its
        /// formation. A ship not yet visible is first placed with visibility true; then
        /// RefreshDeadShipDisplay hides its cells and sets it to Dead. Live ships are left alone.
        /// </summary>
        public void RefreshBattleShipsStatus(int uin)
        {
            Telnenex.SailCraft.Game.Battle.BattleStatus battleStatus = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.LocalPlayerBattleStatus;
            if (uin == this.RivalPlayer.Uin)
            {
                battleStatus = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.RivalPlayerBattleStatus;
            }
            PlayerModel player = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.GetPlayer(uin);
            foreach (KeyValuePair<int, Telnenex.SailCraft.Game.Battle.ShipStatus> pair in battleStatus.shipStatusDict)
            {
                Telnenex.SailCraft.Game.Battle.ShipStatus status = pair.Value;
                if (status.dead)
                {
                    Telnenex.SailCraft.Skill.DeadObjectInfo info = new Telnenex.SailCraft.Skill.DeadObjectInfo();
                    info.deadShipId = status.shipId;
                    info.ownerUin = uin;
                    ShipFormationItem shipFormation = player.CurrentBattleFormation.GetShipFormation(status.shipId);
                    shipFormation.LoadInfo(info.deadObjectHashtable);
                    ShipView battleShipView = RoomMgr.Instance.GetFleetView(player).GetBattleShipView(status.shipId);
                    if (!battleShipView.ShipGameObjectVisible)
                    {
                        ChessBoard chessboard = this.GetChessboard(info.ownerUin);
                        chessboard.PlaceShip(battleShipView, shipFormation, true);
                    }
                    this.RefreshDeadShipDisplay(info.ownerUin, info.deadShipId);
                }
            }
        }

        /// <summary>
        /// Replays every entry of the stored hitGridDict through RefreshPlayerChessboardCellStatus,
        /// logging each one. The rival's status is used when uin is the rival's, the local one
        /// otherwise.
        /// </summary>
        public void RefreshChessboardCellStatus(int uin)
        {
            Telnenex.SailCraft.Game.Battle.BattleStatus battleStatus = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.LocalPlayerBattleStatus;
            if (uin == this.RivalPlayer.Uin)
            {
                battleStatus = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.RivalPlayerBattleStatus;
            }
            PlayerModel player = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.GetPlayer(uin);
            ChessBoard chessboard = Instance.GetChessboard(uin);
            foreach (KeyValuePair<string, Telnenex.SailCraft.Game.Battle.GridStatusInfo> pair in battleStatus.hitGridDict)
            {
                Telnenex.SailCraft.Game.Battle.GridStatusInfo gridStatusInfo = pair.Value;
                LoggerSingleton<AppLogger>.Info(string.Format("Mark Player: {0} Grid: ({1}, {2}) Status: {3} in SyncChessboardCellStatus", new object[] { uin, gridStatusInfo.col, gridStatusInfo.row, gridStatusInfo.status }));
                this.RefreshPlayerChessboardCellStatus(uin, gridStatusInfo);
            }
        }

        /// <summary>
        /// Hides the dead ship's cells and their FX first, then switches a visible ship to Dead. If
        /// the view is missing or not visible, a warning is logged instead.
        /// </summary>
        public void RefreshDeadShipDisplay(int uin, int shipId)
        {
            this.HideShipTakenCellsAndClearFX(uin, shipId);
            PlayerModel player = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.GetPlayer(uin);
            ShipView battleShipView = RoomMgr.Instance.GetFleetView(player).GetBattleShipView(shipId);
            if ((battleShipView != null) && battleShipView.ShipGameObjectVisible)
            {
                LoggerSingleton<AppLogger>.Debug("RefreshDeadShipDisplay OwnerUin: {0}, Ship: {1}, ShipId: {2}", new object[] { uin, battleShipView.ShipGameObject.name, shipId });
                battleShipView.ShipComponent.SetShipState(BattleShipState.Dead);
            }
            else
            {
                LoggerSingleton<AppLogger>.Warn("Failed to RefreshDeadShipDisplay OwnerUin: {0}, ShipId: {1}", new object[] { uin, shipId });
            }
        }

        /// <summary>
        /// Mirror of DisablePlayerBattleShipsTransparent: the same guards, but each ship is
        /// activated and its transparency turned on.
        /// </summary>
        public void EnablePlayerBattleShipsTransparent(PlayerModel player)
        {
            if (((player != null) && (player.FleetModel != null)) && (player.FleetModel.BattleShipModelList != null))
            {
                FleetView fleetView = RoomMgr.Instance.GetFleetView(player);
                foreach (ShipFormationItem item in player.CurrentBattleFormation.ShipFormationList)
                {
                    if (item != null)
                    {
                        ShipView battleShipView = fleetView.GetBattleShipView(item.shipId);
                        if ((battleShipView != null) && (battleShipView.ShipComponent != null))
                        {
                            battleShipView.ShipGameObject.SetActive(true);
                            battleShipView.ShipComponent.EnableTransparent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cells are refreshed before ships, so a dead ship's cells, painted from the stored grid
        /// status, are then hidden by RefreshDeadShipDisplay. Installations come last. An unknown
        /// uin changes nothing.
        /// </summary>
        public void RefreshPlayerBattleStatus(int uin, bool applyBuffAndFieldFX = true)
        {
            PlayerModel player = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.GetPlayer(uin);
            if (player != null)
            {
                this.RefreshChessboardCellStatus(uin);
                this.RefreshBattleShipsStatus(uin);
                this.RefreshSetInstallationObjectsStatus(uin, applyBuffAndFieldFX);
            }
        }

        /// <summary>
        /// Local player first, then rival; both use the same applyBuffAndFieldFX flag.
        /// </summary>
        public void RefreshPlayersBattleStatus(bool applyBuffAndFieldFX)
        {
            this.RefreshPlayerBattleStatus(this.LocalPlayer.Uin, applyBuffAndFieldFX);
            this.RefreshPlayerBattleStatus(this.RivalPlayer.Uin, applyBuffAndFieldFX);
        }

        /// <summary>
        /// Delegates entirely to BattleHitEffect, passing the FX flag on.
        /// </summary>
        public void RefreshSetInstallationObjectsStatus(int uin, bool applyBuffAndFieldFX)
        {
            BattleHitEffect.Instance.SyncSetInstallationObjectsStatus(uin, applyBuffAndFieldFX);
        }

        /// <summary>
        /// Applies one stored grid status with no hit-type check and no dead-ship check. EHit
        /// always gets the hit material and one burning loop at the cell. EMiss gets the miss
        /// material. EInvestigate and EPerception get their material and lock loop FX. EExclude
        /// hides the cell. Other statuses are only stored.
        /// </summary>
        public void RefreshPlayerChessboardCellStatus(int chessboardOwnerPlayerUin, Telnenex.SailCraft.Game.Battle.GridStatusInfo gridStatusInfo)
        {
            PlayerModel player = Telnenex.SailCraft.Game.Battle.BattleProcess.Instance.GetPlayer(chessboardOwnerPlayerUin);
            Instance.SetCellStatus(player, gridStatusInfo.col, gridStatusInfo.row, gridStatusInfo.status);
            if (gridStatusInfo.status == EGridStatus.EHit)
            {
                this.ChangeCellMaterial(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row, this.GetMaterialByGridStatus(chessboardOwnerPlayerUin, gridStatusInfo.status));
                if (!BattleFXMgr.Instance.HasFXAtCell(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row, CELL_BURNING_LOOP_FX))
                {
                    UnityEngine.Transform fxTransform = this.PlaySkillFX(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row, CELL_BURNING_LOOP_FX);
                    if (fxTransform != null)
                    {
                        FXItem fx = FXItem.CreateFXItem(fxTransform, FXType.ShipHit, CELL_BURNING_LOOP_FX);
                        BattleFXMgr.Instance.AddCellFX(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row, fx);
                    }
                }
            }
            else if (gridStatusInfo.status == EGridStatus.EMiss)
            {
                this.ChangeCellMaterial(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row, this.GetMaterialByGridStatus(chessboardOwnerPlayerUin, gridStatusInfo.status));
            }
            else if (gridStatusInfo.status == EGridStatus.EInvestigate)
            {
                this.ChangeCellMaterial(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row, this.GetMaterialByGridStatus(chessboardOwnerPlayerUin, gridStatusInfo.status));
                this.PlayInvestigateFXAtCell(chessboardOwnerPlayerUin, gridStatusInfo);
            }
            else if (gridStatusInfo.status == EGridStatus.EPerception)
            {
                this.ChangeCellMaterial(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row, this.GetMaterialByGridStatus(chessboardOwnerPlayerUin, gridStatusInfo.status));
                this.PlayPerceptionFXAtCell(chessboardOwnerPlayerUin, gridStatusInfo);
            }
            else if (gridStatusInfo.status == EGridStatus.EExclude)
            {
                this.HideCell(chessboardOwnerPlayerUin, gridStatusInfo.col, gridStatusInfo.row);
            }
        }

        // Properties
        public static Playground Instance
        {
            // Null before the first Playground's Awake and again after that object is destroyed.
            get
            {
                return mInstance;
            }
        }

        public float ChessboardEdgeGapToPlaygroundCenter
        {
            // Same 0.75 as GapChessboardEdgeToPlaygroundCenter; AdjustChessBoardSpawnPoints reads
            // the gap from here.
            get
            {
                return 0.75f;
            }
        }

        /// <summary>
        /// LocalPlayer and RivalPlayer read BattleProcess on every access and nothing is cached
        /// here, so they follow whatever players BattleProcess currently holds.
        /// </summary>
        private PlayerModel LocalPlayer
        {
            get
            {
                return BattleProcess.Instance.LocalPlayer;
            }
        }

        private PlayerModel RivalPlayer
        {
            get
            {
                return BattleProcess.Instance.RivalPlayer;
            }
        }
    }
}
