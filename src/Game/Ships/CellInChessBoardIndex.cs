/*
 * Holds a board cell position as a column and row pair. It converts that pair to and from a
 * Hashtable, with "x" for the column and "y" for the row. Cells are ordered column first and then
 * row through the shared DefaultComparer. The equality and containment helpers compare coordinates
 * by value, not by object reference.
 */
using System.Collections;
using System.Collections.Generic;

using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Game.Ships
{
    /// <summary>
    /// 陆战船船只在陆地占位时在棋盘中的网格索引
    /// </summary>
    public class CellInChessBoardIndex
    {
        public int row = 0;
        public int col = 0;

        public CellInChessBoardIndex()
        {
        }

        /// <summary>
        /// Arguments come column first, matching the x/y order, so new CellInChessBoardIndex(2, 5)
        /// gives col 2 and row 5.
        /// </summary>
        public CellInChessBoardIndex(int col, int row)
        {
            this.col = col;
            this.row = row;
        }

        /// <summary>
        /// Copies both coordinates, so later changes to the source cell do not affect this one.
        /// </summary>
        public CellInChessBoardIndex(CellInChessBoardIndex cellIndex)
        {
            this.col = cellIndex.col;
            this.row = cellIndex.row;
        }

        /// <summary>
        /// Compares only the two arguments by their col and row values; the instance it is called
        /// on is not read, and neither argument may be null.
        /// </summary>
        public bool CellInChessBoardIsSame(CellInChessBoardIndex ItemA, CellInChessBoardIndex ItemB)
        {
            if (ItemA.col != ItemB.col)
            {
                return false;
            }
            if (ItemA.row != ItemB.row)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does a linear scan by value, so a different object with the same col and row counts as
        /// contained; an empty list returns false.
        /// </summary>
        public bool PostitionListContains(List<CellInChessBoardIndex> list, CellInChessBoardIndex cell)
        {
            foreach (CellInChessBoardIndex item in list)
            {
                if (item.col == cell.col && item.row == cell.row)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads "x" into col and "y" into row, the inverse of ToHashtable.
        /// </summary>
        public void LoadInfo(Hashtable tb)
        {
            this.col = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "x");
            this.row = Telnenex.SailCraft.Utils.Utils.LoadInt(tb, "y");
        }

        /// <summary>
        /// Builds a fresh instance and fills it from the table through LoadInfo.
        /// </summary>
        public static CellInChessBoardIndex Parse(Hashtable hashtable)
        {
            CellInChessBoardIndex cellInChessBoardIndex = new CellInChessBoardIndex();
            cellInChessBoardIndex.LoadInfo(hashtable);
            return cellInChessBoardIndex;
        }

        public Hashtable ToHashtable()
        {
            Hashtable jsonTable = new Hashtable();
            jsonTable.Add("x", this.col);
            jsonTable.Add("y", this.row);
            return jsonTable;
        }

        public override string ToString()
        {
            return string.Format("(col: {0}, row: {1})", col, row);
        }

        /// <summary>
        /// A single shared comparer instance, so callers can sort cell lists without creating their
        /// own.
        /// </summary>
        public static CellInChessBoardIndexComparer DefaultComparer = new CellInChessBoardIndexComparer();
    }

    public class CellInChessBoardIndexComparer : IComparer<CellInChessBoardIndex>
    {
        /// <summary>
        /// 以CellIndex的列由小到大排序，列相同时行由小到大排序
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        int IComparer<CellInChessBoardIndex>.Compare(CellInChessBoardIndex x, CellInChessBoardIndex y)
        {
            // The column decides first and the row only breaks ties: (col 1, row 9) against (col
            // 2, row 0) gives -1, and (col 3, row 1) against (col 3, row 4) also gives -1; equal
            // coordinates give 0.
            if (x.col < y.col)
            {
                return -1;
            }
            else if (x.col > y.col)
            {
                return 1;
            }
            else
            {
                if (x.row < y.row)
                {
                    return -1;
                }
                else if (x.row > y.row)
                {
                    return 1;
                }
            }
            return 0;
        }
    }
}
