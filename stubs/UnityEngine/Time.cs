// Stand-in for the Unity engine: Time, advanced by EngineLoop.Frame (engine time only, so runs are repeatable)
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; }
        public static float fixedDeltaTime { get; set; }

        static Time() { Reset(); }

        internal static void Reset()
        {
            time = deltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            // Advanced by the dt passed in rather than read from a real clock, so it runs with
            // engine time, unlike Unity, where realtimeSinceStartup follows wall-clock time.
            realtimeSinceStartup += dt;
            frameCount++;
        }
    }
}
