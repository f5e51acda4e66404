// Stand-in for NGUI: UIPanel (depth, alpha, area and clip offset; the game's effect-sort list)
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	int mDepth;
	Vector2 mClipOffset;
	readonly List<MonoBehaviour> mUISorts = new List<MonoBehaviour>();

	public int depth { get { return mDepth; } set { mDepth = value; } }
	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

	/// <summary>The panel's area: the screen, in UI units.</summary>
	public float width { get { return ScreenSize().x; } }
	public float height { get { return ScreenSize().y; } }

	public override Vector3[] localCorners
	{
		get
		{
			float x0 = mClipOffset.x - width * 0.5f, x1 = mClipOffset.x + width * 0.5f;
			float y0 = mClipOffset.y - height * 0.5f, y1 = mClipOffset.y + height * 0.5f;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	static Vector2 ScreenSize()
	{
		float h = UIRoot.list.Count > 0 ? UIRoot.list[0].activeHeight : Screen.height;
		float w = Screen.height > 0 ? h * Screen.width / Screen.height : h;
		return new Vector2(w, h);
	}

	/// <summary>True when some part of the widget lies inside the panel's area.</summary>
	public bool IsVisible(UIWidget w)
	{
		if (w == null) return false;
		Vector3[] corners = w.worldCorners;
		Vector3 a = transform.InverseTransformPoint(corners[0]);
		Vector3 b = transform.InverseTransformPoint(corners[2]);
		Vector3[] mine = localCorners;
		return Mathf.Max(a.x, b.x) >= mine[0].x && Mathf.Min(a.x, b.x) <= mine[2].x
			&& Mathf.Max(a.y, b.y) >= mine[0].y && Mathf.Min(a.y, b.y) <= mine[2].y;
	}

	/// <summary>The game's own addition: effects (UIEffectSortBehavior) whose render order follows this panel.</summary>
	public void AddUISort(MonoBehaviour sort) { if (sort != null && !mUISorts.Contains(sort)) mUISorts.Add(sort); }
	public void RemoveUISort(MonoBehaviour sort) { mUISorts.Remove(sort); }

	// Nothing is drawn, so there are no draw calls to rebuild.
	public void Refresh() { }
	public void SetDirty() { }
	public void RebuildAllDrawCalls() { }
	public void ParentHasChanged() { }
}
