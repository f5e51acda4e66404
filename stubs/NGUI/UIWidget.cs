// Stand-in for NGUI: UIWidget (a rectangle of a given size, pivot, depth and colour, with the game's own additions) and UIDrawCall
using System;
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Left, BottomLeft, Bottom, Center, Right }
	public enum AspectRatioSource { Free }

	protected Color mColor = Color.white;
	protected Pivot mPivot = Pivot.Center;
	protected int mWidth = 100;
	protected int mHeight = 100;
	protected int mDepth;
	protected Material mMaterial;
	UIPanel mPanel;

	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;

	/// <summary>The game's own addition: draws the widget in grey.</summary>
	public bool grey { get; set; }
	/// <summary>The game's own addition: colour saturation of the widget (1 = full colour).</summary>
	public float saturation { get; set; } = 1f;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); } }
	public int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public virtual Material material { get { return mMaterial; } set { mMaterial = value; } }
	/// <summary>Nothing is drawn, so a widget never has a draw call.</summary>
	public UIDrawCall drawCall { get { return null; } }

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponentInParent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>Where the pivot sits, as a fraction of the size from the bottom-left corner.</summary>
	public Vector2 pivotOffset
	{
		get
		{
			switch (mPivot)
			{
				case Pivot.TopLeft: return new Vector2(0f, 1f);
				case Pivot.Left: return new Vector2(0f, 0.5f);
				case Pivot.BottomLeft: return new Vector2(0f, 0f);
				case Pivot.Bottom: return new Vector2(0.5f, 0f);
				case Pivot.Right: return new Vector2(1f, 0.5f);
				default: return new Vector2(0.5f, 0.5f);
			}
		}
	}

	/// <summary>Bottom-left, top-left, top-right, bottom-right, relative to the widget's transform.</summary>
	public override Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}

	/// <summary>
	/// The game's own addition. The pivot is the game's RelativePivot (Top, TopLeft, Left, ..., Center), taken by its
	/// name: the point of the widget's rectangle it names, relative to the widget's transform.
	/// </summary>
	public Vector3 GetPivotLocalPosition(Enum relativePivot)
	{
		Vector3[] c = localCorners;
		string name = relativePivot.ToString();
		float fx = name.EndsWith("Left") ? 0f : name.EndsWith("Right") ? 1f : 0.5f;
		float fy = name.StartsWith("Top") ? 1f : name.StartsWith("Bottom") ? 0f : 0.5f;
		return new Vector3(Mathf.Lerp(c[0].x, c[2].x, fx), Mathf.Lerp(c[0].y, c[2].y, fy), 0f);
	}

	/// <summary>The game's own addition: the named point of the widget in world space, moved by an offset in the widget's space.</summary>
	public Vector3 GetPivotWorldPosition(Enum relativePivot, Vector3 offset = default(Vector3))
	{
		return transform.TransformPoint(GetPivotLocalPosition(relativePivot) + offset);
	}

	/// <summary>The game's own addition: moves the widget so that its named point lies at the given world position.</summary>
	public void AttachPoint(Enum relativePivot, Vector3 position)
	{
		transform.position += position - GetPivotWorldPosition(relativePivot);
	}

	/// <summary>
	/// The game's own addition: moves the widget back inside the screen (the UI root's area), keeping the given
	/// margins (in UI units) from the left, top, right and bottom edges.
	/// </summary>
	public void RestrictInScreen(int left = 0, int top = 0, int right = 0, int bottom = 0)
	{
		UIRoot root = UIRoot.list.Count > 0 ? UIRoot.list[0] : GetComponentInParent<UIRoot>();
		if (root == null) return;
		Transform rt = root.transform;
		float halfH = root.activeHeight * 0.5f;
		float halfW = Screen.height > 0 ? halfH * Screen.width / Screen.height : halfH;
		Vector3[] wc = worldCorners;
		Vector3 bl = rt.InverseTransformPoint(wc[0]);
		Vector3 tr = rt.InverseTransformPoint(wc[2]);
		float minX = -halfW + Mathf.Abs(left), maxX = halfW - Mathf.Abs(right);
		float minY = -halfH + Mathf.Abs(bottom), maxY = halfH - Mathf.Abs(top);
		Vector3 shift = Vector3.zero;
		if (tr.x > maxX) shift.x = maxX - tr.x;
		if (bl.x + shift.x < minX) shift.x = minX - bl.x;
		if (tr.y > maxY) shift.y = maxY - tr.y;
		if (bl.y + shift.y < minY) shift.y = minY - bl.y;
		if (shift != Vector3.zero) transform.position = rt.TransformPoint(rt.InverseTransformPoint(transform.position) + shift);
	}
}

/// <summary>A batch of widgets drawn together; nothing is drawn here, so only its render queue is kept.</summary>
public class UIDrawCall : MonoBehaviour
{
	public int renderQueue = 3000;
}
