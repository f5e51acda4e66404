/*
 * Drives a Unity/NGUI dialog that shows league chest rewards in one of three modes, chosen by
 * Refresh: an end-of-season settlement sequence, a promotion-reward chest for each queued league
 * level, or a pending season-reward chest. The settlement mode is a two-click state machine keyed
 * on isLeagueSettlement. Opening plays the result panels. The first click animates medal counts
 * and league level-ups through coroutines, InvokeRepeating timers and DOTween tweens. The second
 * click drops the chest. Clicking the chest sends a network request whose response stores a
 * ChestResult, updates the fleet's ships and runs a stored callback that opens the chest view and
 * closes this dialog. OnDialogClose resets the per-run state so the dialog can be opened again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Game.Chest;
using DG.Tweening;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.League;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Sound;

namespace Telnenex.SailCraft.Game.UI
{
    public class UILeagueChestReward : Telnenex.SailCraft.Game.UI.Dialog.UIDialog
    {
        /// <summary>
        /// Title backgrounds picked by SetBGEffectAndLeagueLevelText: the "TWENTY" (blue) sprite is
        /// applied below level 12, the "TEN" (purple) sprite from 12 to 21, and the legendary
        /// (orange) sprite from 22 up.
        /// </summary>
        private const string LEAGUE_TWENTY_TITLEBG_SPRITE_NAME = "bg_league_title_blue";
        private const string LEAGUE_TEN_TITLEBG_SPRITE_NAME = "bg_league_title_purple";
        private const string LEAGUE_LEGENDARY_TITLEBG_SPRITE_NAME = "bg_league_title_orange";
        //联赛Icon
        private const string DEFAULT_LEAGUE_LEVEL_SPRITENAME = "img_league_10";
        /// <summary>
        /// Keys passed to UILoading Show and Hide, so each reward flow hides only the loading
        /// indicator it showed.
        /// </summary>
        private const string LEAGUE_PROMOTION_REWARD_LOADING = "LeaguePromotionLoading";
        private const string LEAGUE_SETTLEMENT_REWARD_LOADING = "LeagueSettlementLoading";
        /// <summary>
        /// Dialog name the network response handlers use to close this dialog when a request fails.
        /// </summary>
        public const string LEAGUESEASON_DIALOGNAME = "UILeagueChestReward";
        /// <summary>
        /// Local positions captured in OnDialogOpen before any tween runs, and written back in
        /// OnDialogClose.
        /// </summary>
        private Vector3 StartMedalIconPosition;
        private Vector3 StartChestIconPosition;
        /// <summary>
        /// Scale the chest is reset to before its jump tween grows it to 1.3 and settles it at 1.
        /// </summary>
        private Vector3 chesStartScale = new Vector3(0.4f, 0.4f, 0.4f);
        /// <summary>
        /// Queue of league levels with an unclaimed promotion reward, passed as the second OnInit
        /// argument. Each Refresh that takes the promotion branch removes and shows its first
        /// entry.
        /// </summary>
        private ArrayList mLeagueLevelArrayList = new ArrayList();
        //联赛结算
        public GameObject gameobjectLeagueSettlementCenterContent;
        //赛季奖励
        public GameObject gameobjectLeagueSettlementLeftContent;
        //新联赛宝箱
        public GameObject gameobjectLeagueSettlementRightContent;
        //遮罩
        public GameObject gameobjectMask;
        //联赛提升奖励内容部分
        public GameObject LeaguePromotionRewardContent;
        //联赛结算内容部分
        public GameObject LeagueSettlementContent;
        //20级光效
        public GameObject gameobjectLeagueTwentyStarEffect;
        //10级光效
        public GameObject gameobjectLeagueTenStarEffect;
        //最高级别光效
        public GameObject gameobjectLeagueLegendStarEffect;
        //联赛宝箱光效
        public GameObject gameobjectLeagueChestTopLightEffect;
        //联赛提升光效
        public GameObject gameobjectLeagueLevelUpEffect;
        //联赛宝箱图标
        public GameObject gameobjectChest;
        //奖杯图标
        public GameObject gameobjectMedalTweenOBJ;
        //动作
        public Animator animatorAction;
        //奖杯结束位置
        public Transform transformEndMedalTweenPosition;
        //宝箱结束位置
        public Transform transformEndChestTweenPosition;
        //奖杯图标
        public UISprite spriteMedalIcon;
        //联赛标题背景
        public UISprite spriteLeagueTitleBg;
        //所处联赛名称
        public UILabel labelCurrentLeauge;
        //联赛结算内容
        public UILabel labelContent;

		[Space(10)]
        //获得宝箱文本
        public UILabel labelGetChestText;
        //联赛图标
        public UITexture spriteLeaugeIcon;
        //联赛图标光效
        public UITexture spriteEffectLeagueIcon;
        //宝箱图标
        public UISprite spriteChestIcon;
        //添加额外奖杯数文字
        public UILabel labelGetRewardText;
        //额外奖杯数
        public UILabel labelGainMedalNum;
        //联赛结算文字
        public UILabel labelLeagueSettlementText;
        //所处联赛文字
        public UILabel labelSelfLeagueText;
        //联赛等级
        public UILabel labelLeagueLevel;
        //当前联赛经验值
        public UILabel labelLeagueMedalNum;
        //Medal经验条
        public UISlider sliderMedalNum;

        [Space(10)]
        //联赛等级光效
        public GameObject gameobjectTitleLightEffect;
		//新联赛宝箱icon
        public UISprite spriteRightChestIcon;
        //联赛提升奖励宝箱
        public UISprite spritePromotionRewardChestIcon;
        //联赛提升奖励宝箱光效
        public GameObject gameobjectProgressEffect;
        //联赛提升奖励打开宝箱动作部分（为了多控制遮罩实现）
        public GameObject gameobjectPromotionBootom;

        /// <summary>
        /// League shown after settlement (the player's current level), or the league whose
        /// promotion reward is being claimed.
        /// </summary>
        LeagueModel currentLeague;
        /// <summary>
        /// Previous season's league, reloaded on every Refresh from LastLeagueLevel. Its settlement
        /// data drives the extra-medal count, the starting medal count and the season chest.
        /// </summary>
        LeagueModel lastLeague;
        /// <summary>
        /// Routes both clicks. While true, OnChestClick asks for the settlement reward and
        /// OnLeagueSettlementClick runs the first-click sequence. NewLeagueInfo clears it, so the
        /// next settlement click runs the end sequence.
        /// </summary>
        bool isLeagueSettlement;
        /// <summary>
        /// League level whose promotion reward is being claimed. It is sent as league_level in the
        /// request and reset to 0 on close.
        /// </summary>
        int mReceviceLeagueRewardLeagueLevel;
        /// <summary>
        /// The single league icon effect currently spawned. ShowLeagueIconEffect despawns it before
        /// spawning a replacement.
        /// </summary>
        Transform mLeagueIconEffect;
        /// <summary>
        /// Number of level-up steps to animate, set to the current league level minus 12.
        /// mControlLeagueeffectCount counts the steps already run.
        /// </summary>
        int mLeaugeEffectCount;
        int mControlLeagueeffectCount;
        /// <summary>
        /// Target fill fraction of the medal slider within the current league's medal range, where
        /// the final fill stops.
        /// </summary>
        float mCurrentMedalValue;
        GameObject mCurrentLeagueEffectIns;
        /// <summary>
        /// Value counted down on the extra-medal label by TimeReduce.
        /// </summary>
        int mLastMedalNum;
        /// <summary>
        /// Value counted up on the medal label by TimeAdd. MedalAnimation overwrites this initial
        /// value before the counter starts.
        /// </summary>
        int mCurrentMedalNum = 2000;
        /// <summary>
        /// League level shown by the level-up steps. Each step increments it before loading the
        /// league, so the first step shows level 13.
        /// </summary>
        int mLeagueLevelChange = 12;


        /// <summary>
        /// Read from shared data on every access rather than cached, so it reflects the player
        /// model at the moment of use.
        /// </summary>
        PlayerModel LocalPlayer
        {
            get { return ShareData.Instance.LocalPlayer; }
        }

        /// <summary>
        /// Callback stored by RequestLeaguePromotionReward and run once when the response succeeds.
        /// </summary>
        public System.Action mCallbackLeaguePromotionReward;
        /// <summary>
        /// Chest contents parsed from the last successful reward response, handed to the chest
        /// view.
        /// </summary>
        ChestResult mChestResult;
        System.Action mLeagueSettlementReward;

        /// <summary>
        /// args[0] is unboxed as the settlement flag, and the cast throws if it is not a bool. When
        /// the flag is false, args[1] becomes the promotion queue. Because of the "as" cast, a
        /// value that is not an ArrayList yields null, which Refresh treats like an empty queue.
        /// </summary>
        public override bool OnInit(params object[] args)
        {
            if (args.Length > 0)
            {
                isLeagueSettlement = (bool)args[0];
                if (isLeagueSettlement)
                {
					if (args.Length > 1)
					{
					}
                }
                else
                {
                    if (args.Length > 1)
                    {
                        mLeagueLevelArrayList = args[1] as ArrayList;  
                    }
                }
            }
            return base.OnInit(args);
        }

        /// <summary>
        /// Positions are captured before Refresh starts any tween. The dialog is moved to the
        /// topmost UI layer and given its depth before content is shown.
        /// </summary>
        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            StartMedalIconPosition = spriteMedalIcon.transform.localPosition;
            StartChestIconPosition = spriteChestIcon.transform.localPosition;
            NGUITools.SetLayer(transform.gameObject, LayerUtils.LayerUIToppest);
            UIMgr.Instance.SetLayerDepth(this.gameObject);
            Refresh();
        }

        protected override void OnBackPressed()
        {
        }

        /// <summary>
        /// Chooses the mode in priority order: the settlement flag from OnInit, then a non-empty
        /// promotion queue, then SeasonRewardStatus 1 for an unclaimed season chest. If none
        /// matches, only lastLeague is updated.
        /// </summary>
        void Refresh()
        {
            lastLeague = LocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(LocalPlayer.LastLeagueLevel);
            if (isLeagueSettlement)
            {
                // StartCoroutine runs the coroutine body up to its first yield at once, so those
                // opening steps run before the lines below set currentLeague, the labels and the
                // slider value.
                StartCoroutine(LeagueSettlementRewardShowStart());
                currentLeague = LocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(LocalPlayer.LeagueLevel);
                labelGetRewardText.text = Localization.MyLocalization.GetString("text_league_settlement_extra_Medal");
                labelLeagueSettlementText.text = Localization.MyLocalization.GetString("text_league_settlement");
                labelSelfLeagueText.text = Localization.MyLocalization.GetString("text_league_settlement_result");
                if (null != lastLeague)
                {
                    labelGainMedalNum.text = lastLeague.Protype.SeasonMedalAdjustStruct.ExtraMedalNum.ToString();
                    labelLeagueLevel.text = lastLeague.LeagueName.ToString();
                    if (lastLeague.Protype.SeasonReward.ChestID != null)
                    {
                        Structs.ChestProtype chestInfo =
                                    Db.DataBase.Instance.GetChestProtype(lastLeague.Protype.SeasonReward.ChestID);
                        spriteRightChestIcon.spriteName = chestInfo.Icon;
                    }                    
                }
                // Fraction of the previous league's medal range the player reached. For example,
                // LastLeagueMedal 1500 with RangeFrom 1000 and PromotionLine 2000 gives 500 / 1000
                // = 0.5 on the slider.
                float value = (float)(LocalPlayer.LastLeagueMedal - lastLeague.Protype.RangeFrom) / (float)(lastLeague.Protype.PromotionLine - lastLeague.Protype.RangeFrom);
                labelLeagueLevel.text = lastLeague.LeagueName;
                labelLeagueMedalNum.text = LocalPlayer.LastLeagueMedal.ToString();
                spriteLeaugeIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + lastLeague.Protype.Icon);
                sliderMedalNum.value = value;
            }
            else if (mLeagueLevelArrayList != null && mLeagueLevelArrayList.Count > 0)
            {
                StartCoroutine(LeaguePromotionRewardShow());
                // The entry is parsed from its string form, so both boxed ints and numeric strings
                // work. Removing it means each Refresh in this branch consumes one level.
                mReceviceLeagueRewardLeagueLevel = int.Parse(mLeagueLevelArrayList[0].ToString());
                mLeagueLevelArrayList.Remove(mLeagueLevelArrayList[0]);
                currentLeague = LocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mReceviceLeagueRewardLeagueLevel);
                Structs.ChestProtype chestInfo =
                    Db.DataBase.Instance.GetChestProtype(currentLeague.Protype.PromotionReward.ChestID);
                labelGetChestText.text = string.Format(Localization.MyLocalization.GetString("text_miss_chest"), Localization.MyLocalization.GetString(chestInfo.NameKey));
                spritePromotionRewardChestIcon.spriteName = chestInfo.Icon;
                isLeagueSettlement = false;
                if (null != currentLeague)
                {
                    SetBGEffectAndLeagueLevelText(currentLeague);
                }
            }
            else if (LocalPlayer.SeasonRewardStatus == 1)
            {
                if (null != lastLeague)
                {
                    if (lastLeague.Protype.SeasonReward.ChestID != null)
                    {
                        Structs.ChestProtype chestInfo =
                                    Db.DataBase.Instance.GetChestProtype(lastLeague.Protype.SeasonReward.ChestID);
                        spriteRightChestIcon.spriteName = chestInfo.Icon;
                        spriteChestIcon.spriteName = chestInfo.Icon;
                    }
                    SetBGEffectAndLeagueLevelText(lastLeague);
                }
                labelGetChestText.text = Localization.MyLocalization.GetString("text_league_settlement_chest");
                isLeagueSettlement = true;
            }
        }

        /// <summary>
        /// For example, level 15 gets the purple background and the "twenty" star effect, level 22
        /// or above gets orange and "legend", and below 12 gets blue and "ten". In every case the
        /// chest light is then shown and the league name written.
        /// </summary>
        void SetBGEffectAndLeagueLevelText(LeagueModel currentLeagueData)
        {
            if (currentLeagueData.LeagueLevel >= 22)
            {
            	spriteLeagueTitleBg.spriteName=LEAGUE_LEGENDARY_TITLEBG_SPRITE_NAME;
                LeagueEffectControl("legend");
            }
            else if (currentLeagueData.LeagueLevel >= 12 && currentLeagueData.LeagueLevel < 22)
            {
            	spriteLeagueTitleBg.spriteName=LEAGUE_TEN_TITLEBG_SPRITE_NAME;
                LeagueEffectControl("twenty");
            }
            else if (currentLeagueData.LeagueLevel < 12)
            {
            	spriteLeagueTitleBg.spriteName=LEAGUE_TWENTY_TITLEBG_SPRITE_NAME;
                LeagueEffectControl("ten");
            }
            gameobjectLeagueChestTopLightEffect.gameObject.SetActive(true);
            labelCurrentLeauge.text = currentLeagueData.LeagueName;
        }

        /// <summary>
        /// Turns on the star effect whose keyword matches and hides the other two. "twenty" is
        /// tested first. A keyword matching none of the three leaves all effects as they were.
        /// </summary>
        void LeagueEffectControl(string keyWord)
        {
            if (keyWord.Contains("twenty"))
            {
                gameobjectLeagueTwentyStarEffect.SetActive(true);
                gameobjectLeagueTenStarEffect.SetActive(false);
                gameobjectLeagueLegendStarEffect.SetActive(false);
            }
            else if (keyWord.Contains("ten"))
            {
                gameobjectLeagueTenStarEffect.SetActive(true);
                gameobjectLeagueLegendStarEffect.SetActive(false);
                gameobjectLeagueTwentyStarEffect.SetActive(false);
            }
            else if (keyWord.Contains("legend"))
            {
                gameobjectLeagueLegendStarEffect.SetActive(true);
                gameobjectLeagueTwentyStarEffect.SetActive(false);
                gameobjectLeagueTenStarEffect.SetActive(false);
            }
        }

        /// <summary>
        /// Promotion layout: shows the promotion chest and hides every settlement panel, the chest
        /// and the level-up effect. It sorts the chest light against the promotion chest icon, and
        /// after half a second reveals the bottom part.
        /// </summary>
        IEnumerator LeaguePromotionRewardShow()
        {
            
            spritePromotionRewardChestIcon.gameObject.SetActive(true);
            gameobjectMask.SetActive(false);
            LeaguePromotionRewardContent.SetActive(true);
            SoundManager.Instance.PlaySoundEffect("sfx_box_drop_once");
            gameobjectPromotionBootom.SetActive(false);
            SetUIFXSort(gameobjectLeagueChestTopLightEffect.transform,
                spritePromotionRewardChestIcon ,this.gameObject.GetComponent<UIPanel>());
            gameobjectChest.SetActive(false);
            LeagueSettlementContent.SetActive(false);
            gameobjectLeagueSettlementLeftContent.SetActive(false);
            gameobjectLeagueSettlementRightContent.SetActive(false);
            gameobjectLeagueSettlementCenterContent.SetActive(false);
            gameobjectLeagueLevelUpEffect.SetActive(false);
            yield return new WaitForSeconds(0.5f);
            gameobjectPromotionBootom.SetActive(true);
            StopCoroutine(LeaguePromotionRewardShow());
        }

        IEnumerator LeagueSettlementRewardShowStart()
        {
            // The chest animator stays off through the settlement panels.
            // LeagueSettlementRewardShowEndClick turns it back on once the chest has landed.
            gameobjectChest.GetComponent<Animator>().enabled = false;
            spriteEffectLeagueIcon.mainTexture=Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" +DEFAULT_LEAGUE_LEVEL_SPRITENAME);
            // The mask is shown for the whole opening sequence and hidden only after the right
            // panel starts appearing.
            gameobjectMask.SetActive(true);
            LeaguePromotionRewardContent.SetActive(false);
            gameobjectLeagueSettlementLeftContent.SetActive(false);
            gameobjectLeagueSettlementRightContent.SetActive(false);
            gameobjectLeagueSettlementCenterContent.SetActive(false);
            gameobjectLeagueLevelUpEffect.SetActive(false);
            gameobjectChest.SetActive(false);
            LeagueSettlementContent.SetActive(true);
            spriteLeaugeIcon.gameObject.SetActive(true);
            gameobjectProgressEffect.SetActive(true);
            if (sliderMedalNum.value <= 0)
            {
                gameobjectProgressEffect.SetActive(false);
            }
            yield return new WaitForSeconds(0.25f);
            gameobjectTitleLightEffect.SetActive(true);
            gameobjectLeagueSettlementCenterContent.SetActive(true);
            if (null != lastLeague)
            {
                ShowLeagueIconEffect(lastLeague, spriteLeaugeIcon);
            }
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_panel_light_once");
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_panel_open_once");
            yield return new WaitForSeconds(0.8f);
            // The left panel pops to scale 1.3 and back to 1 over 0.3s while fading from 0 to
            // full. The right panel repeats this half a second later with a 0.5s fade.
            Sequence sequenceLeft = DOTween.Sequence();
            gameobjectLeagueSettlementLeftContent.SetActive(true);
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_trophies_once");
            gameobjectLeagueSettlementLeftContent.GetComponent<UIWidget>().alpha = 0;
            sequenceLeft.Append(gameobjectLeagueSettlementLeftContent.transform.DOScale(1.3f, 0.2f).SetEase(Ease.OutQuad));
            sequenceLeft.Append(gameobjectLeagueSettlementLeftContent.transform.DOScale(1, 0.1f).SetEase(Ease.Linear));
            TweenAlpha.Begin(gameobjectLeagueSettlementLeftContent, 0.3f, 1);
            yield return new WaitForSeconds(0.5f);
            gameobjectLeagueSettlementRightContent.SetActive(true);
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_box_once");
            gameobjectLeagueSettlementRightContent.GetComponent<UIWidget>().alpha = 0;
            Sequence sequenceRight = DOTween.Sequence();
            sequenceRight.Append(gameobjectLeagueSettlementRightContent.transform.DOScale(1.3f, 0.2f).SetEase(Ease.OutQuad));
            sequenceRight.Append(gameobjectLeagueSettlementRightContent.transform.DOScale(1, 0.1f).SetEase(Ease.Linear));
            TweenAlpha.Begin(gameobjectLeagueSettlementRightContent, 0.5f, 1);
            gameobjectMask.SetActive(false);
            StopCoroutine(LeagueSettlementRewardShowStart());
        }

        /// <summary>
        /// First settlement click: fades the centre panel out, then about a second later back in
        /// with the new league's texts. If the league changed, it then plays the medal fly-in, the
        /// counters and the level-up steps. The mask stays on until NewLeagueInfo or the final fill
        /// hides it.
        /// </summary>
        IEnumerator LeagueSettlementRewardShowClick()
        {
            UIFXSpawnPool.It.DespawnFX(mLeagueIconEffect);
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_panel_close_once");
            gameobjectMask.SetActive(true);
            yield return new WaitForSeconds(0.09f);
            TweenAlpha.Begin(gameobjectLeagueSettlementCenterContent, 0.15f, 0);
            yield return new WaitForSeconds(0.91f);
            TweenAlpha.Begin(gameobjectLeagueSettlementCenterContent, 0.52f, 1);
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_panel_open_once");
            // An unchanged league fills the new league info at once, with no medal animation or
            // level-up steps.
            if (LocalPlayer.LastLeagueLevel == LocalPlayer.LeagueLevel)
            {
                NewLeagueInfo(true);
            }
            else
            {
                NewLeagueInfo();
                yield return new WaitForSeconds(1.3f);
                gameobjectMedalTweenOBJ.SetActive(true);
                SoundManager.Instance.PlaySoundEffect("sfx_season_end_trophies_fall_once");
                
                Sequence sequenceMedalStart = DOTween.Sequence();
                sequenceMedalStart.Append(gameobjectMedalTweenOBJ.transform.DOScale(1.3f, 0.15f).SetEase(Ease.OutQuad));
                sequenceMedalStart.Append(gameobjectMedalTweenOBJ.transform.DOScale(1, 0.15f).SetEase(Ease.Linear));
                yield return new WaitForSeconds(0.25f);
                // The medal icon moves in world space to the end marker over one second. The 0.8s
                // wait lets most of the flight finish before the landing pop starts.
                gameobjectMedalTweenOBJ.transform.DOMove(transformEndMedalTweenPosition.position, 1).SetEase(Ease.InQuad);
                yield return new WaitForSeconds(0.8f);
                Sequence sequenceMedalEnd = DOTween.Sequence();
                sequenceMedalEnd.Append(gameobjectMedalTweenOBJ.transform.DOScale(1.3f, 0.15f).SetEase(Ease.OutQuad));
                sequenceMedalEnd.Append(gameobjectMedalTweenOBJ.transform.DOScale(1, 0.15f).SetEase(Ease.Linear));
                yield return new WaitForSeconds(0.25f);
                // For example, current level 15 gives 3 steps showing levels 13, 14 and 15. Level
                // 12 or below gives zero or less, so ShowLeagueEffectCountControl goes straight to
                // the final fill.
                mLeaugeEffectCount = currentLeague.LeagueLevel - 12;
                // For example, MedalNum 2300 with RangeFrom 2000 and PromotionLine 2500 gives 300
                // / 500 = 0.6, where CurrentShowMedalProgeress stops filling.
                mCurrentMedalValue = (float)(LocalPlayer.MedalNum - currentLeague.Protype.RangeFrom) / (float)(currentLeague.Protype.PromotionLine - currentLeague.Protype.RangeFrom);
                gameobjectMedalTweenOBJ.SetActive(false);
                MedalAnimation();
                gameobjectProgressEffect.gameObject.SetActive(true);
                // The first call runs immediately. Each later call, five seconds apart, starts one
                // level-up step until all are done.
                InvokeRepeating("ShowLeagueEffectCountControl", 0f, 5f);
            }
            gameobjectLeagueLevelUpEffect.SetActive(false);
            StopCoroutine(LeagueSettlementRewardShowClick());
        }

        /// <summary>
        /// Second settlement click. Refresh runs while the flag is false (NewLeagueInfo cleared
        /// it), so it reaches the promotion-queue or season-reward branch. The flag is then forced
        /// true, so the next chest click always requests the settlement reward.
        /// </summary>
        IEnumerator LeagueSettlementRewardShowEndClick()
        {
            UIFXSpawnPool.It.DespawnFX(mLeagueIconEffect);
            Refresh();
            isLeagueSettlement = true;
            gameobjectLeagueChestTopLightEffect.SetActive(false);
            gameobjectMask.SetActive(true);
            gameobjectChest.transform.localScale = chesStartScale;
            gameobjectLeagueLevelUpEffect.SetActive(false);
            yield return new WaitForSeconds(0.35f);
            gameobjectLeagueSettlementCenterContent.SetActive(false);
            yield return new WaitForSeconds(0.05f);
            gameobjectLeagueSettlementRightContent.SetActive(false);
            gameobjectLeagueSettlementLeftContent.SetActive(false);
            gameobjectChest.SetActive(true);
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_box_jump_once");
            // The chest grows from 0.4 to 1.3 over 0.8s and settles at 1 over 0.15s while moving
            // to the end marker over one second. The 1.3s wait covers both before the animator and
            // input return.
            Sequence sequenceAttr = DOTween.Sequence();
            sequenceAttr.Append(gameobjectChest.transform.DOScale(1.3f, 0.8f).SetEase(Ease.OutQuad));
            sequenceAttr.Append(gameobjectChest.transform.DOScale(1, 0.15f).SetEase(Ease.Linear));
            gameobjectChest.transform.DOMove(transformEndChestTweenPosition.position, 1).SetEase(Ease.InQuad);
            yield return new WaitForSeconds(1.3f);
            gameobjectChest.GetComponent<Animator>().enabled = true;
            gameobjectMask.SetActive(false);
            spritePromotionRewardChestIcon.gameObject.SetActive(false);
            LeaguePromotionRewardContent.SetActive(true);
            gameobjectLeagueChestTopLightEffect.SetActive(true);
            SetUIFXSort(gameobjectLeagueChestTopLightEffect.transform,
                gameobjectChest.GetComponent<UIWidget>(), this.gameObject.GetComponent<UIPanel>());
            StopCoroutine(LeagueSettlementRewardShowEndClick());
        }

        /// <summary>
        /// Switches the panels and the centre texts to the new-league wording. With
        /// noneLeagueChange true, the league name, medal count, icons and icon effect are filled at
        /// once and the mask hidden. Otherwise those are left to the medal counters and the
        /// progress timers.
        /// </summary>
        void NewLeagueInfo(bool noneLeagueChange = false)
        {
            LeaguePromotionRewardContent.SetActive(false);
            LeagueSettlementContent.SetActive(true);
            labelGetRewardText.text = Localization.MyLocalization.GetString("text_league_settlement_extra_Medal");
            labelLeagueSettlementText.text = Localization.MyLocalization.GetString("text_new_league");
            labelSelfLeagueText.text = Localization.MyLocalization.GetString("text_new_leauge_start_grade");
            if (noneLeagueChange)
            {
                labelLeagueLevel.text = currentLeague.LeagueName;
                labelLeagueMedalNum.text = LocalPlayer.MedalNum.ToString();
                spriteLeaugeIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + currentLeague.Protype.Icon);
                spriteEffectLeagueIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + currentLeague.Protype.Icon);
                gameobjectMask.SetActive(false);
                ShowLeagueIconEffect(currentLeague, spriteLeaugeIcon);
            }
            // Clearing the flag routes the next settlement click to
            // LeagueSettlementRewardShowEndClick.
            isLeagueSettlement = false;
        }

        /// <summary>
        /// Both counters need lastLeague. TimeReduce counts the extra-medal label down from
        /// ExtraMedalNum, and TimeAdd counts the medal label up from AdjustToMedalNum to the
        /// player's MedalNum. Without lastLeague the final medal count is written at once.
        /// </summary>
        void MedalAnimation()
        {
            if (lastLeague != null)
            {
                mLastMedalNum = lastLeague.Protype.SeasonMedalAdjustStruct.ExtraMedalNum;
                InvokeRepeating("TimeReduce", 0f, 0.01f);
            }
            if (lastLeague != null)
            {
                mCurrentMedalNum = lastLeague.Protype.SeasonMedalAdjustStruct.AdjustToMedalNum;
                InvokeRepeating("TimeAdd", 0f, 0.001f);
            }
            else
            {
                labelLeagueMedalNum.text = LocalPlayer.MedalNum.ToString();
            }
        }

        /// <summary>
        /// Post-decrement shows the value before decreasing it. Starting at 3, the label shows 3,
        /// 2, 1 and then is set to "0". Starting at 0, it shows "0" once and stops.
        /// </summary>
        void TimeReduce()
        {
            labelGainMedalNum.text = (mLastMedalNum--).ToString();
            if (mLastMedalNum <= 0)
            {
                CancelInvoke("TimeReduce");
                labelGainMedalNum.text = "0";
            }
        }

        /// <summary>
        /// Starting at 1000 with MedalNum 1003, the label shows 1001, 1002 and 1003, then stops. If
        /// the start is already at or above MedalNum, it stops after one call with the label set to
        /// MedalNum.
        /// </summary>
        void TimeAdd()
        {
            mCurrentMedalNum++;
            labelLeagueMedalNum.text = mCurrentMedalNum.ToString();
            if (mCurrentMedalNum >= LocalPlayer.MedalNum)
            {
                labelLeagueMedalNum.text = LocalPlayer.MedalNum.ToString();
                mCurrentMedalNum = lastLeague.Protype.SeasonMedalAdjustStruct.AdjustToMedalNum;
                CancelInvoke("TimeAdd");
            }
        }

        /// <summary>
        /// Each tick replays the trophy loop sound. While steps remain, a tick empties the slider,
        /// advances mLeagueLevelChange and starts LeaugeSettlementProgress. The first tick after
        /// the last step shows the level-up effect and starts the final fill. With 3 steps, ticks
        /// at 0, 5 and 10 seconds run steps and the tick at 15 starts the final fill.
        /// </summary>
        void ShowLeagueEffectCountControl()
        {
            SoundManager.Instance.PlaySoundEffect("sfx_battle_end_win_trophy_loop",true);
            if (mLeaugeEffectCount > 0)
            {
                if (mControlLeagueeffectCount >= mLeaugeEffectCount)
                {
                    gameobjectLeagueLevelUpEffect.SetActive(true);
                    spriteLeaugeIcon.gameObject.SetActive(false);
                    InvokeRepeating("CurrentShowMedalProgeress", 0f, 0.01f);
                    CancelInvoke("ShowLeagueEffectCountControl");
                }
                else
                {
                    gameobjectLeagueLevelUpEffect.SetActive(false);
                    spriteLeaugeIcon.gameObject.SetActive(true);
                    spriteEffectLeagueIcon.gameObject.SetActive(false);
                    sliderMedalNum.value = 0;
                    mLeagueLevelChange++;
                    mControlLeagueeffectCount++;
                    InvokeRepeating("LeaugeSettlementProgress", 0f, 0.01f);
                }
            }
            else
            {
                InvokeRepeating("CurrentShowMedalProgeress", 0f, 0.01f);
                CancelInvoke("ShowLeagueEffectCountControl");
            }
        }

        /// <summary>
        /// Fills the slider by 0.01 per call, so one step takes about 100 calls. At full it swaps
        /// the label and icons to league mLeagueLevelChange, plays the level-up effect and sounds,
        /// and empties the slider for the next step.
        /// </summary>
        void LeaugeSettlementProgress()
        {

            sliderMedalNum.value += 0.01f;
            if (sliderMedalNum.value >= 1)
            {

                gameobjectLeagueLevelUpEffect.SetActive(true);
                spriteLeaugeIcon.gameObject.SetActive(false);
                LeagueModel leagueData = LocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mLeagueLevelChange);
                labelLeagueLevel.text = leagueData.LeagueName;
                spriteLeaugeIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + leagueData.Protype.Icon);
                spriteEffectLeagueIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + leagueData.Protype.Icon);
                SoundManager.Instance.PlaySoundEffect("sfx_battle_end_league_level_up_once");
                SoundManager.Instance.StopSoundEffect("sfx_battle_end_win_trophy_loop");
                // The fireworks sound follows the level-up sound by 1.9 seconds.
                StartCoroutine(PlayFireworkSoundEffect());
                spriteEffectLeagueIcon.gameObject.SetActive(true);
                
                ShowLeagueIconEffect(leagueData, spriteEffectLeagueIcon);
                CancelInvoke("LeaugeSettlementProgress");
                sliderMedalNum.value = 0;
            }
        }

        IEnumerator PlayFireworkSoundEffect()
        {
            yield return new WaitForSeconds(1.9f);
            SoundManager.Instance.PlaySoundEffect("sfx_season_end_fireworks_once");
        }

        /// <summary>
        /// Final fill from 0 toward mCurrentMedalValue at 0.01 per call; a target of 0.6 stops
        /// after about 60 calls. The league name and icons are reloaded on each call, so the
        /// current league replaces whatever the last level-up step showed. Stopping ends the loop
        /// sound, attaches the icon effect and hides the mask.
        /// </summary>
        void CurrentShowMedalProgeress()
        {
            sliderMedalNum.value += 0.01f;
            labelLeagueLevel.text = currentLeague.LeagueName;
            spriteLeaugeIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + currentLeague.Protype.Icon);
            spriteEffectLeagueIcon.mainTexture = Resources.Load<Texture2D>("UITextures/LeagueLevelIcon/" + currentLeague.Protype.Icon);
            
            if (sliderMedalNum.value >= mCurrentMedalValue)
            {
                SoundManager.Instance.StopSoundEffect("sfx_battle_end_win_trophy_loop");
                if (sliderMedalNum.value <= 0)
                {
                    gameobjectProgressEffect.gameObject.SetActive(false);
                }
                ShowLeagueIconEffect(currentLeague, spriteEffectLeagueIcon);
                gameobjectMask.SetActive(false);
                CancelInvoke("CurrentShowMedalProgeress");
            }
        }

        /// <summary>
        /// Promotion-reward callback, run after a successful response. It builds the chest view for
        /// the claimed level, preloads its ship assets, pushes UIOpenChest and closes this dialog.
        /// The promotion red dot is cleared only when no queued levels remain.
        /// </summary>
        void RequestLeagueRewardSucceed()
        {
            if (mLeagueLevelArrayList == null || mLeagueLevelArrayList.Count <= 0)
            {
                LocalPlayer.DisableDotStatus("league.promotionreward");
            }
            UILoading.Instance.Show(LEAGUE_PROMOTION_REWARD_LOADING, 1.5f, -1);
            OpenedChest openedChest = new OpenedChest();
            openedChest.leagueLevel = mReceviceLeagueRewardLeagueLevel;
            LeagueModel leagueData1 = LocalPlayer.MyLeagueAndChestModelMgr.GetLeagueData(mReceviceLeagueRewardLeagueLevel);
            if (leagueData1 != null)
            {
                openedChest.ChestProtype = Db.DataBase.Instance.GetChestProtype(leagueData1.Protype.PromotionReward.ChestID);
            }
            else
            {
                openedChest.ChestProtype = Db.DataBase.Instance.GetChestProtype(currentLeague.Protype.PromotionReward.ChestID);
            }
            openedChest.ChestResult = mChestResult;
            openedChest.CreateShipView();
            CoroutineUtil.StartMonoCoroutine(openedChest.PreLoadShipAssets());
            var uiOpenChest = UIMgr.Instance.GetUI("UIOpenChest");
            // An already active chest view is closed first, so the pushed one replaces it rather
            // than stacking.
            if (null != uiOpenChest && uiOpenChest.gameObject.activeSelf)
            {
                uiOpenChest.Close();
            }
            UIMgr.Instance.Push("UIOpenChest", null, false, openedChest);
            UILoading.Instance.Hide(LEAGUE_PROMOTION_REWARD_LOADING);
            Close();
        }

        /// <summary>
        /// Stores the callback and sends the claimed level together with the common payload.
        /// ResponseLeagueLPromotionReward handles the reply.
        /// </summary>
        void RequestLeaguePromotionReward(int leagueLevel, System.Action callback)
        {
            mCallbackLeaguePromotionReward = callback;
            Hashtable pl = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();
            pl.Add("league_level", leagueLevel);
            MELVITIA.Neton.NetonMsgReceiveLeaguePromotionReward msg = new MELVITIA.Neton.NetonMsgReceiveLeaguePromotionReward(pl);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, ResponseLeagueLPromotionReward);
        }

        /// <summary>
        /// On an error code below zero, the dialog closes and the stored callback never runs. On
        /// success, it reads data.chest_result into mChestResult, updates the fleet's battle ships
        /// from its ship_battle list, and runs the callback once before clearing it.
        /// </summary>
        void ResponseLeagueLPromotionReward(MELVITIA.Neton.NetonTalk talk)
        {
            int errCode = UIUtils.CheckResponseSucc(talk);
            if (errCode < 0)
            {
                UIDialogManager.Instance.CloseDialog(UILeagueChestReward.LEAGUESEASON_DIALOGNAME);
                return;
            }
            Hashtable responseMsg = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable chestResultHash = Telnenex.SailCraft.Utils.Utils.LoadHashtable(responseMsg, "data");
            Hashtable tmpHash = Telnenex.SailCraft.Utils.Utils.LoadHashtable(chestResultHash, "chest_result");
            mChestResult = new ChestResult();
            mChestResult.Load(tmpHash);
            // 加载战船信息
            System.Collections.ArrayList shipArrayList =
                Telnenex.SailCraft.Utils.Utils.LoadArrayList(tmpHash, "ship_battle");
            ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(shipArrayList);

            if (null != mCallbackLeaguePromotionReward)
            {
                mCallbackLeaguePromotionReward();
                mCallbackLeaguePromotionReward = null;
            }
        }


        /// <summary>
        /// Opens the season chest only when lastLeague is known. The dialog still closes, the
        /// reward status is set to 0 and the settlement red dot is cleared in every case, so
        /// Refresh's season-reward branch no longer matches.
        /// </summary>
        void RequestLeagueSettlementRewardSucceed()
        {
            if (lastLeague != null)
            {
                UILoading.Instance.Show(LEAGUE_SETTLEMENT_REWARD_LOADING, 1.5f, -1);
                OpenedChest openedChestLeague = new OpenedChest();
                openedChestLeague.leagueLevel = ShareData.Instance.LocalPlayer.LastLeagueLevel;
                openedChestLeague.ChestProtype = Db.DataBase.Instance.GetChestProtype(lastLeague.Protype.SeasonReward.ChestID);
                openedChestLeague.ChestResult = mChestResult;
                openedChestLeague.CreateShipView();
                CoroutineUtil.StartMonoCoroutine(openedChestLeague.PreLoadShipAssets());
                var uiOpenChest = UIMgr.Instance.GetUI("UIOpenChest");
                if (null != uiOpenChest && uiOpenChest.gameObject.activeSelf)
                {
                    uiOpenChest.Close();
                }
                UIMgr.Instance.Push("UIOpenChest", null, false, openedChestLeague);
                UILoading.Instance.Hide(LEAGUE_SETTLEMENT_REWARD_LOADING);
            }
            Close();
            LocalPlayer.SeasonRewardStatus = 0;
            LocalPlayer.DisableDotStatus("league.settlementreward");
        }

        /// <summary>
        /// Same request flow as the promotion reward, with no extra payload fields.
        /// </summary>
        void RequestLeagueSettlementReward(System.Action callback)
        {
            mLeagueSettlementReward = callback;
            Hashtable pl = MELVITIA.Neton.NetonUtils.CreatePayloadWithCommonParams();
            MELVITIA.Neton.NetonMsgReceiveLeaugeSettlementReward msg = new MELVITIA.Neton.NetonMsgReceiveLeaugeSettlementReward(pl);
            MELVITIA.Neton.NetonUtils.SendNetonMsg(msg, ResponseLeagueSettlementReward);
        }

        /// <summary>
        /// Same parsing as the promotion response, but it runs and clears mLeagueSettlementReward
        /// instead.
        /// </summary>
        void ResponseLeagueSettlementReward(MELVITIA.Neton.NetonTalk talk)
        {
            int errCode = UIUtils.CheckResponseSucc(talk);
            if (errCode < 0)
            {
                UIDialogManager.Instance.CloseDialog(UILeagueChestReward.LEAGUESEASON_DIALOGNAME);
                return;
            }
            Hashtable responseMsg = talk.GetResponseMsg().GetPayloadHashtable();
            Hashtable chestResultHash = Telnenex.SailCraft.Utils.Utils.LoadHashtable(responseMsg, "data");
            Hashtable tmpHash = Telnenex.SailCraft.Utils.Utils.LoadHashtable(chestResultHash, "chest_result");
            mChestResult = new ChestResult();
            mChestResult.Load(tmpHash);
            // 加载战船信息
            System.Collections.ArrayList shipArrayList =
                Telnenex.SailCraft.Utils.Utils.LoadArrayList(tmpHash, "ship_battle");
            ShareData.Instance.LocalPlayer.FleetModel.UpdateBattleShips(shipArrayList);
            if (null != mLeagueSettlementReward)
            {
                mLeagueSettlementReward();
                mLeagueSettlementReward = null;
            }
        }

		/// <summary>
		/// The chest click is routed by the mode flag. The promotion request sends the level stored
		/// by Refresh.
		/// </summary>
		public void OnChestClick()
	    {
            UIUtils.CloseFloatInfo();
            if (isLeagueSettlement)
            {
                RequestLeagueSettlementReward(RequestLeagueSettlementRewardSucceed);
            }
            else
            {
                RequestLeaguePromotionReward(mReceviceLeagueRewardLeagueLevel, RequestLeagueRewardSucceed);
            }
		}	

        /// <summary>
        /// Each branch fires the animator trigger ("Click" or "EndClidk") along with the matching
        /// coroutine.
        /// </summary>
        public void OnLeagueSettlementClick()
        {
            if (isLeagueSettlement)
            {
                animatorAction.SetTrigger("Click");
                StartCoroutine(LeagueSettlementRewardShowClick());
            }
            else
            {
                animatorAction.SetTrigger("EndClidk");
                StartCoroutine(LeagueSettlementRewardShowEndClick());
            }
        }

        /// <summary>
        /// Keeps at most one icon effect: the previous one is despawned first. A new one is spawned
        /// under the widget from the league's LeagueSettlementIconEffect name, moved to the top
        /// layer and sorted in front of the widget. An empty name spawns nothing.
        /// </summary>
        void ShowLeagueIconEffect(LeagueModel currentLegueModel, UIWidget iconWidget)
        {
            if (null != mLeagueIconEffect)
            {
                UIFXSpawnPool.It.DespawnFX(mLeagueIconEffect);
            }

            if (!string.IsNullOrEmpty(currentLegueModel.Protype.LeagueSettlementIconEffect))
            {
                mLeagueIconEffect = UIFXSpawnPool.It.SpawnFXToPoint("UIEffect/prefab/" + currentLegueModel.Protype.LeagueSettlementIconEffect, iconWidget.transform);
                if (null != mLeagueIconEffect)
                {
                    NGUITools.SetLayer(mLeagueIconEffect.gameObject, LayerUtils.LayerUIToppest);
                    SetUIFXSort(mLeagueIconEffect, iconWidget.GetComponent<UIWidget>(), this.gameObject.GetComponent<UIPanel>());
                }
            }
        }



        /// <summary>
        /// AddMissingComponent reuses an existing sort component on the effect, so calling again
        /// for the same effect retargets it instead of adding another. The behaviour is registered
        /// with the panel and its sort updated at once.
        /// </summary>
        void SetUIFXSort(Transform fxTransform, UIWidget referToWidget, UIPanel referToPanel)
        {
            UIEffectSortBehavior sortBehaviour = NGUITools.AddMissingComponent<UIEffectSortBehavior>(fxTransform.gameObject);
            sortBehaviour.widgetInFrontOfMe = referToWidget;
            sortBehaviour.panel = referToPanel;
            referToPanel.AddUISort(sortBehaviour);
            sortBehaviour.UpdateSortUI();
        }

        /// <summary>
        /// Resets per-run state for the next open: empties the promotion queue, zeroes the claimed
        /// level, the slider and the step counter, restores the captured positions and despawns the
        /// icon effect.
        /// </summary>
        public override void OnDialogClose()
        {
            base.OnDialogClose();
            mLeagueLevelArrayList.Clear();
            gameobjectLeagueChestTopLightEffect.gameObject.SetActive(false);
            mReceviceLeagueRewardLeagueLevel = 0;
            sliderMedalNum.value = 0;
            mControlLeagueeffectCount = 0;
            gameobjectMedalTweenOBJ.transform.localPosition = StartMedalIconPosition;
            spriteChestIcon.transform.localPosition = StartChestIconPosition;
            UIFXSpawnPool.It.DespawnFX(mLeagueIconEffect);
        }

    }
}
