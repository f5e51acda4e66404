// Stand-in for NGUI: UIGrid and UITable, which lay out their active children in rows on Reposition
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>Children per row; 0 puts them all on one row.</summary>
	public int maxPerLine;
	public bool repositionNow;

	/// <summary>The active children, in hierarchy order.</summary>
	List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	/// <summary>Puts the n-th active child at column n % maxPerLine, row n / maxPerLine, rows going down.</summary>
	public virtual void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++)
		{
			int x = maxPerLine > 0 ? i % maxPerLine : i;
			int y = maxPerLine > 0 ? i / maxPerLine : 0;
			list[i].localPosition = new Vector3(cellWidth * x, -cellHeight * y, list[i].localPosition.z);
		}
	}

	protected virtual void Start() { Reposition(); }
	protected virtual void Update() { if (repositionNow) Reposition(); }
}

public class UITable : UIWidgetContainer
{
	/// <summary>Children per row; 0 puts each child on its own row.</summary>
	public int columns;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow;

	/// <summary>
	/// Puts the active children in rows, each child as wide and high as the widgets it holds; a row is as high as its
	/// highest child and a column as wide as its widest.
	/// </summary>
	public virtual void Reposition()
	{
		repositionNow = false;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		int cols = columns > 0 ? columns : 1;
		int rows = (list.Count + cols - 1) / cols;
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];
		Vector2[] sizes = new Vector2[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			sizes[i] = ChildSize(list[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], sizes[i].x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], sizes[i].y);
		}
		float y = 0f;
		for (int r = 0; r < rows; r++)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; c++)
			{
				Transform t = list[r * cols + c];
				t.localPosition = new Vector3(x + padding.x, y - padding.y, t.localPosition.z);
				x += colWidth[c] + padding.x * 2f;
			}
			y -= rowHeight[r] + padding.y * 2f;
		}
	}

	static Vector2 ChildSize(Transform t)
	{
		Vector2 size = Vector2.zero;
		UIWidget[] widgets = t.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < widgets.Length; i++)
		{
			size.x = Mathf.Max(size.x, widgets[i].width);
			size.y = Mathf.Max(size.y, widgets[i].height);
		}
		return size;
	}

	protected virtual void Start() { Reposition(); }
	protected virtual void Update() { if (repositionNow) Reposition(); }
}
