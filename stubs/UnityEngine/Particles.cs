// Stand-in for the Unity engine: ParticleSystem and its modules (settings are kept; no particle is ever emitted)
namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0 }
    public enum ParticleSystemSimulationSpace { Local = 0 }

    public class ParticleSystem : Component
    {
        bool mPlaying;
        float mPlayStart;
        internal float mDuration = 5f, mStartDelay, mStartLifetime = 5f, mRateOverTime = 10f;
        internal bool mLoop = true;
        internal ParticleSystemSimulationSpace mSpace;
        internal Burst[] mBursts = new Burst[0];

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public float time { get; set; }
        /// <summary>
        /// This is always 0 because nothing is ever emitted; Unity reports the live particles.
        /// GetParticles below likewise copies none.
        /// </summary>
        public int particleCount { get { return 0; } }
        public void Play(bool withChildren = true) { mPlaying = true; mPlayStart = Time.time; }
        public void Stop(bool withChildren = true) { mPlaying = false; }
        public void Clear(bool withChildren = true) { }
        /// <summary>Playing and (looping, or within delay + duration + lifetime of Play).</summary>
        public bool IsAlive(bool withChildren = true) { return mPlaying && (mLoop || Time.time < mPlayStart + mStartDelay + mDuration + mStartLifetime); }
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct Burst
        {
            /// <summary>
            /// Only minCount is kept; the time and maxCount arguments are dropped, unlike Unity's
            /// Burst, which stores all three.
            /// </summary>
            public Burst(float time, short minCount, short maxCount) { this.minCount = minCount; }
            public short minCount { get; set; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { MinMaxCurve c = new MinMaxCurve(); c.constant = constant; return c; }
        }

        public struct MainModule
        {
            readonly ParticleSystem mSystem;
            internal MainModule(ParticleSystem system) { mSystem = system; }
            public float duration { get { return mSystem.mDuration; } }
            public bool loop { get { return mSystem.mLoop; } set { mSystem.mLoop = value; } }
            public MinMaxCurve startDelay { get { return mSystem.mStartDelay; } set { mSystem.mStartDelay = value.constant; } }
            public MinMaxCurve startLifetime { get { return mSystem.mStartLifetime; } set { mSystem.mStartLifetime = value.constant; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return mSystem.mSpace; } set { mSystem.mSpace = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem mSystem;
            internal EmissionModule(ParticleSystem system) { mSystem = system; }
            public MinMaxCurve rateOverTime { get { return mSystem.mRateOverTime; } set { mSystem.mRateOverTime = value.constant; } }
            public int burstCount { get { return mSystem.mBursts.Length; } }
            public int GetBursts(Burst[] bursts) { int n = System.Math.Min(bursts.Length, mSystem.mBursts.Length); System.Array.Copy(mSystem.mBursts, bursts, n); return n; }
            public void SetBursts(Burst[] bursts) { mSystem.mBursts = (Burst[])bursts.Clone(); }
        }
    }
}
