/*
 * Plays the pre-battle versus intro. RefreshUI fills in both players' names, levels, guild emblems
 * and fleet luck totals. PlayAnimation then stores a completion callback, shows the VS effect,
 * plays a sound and starts a chain of coroutines. The chain pops in the luck panel, tweens both
 * luck bars and numbers so only the first mover keeps the difference, then fades the panel out.
 * RefreshUI must run before PlayAnimation because the number tweens parse their start values from
 * the label text it writes, and OnFinishAnimation hands control back through the stored callback
 * and hides the object.
 */
using DG.Tweening;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.BattleHud
{
    /// <summary>
    /// 战斗开始动画
    /// </summary>
    public class UIBattleHud_BeginAnimation : MonoBehaviour
    {
        #region Components and Events
        [Space(12)]
        public Animator effectVSAnimator;
        /// <summary>
        /// Hidden by RefreshUI and shown again by PlayAnimation.
        /// </summary>
        public GameObject effectVS;
        /// <summary>
        /// Luck panel; it needs a UIWidget for the alpha fade and stays hidden until
        /// PlayLuckyAnimation shows it.
        /// </summary>
        public Transform transformLuckly;

        [Space(12)]
        public GameObject selfGuild;
        public GameObject rivalGuild;
        public Transform transformMyGuild;
        public Transform transformRivalGuild;

        [Space(12)]
        public UILabel labelSelfName;
        public UISprite spriteSelfGuildBackground;
        public UISprite spriteSelfGuildShade;
        public UISprite spriteSelfGuildPattern;
        public UILabel labelSelfGuildName;
        public UILabel labelLunckyValue;
        public UISlider sliderSelfLuckyValue;
        public UILabel labelSelfLevel;

        [Space(12)]
        public UILabel labelRivalName;
        public UISprite spriteRivalGuildBackground;
        public UISprite spriteRivalGuildShade;
        public UISprite spriteRivalGuildPattern;
        public UILabel labelRivalGuildName;
        public UILabel labelRivalLunckyValue;
        public UISprite spriteBackgroundMask;
        public UISlider sliderRivalLuckyValue;
        public UILabel labelRivalLevel;
        #endregion

        #region Private Variables
        /// <summary>
        /// Callback passed to PlayAnimation; it is cleared after one call, so a second
        /// OnFinishAnimation does not run it again.
        /// </summary>
        private Action mOnFinished;
        #endregion
        /// <summary>
        /// 更新 UI 界面
        /// </summary>
        public void RefreshUI()
        {
            // Resets the mask to fully opaque, as OnFinishAnimation also does, so each intro
            // starts from the same state.
            spriteBackgroundMask.alpha = 1f;
            PlayerModel rivalPlayer = BattleProcess.Instance.RivalPlayer;
            PlayerModel currentPlayer = BattleProcess.Instance.LocalPlayer;

            effectVS.SetActive(false);
            transformMyGuild.gameObject.SetActive(true);
            transformRivalGuild.gameObject.SetActive(true);

            //名字与等级
            this.labelSelfName.text = currentPlayer.Name;
            this.labelRivalName.text = rivalPlayer.Name;
            this.labelSelfLevel.text = currentPlayer.Level.ToString();
            this.labelRivalLevel.text = rivalPlayer.Level.ToString();

            //幸运值
            int myLunckyValue = GetFleetLucklyValue(currentPlayer);
            int rivalLunckyValue = GetFleetLucklyValue(rivalPlayer);
            this.labelRivalLunckyValue.text = rivalLunckyValue.ToString();
            this.labelLunckyValue.text = myLunckyValue.ToString();
            // The panel stays hidden here; PlayLuckyAnimation reveals it 0.8 s after
            // PlayAnimation.
            transformLuckly.gameObject.SetActive(false);

            //敌方玩家的公会信息
            if (rivalPlayer.MyGuild != null && !string.IsNullOrEmpty(rivalPlayer.MyGuild.GuildId))
            {
                // This branch needs both a guild object and a non-empty guild id. Otherwise the
                // localized no-guild text and a fixed background sprite are used, and the shade
                // and pattern layers are hidden.
                this.labelRivalGuildName.text = rivalPlayer.MyGuild.guildName;
                this.spriteRivalGuildBackground.spriteName = rivalPlayer.MyGuild.guildSymbol.background;
                this.spriteRivalGuildShade.spriteName = rivalPlayer.MyGuild.guildSymbol.shade;
                this.spriteRivalGuildPattern.spriteName = rivalPlayer.MyGuild.guildSymbol.pattern;
                this.spriteRivalGuildShade.gameObject.SetActive(true);
                this.spriteRivalGuildPattern.gameObject.SetActive(true);
            }
            else
            {
                this.labelRivalGuildName.text = MyLocalization.GetString("text_no_guild", true);
                this.spriteRivalGuildBackground.spriteName = "background_none_guild";
                this.spriteRivalGuildShade.gameObject.SetActive(false);
                this.spriteRivalGuildPattern.gameObject.SetActive(false);
            }
            // Fixed tint for the rival's guild name, applied after either branch.
            this.labelRivalGuildName.color = new Color(0.8745098f, 0.73333335f, 0.7372549f);

            //己方玩家的公会信息
            if (currentPlayer.MyGuild != null && !string.IsNullOrEmpty(currentPlayer.MyGuild.GuildId))
            {
                this.labelSelfGuildName.text = currentPlayer.MyGuild.guildName;
                this.spriteSelfGuildBackground.spriteName = currentPlayer.MyGuild.guildSymbol.background;
                this.spriteSelfGuildShade.spriteName = currentPlayer.MyGuild.guildSymbol.shade;
                this.spriteSelfGuildPattern.spriteName = currentPlayer.MyGuild.guildSymbol.pattern;
                this.spriteSelfGuildShade.gameObject.SetActive(true);
                this.spriteSelfGuildPattern.gameObject.SetActive(true);
            }
            else
            {
                this.labelSelfGuildName.text = MyLocalization.GetString("text_no_guild", true);
                this.spriteSelfGuildBackground.spriteName = "background_none_guild";
                this.spriteSelfGuildShade.gameObject.SetActive(false);
                this.spriteSelfGuildPattern.gameObject.SetActive(false);
            }
            // The local player's guild name gets its own fixed tint, distinct from the rival's.
            this.labelSelfGuildName.color = new Color(0.7058824f, 0.85490197f, 0.9607843f);
        }

        /// <summary> 播放已方和对方幸运值 </summary>
        /// <returns> 协程 </returns>
        private IEnumerator PlayLuckyAnimation()
        {
            // Timeline after PlayAnimation: the panel appears at 0.8 s and the bars tween from 1.6
            // s to 2.2 s. The panel bumps at about 2.23 s and fades out from about 3.73 s over 0.2
            // s.
            yield return new WaitForSeconds(0.8f);
            UIWidget widget = transformLuckly.GetComponent<UIWidget>();
            // Alpha is restored because the previous run faded the panel to 0.
            widget.alpha = 1f;
            Sequence sequenceAttr = DOTween.Sequence();
            transformLuckly.gameObject.SetActive(true);
            // Quick scale pop: up to 1.1 over 0.05 s, then back to 1.0.
            sequenceAttr.Append(transformLuckly.DOScale(1.1f, 0.05f).SetEase(Ease.OutSine));
            sequenceAttr.Append(transformLuckly.DOScale(1.0f, 0.05f).SetEase(Ease.OutCubic));
            StartCoroutine(PlaySliderAnimaiton());
            // Both bars start full; PlaySliderAnimaiton sets them full again right before
            // tweening.
            sliderSelfLuckyValue.value = 1f;
            sliderRivalLuckyValue.value = 1f;
        }

        /// <summary>
        /// 播放幸运值动画
        /// </summary>
        /// <returns> 协程 </returns>
        private IEnumerator PlaySliderAnimaiton()
        {
            YieldInstruction waitForSeconds = new WaitForSeconds(0.8f);
            yield return waitForSeconds;
            PlayerModel rivalPlayer = BattleProcess.Instance.RivalPlayer;
            PlayerModel currentPlayer = BattleProcess.Instance.LocalPlayer;
            int currentUin = BattleProcess.Instance.GetPlayerUinInTurn();
            int myLuckyValue = GetFleetLucklyValue(currentPlayer);
            int rivalLuckyValue = GetFleetLucklyValue(rivalPlayer);

            float sliderSelfEndValue;
            float sliderRivalEndValue;
            int myEndLuckyValue;
            int rivalEndLuckyValue;
            //如果本地玩家是先手
            if (currentPlayer.Uin == BattleProcess.Instance.GetPlayerUinInTurn())
            {
                // Whoever moves first keeps the luck difference and the other side drops to zero.
                // Example: own luck 40, rival 30, local player first gives own bar 1 - 30/40 =
                // 0.25 and label 10, with rival bar and label 0.
                sliderSelfEndValue = 1f - ((float)rivalLuckyValue / (float)myLuckyValue);
                //剩余的格子归零
                sliderRivalEndValue = 0f;
                myEndLuckyValue = myLuckyValue - rivalLuckyValue;
                rivalEndLuckyValue = 0;
            }
            else
            {
                sliderSelfEndValue = 0f;
                sliderRivalEndValue = 1f - ((float)myLuckyValue / (float)rivalLuckyValue);
                myEndLuckyValue = 0;
                rivalEndLuckyValue = rivalLuckyValue - myLuckyValue;
            }
            sliderSelfLuckyValue.value = 1f;
            sliderRivalLuckyValue.value = 1f;
            DOTween.To(() => sliderSelfLuckyValue.value, x => sliderSelfLuckyValue.value = x, sliderSelfEndValue, 0.6f).SetEase(Ease.InCirc);
            DOTween.To(() => sliderRivalLuckyValue.value, x => sliderRivalLuckyValue.value = x, sliderRivalEndValue, 0.6f).SetEase(Ease.InCirc);
            // The number tweens start from the values RefreshUI wrote into the labels, so those
            // labels must hold plain integers when this runs.
            DOTween.To(() => Convert.ToInt32(labelLunckyValue.text), (x) => { labelLunckyValue.text = Convert.ToInt32(x).ToString(); }, myEndLuckyValue, 0.6f).SetEase(Ease.OutCirc);
            DOTween.To((x) => { labelRivalLunckyValue.text = Convert.ToInt32(x).ToString(); }, Convert.ToInt32(this.labelRivalLunckyValue.text), rivalEndLuckyValue, 0.6f).SetEase(Ease.OutCirc);
            // Started as the 0.6 s tweens begin; its 0.63 s wait lets them finish before the bump.
            StartCoroutine(PlayLuckyValueAnimationDisable());
        }

        /// <summary>
        /// 播放幸运值动画结束，并且播放消失动画
        /// </summary>
        /// <returns> 协程 </returns>
        private IEnumerator PlayLuckyValueAnimationDisable()
        {
            yield return new WaitForSeconds(0.63f);
            Sequence sequenceAttr = DOTween.Sequence();
            sequenceAttr.Append(transformLuckly.DOScale(0.97f, 0.05f).SetEase(Ease.OutSine));
            sequenceAttr.Append(transformLuckly.DOScale(1.0f, 0.05f).SetEase(Ease.OutCubic));

            yield return new WaitForSeconds(1.5f);
            UIWidget widget = transformLuckly.GetComponent<UIWidget>();
            widget.alpha = 1f;
            // Deactivation waits for OnComplete so the panel stays visible for the whole fade.
            DOTween.To(() => widget.alpha, x => widget.alpha = x, 0.0f, 0.2f).OnComplete(() =>
            {
                transformLuckly.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// 播放核心动画
        /// </summary>
        /// <param name="onFinished"></param>
        public void PlayAnimation(Action onFinished)
        {
            // The callback is only stored here; it fires when OnFinishAnimation is called, not at
            // the end of the coroutine chain.
            mOnFinished = onFinished;
            effectVS.SetActive(true);
            SoundManager.Instance.PlaySoundEffect("sfx_vs_crash_once");
            StartCoroutine(PlayLuckyAnimation());
        }

        /// <summary>
        /// 结束动画
        /// </summary>
        public void OnFinishAnimation()
        {
            if (mOnFinished != null)
            {
                // The callback runs before the object is hidden, so it still sees the intro
                // active.
                mOnFinished.Invoke();
            }
            mOnFinished = null;
            gameObject.SetActive(false);
            spriteBackgroundMask.alpha = 1f;
        }

        /// <summary>
        /// 获得玩家的幸运值
        /// </summary>
        /// <param name="player"> 玩家对象 </param>
        /// <returns></returns>
        private int GetFleetLucklyValue(PlayerModel player)
        {
            // Sums the Lucky stat of each ship in the current battle formation, looked up by ship
            // id in the player's fleet. Example: ships with 10, 12 and 8 luck give 30, and an
            // empty formation gives 0.
            int totalFleet = 0;
            foreach (ShipFormationItem item in player.CurrentBattleFormation.ShipFormationList)
            {
                var model = player.FleetModel.GetBattleShipModel(item.shipId);
                totalFleet += model.Protype.Lucky;
            }
            return totalFleet;
        }
    }
}
