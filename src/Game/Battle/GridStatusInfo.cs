/*
 * Holds one board cell's column, row and hit status, and parses them from a server hashtable.
 */
using Telnenex.SailCraft.Game.Logic;

using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Battle
{
    public class GridStatusInfo
    {
        public int col;
        public int row;
        public EGridStatus status;

        public GridStatusInfo(int col, int row, EGridStatus status)
        {
            this.col = col;
            this.row = row;
            this.status = status;
        }

        public static GridStatusInfo Parse(Hashtable hashtable)
        {
            // x is read as the column and y as the row. The hit integer is cast straight to
            // EGridStatus with no range check.
            int col = Utils.Utils.LoadInt(hashtable, "x");
            int row = Utils.Utils.LoadInt(hashtable, "y");
            EGridStatus status = (EGridStatus)Utils.Utils.LoadInt(hashtable, "hit");

            return new GridStatusInfo(col, row, status);
        }
    }
}
