/*
 * Describes one ship's placement on a grid board: its id, prototype id, heading, anchor cell,
 * occupied cells and bounding rectangle corners. LoadInfo and ToHashtable read and write the same
 * keyed Hashtable layout, and Parse wraps LoadInfo, rejecting entries without positive ids.
 * CalculateInfoByRect picks a heading from a rectangle's proportions and lays the prototype's
 * shape into it through GeneratePosList and the per-heading cell tables built by
 * GetLocalCellPosByDir. GetShipHead works backwards, rebuilding the footprint around the anchor
 * for each heading and comparing it with positionList, which is why every writer keeps
 * positionList sorted with DefaultComparer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Db;
using static Telnenex.SailCraft.Game.Logic.BattleFormation;

namespace Telnenex.SailCraft.Game.Ships
{
    public class ShipFormationItem
    {
        public int shipId;
        public int shipProtypeId;
        /// <summary>
        /// Heading stored as the integer value of EnumShipHead; the code treats 1 through 4 as the
        /// four headings.
        /// </summary>
        public int shipHead = 1;
        /// <summary>
        /// LoadInfo always resets this to false and DeepClone copies it; nothing else in this class
        /// reads it.
        /// </summary>
        public bool beFakedByLocal;
        /// <summary>
        /// Lazily built table of each heading's occupied cells relative to the footprint's
        /// bottom-left corner; DeepClone hands the same dictionary instance to the clone.
        /// </summary>
        private Dictionary<EnumShipHead, List<CellInChessBoardIndex>> _shipShapDirInfoDic;
        private ShipShapeProtype _shipShape;
        
		public CellInChessBoardIndex anchorPoint = new CellInChessBoardIndex();
		/// <summary>
		/// Board cells the ship covers, sorted by DefaultComparer after LoadInfo and
		/// CalculateInfoByRect.
		/// </summary>
		public List<CellInChessBoardIndex> positionList = new List<CellInChessBoardIndex>();
		public CellInChessBoardIndex rectLeftBottom = new CellInChessBoardIndex();
		public CellInChessBoardIndex rectRightTop = new CellInChessBoardIndex();
        
        public ShipFormationItem()
        {

        }
        
        public Dictionary<EnumShipHead, List<CellInChessBoardIndex>> ShipShapDirInfoDic
        {
            get
            {
                // Built on first access from ShipShape, so it reflects whatever shipProtypeId
                // holds at that moment; later changes to the id don't rebuild it.
                if (_shipShapDirInfoDic == null)
                {
                    _shipShapDirInfoDic = new Dictionary<EnumShipHead, List<CellInChessBoardIndex>>();
                    // Keys are the enum values 1 through 4, one cell list per heading.
                    for (int i = 1; i <= 4; ++i)
                    {
                        _shipShapDirInfoDic.Add((EnumShipHead)i, GetLocalCellPosByDir((EnumShipHead)i));
                    }
                }
                return _shipShapDirInfoDic;
            }
            set
            {
                _shipShapDirInfoDic = value;
            }
        }

        public ShipShapeProtype ShipShape
        {
            get
            {
                // Two database lookups: the battle prototype by shipProtypeId, then the shape by
                // that prototype's Shape id; the result is reused on every later access.
                if (_shipShape == null)
                {
                   var battleShipProtype = DataBase.Instance.GetBattleShipProtype(shipProtypeId);
                   _shipShape = DataBase.Instance.GetShipShapeProtype(battleShipProtype.Shape);
                }
                return _shipShape;
            }
        }
        
        public BattleShipProtype BattleShipProtype
        {
            get
            {
                // Unlike ShipShape this is not cached, so each access queries DataBase again.
                return Db.DataBase.Instance.GetBattleShipProtype(shipProtypeId);
            }
        }
		
		public virtual void LoadInfo(Hashtable tb) 
		{
			// A null table leaves every field unchanged.
			if (tb == null) return;
			// Each LoadInt passes the current value as fallback, so a missing key keeps what the
			// item already had.
			shipId = Utils.Utils.LoadInt(tb, "ship_id", shipId);
			shipProtypeId = Utils.Utils.LoadInt(tb, "protype_id", shipProtypeId);
			shipHead = Utils.Utils.LoadInt(tb, "ship_direction", shipHead);
			beFakedByLocal = false;
			
			// Nested points are loaded into the existing objects rather than replaced, so
			// references held elsewhere see the new values.
			if(tb.Contains("arch_point"))
			{
				Hashtable hashtable = tb["arch_point"] as Hashtable;
				anchorPoint.LoadInfo(hashtable);
			}
			
			if(tb.Contains("rect_left_bottom"))
			{
				Hashtable hashtable = tb["rect_left_bottom"] as Hashtable;
				rectLeftBottom.LoadInfo(hashtable);
			}
			
			if(tb.ContainsKey("rect_right_top"))
			{
				Hashtable hashtable = tb["rect_right_top"] as Hashtable;
				rectRightTop.LoadInfo(hashtable);
			}
			
			// When present, the list replaces the old cells entirely; when absent, the existing
			// cells stay.
			if(tb.Contains("position_list"))
			{
				positionList.Clear();
				ArrayList list = tb["position_list"] as ArrayList;
				for(int i = 0; i < list.Count; i++)
				{
					var hashtable = list[i] as Hashtable;
					CellInChessBoardIndex pos = CellInChessBoardIndex.Parse(hashtable);
					positionList.Add(pos);
				}
			}
			
			// Sorted even when no list was loaded, because GetShipHead compares positions index by
			// index against lists sorted with the same comparer.
			positionList.Sort(CellInChessBoardIndex.DefaultComparer);
        }
		
		public static ShipFormationItem Parse(Hashtable hashtable)
		{
			ShipFormationItem obj = new ShipFormationItem();
			obj.LoadInfo(hashtable);
            // Entries without both a positive ship id and a positive prototype id come back as
            // null, so callers must check the result.
            if (obj.shipId > 0 && obj.shipProtypeId > 0)
            {
                return obj;
            }
            else
                return null;
		}

        /// <summary>
        /// Places the ship inside a board rectangle given by its corner cells, choosing a heading
        /// that fits the rectangle and deriving anchorPoint and positionList from the shape.
        /// Corners are truncated to ints, e.g. (2.7, 1.2) becomes col 2, row 1.
        /// </summary>
        public void CalculateInfoByRect(Vector2 bottomLeft, Vector2 topRight)
        {
            positionList = new List<CellInChessBoardIndex>();
            rectLeftBottom.col = (int)bottomLeft.x;
            rectLeftBottom.row = (int)bottomLeft.y;
            rectRightTop.col = (int)topRight.x;
            rectRightTop.row = (int)topRight.y;

            // Absolute spans, so swapped corners give the same differences.
            int dvalueRow = Mathf.Abs(rectLeftBottom.row - rectRightTop.row);
            int dvalueCol = Mathf.Abs(rectLeftBottom.col - rectRightTop.col);

            // Equal spans give no hint of orientation, so any heading 1 to 4 is picked at random
            // (the int overload of Range excludes its upper bound).
            if (dvalueRow == dvalueCol)
            {
                shipHead = 1 + UnityEngine.Random.Range(0, 4);
            }
            else if ((ShipShape.column-1) < dvalueCol)
            {
                // Reached when the column span exceeds the shape's column count minus one, i.e.
                // the ship lies sideways. E.g. a shape with column 2 in a rectangle from (0,0) to
                // (4,1): dvalueRow 1, dvalueCol 4, and 1 < 4, so east or west is chosen with about
                // even odds.
                float HeadDirection = UnityEngine.Random.Range(0f, 1f);
                if (HeadDirection <= 0.5f)
                {
                    shipHead = (int)EnumShipHead.HeadEast;
                }
                else
                {
                    shipHead = (int)EnumShipHead.HeadWest;
                }
            }
            else
            {
                // Otherwise the ship fits upright and is set north or south with about even odds.
                float HeadDirection = UnityEngine.Random.Range(0f, 1f);
                if (HeadDirection < 0.5f)
                {
                    shipHead = (int)EnumShipHead.HeadNorth;
                }
                else
                {
                    shipHead = (int)EnumShipHead.HeadSouth;
                }
            }
            // The shape's anchor offset is added from the bottom-left for north, subtracted from
            // the top-right for south, and has x and y swapped for east and west because the
            // footprint is turned a quarter. Example for north: bottom-left (3,5) and offset (1,2)
            // give anchorPoint col 4, row 7.
            switch (shipHead)
            {
                case (int)EnumShipHead.HeadSouth:
                    {
                        anchorPoint.col = rectRightTop.col - ShipShape.archorPoint.x;
                        anchorPoint.row = rectRightTop.row - ShipShape.archorPoint.y;
                        // Cells always start from the bottom-left corner, since the per-heading
                        // tables are already normalised to that corner.
                        positionList = GeneratePosList(EnumShipHead.HeadSouth, rectLeftBottom);
                        break;
                    }
                case (int)EnumShipHead.HeadNorth:
                    {
                        anchorPoint.col = rectLeftBottom.col + ShipShape.archorPoint.x;
                        anchorPoint.row = rectLeftBottom.row + ShipShape.archorPoint.y;
                        positionList = GeneratePosList(EnumShipHead.HeadNorth, rectLeftBottom);
                        break;
                    }
                case (int)EnumShipHead.HeadEast:
                    {
                        anchorPoint.col = rectLeftBottom.col + ShipShape.archorPoint.y;
                        anchorPoint.row = rectRightTop.row - ShipShape.archorPoint.x;
                        positionList = GeneratePosList(EnumShipHead.HeadEast, rectLeftBottom);
                        break;
                    }
                case (int)EnumShipHead.HeadWest:
                    {
                        anchorPoint.col = rectRightTop.col - ShipShape.archorPoint.y;
                        anchorPoint.row = rectLeftBottom.row + ShipShape.archorPoint.x;
                        positionList = GeneratePosList(EnumShipHead.HeadWest, rectLeftBottom);
                        break;
                    }
            }
            // Same ordering rule as LoadInfo.
            positionList.Sort(CellInChessBoardIndex.DefaultComparer);
        }

        /// <summary>
        /// Translates the heading's relative cells by the given corner; e.g. relative cell (1,0)
        /// with corner (3,5) becomes (4,5).
        /// </summary>
        private List<CellInChessBoardIndex> GeneratePosList(EnumShipHead headDir, CellInChessBoardIndex leftBottomIndex)
        {
            List<CellInChessBoardIndex> returnlist = new List<CellInChessBoardIndex>();
            List<CellInChessBoardIndex> localPosList = ShipShapDirInfoDic[headDir];
            for (int i = 0; i < localPosList.Count; ++i)
            {
                CellInChessBoardIndex globalPos = new CellInChessBoardIndex(leftBottomIndex.col + localPosList[i].col,
                                                                            leftBottomIndex.row + localPosList[i].row);
                returnlist.Add(globalPos);
            }
            return returnlist;
        }

		/// <summary>
		/// Writes the same keys LoadInfo reads, with nested points as Hashtables and the cells as
		/// an ArrayList of Hashtables, so the output can be fed back to Parse. Returns null when
		/// either id is zero.
		/// </summary>
		public virtual Hashtable ToHashtable()
		{
			if(shipId == 0 || shipProtypeId == 0)
			{
				return null;
			}
			
			var ret = new Hashtable();
			ret.Add("ship_id", shipId);
			ret.Add("protype_id", shipProtypeId);
			ret.Add("ship_direction", shipHead);
			ret.Add("arch_point", anchorPoint.ToHashtable());
			
			var list = new ArrayList();
			foreach (var iter in positionList) {
				list.Add(iter.ToHashtable());
			}
			
			ret.Add("position_list", list);
			ret.Add("rect_left_bottom", rectLeftBottom.ToHashtable());
			ret.Add("rect_right_top", rectRightTop.ToHashtable());
			
			return ret;
		}
		
		/// <summary>
		/// Cells are copied into new objects, so moving the clone's cells doesn't touch this item;
		/// the heading table is shared by reference, and the shape cache starts empty, so the clone
		/// reloads it from DataBase on first use.
		/// </summary>
		public virtual ShipFormationItem DeepClone()
		{
			ShipFormationItem obj = new ShipFormationItem();
			
			obj.anchorPoint = new CellInChessBoardIndex(this.anchorPoint);
			obj.positionList = new List<CellInChessBoardIndex>();
			if(this.positionList != null && positionList.Count > 0)
			{
				foreach(var resObject in positionList)
				{
					obj.positionList.Add(new CellInChessBoardIndex(resObject));
				}
			}
			
			obj.rectLeftBottom = new CellInChessBoardIndex(this.rectLeftBottom);
			obj.rectRightTop = new CellInChessBoardIndex(this.rectRightTop);
			obj.shipHead = this.shipHead;
			obj.shipId = this.shipId;
			obj.shipProtypeId = this.shipProtypeId;
            obj.ShipShapDirInfoDic = this._shipShapDirInfoDic;
            obj.beFakedByLocal = this.beFakedByLocal;
			
			return obj;
		}

        /// <summary>
        /// Compares the two arguments field by field, with anchor and corners going through
        /// CellInChessBoardIsSame. The position lists must match in count, and each cell of ItemA
        /// must appear in ItemB's list, so their order doesn't matter.
        /// </summary>
        public bool ShipFormationItemIsSame(ShipFormationItem ItemA, ShipFormationItem ItemB)
        {
            if (ItemA.shipId != ItemB.shipId)
            {
                return false;
            }
            if (ItemA.shipProtypeId != ItemB.shipProtypeId)
            {
                return false;
            }
            if (ItemA.shipHead != ItemB.shipHead)
            {
                return false;
            }
            if (!ItemA.anchorPoint.CellInChessBoardIsSame(ItemA.anchorPoint, ItemB.anchorPoint))
            {
                return false;
            }
            if (!ItemA.rectLeftBottom.CellInChessBoardIsSame(ItemA.rectLeftBottom, ItemB.rectLeftBottom))
            {
                return false;
            }
            if (!ItemA.rectRightTop.CellInChessBoardIsSame(ItemA.rectRightTop, ItemB.rectRightTop))
            {
                return false;
            }

            if (ItemA.positionList.Count != ItemB.positionList.Count)
            {
                return false;
            }
            foreach (CellInChessBoardIndex PositionInList in ItemA.positionList)
            {
                if (!PositionInList.PostitionListContains(ItemB.positionList, PositionInList))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one heading's occupied cells relative to a bottom-left origin from the shape's
        /// taken cells.
        /// </summary>
        private List<CellInChessBoardIndex> GetLocalCellPosByDir(EnumShipHead head)
        {
            List<CellInChessBoardIndex> returnList = new List<CellInChessBoardIndex>();
            List<CellInChessBoardIndex> headDefaultList = new List<CellInChessBoardIndex>();
            int maxRow = 0,maxCol = 0;
            // The largest row and column index among the taken cells bound the footprint and are
            // used to mirror and rotate it.
            for (int i = 0; i < ShipShape.shapeTakedCells.Length; ++i)
            {
                if (ShipShape.shapeTakedCells[i].rowIndex > maxRow)
                    maxRow = ShipShape.shapeTakedCells[i].rowIndex;
                if (ShipShape.shapeTakedCells[i].columnIndex > maxCol)
                    maxCol = ShipShape.shapeTakedCells[i].columnIndex;
            }
            // Shape rows are flipped (maxRow - rowIndex) so shape row 0 becomes the top board row;
            // this upright layout is the north heading.
            for (int i = 0; i < ShipShape.shapeTakedCells.Length; ++i)
            {
                headDefaultList.Add(new CellInChessBoardIndex(ShipShape.shapeTakedCells[i].columnIndex,
                    maxRow - ShipShape.shapeTakedCells[i].rowIndex));
            }
            switch (head)
            {
                    
                case EnumShipHead.HeadNorth:
                    {
                        for (int i = 0; i < headDefaultList.Count; ++i)
                        {
                            returnList.Add(new CellInChessBoardIndex(headDefaultList[i].col,
                                                                headDefaultList[i].row));
                        }
                        break;
                    }
                // Quarter turn: (col,row) becomes (row, maxCol - col). A one-column shape in rows
                // 0 to 2 gives north cells (0,2),(0,1),(0,0) and east cells (2,0),(1,0),(0,0),
                // turning a vertical strip horizontal.
                case EnumShipHead.HeadEast:
                    {
                        for (int i = 0; i < headDefaultList.Count; ++i)
                        {
                            returnList.Add(new CellInChessBoardIndex(headDefaultList[i].row, 
                                                                maxCol - headDefaultList[i].col));
                        }
                        break;
                    }
                // Half turn: both axes mirrored within the footprint.
                case EnumShipHead.HeadSouth:
                    {
                        for (int i = 0; i < headDefaultList.Count; ++i)
                        {
                            returnList.Add(new CellInChessBoardIndex(maxCol - headDefaultList[i].col,
                                                                maxRow - headDefaultList[i].row));
                        }
                        break;
                    }
                // The other quarter turn: (col,row) becomes (maxRow - row, col).
                case EnumShipHead.HeadWest:
                    {
                        for (int i = 0; i < headDefaultList.Count; ++i)
                        {
                            returnList.Add(new CellInChessBoardIndex(maxRow - headDefaultList[i].row,
                                                                headDefaultList[i].col));
                        }
                        break;
                    }
            }
            // Sorted so GeneratePosList yields cells in the comparer's order.
            returnList.Sort(CellInChessBoardIndex.DefaultComparer);
            return returnList;
        }

        /// <summary>
        /// Rebuilds the footprint for a heading around the current anchorPoint: each taken cell's
        /// offset from the shape's anchor, in shape coordinates, is rotated to the heading and
        /// added to the board anchor.
        /// </summary>
        private List<CellInChessBoardIndex> GetHeadDirPositionList(EnumShipHead head)
        {
            ShipArchorPoint archoPoint = ShipShape.archorPoint;
            List<CellInChessBoardIndex> returnlist = new List<CellInChessBoardIndex>();
            // The anchor's y counts upward from the last shape row while rowIndex counts downward,
            // so the anchor's shape row is row - 1 - y; its column is x counted from column 0.
            int MaxRow = ShipShape.row - 1;
            int MaxCol = 0;

            int archoRow = MaxRow - archoPoint.y;
            int archoCol = MaxCol + archoPoint.x;
            CellInChessBoardIndex archor = this.anchorPoint;

            switch (head)
            {
                // North keeps the column offset and negates the row offset because shape rows grow
                // downward; a cell one row below the anchor lands at anchor row - 1.
                case EnumShipHead.HeadNorth:
                    foreach (ShipShapeTakedCell cell in ShipShape.shapeTakedCells)
                    {
                        int colLocationDValue = cell.columnIndex - archoCol;
                        int rowLocationDValue = cell.rowIndex - archoRow;
                        int Col = archor.col + colLocationDValue;
                        int Row = archor.row - rowLocationDValue;
                        returnlist.Add(new CellInChessBoardIndex(Col, Row));
                    }
                    break;
                // East and west swap the axes of the offsets; south negates both.
                case EnumShipHead.HeadEast:
                    foreach (ShipShapeTakedCell cell in ShipShape.shapeTakedCells)
                    {
                        int colLocationDValue = cell.columnIndex - archoCol;
                        int rowLocationDValue = cell.rowIndex - archoRow;
                        int Col = archor.col - rowLocationDValue;
                        int Row = archor.row - colLocationDValue;
                        returnlist.Add(new CellInChessBoardIndex(Col, Row));
                    }
                    break;
                case EnumShipHead.HeadSouth:
                    foreach (ShipShapeTakedCell cell in ShipShape.shapeTakedCells)
                    {
                        int colLocationDValue = cell.columnIndex - archoCol;
                        int rowLocationDValue = cell.rowIndex - archoRow;
                        int Col = archor.col - colLocationDValue;
                        int Row = archor.row + rowLocationDValue;
                        returnlist.Add(new CellInChessBoardIndex(Col, Row));
                    }
                    break;
                case EnumShipHead.HeadWest:
                    foreach (ShipShapeTakedCell cell in ShipShape.shapeTakedCells)
                    {
                        int colLocationDValue = cell.columnIndex - archoCol;
                        int rowLocationDValue = cell.rowIndex - archoRow;
                        int Col = archor.col + rowLocationDValue;
                        int Row = archor.row + colLocationDValue;
                        returnlist.Add(new CellInChessBoardIndex(Col, Row));
                    }
                    break;
            }
            // Sorted for GetShipHead's index-by-index comparison against positionList.
            returnlist.Sort(CellInChessBoardIndex.DefaultComparer);
            return returnlist;
        }

        /// <summary>
        /// Infers the heading from the stored cells by trying north, east, south and west in that
        /// order and returning the first whose rebuilt footprint equals positionList cell for cell.
        /// A shape that looks alike under several headings resolves to the earliest of them.
        /// </summary>
        public EnumShipHead GetShipHead()
        {
            bool inHeadState = true;
            List<CellInChessBoardIndex> NorthList = GetHeadDirPositionList(EnumShipHead.HeadNorth);
            for (int i = 0; i < NorthList.Count; ++i)
            {
                // Relies on positionList being sorted with DefaultComparer and holding at least as
                // many cells as the shape.
                CellInChessBoardIndex cell = this.positionList[i];
                CellInChessBoardIndex sourceCell = NorthList[i];
                if (cell.col != sourceCell.col || cell.row != sourceCell.row)
                {
                    inHeadState = false;
                    break;
                }
            }
            if (inHeadState)
            {
                return EnumShipHead.HeadNorth;
            }
            inHeadState = true;
            List<CellInChessBoardIndex> EastList = GetHeadDirPositionList(EnumShipHead.HeadEast);
            for (int i = 0; i < EastList.Count; ++i)
            {
                CellInChessBoardIndex cell = this.positionList[i];
                CellInChessBoardIndex sourceCell = EastList[i];
                if (cell.col != sourceCell.col || cell.row != sourceCell.row)
                {
                    inHeadState = false;
                    break;
                }
            }
            if (inHeadState)
            {
                return EnumShipHead.HeadEast;
            }
            inHeadState = true;
            List<CellInChessBoardIndex> SouthList = GetHeadDirPositionList(EnumShipHead.HeadSouth);
            for (int i = 0; i < SouthList.Count; ++i)
            {
                CellInChessBoardIndex cell = this.positionList[i];
                CellInChessBoardIndex sourceCell = SouthList[i];
                if (cell.col != sourceCell.col || cell.row != sourceCell.row)
                {
                    inHeadState = false;
                    break;
                }
            }
            if (inHeadState)
            {
                return EnumShipHead.HeadSouth;
            }
            inHeadState = true;
            List<CellInChessBoardIndex> WestList = GetHeadDirPositionList(EnumShipHead.HeadWest);
            for (int i = 0; i < WestList.Count; ++i)
            {
                CellInChessBoardIndex cell = this.positionList[i];
                CellInChessBoardIndex sourceCell = WestList[i];
                if (cell.col != sourceCell.col || cell.row != sourceCell.row)
                {
                    inHeadState = false;
                    break;
                }
            }
            if (inHeadState)
            {
                return EnumShipHead.HeadWest;
            }
            // No heading matched, so north is the fallback.
            return EnumShipHead.HeadNorth;
        }
    }
}
