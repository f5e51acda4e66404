// Stand-in for FingerGestures: the manager (its global touch filter) and the screen raycaster's settings
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
    public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);

    /// <summary>Decides whether a touch at a screen position is taken at all.</summary>
    public static GlobalTouchFilterDelegate GlobalTouchFilter;
}

public class ScreenRaycaster : MonoBehaviour
{
    /// <summary>The cameras that touches are cast through; slot 0 is the main camera's.</summary>
    public Camera[] Cameras = new Camera[1];
    public LayerMask IgnoreLayerMask;
}
