/*
 * Component for a ship's progress bar with a time label. A shared prefab is loaded lazily from
 * Resources. Bars are tracked in a static dictionary keyed by identifier for lookup and
 * destruction, and each instance hooks UpdateDisplay into TimeMgr while it is enabled.
 */
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.Other
{
    using Base;
    using UnityEngine;
    using Logic;

    /// <summary>
    /// 舰船进度条类
    /// </summary>
    public class TimeBar : MonoBehaviour
    {
        // 进度条预制
        static Transform mParentPanel;
        static GameObject mPrefab;
        static GameObject prefab
        {
            get
            {
                // If the load returns null, the field stays null and the load is retried on the
                // next access.
                if (mPrefab == null)
                {
                    mPrefab = Resources.Load("UIPrefabs/other/" + "TimeBar") as GameObject;
                }

                return mPrefab;
            }
        }

        // 时间文本控件
        [SerializeField] private UILabel restTime;

        // 进度条
        private UISlider mSlider;

        // 当前计时对象
        private Telnenex.SailCraft.Game.Base.SailCraftShipObject mCurrentTimedObject;

        public EventDelegate.Callback onFinished;

        // 存储所有进度条的字典
        private static Dictionary<string, TimeBar> mTimeBarDict = new Dictionary<string, TimeBar>();

        /// <summary>
        /// The timer is registered in Awake and again in OnEnable, as OnDisable removes it.
        /// </summary>
        void Awake()
        {
            mSlider = GetComponent<UISlider>();
            TimeMgr.Instance.AddTimer(UpdateDisplay);
        }

        /// <summary>
        /// TimeMgr.Instance is checked first because Unity can destroy objects in any order, for
        /// example when a scene unloads.
        /// </summary>
        void OnDestroy()
        {
            if (TimeMgr.Instance != null)
                TimeMgr.Instance.RemoveTimer(UpdateDisplay);
        }

        void OnEnable()
        {
            TimeMgr.Instance.AddTimer(UpdateDisplay);
            if (this.mCurrentTimedObject == null)
                return;
        }

        void OnDisable()
        {
            if (TimeMgr.Instance != null)
                TimeMgr.Instance.RemoveTimer(UpdateDisplay);
        }

        // 更新UI显示
        private void UpdateDisplay()
        {
            if (mCurrentTimedObject == null)
                return;

        }

        /// <summary>
        /// 创建进度条
        /// </summary>
        /// <param name="timedObjectComponent">计时对象</param>
        /// <param name="offset">进度条偏移</param>
        /// <param name="onFinished">计时结束后回调函数</param>
        public static TimeBar CreateTimeBar(ShipComponent timedObjectComponent, Vector3 offset, EventDelegate.Callback onFinished)
        {
            return null;
        }

        /// <summary>
        /// Null or empty identifiers return null instead of reaching the dictionary, which would
        /// throw on a null key.
        /// </summary>
        public static TimeBar GetTimeBar(string identifier)
        {
            if (!string.IsNullOrEmpty(identifier) && mTimeBarDict.ContainsKey(identifier))
                return mTimeBarDict[identifier];
            return null;
        }

        /// <summary>
        /// The entry is dropped even when the bar's object is already destroyed; in that case
        /// Unity's null check on timeBar skips the Destroy call.
        /// </summary>
        public static void RemoveTimeBar(string identifier)
        {
            if (!string.IsNullOrEmpty(identifier) && mTimeBarDict.ContainsKey(identifier))
            {
                TimeBar timeBar = mTimeBarDict[identifier];
                if (timeBar && timeBar.gameObject)
                {
                    Destroy(timeBar.gameObject);
                }
                mTimeBarDict.Remove(identifier);
            }
        }

        public static void RemoveAll()
        {
            // Destroy is deferred to the end of the frame, so the dictionary is not changed during
            // the loop. Clear afterwards drops every entry, including those whose objects were
            // already gone.
            foreach (KeyValuePair<string, TimeBar> kvp in mTimeBarDict)
            {
                if (kvp.Value != null)
                    Destroy(kvp.Value.gameObject);
            }

            mTimeBarDict.Clear();
        }

    }
}
