/*
 * Draws a full-screen guide mask with a see-through rectangle and an optional arrow that points at
 * it. A lazily created singleton sits on the topmost UI layer; callers pass either a screen-space
 * rectangle or a target widget, and both are turned into a rectangle in the background texture's
 * local units. That rectangle is written as fractions to the mask's own copy of the material under
 * _ClipArea and mirrored by a transparent widget. The arrow is then placed outside the chosen edge
 * and rotated toward it, and with follow on, Update repeats all of this every frame.
 * OnClipAreaClick runs the callback given with the last area setter.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// UI遮罩
    /// </summary>
    public class UIMask : MonoBehaviour
    {
        private static UIMask mInstance;
        /// <summary>
        /// Builds the mask on first access from a Resources prefab as a child of the first UIRoot
        /// and moves it to the topmost UI layer, so a UIRoot must exist by then.
        /// </summary>
        public static UIMask Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject uimaskRoot = Resources.Load<GameObject>(@"UIPrefabs/other/UIMask");
                    GameObject uimask = NGUITools.AddChild(UIRoot.list[0].gameObject, uimaskRoot);
                    mInstance = uimask.GetComponent<UIMask>();

                    NGUITools.SetLayer(uimask, LayerUtils.LayerUIToppest);
                }
                return mInstance;
            }
        }

        [SerializeField]
        private UITexture background;
        [SerializeField]
        private UIWidget widgetTransparent;
        [SerializeField]
        private UIWidget widgetArrow;

        public Action onClick;

        private Transform mSelf;
        private UIPanel mPanel;
        private Material materialFile;
        private Material mMaterial;

        private bool mFollow;
        private UIWidget mTargetWidget;
        private RelativePivot mArrowPivot;

        /// <summary>
        /// A second instance destroys itself so only one mask exists. The background material is
        /// cloned so that writing _ClipArea changes only this mask and not the shared material
        /// asset.
        /// </summary>
        private void Awake()
        {
            if (mInstance != null)
            {
                if (mInstance != this)
                {
                    DestroyImmediate(this.gameObject);
                }
            }
            else
            {
                mInstance = this;
            }
            mSelf = transform;
            mPanel = GetComponent<UIPanel>();
            materialFile = background.material;
            mMaterial = Instantiate(background.material) as Material;
            background.material = mMaterial;
        }

        /// <summary>
        /// Clears the singleton only when this is the registered instance, so the next Instance
        /// access builds a fresh mask.
        /// </summary>
        private void OnDestroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        /// <summary>
        /// 设置选中区域
        /// </summary>
        /// <param name="x">选中区域起始点x</param>
        /// <param name="y">选中区域起始点y</param>
        /// <param name="width">选中区域宽度</param>
        /// <param name="height">选中区域高度</param>
        private void SetTransparentArea(int x, int y, int width, int height)
        {
            widgetTransparent.transform.localPosition = new Vector3(x, y, 0);
            widgetTransparent.width = width;
            widgetTransparent.height = height;

            // Clip bounds are fractions of the background size: with a 1000x500 background and
            // x=250, y=100, width=100, height=50 the vector is (0.25, 0.2, 0.35, 0.3). The panel's
            // draw calls are rebuilt afterwards so the new material value is drawn.
            float startX = x * 1.0f / background.width;
            float endX = (x + width) * 1.0f / background.width;
            float startY = y * 1.0f / background.height;
            float endY = (y + height) * 1.0f / background.height;

            Vector4 _ClipArea = new Vector4(startX, startY, endX, endY);
            mMaterial.SetVector("_ClipArea", _ClipArea);
            mPanel.RebuildAllDrawCalls();
        }

        /// <summary>
        /// Takes a rectangle in screen pixels measured from the bottom-left corner and scales each
        /// axis by background size over screen size, so on a 1920-pixel-wide screen with a
        /// 1280-wide background x=960 becomes 640. Any earlier follow is cancelled.
        /// </summary>
        public void SetTransParentArea(float screenBottomLeftX, float screenBottomLeftY, float targetWidth, float targetHeight,RelativePivot arrowPivot, Action onClickEvent = null)
        {
            mFollow = false;
            onClick = onClickEvent;
            UIPanel p = GetComponent<UIPanel>();
            float backgroundScreenRatioX = background.width / NGUITools.screenSize.x;
            float backgroundScreenRatioY = background.height / NGUITools.screenSize.y;
            //起始屏幕坐标 从左下角开始算
            int x = Convert.ToInt32(screenBottomLeftX * backgroundScreenRatioX);
            int y = Convert.ToInt32(screenBottomLeftY * backgroundScreenRatioY);
            int width = Convert.ToInt32(targetWidth * backgroundScreenRatioX);
            int height = Convert.ToInt32(targetHeight * backgroundScreenRatioY);
            SetTransparentArea(x, y, width, height);

            widgetArrow.gameObject.SetActive(true);
            mArrowPivot = arrowPivot;
            AttachRect(x, y, width, height, arrowPivot);


            // Arrow rotation per side: 0 for Top, 180 for Bottom, 90 for Left, -90 for Right and 0
            // otherwise; the widget overload below uses the same table.
            switch (arrowPivot)
            {
                case RelativePivot.Top:
                    widgetArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;
                case RelativePivot.Bottom:
                    widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                    break;
                case RelativePivot.Left:
                    widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                    break;
                case RelativePivot.Right:
                    widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                    break;
                default:
                    widgetArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;
            }

        }

        /// <summary>
        /// Cuts the hole between the target's bottom-left and top-right world corners, mapped into
        /// background space, and hides the arrow; the hole does not track the widget afterwards.
        /// </summary>
        public void SetWidgetArea(UIWidget target, Action onClickEvent= null)
        {
            mFollow = false;
            mTargetWidget = target;
            onClick = onClickEvent;
            Vector3[] wc = target.worldCorners;
            Vector3 bl = background.transform.InverseTransformPoint(wc[0]);//左下 
            Vector3 ru = background.transform.InverseTransformPoint(wc[2]);//右上
            int width = Convert.ToInt32(ru.x - bl.x);
            int height = Convert.ToInt32(ru.y - bl.y);
            SetTransparentArea(Convert.ToInt32(bl.x), Convert.ToInt32(bl.y), width, height);
            widgetArrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// With follow true, Update re-reads the stored widget and pivot every frame, so both the
        /// hole and the arrow keep up with a widget that moves.
        /// </summary>
        public void SetWidgetArea(UIWidget target, RelativePivot arrowPivot, bool follow = false, Action onClickEvent = null)
        {
            mFollow = follow;
            mTargetWidget = target;
            onClick = onClickEvent;
            Vector4 viewsVector4 = GetWidgetViews(target);
            SetTransparentArea(Convert.ToInt32(viewsVector4.x), Convert.ToInt32(viewsVector4.y), Convert.ToInt32(viewsVector4.z), Convert.ToInt32(viewsVector4.w));
            widgetArrow.gameObject.SetActive(true);
            mArrowPivot = arrowPivot;
            AttachWidget(target, arrowPivot);


            switch (arrowPivot)
            {
                case RelativePivot.Top:
                    widgetArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;
                case RelativePivot.Bottom:
                    widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                    break;
                case RelativePivot.Left:
                    widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
                    break;
                case RelativePivot.Right:
                    widgetArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -90));
                    break;
                default:
                    widgetArrow.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    break;
            }
        }

        /// <summary>
        /// 获取widget的四边坐标(xy表示在屏幕显示的起始坐标,zw表示widget的width和height)
        /// </summary>
        public Vector4 GetWidgetViews(UIWidget target)
        {
            // worldCorners index 0 is bottom-left and 2 is top-right; after mapping both into
            // background space, x and y are the bottom-left corner and z and w the width and
            // height between them.
            Vector3[] wc = target.worldCorners;
            Vector3 bl = background.transform.InverseTransformPoint(wc[0]);//左下 
            Vector3 ru = background.transform.InverseTransformPoint(wc[2]);//右上
            return new Vector4(bl.x, bl.y, ru.x - bl.x, ru.y - bl.y);
        }

        /// <summary>
        /// Runs only while a follow call left mFollow set and the target widget still exists; Hide
        /// clears mFollow.
        /// </summary>
        private void Update()
        {
            if (mFollow && (mTargetWidget != null))
            {
                Vector4 viewsVector4 = GetWidgetViews(mTargetWidget);
                SetTransparentArea(Convert.ToInt32(viewsVector4.x), Convert.ToInt32(viewsVector4.y), Convert.ToInt32(viewsVector4.z), Convert.ToInt32(viewsVector4.w));
                AttachWidget(mTargetWidget, mArrowPivot);
            }
        }
        
        /// <summary>
        /// Hide stops following, but Show does not restore it, so tracking resumes only after a
        /// follow area setter is called again.
        /// </summary>
        public void Hide()
        {
            mFollow = false;
            background.gameObject.SetActive(false);
            widgetArrow.gameObject.SetActive(false);
        }

        public void Show()
        {
            background.gameObject.SetActive(true);
            widgetArrow.gameObject.SetActive(true);
        }

        public void HideMask()
        {
            background.gameObject.SetActive(false);
        }

        public void ShowMask()
        {
            background.gameObject.SetActive(true);
        }

        public void HideArrow()
        {
            widgetArrow.gameObject.SetActive(false);
        }

        public void ShowArrow()
        {
            widgetArrow.gameObject.SetActive(true);
        }

        /// <summary>
        /// Each area setter replaces onClick, with null when no callback is passed, so only the
        /// latest caller's action runs.
        /// </summary>
        public void OnClipAreaClick()
        {
            if (onClick != null)
            {
                onClick();
            }
        }

        /// <summary>
        /// 设置箭头位置
        /// </summary>
        /// <param name="x">区域屏幕起始点X</param>
        /// <param name="y">区域屏幕起始点Y</param>
        /// <param name="width">矩形宽度</param>
        /// <param name="height">矩形长度</param>
        /// <param name="relativePivot">箭头相对区域存在</param>
        private void AttachRect(int x, int y, int width, int height, RelativePivot relativePivot)
        {
            // Takes the midpoint of the chosen edge in background units, e.g. Top of (100, 50, 80,
            // 40) gives (140, 90); integer division drops the half on odd sizes and an unlisted
            // pivot keeps (0, 0). The point is then carried through world space into the first
            // UIRoot's local space.
            Vector3 pos = new Vector3(0, 0);
            switch (relativePivot)
            {
                case RelativePivot.Top:
                    pos = new Vector3(x + width / 2, y + height);
                    break;
                case RelativePivot.Bottom:
                    pos = new Vector3(x + width / 2, y);
                    break;
                case RelativePivot.Left:
                    pos = new Vector3(x, y + height / 2);
                    break;
                case RelativePivot.Right:
                    pos = new Vector3(x + width, y + height / 2);
                    break;
                default:
                    break;
            }
            pos = UIRoot.list[0].transform.InverseTransformPoint(background.transform.TransformPoint(pos));
            AttachPoint(pos, relativePivot);
        }

        private void AttachWidget(UIWidget targetWidget, RelativePivot relativePivot)
        {
            // Uses the widget's own edge-midpoint helpers, carried through world space into the
            // first UIRoot's local space; an unlisted pivot falls back to the widget's transform
            // position.
            Vector3 pos;
            switch (relativePivot)
            {
                case RelativePivot.Top:
                    pos = UIRoot.list[0].transform.InverseTransformPoint(targetWidget.transform.TransformPoint(targetWidget.GetWidgetTopLocalPosition()));
                    break;
                case RelativePivot.Bottom:
                    pos = UIRoot.list[0].transform.InverseTransformPoint(targetWidget.transform.TransformPoint(targetWidget.GetWidgetBottomLocalPosition()));
                    break;
                case RelativePivot.Left:
                    pos = UIRoot.list[0].transform.InverseTransformPoint(targetWidget.transform.TransformPoint(targetWidget.GetWidgetLeftLocalPosition()));
                    break;
                case RelativePivot.Right:
                    pos = UIRoot.list[0].transform.InverseTransformPoint(targetWidget.transform.TransformPoint(targetWidget.GetWidgetRightLocalPosition()));
                    break;
                default:
                    pos = UIRoot.list[0].transform.InverseTransformPoint(targetWidget.transform.position);
                    break;
            }
            AttachPoint(pos, relativePivot);
        }

        /// <summary>
        /// Pushes the arrow outward from the edge point by half its own size plus 10 units, so its
        /// body sits outside the hole: a 40-high arrow on Top lands 30 above the point. Left and
        /// Right halve the width with integer division.
        /// </summary>
        private void AttachPoint(Vector3 pos, RelativePivot relativePivot)
        {
            switch (relativePivot)
            {
                case RelativePivot.Top:
                    widgetArrow.transform.localPosition = pos + new Vector3(0, widgetArrow.height / 2f + 10, 0);
                    break;
                case RelativePivot.Bottom:
                    widgetArrow.transform.localPosition = pos + new Vector3(0, -(widgetArrow.height / 2f + 10), 0);
                    break;
                case RelativePivot.Left:
                    widgetArrow.transform.localPosition = pos + new Vector3(-(widgetArrow.width / 2 + 10), 0, 0);
                    break;
                case RelativePivot.Right:
                    widgetArrow.transform.localPosition = pos + new Vector3(widgetArrow.width / 2 + 10, 0, 0);
                    break;
                default:
                    widgetArrow.transform.localPosition = pos + new Vector3(0, widgetArrow.height / 2f + 10, 0);
                    break;
            }
        }
    }
}
