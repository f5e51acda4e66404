/*
 * Models a player's battle lineup: grid size, fleet area, blocked filler cells and one placement
 * item per ship, plus fleet totals of Hp, Lucky and ship count. Parse reads the server hashtable.
 * When no ships are sent, it builds a lineup from the player's fleet instead. It sorts ships by
 * descending Hp and hands everything to the main constructor, which computes the totals.
 * ToHashtable writes the same key layout back, and DumpFrom and the copy constructor give a copy
 * whose lists and ship items are separate from the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Db;

namespace Telnenex.SailCraft.Game.Logic
{
	public class BattleFormation
	{		
		public enum EnumShipHead
		{
			HeadSouth = 1,

			HeadWest = 2,

			HeadNorth = 3,

			HeadEast = 4,		
		}

		/// <summary>
		/// Orders items by descending prototype Hp. Returning 1 when x has less Hp puts x after y,
		/// so with Hp 50 and 80 the 80 item sorts first; equal Hp gives 0.
		/// </summary>
		public class BattleShipFormationItemHpReverseComparer : Comparer<ShipFormationItem>
		{
			#region Comparer implementation
			public override int Compare (ShipFormationItem x, ShipFormationItem y)
			{
				BattleShipProtype bp1 = x.BattleShipProtype;
				BattleShipProtype bp2 = y.BattleShipProtype;

				if (bp1.Hp < bp2.Hp) {
					return 1;
				} else if (bp1.Hp > bp2.Hp) {
					return -1;
				}

				return 0;
			}


			#endregion

		}

		public BattleFormation ()
		{

		}

		public BattleFormation (BattleFormation battleFormation)
		{
			DumpFrom (battleFormation);
		}

		/// <summary>
		/// Totals are computed once here from the given ship list, and a null list gives zero Hp,
		/// Lucky and count. Later changes through AddShipToFormation, UpdateShipFormationItem or
		/// the list setter do not recompute them.
		/// </summary>
		public BattleFormation (
			PlayerModel playerModel,
			string id,
			int cols,
			int rows,
			List<CellInChessBoardIndex> fillerList,
			List<ShipFormationItem> shipFormationList,
			int fleetarea = 0)
		{
			mPlayer = playerModel;
			mId = id;
			mCols = cols;
			mRows = rows;
			mFleetArea = fleetarea;
			mFillerList = fillerList;
			mShipFormationList = shipFormationList;


			int fleetHp = 0;
			int fleetLuckyValue = 0;
			if (mShipFormationList != null) {
				for (int i = 0; i < mShipFormationList.Count; i++) {
					ShipFormationItem shipformationItem = mShipFormationList [i];
					fleetHp += shipformationItem.BattleShipProtype.Hp;
					fleetLuckyValue += shipformationItem.BattleShipProtype.Lucky;
				}
			}

			mFleetLuckyValue = fleetLuckyValue;
			mFleetHP = fleetHp;
			mFleetBattleShipCount = mShipFormationList != null ? mShipFormationList.Count : 0;
		}

		/// <summary>
		/// Shared comparer instance that Parse uses to sort ship lists.
		/// </summary>
		public static BattleShipFormationItemHpReverseComparer BattleShipHpReverseComparer = new BattleShipFormationItemHpReverseComparer ();

		private PlayerModel mPlayer;

		public int FleetBattleShipCount {
			get {
				return mFleetBattleShipCount;
			}
		}

		public int FleetLuckyValue {
			get {
				return mFleetLuckyValue;
			}
		}


		public PlayerModel Owner {
			get {
				return mPlayer;
			}
		}

		private string mId;

		public string Id {
			get {
				return mId;
			}
		}

		private int mFleetHP;

		public int FleetHP {
			get {
				return mFleetHP;
			}
		}

		private int mRows;

		public int Rows {
			get { return mRows; }
			set { mRows = value; }
		}

		private int mCols;

		public int Cols {
			get { return mCols; }
			set { mCols = value; }
		}

		private int mFleetArea;

		public int FleetArea {
			get {
				return mFleetArea;
			}
		}

		private int mFleetLuckyValue;

		private int mFleetBattleShipCount;

		private List<CellInChessBoardIndex> mFillerList;

		public List<CellInChessBoardIndex> FillerList {
			get { return mFillerList; }
			set { mFillerList = value; }
		}

		private List<ShipFormationItem> mShipFormationList;

		public List<ShipFormationItem> ShipFormationList {
			get { return mShipFormationList; }
			set { mShipFormationList = value; }
		}

		/// <summary>
		/// Scalar fields and totals are copied as stored, not recomputed. Fillers are rebuilt
		/// through the cell copy constructor and ships through DeepClone, so this object shares no
		/// list with the source, while the owning PlayerModel reference is shared. A null ship list
		/// in the source leaves an empty list here.
		/// </summary>
		public void DumpFrom (BattleFormation battleFormation)
		{	
			mPlayer = battleFormation.mPlayer;
			mId = battleFormation.mId;
			mCols = battleFormation.mCols;
			mRows = battleFormation.mRows;
			mFleetArea = battleFormation.mFleetArea;
			mFleetHP = battleFormation.mFleetHP;
			mFleetLuckyValue = battleFormation.mFleetLuckyValue;
			mFleetBattleShipCount = battleFormation.mFleetBattleShipCount;

			mFillerList = new List<CellInChessBoardIndex> ();
			mShipFormationList = new List<ShipFormationItem> ();

			foreach (CellInChessBoardIndex cell in battleFormation.FillerList) {
				CellInChessBoardIndex cl = new CellInChessBoardIndex (cell);
				mFillerList.Add (cl);
			}
		
			if (battleFormation.ShipFormationList != null) {
				foreach (ShipFormationItem shipformationItem in battleFormation.ShipFormationList) {
					ShipFormationItem sitem = shipformationItem.DeepClone ();
					mShipFormationList.Add (sitem);
				}
			}
		}

		/// <summary>
		/// Returns null when either argument is null. A payload with no lineup_id is read as the
		/// lineup data itself, so both the wrapped form (lineup_id plus lineup_data) and a bare
		/// lineup are accepted.
		/// </summary>
		public static BattleFormation Parse (PlayerModel playerModel, Hashtable lineupHashtable)
		{
			if (playerModel == null || lineupHashtable == null) {
				return null;
			}

			string id = Utils.Utils.LoadString (lineupHashtable, "lineup_id"); 
			Hashtable lineupData = Utils.Utils.LoadHashtable (lineupHashtable, "lineup_data");
			if (string.IsNullOrEmpty (id)) {
				lineupData = lineupHashtable;
			}

			int rows = 0;
			int cols = 0;
			int fleetarea = 0;

			Hashtable gridsHashtable = Utils.Utils.LoadHashtable (lineupData, "grids");
			rows = Utils.Utils.LoadInt (gridsHashtable, "rows");
			cols = Utils.Utils.LoadInt (gridsHashtable, "cols");
			fleetarea = Utils.Utils.LoadInt (gridsHashtable, "fleetarea");

			List<CellInChessBoardIndex> fillerList = LoadFillerList (lineupData);
			List<ShipFormationItem> shipFormationList = LoadShipFormationList (playerModel, lineupData);

			// Sorting before construction makes the stored list run from highest to lowest Hp.
			// This is also the order in which BattleShipRandomPut works through the list.
			shipFormationList.Sort (BattleShipHpReverseComparer);
			BattleFormation battleFormation = new BattleFormation (
				                                  playerModel,
				                                  id,
				                                  cols,
				                                  rows,
				                                  fillerList,
				                                  shipFormationList,
				                                  fleetarea);


			return battleFormation;
		}

		/// <summary>
		/// Returns an empty list when there is no fillers key or its value is not an ArrayList.
		/// Cells whose Parse returns null are dropped.
		/// </summary>
		protected static List<CellInChessBoardIndex> LoadFillerList (Hashtable hashtable)
		{
			List<CellInChessBoardIndex> fillerList = new List<CellInChessBoardIndex> ();

			if (hashtable.Contains ("fillers")) {
				ArrayList fillers = hashtable ["fillers"] as ArrayList;
				if (fillers != null) {
					foreach (Hashtable item in fillers) {
						CellInChessBoardIndex cell = CellInChessBoardIndex.Parse (item);
						if (cell != null) {
							fillerList.Add (cell);
						}
					}
				}
			}

			return fillerList;
		}

		/// <summary>
		/// With a ships array, each item is parsed and null results are dropped. Without one, each
		/// ship in the player's fleet gets a locally built item marked beFakedByLocal.
		/// </summary>
		protected static List<ShipFormationItem> LoadShipFormationList (PlayerModel playerModel, Hashtable lineupHashtable)
		{
			List<ShipFormationItem> shipFormationList = new List<ShipFormationItem> ();
			ArrayList ships = Utils.Utils.LoadArrayList (lineupHashtable, "ships");

			//if server not return plane info, shipFormationList created at local 
			if (ships != null) {
				foreach (Hashtable shipHashtable in ships) {
					ShipFormationItem item = ShipFormationItem.Parse (shipHashtable);
					if (item != null) {
						shipFormationList.Add (item);
					}
				}
			} else {
				foreach (BattleShipModel battleShipModel in playerModel.FleetModel.BattleShipModelList) {
					ShipFormationItem form = new ShipFormationItem ();
					form.beFakedByLocal = true;
					form.shipId = battleShipModel.Id;
					form.shipProtypeId = battleShipModel.ProtypeId;
					// Value 3 is the same number as EnumShipHead.HeadNorth.
					form.shipHead = 3;
					ShipShapeProtype shapeProtype = DataBase.Instance.GetShipShapeProtype (battleShipModel.Protype.Shape);
					// The shape's anchor x goes to row and y goes to col. The bounding rectangle
					// runs from (0,0) to (row-1, column-1), so a shape of 3 rows by 2 columns
					// gives rectRightTop row 2, col 1.
					form.anchorPoint.row = shapeProtype.archorPoint.x;
					form.anchorPoint.col = shapeProtype.archorPoint.y;
					form.rectRightTop.row = shapeProtype.row-1;
					form.rectRightTop.col = shapeProtype.column-1;
					form.rectLeftBottom.row = 0;
					form.rectLeftBottom.col = 0;
					if (form.positionList == null) {
						form.positionList = new List<CellInChessBoardIndex> ();
					} else {
						form.positionList.Clear ();
					}
					// Adds one cell at (0,0) for each taken cell of the shape, so the list length
					// matches the shape.
					foreach (ShipShapeTakedCell cell in shapeProtype.shapeTakedCells) {
						CellInChessBoardIndex c = new CellInChessBoardIndex (0, 0);
						form.positionList.Add (c);
					}
					shipFormationList.Add (form);

				}
			}
			return shipFormationList;
		}

		/// <summary>
		/// Produces the wrapped form that Parse accepts: lineup_id beside lineup_data, which holds
		/// grids (rows, cols, fleetarea), fillers and ships. Ship items whose own ToHashtable
		/// returns null are left out.
		/// </summary>
		public Hashtable ToHashtable ()
		{
			Hashtable htable = new Hashtable ();

			Hashtable lineupHashtable = new Hashtable ();
			Hashtable girdsHashtable = new Hashtable ();
			girdsHashtable.Add ("rows", Rows); 
			girdsHashtable.Add ("cols", Cols); 
			girdsHashtable.Add ("fleetarea", FleetArea);

			lineupHashtable.Add ("grids", girdsHashtable);

			ArrayList fillerHashtableList = new ArrayList ();
			foreach (CellInChessBoardIndex fillerCell in mFillerList) {
				fillerHashtableList.Add (fillerCell.ToHashtable ());
			}

			lineupHashtable.Add ("fillers", fillerHashtableList);

			ArrayList shipFormationHashtableList = new ArrayList ();
			foreach (ShipFormationItem shipFormationItem in mShipFormationList) {
				Hashtable shipFormationItemHashtable = shipFormationItem.ToHashtable ();
				if (shipFormationItemHashtable != null) {
					shipFormationHashtableList.Add (shipFormationItemHashtable);
				}
			}

			lineupHashtable.Add ("ships", shipFormationHashtableList);


			htable.Add ("lineup_data", lineupHashtable);
			htable.Add ("lineup_id", Id);

			return htable;
		}

		/// <summary>
		/// Returns the first item with the given ship id, or null.
		/// </summary>
		public ShipFormationItem GetShipFormation (int shipId)
		{
			foreach (ShipFormationItem item in mShipFormationList) {
				if (item.shipId == shipId) {
					return item;
				}
			}

			return null;
		}

		public bool IsShipInFormation (int shipId)
		{
			foreach (ShipFormationItem item in mShipFormationList) {
				if (item.shipId == shipId) {
					return true;
				}
			}
				
			return false;
		}

		/// <summary>
		/// Adds a bare item carrying only the ship id, and does nothing when the id is already
		/// present. So this path never adds a second item for the same id.
		/// </summary>
		public void AddShipToFormation (int id)
		{
			bool isShipExist = false;
			foreach (ShipFormationItem item in mShipFormationList) {
				if (item.shipId == id) {
					isShipExist = true;
					break;
				}
			}

			if (!isShipExist) {
				ShipFormationItem sihpFormationItem = new ShipFormationItem ();
				sihpFormationItem.shipId = id;

				mShipFormationList.Add (sihpFormationItem);
			}
		}

		/// <summary>
		/// Replaces the first item with the same ship id by the given object itself. When no id
		/// matches, the list is left unchanged.
		/// </summary>
		public void UpdateShipFormationItem (ShipFormationItem shipFormation)
		{
			for (int i = 0; i < mShipFormationList.Count; i++) {
				ShipFormationItem toBeReplaceShipFormationItem = mShipFormationList [i];
				if (toBeReplaceShipFormationItem.shipId == shipFormation.shipId) {
			
					mShipFormationList [i] = shipFormation;
					break;
				}
			}
		}
	}
}
