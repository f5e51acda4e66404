/*
 * Scales this object each frame in inverse proportion to its distance from the main camera,
 * clamped between min and max. It can also deactivate the objects in hideList when the scale
 * leaves the band from hidingScaleMin to hidingScaleMax.
 */
using System.Collections.Generic;
using Telnenex.SailCraft.Camera;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIFollowScaleNew : MonoBehaviour
    {
        public bool hide;
        public List<GameObject> hideList = new List<GameObject>();
        public float hidingScaleMin;
        public float hidingScaleMax; 

        // 大小
        public float min = 0.7f;
        public float max = 1.2f;

        // 标准距离，默认15
        float mNormalDistance = 15f;
        public float NormalDistance
        {
            get { return mNormalDistance; }
            set
            {
                // Negative values become 1, not 0, and zero is accepted as given.
                if (value < 0)
                {
                    mNormalDistance = 1;
                }
                else
                {
                    mNormalDistance = value;
                }
            }
        }

        Vector3 mScale;
        public Vector3 Scale
        {
            get { return mScale; }
        }

        Transform mTrans;

        void Awake()
        {
            mTrans = transform;
        }

        void Update()
        {
            if (mTrans == null)
            {
                return;
            }

            if (UnityEngine.Camera.main == null)
            {
                return;
            }

            DoScale();

        }

        public void DoScale()
        {
            float distance = Vector3.Distance(mTrans.position, UnityEngine.Camera.main.transform.position);
            // At zero distance the listed objects are deactivated, but the division below still
            // runs. With a positive NormalDistance the quotient is infinite, so the clamp gives
            // max.
            if (distance==0)
            {
               for (int i = 0; i < hideList.Count; i++)
               {
                   hideList[i].gameObject.SetActive(false);
               }
            }
            // Example: with NormalDistance 15, a distance of 10 gives 1.5, clamped to 1.2; a
            // distance of 30 gives 0.5, clamped to 0.7.
            float scale = NormalDistance / distance;
            scale = Mathf.Clamp(scale, min, max);
            
            mScale.Set(scale, scale, 1);

            mTrans.localScale = mScale;

            if (hide)
            {
                if (scale<hidingScaleMin || scale>hidingScaleMax)
                {
                    // Only deactivates; nothing in this class sets these objects active again.
                    for (int i = 0; i < hideList.Count; i++)
                    {
                        hideList[i].gameObject.SetActive(false);
                    }
                }
            }
        } 
    }

}
