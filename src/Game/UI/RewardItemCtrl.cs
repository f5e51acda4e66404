/*
 * Shows one reward as an icon with a count label, and on request flies the reward into the coin or
 * gem counter of the resources title bar. SetData stores the RewardItemInfo and lays out the view
 * at once. PlayEffect later reads the same stored item. The count label's placement depends on the
 * item's mRelativePivot. PlayEffect rewinds the matching title-bar counter to its value before the
 * reward, then plays the flying effect. When there is nothing to play it calls onCompleted at
 * once; otherwise it hands onCompleted to the effect.
 */
using System;
using DG.Tweening;
using Telnenex.SailCraft.Effect;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.UI
{
    public class RewardItemCtrl : UnityEngine.MonoBehaviour
    {

        public UILabel labelNum;
        public UISprite spriteIcon;

        [UnityEngine.SerializeField]
        RewardItemInfo mRewardItem;

        public RewardItemCtrl()
        {

        }

        public void SetData(RewardItemInfo rewardItem)
        {
            mRewardItem = rewardItem;
            Refresh();
        }

        /// <summary>
        /// Only the Bottom, Right and TopRight pivots move and fill the count label. For 5 items,
        /// Right anchors it left-aligned at x 43 and shows "+5", while Bottom centres it 85 units
        /// below the icon and shows "5". Every other pivot leaves the label as the prefab or an
        /// earlier call left it.
        /// </summary>
        void Refresh()
        {
            spriteIcon.spriteName = mRewardItem.GetIconName();

            switch (mRewardItem.mRelativePivot)
            {
                case RelativePivot.Center:
                    break;
                case RelativePivot.Bottom:
                    labelNum.pivot = UIWidget.Pivot.Bottom;
                    labelNum.transform.localPosition = new UnityEngine.Vector3(0f, -85f, 0f);
                    labelNum.text = mRewardItem.ItemsCount.ToString();
                    break;
                case RelativePivot.BottomLeft:
                    break;
                case RelativePivot.BottomRight:
                    break;
                case RelativePivot.Left:
                    break;
                case RelativePivot.Right:
                    labelNum.pivot = UIWidget.Pivot.Left;
                    labelNum.transform.localPosition = new UnityEngine.Vector3(43f, 0f, 0f);
                    labelNum.text = string.Format("+{0}", mRewardItem.ItemsCount);
                    break;
                case RelativePivot.Top:
                    break;
                case RelativePivot.TopLeft:
                    break;
                case RelativePivot.TopRight:
                    labelNum.pivot = UIWidget.Pivot.Left;
                    labelNum.transform.localPosition = new UnityEngine.Vector3(-41.2f, -1.6f, 0f);
                    labelNum.text = mRewardItem.ItemsCount.ToString();
                    break;
                default:
                    break;
            }
        }

        public void PlayEffect(Action onCompleted)
        {
            int count = 0;

            // Three cases finish at once through onCompleted with no effect: no stored item, a
            // count of zero or less, and an item type other than Coin or Gem.
            if (mRewardItem == null)
            {
                if (onCompleted != null)
                {
                    onCompleted();
                }

                return;
            }

            if (mRewardItem.ItemsCount <= 0)
            {
                if (onCompleted != null)
                {
                    onCompleted();
                }

                return;
            }

            count = mRewardItem.ItemsCount;

            int targetCount = 0;
            UIResourceProgress resourcesProgress = null;
            UIEffecType type = UIEffecType.Coin;

            switch (mRewardItem.ItemsType)
            {
                case RewardItemInfo.ItemType.Coin:
                    type = UIEffecType.Coin;
                    resourcesProgress = UIResourcesTitleBar.Instance.goldProgress;
                    // The player's total already includes the reward, so subtracting it gives the
                    // value before the reward; e.g. Gold 1500 with a reward of 200 gives 1300.
                    targetCount = ShareData.Instance.LocalPlayer.Gold - count;
                    break;
                case RewardItemInfo.ItemType.Gem:
                    type = UIEffecType.Gem;
                    resourcesProgress = UIResourcesTitleBar.Instance.gemProgress;
                    targetCount = ShareData.Instance.LocalPlayer.Gem - count;
                    break;
                default:

                    if (onCompleted != null)
                    {
                        onCompleted();
                    } 

                    return;
            }


            //数值修改比特效速度快则先将数值调整到获取优惠金币之前再播放特效，特效还留有残余或者数值滞后一点点改变 —— 这样才实事求是;
            if (resourcesProgress != null && resourcesProgress.AutoRefresh)
            {
                // Only done while AutoRefresh is on: both the stored target and the shown value
                // are set to the pre-reward total, then AutoRefresh is switched off. With
                // AutoRefresh already off, the bar is left untouched.
                resourcesProgress.LastTargetCount = targetCount;
                resourcesProgress.SetCurrentValue(targetCount);
                resourcesProgress.AutoRefresh = false;
            }

            // The effect starts inside the callback given to ShowResourcesBar. It flies from the
            // reward icon's world position towards the chosen bar's icon, and count and
            // onCompleted are passed along to it.
            UIResourcesTitleBar.Instance.ShowResourcesBar(() =>
            {
                EffectManager.PlayUIEffect(type, resourcesProgress.gameObject.layer, spriteIcon.transform.position, resourcesProgress, resourcesProgress.Icon.GetComponentInParent<UIPanel>(), resourcesProgress.Icon, UnityEngine.Quaternion.identity, false, count, true, onCompleted);
            });
        }
    }
}
