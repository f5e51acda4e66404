/*
 * Floating text panel with a title and subtitle, each with an optional background, that tracks a
 * target Transform through UIFollowPosition and scales through UIFollowScaleNew. CreateFloatUI
 * instantiates the cached prefab and InitUI parents it under FloatInfoPanel, sets target, offset,
 * texts, colours and backgrounds, then starts following and scaling. Awake records each child
 * widget's starting depth and subscribes to followPosition's events, which OnDestroy removes.
 * OnFollow, limited to once per TickInterval, shifts all widget depths by the target's x position,
 * and OnForwardChanged shows or hides both labels; subclasses override these and InitUI to add
 * their own elements.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Mission;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI.Utils
{
    /// <summary>
    /// 浮动文字提示信息，例如捕猎怪物收益提示
    /// </summary>
    public class UIFloatInfo : MonoBehaviour
    {
        private const string FLOAT_INFO_PREFAB_PATH = "UIPrefabs/other/UIFloatInfo";
        private const float TickInterval = 0.8f;
        private static GameObject mPrefab;
        /// <summary>
        /// Starts at zero, so the first Tick returns true once Time.time reaches 0.8 seconds.
        /// </summary>
        private float _tickTime;
        /// <summary>
        /// Starting depth of every child widget, inactive ones included, used as the base that
        /// OnFollow adds its offset to.
        /// </summary>
        private Dictionary<UIWidget, int> childrenWidgetDepthDict = new Dictionary<UIWidget, int>();
        /// <summary>
        /// Zero means no position has been recorded yet.
        /// </summary>
        private Vector3 _targetPosition = Vector3.zero;

        /// <summary>
        /// 标题背景
        /// </summary>
        public UISprite spriteTitleBackground;

        /// <summary>
        /// 标题标签
        /// </summary>
        public UILabel labelTitle;

        /// <summary>
        /// 子标题背景
        /// </summary>
        public UISprite spriteSubTitleBackground;

        /// <summary>
        /// 子标题标签
        /// </summary>
        public UILabel labelSubTitle;

        /// <summary>
        /// 坐标浮动对象
        /// </summary>
        public UIFollowPosition followPosition;

        /// <summary>
        /// 大小浮动对象
        /// </summary>
        public UIFollowScaleNew followScale;

        /// <summary>
        /// 获得浮动文字提示信息预制体
        /// </summary>
        private static GameObject Prefab
        { 
            get
            {
                if (mPrefab == null)
                {
                    mPrefab = Resources.Load<GameObject>(FLOAT_INFO_PREFAB_PATH);
                }
                return mPrefab;
            } 
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get{ return labelTitle.text;}
            set{ labelTitle.text = value;}
        }

        /// <summary>
        /// 标题颜色
        /// </summary>
        public Color TitleColor
        { 
            get{ return labelTitle.color;}
            set{ labelTitle.color = value;}
        }

        /// <summary>
        /// 子标题
        /// </summary>
        public string SubTitle
        { 
            get{ return labelSubTitle.text;}
            set{ labelSubTitle.text = value;}
        }

        /// <summary>
        /// 子标题颜色
        /// </summary>
        public Color SubTitleColor
        { 
            get { return labelSubTitle.color;}
            set { labelSubTitle.color = value;}
        }

        /// <summary>
        /// 目标对象Transform
        /// </summary>
        public Transform Target
        {
            get{ return followPosition._targetTransform;}
            set{ followPosition._targetTransform = value;}
        }

        /// <summary>
        /// 目标点的偏移向量，如果不想唯一点可以增加或增加方位
        /// </summary>
        public Vector3 TargetOffset
        {
            get{ return followPosition._offset3d;}
            set{ followPosition._offset3d = value;}
        }

        /// <summary>
        /// 放大的最小值
        /// </summary>
        public float MinScale
        {
            get{ return followScale.min;}
            set{ followScale.min = value;}
        }

        /// <summary>
        /// 放大的最大值
        /// </summary>
        public float MaxScale
        { 
            get{return followScale.max;}
            set{ followScale.max = value;}
        }

        /// <summary>
        /// 唤醒操作
        /// </summary>
        protected virtual void Awake()
        {
            // The search includes this object's own transform and inactive children.
            Transform[] children = GetComponentsInChildren<Transform>(true);
            foreach (Transform child in children)
            {
                UIWidget widget = child.GetComponent<UIWidget>();
                if (widget != null)
                {
                    childrenWidgetDepthDict.Add(widget, widget.depth);
                }
            }
            // Handlers are virtual, so subclass overrides receive these events.
            followPosition.onForwardChanged += OnForwardChanged;
            followPosition.onFollow += OnFollow;
        }

        private bool Tick()
        {
            // Returns true at most once per interval and starts a new interval when it does.
            if (Time.time - _tickTime >= TickInterval)
            {
                _tickTime = Time.time;
                return true;
            }
            return false;
        }

        protected virtual void OnEnable()
        {
            followPosition.Follow();
        }

        protected virtual void OnDestroy()
        {
            followPosition.onForwardChanged -= OnForwardChanged;
            followPosition.onFollow -= OnFollow;
        }

        protected virtual void InitUI(Transform target, Vector3 offset, string title, string subTitle, Color titleTextColor, Color subTitleTextColor, string spriteNameTitleBackground, string spriteNameSubTitleBackground)
        {
            // Setting the parent keeps world scale, so local scale is reset to one right after it.
            transform.parent = FloatInfoPanel.Instance.transform;
            transform.localScale = Vector3.one;
            gameObject.layer = FloatInfoPanel.Instance.Layer;
            Target = target;
            TargetOffset = offset;

            // An empty sprite name hides that background; a non-empty one sets and shows it.
            if (string.IsNullOrEmpty(spriteNameTitleBackground))
            {
                if (spriteTitleBackground.gameObject.activeSelf)
                {
                    spriteTitleBackground.gameObject.SetActive(false);
                }
            }
            else
            {
                spriteTitleBackground.spriteName = spriteNameTitleBackground;
                if (!spriteTitleBackground.gameObject.activeSelf)
                {
                    spriteTitleBackground.gameObject.SetActive(true);
                }
            }
            labelTitle.color = titleTextColor;
            Title = title;

            if (string.IsNullOrEmpty(spriteNameSubTitleBackground))
            {
                if (spriteSubTitleBackground.gameObject.activeSelf)
                {
                    spriteSubTitleBackground.gameObject.SetActive(false);
                }
            }
            else
            {
                spriteSubTitleBackground.spriteName = spriteNameSubTitleBackground;
                if (!spriteSubTitleBackground.gameObject.activeSelf)
                {
                    spriteSubTitleBackground.gameObject.SetActive(true);
                }
            }
            labelSubTitle.color = subTitleTextColor;
            SubTitle = subTitle;
			// Follow and DoScale run last, once target, offset and texts are in place.
			followPosition.Follow();
			followScale.DoScale();
        }

        protected virtual void OnForwardChanged(bool forward)
        {
            labelTitle.gameObject.SetActive(forward);
            labelSubTitle.gameObject.SetActive(forward);
        }

        protected virtual void OnFollow(Vector3 targetPosition)
        {
            if (Tick())
            {
                // The first sampled position is only stored; depths change on later ticks, and
                // only if the position moved.
                if (_targetPosition == Vector3.zero)
                {
                    _targetPosition = targetPosition;
                }
                else if (_targetPosition != targetPosition)
                {
                    _targetPosition = targetPosition;
                    // Depth offset is the target x times 50 truncated to an int, e.g. x 1.3 gives
                    // 65, so a widget that started at depth 2 gets 67 and relative order among
                    // widgets is kept.
                    var x = (int)(targetPosition.x * 50f);
                    foreach (var child in childrenWidgetDepthDict)
                    {
                        var widget = child.Key;
                        widget.depth = x + child.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Background sprite names default to empty, which hides both backgrounds; the prefab must
        /// carry a UIFloatInfo component.
        /// </summary>
        public static UIFloatInfo CreateFloatUI(Transform target, Vector3 offset, string title, string subTitle, Color titleTextColor, Color subTitleTextColor, string spriteNameTitleBackground = "", string spriteNameSubTitleBackground = "")
        {
            var go = GameObject.Instantiate(Prefab);
            var floatInfo = go.GetComponent<UIFloatInfo>();
            floatInfo.InitUI(target, offset, title, subTitle, titleTextColor, subTitleTextColor, spriteNameTitleBackground, spriteNameSubTitleBackground);
            return floatInfo;
        }
    }
}
