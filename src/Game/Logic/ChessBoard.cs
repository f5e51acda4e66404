/*
 * Builds and runs one player's square-grid battle board in the scene: a root object with Cols by
 * Rows pooled cell objects, plus a parallel grid of logical cells that track what occupies each
 * square. Init must run first, because it sizes the grids and computes every cell's local
 * position; PlaceAllCells then spawns the cell objects and links each one to its logical cell and
 * its GridUnit status component. Later calls look cells up either by the name key in mCellDict or
 * by [col, row] in the arrays. They place ships, effects and skill indicators at cell positions,
 * read and set hit status, pick cells to target, fade and recolor cells, and animate torpedo runs.
 * A CRC32 over all cell statuses summarizes the board's hit state.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Base;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.View;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Skill.Indicator;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.UICommon;

namespace Telnenex.SailCraft.Game.Logic
{
    /// <summary>
    /// 棋盘，棋局的逻辑核心，由 Cols*Rows 个格子组成。
    /// </summary>
    public class ChessBoard {

        /// <summary>
        /// DOTween id shared by the flicker tween, so TweenAllCellFlicker and DespawnAllCells can
        /// find and kill it without keeping a reference.
        /// </summary>
        private const string CELL_FLIKER_TWEENNER_ID = "ChessboardCellFlikerTweenner";
        private const string CHESSBOARD_TWEEN_ALPHA_TWEENNER_ID_SUFFIX = "ChessboardTweenAlphaTweenner";

        /// <summary>
        /// Local Euler rotations for a ship placed on the board, one per heading; PlaceShip picks
        /// one from the formation's shipHead value. These are public static fields, so any code can
        /// reassign them.
        /// </summary>
        public static Vector3 ShipHeadToEastLocalEulerAngles = new Vector3(0, 90, 0);
        public static Vector3 ShipHeadToSouthLocalEulerAngles = new Vector3(0, 180, 0);
        public static Vector3 ShipHeadToWestLocalEulerAngles = new Vector3(0, -90, 0);
        public static Vector3 ShipHeadToNorthLocalEulerAngles = new Vector3(0, 0, 0);

        /// <summary>
        /// Torpedo travel time is this fixed lead-in plus one per-cell step for every column
        /// crossed, including the end column; see PlayTorpedoFXAnimation.
        /// </summary>
        public const float TORPEDO_MOVE_PREPARE_DURATION = 0.5f;
        public const float TORPEDO_MOVE_ONE_CELL_DURATION = 0.15f;
        /// <summary>
        /// Multiplier applied to cell positions, object scales and the position-to-index math. At
        /// 1.0 one cell is one world unit wide.
        /// </summary>
        public const float SIZE_SCALE = 1.0f;

        /// <summary>
        /// Default size only; Init replaces both values with the formation's Cols and Rows.
        /// </summary>
        private int mRows = 6;
        private int mCols = 6;

        private GameObject mRootGameObject;
        /// <summary>
        /// Spawned cell objects keyed by GetCellName, for example "cell_3_2". Most per-cell methods
        /// treat a missing key as "no such cell" and return early, so they do nothing before
        /// PlaceAllCells runs.
        /// </summary>
        private Dictionary<string, GameObject> mCellDict = new Dictionary<string, GameObject>();

        /// <summary>
        /// Cell centers in the root's local space, indexed [col, row] and filled by Init. Ships,
        /// effects, torpedoes and indicators are all placed from these values rather than from the
        /// spawned cell objects.
        /// </summary>
        private Vector3[,] mCellLocalPositionsGrid;

        private BattleFormation mBattleFormation;
        /// <summary>
        /// Logical cells indexed [col, row], created by Init. Each one holds its taken status
        /// (Idle, Taken, Filled), the object occupying it, and, after PlaceAllCells, the cell's
        /// game object.
        /// </summary>
        private ChessboardCell[,] mCellsGrid;

        private DG.Tweening.Tweener mCellsFadingTweener;
        private DG.Tweening.Tween mTweenAlpha;
        private float mChessboardAlpha = 1.0f;
        private float mChessboardAlphaBeforeFading = 1.0f;

        /// <summary>
        /// Torpedo state saved by PlayTorpedoFXAnimation and read later by the tween completion
        /// callbacks. Starting a second torpedo on this board overwrites it.
        /// </summary>
        private SkillChainInfo mTorpedoSkillChainInfo;
        private CastingParams mTorpedoCastingParams;
        private List<CellInChessBoardIndex> mTorpedoHitCellsHasObject;
        private GameObject mTorpedoFXObject;
        /// <summary>
        /// End cell of the last torpedo run, used by OnTorpedoBombFence to place its explosion and
        /// hint text; -1 until a run starts.
        /// </summary>
        private int mTorpedoHitEndCellColIndex = -1;
        private int mTorpedoHitEndCellRowIndex = -1;

        public ChessBoard() { }

        /// <summary>
        /// Id string built from the owner's Uin and a fixed suffix, so each player's board gets a
        /// distinct id. Reading it before Init fails, because Player reads mBattleFormation.
        /// </summary>
        public string TweenChessboardAlphaTweennerId
        {
            get { return string.Format("{0}_{1}", Player.Uin, CHESSBOARD_TWEEN_ALPHA_TWEENNER_ID_SUFFIX); }
        }

        public int Rows { get { return mRows; } }
        public int Cols { get { return mCols; } }

        public PlayerModel Player { get { return mBattleFormation.Owner; } }

        public Transform RootTransform 
        { 
            get 
            {
                if (mRootGameObject == null)
                    return null;
                return mRootGameObject.transform;
            } 
        }

        /// <summary>
        /// Builds the key used by mCellDict and the name given to spawned cell objects; col comes
        /// first, so GetCellName(3, 2) gives "cell_3_2".
        /// </summary>
        private string GetCellName(int col, int row)
        {
            return string.Format("cell_{0}_{1}", col, row);
        }

        /// <summary>
        /// Returns null for indices outside the board or when Init has not yet created the grid.
        /// The bounds check comes first, so the array access can never go out of range.
        /// </summary>
        public ChessboardCell GetCell(int col, int row)
        {
            if (col < 0 || col >= Cols || row < 0 || row >= Rows)
                return null;
            if(mCellsGrid != null)
                return mCellsGrid[col, row];

            return null;
        }

        /// <summary>
        /// Integer division picks the middle cell on odd sizes. On even sizes it picks the cell
        /// just past the middle: a 6x6 board gives (3, 3), a 5x5 board gives (2, 2).
        /// </summary>
        public Vector3 GetCenterWorldPosition()
        {
            int col = Cols / 2;
            int row = Rows / 2;
            return GetCellWorldPosition(col, row);
        }

        public Transform GetCenterCellTransform()
        {
            int col = Cols / 2;
            int row = Rows / 2;
            return GetCellTransform(col, row);
        }

        /// <summary>
        /// Returns null when the cell has not been spawned by PlaceAllCells or the key is absent.
        /// </summary>
        public Transform GetCellTransform(int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (mCellDict.ContainsKey(cellname))
            {
                return mCellDict[cellname].transform;
            }
            return null;
        }

        /// <summary>
        /// Returns Vector3.zero when the cell is not spawned, which callers cannot tell apart from
        /// a cell that really sits at the world origin.
        /// </summary>
        public Vector3 GetCellWorldPosition(int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (mCellDict.ContainsKey(cellname))
            {
                GameObject go = mCellDict[cellname];
                return go.transform.position;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Out-of-range indices return Vector3.zero instead of throwing. A valid cell can never
        /// return zero this way, because no cell center is at the origin on an even-sized board.
        /// </summary>
        public Vector3 GetCellLocalPosition(int col, int row)
        {
            if (col < 0 || col >= Cols || row < 0 || row >= Rows)
                return Vector3.zero;

            return mCellLocalPositionsGrid[col, row];
        }

        /// <summary>
        /// Transform.Rotate adds to the current rotation, so repeated calls accumulate; this does
        /// not set an absolute heading.
        /// </summary>
        public void Rotate(float localEulerAnglesY)
        {
            mRootGameObject.transform.Rotate(new Vector3(0, localEulerAnglesY, 0));
        }

        /// <summary>
        /// Creates the board root under parent and fills both grids. The cells are arranged so the
        /// grid is centered on the root: cell (0, 0) is the corner at the most negative x and z.
        /// Returns the root so the caller can keep it. No cell objects exist until PlaceAllCells is
        /// called.
        /// </summary>
        public GameObject Init(Transform parent, Vector3 centerPoint, BattleFormation battleFormation)
        {
            mBattleFormation = battleFormation;
            mCols = mBattleFormation.Cols;
            mRows = mBattleFormation.Rows;

            // Adjust scale.
            centerPoint *= SIZE_SCALE;

            // Create GameObject.
            GameObject rootGameObject = new GameObject();
            rootGameObject.transform.parent = parent;
            rootGameObject.transform.localPosition = centerPoint;
            rootGameObject.name = mBattleFormation.Owner.Name;
            mRootGameObject = rootGameObject;

            // Calculate local positions.
            mCellsGrid = new ChessboardCell[Cols, Rows];
            mCellLocalPositionsGrid = new Vector3[Cols, Rows];

            // Offset of cell (0, 0) from the root, so the grid is centered there. With 6 columns,
            // x starts at -6/2 + 0.5 = -2.5 and the columns sit at -2.5 through 2.5. With 5
            // columns, x starts at -2, so the middle column lies exactly on the root.
            Vector3 temp = Vector3.zero;
            temp.x = -Cols / 2.0f;
            temp.z = -Rows / 2.0f;
            temp.x += 0.5f;
            temp.z += 0.5f;

            // Each cell's center is the corner offset plus its whole index, one unit per column
            // along x and one per row along z, then scaled. Every logical cell starts Idle and
            // owned by the formation owner's Uin.
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Cols; col++)
                {
                    mCellLocalPositionsGrid[col, row] = new Vector3(temp.x + col, temp.y, temp.z + row);
                    mCellLocalPositionsGrid[col, row] *= SIZE_SCALE;

                    ChessboardCell cell = new ChessboardCell(mBattleFormation.Owner.Uin, ChessboardCellTakenStatus.Idle);
                    cell.cellInChessBoardIndex = new CellInChessBoardIndex(col, row);
                    mCellsGrid[col, row] = cell;
                }
            }

            return rootGameObject;
        }

        /// <summary>
        /// Collects every MeshRenderer under each cell, but only the first one's first shared
        /// material is tweened. Because it is a shared material, every renderer using it flickers:
        /// it yoyos between white and gray forever. It needs PlaceAllCells to have set cellGO on
        /// every cell, and the list must not be empty.
        /// </summary>
        public void TweenAllCellFlicker()
        {
            float duration = 1.6f;
            Color color = Color.gray;
            List<MeshRenderer> shadeMeshRenderers = new List<MeshRenderer>();
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Cols; col++)
                {
                    ChessboardCell cell = mCellsGrid[col, row];
                    shadeMeshRenderers.AddRange(cell.cellGO.GetComponentsInChildren<MeshRenderer>());
                }
            }

            // Kills any earlier flicker, jumping it to its end, before starting the new one.
            // Without this, two infinite tweens would fight over the same material color.
            DG.Tweening.DOTween.Kill(CELL_FLIKER_TWEENNER_ID, true);
            shadeMeshRenderers[0].sharedMaterials[0].color = Color.white;
            shadeMeshRenderers[0].sharedMaterials[0].DOColor(color, duration).SetLoops(-1, DG.Tweening.LoopType.Yoyo).SetEase(DG.Tweening.Ease.InCubic).SetId(CELL_FLIKER_TWEENNER_ID);
        }

        /// <summary>
        /// Returns every spawned cell object to the pool and stops the flicker. The dictionary
        /// keeps its now-despawned entries until the next PlaceAllCells clears it.
        /// </summary>
        public void DespawnAllCells()
        {
            if (mCellDict != null)
            {
                DG.Tweening.DOTween.Kill(CELL_FLIKER_TWEENNER_ID, true);
                foreach (KeyValuePair<string, GameObject> item in mCellDict)
                {
                    if (item.Value != null)
                    {
                        VO<ChessboardSpawnPool>.It.Despawn(item.Value.transform);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns one pooled cell object per square under the board root and positions it from
        /// mCellLocalPositionsGrid. Each object is named and registered in mCellDict, and each gets
        /// a GridUnit reset to ENone and linked back to its logical cell. Init must have run first.
        /// The dictionary is cleared at the start, so calling this again rebuilds the lookup
        /// without duplicate-key errors from Add.
        /// </summary>
        public void PlaceAllCells(Material defaultCellMaterial)
        {
            mCellDict.Clear();

            for (int col = 0; col < Cols; col++)
            {
                for (int row = 0; row < Rows; row++)
                {
                    // Cells are put on the chessboard-cell layer, so raycasts or cameras filtering
                    // on that layer can tell them apart from ships and effects.
                    Transform spawnCell = VO<ChessboardSpawnPool>.It.SpawnInBattleChessboardCell(mRootGameObject.transform);
                    GameObject cellGameObject = spawnCell.gameObject;

                    cellGameObject.transform.localPosition = mCellLocalPositionsGrid[col, row];
                    cellGameObject.transform.localScale = new Vector3(SIZE_SCALE, SIZE_SCALE, SIZE_SCALE);
                    cellGameObject.name = GetCellName(col, row);
                    cellGameObject.layer = LayerUtils.LayerChessBoardCell;

                    // Links the logical cell to its object; FindCellToHit, TweenAllCellFlicker and
                    // the torpedo log all read cellGO later.
                    ChessboardCell cell = GetCell(col, row);
                    if (cell != null)
                        cell.cellGO = cellGameObject;

                    // AddMissingComponent reuses a GridUnit left on a pooled object, so every
                    // field is reassigned here, including status, which is reset to ENone.
                    GridUnit gridUnit = NGUITools.AddMissingComponent<GridUnit>(cellGameObject);
                    gridUnit.row = row;
                    gridUnit.col = col;
                    gridUnit.owner = mBattleFormation.Owner;
                    gridUnit.status = EGridStatus.ENone;
                    gridUnit.chessboardCell = cell;

                    mCellDict.Add(cellGameObject.name, cellGameObject);

                    MeshRenderer renderer = cellGameObject.GetComponent<MeshRenderer>();
                    if (renderer != null)
                    {
                        // Every cell gets the same material instance, so any later change to its
                        // shared color, as in ChangeCellAlpha, shows on all cells that still use
                        // it.
                        defaultCellMaterial.color = Color.white;
                        renderer.sharedMaterials = new Material[] { defaultCellMaterial };
                    }
                }
            }
        }

        /// <summary>
        /// Each listed position is hidden and marked Filled. Filled cells are then rejected by
        /// CanCellBeHit, IsCellInChessboard, FindCellToHit, RandomACellToHit and the installation
        /// search. A null or empty list does nothing.
        /// </summary>
        public void HideAllFillersCell(List<CellInChessBoardIndex> fillerList)
        {
            if (fillerList != null && fillerList.Count > 0)
            {
                foreach (var item in fillerList)
                {
                    SetCellDeactive(item.col, item.row);

                    ChessboardCell roundCell = GetCell(item.col, item.row);
                    if (roundCell != null)
                    {
                        roundCell.takenStatus = ChessboardCellTakenStatus.Filled;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the ship's component under the board root at its anchor cell's center and rotates
        /// it to its heading. Then it resets the ship to idle and removes its wave effect, marks
        /// the formation's cells as Taken by the ship unless the formation is marked
        /// beFakedByLocal, and finally attaches the ship to this board. The anchor indices are not
        /// range-checked, so they must lie inside the board.
        /// </summary>
        public void PlaceShip(ShipView shipView, ShipFormationItem formation, bool visible = true)
        {
            // The ship object is spawned on demand, so ShipComponent is available before it is
            // moved.
            if (!shipView.ShipGameObjectVisible)
            {
                shipView.SpawnShipGameObject();
            }
            ShipComponent shipComponent = shipView.ShipComponent;

            shipComponent.transform.parent = mRootGameObject.transform;
            Vector3 b = Vector3.zero;
            int anchorPointRow = formation.anchorPoint.row;
            int anchorPointCol = formation.anchorPoint.col;
            b = mCellLocalPositionsGrid[anchorPointCol, anchorPointRow];

            shipComponent.transform.localPosition = b;

            // shipHead values 0x04, 0x01 and 0x02 select the east, south and west rotations; any
            // other value falls back to north (no rotation).
            if (formation.shipHead == 0x04)
                shipComponent.transform.localEulerAngles = ShipHeadToEastLocalEulerAngles;
            else if (formation.shipHead == 0x01)
                shipComponent.transform.localEulerAngles = ShipHeadToSouthLocalEulerAngles;
            else if (formation.shipHead == 0x02)
                shipComponent.transform.localEulerAngles = ShipHeadToWestLocalEulerAngles;
            else
                shipComponent.transform.localEulerAngles = ShipHeadToNorthLocalEulerAngles;

            shipComponent.gameObject.SetActive(visible);
            shipComponent.SetShipState(BattleShipState.Idle);
            shipComponent.DespawnWaveFX();

            // Update chess board cells taken status.
            if (formation.beFakedByLocal == false)
            {
                // GetCell returns null for positions off the board, so such positions are skipped
                // instead of throwing.
                foreach (CellInChessBoardIndex cellIndex in formation.positionList)
                {
                    ChessboardCell roundCell = GetCell(cellIndex.col, cellIndex.row);
                    if (roundCell != null)
                    {
                        roundCell.takenStatus = ChessboardCellTakenStatus.Taken;
                        roundCell.takenBy = shipComponent.gameObject;
                    }
                }
            }

            // Called last, so the ship sees the board after its transform and the cell statuses
            // are already final.
            shipComponent.AttachToChessboard(this, formation);
        }

        /// <summary>
        /// Rebuilds occupancy from the formation list. Taken cells go back to Idle, while Filled
        /// cells are left alone, so fillers survive. Then every position of every formation entry
        /// is marked Taken. The occupant is always looked up in the local fleet view by ship id,
        /// whichever player owns this board.
        /// </summary>
        public void UpdateChessboardAllCellsStatus()
        {
            for (int col = 0; col < Cols; col++)
            {
                for (int row = 0; row < Rows; row++)
                {
                    ChessboardCell roundCell = GetCell(col, row);
                    if (roundCell != null)
                    {
                        if (roundCell.takenStatus == ChessboardCellTakenStatus.Taken)
                        {
                            roundCell.takenStatus = ChessboardCellTakenStatus.Idle;
                        }
                    }
                }
            }

            // Old takenBy references are not cleared in the first pass; only cells listed again
            // here get a new occupant.
            foreach (ShipFormationItem shipFomar in mBattleFormation.ShipFormationList)
            {
                foreach (CellInChessBoardIndex cellIndex in shipFomar.positionList)
                {
                    ChessboardCell roundCell = GetCell(cellIndex.col, cellIndex.row);
                    if (roundCell != null)
                    {
                        roundCell.takenStatus = ChessboardCellTakenStatus.Taken;
                        roundCell.takenBy = ShareData.Instance.LocalFleetView.GetBattleShipView(shipFomar.shipId).ShipGameObject;
                    }
                }
            }
        }

        /// <summary>
        /// A null material or an unspawned cell does nothing. Otherwise the renderer gets its own
        /// copy of the material (Unity instantiates one when .material is read or set), which fades
        /// in from alpha 0 to the material's own color over 0.4 seconds. When the fade ends, the
        /// renderer switches to the given material as its shared material.
        /// </summary>
        public void ChangeCellMaterial(Material material, int col, int row)
        {
            if (material == null)
                return;
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }

            LoggerSingleton<AppLogger>.Debug("Change {0}'s Cell: {1} Material to {2}", Player.Uin, cellname, material.name);
            GameObject cell = mCellDict[cellname];
            if (cell != null)
            {

                MeshRenderer renderer = cell.GetComponent<MeshRenderer>();
                // The target color is the material's own color, so the fade ends fully opaque only
                // if that material's alpha is 1.
                Color rendererColor = material.color;
                Color fadeStartingColor = new Color(rendererColor.r, rendererColor.g, rendererColor.b, 0);
                renderer.material = material;
                renderer.material.color = fadeStartingColor;
                renderer.material.DOColor(rendererColor, 0.4f).OnComplete(() =>
                    {
                        renderer.sharedMaterials = new Material[] { material };
                    }).SetAutoKill(true);
            }
        }

        /// <summary>
        /// Only the visual object is deactivated; the logical cell's status is unchanged, so
        /// callers such as HideAllFillersCell set Filled themselves.
        /// </summary>
        public void SetCellDeactive(int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }
            GameObject cell = mCellDict[cellname];
            if (cell != null)
            {
                cell.SetActive(false);
            }
        }

        /// <summary>
        /// False both for positions that were never spawned and for Filled cells; any other status,
        /// including Taken, counts as on the board.
        /// </summary>
        public bool IsCellInChessboard(int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return false;
            }
            ChessboardCell roundCell = mCellsGrid[col, row];
            return roundCell.takenStatus != ChessboardCellTakenStatus.Filled;
        }

        /// <summary>
        /// Alpha is clamped to 0 through 1. The change is made on the shared material, so it
        /// affects every renderer using that material, not just this cell. For cells still on the
        /// default material from PlaceAllCells, one call fades the whole board.
        /// </summary>
        public void ChangeCellAlpha(float alpha, int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }
            GameObject cell = mCellDict[cellname];
            alpha = Mathf.Clamp(alpha, 0, 1);
            Material cellMat = cell.GetComponent<MeshRenderer>().sharedMaterial;
            var cellColor = cellMat.color;
            cellColor.a = alpha;
            cellMat.color = cellColor;
        }

        /// <summary>
        /// Visits every cell; for cells that share one material, repeated calls write the same
        /// value again.
        /// </summary>
        public void ChangeChessboardCellsAlpha(float alpha)
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Cols; col++)
                {
                    ChangeCellAlpha(alpha, col, row);
                }
            }
        }

        /// <summary>
        /// Animates mChessboardAlpha linearly from from to to and pushes the value to all cells on
        /// every update. onCompleted runs when the tween reaches its end.
        /// </summary>
        public void DoChessboardCellTweenAlpha(float from, float to, float duration = 0.5f, TweenCallback onCompleted = null)
        {
            // A running fade is first forced to its end value, so two alpha tweens never drive the
            // cells at once.
            if (mTweenAlpha != null && !mTweenAlpha.IsComplete())
            {
                mTweenAlpha.Complete();
            }
            mTweenAlpha = DG.Tweening.DOTween.To(value => mChessboardAlpha = value, from, to, duration).SetEase(Ease.Linear).OnUpdate(OnTweenChessboardCellsAlphaUpdate);
            mTweenAlpha.OnComplete(onCompleted);
        }

        /// <summary>
        /// Update callback for the alpha tween; it reads the field the tween setter just wrote.
        /// </summary>
        private void OnTweenChessboardCellsAlphaUpdate()
        {
            ChangeChessboardCellsAlpha(mChessboardAlpha);
        }

        /// <summary>
        /// Writes the status onto the cell's GridUnit; GetCellStatus, CanCellBeHit and the CRC
        /// string all read it back from there.
        /// </summary>
        public void SetCellStatus(int col, int row, EGridStatus status)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }
            GameObject cellObj = mCellDict[cellname];

            if (cellObj != null)
            {
                GridUnit cell = cellObj.GetComponent<GridUnit>();
                cell.status = status;
            }
        }

        /// <summary>
        /// A cell can be hit only if it is spawned, exists logically, is not Filled, and its
        /// GridUnit status is not EHit, EMiss or EExclude. Taken cells can be hit. For example, a
        /// cell whose status is ENone and which holds a ship returns true.
        /// </summary>
        public bool CanCellBeHit(int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return false;
            }

            ChessboardCell chessCell = GetCell(col, row);
            if (chessCell == null)
                return false;
            if (chessCell.takenStatus == ChessboardCellTakenStatus.Filled)
                return false;

            GameObject cellObj = mCellDict[cellname];
            if (cellObj != null)
            {
                GridUnit cell = cellObj.GetComponent<GridUnit>();
                EGridStatus status = cell.status;
                if (status == EGridStatus.EHit
                    || status == EGridStatus.EMiss
                    || status == EGridStatus.EExclude
                    )
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns ENone for unspawned positions or a missing GridUnit, so the CRC string has the
        /// same shape whether or not a cell is spawned.
        /// </summary>
        public EGridStatus GetCellStatus(int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return EGridStatus.ENone;
            }

            GameObject cellObj = mCellDict[cellname];
            if (cellObj != null)
            {
                GridUnit cell = cellObj.GetComponent<GridUnit>();
                if (cell != null)
                    return cell.status;
            }
            return EGridStatus.ENone;
        }

        /// <summary>
        /// Places a UI arrow over the cell: the point 0.6 units above the cell center is converted
        /// to a UI position. The arrow then loops from there to 30 units higher every 0.5 seconds.
        /// AddMissingComponent reuses an existing TweenPosition, so calling this again retargets
        /// the same tween from the arrow's new position.
        /// </summary>
        public void PlaceArrowInCell(GameObject arrow, int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }

            GameObject cellObj = mCellDict[cellname];
            Vector3 cellWorldPosition = cellObj.transform.position;
            cellWorldPosition.y += 0.6f;
            Vector3 cellUIPosition;
            UIUtils.WorldPosition2UIPosition(cellWorldPosition, out cellUIPosition);
            arrow.transform.position = cellUIPosition;

            TweenPosition tween = NGUITools.AddMissingComponent<TweenPosition>(arrow);
            Vector3 dir = new Vector3(0.0f, 30.0f, 0.0f);
            Vector3 localTo = ( arrow.transform.localPosition + dir);
            tween.from = arrow.transform.localPosition;
            tween.to = localTo;
            tween.duration = 0.5f;
            tween.style = UITweener.Style.Loop;
            tween.PlayForward();
        }

        /// <summary>
        /// Reparents go under the board root at the cell center with board scale. It does nothing
        /// if the cell was not spawned, but the position comes from the precomputed grid, not from
        /// the spawned object.
        /// </summary>
        public void PlaceObjectAtCell(GameObject go, int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }

            Transform goTransform = go.transform;
            goTransform.parent = mRootGameObject.transform;
            goTransform.localPosition = mCellLocalPositionsGrid[col, row];
            goTransform.localScale = new Vector3(SIZE_SCALE, SIZE_SCALE, SIZE_SCALE);

            LoggerSingleton<AppLogger>.Debug("Player {0}'s chessboard place object {1} at cell: ({2}, {3})", Player.Uin, go.name, col, row);
        }

        /// <summary>
        /// Same placement as PlaceObjectAtCell; only the log message differs.
        /// </summary>
        public void PlaceSetInstalltionObject(GameObject setInstallationGameObject, int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }

            Transform goTransform = setInstallationGameObject.transform;
            goTransform.parent = mRootGameObject.transform;
            goTransform.localPosition = mCellLocalPositionsGrid[col, row];
            goTransform.localScale = new Vector3(SIZE_SCALE, SIZE_SCALE, SIZE_SCALE);

            LoggerSingleton<AppLogger>.Debug("Player {0}'s chessboard place set installation object {1} at cell: ({2}, {3})", Player.Uin, setInstallationGameObject.name, col, row);
        }

        /// <summary>
        /// Parents the effect to the board root at the cell center and puts it on layer 0, Unity's
        /// default layer, so it renders like other scene objects rather than on the cell or UI
        /// layer.
        /// </summary>
        public void PlaceFXAtCell(Transform fxTransform, int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                LoggerSingleton<AppLogger>.Debug("Player {0}'s chessboard does not contains cell {1}", Player.Uin, cellname);
                return;
            }

            Transform cellTransform = mCellDict[cellname].transform;
            fxTransform.parent = this.RootTransform;
            fxTransform.localPosition = mCellLocalPositionsGrid[col, row];
            fxTransform.localScale = new Vector3(SIZE_SCALE, SIZE_SCALE, SIZE_SCALE);
            NGUITools.SetLayer(fxTransform.gameObject, 0);
        }

        /// <summary>
        /// Puts the effect on the cell's edge half a cell along +x in the cell parent's local
        /// space. It turns the effect to face outward from the cell center toward that edge, then
        /// adds a 90 degree yaw. The effect is parented to the board root, but its position and
        /// rotation are set in world space.
        /// </summary>
        public void PlaceFXAtCellEdgeForward(Transform fxTransform, int col, int row)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }

            Transform cellTransform = mCellDict[cellname].transform;
            fxTransform.parent = this.RootTransform;

            Transform pt = cellTransform.parent;

            Vector3 edgePointLocalPosition = cellTransform.localPosition;
            edgePointLocalPosition = new Vector3(edgePointLocalPosition.x + 0.5f, edgePointLocalPosition.y, edgePointLocalPosition.z);

            Vector3 edgePointPosition = pt.TransformPoint(edgePointLocalPosition);

            fxTransform.position = edgePointPosition;

            Vector3 dir = edgePointPosition - cellTransform.position;
            // The extra 90 degree yaw is applied after LookRotation, so it turns the effect about
            // its own up axis relative to the outward direction.
            fxTransform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(0, 90, 0);
            NGUITools.SetLayer(fxTransform.gameObject, 0);

            LoggerSingleton<AppLogger>.Debug("Player {0}'s chessboard place fx {1} at cell: ({2}, {3}) edge forward", Player.Uin, fxTransform.name, col, row);
        }

        /// <summary>
        /// Completion callback for a torpedo run that ends on its target. The torpedo object is
        /// removed first, then one explosion sound plays and one explosion effect appears at each
        /// listed cell. With a null list only the torpedo is removed.
        /// </summary>
        private void OnTorpedoBomb()
        {
            OnTorpedoFinish();

            if (mTorpedoHitCellsHasObject != null)
            {
                SoundManager.Instance.PlaySoundEffect("sfx_explosion_torpedo_once");
                foreach (CellInChessBoardIndex item in mTorpedoHitCellsHasObject)
                {
                    Transform explosionTransform = VO<BattleFXSpawnPool>.It.SpawnFX("explosion_torpedo_once");

                    PlaceFXAtCell(explosionTransform, item.col, item.row);
                }
            }
        }

        /// <summary>
        /// Completion callback for a run that stops at the edge of the end cell. It spawns one
        /// explosion on that edge, shows the localized fence hint on the end cell, and, if the
        /// torpedo's chain triggers a torpedo-fence skill, plays that skill's field effect.
        /// </summary>
        private void OnTorpedoBombFence()
        {
            OnTorpedoFinish();
            SoundManager.Instance.PlaySoundEffect("sfx_explosion_torpedo_once");
            Transform explosionTransform = VO<BattleFXSpawnPool>.It.SpawnFX("explosion_torpedo_once");

            if (explosionTransform != null)
            {
                PlaceFXAtCellEdgeForward(explosionTransform.transform, mTorpedoHitEndCellColIndex, mTorpedoHitEndCellRowIndex);
                string text = MyLocalization.GetString("text_hint_fence", true);
                Playground.Instance.PlayTextAnimation(text, this.Player.Uin, mTorpedoHitEndCellColIndex, mTorpedoHitEndCellRowIndex, false);

                // Finds the first trigger skill that is a torpedo fence, then the casting chain
                // with the same skill id. Both inner and outer loops stop after that first fence
                // skill, even when no matching chain is found.
                SkillChainInfo fenceSkillChainInfo = null;
                if (mTorpedoSkillChainInfo.triggerSkillList != null && mTorpedoSkillChainInfo.triggerSkillList.Count > 0)
                {
                    for (int i = 0; i < mTorpedoSkillChainInfo.triggerSkillList.Count; i++)
                    {
                        TriggerSkill triggerSkill = mTorpedoSkillChainInfo.triggerSkillList[i];
                        if (Telnenex.SailCraft.Skill.Skill.IsTorpedoFence(triggerSkill.skillId))
                        {
                            for (int j = 0; j < mTorpedoCastingParams.skillChainList.Count; j++)
                            {
                                SkillChainInfo skillChainInfo = mTorpedoCastingParams.skillChainList[j];
                                if (skillChainInfo.skillId == triggerSkill.skillId)
                                {
                                    fenceSkillChainInfo = skillChainInfo;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }

                // Only the first hit grid of the fence chain is used as the field effect's
                // position.
                if (fenceSkillChainInfo != null && fenceSkillChainInfo.hitTargetGridList != null && fenceSkillChainInfo.hitTargetGridList.Count > 0)
                {
                    GridPos gridPos = fenceSkillChainInfo.hitTargetGridList[0];
                    SkillFXInfo fieldEffect = fenceSkillChainInfo.SkillEffect.fieldFX;
                    Playground.Instance.PlaySkillFieldEffect(fenceSkillChainInfo, fieldEffect, gridPos);
                }
            }
        }

        /// <summary>
        /// Hides and destroys the torpedo object and stops the looping travel sound. Every run's
        /// end path calls this, so the loop sound stops no matter how the run ends.
        /// </summary>
        private void OnTorpedoFinish()
        {
            if (mTorpedoFXObject != null)
            {
                mTorpedoFXObject.SetActive(false);
                GameObject.Destroy(mTorpedoFXObject);
                SoundManager.Instance.StopSoundEffect("sfx_attack_torpedo_loop");
            }
        }

        /// <summary>
        /// Launches a torpedo object across the board from a start cell to an end cell. The hit
        /// argument selects the ending: 1 travels to the end cell and explodes on every cell in
        /// hitCellsHasObject. 2 stops half a cell short and runs the fence handling. Any other
        /// value travels to the end cell, then sinks and is removed without an explosion.
        /// </summary>
        public void PlayTorpedoFXAnimation(GameObject torpedoFXObject,
                                int torpedoHitStartCellColIndex,
                                int torpedoHitStartCellRowIndex,
                                int torpedoHitEndCellColIndex,
                                int torpedoHitEndCellRowIndex,
                                List<CellInChessBoardIndex> hitCellsHasObject,
                                int hit, SkillChainInfo skillChainInfo, CastingParams castingParams)
        {
            SoundManager.Instance.PlaySoundEffect("sfx_attack_torpedo_loopstart");
            SoundManager.Instance.PlaySoundEffect("sfx_attack_torpedo_loop", true);
            // Kills any tweens still running on this torpedo's transform, so a reused object does
            // not keep moving toward an old target.
            DG.Tweening.DOTween.Kill(torpedoFXObject.transform);
            torpedoFXObject.transform.parent = mRootGameObject.transform;

            torpedoFXObject.transform.localPosition = mCellLocalPositionsGrid[
                torpedoHitStartCellColIndex,
                torpedoHitStartCellRowIndex];
            torpedoFXObject.transform.localScale = new Vector3(SIZE_SCALE, SIZE_SCALE, SIZE_SCALE);
            // The start point is pulled back along the torpedo's own forward by half a cell plus
            // the playground gap, so the torpedo appears from beyond the board's edge rather than
            // on the start cell.
            torpedoFXObject.transform.position -=
                torpedoFXObject.transform.forward * SIZE_SCALE / 2 +
                torpedoFXObject.transform.forward * Playground.Instance.ChessboardEdgeGapToPlaygroundCenter;
            mTorpedoFXObject = torpedoFXObject;

            // Only the column distance is counted. From column 5 to column 2: 0.5 + 0.15 * (3 + 1)
            // = 1.1 seconds.
            float torpedoMoveDuration = TORPEDO_MOVE_PREPARE_DURATION +
                TORPEDO_MOVE_ONE_CELL_DURATION
                * (Mathf.Abs(torpedoHitStartCellColIndex - torpedoHitEndCellColIndex) + 1); // Move one cell use time.

            // Saved for the completion callbacks, which take no arguments.
            mTorpedoSkillChainInfo = skillChainInfo;
            mTorpedoCastingParams = castingParams;
            mTorpedoHitCellsHasObject = hitCellsHasObject;
            mTorpedoHitEndCellColIndex = torpedoHitEndCellColIndex;
            mTorpedoHitEndCellRowIndex = torpedoHitEndCellRowIndex;

            // This log reads the end cell's object name, so the end indices must be on a spawned
            // cell or GetCell(...).cellGO fails here, before any movement starts.
            LoggerSingleton<AppLogger>.Info(
                string.Format("#Torpedo# torpedoHitEndCellColIndex: {0}, torpedoHitEndCellRowIndex: {1}, localPosition: {2}, cell: {3}",
                    torpedoHitEndCellColIndex,
                    torpedoHitEndCellRowIndex,
                    mCellLocalPositionsGrid[torpedoHitEndCellColIndex, torpedoHitEndCellRowIndex],
                    GetCell(torpedoHitEndCellColIndex, torpedoHitEndCellRowIndex).cellGO.name
                )
            );

            // The end point is converted to world space because DOMove moves in world space.
            Vector3 endpoint = RootTransform.TransformPoint(mCellLocalPositionsGrid[
                torpedoHitEndCellColIndex,
                torpedoHitEndCellRowIndex
                ]);

            LoggerSingleton<AppLogger>.Info(string.Format("#Torpedo# {0} Move torpedo from {1} to {2}",
                mRootGameObject.name, mTorpedoFXObject.transform.position, endpoint));

            if (hit == 1)
            {
                mTorpedoFXObject.transform.DOMove(endpoint, torpedoMoveDuration).SetEase(Ease.InCubic).OnComplete(OnTorpedoBomb);
            }
            else
            {
                if (hit == 2)
                {
                    // With hit 2 the torpedo stops half a cell short of the end cell center, at
                    // its near edge along the torpedo's travel direction.
                    endpoint -= torpedoFXObject.transform.forward * SIZE_SCALE / 2;
                }

                DG.Tweening.Tweener torpedoMoveAndSubmergingTweenner =
                    mTorpedoFXObject.transform.DOMove(endpoint, torpedoMoveDuration).SetEase(Ease.InCubic);

                if (hit == 2)
                {
                    torpedoMoveAndSubmergingTweenner.OnComplete(OnTorpedoBombFence);
                }
                else
                {
                    // For the remaining case the run is chained: after reaching the end point, the
                    // torpedo drops 1 unit and drifts 1 unit forward over 1 second, and only then
                    // is removed.
                    Sequence mTorpedoChessboardAnimationSequence = DOTween.Sequence();
                    mTorpedoChessboardAnimationSequence.Append(torpedoMoveAndSubmergingTweenner);

                    Vector3 submergingEndpoint = endpoint - new Vector3(0, 1.0f, 0) + torpedoFXObject.transform.forward * 1.0f;
                    mTorpedoChessboardAnimationSequence
                        .Append(mTorpedoFXObject.transform.DOMove(submergingEndpoint, 1.0f));
                    mTorpedoChessboardAnimationSequence.OnComplete(OnTorpedoFinish);
                }
            }
        }

        /// <summary>
        /// Shows fading hint text anchored to the cell's screen position and following its
        /// transform; red when showRedText is set, otherwise white. Unspawned cells show nothing.
        /// </summary>
        public void PlaceTextAnimation(string text, int col, int row, bool showRedText = false)
        {
            string cellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cellname))
            {
                return;
            }

            GameObject cellObj = mCellDict[cellname];
            Vector3 pos;
            UIUtils.WorldPosition2UIPosition(cellObj.transform.position, out pos);
            if (showRedText)
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLapFollwTargetTransform(cellObj.transform, text, pos, ColorUtils.red);
            }
            else
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLapFollwTargetTransform(cellObj.transform, text, pos, Color.white);
            }
        }

        /// <summary>
        /// Converts a world-space point into the board root's local space, which is the space
        /// Pos2CellIndex and the position grid use.
        /// </summary>
        public Vector3 WorldSpace2LocalPos(Vector3 pos)
        {
            Vector3 localPos = this.mRootGameObject.gameObject.transform.InverseTransformPoint(pos.x, pos.y, pos.z);
            return localPos;
        }

        /// <summary>
        /// Maps a point in board-local space to a cell by its x and z; y is ignored. Returns false
        /// and sets both indices to -1 when the point falls outside the board. For a 6x6 board,
        /// cell (0, 0) starts at x = z = -3, so a point at x 0.2, z -1.4 gives col floor(3.2) = 3
        /// and row floor(1.6) = 1.
        /// </summary>
        public bool Pos2CellIndex(Vector3 pos, out int col, out int row)
        {
            bool inRange = false;
            row = col = -1;
            float localX = pos.x / SIZE_SCALE;
            float localY = pos.z / SIZE_SCALE;
            // Subtracting half a cell from the first center gives the board's lower-left corner,
            // so each whole unit past it is one cell index.
            float cellX0 = mCellLocalPositionsGrid[0, 0].x / SIZE_SCALE - 0.5f;
            float cellY0 = mCellLocalPositionsGrid[0, 0].z / SIZE_SCALE - 0.5f;
            localX = localX - cellX0;
            localY = localY - cellY0;
            // Negative offsets are rejected before flooring; otherwise a value such as -0.4 would
            // floor to -1 before the range test.
            if (localX < 0 || localY < 0)
            {
                inRange = false;
            }
            else
            {
                col = Mathf.FloorToInt(localX);
                row = Mathf.FloorToInt(localY);
                if (col < 0 || col >= Cols || row < 0 || row >= Rows)
                {
                    inRange = false;
                    row = col = -1;
                }
                else
                {
                    inRange = true;
                }
            }
            return inRange;
        }

        /// <summary>
        /// Sets the indicator's bottom-left to its center cell and computes the center's local
        /// position on the board, then lets the indicator factory finish the layout. Centers off
        /// the board are still allowed: they are extrapolated from cell (0, 0). For example, center
        /// column -1 on a 6-wide board gives x = -2.5 - 1 = -3.5.
        /// </summary>
        public void AdjustIndicatorPosition(IndicatorParams iParams)
        {
            iParams.bottomLeftColIndex = iParams.centerColIndex;
            iParams.bottomLeftRowIndex = iParams.centerRowIndex;
            int cenColIndex = iParams.centerColIndex;
            int cenRowIndex = iParams.centerRowIndex;
            if (cenColIndex < 0 || cenColIndex >= Cols || cenRowIndex < 0 || cenRowIndex >= Rows)
            {
                LoggerSingleton<AppLogger>.Warn("Adjust indicator out of chessboard range, centerColIndex: {0}, centerRowIndex: {1}, Cols: {2}, Rows: {3}",
                                cenColIndex, cenRowIndex, Cols, Rows);
                Vector3 temp = mCellLocalPositionsGrid[0, 0];
                float localCenX = cenColIndex * SIZE_SCALE;
                float localCenZ = cenRowIndex * SIZE_SCALE;
                float localCenY = temp.y;
                Vector3 centerPointLocalPositionToChessboard = new Vector3(temp.x + localCenX, localCenY, temp.z + localCenZ);
                iParams.centerPointLocalPositionToChessboard = centerPointLocalPositionToChessboard;
            }
            else
            {
                Vector3 centerPointLocalPositionToChessboard = new Vector3(
                    mCellLocalPositionsGrid[cenColIndex, cenRowIndex].x,
                    mCellLocalPositionsGrid[cenColIndex, cenRowIndex].y,
                    mCellLocalPositionsGrid[cenColIndex, cenRowIndex].z
                );
                iParams.centerPointLocalPositionToChessboard =
                    centerPointLocalPositionToChessboard;
            }
            // The indicator is set just above the cell plane at y 0.01, whatever height the grid
            // holds.
            iParams.centerPointLocalPositionToChessboard.y = 0.01f;

            IndicatorEffectFactory.Instance.AdjustIndicatorPosition(iParams);
        }

        /// <summary>
        /// Places a skill indicator on this board and reports its starting cell through col and
        /// row. For indicators cast at the player, it sits at the root's origin, centered on the
        /// middle cell; this returns true with col and row left at -1. Otherwise the start cell is
        /// the one under the board's local origin, adjusted for torpedo and set-installation
        /// skills. It returns whether that position lies on the board, and logs an error when it
        /// does not.
        /// </summary>
        public bool InitSkillIndicatorSightBeadPosition(SkillIndicator skillIndicator, int skillId, out int col, out int row)
        {
            bool castCenterPosInChessboard = true;
            col = row = -1;
            // In this branch the result of the center-cell lookup only decides whether the grid
            // unit is passed on to Commander; the method still returns true.
            if (skillIndicator.CastToPlayer)
            {
                skillIndicator.transform.parent = mRootGameObject.transform;
                skillIndicator.transform.position = mRootGameObject.transform.position;
                skillIndicator.transform.localEulerAngles = new Vector3(0, 180, 0);
                IndicatorParams iParams = skillIndicator.IndicatorParams;
                iParams.skillId = skillId;
                iParams.targetChessboard = this;
                iParams.centerColIndex = Cols / 2;
                iParams.centerRowIndex = Rows / 2;
                iParams.chessboardCols = Cols;
                iParams.chessboardRows = Rows;
                AdjustIndicatorPosition(iParams);
                string cenCellname = GetCellName(iParams.centerColIndex, iParams.centerRowIndex);
                if (!mCellDict.ContainsKey(cenCellname))
                {
                    castCenterPosInChessboard = false;
                }
                else
                {
                    GameObject cellObj = mCellDict[cenCellname];
                    if (cellObj != null)
                    {
                        GridUnit cell = cellObj.GetComponent<GridUnit>();
                        if (cell != null)
                        {
                            Commander.Instance.SetSkillIndicatorCastCenterGridUnit(cell);
                        }
                    }
                }
                return true;
            }

            // This point is matched against the board-local grid, so it selects the cell
            // containing the board's center: for a 6x6 board, col 3 and row 3.
            Vector3 worldPos = new Vector3(0, 0.1f, 0);
            castCenterPosInChessboard = Pos2CellIndex(worldPos, out col, out row);
            // These overrides change col and row but not castCenterPosInChessboard, which still
            // reflects the center lookup above. Torpedo skills start in the last column at the
            // middle row, for example (5, 3) on a 6x6 board. Set-installation skills start at the
            // cell the HUD suggests, when it finds one.
            if (Telnenex.SailCraft.Skill.Skill.IsTorpedo(skillId))
            {
                col = Cols - 1;
                row = Rows / 2;
            }
            else if(Telnenex.SailCraft.Skill.Skill.IsSetInstallation(skillId) && UIBattleHud.Instance != null)
            {
                // Find a cell to set installation.
                ChessboardCell cell = UIBattleHud.Instance.FindCellToSetInstallation(skillId);
                if(cell != null)
                {
                    col = cell.cellInChessBoardIndex.col;
                    row = cell.cellInChessBoardIndex.row;
                }
            }

            // The indicator is placed only when the center lookup succeeded, then centered on the
            // chosen cell with a 180 degree yaw. Commander gets the cell's grid unit as the cast
            // center.
            if (castCenterPosInChessboard)
            {
                IndicatorParams iParams = skillIndicator.IndicatorParams;
                iParams.skillId = skillId;
                iParams.targetChessboard = this;
                iParams.centerColIndex = col;
                iParams.centerRowIndex = row;
                iParams.chessboardCols = Cols;
                iParams.chessboardRows = Rows;
                AdjustIndicatorPosition(iParams);

                skillIndicator.transform.parent = mRootGameObject.transform;
                skillIndicator.transform.localPosition = iParams.centerPointLocalPositionToChessboard;
                skillIndicator.transform.localScale = new Vector3(SIZE_SCALE, SIZE_SCALE, SIZE_SCALE);
                skillIndicator.transform.localEulerAngles = new Vector3(0, 180, 0);

                string cenCellname = GetCellName(col, row);

                if (!mCellDict.ContainsKey(cenCellname))
                {
                    castCenterPosInChessboard = false;
                }
                else
                {
                    GameObject cellObj = mCellDict[cenCellname];
                    if (cellObj != null)
                    {
                        GridUnit cell = cellObj.GetComponent<GridUnit>();
                        if (cell != null)
                        {
                            Commander.Instance.SetSkillIndicatorCastCenterGridUnit(cell);
                        }
                    }
                }
            }
            else
            {
                LoggerSingleton<AppLogger>.Error("Can not init skill indicator {0} in chessboard.", skillIndicator.name);
            }
            return castCenterPosInChessboard;
        }

        /// <summary>
        /// Moves a placed indicator to a new center cell and reports its grid unit to Commander.
        /// Indicators cast at the player are fixed and left untouched. Off-board indices still move
        /// the indicator, by extrapolation in AdjustIndicatorPosition, but then skip the Commander
        /// update.
        /// </summary>
        public void UpdateSkillIndicatorSightBeadPosition(SkillIndicator skillIndicator, int skillId, int col, int row)
        {
            if(skillIndicator.CastToPlayer)
                return; // No need update.

            IndicatorParams iParams = skillIndicator.IndicatorParams;
            iParams.skillId = skillId;
            iParams.targetChessboard = this;
            iParams.centerColIndex = col;
            iParams.centerRowIndex = row;
            iParams.chessboardCols = Cols;
            iParams.chessboardRows = Rows;
            AdjustIndicatorPosition(iParams);
            skillIndicator.transform.parent = mRootGameObject.transform;
            skillIndicator.transform.localPosition = iParams.centerPointLocalPositionToChessboard;
            skillIndicator.transform.localScale = new Vector3(SIZE_SCALE, SIZE_SCALE, SIZE_SCALE);

            string cenCellname = GetCellName(col, row);
            if (!mCellDict.ContainsKey(cenCellname))
            {
                return;
            }

            GameObject cellObj = mCellDict[cenCellname];
            if (cellObj != null)
            {
                GridUnit cell = cellObj.GetComponent<GridUnit>();
                if (cell != null)
                {
                    Commander.Instance.SetSkillIndicatorCastCenterGridUnit(cell);
                }
            }
        }

        /// <summary>
        /// Scans row by row for a non-Filled cell whose GridUnit status is not EHit, EMiss or
        /// EExclude. The break leaves only the column loop, so later rows overwrite the result. The
        /// returned cell is the lowest-column hittable cell in the highest row that has one, or
        /// null when none is hittable.
        /// </summary>
        public ChessboardCell FindCellToHit()
        {
            ChessboardCell findIdleCell = null;
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Cols; col++)
                {
                    ChessboardCell cell = mCellsGrid[col, row];
                    if (cell.takenStatus != ChessboardCellTakenStatus.Filled)
                    {
                        GridUnit status = cell.cellGO.GetComponent<GridUnit>();
                        if (status != null && status.status != EGridStatus.EHit && status.status != EGridStatus.EMiss && status.status != EGridStatus.EExclude)
                        {
                            findIdleCell = cell;
                            break;
                        }
                    }
                }
            }
            return findIdleCell;
        }

        /// <summary>
        /// Gathers every cell that CanCellBeHit accepts and returns one chosen uniformly at random,
        /// or null when there are none. Random.Range with integers excludes its upper bound, so the
        /// index is always valid.
        /// </summary>
        public ChessboardCell RandomACellToHit()
        {
            List<ChessboardCell> idleCellList = new List<ChessboardCell>();
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Cols; col++)
                {
                    ChessboardCell cell = mCellsGrid[col, row];
                    if (cell.takenStatus != ChessboardCellTakenStatus.Filled)
                    {
                        if (CanCellBeHit(col, row))
                        {
                            idleCellList.Add(cell);
                        }
                    }
                }
            }

            if (idleCellList.Count > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, idleCellList.Count);
                return idleCellList[randomIndex];
            }
            return null;
        }

        /// <summary>
        /// Returns true once any free cell (neither Filled nor Taken, and hittable) starts a
        /// straight run of adjacentCellsCount free cells. Runs are tried north (+row), then east
        /// (+col), south and west. With a count of 1 or less, the first free cell is enough. With
        /// 3, a free cell at (2, 1) qualifies if (2, 2) and (2, 3) are free, or (3, 1) and (4, 1),
        /// and so on. L-shaped runs are never counted.
        /// </summary>
        public bool HasEnoughAdjacentIdleCellsToSetInstallation(int adjacentCellsCount)
        {
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Cols; col++)
                {
                    ChessboardCell cell = mCellsGrid[col, row];
                    if (cell.takenStatus != ChessboardCellTakenStatus.Filled && cell.takenStatus != ChessboardCellTakenStatus.Taken)
                    {
                        if (CanCellBeHit(col, row))
                        {
                            // The starting cell counts as one, so only adjacentCellsCount - 1
                            // further cells must be checked in each direction.
                            int leftCellsInNorthCount = adjacentCellsCount - 1;
                            if(leftCellsInNorthCount <= 0)
                                return true;
                            bool adjacentCellsInNorthIdle = true;
                            // GetCell returns null past the board edge, so a run that would leave
                            // the board fails instead of throwing.
                            for (int i = 1; i <= leftCellsInNorthCount; i++)
                            {
                                int nextColIndex = col;
                                int nextRowIndex = row + i;

                                ChessboardCell nextCell = GetCell(nextColIndex, nextRowIndex);
                                if (nextCell == null || nextCell.takenStatus == ChessboardCellTakenStatus.Filled
                                    || nextCell.takenStatus == ChessboardCellTakenStatus.Taken
                                    || CanCellBeHit(nextColIndex, nextRowIndex) == false)
                                {
                                    adjacentCellsInNorthIdle = false;
                                    break;
                                }
                            }
                            if (adjacentCellsInNorthIdle)
                            {
                                LoggerSingleton<AppLogger>.Info(string.Format("({0}, {1}) adjacentCellsInNorthIdle: {2}", col, row, adjacentCellsInNorthIdle));
                                return true;
                            }

                            bool adjacentCellsInEastIdle = true;
                            for (int i = 1; i <= leftCellsInNorthCount; i++)
                            {
                                int nextColIndex = col + i;
                                int nextRowIndex = row;

                                ChessboardCell nextCell = GetCell(nextColIndex, nextRowIndex);
                                if (nextCell == null || nextCell.takenStatus == ChessboardCellTakenStatus.Filled
                                    || nextCell.takenStatus == ChessboardCellTakenStatus.Taken
                                    || CanCellBeHit(nextColIndex, nextRowIndex) == false)
                                {
                                    adjacentCellsInEastIdle = false;
                                    break;
                                }
                            }
                            if (adjacentCellsInEastIdle)
                            {
                                LoggerSingleton<AppLogger>.Info(string.Format("({0}, {1}) adjacentCellsInEastIdle: {2}", col, row, adjacentCellsInEastIdle));
                                return true;
                            }

                            bool adjacentCellsInSouthIdle = true;
                            for (int i = 1; i <= leftCellsInNorthCount; i++)
                            {
                                int nextColIndex = col;
                                int nextRowIndex = row - i;

                                ChessboardCell nextCell = GetCell(nextColIndex, nextRowIndex);
                                if (nextCell == null || nextCell.takenStatus == ChessboardCellTakenStatus.Filled
                                    || nextCell.takenStatus == ChessboardCellTakenStatus.Taken
                                    || CanCellBeHit(nextColIndex, nextRowIndex) == false)
                                {
                                    adjacentCellsInSouthIdle = false;
                                    break;
                                }
                            }
                            if (adjacentCellsInSouthIdle)
                            {
                                LoggerSingleton<AppLogger>.Info(string.Format("({0}, {1}) adjacentCellsInSouthIdle: {2}", col, row, adjacentCellsInSouthIdle));
                                return true;
                            }

                            bool adjacentCellsInWestIdle = true;
                            for (int i = 1; i <= leftCellsInNorthCount; i++)
                            {
                                int nextColIndex = col - i;
                                int nextRowIndex = row;

                                ChessboardCell nextCell = GetCell(nextColIndex, nextRowIndex);
                                if (nextCell == null || nextCell.takenStatus == ChessboardCellTakenStatus.Filled
                                    || nextCell.takenStatus == ChessboardCellTakenStatus.Taken
                                    || CanCellBeHit(nextColIndex, nextRowIndex) == false)
                                {
                                    adjacentCellsInWestIdle = false;
                                    break;
                                }
                            }
                            if (adjacentCellsInWestIdle)
                            {
                                LoggerSingleton<AppLogger>.Info(string.Format("({0}, {1}) adjacentCellsInWestIdle: {2}", col, row, adjacentCellsInWestIdle));
                                return true;
                            }
                        }
                    }
                }
            }
            // Reached only after every cell and direction has failed.
            LoggerSingleton<AppLogger>.Info("Has Not Enough Adjacent Idle Cells To Set Installation.");
            return false;
        }

        #region Checksum
        /// <summary>
        /// Hashes the board's status string as ASCII bytes with the Ionic CRC32 implementation. Any
        /// change to a cell's GridUnit status or to the board size changes the string and so the
        /// checksum.
        /// </summary>
        public uint GetCRC32()
        {
            string crcString = GetCRC32String();
            LoggerSingleton<AppLogger>.Debug("{0} crc32: {1}", mBattleFormation.Owner.Uin, crcString);
            using (MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(crcString)))
            {
                // Create a CRC32 instance.
                Ionic.Crc.CRC32 crc32 = new Ionic.Crc.CRC32();
                // Calculate the CRC32 value from input stream, and return it. 
                return (uint)crc32.GetCrc32(ms);
            }
        }

        /// <summary>
        /// Builds "crc32-" followed by every cell's status as an integer joined with "-", in
        /// column-major order. A 2x2 board lists (0, 0), (0, 1), (1, 0), (1, 1). Unspawned cells
        /// count as ENone, so boards of the same size always give strings of the same shape.
        /// </summary>
        public string GetCRC32String()
        {
            List<string> cellStatuses = new List<string>();
            for (int i = 0; i < Cols; i++)
            {
                for (int j = 0; j < Rows; j++)
                {
                    int cellStatus = (int)GetCellStatus(i, j);
                    cellStatuses.Add(cellStatus.ToString());
                }
            }
            string str = string.Join("-", cellStatuses.ToArray());
            string strRes = string.Format("crc32-{0}", str);
            return strRes;
        }
        #endregion
    }
}
