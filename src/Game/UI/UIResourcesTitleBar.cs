/*
 * Manages a singleton top bar that shows the local player's level, experience progress and
 * resource counters. It slides the bar in from above the panel's top edge and back out with
 * 0.2-second DOTween moves. The instance is created lazily from a Resources prefab under the UI
 * root and starts inactive; OnEnable snaps the bar to its hidden position and refreshes the level
 * and experience text. ShowResourcesBar and HideResourceBar form a small state machine over
 * mState: a request in the matching resting state calls back at once, one made mid-slide queues
 * its callback, and any other starts a new slide that kills the running tween. The completion
 * handlers set the resting state and run each queued callback once.
 */
using DG.Tweening;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// UI Title Bar
    /// resource: Gem, Gold, Exba
    /// Parent: UIRoot
    /// prefab path: UIPrefabs/other/UIResourcesTitleBar
    /// </summary>
    public class UIResourcesTitleBar : MonoBehaviour
    {
        public const string PREFAB_PATH = "UIPrefabs/other/UIResourcesTitleBar";
        /// <summary>
        /// Hiding and Showing mark a slide in progress; Hidden and Show are the resting states that
        /// the tween completion handlers set.
        /// </summary>
        public enum ResourcesTitleBarStatus
        {
            Hiding,
            Hidden,
            Showing,
            Show
        }
        private static UIResourcesTitleBar mInstance;
        /// <summary>
        /// Loads the prefab, adds it as a child of the UI root and leaves it inactive, so OnEnable
        /// first runs when ShowResourcesBar activates it. If the prefab or the component is
        /// missing, an error is logged and null is returned, and every later access tries the load
        /// again.
        /// </summary>
        public static UIResourcesTitleBar Instance
        {
            get
            {
                if (mInstance == null)
                {
                    var pf = Resources.Load<GameObject>(PREFAB_PATH);
                    if (pf != null)
                    {
                        GameObject go = NGUITools.AddChild(UIMgr.Instance.UIRoot.gameObject, pf);
                        mInstance = go.GetComponent<UIResourcesTitleBar>();
                        go.SetActive(false);
                        if (mInstance == null) LoggerSingleton<AppLogger>.Error("Lost component of UIResourcesTitleBar");
                    }
                    else
                    {
                        LoggerSingleton<AppLogger>.Error("Cannot find prefab: {0}", PREFAB_PATH);
                    }
                }
                return mInstance;
            }
        }

        //components
        public UIPanel panelResources;
        public Transform resources;
        public UISprite spriteResourcesBackground;

        public UIResourceProgress goldProgress;
        public UIResourceProgress gemProgress;

        public UISprite sliderExp;
        public UILabel labelExp;
        public UILabel labelLevel;

        /// <summary>
        /// The slide currently moving resources; show, hide and InitResourcesBar kill it before
        /// starting or resetting, so a new slide does not fight an old one.
        /// </summary>
        private Tween mResourcesTween;
        /// <summary>
        /// Starts Hidden, matching the inactive object that the Instance getter creates.
        /// </summary>
        private ResourcesTitleBarStatus mState = ResourcesTitleBarStatus.Hidden;
        /// <summary>
        /// Callbacks waiting for the current show or hide slide to finish; each list is cleared
        /// when a new slide of that kind starts and again after its callbacks run.
        /// </summary>
        private List<TweenCallback> onShow = new List<TweenCallback>();
        private List<TweenCallback> onHide = new List<TweenCallback>();

        /// <summary>
        /// Raises the drawing depth while active and refreshes the bar; OnDisable restores the
        /// depth.
        /// </summary>
        void OnEnable()
        {
            UIMgr.Instance.SetLayerDepth(gameObject);
            InitResourcesBar();
        }

        void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
        }

        /// <summary>
        /// Kills any live slide and, when a local player exists, parks resources at the hidden
        /// height and fills in level and experience. The hidden y is the panel's top edge
        /// (localCorners[1] is the top-left corner) plus half the background height, so a
        /// background 80 high sits with its centre 40 above the edge. mState is not changed here.
        /// </summary>
        void InitResourcesBar()
        {
            if (mResourcesTween != null && !mResourcesTween.IsComplete())
            {
                mResourcesTween.Kill();
            }

            // Without a local player the position and text keep their old values, though the old
            // tween has already been killed.
            if (ShareData.Instance.LocalPlayer == null)
                return;

            mResourcesTween = null;

            Vector3 pos = resources.localPosition;
            pos.y = panelResources.localCorners[1].y + spriteResourcesBackground.height * 0.5f;
            resources.localPosition = pos;

            int exp = Telnenex.SailCraft.Utils.Utils.GetPlayerCurrentLevelExp(ShareData.Instance.LocalPlayer);
            int levelUpExp =  Telnenex.SailCraft.Utils.Utils.GetPlayerUpgradeNeedExp(ShareData.Instance.LocalPlayer);
            // Fill is the share of this level's experience gained: 150 of 600 gives 0.25 and the
            // text 150/600. The 1.0f factor keeps this from being integer division, which would
            // give 0.
            sliderExp.fillAmount = exp * 1.0f / levelUpExp;
            labelExp.text = string.Format("{0}/{1}", exp, levelUpExp);

            labelLevel.text = ShareData.Instance.LocalPlayer.Level.ToString();

            resources.gameObject.SetActive(true);
        }

        /// <summary>
        /// Show UIResourcesTitleBar panel
        /// </summary>
        /// <param name="onCompleted">Animation complete event</param>
        /// <remarks>
        /// when title bar is animating, the onCompleted callback will be queued
        /// </remarks>
        public void ShowResourcesBar(TweenCallback onCompleted)
        {
            // Already shown: call back at once. While showing: queue the callback; null entries
            // are skipped when the queue runs. From Hidden or Hiding: start a new slide-in, which
            // kills a running hide tween, so the callbacks queued for that hide are not run.
            if (mState == ResourcesTitleBarStatus.Show)
            {
                if (onCompleted != null) onCompleted();
                return;
            }
            else if (mState == ResourcesTitleBarStatus.Showing)
            {
                onShow.Add(onCompleted);
            }
            else
            {
                onShow.Clear();
                if (onCompleted != null) onShow.Add(onCompleted);
                mState = ResourcesTitleBarStatus.Showing;
                if (mResourcesTween != null && !mResourcesTween.IsComplete())
                {
                    mResourcesTween.Kill();
                }
                // The object is activated before the tween is created because OnEnable calls
                // InitResourcesBar, which kills any live tween and snaps the bar to its hidden
                // height; in this order the slide starts from the hidden position and is not
                // killed.
                NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
                gameObject.SetActive(true);
                resources.gameObject.SetActive(true);
                UIMgr.Instance.SetLayerDepth(gameObject);

                // Slides down over 0.2 seconds until the background centre sits half its height
                // below the top edge, that is, fully inside the panel.
                mResourcesTween = resources.DOLocalMoveY(panelResources.localCorners[1].y -
                                        spriteResourcesBackground.height * 0.5f, 0.2f, false)
                                        .OnComplete(OnTitlebarShow);
            }
        }
        /// <summary>
        /// Sets the resting state before running the callbacks, so a callback that calls
        /// ShowResourcesBar again is answered at once instead of being queued.
        /// </summary>
        private void OnTitlebarShow()
        {
            mState = ResourcesTitleBarStatus.Show;
            if (onShow.Count > 0)
            {
                foreach (var fun in onShow)
                {
                    if (fun != null) fun();
                }
                onShow.Clear();
            }
        }
        /// <summary>
        /// Hide the UIResourcesTitleBar panel
        /// </summary>
        /// <param name="onCompleted">animation complete event</param>
        public void HideResourceBar(TweenCallback onCompleted = null)
        {
            // Mirrors ShowResourcesBar. From Show or Showing it slides back up to the hidden
            // height and kills any show tween, so that tween's pending callbacks are not run. The
            // GameObject itself stays active; only the resources child is hidden when the slide
            // ends.
            if (mState == ResourcesTitleBarStatus.Hidden)
            {
                if (onCompleted != null) onCompleted();
                return;
            }
            else if (mState == ResourcesTitleBarStatus.Hiding)
            {
                onHide.Add(onCompleted);
            }
            else
            {
                onHide.Clear();
                if (onCompleted != null) onHide.Add(onCompleted);
                mState = ResourcesTitleBarStatus.Hiding;
                if (mResourcesTween != null && !mResourcesTween.IsComplete())
                {
                    mResourcesTween.Kill();
                }
                mResourcesTween = resources.DOLocalMoveY(panelResources.localCorners[1].y +
                                        spriteResourcesBackground.height * 0.5f, 0.2f, false)
                                        .OnComplete(OnTitleBarHide);
            }
        }
        /// <summary>
        /// Turns auto refresh back on for both counters, hides the resources child and restores the
        /// depth raised for showing. It marks Hidden before running the queued callbacks, so a
        /// callback that calls HideResourceBar is answered at once.
        /// </summary>
        private void OnTitleBarHide()
        {
            goldProgress.AutoRefresh = true;
            gemProgress.AutoRefresh = true;
            resources.gameObject.SetActive(false);
            UIMgr.Instance.RestoreLayerDepth(gameObject);
            mState = ResourcesTitleBarStatus.Hidden;
            if (onHide.Count > 0)
            {
                foreach (var fun in onHide)
                {
                    if (fun != null) fun();
                }
                onHide.Clear();
            }
        }

        /// <summary>
        /// Editor context-menu entries on the component that run a slide without callbacks.
        /// </summary>
        [ContextMenu("Show")]
        void ContextMenuShow()
        {
            ShowResourcesBar(null);
        }
        [ContextMenu("Hide")]
        void ContextMenuHide()
        {
            HideResourceBar(null);
        }
    }
}
