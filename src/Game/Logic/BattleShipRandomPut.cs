/*
 * Builds a random placement of a formation's ships on its grid. CalculateNewBattleFormation stores
 * the source formation in the shared instance and runs PutBattleShips, which copies the source
 * with an empty ship list. Then, for each source ship in list order, it gathers every position and
 * orientation that fits the grid, overlaps no ship placed so far and covers no filler, and chooses
 * one at random. When some ship has nowhere to go, the attempt is restarted, and once retries run
 * out the result is a copy of the source formation.
 */
using System;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Game.Logic
{
	public class BattleShipRandomPut
	{

		static BattleShipRandomPut Instance;
		private BattleFormation _originBattleFormation;
		private BattleFormation _newBattleFormation;
		public BattleShipRandomPut ()
		{

		}

		public static BattleShipRandomPut GetInstance ()
		{
			if (Instance == null) {
				Instance = new BattleShipRandomPut ();
			}
			return Instance;
		}

		/// <summary>
		/// With the default of 5 there are up to six attempts: the first plus five retries. The
		/// returned object is the one held in the instance field, and it is replaced on the next
		/// call.
		/// </summary>
		public BattleFormation CalculateNewBattleFormation (BattleFormation originBattleFormation, int maxRandomTime = 5)
		{
			_originBattleFormation = originBattleFormation;
			PutBattleShips (maxRandomTime);
			return _newBattleFormation;
		}

		private void InitNewBattleFormation ()
		{
			_newBattleFormation = new BattleFormation (_originBattleFormation);
			_newBattleFormation.ShipFormationList = new List<Ships.ShipFormationItem> ();
		}



		/// <summary>
		/// Tries every left-bottom cell (col i, row j) with the shape both unrotated and rotated.
		/// Overlap is tested against the bounding rectangles of ships already placed. Then the
		/// cloned item is rebuilt at that rectangle and its own cells are checked, so a square
		/// shape can yield the same rectangle twice, once per orientation.
		/// </summary>
		private List<Ships.ShipFormationItem> FindAvailableLocations (Ships.ShipFormationItem shipFormationItem)
		{
			var toBePutRectangleItemList = new List<Ships.ShipFormationItem> ();

			UnityEngine.Vector2 toBePutRectangle = new UnityEngine.Vector2 (shipFormationItem.ShipShape.column, shipFormationItem.ShipShape.row);

			for (int i = 0; i < _originBattleFormation.Cols; i++) {
				for (int j = 0; j < _originBattleFormation.Rows; j++) {
					for (int seq = 0; seq < 2; seq++) {				
						UnityEngine.Vector2 rect = RotateRectangle (toBePutRectangle, seq);					
						UnityEngine.Vector2 leftBottom = new UnityEngine.Vector2 (i, j);
						// Rectangle bounds are inclusive: a shape 3 columns wide and 2 rows tall
						// at (1,0) covers columns 1 to 3 and rows 0 to 1.
						UnityEngine.Vector2 rightTop = new UnityEngine.Vector2 (i + rect.x - 1, j + rect.y - 1);
						if (rightTop.x < _originBattleFormation.Cols && rightTop.y < _originBattleFormation.Rows) {
						
							bool isShipCanPut = true;

							for (int k = 0; k < _newBattleFormation.ShipFormationList.Count; k++) {
								UnityEngine.Vector2 originLeftBottom = new UnityEngine.Vector2 (_newBattleFormation.ShipFormationList [k].rectLeftBottom.col, _newBattleFormation.ShipFormationList [k].rectLeftBottom.row);	
								UnityEngine.Vector2 originRightTop = new UnityEngine.Vector2 (_newBattleFormation.ShipFormationList [k].rectRightTop.col, _newBattleFormation.ShipFormationList [k].rectRightTop.row);	
		
								if (RectangleIntersect (originLeftBottom, originRightTop, leftBottom, rightTop)) {
									isShipCanPut = false;
									break;
								}
							}

							if (isShipCanPut) {
								Ships.ShipFormationItem item = shipFormationItem.DeepClone ();
								item.CalculateInfoByRect (leftBottom, rightTop);

								if (CheckIsShipFormationItemLegal (item)) {
									toBePutRectangleItemList.Add (item);
								}
							}
						}
					}
				}
			}
			return toBePutRectangleItemList;
		}


		/// <summary>
		/// Rejects an item when any of its cells lies outside the grid or on a filler cell.
		/// </summary>
		private bool CheckIsShipFormationItemLegal(Game.Ships.ShipFormationItem item){
			for (int k = 0; k < item.positionList.Count; k++) {
				if (item.positionList [k].col < 0 || item.positionList[k].col >= _newBattleFormation.Cols
					|| item.positionList [k].row < 0 || item.positionList[k].row >= _newBattleFormation.Rows) {
					return false;
				}

				//检查filler位置是否合法
				for (int j = 0; j < _newBattleFormation.FillerList.Count; j++) {
					if (_newBattleFormation.FillerList [j].col == item.positionList [k].col && _newBattleFormation.FillerList [j].row == item.positionList [k].row) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Each pass starts from a fresh copy with no ships. When a ship cannot be placed, the copy
		/// is reset to the source layout and the loop breaks out, and the outer loop repeats only
		/// while retries remain. An empty source list ends with no ships placed.
		/// </summary>
		private void PutBattleShips (int maxRandomTime)
		{
			bool isPutShipLegal = true;
			int number = 0;
			while (isPutShipLegal) {
				InitNewBattleFormation ();

				if (_originBattleFormation.ShipFormationList.Count > 0) {
					for (int j = 0; j < _originBattleFormation.ShipFormationList.Count; j++) {					
						List<Ships.ShipFormationItem> toBeChoosenShipFormationItemList = FindAvailableLocations (_originBattleFormation.ShipFormationList [j]);
						if (toBeChoosenShipFormationItemList.Count > 0) {
							int random = UnityEngine.Random.Range (0, toBeChoosenShipFormationItemList.Count);
							Ships.ShipFormationItem choosenItem = toBeChoosenShipFormationItemList [random];
							_newBattleFormation.ShipFormationList.Add (choosenItem);
							isPutShipLegal = false;
						} else {
							LoggerSingleton<AppLogger>.Warn ("PutShipsWarning!Put Ship Ilegal You Are Very Lucky!", new object[0]);
							_newBattleFormation.DumpFrom (_originBattleFormation);
							if (number < maxRandomTime) {
								number++;
								isPutShipLegal = true;
							} else {
								isPutShipLegal = false;
							}
							break;
						}					
					}
				} else {
					LoggerSingleton<AppLogger>.Warn ("PutShipsWarning!OriginBattleFormation is no shipformation", new object[0]);
					isPutShipLegal = false;
				}
			}

		}

		/// <summary>
		/// Swaps width and height once per step, so nr 0 keeps the shape and nr 1 turns it a
		/// quarter.
		/// </summary>
		private UnityEngine.Vector2 RotateRectangle (UnityEngine.Vector2 rect, int nr)
		{
			UnityEngine.Vector2 value = new UnityEngine.Vector2 (rect.x, rect.y);
			for (int i = 0; i < nr; i++) {
				value = new UnityEngine.Vector2 (value.y, value.x);
			}
			return value;

		}

		/// <summary>
		/// Overlap test for inclusive cell rectangles, comparing the doubled centre distance with
		/// the summed spans. Columns 0-1 against 2-3 give |0+1-2-3| = 4 against 1+1 = 2, so no
		/// overlap. Against 1-2 they give 2 &lt;= 2, so they overlap, while merely adjacent
		/// rectangles do not.
		/// </summary>
		private bool RectangleIntersect (UnityEngine.Vector2 originLeftBottom, UnityEngine.Vector2 originRightTop, UnityEngine.Vector2 leftBottom, UnityEngine.Vector2 rightTop)
		{		
			int rect1Midx = (int)UnityEngine.Mathf.Abs (originLeftBottom.x + originRightTop.x - leftBottom.x - rightTop.x);
			int rect1Midy = (int)UnityEngine.Mathf.Abs (originLeftBottom.y + originRightTop.y - leftBottom.y - rightTop.y);
			int width = (int)UnityEngine.Mathf.Abs (originLeftBottom.x - originRightTop.x) + (int)UnityEngine.Mathf.Abs (leftBottom.x - rightTop.x);
			int height = (int)UnityEngine.Mathf.Abs (originLeftBottom.y - originRightTop.y) + (int)UnityEngine.Mathf.Abs (leftBottom.y - rightTop.y);

			if (rect1Midx <= width && rect1Midy <= height) {
				return true;
			}

			return false;
		}
	}
}
