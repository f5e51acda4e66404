// Stand-in for the Unity engine: Input (the back key and the touch that the host's input file gives), Touch and the input enums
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
        /// <summary>Set by the host while a touch of its input file ends, else empty.</summary>
        public static Touch[] touches = new Touch[0];
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touches.Length) throw new System.ArgumentException("Index out of bounds.");
            return touches[index];
        }
        /// <summary>Set by the host for the one frame in which its input file's key goes down, else null.</summary>
        public static KeyCode? keyDown;
        public static bool GetKeyDown(KeyCode key) { return keyDown == key; }
    }
}
