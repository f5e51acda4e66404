/*
 * Displays one resource of a player, gold, gem, mineral or honor, as an icon with a count; mineral
 * also gets a slider and a current/limit label. While enabled, the component subscribes
 * RefreshData to the player's OnUserInfoChanged event. RefreshData reads the value through
 * GetRealCount and either writes it at once or, when Smooth is on, tweens from the shown count
 * with DOTween. RefreshUI chooses the icon and whether the foreground bar is shown. In play mode,
 * turning AutoRefresh off stops both refreshes.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using DG.Tweening;
    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Localization;
    using Telnenex.SailCraft.Game.ShipModels;
    using System.Collections.Generic;
    using UnityEngine;

    public class UIResourceProgress : MonoBehaviour
    {
        [SerializeField]
        private UISprite progressBackground;

        [SerializeField]
        private UISprite spriteResourceIcon;

        [SerializeField]
        private UISprite progressForground;

        [SerializeField]
        private UILabel labelResourceCount;

        [SerializeField]
        private UIButton buttonAdd;

        [SerializeField]
        private UISlider sliderResource;

        /// <summary>
        /// The type selects the icon, the source value, the label format, the tip and what the add
        /// button opens.
        /// </summary>
        [SerializeField]
        private ResourceProgressType mResourceProgressType;

        /// <summary>
        /// Left null, the component follows the local player from ShareData.
        /// </summary>
        [SerializeField]
        private PlayerModel mResourcePlayer;

        [SerializeField]
        private bool mAutoRefresh = true;

        [SerializeField]
        private bool mSmooth;

        [SerializeField]
        private float mDuration = 1f;

        public const string ICONNAME_GOLD = "img_coin";
        public const string ICONNAME_MINERAL = "img_mineral";
        public const string ICONNAME_GEM = "img_gem";
        public const string ICONNAME_HONOUR = "img_honour";

        private string mTip;
        /// <summary>
        /// Last value the count was sent to; RefreshData measures the smoothing distance from it,
        /// not from the value currently shown.
        /// </summary>
        private int mLastTargetCount;
        /// <summary>
        /// Stays -1 until the first SetCurrentValue, so a smooth tween started earlier counts up
        /// from -1; for example, a target of 50 starts at -1 and moves by 51.
        /// </summary>
        private int mCurrentCount = -1;
        /// <summary>
        /// Changes larger than this use the full duration, and smaller ones scale their duration
        /// down.
        /// </summary>
        private const int MIN_COUNT = 10;
        private Tweener mSmoothingTweener;

        public UISprite Icon
        {
            get
            {
                return spriteResourceIcon;
            }
        }

        public ResourceProgressType ProgressType
        {
            get
            {
                return mResourceProgressType;
            }

            set
            {
                if (mResourceProgressType == value)
                {
                    return;
                }

                AppLogger.Info(string.Format(value.ToString()));
                mResourceProgressType = value;

                // Outside play mode only the icon is updated and no count is read.
                if (Application.isPlaying)
                {
                    Refresh();
                }
                else
                {
                    RefreshUI();
                }
            }
        }

        public PlayerModel ResourcePlayer
        {
            get
            {
                if (mResourcePlayer == null)
                {
                    return ShareData.Instance.LocalPlayer;
                }

                return mResourcePlayer;
            }

            set
            {
                // If this counter is enabled, assigning a new player here moves the
                // OnUserInfoChanged subscription from the old player to the new one.
                if (isActiveAndEnabled && ResourcePlayer != null)
                {
                    // Read through ResourcePlayer, so when no player was assigned this
                    // unsubscribes the local player fallback.
                    ResourcePlayer.OnUserInfoChanged -= RefreshData;
                }

                mResourcePlayer = value;

                if (isActiveAndEnabled && ResourcePlayer != null)
                {
                    ResourcePlayer.OnUserInfoChanged += RefreshData;
                }

                // Refresh runs even when disabled, but is still subject to AutoRefresh in play
                // mode.
                Refresh();
            }
        }

        public string text
        {
            get
            {
                return labelResourceCount.text;
            }
            set
            {
                labelResourceCount.text = value;
            }
        }

        public float SliderValue
        {
            get
            {
                return sliderResource.value;
            }
            set
            {
                sliderResource.value = value;
            }
        }

        private float Duration
        {
            get
            {
                return mDuration;
            }
            set
            {
                mDuration = value;
            }
        }

        private List<EventDelegate> onButtonAddClick
        {
            get
            {
                return buttonAdd.onClick;
            }
        }

        public bool AutoRefresh
        {
            get
            {
                return mAutoRefresh;
            }
            set
            {
                if (mAutoRefresh == value)
                {
                    return;
                }

                mAutoRefresh = value;

                // Turning auto refresh on updates at once; turning it off leaves the last shown
                // value.
                if (mAutoRefresh)
                {
                    Refresh();
                }
            }
        }

        public bool Smooth
        {
            get
            {
                return mSmooth;
            }
            set
            {
                if (mSmooth == value)
                {
                    return;
                }

                // Only affects how the next RefreshData applies its value; a running tween keeps
                // going.
                mSmooth = value;
            }
        }

        public int LastTargetCount
        {
            get
            {
                return mLastTargetCount;
            }
            set
            {
                mLastTargetCount = value;
            }
        }

        void OnEnable()
        {
            // Refreshes on enable so that changes made while disabled appear, then listens for
            // further changes.
            Refresh();

            if (ResourcePlayer != null)
            {
                ResourcePlayer.OnUserInfoChanged += RefreshData;
            }
        }

        void OnDisable()
        {
            // An unfinished tween is killed so it stops writing to the label while the object is
            // disabled.
            if (mSmoothingTweener != null && !mSmoothingTweener.IsComplete())
            {
                mSmoothingTweener.Kill();
                mSmoothingTweener = null;
            }

            if (ResourcePlayer != null)
            {
                ResourcePlayer.OnUserInfoChanged -= RefreshData;
            }
        }

        private void Refresh()
        {
            // Outside play mode the refresh always runs; in play mode it needs AutoRefresh.
            if (Application.isPlaying && !AutoRefresh)
            {
                return;
            }

            RefreshUI();
            RefreshData();
        }

        private void RefreshUI()
        {
            switch (ProgressType)
            {
                case ResourceProgressType.Gold:
                    spriteResourceIcon.spriteName = ICONNAME_GOLD;
                    if (progressForground != null && progressForground.gameObject.activeSelf)
                    {
                        // Only the mineral type shows the foreground bar; every other type hides
                        // it.
                        progressForground.gameObject.SetActive(false);
                    }
                    break;

                case ResourceProgressType.Gem:
                    spriteResourceIcon.spriteName = ICONNAME_GEM;
                    if (progressForground != null && progressForground.gameObject.activeSelf)
                    {
                        progressForground.gameObject.SetActive(false);
                    }
                    break;

                case ResourceProgressType.Mineral:
                    spriteResourceIcon.spriteName = ICONNAME_MINERAL;
                    if (progressForground != null && !progressForground.gameObject.activeSelf)
                    {
                        progressForground.gameObject.SetActive(true);
                    }
                    break;

                case ResourceProgressType.Honor:
                    spriteResourceIcon.spriteName = ICONNAME_HONOUR;
                    if (progressForground != null && progressForground.gameObject.activeSelf)
                    {
                        progressForground.gameObject.SetActive(false);
                    }
                    break;

                default:
                    break;
            }

            // After the icon changes, its aspect ratio is set to free.
            spriteResourceIcon.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        }

        private void RefreshData()
        {
            if (Application.isPlaying && !AutoRefresh)
            {
                return;
            }

            int targetCount = GetRealCount();

            if (Smooth)
            {
                // Distances above 10 use the full Duration; smaller ones take distance/10 seconds.
                // For example, 100 to 105 takes 0.5 s, 100 to 200 takes Duration (1 s by default),
                // and an unchanged value takes 0 s.
                int distance = Mathf.Abs(targetCount - mLastTargetCount);
                if (distance > MIN_COUNT)
                {
                    SmoothToValue(targetCount, Duration);
                }
                else
                {
                    SmoothToValue(targetCount, (distance / 10.0f));
                }
            }
            else
            {
                SetCurrentValue(targetCount);

                // On the smooth path SmoothToValue records the target instead.
                mLastTargetCount = targetCount;
            }
        }

        public int GetRealCount()
        {
            if (ResourcePlayer == null)
            {
                // Returns 0 when there is no player or the type is unknown.
                return 0;
            }

            int realCount = 0;
            switch (ProgressType)
            {
                case ResourceProgressType.Gold:
                    realCount = ResourcePlayer.Gold;
                    break;

                case ResourceProgressType.Gem:
                    realCount = ResourcePlayer.Gem;
                    break;

                case ResourceProgressType.Mineral:
                    realCount = ResourcePlayer.Mineral;
                    break;

                case ResourceProgressType.Honor:
                    realCount = ResourcePlayer.Honor;
                    break;

                default:
                    realCount = 0;
                    break;
            }

            return realCount;
        }

        public void SmoothToValue(int to, float duration, TweenCallback onComplete = null)
        {
            // An unfinished tween is killed, and the new one starts from the count currently
            // shown, so the label does not jump back to an old target.
            if (mSmoothingTweener != null && !mSmoothingTweener.IsComplete())
            {
                mSmoothingTweener.Kill();
            }

            AppLogger.Info("Type : " + ProgressType.ToString() + ", Current : " + mCurrentCount + " Target : " + to);

            mLastTargetCount = to;

            // For example, going from 40 to 100 gives a span of 60; at tween value 0.5 the label
            // shows 40 + 30 = 70. CeilToInt rounds up, so value 0.01 already shows 41.
            int between = mLastTargetCount - mCurrentCount;
            int originalCount = mCurrentCount;

            // Tweens a float from 0 to 1 over the duration and maps each step onto the integer
            // span.
            mSmoothingTweener = DOTween.To(value =>
                {
                    int num = originalCount + Mathf.CeilToInt(between * value);

                    // The running tween is set aside so that SetCurrentValue does not kill it.
                    Tweener running = mSmoothingTweener;
                    mSmoothingTweener = null;
                    SetCurrentValue(num);
                    mSmoothingTweener = running;
                }, 0, 1, duration)
                .OnComplete(() =>
                {
                    // On completion the exact target is written, so the rounding of the last step
                    // cannot leave a wrong value.
                    SetCurrentValue(mLastTargetCount);

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
        }

        public void SetCurrentValue(int target)
        {
            // Called directly, this stops any running tween, so an explicit value takes priority
            // over smoothing.
            if (mSmoothingTweener != null && !mSmoothingTweener.IsComplete())
            {
                mSmoothingTweener.Kill();
            }

            mCurrentCount = target;

            switch (ProgressType)
            {
                case ResourceProgressType.Gem:
                case ResourceProgressType.Gold:
                case ResourceProgressType.Honor:
                    labelResourceCount.text = mCurrentCount.ToString();
                    break;

                case ResourceProgressType.Mineral:
                    // The slider shows the share of the limit, and the label shows both numbers;
                    // for example, 300 minerals with a limit of 1000 give 0.3 and "300/1000".
                    SliderValue = mCurrentCount * 1.0f / SailCraftGlobalConfig.Instance.mineralLimit;
                    labelResourceCount.text = string.Format("{0}/{1}", mCurrentCount, SailCraftGlobalConfig.Instance.mineralLimit);
                    break;

                default:
                    break;
            }
        }

        public void OnProgressClick()
        {
            string tip = null;
            switch (ProgressType)
            {
                case ResourceProgressType.Gold:
                    tip = string.Format(MyLocalization.GetString("text_tip_coin"));
                    break;

                case ResourceProgressType.Gem:
                    tip = MyLocalization.GetString("text_tip_gem");
                    break;

                case ResourceProgressType.Mineral:
                    tip = string.Format(MyLocalization.GetString("text_tip_mineral"));
                    break;

                case ResourceProgressType.Honor:
                    tip = MyLocalization.GetString("text_tips_honour");
                    break;

                default:
                    break;
            }

            // Types without a tip show nothing; the tip pops up at the bottom of this widget.
            if (tip != null)
            {
                UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Normal, tip, GetComponent<UIWidget>(), Vector3.zero, RelativePivot.Bottom, true, null);
            }
        }

        public void OnButtonAddClick()
        {
            // Only gold and gem open a shop page; mineral and honor do nothing.
            switch (ProgressType)
            {
                case ResourceProgressType.Gold:
                    UIMyShop.OpenShop(MyShopSubType.TYPE_COIN, false);
                    break;

                case ResourceProgressType.Gem:
                    UIMyShop.OpenShop(MyShopSubType.TYPE_GEM, false);
                    break;

                default:
                    break;
            }
        }
    }
}
