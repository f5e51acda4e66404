// Stand-in for the Unity engine: Mathf, Random and LayerMask
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int i) { return Math.Abs(i); }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
    }

    public static class Random
    {
        /// <summary>
        /// Unity's float Range can return max itself. The float Range here scales NextDouble, which
        /// stays below 1, so it never returns max.
        /// </summary>
        static System.Random sRandom = new System.Random();
        internal static void Reset() { sRandom = new System.Random(); }
        /// <summary>An int between min (included) and max (excluded); max when max &lt;= min.</summary>
        public static int Range(int min, int max) { return max <= min ? min : sRandom.Next(min, max); }
        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max) { return min + (float)sRandom.NextDouble() * (max - min); }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> sLayers = new Dictionary<string, int>();
        public int value { get; set; }
        internal static void Reset() { lock (sLayers) sLayers.Clear(); }
        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { LayerMask m = new LayerMask(); m.value = v; return m; }

        /// <summary>The built-in layers have their fixed numbers; the project's own layers get 8, 9, ... in the order they are first asked for.</summary>
        public static int NameToLayer(string layerName)
        {
            lock (sLayers)
            {
                if (sLayers.Count == 0)
                {
                    sLayers["Default"] = 0; sLayers["TransparentFX"] = 1; sLayers["Ignore Raycast"] = 2; sLayers["Water"] = 4; sLayers["UI"] = 5;
                }
                int layer;
                if (!sLayers.TryGetValue(layerName, out layer))
                {
                    // Unity gives -1 for any name the project has not defined. Here an unknown
                    // name gets the next number instead. After the five built-in layers, Count is
                    // 5, so the first new name gets max(8, 8) = 8 and the next gets 9, until 31 is
                    // passed.
                    layer = Math.Max(8, sLayers.Count + 3);
                    if (layer > 31) return -1;
                    sLayers[layerName] = layer;
                }
                return layer;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
