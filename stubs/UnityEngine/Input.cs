// Stand-in for the Unity engine: Input (no touches, no keys), Touch and the input enums
namespace UnityEngine
{
    public enum TouchPhase { Ended = 3 }
    public enum KeyCode { Escape = 27 }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static int touchCount { get { return 0; } }
        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }
}
