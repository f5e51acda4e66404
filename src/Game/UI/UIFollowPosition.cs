/*
 * Pins a UI object over a 3D point. Each Follow adds the offset to the target, using the
 * transform's position when one is set and the stored position otherwise, then converts the result
 * to a UI position with UIUtils. Enabled instances register in a static list so that FollowAll can
 * reposition them all at once, outside their own Update. Listeners receive each new position and
 * any change in the forward flag returned by the conversion.
 */
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Camera;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 位置跟随 - 3D物体跟随到UI上
    /// </summary>
    public class UIFollowPosition : MonoBehaviour
    {
        public static List<UIFollowPosition> list = new List<UIFollowPosition>();

        /// <summary>
        /// 位置跟随的3D物体位置
        /// </summary>
        public Vector3 _targetPosition;

        /// <summary>
        /// 位置跟随的3D物体位置 - 如果位置跟随的3D物体是一个GameObject，则优先使用GameObject
        /// </summary>
        public Transform _targetTransform;

        public Vector3 _offset3d;

        Vector3 targetFollowPositionInWorld;

        Vector3 targetUIPosition;

        bool mForward;

        public Action<bool> onForwardChanged;

        public Action<Vector3> onFollow;

        private void OnEnable()
        {
            // Positions the object immediately on enable, before its first Update.
            Follow();
            list.Add(this);
        }

        private void OnDisable()
        {
            list.Remove(this);
        }

        private void Update()
        {
            Follow();
        }

        public void Follow()
        {
            targetFollowPositionInWorld = _targetPosition + _offset3d;
            if (_targetTransform != null)
            {
                targetFollowPositionInWorld = _targetTransform.position + _offset3d;
            }
            
            bool bForward = UIUtils.WorldPosition2UIPosition(targetFollowPositionInWorld, out targetUIPosition);

            // mForward starts false, so on the first Follow the callback fires only if the
            // conversion returns true. After that it fires only when the result flips.
            if (mForward != bForward)
            {
                mForward = bForward;
                if (onForwardChanged != null)
                {
                    onForwardChanged(mForward);
                }
            }

            this.transform.position = targetUIPosition;
            
            if (onFollow != null)
            {
                onFollow(targetUIPosition);
            }  
        }

        public static void FollowAll()
        {
            // Drops entries whose components were destroyed, which Unity's overloaded == reports
            // as null, before following the rest.
            list.RemoveAll(obj => 
                {
                    if(obj == null)
                    {
                        return true;
                    }
                    return false;
                });
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null)
                {
                    list[i].Follow();
                }
            }
        }
    }
}
