// Stand-in for NGUI: UIViewport, the UI anchors and camera a 3D view follows (nothing is drawn, so no viewport is fitted)
using UnityEngine;

public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
}
