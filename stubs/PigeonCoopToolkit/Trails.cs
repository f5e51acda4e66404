// Stand-in for Pigeon Coop Toolkit's trails: the trail point base class and the trail's settings (no trail is drawn here)
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class PCTrailPoint
    {
        public Vector3 Position;
        private float mTimeActive;

        public PCTrailPoint()
        {
        }

        /// <summary>Ages the point by deltaTime.</summary>
        public virtual void Update(float deltaTime)
        {
            mTimeActive += deltaTime;
        }
    }

    public class TrailSettings
    {
        public bool UsingSimpleColor;
        public Color SimpleColorOverLifeStart = Color.white;
        public Color SimpleColorOverLifeEnd = Color.white;
        public Gradient ColorOverLife = new Gradient();
        public AnimationCurve SizeOverLife = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
    }

    public class Trail : MonoBehaviour
    {
        public TrailSettings TrailData = new TrailSettings();
    }
}
