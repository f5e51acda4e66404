using System;
using UnityEngine;

namespace Telnenex.SailCraft.Patrol
{
    /// <summary>
    /// Flies its object from pointA to pointB along a parabola over time seconds, then calls
    /// onFinished once and stops. The arc rises a quarter of the distance between the two points
    /// above the straight line; the end points are read every frame, so the flight follows them
    /// if they move.
    /// </summary>
    public class ParabolaMoveMotor : MonoBehaviour
    {
        private const float HEIGHT_PER_DISTANCE = 0.25f;

        public Transform pointA;
        public Transform pointB;
        public float time;
        public Action onFinished;

        private float mElapsed;

        /// <summary>
        /// Gets the motor on go, adding one if it has none, and starts a new flight from the
        /// beginning.
        /// </summary>
        public static ParabolaMoveMotor Get(GameObject go)
        {
            ParabolaMoveMotor motor = go.GetComponent<ParabolaMoveMotor>();
            if (motor == null)
            {
                motor = go.AddComponent<ParabolaMoveMotor>();
            }
            motor.mElapsed = 0f;
            motor.enabled = true;
            return motor;
        }

        void Update()
        {
            if (pointA == null || pointB == null)
            {
                return;
            }

            mElapsed += Time.deltaTime;
            float t = time > 0f ? Mathf.Clamp01(mElapsed / time) : 1f;

            Vector3 from = pointA.position;
            Vector3 to = pointB.position;
            float height = Vector3.Distance(from, to) * HEIGHT_PER_DISTANCE;
            // 4t(1 - t) is 0 at both ends and 1 half-way, so the top of the arc is at height.
            transform.position = Vector3.Lerp(from, to, t) + Vector3.up * (height * 4f * t * (1f - t));

            if (t >= 1f)
            {
                enabled = false;
                if (onFinished != null)
                {
                    onFinished();
                }
            }
        }
    }
}
