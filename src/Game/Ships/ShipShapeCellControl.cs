/*
 * Controls one ship's footprint on a chessboard grid during fleet lineup. It spawns one indicator
 * per occupied cell and lets the player pick the ship with a long press, drag it cell by cell, or
 * turn it 90 degrees, colouring each indicator green or red by the occupancy of the cell beneath
 * it. Dragging and turning work by parenting the ship under a pivot transform on the board. When a
 * move ends, the indicators' world positions are mapped back to board cells. A valid layout is
 * committed as a new formation item, which updates cell ownership and fires OnShipShapeChanged; an
 * invalid one is only saved as the current layout. Init must run before most other methods, since
 * they read the board, indicators and formation it sets, and Reset tears all of that down.
 */
namespace Telnenex.SailCraft.Game.Ships {
	using DG.Tweening;
	using Telnenex.SailCraft.AssetBundle;
	using Telnenex.SailCraft.Common;
	using Telnenex.SailCraft.Game.Common;
	using Telnenex.SailCraft.Game.Db;
	using Telnenex.SailCraft.Game.Logic;
	using Telnenex.SailCraft.Game.ShipModels;
	using Telnenex.SailCraft.Game.UI;
	using Telnenex.SailCraft.Localization;
	using Telnenex.SailCraft.Skill;
	using Telnenex.SailCraft.Structs;
	using Telnenex.SailCraft.UICommon;
	using Telnenex.SailCraft.Utils;
	using Utils = Telnenex.SailCraft.Utils;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// ShipShapeCellControl是对舰船formation的行编组，行编组的可视控制逻辑封装在这里
	/// </summary>
	public class ShipShapeCellControl
		: MonoBehaviour
	{
		/// <summary>
		/// Local rotations for each ship heading, as a yaw about Y: north 0, east 90, south 180,
		/// west -90. UpdateShipFormation and ResetToLatestValidShipFormation pick one of them from
		/// the formation's shipHead so the ship snaps to an exact right angle.
		/// </summary>
		private static Vector3 ShipHeadToNorthLocalEulerAngles = Vector3.zero;
		private static Vector3 ShipHeadToEastLocalEulerAngles = new Vector3(0, 90, 0);
		private static Vector3 ShipHeadToSouthLocalEulerAngles = new Vector3(0, 180, 0);
		private static Vector3 ShipHeadToWestLocalEulerAngles = new Vector3(0, -90, 0);

		private const float RotateDuration = 1.0f;
		/// <summary>
		/// Static, so the first Init loads each material once and every instance then shares it.
		/// Indicators are recoloured through sharedMaterial, so no per-renderer copies are made.
		/// </summary>
		private static Material mGreenMaterial;
		private static Material mRedMaterial;
		private static Material mBlueMaterial;

		/// <summary>
		/// Init, DeactivateAllCellIndicators and SetShipIdleStatus set None; a long press or the
		/// start of a drag sets Picked; a drag that started on a free cell under the ship sets
		/// Drag; EndDrag returns to Picked.
		/// </summary>
		public enum ShipShapeEditState
		{
			None,
			Picked, //选中状态
			Drag
		}
		public ShipShapeEditState mState;

        /// <summary>
        /// With None, OnDrag ignores every gesture; with UIFleet, gestures are gated by
        /// UIFleet.Instance's lineup mode and reported back to it.
        /// </summary>
        public enum LineUpMode {
            None,
            UIFleet
        }
		

        //行编组所属的船舰
        private ShipView mShipView;

		//体型组成结构数据
		private ShipFormationItem mShipFormationItem;

		/// <summary>
		/// 由于可能在更换舰船编队的时候，取消了这次操作，那么就要用到它进行回退
		/// </summary>
		private ShipFormationItem mLatestValidShipFormationItemInEditAction;
		/// <summary>
		/// 当前已经保存了的体型组成结构数据
		/// </summary>
		private ShipFormationItem mCurrentShipFormationItem;

		//所属棋盘
		private ChessBoard mBelongedToChessboard;

		/// <summary>
		/// Used to turn world positions into board-local positions for Pos2CellIndex, and as the
		/// parent the ship and pivot return to after a move.
		/// </summary>
		private Transform mBelongedToChessboardTransform;

		//在mBelongedToChessboard中，该ShipShapeCellControl所占用的ChessboardCell
		private ChessboardCell[] mTakenCells;

		//ChessboardCell对应实际拖动用的ShipShapeCellIndicator
		private ShipShapeCellIndicator[] mCellIndicators;

		//体型锚点对应的ChessboardCell
		private ShipShapeCellIndicator mAnchorCellIndicator;

		//舰船的枢轴节点，负责控制转向
		private Transform mShipMotionPivot;

		//舰船枢轴节点旋转动画后的目标角度，由动画的OnComplete方法来进行清理
		private Vector3 mShipRotatePivotDstLocalEulerAngles;

		//当前行编组是否处于可以stand, moving的状态
		public bool shipPositionisLegal;

		private bool mStartToDrag = false;

		//如果有skillfx需要表现 记录下这些在这里
		private List<Transform> mSkillFXItems;

        LineUpMode mLineUpMode = LineUpMode.None;
		/// <summary>
		/// Board cell the finger last snapped to, with -1 meaning none. Drag updates inside the
		/// same cell return early, and EndDrag resets both values to -1.
		/// </summary>
		int mLastFingerSnapCellColIndex = -1;
		int mLastFingerSnapCellRowIndex = -1;


        /// <summary>
        /// Invoked only by UpdateShipFormation, after a valid layout has been committed, with the
        /// new item.
        /// </summary>
        public delegate void OnShipShapeChangeDelegate(ShipFormationItem shipFormation);
        public OnShipShapeChangeDelegate OnShipShapeChanged;


		/// <summary>
		/// 舰船航向朝北（正上方）是的shipshapecell结构
		/// </summary>
		private int[,] mShipShapeHeadToNorth;



		
		/// <summary>
		/// Created lazily, so this getter never returns null, and it is named after this object. It
		/// is not parented here; drag start and RotateShip attach it under the board transform.
		/// </summary>
		private Transform ShipMotionPivot{
			get{
				if(mShipMotionPivot == null){
					mShipMotionPivot = new GameObject(string.Format("ShipMotionPivot:{0}", this.transform.name)).transform;
				}
				return mShipMotionPivot;
			}
		}
		
		/// <summary>
		/// Can hold an invalid layout written by SaveCurrentShipFormation, not only the last
		/// committed one.
		/// </summary>
		public ShipFormationItem NowShipFormaitonItem{
			get{
				return mCurrentShipFormationItem;
			}
		}

		/// <summary>
		/// 获取舰船原型
		/// </summary>
		/// <value>The ship shape protype.</value>
		public ShipShapeProtype ShipShapeProtype {
			// Returns null while no ship view or database is available; otherwise the prototype is
			// looked up by the ship model's ProtypeId on every access.
			get {
				if (mShipView == null || DataBase.Instance == null) {
					return null;
				}
				return DataBase.Instance.GetShipShapeProtype(mShipView.ShipModel.ProtypeId);
			}
		}

		/// <summary>
		/// 获取舰船的正北航向时候的占位矩阵
		/// </summary>
		/// <value>The ship shape head to north.</value>
		public int[,] ShipShapeHeadToNorth {
			// Built on first use as a row × column grid, with 1 for each taken cell of the
			// prototype and 0 elsewhere. For example, a 3-row, 1-column prototype taking (0,0),
			// (1,0) and (2,0) gives a column of three 1s. The grid is cached once built. While the
			// prototype is null the getter returns null and tries again on the next access.
			get {
				if (mShipShapeHeadToNorth == null && this.ShipShapeProtype != null) {
					int rowNum = this.ShipShapeProtype.row;
					int colNum = this.ShipShapeProtype.column;

					mShipShapeHeadToNorth = new int[rowNum, colNum];

					foreach (ShipShapeTakedCell item in this.ShipShapeProtype.shapeTakedCells) {
						mShipShapeHeadToNorth [item.rowIndex, item.columnIndex] = 1;
					}
				}
				return mShipShapeHeadToNorth;
			}
		}


		/// <summary>
		/// 实例化缓存的材质
		/// </summary>
		public void Init(ShipView shipView, ShipFormationItem shipFormationItem, ChessBoard belongToChessBoard, Transform belongToChessBoardTransform, LineUpMode mode) {
			// Each material is loaded only when the static is still null, so only the first Init
			// of any instance pays for loading.
			if (mGreenMaterial == null) {
				mGreenMaterial = AssetBundleUtils.Load<Material>("default.assetbundle", "plane_embattle_green");
			}
			if (mRedMaterial == null) {
				mRedMaterial = AssetBundleUtils.Load<Material>("default.assetbundle", "plane_embattle_red");
			}
			if (mBlueMaterial == null) {
				mBlueMaterial = AssetBundleUtils.Load<Material>("battledefault.assetbundle",  "mtr_cell_self_ship_related");
				// The render queue is set on the shared material asset, so it applies to every
				// renderer that uses the blue material.
				mBlueMaterial.renderQueue = 2996;
			}

			mState = ShipShapeEditState.None;

            this.mLineUpMode = mode;
			this.mShipView = shipView;
			this.mShipFormationItem = shipFormationItem;
			// All three formation references start at the same item. Later updates replace them
			// with deep clones instead of mutating it, so the caller's item is not changed.
			this.mLatestValidShipFormationItemInEditAction = shipFormationItem;
			this.mCurrentShipFormationItem = shipFormationItem;

			mBelongedToChessboard = belongToChessBoard;
			mBelongedToChessboardTransform = belongToChessBoardTransform;

            // One indicator per occupied position. Each is parented under this ship and copies its
            // cell's pose, so it moves with the ship and can later be mapped back to a board cell.
            mTakenCells = new ChessboardCell[shipFormationItem.positionList.Count];
            mCellIndicators = new ShipShapeCellIndicator[mTakenCells.Length];
            int index = 0;
            foreach (CellInChessBoardIndex cellIndex in shipFormationItem.positionList) {
                ChessboardCell cell = mBelongedToChessboard.GetCell(cellIndex.col, cellIndex.row);
                mTakenCells[index] = cell;
				// Indicators come from a pool, sit on the ship-shape-cell layer and start hidden
				// until ActivateAllCellIndicators or SetAllCellIndicatorsBlueMaterial shows them.
				Transform indicatorTransform = VO<ChessboardSpawnPool>.It.SpawnTakenChessboardCell(transform);
				indicatorTransform.gameObject.layer = LayerUtils.LayerShipShapeCell;
				indicatorTransform.parent = this.transform;
				indicatorTransform.position = cell.cellGO.transform.position;
				indicatorTransform.rotation = cell.cellGO.transform.rotation;
				indicatorTransform.localScale = cell.cellGO.transform.localScale;
				indicatorTransform.gameObject.SetActive(false);
				ShipShapeCellIndicator indicator = indicatorTransform.GetComponent<ShipShapeCellIndicator>();
				indicator.Init(cell);
                // The anchor indicator is the one whose cell equals the formation's anchor point.
                // If no position matches, mAnchorCellIndicator keeps its previous value.
                if (cellIndex.col == shipFormationItem.anchorPoint.col && cellIndex.row == shipFormationItem.anchorPoint.row) {
                    mAnchorCellIndicator = indicator;
                }
                mCellIndicators[index] = indicator;
                index++;
            }

			shipPositionisLegal = true;

			PlayShipPassiveSkillEffects (((BattleShipModel)shipView.ShipModel).Protype);
		}

		/// <summary>
		/// Returns every indicator to the pool and nulls the array. After that, the guarded
		/// Activate, Deactivate and SetAll methods do nothing.
		/// </summary>
		private void DespawnAllCellIndicators() {
			if (mCellIndicators != null) {
				foreach (ShipShapeCellIndicator worldIndicator in mCellIndicators) {
					if (worldIndicator != null && worldIndicator.transform != null) {
                        VO<ChessboardSpawnPool>.It.Despawn(worldIndicator.transform);
					}
				}
				mCellIndicators = null;
			}
		}

		/// <summary>
		/// Shows any hidden indicator and then recolours all of them from the current cell
		/// occupancy.
		/// </summary>
		public void ActivateAllCellIndicators() {
			if (mCellIndicators != null && mCellIndicators.Length > 0) {
				foreach (ShipShapeCellIndicator indicator in mCellIndicators) {
					if (!indicator.gameObject.activeSelf) {
						indicator.gameObject.SetActive (true);
					}
				}
				RefreshAllCellIndicatorsStatusDisplay ();
			}
		}

		/// <summary>
		/// The state drops to None only if at least one indicator was still visible.
		/// </summary>
		public void DeactivateAllCellIndicators() {
			if (mCellIndicators != null && mCellIndicators.Length > 0) {
				foreach (ShipShapeCellIndicator indicator in mCellIndicators) {
					if (indicator.gameObject.activeSelf) {
						mState = ShipShapeEditState.None;
						indicator.gameObject.SetActive (false);
					}
				}
			}
		}

		/// <summary>
		/// Paints every indicator red regardless of the cells underneath; the drop and rotate paths
		/// use it when the whole layout is rejected.
		/// </summary>
		public void SetAllCellIndicatorsInvalid() {
			if (mCellIndicators != null && mCellIndicators.Length > 0) {
				foreach (ShipShapeCellIndicator indicator in mCellIndicators) {
					indicator.GetComponent<Renderer>().sharedMaterial  = mRedMaterial;
				}
			}
		}

		/// <summary>
		/// Shows all indicators and paints them blue, regardless of cell occupancy.
		/// </summary>
		public void SetAllCellIndicatorsBlueMaterial() {
			if (mCellIndicators != null && mCellIndicators.Length > 0) {
				foreach (ShipShapeCellIndicator indicator in mCellIndicators) {
					if (!indicator.gameObject.activeSelf) {
						indicator.gameObject.SetActive (true);
					}
					indicator.GetComponent<Renderer>().sharedMaterial  = mBlueMaterial;
				}
			}
		}

		/// <summary>
		/// Reacts only when enabled, when the press selected this ship's own object, and in UIFleet
		/// mode. In NormalMode the first press picks the ship and switches the fleet to EditMode.
		/// In EditMode an unpicked ship is picked, and the indicators are shown on every press.
		/// </summary>
		public void OnLongPress(LongPressGesture gesture) {
			if (!this.enabled) {
				return;
			}

            if (gesture.Selection == null || gesture.Selection != this.gameObject) {
                return;
            }

            if (this.mLineUpMode == LineUpMode.UIFleet) {
                switch (UIFleet.Instance.CurrentFleetLineUpMode) {
                    case UIFleet.FleetLineUpMode.None:
                        break;
                    case UIFleet.FleetLineUpMode.NormalMode:
                        if (mState == ShipShapeEditState.None) {
                            mState = ShipShapeEditState.Picked;
                            UIFleet.Instance.OnLongPressStatusHasPickUp(this.gameObject);

                            UIFleet.Instance.ChangeFleetLineUpMode(UIFleet.FleetLineUpMode.EditMode);
                        }
                        break;
                    case UIFleet.FleetLineUpMode.EditMode:
                        if (mState == ShipShapeEditState.None) {
                            mState = ShipShapeEditState.Picked;
                            UIFleet.Instance.OnDragStatusHasShipPickUp(this.gameObject);
                        }
                        ActivateAllCellIndicators();
                        break;
                    default:
                        break;
                }
            }
		}

		public void OnFingerUp(FingerUpEvent e) {
			if (!this.enabled) {
				return;
			}
		}

		/// <summary>
		/// Drag handling runs in three steps: Started anchors the pivot on the grabbed cell,
		/// Updated moves the pivot whole cells at a time, and Ended commits or rejects the layout.
		/// </summary>
		public void OnDrag(DragGesture gesture) {
			if (!this.enabled) {
				return;
			}

            if (this.mLineUpMode == LineUpMode.None) {
                return;
            }

            if(this.mLineUpMode == LineUpMode.UIFleet && UIFleet.Instance.CurrentFleetLineUpMode == UIFleet.FleetLineUpMode.NormalMode) {
                return;
            }

            // Only drags that began on this ship move it. Any other drag ends a drag this ship
            // still has open, in the else branch below.
            if (gesture.StartSelection != null && gesture.StartSelection == this.gameObject) {
				if (mState == ShipShapeEditState.None || mState == ShipShapeEditState.Picked) {
                    if (this.mLineUpMode == LineUpMode.UIFleet) {
                        UIFleet.Instance.OnDragStatusHasShipPickUp(this.gameObject);
                    }
					//更新链路上Cell的显示
					ActivateAllCellIndicators ();

					// Started may return without entering Drag. In that case later Updated phases
					// do nothing, because they only act in the Drag state.
					if (gesture.Phase == ContinuousGesturePhase.Started) {
						Vector3 worldPos;
                        Transform pickCell = PickCellSnapToDragGesture(gesture, out worldPos);

						int col, row;
					    // The grabbed cell's own localPosition is used here, so the anchor is that
					    // cell's centre rather than the exact hit point.
					    if (pickCell != null && mBelongedToChessboard.Pos2CellIndex(pickCell.localPosition, out col, out row)) {

                            //如果这个cell不是舰船状态下的formation中
                            if(!CheckCellUnderShip(pickCell, this.transform)) {
                                AppLogger.Info("The picked cell: {0} did not under the ship: {1}, so cancel this drag", pickCell.name, this.gameObject.name);
                                return;
                            }

                            // Dragging is refused when the grabbed cell does not exist or is
                            // Filled. Cells the ship itself owns are Taken, not Filled, so they
                            // pass.
                            var cell = mBelongedToChessboard.GetCell(col, row);
                            if (cell == null ||
                                cell.takenStatus == ChessboardCellTakenStatus.Filled
                                ) {
								//如果选择的是非法cell就取消这次拖动
                                AppLogger.Info("The picked ChessboardCell: {0} is null or filled, so cancel this drag", pickCell.name);
                                return;
                            }
							mLastFingerSnapCellColIndex = col;
							mLastFingerSnapCellRowIndex = row;
							
							// The pivot sits on the grabbed cell with zero rotation and unit
							// scale, which also clears any angle left from an earlier rotation
							// tween.
							if (this.ShipMotionPivot.parent != mBelongedToChessboardTransform) {
							    this.ShipMotionPivot.parent = mBelongedToChessboardTransform;
							}
							this.ShipMotionPivot.position = pickCell.position;
							this.ShipMotionPivot.localEulerAngles = Vector3.zero;
							this.ShipMotionPivot.localScale = Vector3.one;
							// Setting Transform.parent keeps the ship's world pose, so the ship
							// keeps its offset from the grabbed cell and follows the pivot from
							// now on.
							this.transform.parent = this.ShipMotionPivot;

							mState = ShipShapeEditState.Drag;
							RefreshAllCellIndicatorsStatusDisplay ();
							PreviewPassiveSkillEffect (((BattleShipModel)mShipView.ShipModel).Protype);
						}
					}
				} else if (mState == ShipShapeEditState.Drag) {
                    if (this.mLineUpMode == LineUpMode.UIFleet) {
                        UIFleet.Instance.SetRotateButtonActive(false);
                    }
					if (gesture.Phase == ContinuousGesturePhase.Updated) {
						Vector3 worldPos;
                        Transform pickCell = PickCellSnapToDragGesture(gesture, out worldPos);
						if (pickCell != null) {
							// The hit point, not the cell transform, is converted to board space
							// to find the cell under the finger.
							Vector3 localPos = mBelongedToChessboardTransform.InverseTransformPoint(worldPos);
							int col, row;
							if (mBelongedToChessboard.Pos2CellIndex(localPos, out col, out row)) {
                                var cell = mBelongedToChessboard.GetCell(col, row);
                                if (cell == null ||
                                    cell.takenStatus == ChessboardCellTakenStatus.Filled
                                    ) {
                                    //如果选择的是非法cell就取消这次拖动
                                    AppLogger.Info("The picked ChessboardCell: {0} is null or filled, so cancel this drag", pickCell.name);
                                    return;
                                }

								// Moves inside the same cell are ignored, so the recolouring and
								// skill preview run only once per cell change.
								if (mLastFingerSnapCellColIndex == col && mLastFingerSnapCellRowIndex == row) {
									return;
								}

								mLastFingerSnapCellColIndex = col;
								mLastFingerSnapCellRowIndex = row;
								// Moving the pivot to the new cell's centre shifts the ship by
								// whole cells. For example, grabbing at (3,2) and moving to (5,2)
								// moves every indicator two columns to the right.
								Vector3 snapLocalPosition = mBelongedToChessboard.GetCellLocalPosition(col, row);
                                ShipMotionPivot.localPosition = snapLocalPosition;
								RefreshAllCellIndicatorsStatusDisplay ();
								PreviewPassiveSkillEffect (((BattleShipModel)mShipView.ShipModel).Protype);
							}
						}
					} else if (gesture.Phase == ContinuousGesturePhase.Ended) {
						// The drop is checked and the layout committed or saved in EndDrag.
						if (mState == ShipShapeEditState.Drag) {
							EndDrag ();
						}
					}
				}
			} else {
				if (mState == ShipShapeEditState.Drag) {
					EndDrag ();
				}
			}
		}

        /// <param name="cell">Cell.</param>
        /// <param name="ship">Ship.</param>
        private bool CheckCellUnderShip(Transform cell, Transform ship) {
            // Casts a ray straight up from 2 units below the cell against each BoxCollider on the
            // ship's own object, reaching 10 units. It returns true on the first hit, and false
            // when the ship has no box colliders.
            BoxCollider[] cols = ship.GetComponents<BoxCollider>();
            if (cols != null && cols.Length > 0) {
                Vector3 dir = cell.position - Vector3.up * 2.0f;
                Vector3 up = Vector3.up;
                Ray ray = new Ray(dir, up);
                foreach (var col in cols) {
                    RaycastHit 		rayHit;
                    if (col.Raycast (ray, out rayHit, 10f)) {
                        return true;
                    }
                }
            }
            return false;
		}



        /// <summary>
        /// Raycasts from the main camera through the gesture's screen point, hitting only
        /// chessboard-cell colliders. On a miss it returns null and a zero hit point.
        /// </summary>
        private Transform PickCellSnapToDragGesture(DragGesture gesture, out Vector3 hitPoint)
		{
			Ray ray = Camera.main.ScreenPointToRay(gesture.Position);
			RaycastHit rayHit;
			if (Physics.Raycast(ray, out rayHit, float.PositiveInfinity, LayerUtils.LayerMaskChessBoardCell)) {
				hitPoint = rayHit.point;
				return rayHit.transform;
			}
			hitPoint = Vector3.zero;
			return null;
		}
		/// <summary>
		/// Same camera raycast, but against the ship-shape-cell layer that the indicators are put
		/// on in Init.
		/// </summary>
		private Transform PickRotatePivotCell(LongPressGesture gesture)
		{
			Ray ray = Camera.main.ScreenPointToRay(gesture.Position);
			RaycastHit rayHit;
			if (Physics.Raycast(ray, out rayHit, float.PositiveInfinity, LayerUtils.LayerMaskShipShapeCell)) {
				return rayHit.transform;
			}
			return null;
		}
		/// <summary>
		/// Before turning, only the anchor indicator's current cell is checked. It must map onto
		/// the board and must not be Filled; otherwise a localized red hint is shown and nothing
		/// turns. The full footprint is validated after the turn.
		/// </summary>
		public void RotateShip() {
            foreach (ShipShapeCellIndicator worldIndicator in this.mCellIndicators) {
                if (mAnchorCellIndicator == worldIndicator) {
                    Vector3 localPos = mBelongedToChessboardTransform.InverseTransformPoint(worldIndicator.transform.position);
                    int col, row;
                    if (!mBelongedToChessboard.Pos2CellIndex (localPos, out col, out row)) {
                        Telnenex.SailCraft.UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (Telnenex.SailCraft.Localization.MyLocalization.GetString ("text_shipanchorsoverstepcell_des"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
                        return;
                    }

					ChessboardCell cell = mBelongedToChessboard.GetCell(col, row);
					ChessboardCellTakenStatus cellTakenStatus = cell.takenStatus;
					if (cellTakenStatus == ChessboardCellTakenStatus.Filled) {
						Telnenex.SailCraft.UICommon.UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap (Telnenex.SailCraft.Localization.MyLocalization.GetString ("text_shipanchorsoverstepcell_des"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3.0f, 1.0f, 300f);
						return;
					}
                }
            }

            // Skill effects are cleared first, because the cells they cover change with the
            // heading; the tween completion replays them.
            if (ShipMotionPivot != null) {
                //破坏passiveskill的效果
				ClearShipPassiveSkillEffects();

                if (this.ShipMotionPivot.parent != mBelongedToChessboardTransform) {
                    this.ShipMotionPivot.parent = mBelongedToChessboardTransform;
                }
                // The pivot goes to the anchor of mCurrentShipFormationItem, so after an invalid
                // drop the ship turns about where it now sits, not where it was last valid.
                this.ShipMotionPivot.localPosition = mBelongedToChessboard.GetCellLocalPosition(this.mCurrentShipFormationItem.anchorPoint.col, this.mCurrentShipFormationItem.anchorPoint.row);
                this.transform.parent = this.ShipMotionPivot;

                Vector3 deltaEuler = new Vector3(0, 90, 0);
                // The target angle is recorded before the tween. For example, a pivot at 90 gets a
                // target of 180, while the tween itself only adds 90 about the local Y axis over
                // 0.1 s.
                mShipRotatePivotDstLocalEulerAngles = ShipMotionPivot.localEulerAngles + deltaEuler;
                ShipMotionPivot.DOLocalRotate(deltaEuler, 0.1f, RotateMode.LocalAxisAdd).OnComplete(OnShipRotateTweenComplete);//把航向角加90度
            }
        }
        /// <summary>
        /// Snaps the pivot to the recorded angle to remove leftover tween error, then moves the
        /// ship back under the board with its world pose kept. The result is validated the same way
        /// EndDrag validates a drop.
        /// </summary>
        private void OnShipRotateTweenComplete() {
            ShipMotionPivot.localEulerAngles = mShipRotatePivotDstLocalEulerAngles;

            this.transform.parent = mBelongedToChessboardTransform;

            if (CanShipChangeToThisFormation()) {
                UpdateShipFormation();
                RefreshAllCellIndicatorsStatusDisplay();
                shipPositionisLegal = true;
            }
            else {
                SaveCurrentShipFormation();
                SetAllCellIndicatorsInvalid();
                shipPositionisLegal = false;
            }
        }

        /// <summary>
        /// Colours each indicator from the cell under it. Filled is red, Idle is green, Taken by
        /// this ship is green, Taken by another object is red, and an indicator off the board is
        /// red.
        /// </summary>
        public void RefreshAllCellIndicatorsStatusDisplay() {
            foreach (ShipShapeCellIndicator indicatorClone in mCellIndicators) {
                Vector3 localPos = mBelongedToChessboardTransform.InverseTransformPoint(indicatorClone.transform.position);
				int col;
				int row;
				if (mBelongedToChessboard.Pos2CellIndex(localPos, out col, out row)) {
					ChessboardCell cell = mBelongedToChessboard.GetCell(col, row);
					ChessboardCellTakenStatus cellTakenStatus = cell.takenStatus;
					switch (cellTakenStatus) {
					case ChessboardCellTakenStatus.Filled:
						indicatorClone.GetComponent<Renderer>().sharedMaterial = mRedMaterial;
						break;
					case ChessboardCellTakenStatus.Idle:
						indicatorClone.GetComponent<Renderer>().sharedMaterial = mGreenMaterial;
						break;
					case ChessboardCellTakenStatus.Taken:
						if (cell.takenBy == mShipView.ShipGameObject) {
							indicatorClone.GetComponent<Renderer>().sharedMaterial = mGreenMaterial;
						} else {
							indicatorClone.GetComponent<Renderer>().sharedMaterial = mRedMaterial;
						}
						break;
					default:
						break;
					}
				} else {
					// Here material is used instead of sharedMaterial, so Unity gives this
					// renderer its own copy of the red material.
					indicatorClone.GetComponent<Renderer>().material = mRedMaterial;
				}
			}
		}

		/// <summary>
		/// The ship is moved back under the board before validation, so the indicators' world
		/// positions map to final cells.
		/// </summary>
		private void EndDrag() {
			mLastFingerSnapCellColIndex = -1;
			mLastFingerSnapCellRowIndex = -1;

			this.transform.parent = mBelongedToChessboardTransform;
			mStartToDrag = false;
			// A valid drop commits the layout and claims the cells. An invalid drop only records
			// the layout as current and leaves cell ownership as it was.
			if (CanShipChangeToThisFormation ()) {
				UpdateShipFormation ();
				shipPositionisLegal = true;
				RefreshAllCellIndicatorsStatusDisplay ();
			} else {
                SaveCurrentShipFormation ();
				shipPositionisLegal = false;
				SetAllCellIndicatorsInvalid ();
				// The layout is already known to be invalid, so the preview clears the skill
				// effects and plays none.
				PreviewPassiveSkillEffect (((BattleShipModel)mShipView.ShipModel).Protype);
			}

            if (this.mLineUpMode == LineUpMode.UIFleet) {
                UIFleet.Instance.SetRotateButtonActive(true);
            }

            mState = ShipShapeEditState.Picked;
		}

		/// <summary>
		/// Rebuilds the formation from where the indicators now sit, on a deep clone of the
		/// committed item. It refreshes cell ownership, notifies listeners, then snaps the ship's
		/// transform to the anchor cell and heading and replays the skill effects.
		/// </summary>
		private void UpdateShipFormation() {
			ShipFormationItem newShipFormationItem = null;
			newShipFormationItem = mShipFormationItem.DeepClone();

            List<CellInChessBoardIndex> positionList = new List<CellInChessBoardIndex>();
            foreach(ShipShapeCellIndicator indicatorClone in mCellIndicators) {
                Vector3 localPos = mBelongedToChessboardTransform.InverseTransformPoint(indicatorClone.transform.position);
				int col;
				int row;
				// Indicators off the board are skipped. Callers run CanShipChangeToThisFormation
				// first, and it rejects any layout with such an indicator.
				if (mBelongedToChessboard.Pos2CellIndex(localPos, out col, out row)) {
					CellInChessBoardIndex cellInChessBoard = new CellInChessBoardIndex(col, row);
					positionList.Add(cellInChessBoard);

					if (mAnchorCellIndicator == indicatorClone) {
						newShipFormationItem.anchorPoint = new CellInChessBoardIndex(cellInChessBoard);
                    }
				}
			}

            // Positions are sorted so the stored list has a fixed order however the indicators
            // were iterated.
            positionList.Sort(CellInChessBoardIndex.DefaultComparer);

			newShipFormationItem.positionList.Clear();
			newShipFormationItem.positionList.AddRange(positionList);

			CellInChessBoardIndex leftBottomCellIndex;
			CellInChessBoardIndex rightTopCellIndex;
			GetShipBottomAndTopCellIndex(positionList, out leftBottomCellIndex, out rightTopCellIndex);

			newShipFormationItem.rectLeftBottom = leftBottomCellIndex;
			newShipFormationItem.rectRightTop = rightTopCellIndex;

			newShipFormationItem.shipHead = (int)newShipFormationItem.GetShipHead();

			// Both references are set to the new item; from here on mShipFormationItem is the
			// layout the cells and skill effects are computed from.
			mShipFormationItem = newShipFormationItem;
			mCurrentShipFormationItem = newShipFormationItem;

			// This must run before mLatestValidShipFormationItemInEditAction is replaced, because
			// it frees the cells listed in the old valid item.
			RefreshTakenByCellStatus();
			mLatestValidShipFormationItemInEditAction = mShipFormationItem;

            if (this.OnShipShapeChanged != null) {
                this.OnShipShapeChanged(newShipFormationItem);
            }

            Vector3 anchorLocalPos = mBelongedToChessboardTransform.InverseTransformPoint(this.mAnchorCellIndicator.transform.position);
            int anchorCol;
            int anchorRow;
            if (mBelongedToChessboard.Pos2CellIndex(anchorLocalPos, out anchorCol, out anchorRow)) {
                Vector3 anchorSnapLocalPosition = mBelongedToChessboard.GetCellLocalPosition(anchorCol, anchorRow);
                //为了保险起见 在最后，我们把ShipFormation棋盘实际位置和data中计算出来的position对齐
                this.transform.localPosition = anchorSnapLocalPosition;
                int shipHead = mShipFormationItem.shipHead;
                if (shipHead == (int)ShipHeadXDir.East) {
                    this.transform.localEulerAngles = ShipHeadToEastLocalEulerAngles;
                } else if (shipHead == (int)ShipHeadXDir.South) {
                    this.transform.localEulerAngles = ShipHeadToSouthLocalEulerAngles;
                } else if (shipHead == (int)ShipHeadXDir.West) {
                    this.transform.localEulerAngles = ShipHeadToWestLocalEulerAngles;
                } else {
                    this.transform.localEulerAngles = ShipHeadToNorthLocalEulerAngles;
                }
            }
            PlayShipPassiveSkillEffects(((BattleShipModel)this.mShipView.ShipModel).Protype);
		}

		/// <summary>
		/// Restores the last committed layout as current and snaps the transform back to it. The
		/// indicators follow as children. Cell ownership is not touched, because it still matches
		/// that committed layout.
		/// </summary>
		public void ResetToLatestValidShipFormation() {
			shipPositionisLegal = true;

			mCurrentShipFormationItem = mLatestValidShipFormationItemInEditAction;
			int row = mLatestValidShipFormationItemInEditAction.anchorPoint.row;
			int col = mLatestValidShipFormationItemInEditAction.anchorPoint.col;
			Vector3 snapLocalPosition = mBelongedToChessboard.GetCellLocalPosition(col, row);
			this.transform.localPosition = snapLocalPosition;

			this.transform.localRotation = Quaternion.identity;
			int shipHead = mLatestValidShipFormationItemInEditAction.shipHead;
			if (shipHead == (int)ShipHeadXDir.East) {
				this.transform.localEulerAngles = ShipHeadToEastLocalEulerAngles;
			} else if (shipHead == (int)ShipHeadXDir.South) {
				this.transform.localEulerAngles = ShipHeadToSouthLocalEulerAngles;
			} else if (shipHead == (int)ShipHeadXDir.West) {
				this.transform.localEulerAngles = ShipHeadToWestLocalEulerAngles;
			} else {
				this.transform.localEulerAngles = ShipHeadToNorthLocalEulerAngles;
			}


			PlayShipPassiveSkillEffects (((BattleShipModel)mShipView.ShipModel).Protype);
		}

		/// <summary>
		/// Rejects the layout on the first indicator that is off the board, stands on a Filled
		/// cell, or stands on a cell Taken by another GameObject. Idle cells and cells this ship
		/// already owns are allowed.
		/// </summary>
		private bool CanShipChangeToThisFormation() {
			bool can = true;
			foreach (ShipShapeCellIndicator indicatorClone in mCellIndicators) {
				Vector3 localPos = mBelongedToChessboardTransform.InverseTransformPoint(indicatorClone.transform.position);
				int col;
				int row;
				if (mBelongedToChessboard.Pos2CellIndex(localPos, out col, out row)) {
					ChessboardCell cell = mBelongedToChessboard.GetCell(col, row);
					ChessboardCellTakenStatus cellTakenStatus = cell.takenStatus;
					if (cellTakenStatus == ChessboardCellTakenStatus.Filled) {
						can = false;
						break;
					} else if (cellTakenStatus == ChessboardCellTakenStatus.Taken) {
						if (cell.takenBy != mShipView.ShipGameObject) {
							can = false;
							break;
						}
					}
				} else {
					can = false;
					break;
				}
			}
			return can;
		}


		/// <summary>
		/// Draws the pivot in yellow and the anchor indicator in red. Reading ShipMotionPivot
		/// creates the pivot object if it does not exist yet.
		/// </summary>
		public void OnDrawGizmosSelected() {
			if (ShipMotionPivot != null) {
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(ShipMotionPivot.position, .5f);
			}
			if (mAnchorCellIndicator != null) {
				Gizmos.color = ColorUtils.red;
				Gizmos.DrawSphere(mAnchorCellIndicator.transform.position, .5f);
			}
		}


		/// <summary>
		/// 出生的时候表现passive技能
		/// </summary>
		/// <param name="protype">Protype.</param>
		private void PlayShipPassiveSkillEffects(BattleShipProtype protype) {
            // Clears the old effects, then plays both of the prototype's skills against the
            // committed layout in mShipFormationItem.
            ClearShipPassiveSkillEffects();

            int skill1_index = protype.Nskill1;
            PlayPassiveSkillEffect(skill1_index, mShipFormationItem);

            int skill2_index = protype.Nskill2;
            PlayPassiveSkillEffect(skill2_index, mShipFormationItem);
        }

        /// <summary>
        /// Only an id above zero that resolves to a passive skill with the eMarking trigger is
        /// shown. The buff effect goes on the anchor cell and the field effect on each cell chosen
        /// by FilterCellsToPlayFieldEffecs.
        /// </summary>
        private void PlayPassiveSkillEffect(int passiveSkillId, ShipFormationItem shipFormationItem) {
            if (passiveSkillId <= 0) {
                return;
            }

            SkillProtype proto = DataBase.Instance.GetSkillProtype(passiveSkillId);
            if (proto == null) {
                return;
            }

            if (!proto.IsPassiveSkill) {//不是被动技能
                return;
            }
            if (Skill.GetSkillTriggerType(passiveSkillId) != ESkillTriggerType.eMarking) {
                return;
            }

            SkillEffectInfo skillEffectInfo = DataBase.Instance.GetSkillEffect(passiveSkillId);
            if (skillEffectInfo != null) {

                CellInChessBoardIndex anchorPointCellIndex = shipFormationItem.anchorPoint;
                PlayEffectsAtCellIndex(skillEffectInfo.buffFX,  anchorPointCellIndex.col, anchorPointCellIndex.row);

                SkillFXInfo fieldFXInfo = skillEffectInfo.fieldFX;
                if (fieldFXInfo != null) {
                    List<CellInChessBoardIndex> cellsList = FilterCellsToPlayFieldEffecs(proto, shipFormationItem);
                    if (cellsList != null) {
                        foreach (CellInChessBoardIndex cellIndex in cellsList) {
                            PlayEffectsAtCellIndex(fieldFXInfo,  cellIndex.col, cellIndex.row);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Starts with the left-bottom corner at the board's last column and row and the right-top
        /// corner at (0,0), then tightens both. For example, positions (2,1), (2,2) and (3,2) give
        /// (2,1) and (3,2). An empty list returns those starting values unchanged.
        /// </summary>
        private void GetShipBottomAndTopCellIndex(List<CellInChessBoardIndex> positionList, out CellInChessBoardIndex leftBottomCellIndex, out CellInChessBoardIndex rightTopCellIndex) {
            leftBottomCellIndex = new CellInChessBoardIndex(mBelongedToChessboard.Cols - 1, mBelongedToChessboard.Rows - 1);
            rightTopCellIndex = new CellInChessBoardIndex(0, 0);

            foreach (CellInChessBoardIndex cellItem in positionList) {
                if (cellItem.col <= leftBottomCellIndex.col) {
                    leftBottomCellIndex.col = cellItem.col;
                }
                if (cellItem.row <= leftBottomCellIndex.row) {
                    leftBottomCellIndex.row = cellItem.row;
                }
                if (cellItem.col >= rightTopCellIndex.col) {
                    rightTopCellIndex.col = cellItem.col;
                }
                if (cellItem.row >= rightTopCellIndex.row) {
                    rightTopCellIndex.row = cellItem.row;
                }
            }
        }

		/// <summary>
		/// Builds the same layout UpdateShipFormation would build, but only to place skill effects.
		/// It stores nothing and leaves cell ownership unchanged, so a drag can preview effects
		/// before the drop.
		/// </summary>
		private void PreviewPassiveSkillEffect(BattleShipProtype protype) {

			if(!CanShipChangeToThisFormation())//如果预览的舰船摆放位置超出棋盘边界
            {
				ClearShipPassiveSkillEffects ();//预览的时候清除被动技能效果
				return;
			}

			//先构建一个新的shipFormation
			ShipFormationItem newShipFormationItem = null;
			newShipFormationItem = mShipFormationItem.DeepClone();

			List<CellInChessBoardIndex> positionList = new List<CellInChessBoardIndex>();
			foreach(ShipShapeCellIndicator indicatorClone in mCellIndicators) {
				Vector3 localPos = mBelongedToChessboardTransform.InverseTransformPoint(indicatorClone.transform.position);
				int col;
				int row;
				if (mBelongedToChessboard.Pos2CellIndex(localPos, out col, out row)) {
					CellInChessBoardIndex cellInChessBoard = new CellInChessBoardIndex(col, row);
					positionList.Add(cellInChessBoard);
					
					if (mAnchorCellIndicator == indicatorClone) {
						newShipFormationItem.anchorPoint = new CellInChessBoardIndex(cellInChessBoard);
					}
				}
			}

			positionList.Sort(CellInChessBoardIndex.DefaultComparer);
			
			newShipFormationItem.positionList.Clear();
			newShipFormationItem.positionList.AddRange(positionList);

			CellInChessBoardIndex leftBottomCellIndex;
			CellInChessBoardIndex rightTopCellIndex;
			GetShipBottomAndTopCellIndex(positionList, out leftBottomCellIndex, out rightTopCellIndex);

			newShipFormationItem.rectLeftBottom = leftBottomCellIndex;
			newShipFormationItem.rectRightTop = rightTopCellIndex;

			// shipHead is recomputed so heading-dependent effects preview for the orientation the
			// ship has now.
			newShipFormationItem.shipHead = (int)newShipFormationItem.GetShipHead();

			ClearShipPassiveSkillEffects ();

			int skill1_index = protype.Nskill1;
			PlayPassiveSkillEffect(skill1_index, newShipFormationItem);
			
			int skill2_index = protype.Nskill2;
			PlayPassiveSkillEffect(skill2_index, newShipFormationItem);
		}
        /// <summary>
        /// Parses _section_class1 into a table and picks one area shape: a torpedo-fence column on
        /// the board's last column, a square grown around every occupied cell, or a width × height
        /// rectangle from the left-bottom corner. Filled cells are left out, and a set drops
        /// duplicates. It returns null when the section is empty, cannot be parsed, or matches none
        /// of the shapes.
        /// </summary>
        private List<CellInChessBoardIndex> FilterCellsToPlayFieldEffecs(SkillProtype skillProtype, ShipFormationItem shipFormationItem) {
            if (string.IsNullOrEmpty(skillProtype._section_class1)) {
                return null;//如果高度被定义为空 就不播放field的effect了
            }

            Hashtable ht = Utils.Utils.ConvertStringToHashtable(skillProtype._section_class1);
            if (ht == null) {
                return null;//如果总的section_class1为空 也不播放field的effect了
            }
            HashSet<CellInChessBoardIndex> cellInChessBoardSet = new HashSet<CellInChessBoardIndex>();
            List<CellInChessBoardIndex> cellsList = new List<CellInChessBoardIndex>();
            if (Skill.IsTorpedoFence(skillProtype._id)) { //特殊的技能字段判断
                // The fence sits on the board's last column, at the anchor's row.
                int col = mBelongedToChessboard.Cols - 1;
                int row = shipFormationItem.anchorPoint.row;
                ChessboardCell e = mBelongedToChessboard.GetCell(col, row);
                if (e != null && e.takenStatus != ChessboardCellTakenStatus.Filled) {
                    CellInChessBoardIndex cell = e.cellInChessBoardIndex;
                    if (!cellInChessBoardSet.Contains(cell)) {
                        cellInChessBoardSet.Add(cell);
                        cellsList.Add(cell);
                    }
                    //中心延伸
                    int rectHeight = Utils.Utils.LoadInt(ht, "height", 1);
                    int dRow = 0;
                    if (rectHeight % 2 == 0) { //偶数 左右多一个
                        dRow = (rectHeight - 1) / 2; //还是递减处理

                        //左右多出来的那个
                        int dCol = col;
                        int dRow2 = row + rectHeight / 2;
                        ChessboardCell d = mBelongedToChessboard.GetCell(dCol, dRow2);
                        if (d != null && d.takenStatus != ChessboardCellTakenStatus.Filled) {
                            CellInChessBoardIndex cell2 = d.cellInChessBoardIndex;
                            if (!cellInChessBoardSet.Contains(cell2)) {
                                cellInChessBoardSet.Add(cell2);
                                cellsList.Add(cell2);
                            }
                        }
                    }
                    else { //奇数
                        dRow = (rectHeight - 1) / 2;
                    }
                    for (int i = 1; i <= dRow; i++) //左右找
                    {
                        int dCol = col;
                        int dRow2 = row + i;
                        ChessboardCell d = mBelongedToChessboard.GetCell(dCol, dRow2);
                        if (d != null && d.takenStatus != ChessboardCellTakenStatus.Filled) {
                            CellInChessBoardIndex cell1 = d.cellInChessBoardIndex;
                            if (!cellInChessBoardSet.Contains(cell1)) {
                                cellInChessBoardSet.Add(cell1);
                                cellsList.Add(cell1);
                            }
                        }

                        int dCol2 = col;
                        int dRow3 = row - i;
                        ChessboardCell d2 = mBelongedToChessboard.GetCell(dCol2, dRow3);
                        if (d2 != null && d2.takenStatus != ChessboardCellTakenStatus.Filled) {
                            CellInChessBoardIndex cell2 = d2.cellInChessBoardIndex;
                            if (!cellInChessBoardSet.Contains(cell2)) {
                                cellInChessBoardSet.Add(cell2);
                                cellsList.Add(cell2);
                            }
                        }
                    }
                }
            }
            else if (ht.ContainsKey("extension")) { //1后面空出1格
                // Each occupied cell grows into a (2e+1)-wide square. For example, e=1 around
                // (4,4) covers columns 3 to 5 and rows 3 to 5, up to 9 cells before Filled,
                // missing and already-seen cells are removed.
                int extension = Utils.Utils.LoadInt(ht, "extension");

                foreach (CellInChessBoardIndex c in shipFormationItem.positionList) {
                    List<CellInChessBoardIndex> extensionCellsList = FilterCellExtensionCells(c, extension, ref cellInChessBoardSet);
                    cellsList.AddRange(extensionCellsList);
                }
            }
            else if (ht.ContainsKey("width") || ht.ContainsKey("height")) {
                // Width and height default to 1 and extend right and up from rectLeftBottom. For
                // example, corner (2,1) with width 3 and height 2 covers columns 2 to 4 and rows 1
                // to 2. Cells for which GetCell returns null are skipped.
                int rectWidth = Utils.Utils.LoadInt(ht, "width", 1);
                int rectHeight = Utils.Utils.LoadInt(ht, "height", 1);
                CellInChessBoardIndex bl = shipFormationItem.rectLeftBottom;
                int minCol = bl.col;
                int minRow = bl.row;
                int maxCol = bl.col + rectWidth - 1; //rectLeftBottom不填充到方格
                int maxRow = bl.row + rectHeight - 1; //rectLeftBottom不填充到方格

                for (int col = minCol; col <= maxCol; col++) {
                    for (int row = minRow; row <= maxRow; row++) {
                        ChessboardCell d = mBelongedToChessboard.GetCell(col, row);
                        if (d != null) {
                            if (d.takenStatus != ChessboardCellTakenStatus.Filled) {
                                CellInChessBoardIndex cell = d.cellInChessBoardIndex;
                                if (!cellInChessBoardSet.Contains(cell)) {
                                    cellsList.Add(cell);
                                    cellInChessBoardSet.Add(cell);
                                }
                            }
                        }
                    }
                }
            }
            else {
                return null;
            }

            return cellsList;
        }
        /// <summary>
        /// The set is shared across all the calls for one skill, so a cell covered by two
        /// neighbouring squares is returned only once.
        /// </summary>
        private List<CellInChessBoardIndex> FilterCellExtensionCells(CellInChessBoardIndex cell, int extension, ref HashSet<CellInChessBoardIndex> extensionCellsSet) {
            List<CellInChessBoardIndex> extensionCellsList = new List<CellInChessBoardIndex>();

            int minCol = cell.col - extension;
            int minRow = cell.row - extension;
            int maxCol = cell.col + extension;
            int maxRow = cell.row + extension;

            for (int col = minCol; col <= maxCol; col++) {
                for (int row = minRow; row <= maxRow; row++) {
                    ChessboardCell d = mBelongedToChessboard.GetCell(col, row);
                    if (d != null) {
                        if (d.takenStatus != ChessboardCellTakenStatus.Filled) {
                            CellInChessBoardIndex extensionCell = d.cellInChessBoardIndex;
                            if (!extensionCellsSet.Contains(extensionCell)) {
                                extensionCellsList.Add(extensionCell);
                                extensionCellsSet.Add(extensionCell);
                            }
                        }
                    }
                }
            }

			return extensionCellsList;
			
		}
		/// <summary>
		/// Skips cells that are missing or Filled. Each spawned effect is reparented under this
		/// ship, so it moves with it, and is recorded in mSkillFXItems. That list is only created
		/// by ClearShipPassiveSkillEffects, which both play paths call first.
		/// </summary>
		private void PlayEffectsAtCellIndex(SkillFXInfo skillFX, int col, int row) {
            if (this.mBelongedToChessboard == null || skillFX == null) {
                AppLogger.Info("mBelongedToChessboard: {0}, skillFX: {1}", mBelongedToChessboard, skillFX);
                return;
            }

			ChessboardCell cell = mBelongedToChessboard.GetCell(col, row);
			if (cell != null && cell.takenStatus != ChessboardCellTakenStatus.Filled) {//被技能占用的占位器如果已经被舰船占了，就不要显示技能了
				if (skillFX.fxPrefabName != null && skillFX.fxPrefabName.Length > 0) {
                    Transform fxTransform = VO<FXSpawnPool>.It.SpawnFXToPoint(skillFX.fxPrefabName, cell.cellGO.transform, null);
					Utils.Utils.SetRenderQueue(fxTransform, 3010);
					if (fxTransform != null) {
						//夸AB边界 一定要以下相对方式挂 不然成parent 会被认为跨越AB 不销毁头节点
						fxTransform.parent = this.transform;

						//保存 便于移除
						mSkillFXItems.Add(fxTransform);

						if (skillFX.castTarget == SkillFXCastTarget.CellEdgeForward) {
                            PlaceFXToCellEdgeForward(fxTransform, cell);
						}
					}
				}
			}
		}

        /// <summary>
        /// Moves the effect half a unit along +x in the cell's parent space, then faces it along
        /// the direction from the cell centre to that point and adds a further 90 degree yaw.
        /// </summary>
        public void PlaceFXToCellEdgeForward(Transform fxTransform, ChessboardCell cell) {
            if (fxTransform == null || cell == null) {
                return;
            }
            Transform cellTransform = cell.cellGO.transform;

            Transform chessboardTransform = cellTransform.parent;
            Vector3 pos = cellTransform.localPosition;
            pos = new Vector3(pos.x + 0.5f, pos.y, pos.z); //先移动到边缘
            Vector3 dst = chessboardTransform.TransformPoint(pos);
            fxTransform.position = dst;

            Vector3 fxDirForward = dst - cellTransform.position;

            fxTransform.rotation = Quaternion.LookRotation(fxDirForward) * Quaternion.Euler(0, 90, 0); //默认旋转90度
        }

		/// <summary>
		/// After this, the methods that read the board or the committed formation cannot be used
		/// until Init runs again.
		/// </summary>
		public void DetachFromChessboard() {
			mBelongedToChessboard = null;
			mBelongedToChessboardTransform = null;
			mShipFormationItem = null;
		}

		//有可能技能是根据棋盘状态变化的 所以 每次调整形状了之后都清除所有技能影响数据
		private void DespawnSkillFX() {
			// Unlike ClearShipPassiveSkillEffects, this leaves a list that was never created as
			// null.
			if (mSkillFXItems != null) {
				foreach (Transform fxTransform in mSkillFXItems) {
					VO<FXSpawnPool>.It.DespawnFX(fxTransform);
				}
				mSkillFXItems.Clear();
			}
		}

		/// <summary>
		/// Creates the list on first use; otherwise despawns every recorded effect and empties the
		/// list. It must run before PlayEffectsAtCellIndex, which adds to the list.
		/// </summary>
		public void ClearShipPassiveSkillEffects()
        {
			if (mSkillFXItems == null) {
				mSkillFXItems = new List<Transform>();
			} else {
				foreach (Transform fxTransform in mSkillFXItems) {
					VO<FXSpawnPool>.It.DespawnFX(fxTransform);
				}
				mSkillFXItems.Clear();
			}
		}

        /// <summary>
        /// Resets the edit state and shows all indicators in blue.
        /// </summary>
        public void SetShipIdleStatus() {
            this.mState = ShipShapeEditState.None; 
            this.SetAllCellIndicatorsBlueMaterial();
        }



		public ShipShapeEditState GetShipShapeEditState()
		{
			return mState;
		}

		public void SetShipShapeEditState(ShipShapeEditState shipShapeEditState) {
			this.mState = shipShapeEditState;
		}

		//把之前选过的cell,和当前选的cell都刷新下Taken
		private void RefreshTakenByCellStatus() {
			// The old cells are freed before the new ones are claimed. Cells that both layouts
			// share therefore end up Taken by this ship instead of being freed after they were
			// claimed.
			foreach (CellInChessBoardIndex index in mLatestValidShipFormationItemInEditAction.positionList) {
				ChessboardCell cell = mBelongedToChessboard.GetCell (index.col, index.row);
				cell.takenStatus = ChessboardCellTakenStatus.Idle;
				cell.takenBy = null;
			}

			foreach (CellInChessBoardIndex index in mShipFormationItem.positionList) {
				ChessboardCell cell = mBelongedToChessboard.GetCell (index.col, index.row);
				cell.takenStatus = ChessboardCellTakenStatus.Taken;
				cell.takenBy = mShipView.ShipGameObject;
			}
		}

        /// <summary>
        /// Records the indicators' current layout as mCurrentShipFormationItem only. The committed
        /// item, cell ownership and skill effects are left alone, and shipHead is not recomputed,
        /// so it keeps the value cloned from mShipFormationItem.
        /// </summary>
        private void SaveCurrentShipFormation() {
            ShipFormationItem newShipFormationItem = null;
            newShipFormationItem = mShipFormationItem.DeepClone();
            
            List<CellInChessBoardIndex> positionList = new List<CellInChessBoardIndex>();
            foreach (ShipShapeCellIndicator indicatorClone in this.mCellIndicators) {
                Vector3 localPos = mBelongedToChessboardTransform.InverseTransformPoint(indicatorClone.transform.position);
                int col;
                int row;
                if (mBelongedToChessboard.Pos2CellIndex(localPos, out col, out row)) {
                    CellInChessBoardIndex cellInChessBoard = new CellInChessBoardIndex(col, row);
                    positionList.Add(cellInChessBoard);
                    
                    if (mAnchorCellIndicator == indicatorClone) {
                        newShipFormationItem.anchorPoint = new CellInChessBoardIndex(cellInChessBoard);
                    }
                }
            }
            
            positionList.Sort(CellInChessBoardIndex.DefaultComparer);
            
            newShipFormationItem.positionList.Clear();
            newShipFormationItem.positionList.AddRange(positionList);
            
            CellInChessBoardIndex leftBottomCellIndex;
            CellInChessBoardIndex rightTopCellIndex;
            GetShipBottomAndTopCellIndex(positionList, out leftBottomCellIndex, out rightTopCellIndex);
            
            newShipFormationItem.rectLeftBottom = leftBottomCellIndex;
            newShipFormationItem.rectRightTop = rightTopCellIndex;
            
            mCurrentShipFormationItem = newShipFormationItem;
        }


        /// <summary>
        /// Unregistering from UIFleet must come before DetachFromChessboard, because the check
        /// compares mBelongedToChessboard, which the detach nulls. After cleanup the component is
        /// disabled, so its gesture handlers return early.
        /// </summary>
        public void Reset() {
            this.OnShipShapeChanged = null;
            if (this.mBelongedToChessboard != null && UIFleet.Instance != null && UIFleet.Instance.Chessboard == this.mBelongedToChessboard) {
                UIFleet.Instance.RemoveShipShapeCellControl(this);
            }

            DespawnAllCellIndicators();
            DespawnSkillFX();
            DetachFromChessboard();

            if (this.enabled) {
                this.enabled = false;
            }
        }

        private void OnDestory() {
            Resources.UnloadUnusedAssets();
        }


    }
}
