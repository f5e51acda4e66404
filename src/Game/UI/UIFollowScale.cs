/*
 * Scales this object each frame from the main camera's MyCameraParams. The further _distance.z
 * lies from x toward y, the closer the scale moves from _maxScale to _minScale.
 */
using Telnenex.SailCraft.Camera;

using UnityEngine;


namespace Telnenex.SailCraft.Game.UI
{
    public class UIFollowScale : MonoBehaviour
    {

        private MyCameraParams _myc;

        public float _minScale = 0.7f;
        public float _maxScale = 1.2f;

        private Vector3 _scale = new Vector3(1, 1, 1);

        void Start()
        {
            _myc = UnityEngine.Camera.main.GetComponent<MyCameraParams>();
        }

        void Update()
        {
            if (_myc != null)
            {
                if (_myc._distance.y - _myc._distance.x != 0)
                {
                    // Example: x = 10, y = 30 and z = 20 give percent 0.5, so scale = |(0.7 - 1.2)
                    // * 0.5 + 1.2| = 0.95. A zero range falls back to a scale of 1.
                    float percent = (_myc._distance.z - _myc._distance.x)/(_myc._distance.y - _myc._distance.x);
                    float scale = Mathf.Abs((_minScale - _maxScale)*percent + _maxScale);
                    _scale.Set(scale, scale, 1);
                    this.transform.localScale = _scale;
                }else
                {
                    this.transform.localScale = Vector3.one;
                }
            }
            else
            {
                this.transform.localScale = Vector3.one;
            }
        }
    }
}
