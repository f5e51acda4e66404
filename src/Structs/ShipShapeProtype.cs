/*
 * Describes a ship's footprint on a grid. Load reads the grid size, priority and anchor point,
 * expands the nested "shape" lists into a row-by-column int matrix, and keeps the cells marked 1
 * as ShipShapeTakedCell entries in row-major order. ShipArchorPoint and ShipShapeTakedCell are
 * small holders read from the "x"/"y" and "row"/"column" keys.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Telnenex.SailCraft.Utils;
using System;
using System.Linq; 
namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// 船型结构
    /// </summary>
    [Serializable]
    public class ShipShapeProtype:Protype
    {

        public int id;
        public int row;
        public int column;
        public int priority;
        public ShipShapeTakedCell[] shapeTakedCells;
        public ShipArchorPoint archorPoint;

        public override void Load (Hashtable hashtable)
        {
            id = Utils.Utils.LoadInt(hashtable, "id");
            row = Utils.Utils.LoadInt(hashtable, "row");
            column = Utils.Utils.LoadInt(hashtable, "column");
            priority = Utils.Utils.LoadInt(hashtable, "priority");
            archorPoint = ShipArchorPoint.Parse(hashtable["archPoint"] as Hashtable);
            List<ShipShapeTakedCell> tmp = new List<ShipShapeTakedCell>();

            // row and column must already be loaded at this point, because they size the matrix
            // and bound both loops.
            int[,] shapes = LoadShapeTwoDimensionIntArray(Utils.Utils.LoadArrayList(hashtable, "shape"), row, column);
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < column; j++)
                {
                    // Only the value 1 marks a taken cell; 0 or any other number leaves the cell
                    // free. Example: row 2, column 2 and shape [[1,0],[1,1]] give the cells (0,0),
                    // (1,0) and (1,1).
                    if (shapes[i, j] == 1)
                    {
                        tmp.Add(new ShipShapeTakedCell(i, j));
                    }
                }
            }

            shapeTakedCells = tmp.ToArray();
        }

        /// <summary>
        /// The outer list needs at least row entries, and each inner list at least column entries.
        /// Extra entries are ignored, and each value goes through Convert.ToInt32.
        /// </summary>
        public int[,] LoadShapeTwoDimensionIntArray(System.Collections.ArrayList arrayList, int row, int column)
        {
            int[,] resultArray = new int[row, column];

            for (int i = 0; i < row; i++)
            {
                System.Collections.ArrayList rowArrayList = arrayList[i] as System.Collections.ArrayList;
                for (int j = 0; j < column; j++)
                {
                    resultArray[i, j] = Convert.ToInt32(rowArrayList[j]);
                }
            }

            return resultArray;
        }

        public static ShipShapeProtype Parse(Hashtable hashtable)
        {
            ShipShapeProtype sh = new ShipShapeProtype();

            sh.Load(hashtable);

            return sh;
        }
    }

    /// <summary>
    /// 设置船位置的锚点坐标
    /// </summary>
    [Serializable]
    public class ShipArchorPoint
    {
        public int x;
        public int y;

        public void Load(Hashtable hashtable)
        {
            x = Utils.Utils.LoadInt(hashtable, "x");
            y = Utils.Utils.LoadInt(hashtable, "y");
        }

        public static ShipArchorPoint Parse(Hashtable hashtable)
        {
            ShipArchorPoint sap = new ShipArchorPoint();

            sap.Load(hashtable);

            return sap;
        }
    }

    /// <summary>
    /// 船只类型 坐标结构体
    /// </summary>
    [Serializable]
    public class ShipShapeTakedCell
    {
        public int rowIndex;
        public int columnIndex;

        public ShipShapeTakedCell(int rowIndex, int columnIndex)
        {
            this.rowIndex = rowIndex;
            this.columnIndex = columnIndex;
        }

        /// <summary>
        /// Reads from the "row" and "column" keys. Load builds its cells through the constructor
        /// instead.
        /// </summary>
        public static ShipShapeTakedCell Parse(Hashtable hashtable)
        {
            int rowIndex = Utils.Utils.LoadInt(hashtable, "row");
            int columnIndex = Utils.Utils.LoadInt(hashtable, "column");
            return new ShipShapeTakedCell(rowIndex, columnIndex); 
        }
    }
}
