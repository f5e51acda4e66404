// Stand-in for an NGUI add-on: the in-house recycling scroll view (UISuperScrollView, UISuperScrollViewImpl, UISuperScrollViewItem, UISuperWrapContent)
using System.Collections.Generic;
using UnityEngine;

/// <summary>The scroll view the recycling list is dragged with.</summary>
public class UISuperScrollView : UIScrollView
{
}

/// <summary>Shows a list of any length with the few item objects under its wrap content, each showing one index of the list.</summary>
public class UISuperScrollViewImpl : MonoBehaviour
{
	public delegate void OnItemDelegate(GameObject go, int finalIndex);

	/// <summary>Called to fill an item object with the list entry at finalIndex.</summary>
	public OnItemDelegate _onInitializeItemDelegate;
	/// <summary>Called when an item object is clicked.</summary>
	public OnItemDelegate _onClickItemDelegate;

	public UIScrollView ScrollView { get { return GetComponent<UIScrollView>(); } }
	public UISuperWrapContent SuperWrapContent { get { return GetComponentInChildren<UISuperWrapContent>(true); } }

	/// <summary>Shows count entries (from index 0), optionally scrolling back to the start first.</summary>
	public void RefreshScrollView(int count, bool resetPosition)
	{
		if (resetPosition && ScrollView != null) ScrollView.ResetPosition();
		UISuperWrapContent wrap = SuperWrapContent;
		if (wrap != null) wrap.Fill(this, count);
	}

	/// <summary>The item object showing the given index, or null when none does.</summary>
	public UISuperScrollViewItem GetItem(int finalIndex)
	{
		UISuperWrapContent wrap = SuperWrapContent;
		if (wrap == null) return null;
		Transform t = wrap.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			UISuperScrollViewItem item = child.GetComponent<UISuperScrollViewItem>();
			if (item != null && child.gameObject.activeSelf && item.finalIndex == finalIndex) return item;
		}
		return null;
	}

	internal void InitializeItem(UISuperScrollViewItem item)
	{
		if (_onInitializeItemDelegate != null) _onInitializeItemDelegate(item.gameObject, item.finalIndex);
	}

	internal void ClickItem(UISuperScrollViewItem item)
	{
		if (_onClickItemDelegate != null) _onClickItemDelegate(item.gameObject, item.finalIndex);
	}
}

/// <summary>One item object of the list: the index it shows.</summary>
public class UISuperScrollViewItem : MonoBehaviour
{
	public int finalIndex;

	/// <summary>Sent by the UI when the item is clicked.</summary>
	public void OnClick()
	{
		UISuperScrollViewImpl impl = GetComponentInParent<UISuperScrollViewImpl>();
		if (impl != null) impl.ClickItem(this);
	}
}

/// <summary>Holds the item objects (its children) and lays them out one _itemSize apart.</summary>
public class UISuperWrapContent : MonoBehaviour
{
	/// <summary>How many entries the list shows.</summary>
	public int _dataCount;

	/// <summary>The distance between two items.</summary>
	public int _itemSize = 100;
	/// <summary>Items run left to right; otherwise top to bottom.</summary>
	public bool horizontal;

	List<Transform> Children()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i));
		return list;
	}

	/// <summary>Gives the first count children the indices 0, 1, ... and fills them; the other children are hidden.</summary>
	internal void Fill(UISuperScrollViewImpl impl, int count)
	{
		_dataCount = count;
		List<Transform> children = Children();
		for (int i = 0; i < children.Count; i++)
		{
			UISuperScrollViewItem item = children[i].gameObject.AddMissingComponent<UISuperScrollViewItem>();
			item.finalIndex = i;
			children[i].gameObject.SetActive(i < count);
		}
		SortBasedOnChildrenList();
		for (int i = 0; i < children.Count && i < count; i++) impl.InitializeItem(children[i].GetComponent<UISuperScrollViewItem>());
	}

	/// <summary>Puts each child at its item's index times the item size.</summary>
	public void SortBasedOnChildrenList()
	{
		List<Transform> children = Children();
		for (int i = 0; i < children.Count; i++)
		{
			UISuperScrollViewItem item = children[i].GetComponent<UISuperScrollViewItem>();
			int index = item != null ? item.finalIndex : i;
			Vector3 pos = children[i].localPosition;
			children[i].localPosition = horizontal ? new Vector3(index * _itemSize, pos.y, pos.z) : new Vector3(pos.x, -index * _itemSize, pos.z);
		}
	}

	/// <summary>Fills every shown item again with the entry it shows.</summary>
	public void ForceWrapContent()
	{
		UISuperScrollViewImpl impl = GetComponentInParent<UISuperScrollViewImpl>();
		if (impl == null) return;
		List<Transform> children = Children();
		for (int i = 0; i < children.Count; i++)
		{
			UISuperScrollViewItem item = children[i].GetComponent<UISuperScrollViewItem>();
			if (item != null && children[i].gameObject.activeSelf) impl.InitializeItem(item);
		}
	}

	/// <summary>Lays the items out again and refills them.</summary>
	public void ResetContent()
	{
		SortBasedOnChildrenList();
		ForceWrapContent();
	}

	/// <summary>Scrolls back to the start when all the entries fit in the panel.</summary>
	public void ConstrainWithinPanel()
	{
		UIScrollView sv = GetComponentInParent<UIScrollView>();
		if (sv == null || sv.panel == null) return;
		float room = horizontal ? sv.panel.width : sv.panel.height;
		if ((float)_dataCount * _itemSize <= room) sv.ResetPosition();
	}
}
