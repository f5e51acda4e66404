/*
 * Holds a full-screen black sprite that other UI fades in and out to cover changes, exposed as a
 * lazily created singleton. Each fade runs as one DOTween tween that it tracks; any running fade
 * is killed before a new one starts, so two tweens never drive the alpha together. State moves
 * Disable → FadingIn → Enable → FadingOut → Disable. Enabling and disabling the object applies and
 * restores a layer depth through UIMgr.
 */
using Telnenex.SailCraft.Common;
using DG.Tweening;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIBlackTransition : MonoBehaviour 
    {
        public const float LENTH_SHORT  = 0.2f;
        public const float LENTH_NORMAL = 0.3f;
        public const float LENTH_LONG   = 1f;

        public enum TransitionState
        {
            Disable,
            FadingIn,
            Enable,
            FadingOut
        }

        #region InspectorProperty
        [SerializeField]
        private UISprite blackBackground;
        #endregion

        #region 属性
        public static UIBlackTransition Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject obj = Resources.Load<GameObject>("UIPrefabs/menu/UIBlackTransition");
                    // Created lazily from a prefab under the UI root and left inactive; the
                    // tweened Show activates it.
                    GameObject instance = NGUITools.AddChild(UIMgr.Instance.root.gameObject, obj);

                    instance.SetActive(false);

                    mInstance = instance.GetComponent<UIBlackTransition>();
                }

                return mInstance;
            }
        }
        public TransitionState State { get { return mTransitionState; } }
        #endregion

        #region API

        /// <summary>
        /// Sets the alpha immediately with no tween and activates only the sprite, not this object.
        /// </summary>
        public void Show(bool forceTouch, float alpha)
        {
            blackBackground.gameObject.SetActive(true);
            blackBackground.alpha = alpha;   
            // An enabled collider on the full-screen sprite takes the touches NGUI would otherwise
            // send to widgets beneath it.
            mForceTouch.enabled = forceTouch;

            mTransitionState = TransitionState.Enable;
        }

        public void Show(bool forceTouch, float from, float to, float duration,DG.Tweening.TweenCallback onComplete)
        {
            //显示UI上 最顶层的
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);

            gameObject.SetActive(true);
            blackBackground.gameObject.SetActive(true);
            mForceTouch.enabled = forceTouch;
            mTransitionState = TransitionState.FadingIn;
            #region DoWithDotween
            // Killing an unfinished fade stops its completion callback from firing later and
            // overwriting the state or alpha.
            if (mTweener != null && !mTweener.IsComplete())
            {
                mTweener.Kill();
            }
            mTweener = DG.Tweening.DOTween.To(x =>
            {
                blackBackground.alpha = x;
            }, from, to, duration).OnComplete(() => 
            {
                mTransitionState = TransitionState.Enable;
                if (onComplete != null) 
                {
                    onComplete();
                }
            });
            #endregion
        }

        

        public void Hide()
        {
            blackBackground.gameObject.SetActive(false);
            mTransitionState = TransitionState.Disable;
        }

        public void Hide(bool forceTouch, float duration,DG.Tweening.TweenCallback onComplete = null)
        {
            mTransitionState = TransitionState.FadingOut;
            #region DoWithTweener
            if (mTweener != null && !mTweener.IsComplete())
            {
                mTweener.Kill();
            }
            mTweener = DG.Tweening.DOTween.To(x =>
            {
                blackBackground.alpha = x;
            }, blackBackground.alpha, 0f, duration).OnComplete(() => 
            {
                mTransitionState = TransitionState.Disable;
                // Deactivates only the sprite; this object stays active, so OnDisable and
                // RestoreLayerDepth do not run here.
                blackBackground.gameObject.SetActive(false);
                if (onComplete != null) 
                {
                    onComplete();
                }
            });
            #endregion
        }
        #endregion

        #region 成员

        static UIBlackTransition mInstance;

        BoxCollider mForceTouch;
        #region DOTween
        DG.Tweening.Tweener mTweener;
        #endregion
        TransitionState mTransitionState;

        #endregion

        #region MonoBehaviour
        void Awake()
        {
            mForceTouch = blackBackground.GetComponent<BoxCollider>();
        }

        void OnEnable()
        {
            UIMgr.Instance.SetLayerDepth(this.gameObject);
        }

        void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(this.gameObject);
        }
        #endregion

    }
}
