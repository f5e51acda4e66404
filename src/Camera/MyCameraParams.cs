/*
 * Holds camera tuning values that are set on the object and also run in the editor: a look-at
 * point, a rectangle on the XZ plane that bounds it, a direction, and a distance vector whose x
 * and y limit z. ValidLookAt and ValidDisatance clamp those values in place when called, and a
 * gizmo draws the rectangle while the object is selected.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Camera {
    [ExecuteInEditMode]
    public class MyCameraParams : MonoBehaviour {
        public Vector3 _distance;
        public Vector3 _lookAt;
        public Vector3 _lookAtMin;
        public Vector3 _lookAtMax;
        public Vector3 _dir;
        public bool NeedCheckDistance = true;
        // Use this for initialization
        void Start() {
        }

        // Update is called once per frame
        void Update() {
        }

        void OnDrawGizmosSelected() {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, _lookAt);

            // The two corners built here sit at y = 0, while _lookAtMin and _lookAtMax keep their
            // own y.
            Gizmos.DrawLine(_lookAtMin, new Vector3(_lookAtMin.x, 0, _lookAtMax.z));
            Gizmos.DrawLine(_lookAtMin, new Vector3(_lookAtMax.x, 0, _lookAtMin.z));
            Gizmos.DrawLine(_lookAtMax, new Vector3(_lookAtMin.x, 0, _lookAtMax.z));
            Gizmos.DrawLine(_lookAtMax, new Vector3(_lookAtMax.x, 0, _lookAtMin.z));

        }

        public void ValidLookAt() {
            if (_lookAt.x < _lookAtMin.x) {
                _lookAt.x = _lookAtMin.x;
            }
            if (_lookAt.z < _lookAtMin.z) {
                _lookAt.z = _lookAtMin.z;
            }
            if (_lookAt.x > _lookAtMax.x) {
                _lookAt.x = _lookAtMax.x;
            }
            if (_lookAt.z > _lookAtMax.z) {
                _lookAt.z = _lookAtMax.z;
            }
        }

        public void ValidDisatance() {
            if (NeedCheckDistance) {
                // Clamps z into [x, y]. For example, distance (5, 20, 30) ends with z = 20. If x >
                // y, the Min step runs last, so z ends equal to y.
                _distance.z = Mathf.Max(_distance.z, _distance.x);
                _distance.z = Mathf.Min(_distance.z, _distance.y);
            }
        }
    }
}
