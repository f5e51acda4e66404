/*
 * A trail point that drifts on each update: after the base update, Position moves by RandomVec
 * scaled by deltaTime.
 */
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class SmokeTrailPoint : PCTrailPoint
    {
        public Vector3 RandomVec;

        public SmokeTrailPoint()
            : base() { }


        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            Position += RandomVec * deltaTime;
        }

    }
}
