// Stand-in for FingerGestures: the gesture and finger-event data the game's handlers read (no input device here: only a caller fills and sends them)
using UnityEngine;

public enum ContinuousGesturePhase
{
    Started,
    Updated,
    Ended
}

public class Gesture
{
    public Vector2 Position;
    public GameObject Selection;
    public GameObject StartSelection;
}

public class TapGesture : Gesture
{
}

public class LongPressGesture : Gesture
{
}

public class DragGesture : Gesture
{
    public ContinuousGesturePhase Phase;
    public Vector2 DeltaMove;
}

public class PinchGesture : Gesture
{
    public ContinuousGesturePhase Phase;
    public float Gap;
}

public class TwistGesture : Gesture
{
    public ContinuousGesturePhase Phase;
    public float DeltaRotation;
}

public class FingerEvent
{
    public GameObject Selection;
}

public class FingerDownEvent : FingerEvent
{
}

public class FingerUpEvent : FingerEvent
{
}
