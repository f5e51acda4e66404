/*
 * Turns a box collider into a center line along its longer horizontal side and offers helpers that
 * place points against its long faces. Start measures the collider at world scale and picks the
 * longer of its x and z extents as the line's axis. It then stores world-space start, end and
 * center points, the unit direction and a normal perpendicular to the line. The query methods
 * project a point onto that line and push it out sideways by half the box width, adding a radius
 * in GetUnitPositionContactWithPlane. Until Start has found a BoxCollider the public properties
 * return Vector3.zero.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Utils {
    /// <summary>
    /// ExecuteInEditMode lets Start run in the editor as well, so the gizmos appear without
    /// entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class BoxColliderPlaneDirectionControl : MonoBehaviour {
        private BoxCollider mCollider;

        /// <summary>
        /// Set only after Start finds a BoxCollider; the properties and OnDrawGizmos check it, but
        /// the query methods do not.
        /// </summary>
        private bool mStarted = false;

        private Vector3 mStartPoint;

        private Vector3 mEndPoint;

        private Vector3 mCenterPoint;

        private float mLength;

        private float mWidth;

        private float mHeight;

        public Vector3 StartPoint {
            get {
                if (mStarted) {
                    return mStartPoint;
                }
                return Vector3.zero;
            }
        }

        public Vector3 EndPoint {
            get {
                if (mStarted) {
                    return mEndPoint;
                }
                return Vector3.zero;
            }
        }

        public Vector3 CenterPoint {
            get {
                if (mStarted) {
                    return mCenterPoint;
                }
                return Vector3.zero;
            }
        }

        private Vector3 _direction;
        public Vector3 Direction {
            get {
                if (!mStarted) {
                    return Vector3.zero;
                }
                return _direction;
            }
        }

        private Vector3 _planeNormal;
        public Vector3 PlaneNormal {
            get {
                if (!mStarted) {
                    return Vector3.zero;
                }
                return _planeNormal;
            }
        }
        private void Start() {
            mCollider = this.GetComponent<BoxCollider>();
            if (mCollider != null) {
                // halfSize stays in local units because TransformPoint applies the scale later;
                // the scaled copy only decides which axis is longer and supplies the world length,
                // width and height.
                Vector3 halfSize = mCollider.size / 2f;
                halfSize.y = 0f;
                Vector3 scaledSize = Vector3.Scale(mCollider.size, this.transform.lossyScale);
                mHeight = scaledSize.y;
                Vector3 halfScaledSize = scaledSize / 2f;
                halfScaledSize.y = 0;

                // Example: size (4,1,2) with lossyScale (1,1,3) scales to (4,1,6), so z is longer,
                // giving mLength 6, mWidth 4 and halfSize (0,0,1), with local ends at center ∓
                // (0,0,1). On a tie, x wins.
                float max = Mathf.Max(halfScaledSize.x, halfScaledSize.z);
                if (halfScaledSize.x == max) {
                    halfScaledSize.z = 0;
                    halfSize.z = 0;
                    mLength = scaledSize.x;
                    mWidth = scaledSize.z;
                }
                else {
                    halfScaledSize.x = 0;
                    halfSize.x = 0;
                    mLength = scaledSize.z;
                    mWidth = scaledSize.x;
                }

                var halfLocalStartPoint = mCollider.center - halfSize;
                mStartPoint = this.transform.TransformPoint(halfLocalStartPoint);
                var halfLocalEndPosition = mCollider.center + halfSize;
                mEndPoint = this.transform.TransformPoint(halfLocalEndPosition);
                _direction = (mEndPoint - mStartPoint).normalized;
                // The cross product with world up gives a unit vector perpendicular to both the
                // line and up, pointing out of one long face.
                _planeNormal = Vector3.Cross(_direction, Vector3.up).normalized;
                mCenterPoint = (mStartPoint + mEndPoint)/2f;
                mStarted = true;
            }
        } 

        public Vector3 GetPointOnPlane(Vector3 point) {
            var normal = GetPlaneContactPointNormal(point);
            // The result sits level with the line's midpoint rather than the projected point, half
            // a width to the point's side; e.g. width 4 puts it 2 units from mCenterPoint.
            return mCenterPoint + normal * mWidth / 2f; 
        }

        public Vector3 GetUnitPositionContactWithPlane(Vector3 point, float radius) {
            var contactPoint = Math3d.ProjectPointOnLine(mCenterPoint, _direction, point);

            var originNormal = point - contactPoint;
            var contactPointNormal = Vector3.ProjectOnPlane(originNormal, Vector3.up).normalized;
            // The unit's position ends width/2 + radius from the line, so a sphere of that radius
            // just touches the face; with width 4 and radius 0.5 that is 2.5 units out.
            return contactPoint + contactPointNormal * (mWidth / 2 + radius);
        }

        public Vector3 GetPlaneContactPointNormal(Vector3 point) {
            var contactPoint = Math3d.ProjectPointOnLine(mCenterPoint, _direction, point);

            var originNormal = point - contactPoint;
            // Only the horizontal part of the offset counts; a point on the line, or straight
            // above or below it, gives a zero vector, because Unity's normalized returns zero for
            // near-zero input.
            var contactPointNormal = Vector3.ProjectOnPlane(originNormal, Vector3.up).normalized;
            return contactPointNormal;
        }
         

        /// <summary>
        /// Draws the line in green, with red and blue spheres marking the start and end points.
        /// </summary>
        private void OnDrawGizmos() {
            if (mStarted) {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(mStartPoint, mEndPoint);
                Gizmos.DrawSphere(mCenterPoint, 0.1f);


                Gizmos.color = Color.red;
                Gizmos.DrawSphere(mStartPoint, 0.1f);

                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(mEndPoint, 0.1f);
            }
        }
    } 
}
