// Stand-in for NGUI: UIRect, the base of widgets and panels (anchors, corners, alpha)
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	/// <summary>Called on every update while the rect is anchored to something.</summary>
	public Action onAnchored;

	public Transform cachedTransform { get { return transform; } }

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	public abstract float alpha { get; set; }
	public abstract Vector3[] localCorners { get; }

	public virtual Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			for (int i = 0; i < corners.Length; i++) corners[i] = transform.TransformPoint(corners[i]);
			return corners;
		}
	}

	protected virtual void Update()
	{
		if (isAnchored && onAnchored != null) onAnchored();
	}
}
