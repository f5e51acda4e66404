/*
 * Each frame, moves this object to a target plus a fixed offset. A set target transform's world
 * position overrides the stored position, and the sum is assigned without any camera conversion.
 */
using UnityEngine;
using Telnenex.SailCraft.Camera;

namespace Telnenex.SailCraft.Game.UI
{
	public class UIFollow2DPosition : MonoBehaviour {
        public Vector3 _targetPosition;

        public Transform _targetTransform;

        public Vector3 _offset3d;

		void Update () {
            Follow();
        }

        public void Follow()
        {
            if (_targetTransform != null)
            {
                this._targetPosition = _targetTransform.position;
            }
            
            Vector3 targetPositionInScreen = _targetPosition + _offset3d;
            this.transform.position = targetPositionInScreen;
        }


    }
}
