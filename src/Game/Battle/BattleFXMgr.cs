/*
 * Keeps battle visual effects grouped by string key, so that effects on one board cell or other
 * target can be added, queried and removed together. Each key maps to one BattleFXContainer that
 * holds the FXItem objects. The cell-based methods turn an owner, column and row into a key and
 * then call the key-based methods, so both kinds of caller share the one dictionary. Removing a
 * key calls Clear on its container before the entry is dropped. ClearAllFX does the same for every
 * entry.
 */
using UnityEngine;
using Telnenex.SailCraft.Structs;
using System.Collections.Generic;


namespace Telnenex.SailCraft.Game.Battle{
	public class BattleFXMgr
	{
		public static BattleFXMgr Instance
		{
			get
			{
				if(mInstance == null)
				{
					mInstance = new BattleFXMgr();					
				}
				
				return mInstance;
			}
		}
		
		private string GetChessboardCellKey(int chessboardOwnerPlayerUin, int colIndexInChessboard, int rowIndexInChessboard)
		{
			// The three numbers are joined with underscores, so owner 1001, column 3, row 4 gives
			// the key "1001_3_4", the same key that AddFXWithKey and ClearFXWithKey take directly.
			string key = string.Format("{0}_{1}_{2}", chessboardOwnerPlayerUin, colIndexInChessboard, rowIndexInChessboard);
			return key;
		}
		
		/// <summary>
		/// The first effect added to a cell creates that cell's container. Later effects are
		/// appended to it.
		/// </summary>
		public void AddCellFX(int chessboardOwnerPlayerUin, int colIndexInChessboard, int rowIndexInChessboard, FXItem fxItem)
		{
			string key = GetChessboardCellKey(chessboardOwnerPlayerUin, colIndexInChessboard, rowIndexInChessboard);
			AddFXWithKey(key, fxItem);
		}
		
		/// <summary>
		/// Returns false when the cell has no container at all. Otherwise the name lookup is left
		/// to BattleFXContainer.ContainsFX.
		/// </summary>
		public bool HasFXAtCell(int chessboardOwnerPlayerUin, int colIndexInChessboard, int rowIndexInChessboard, string fxItemName)
		{
			string key = GetChessboardCellKey(chessboardOwnerPlayerUin, colIndexInChessboard, rowIndexInChessboard);
			if(mBattleFXContainerDict.ContainsKey(key))
			{
				BattleFXContainer container = mBattleFXContainerDict[key];
				return container.ContainsFX(fxItemName);
			}
			return false;
		}
		
		/// <summary>
		/// Same check as HasFXAtCell, for callers whose key is not built from a cell.
		/// </summary>
		public bool HasFXWithKeyAndItemName(string fxKey, string fxItemName)
		{
			if(mBattleFXContainerDict.ContainsKey(fxKey))
			{
				BattleFXContainer container = mBattleFXContainerDict[fxKey];
				return container.ContainsFX(fxItemName);
			}
			return false;
		}
		
		public void ClearCellFX(int chessboardOwnerPlayerUin, int colIndexInChessboard, int rowIndexInChessboard)
		{
			string key = GetChessboardCellKey(chessboardOwnerPlayerUin, colIndexInChessboard, rowIndexInChessboard);
			ClearFXWithKey(key);
		}
		
		/// <summary>
		/// Only items of the given type are removed, and the container stays in the dictionary even
		/// if it ends up empty. A cell with no container is left alone.
		/// </summary>
		public void ClearCellFXOfType(int chessboardOwnerPlayerUin, int colIndexInChessboard, int rowIndexInChessboard, FXType fxType)
		{
			string key = GetChessboardCellKey(chessboardOwnerPlayerUin, colIndexInChessboard, rowIndexInChessboard);
			if(mBattleFXContainerDict.ContainsKey(key))
			{
				BattleFXContainer container = mBattleFXContainerDict[key];
				container.ClearFXItemsOfType(fxType);
			}
		}
		

		public void AddFXWithKey(string fxKey, FXItem fxItem)
		{
			// A null or empty key, or a null item, is dropped without any log entry.
			if(string.IsNullOrEmpty(fxKey) || fxItem == null)
				return;
			LoggerSingleton<AppLogger>.Debug("Add fx {0} with key {1}", fxItem.fxName, fxKey);
			
			if(mBattleFXContainerDict.ContainsKey(fxKey))
			{
				BattleFXContainer container = mBattleFXContainerDict[fxKey];
				container.AddFXItem(fxItem);
			}
			else
			{
				BattleFXContainer newContainer = new BattleFXContainer();
				newContainer.AddFXItem(fxItem);
				mBattleFXContainerDict.Add(fxKey, newContainer);
			}
		}
		
		public void ClearFXWithKey(string fxKey)
		{
			if(mBattleFXContainerDict.ContainsKey(fxKey))
			{
				BattleFXContainer container = mBattleFXContainerDict[fxKey];
				// The container is cleared before its entry is removed, so its items go through
				// the container's own clean-up rather than just losing the reference.
				container.Clear();
				mBattleFXContainerDict.Remove(fxKey);
			}
			else
			{
				// A missing key is not an error here; it is only logged at debug level.
				LoggerSingleton<AppLogger>.Debug("BattleFXMgr does not contaions fx with key {0}", fxKey);
			}
		}
		
		public void ClearAllFX()
		{
			foreach(KeyValuePair<string, BattleFXContainer> kp in mBattleFXContainerDict)
			{
				// Null containers are skipped, and the dictionary is emptied afterwards in any
				// case.
				if(kp.Value != null)
				{
					kp.Value.Clear();
				}
			}
			mBattleFXContainerDict.Clear();
		}
		
		
		/// <summary>
		/// One container per key. Entries are created on the first add and removed only by
		/// ClearFXWithKey or ClearAllFX.
		/// </summary>
		private Dictionary<string, BattleFXContainer> mBattleFXContainerDict = new Dictionary<string, BattleFXContainer>();
		
		private static BattleFXMgr mInstance;
		
		
		/// <summary>
		/// The private constructor means the only instance is the one that Instance creates on
		/// first access.
		/// </summary>
		private BattleFXMgr(){}
		
	}
}
