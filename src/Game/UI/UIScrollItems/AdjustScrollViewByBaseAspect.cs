/*
 * Scales a scroll view's wrap-content grid by the UI camera's BaseAspect adjustor, then rebuilds
 * the content and resets the scroll position. Awake finds the BaseAspect on "UI Root/Camera" and
 * the wrap content on the child "Grid", so both objects must exist when this component wakes.
 */
using System;
using Telnenex.SailCraft.UICommon;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.UIScrollItems
{
    public class AdjustScrollViewByBaseAspect : MonoBehaviour
    {
        private float mItemSize;
        private BaseAspect mBaseAspect;
        private Vector2 mOldScreenSize;
        private bool mStarted;
        private UISuperWrapContent mWrapContent;
        private UIScrollView mScrollView;
        public Action onAdjusted;

        public bool IsStarted { get { return mStarted; }}

        private void Awake()
        {
            mBaseAspect = GameObject.Find("UI Root/Camera").GetComponent<BaseAspect>();
            mWrapContent = transform.Find("Grid").GetComponent<UISuperWrapContent>();
            mScrollView = GetComponent<UIScrollView>();

            mItemSize = mWrapContent._itemSize;

            ResetSize();

            mOldScreenSize = NGUITools.screenSize;
            mStarted = true;
        }

        private void ResetSize()
        {
            // The scale is uniform: an adjustor of 0.8, for example, shrinks the grid to 80% on
            // all three axes.
            var scale = Vector3.one * mBaseAspect.adjustor;
            mWrapContent.transform.localScale = scale;

            mWrapContent.ResetContent();
            mScrollView.ResetPosition();

            // onAdjusted is optional, and a null delegate is skipped.
            if (onAdjusted != null)
            {
                onAdjusted();
            }
        }
    }
}
