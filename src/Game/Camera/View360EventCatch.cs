/*
 * Forwards NGUI drag, drag-end and click events on this object to the View360 on the assigned
 * camera. Each handler first sets the current touch's clickNotification to None, so NGUI does not
 * send a further click for that touch.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Game.Camera
{
    public class View360EventCatch : MonoBehaviour
    {
        public Transform _camera;

        View360 mView360;

        /// <summary>
        /// The lookup runs again on each access until a View360 is found, then the cached one is
        /// returned.
        /// </summary>
        View360 View360Instance
        {
            get
            {
                if (mView360 == null && _camera != null)
                {
                    mView360 = _camera.GetComponent<View360>();
                }
                return mView360;
            }
        }

        void OnDrag(Vector2 delta)
        {
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
            if (View360Instance != null)
            {
                View360Instance.Drag(delta);
            }
        }

        void OnDragEnd()
        {
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
            if (View360Instance != null)
            {
                View360Instance.DragEnd();
            }
        }

        void OnClick()
        {
            UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
            if (View360Instance != null)
            {
                View360Instance.OnClick();
            }
        }
    }
}
