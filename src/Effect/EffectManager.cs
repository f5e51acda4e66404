/*
 * Plays UI resource-collection particle effects that fly toward a resource counter and step the
 * counter up as particles arrive. PlayUIEffect chooses the effect path, sounds and starting value
 * by effect type and starts the effect through UIEffectManager. It then wires a ParticleControl
 * whose callbacks pulse the icon and advance the counter. A static count of playing effects per
 * type decides when the counter is rewound to its starting value and when auto refresh is turned
 * back on. The stop methods decrement that count.
 */
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Utils;
using Telnenex.SailCraft.Sound;
using UnityEngine;

namespace Telnenex.SailCraft.Effect
{
    public class EffectManager
    {
        /// <summary>
        /// 镇上的各种效果，用于管理飘在镇上的数字增减效果，加动画等
        /// </summary>
        /// <param name="effectType">效果类型</param>
        /// <param name="layer">显示在游戏哪一层</param>
        /// <param name="bornPosition">开始发散的位置</param>
        /// <param name="resourcesProgress">资源控件</param>
        /// <param name="panel">相对定位在哪个面板下</param>
        /// <param name="widgetFrontOfMe">特效会放置在哪个Widget前面</param>
        /// <param name="followWidget">跟随在哪个Widget前面</param>
        /// <param name="count">加减多少资源</param>
        /// <param name="onFinished">特效播放完毕回调</param>
        public static UIEffect PlayUIEffect(UIEffecType effectType, int layer, Vector3 bornPosition,
            UIResourceProgress resourcesProgress, UIPanel panel, UIWidget widgetFrontOfMe
            , Quaternion quaternion, bool followWidget = false
            , int count = 20, bool setAutoRefreshTrueOnFinished = true,System.Action onFinished = null)
        {
            string effectResourcePath = string.Empty;
            string effectSound = string.Empty;
            string singleEffectSound = string.Empty;
            // This is the default starting value for types not matched below, such as Mineral,
            // which also leaves the path and sounds empty.
            int value = resourcesProgress.LastTargetCount;
            bornPosition.z += 1;
            switch (effectType)
            {
                case UIEffecType.Coin:
                    effectResourcePath = "eff_UI_coin";
                    effectSound = "sfx_menu_collectcoins_once";
                    singleEffectSound = "sfx_menu_collectcoin02_once";
                    // The starting value is the current total minus the amount being added, so the
                    // counter climbs back to the total as particles land; for example, 500 gold
                    // with count 20 starts at 480.
                    value = ShareData.Instance.LocalPlayer.Gold - count;
                    break;
                case UIEffecType.Gem:
                    effectResourcePath = "eff_UI_diamond";
                    effectSound = "sfx_menu_collectgems_once";
                    singleEffectSound = "sfx_menu_collectgems02_once";
                    value = ShareData.Instance.LocalPlayer.Gem - count;
                    break;
                case UIEffecType.Coin_BattleEnd:
                    effectResourcePath = "UI_battleend_coin";
                    effectSound = "sfx_menu_collectcoins_once";
                    singleEffectSound = "sfx_menu_collectcoin02_once";
                    value = ShareData.Instance.LocalPlayer.Gold - count;
                    break;
                case UIEffecType.Mineral_BattleEnd:
                    effectResourcePath = "UI_battleend_seastone";
                    effectSound = "sfx_menu_collectmines";
                    singleEffectSound = "sfx_battle_end_seastone_once";
                    value = ShareData.Instance.LocalPlayer.Mineral - count;
                    break;
                case UIEffecType.Mineral:
                    break;
            }

            // Auto refresh stays off until the last effect of this type finishes, when the
            // onFinished callback may turn it back on.
            resourcesProgress.AutoRefresh = false;
            // Only the first concurrent effect of a type rewinds the counter. Later effects keep
            // building on LastTargetCount, so overlapping effects don't reset progress.
            if (!mPlayingEffect.ContainsKey(effectType) || mPlayingEffect[effectType] == 0)
            {
                resourcesProgress.SetCurrentValue(value);
                resourcesProgress.LastTargetCount = value;
            }

            AddEffectCount(effectType);

            SoundManager.Instance.PlaySoundEffect(effectSound);
            UIEffect effect = UIEffectManager.Instance.PlayEffect(effectResourcePath, bornPosition,
                resourcesProgress.Icon.panel, widgetFrontOfMe, quaternion, followWidget, count);
            NGUITools.SetLayer(effect.gameObject, layer);

            // AddMissingComponent reuses a ParticleControl already on the effect object, and every
            // target field and callback is overwritten here.
            var particleControl = effect.ps.gameObject.AddMissingComponent<ParticleControl>();
            Vector3 viewPt = UICamera.mainCamera.WorldToScreenPoint(resourcesProgress.Icon.transform.position);
            particleControl.fTargetPosX = resourcesProgress.Icon.transform.position.x;
            particleControl.fTargetPosY = resourcesProgress.Icon.transform.position.y;
            particleControl.fMoveTime = 0.8f;
            particleControl.TotalNum = effect.ParticleCount;
            particleControl.Is2D = true;
            // Runs when all particles finish. It decrements the type's count and restores auto
            // refresh only if no other effect of that type is still playing and the caller allowed
            // it.
            particleControl.onFinished = delegate()
                                                {
                                                    SubEffectCount(effectType);
                                                    if (mPlayingEffect[effectType] == 0 && setAutoRefreshTrueOnFinished)
                                                    {
                                                        resourcesProgress.AutoRefresh = true;
                                                    }
                                                    if (onFinished != null)
                                                    {
                                                        onFinished();
                                                    }
                                                };
            // This variable is captured by the per-particle callback, so each step adds only the
            // increase since the previous step.
            int lastDeltaValue = 0;
            particleControl.onSingleOneFinished = delegate(float arg1)
                {
                    TweenScale tweenScale =
                    resourcesProgress.Icon.GetComponent<TweenScale>();
                    // A new pulse starts only when there is no scale tween, the current one is
                    // near its end, or it is disabled, so rapid arrivals don't restart the pulse
                    // each time.
                    if ((tweenScale == null || tweenScale.tweenFactor > 0.9f ||
                         (tweenScale.enabled == false)))
                    {
                        tweenScale = TweenScale.Begin(resourcesProgress.Icon.gameObject, 0.1f,
                            Vector3.one * 1.2f);
                        tweenScale.from = Vector3.one;
                        // The curve rises and then falls back to zero, so the icon grows toward
                        // 1.2 and returns to normal size within the 0.1 s tween.
                        tweenScale.animationCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f),
                            new Keyframe(0.5f, 1),
                            new Keyframe(1.0f, 0.0f));
                        SoundManager.Instance.PlaySoundEffect(singleEffectSound);
                        tweenScale.PlayForward();
                    }
                    // arg1 is clamped to 0..1 and scaled by count. For example, count 20 and arg1
                    // 0.35 give deltaValue 7, and if the previous step was 5, the target is
                    // LastTargetCount plus 2.
                    int deltaValue = Mathf.FloorToInt(count * Mathf.Clamp01(arg1));
                    resourcesProgress.SmoothToValue(
                        resourcesProgress.LastTargetCount + deltaValue - lastDeltaValue,
                        0.1f, null);
                    lastDeltaValue = deltaValue;
                };
            return effect;
        }

        public static void StopUIEffect(UIEffect effect)
        {
            // Decrements the type count before stopping, so if none remain, the next effect of
            // this type rewinds the counter.
            SubEffectCount(effect.type);             
            UIEffectManager.Instance.StopPlay(effect);
        }

        public static void StopAllUIEffect()
        {
            // The list is cleared once after the loop, which keeps the foreach from seeing the
            // list change while it enumerates.
            List<UIEffect> effectList = UIEffectManager.Instance.list;
            foreach (UIEffect item in effectList)
            {
                if (item != null)
                {
                    SubEffectCount(item.type);                    
                    UIEffectManager.Instance.StopPlay(item,false);
                }
            }
            UIEffectManager.Instance.list.Clear();
        }

        /// <summary>
        /// Per effect type, the number of effects started and not yet finished or stopped;
        /// SubEffectCount never lets it drop below zero.
        /// </summary>
        private static Dictionary<UIEffecType, int> mPlayingEffect = new Dictionary<UIEffecType, int>();
        private static void AddEffectCount(UIEffecType type)
        {
            if (!mPlayingEffect.ContainsKey(type))
            {
                mPlayingEffect.Add(type, 1);
            }
            else
            {
                mPlayingEffect[type] += 1;
            }
        }

        private static void SubEffectCount(UIEffecType type)
        {
            if (mPlayingEffect.ContainsKey(type))
            {
                mPlayingEffect[type] -= 1;
                if (mPlayingEffect[type] <= 0)
                {
                    mPlayingEffect[type] = 0;
                }
            }
        }

    }
}
