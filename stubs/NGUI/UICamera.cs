// Stand-in for NGUI: UICamera, the camera that sends input to the UI (its static event delegates and current touch)
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always }

	/// <summary>The touch (or mouse button) being processed.</summary>
	public class MouseOrTouch
	{
		public Vector2 delta;
		public GameObject dragged;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	public delegate void VoidDelegate(GameObject go);
	public delegate void OnCustomInput();

	static readonly List<UICamera> mList = new List<UICamera>();

	public static VoidDelegate onClick;
	public static VoidDelegate onDragStart;
	public static OnCustomInput onCustomInput;

	/// <summary>Set only while an input event is being handled.</summary>
	public static MouseOrTouch currentTouch;
	public static Camera currentCamera;
	/// <summary>Where the touch last reached the UI, in the world.</summary>
	public static Vector3 lastWorldPosition;

	/// <summary>The camera of the first enabled UICamera.</summary>
	public static Camera mainCamera
	{
		get { return mList.Count > 0 ? mList[0].GetComponent<Camera>() : null; }
	}

	protected virtual void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }
	protected virtual void OnDisable() { mList.Remove(this); }
}
