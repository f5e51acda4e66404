// Stand-in for DOTween: the DOTween entry points and the frame driver that advances live tweens by engine time
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> sTweens = new List<Tween>();
        private static DOTweenDriver sDriver;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (sDriver == null)
            {
                if ((object)sDriver != null)
                {
                    sTweens.Clear();   // the engine was reset: the old tweens went with it
                }
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                sDriver = go.AddComponent<DOTweenDriver>();
            }
            sTweens.Add(tween);
            return tween;
        }

        /// <summary>
        /// Tweens here always move by scaled Time.deltaTime from the driver's Update, unlike
        /// DOTween, where SetUpdate can choose LateUpdate, FixedUpdate or time that ignores the
        /// time scale.
        /// </summary>
        internal static void Update(float deltaTime)
        {
            Tween[] live = sTweens.ToArray();
            foreach (Tween t in live)
            {
                if (!t.mSequenced)
                {
                    t.Advance(deltaTime);
                }
            }
            sTweens.RemoveAll(t => t.mKilled || t.mSequenced);
        }

        private static List<Tween> Find(object targetOrId)
        {
            return sTweens.FindAll(t => !t.mKilled && !t.mSequenced && t.Matches(targetOrId));
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(getter, setter, endValue, duration, Lerp.Float, Lerp.AddFloat));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Add(new ValueTweener<int>(getter, setter, endValue, duration, Lerp.Int, (a, b) => a + b));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, Lerp.Vector, Lerp.AddVector));
        }

        /// <summary>A tween of a plain value from startValue to endValue, handed to the setter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(setter, startValue, endValue, duration, Lerp.Float, Lerp.AddFloat));
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        /// <summary>
        /// This returns nothing, unlike DOTween's Kill, which returns how many tweens it killed.
        /// </summary>
        public static void Kill(object targetOrId, bool complete = false)
        {
            foreach (Tween t in Find(targetOrId))
            {
                t.Kill(complete);
            }
        }

        internal static void Complete(object targetOrId)
        {
            foreach (Tween t in Find(targetOrId))
            {
                t.Complete();
            }
        }

        public static bool IsTweening(object targetOrId)
        {
            return Find(targetOrId).Exists(t => !t.mComplete);
        }

        public static void Restart(object id, bool includeDelay = true)
        {
            foreach (Tween t in Find(id))
            {
                t.DoRestart(includeDelay);
            }
        }

        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in sTweens.ToArray())
            {
                t.Kill(false);
            }
            sTweens.Clear();
            if (destroy && sDriver != null)
            {
                Object.Destroy(sDriver.gameObject);
                sDriver = null;
            }
        }
    }

    /// <summary>Advances the live tweens once a frame by Time.deltaTime.</summary>
    internal sealed class DOTweenDriver : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    internal static class Lerp
    {
        public static float Float(float a, float b, float t) { return a + (b - a) * t; }
        public static float AddFloat(float a, float b) { return a + b; }
        public static int Int(int a, int b, float t) { return (int)System.Math.Round(a + (b - a) * (double)t); }
        public static Vector3 Vector(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
        public static Vector3 AddVector(Vector3 a, Vector3 b) { return a + b; }
        public static Color Colour(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
        public static Color AddColour(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }

        /// <summary>Moves each end angle by whole turns to within 180 degrees of the start angle.</summary>
        public static Vector3 ShortestAngles(Vector3 start, Vector3 end)
        {
            return new Vector3(start.x + Delta(start.x, end.x), start.y + Delta(start.y, end.y), start.z + Delta(start.z, end.z));
        }

        private static float Delta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }
    }
}
