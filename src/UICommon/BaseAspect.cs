/*
 * Fits a UI camera to screens narrower than the 2048x1156 layout by scaling its orthographic size.
 * Awake registers the component as the static instance and computes the aspects once, so later
 * screen changes are not picked up.
 */
using UnityEngine;

namespace Telnenex.SailCraft.UICommon
{
    using Camera = UnityEngine.Camera;
    [RequireComponent(typeof(UICamera))]
    public class BaseAspect : MonoBehaviour
    {
        private static BaseAspect mInstance;
        public static BaseAspect Instance
        {
            get
            {
                return mInstance;
            }
        }

        private float standard_width = 2048;
        public float StandardWidth { get { return standard_width; } }
        private float standard_height = 1156;
        public float StandardHeight { get { return standard_height; } }
        private float device_width;
        private float device_height;
        public float adjustor = 0;
        private float standard_aspect;
        public float StandardAspect { get { return standard_aspect; } }
        private float device_aspect;
        public float DeviceAspect { get { return device_aspect; } }

        // Use this for initialization
        void Awake()
        {
            mInstance = this;
            AdjustScale();
        }

        void Destory()
        {
            mInstance = null;
        }

        void AdjustScale()
        {
            device_width = NGUITools.screenSize.x;
            device_height = NGUITools.screenSize.y;
            standard_aspect = standard_width / standard_height;
            device_aspect = device_width / device_height;
            // The standard aspect is about 1.772. A 4:3 screen (1.333) gives an adjustor of about
            // 1.329. A screen of 16:9 or wider gives 1.
            if (device_aspect < standard_aspect)
            {
                adjustor = standard_aspect / device_aspect;
            }
            else
            {
                adjustor = 1;
            }
            // Only adjustors strictly between 0 and 2 are applied. A device aspect below about
            // 0.886 yields 2 or more, and the camera size is then left unchanged.
            if (adjustor < 2 && adjustor > 0)
            {
                GetComponent<Camera>().orthographicSize = adjustor;
            }
        }
    }
}
