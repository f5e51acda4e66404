// Stand-in for NGUI: UIScrollView, SpringPanel, UIDragScrollView, UICenterOnChild and UICenterOnClick (a panel that is moved to scroll its content)
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	bool mHasStart;
	Vector3 mStartPosition;
	Vector2 mStartClipOffset;
	UIPanel mPanel;

	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	/// <summary>How fast the content is moving after a drag; nothing drags here, so it stays zero.</summary>
	public Vector3 currentMomentum = Vector3.zero;
	public OnDragNotification onDragStarted;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	protected virtual void Awake() { KeepStart(); }

	void KeepStart()
	{
		if (mHasStart) return;
		mHasStart = true;
		mStartPosition = transform.localPosition;
		if (panel != null) mStartClipOffset = panel.clipOffset;
	}

	/// <summary>Scrolls back to where the content started.</summary>
	public void ResetPosition()
	{
		KeepStart();
		currentMomentum = Vector3.zero;
		transform.localPosition = mStartPosition;
		if (panel != null) panel.clipOffset = mStartClipOffset;
	}

	/// <summary>Updates the scroll bars from the position; there are none here.</summary>
	public void UpdatePosition() { }
}

public class SpringPanel : MonoBehaviour
{
}

public class UIDragScrollView : MonoBehaviour
{
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;

	public GameObject centeredObject { get; private set; }

	/// <summary>Scrolls the panel above so the target is at its centre, then calls onCenter.</summary>
	public void CenterOn(Transform target)
	{
		if (target == null) return;
		UIPanel p = GetComponentInParent<UIPanel>();
		if (p != null)
		{
			Transform pt = p.transform;
			Vector3 local = pt.InverseTransformPoint(target.position);
			Vector3 offset = new Vector3(local.x - p.clipOffset.x, local.y - p.clipOffset.y, 0f);
			pt.localPosition -= offset;
			p.clipOffset += new Vector2(offset.x, offset.y);
		}
		centeredObject = target.gameObject;
		if (onCenter != null) onCenter(centeredObject);
	}
}

/// <summary>Centres its object in the UICenterOnChild above when clicked.</summary>
public class UICenterOnClick : MonoBehaviour
{
	void OnClick()
	{
		UICenterOnChild center = GetComponentInParent<UICenterOnChild>();
		if (center != null && center.enabled) center.CenterOn(transform);
	}
}
