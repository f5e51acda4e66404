// Stand-in for an NGUI add-on: UIInfiniteListPopulator, a long list shown with a few row objects made from a prefab
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIInfiniteListPopulator : MonoBehaviour
{
	readonly List<object> mData = new List<object>();
	readonly List<GameObject> mRows = new List<GameObject>();
	readonly List<int> mRowDataIndex = new List<int>();
	readonly List<GameObject> mRowPrefabs = new List<GameObject>();
	int mFirstIndex;

	/// <summary>The scroll view the rows are dragged with.</summary>
	public UIScrollView DraggablePanel;
	/// <summary>The row prefab; each row is sent SetData(entry) when it shows an entry.</summary>
	public GameObject itemPrefab;
	/// <summary>Row prefabs by the entry's DataType, where a list holds entries of several kinds (itemPrefab for a kind
	/// that has none); a copy of an inactive template is shown.</summary>
	public GameObject[] itemPrefabs;
	/// <summary>The table the rows are made under.</summary>
	public UITable table;
	/// <summary>How many rows are shown at once.</summary>
	public int visibleRows = 8;
	/// <summary>Rows made beyond the shown ones.</summary>
	public int ExtraBuffer = 2;

	int PoolSize { get { return visibleRows + ExtraBuffer; } }

	/// <summary>
	/// Shows the entries (any list of the game's data objects) from startIndex on; a negative start shows the end of
	/// the list.
	/// </summary>
	public void InitTableView(object[] data, int startIndex, bool resetPosition = true)
	{
		mData.Clear();
		if (data != null) mData.AddRange(data);
		mFirstIndex = startIndex < 0 ? Mathf.Max(0, mData.Count - PoolSize) : Mathf.Min(startIndex, Mathf.Max(0, mData.Count - 1));
		BuildRows();
		if (resetPosition && DraggablePanel != null) DraggablePanel.ResetPosition();
	}

	/// <summary>Removes every row and entry.</summary>
	public void Clean()
	{
		for (int i = 0; i < mRows.Count; i++) if (mRows[i] != null) NGUITools.Destroy(mRows[i]);
		mRows.Clear();
		mRowDataIndex.Clear();
		mRowPrefabs.Clear();
		mData.Clear();
		mFirstIndex = 0;
	}

	public IEnumerator AddData(object entry)
	{
		mData.Add(entry);
		if (mData.Count > PoolSize) mFirstIndex = mData.Count - PoolSize;
		BuildRows();
		yield return null;
	}

	public IEnumerator RemoveData(int dataIndex)
	{
		if (dataIndex >= 0 && dataIndex < mData.Count)
		{
			mData.RemoveAt(dataIndex);
			mFirstIndex = Mathf.Max(0, Mathf.Min(mFirstIndex, mData.Count - PoolSize));
			BuildRows();
		}
		yield return null;
	}

	/// <summary>Replaces one entry and refills the row that shows it.</summary>
	public void UpdateData(int dataIndex, object entry)
	{
		if (dataIndex < 0 || dataIndex >= mData.Count) return;
		mData[dataIndex] = entry;
		int row = mRowDataIndex.IndexOf(dataIndex);
		if (row >= 0 && mRows[row] != null) mRows[row].SendMessage("SetData", entry, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>Called by a row that has scrolled out of view; every entry in range keeps its row, so nothing moves.</summary>
	public IEnumerator ItemIsInvisible(int itemNumber)
	{
		yield break;
	}

	/// <summary>The row prefab for an entry: the one for its DataType, else itemPrefab.</summary>
	GameObject PrefabFor(object entry)
	{
		System.Reflection.FieldInfo field = entry != null ? entry.GetType().GetField("DataType") : null;
		int type = field != null && field.FieldType == typeof(int) ? (int)field.GetValue(entry) : -1;
		return itemPrefabs != null && type >= 0 && type < itemPrefabs.Length && itemPrefabs[type] != null ? itemPrefabs[type] : itemPrefab;
	}

	void BuildRows()
	{
		Transform parent = table != null ? table.transform : transform;
		int count = Mathf.Min(PoolSize, mData.Count - mFirstIndex);
		if (itemPrefab == null && itemPrefabs == null) count = 0;
		int keep = 0;
		while (keep < mRows.Count && keep < count && mRowPrefabs[keep] == PrefabFor(mData[mFirstIndex + keep])) keep++;
		while (mRows.Count > keep)
		{
			if (mRows[mRows.Count - 1] != null) NGUITools.Destroy(mRows[mRows.Count - 1]);
			mRows.RemoveAt(mRows.Count - 1);
			mRowDataIndex.RemoveAt(mRowDataIndex.Count - 1);
			mRowPrefabs.RemoveAt(mRowPrefabs.Count - 1);
		}
		while (mRows.Count < count)
		{
			GameObject prefab = PrefabFor(mData[mFirstIndex + mRows.Count]);
			GameObject row = NGUITools.AddChild(parent.gameObject, prefab);
			row.SetActive(true);
			mRows.Add(row);
			mRowPrefabs.Add(prefab);
			mRowDataIndex.Add(-1);
		}
		for (int i = 0; i < count; i++)
		{
			mRowDataIndex[i] = mFirstIndex + i;
			mRows[i].name = "item" + i;
			mRows[i].SendMessage("SetData", mData[mFirstIndex + i], SendMessageOptions.DontRequireReceiver);
		}
		if (table != null) table.Reposition();
	}
}
