/*
 * Orbits a camera rig around a center point each frame and provides two strengths of DOTween
 * screen shake. LateUpdate turns pvpCameraParent around center about world up and then points it
 * at center. PvpSearchShipMotor calls ShakeScreenNormal or ShakeScreenStrong when a cannonball
 * lands, and rotateOnShaking decides whether the camera or the rig is shaken.
 */
using UnityEngine;
using DG.Tweening;

namespace Telnenex.SailCraft.Patrol
{
    using Camera = UnityEngine.Camera;
    public class PvpSearchMotor : MonoBehaviour 
    {
        private Vector3 distance;

        public Transform pvpCameraParent;

        public Camera pvpCamera;

        public bool rotateOnShaking = true;

        public Transform center;
        
        public float angular;

        public bool shakeScreen = true;
        public bool rotateScreen = true;
		
        void OnEnable()
        {
            distance = pvpCameraParent.position - center.position;
        }

        void LateUpdate ()
        {
            if(rotateScreen && pvpCameraParent != null)
            {
                // RotateAround keeps the rig's distance to center while moving it along a circle
                // about world up, and LookAt then turns it back toward center.
                pvpCameraParent.transform.RotateAround(center.position, Vector3.up, angular * Time.fixedDeltaTime);
                pvpCameraParent.transform.LookAt(center);
            }
       	}

        public void ShakeScreenNormal()
        {
            if(shakeScreen)
            {
                if (rotateOnShaking)
                {
                    // Shaking the child camera for 0.5 s with fade-out leaves the rig's orbit
                    // untouched. The else branch instead tweens the rig transform that
                    // RotateAround also moves every frame.
                    pvpCamera.DOShakePosition(0.5f, new Vector3(0.5f, 0.5f, 0.5f), 100, 90f, true);
                }
                else
                {
                   pvpCameraParent.DOShakePosition(0.5f, new Vector3(0.5f, 0.5f, 0.5f), 100, 90f, false,true);
                }
            }
        }

        public void ShakeScreenStrong()
        {
            if(shakeScreen)
            {
                if (rotateOnShaking) 
                {
                    // This is the same as the normal shake, with a strength of 0.8 per axis
                    // instead of 0.5.
                    pvpCamera.DOShakePosition(0.5f, new Vector3(0.8f, 0.8f, 0.8f), 100, 90f, true);
                }
                else
                {
                    pvpCameraParent.DOShakePosition(0.5f, new Vector3(0.8f, 0.8f, 0.8f), 100, 90f, false, true);
                }
            }
        }
       
    }

}
