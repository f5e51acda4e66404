/*
 * Shows one battleship offer from the shop and lets the player buy one copy or all remaining
 * copies. OnInit takes a BattleShipShopItem and looks up the player's own model for that
 * prototype. When the player owns the ship, the model's prototype is shown instead of the shop's.
 * OnDialogOpen runs RefreshUI, which fills the labels, skills, card progress and buy buttons and
 * starts a 3D preview. A purchase goes through ShopData, and its success callback refreshes the
 * buttons and starts an effect coroutine. That coroutine animates the remaining-purchase count and
 * the card bar, starting from the values the labels currently show. Closing stops coroutines,
 * destroys leftover effect clones, and closes the preview and the skill UI.
 */
namespace Telnenex.SailCraft.Game.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using DG.Tweening;
    using Telnenex.SailCraft;
    using Telnenex.SailCraft.Bridge;
    using Telnenex.SailCraft.Common;
    using Telnenex.SailCraft.Structs;
    using Telnenex.SailCraft.Game.Camera;
    using Telnenex.SailCraft.Game.Common;
    using Telnenex.SailCraft.Game.Db;
    using Telnenex.SailCraft.Game.ShipModels;
    using Telnenex.SailCraft.Game.Ships;
    using Telnenex.SailCraft.Game.Shop;
    using Telnenex.SailCraft.Game.UI.Dialog;
    using Telnenex.SailCraft.Localization;
    using Telnenex.SailCraft.Sound;
    using Telnenex.SailCraft.UICommon;
    using UnityEngine;

    public class UIShopBattleShipInfo : UIDialog
    {
        public UILabel labelTitle;
        public Transform viewportTopLeft;
        public Transform viewportBottomRight;
        public GameObject toppest;
        public UILabel labelHP;
        public UISprite spriteHP;
        public UILabel labelLevel;
        public UIProgressBar progressCardCount;
        public UISprite spriteArrow;
        public UILabel labelProgressValue;
        public UISprite spriteProgressForeground;
        public UILabel labelGrade;
        public UILabel labelRace;
        public UISprite spriteShape;
        public UILabel labelSeaArea;
        public UILabel labelLucky;
        public UISprite spriteShipQuality;
        public UILabel labelLeftBuyTimes;
        public GameObject buttonBuyOne;
        public UISprite spriteBuyOneCostTypeIcon;
        public UILabel labelBuyOneCost;
        public GameObject buttonBuyAll;
        public UISprite spriteBuyAllCostTypeIcon;
        public UILabel labelBuyAllCost;
        public UILabel labelBuyShipNum;
        public UILabel labelSoldOut;
        public UISprite spriteSkillOne;
        public UISprite spriteSkillTwo;
        public UIPanel panelBoughtEffect;
        public UISprite spriteShipIcon;
        public GameObject boughtEffect;
        /// <summary>
        /// Holds every effect clone made by DoBoughtEffectCoroutine, so DestroyAllBoughtEffect can
        /// remove clones still alive when the dialog closes.
        /// </summary>
        private List<GameObject> mBoughtEffectList = new List<GameObject>();
        private BattleShipShopItem mData;
        private BattleShipModel mBattleShipModel;
        /// <summary>
        /// Prototype used for display: the shop item's prototype by default, replaced by the owned
        /// model's prototype once the player has the ship.
        /// </summary>
        private BattleShipProtype mProtype;
        private bool mAnimate;
        /// <summary>
        /// Number of effect coroutines still running; the effect panel is hidden only when this
        /// drops to zero, so overlapping purchases keep it visible.
        /// </summary>
        private int mAnimationCount;
        private GameObject newBoughtEffect;
        /// <summary>
        /// Current card-progress sequence, kept so a new animation can kill one that has not
        /// finished.
        /// </summary>
        private DG.Tweening.Sequence mProgressTween;

        public BattleShipShopItem Data
        {
            get
            {
                return this.mData;
            }
        }

        public override bool OnInit(params object[] args)
        {
            // The check compares exact runtime types, so a subclass of BattleShipShopItem is
            // rejected too; on rejection base.OnInit is never reached.
            if ((args.Length == 0) || (args[0].GetType() != typeof(BattleShipShopItem)))
            {
                return false;
            }
            this.mData = args[0] as BattleShipShopItem;
            if (this.mData == null)
            {
                return false;
            }
            this.mProtype = this.mData.Protype;
            // A null result means the player does not own this ship; the buy checks, skill choice
            // and progress display all branch on this.
            this.mBattleShipModel = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(this.mData.Protype.Id);
            if (this.mBattleShipModel != null)
            {
                this.mProtype = this.mBattleShipModel.Protype;
            }
            return base.OnInit(args);
        }

        public override void OnDialogClose()
        {
            // Coroutines are stopped before the clones are destroyed, so no effect coroutine
            // resumes afterwards and touches the list or the panel.
            base.StopAllCoroutines();
            this.DestroyAllBoughtEffect();
            PreviewShipControlMgr.Instance.ClosePreview("Preview3D");
            UIShipSkill.CloseUI();
            base.OnDialogClose();
        }

        public override void OnDialogOpen()
        {
            this.RefreshUI();
            base.OnDialogOpen();
        }

        public void OnBuyBattleShipFailed()
        {
            UIMessageBox.Instance.ShowOnlyOK(UIMessageBox.Title_Buy, UIMessageBox.Desc_Buy_Failed, UIMessageBox.Btn_Sure, null, null);
        }

        public void OnBuyBattleShipSuccess()
        {
            // The model is read again because a first purchase can create it; its prototype is
            // then used without a null check.
            this.mBattleShipModel = ShareData.Instance.LocalPlayer.FleetModel.GetBattleShipModeByProtypeId(this.mData.Protype.Id);
            this.mProtype = this.mBattleShipModel.Protype;
            // Only the buttons are refreshed here; the count label and progress bar are animated
            // later by the effect coroutine.
            this.RefreshBuyButtons();
            this.DoBoughtEffect();
        }

        public void OnButtonBuyAllClick()
        {
            // Buy-all is blocked when the ship's remaining card storage is smaller than the
            // remaining purchases, e.g. room for 3 with 5 left shows the limit hint and sends no
            // request; unowned ships skip this check.
            if ((this.mBattleShipModel != null) && (ShipUtils.GetMaxCardCountCanStore(this.mBattleShipModel) < this.mData.LeftBuyTimes))
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_card_reach_limit_buy_all"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            }
            else if (this.mData.LeftBuyTimes > 0)
            {
                EnumFaildType type;
                CostStruct struct2;
                // When resources are short, the lacking cost goes to HandleGoldNotEnough with
                // RequestBuyAll as its delegate; otherwise the request is sent directly.
                if (CostStruct.GetResourceLacked(this.mData.BuyAllCost, out struct2, out type))
                {
                    UIUtils.HandleGoldNotEnough(struct2, new UIPopupBoxBase.VoidDelegate(this.RequestBuyAll), null);
                }
                else
                {
                    this.RequestBuyAll();
                }
            }
        }

        public void OnButtonBuyOneClick()
        {
            // A single purchase needs room for at least one more card on an owned ship.
            if ((this.mBattleShipModel != null) && (ShipUtils.GetMaxCardCountCanStore(this.mBattleShipModel) < 1))
            {
                UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_card_reach_limit"), Vector3.zero, ColorUtils.red, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            }
            else if (this.mData.LeftBuyTimes > 0)
            {
                EnumFaildType type;
                CostStruct struct2;
                if (CostStruct.GetResourceLacked(this.mData.Cost, out struct2, out type))
                {
                    UIUtils.HandleGoldNotEnough(struct2, new UIPopupBoxBase.VoidDelegate(this.RequestBuyOne), null);
                }
                else
                {
                    this.RequestBuyOne();
                }
            }
        }

        public void OnButtonCloseClick()
        {
            this.Close();
        }

        /// <summary>
        /// The ContextMenu attribute also lets the effect be started from the component's menu in
        /// the Unity editor.
        /// </summary>
        [ContextMenu("Do Animation")]
        private void DoBoughtEffect()
        {
            base.StartCoroutine(this.DoBoughtEffectCoroutine());
        }

        private IEnumerator DoBoughtEffectCoroutine()
        {
            this.mAnimationCount++;
            // The target count is captured before the first wait, so the bar animates to the card
            // count held at purchase time.
            int targetCount = this.mBattleShipModel.CardNum;
            // The flying icon copies both the atlas and the sprite name of the quality sprite; the
            // sprite name is only valid within that atlas.
            this.spriteShipIcon.atlas = this.spriteShipQuality.atlas;
            this.spriteShipIcon.spriteName = this.spriteShipQuality.spriteName;
            this.panelBoughtEffect.gameObject.SetActive(true);
            NGUITools.SetLayer(this.panelBoughtEffect.gameObject, LayerUtils.LayerUIToppest);
            // The template stays inactive, and each purchase gets its own active clone under the
            // same parent with the template's rotation and scale.
            this.boughtEffect.SetActive(false);
            // Touch is disabled only while the clone is set up and re-enabled before the first
            // wait, so the rest of the animation does not block input.
            UIMgr.Instance.DisableTouch();
            GameObject newBoughtEffect = UnityEngine.Object.Instantiate(this.boughtEffect) as GameObject;
            newBoughtEffect.transform.parent = this.boughtEffect.transform.parent;
            newBoughtEffect.transform.localRotation = this.boughtEffect.transform.localRotation;
            newBoughtEffect.transform.localScale = this.boughtEffect.transform.localScale;
            newBoughtEffect.SetActive(true);
            this.mBoughtEffectList.Add(newBoughtEffect);
            SoundManager.Instance.PlaySoundEffect("sfx_buywarship_once");
            this.RefreshLeftBuyTimes(true);
            UIMgr.Instance.EnableTouch();
            yield return new WaitForSeconds(0.5f);
            if (this.mBattleShipModel != null)
            {
                BattleShipUpgradeProtype nextLevelUpgradeProtype = this.mBattleShipModel.GetNextLevelUpgradeProtype();
                // Passing -1 tells SetCardsCount to keep the denominator already shown in the
                // progress label.
                this.SetCardsCount(targetCount, (nextLevelUpgradeProtype != null) ? nextLevelUpgradeProtype.Card : -1, true);
            }
            else
            {
                this.SetCardsCount(targetCount, -1, true);
            }
            // The 0.36 s wait covers most of the 0.5 s count tween before this run's panel and
            // clone are cleaned up.
            yield return new WaitForSeconds(0.36f);
            this.mAnimationCount--;
            if (this.mAnimationCount <= 0)
            {
                this.panelBoughtEffect.gameObject.SetActive(false);
            }
            if (newBoughtEffect != null)
            {
                this.mBoughtEffectList.Remove(newBoughtEffect);
                UnityEngine.Object.Destroy(newBoughtEffect);
            }
        }

        /// <summary>
        /// Destroys every clone still listed and empties the list; null entries are skipped.
        /// </summary>
        private void DestroyAllBoughtEffect()
        {
            for (int i = 0; i < this.mBoughtEffectList.Count; i++)
            {
                if (this.mBoughtEffectList[i] != null)
                {
                    UnityEngine.Object.Destroy(this.mBoughtEffectList[i]);
                }
            }
            this.mBoughtEffectList.Clear();
        }

        private void RefreshBuyButtons()
        {
            // With more than one purchase left both buttons show; with exactly one only buy-one
            // shows; with none the sold-out label replaces them.
            if (this.mData.LeftBuyTimes > 1)
            {
                this.labelSoldOut.gameObject.SetActive(false);
                this.buttonBuyAll.SetActive(true);
                UIUtils.SetCostIconAndLabel(this.mData.BuyAllCost, this.spriteBuyAllCostTypeIcon, this.labelBuyAllCost, string.Empty, 0);
                this.labelBuyShipNum.text = string.Format(MyLocalization.GetString("text_buy_num_ship"), this.mData.LeftBuyTimes);
                this.buttonBuyOne.SetActive(true);
                UIUtils.SetCostIconAndLabel(this.mData.Cost, this.spriteBuyOneCostTypeIcon, this.labelBuyOneCost, string.Empty, 0);
            }
            else
            {
                this.buttonBuyAll.SetActive(false);
                if (this.mData.LeftBuyTimes > 0)
                {
                    this.labelSoldOut.gameObject.SetActive(false);
                    this.buttonBuyOne.SetActive(true);
                    UIUtils.SetCostIconAndLabel(this.mData.Cost, this.spriteBuyOneCostTypeIcon, this.labelBuyOneCost, string.Empty, 0);
                }
                else
                {
                    this.buttonBuyOne.SetActive(false);
                    this.labelSoldOut.gameObject.SetActive(true);
                }
            }
            // Greying depends only on storage room, separately from which buttons are visible:
            // buy-one greys when no card fits, and buy-all greys when fewer cards fit than remain
            // to buy.
            if ((this.mBattleShipModel != null) && (ShipUtils.GetMaxCardCountCanStore(this.mBattleShipModel) < 1))
            {
                this.buttonBuyOne.GetComponent<UIWidget>().grey = true;
            }
            else
            {
                this.buttonBuyOne.GetComponent<UIWidget>().grey = false;
            }
            if ((this.mBattleShipModel != null) && (ShipUtils.GetMaxCardCountCanStore(this.mBattleShipModel) < this.mData.LeftBuyTimes))
            {
                this.buttonBuyAll.GetComponent<UIWidget>().grey = true;
            }
            else
            {
                this.buttonBuyAll.GetComponent<UIWidget>().grey = false;
            }
        }

        /// <summary>
        /// Sets the quality icon and label colour, then writes the remaining count as "x{n}",
        /// either directly or by tweening.
        /// </summary>
        private void RefreshLeftBuyTimes(bool animate = false)
        {
            this.spriteShipQuality.spriteName = ShipUtils.GetBattleShipLitteIconSpriteName(this.mProtype);
            this.labelLeftBuyTimes.color = ShipUtils.GetBattleShipTitleTextNormalColor(this.mProtype.Quality);
            ShipUtils.SetBattleShipRarityTypeColorOutline8(this.labelLeftBuyTimes);
            if (animate)
            {
                // The start value is parsed from the shown text after stripping leading 'x'
                // characters, e.g. "x5" gives 5, then tweens to LeftBuyTimes over 0.5 s; the label
                // must already hold this format, which the non-animated call in RefreshUI writes.
                int currentCount = int.Parse(this.labelLeftBuyTimes.text.TrimStart(new char[] { 'x' }));
                DOTween.To(()  => currentCount, delegate (int value)
                {
                    currentCount = value;
                    this.labelLeftBuyTimes.text = string.Format("x{0}", value);
                }, this.mData.LeftBuyTimes, 0.5f);
            }
            else
            {
                this.labelLeftBuyTimes.text = string.Format("x{0}", this.mData.LeftBuyTimes);
            }
        }

        /// <summary>
        /// Fills the whole dialog from mProtype and mBattleShipModel without animation; the order
        /// matters because RefreshLeftBuyTimes writes the label format that later animated updates
        /// parse.
        /// </summary>
        public void RefreshUI()
        {
            this.labelTitle.text = ShipUtils.GetShipName(this.mProtype);
            this.labelTitle.color = ShipUtils.GetBattleShipTitleTextNormalColor(this.mProtype.Quality);
            ShipUtils.SetBattleShipRarityTypeColorOutline8(this.labelTitle);
            this.RefreshToppest();
            this.RefreshSkillGrid();
            this.labelGrade.text = ShipUtils.GetBattleShipQualityText(this.mProtype);
            this.labelGrade.color = ShipUtils.GetBattleShipTitleTextNormalColor(this.mProtype.Quality);
            ShipUtils.SetBattleShipRarityTypeColorOutline8(this.labelGrade);
            this.labelRace.text = ShipUtils.GetBattleShipRaceText(this.mProtype);
            this.spriteShape.spriteName = ShipUtils.GetBattleShipShapeSpriteName(this.mProtype);
            this.spriteShape.MakePixelPerfect();
            if (this.mBattleShipModel != null)
            {
                this.labelSeaArea.text = this.mBattleShipModel.Protype.Seaarea.ToString();
                this.labelLucky.text = this.mBattleShipModel.Protype.Lucky.ToString();
            }
            else
            {
                this.labelSeaArea.text = this.mProtype.Seaarea.ToString();
                this.labelLucky.text = this.mProtype.Lucky.ToString();
            }
            this.RefreshLeftBuyTimes(false);
            this.RefreshBuyButtons();
            // Only this object's own layer is changed, unlike NGUITools.SetLayer, which also sets
            // the children's layers.
            this.toppest.gameObject.layer = LayerUtils.LayerUIToppest;
            PreviewShipControlMgr.Instance.PreviewShip("Preview3D", this.mProtype, this.viewportTopLeft, this.viewportBottomRight, true, true, true, false, EnumShipQuality.Common, true, 30);
        }

        /// <summary>
        /// Shows up to two skills: the first list entry goes to the first sprite and the second to
        /// the second, and missing entries hide their sprite.
        /// </summary>
        private void RefreshSkillGrid()
        {
            this.spriteSkillOne.atlas = ShipUtils.ShipSkillIconAtlas;
            this.spriteSkillTwo.atlas = ShipUtils.ShipSkillIconAtlas;
            BattleShipProtype dataProtype = this.mData.Protype;
            List<UIBattleShipSkillItemInfo> list = new List<UIBattleShipSkillItemInfo>();
            if (this.mBattleShipModel != null)
            {
                dataProtype = this.mBattleShipModel.Protype;
                // An owned ship at top level lists its current-level skill infos; any other owned
                // ship, or an unowned one, uses the general skill item list.
                if (this.mBattleShipModel.IsTopLevel())
                {
                    list.AddRange(ShipUtils.GetCurrentLevelBattleShipSkillInfos(this.mBattleShipModel.Protype));
                }
                else
                {
                    list.AddRange(ShipUtils.GetUIBattleShipSkillItemInfoList(this.mBattleShipModel.Protype));
                }
            }
            else
            {
                list.AddRange(ShipUtils.GetUIBattleShipSkillItemInfoList(dataProtype));
            }
            if (list.Count > 0)
            {
                this.spriteSkillOne.gameObject.SetActive(true);
                this.spriteSkillOne.spriteName = list[0].shipSkill._icon;
                // Each skill sprite's info item gets the entry, the model (null when unowned) and
                // the shop prototype id.
                this.spriteSkillOne.gameObject.GetComponent<ShopBattleshipSkillInfoItem>().SetData(list[0], this.mBattleShipModel, this.mData.Protype.Id);
            }
            else
            {
                this.spriteSkillOne.gameObject.SetActive(false);
            }
            if (list.Count > 1)
            {
                this.spriteSkillTwo.gameObject.SetActive(true);
                this.spriteSkillTwo.spriteName = list[1].shipSkill._icon;
                this.spriteSkillTwo.gameObject.GetComponent<ShopBattleshipSkillInfoItem>().SetData(list[1], this.mBattleShipModel, this.mData.Protype.Id);
            }
            else
            {
                this.spriteSkillTwo.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Writes HP, level and the card progress without animation, so the progress label holds
        /// "count/needed" for later animated updates.
        /// </summary>
        private void RefreshToppest()
        {
            this.labelHP.text = this.mProtype.Hp.ToString();
            this.spriteHP.spriteName = ShipUtils.GetBattleShipQuailtySpriteNameHaveArrow(this.mProtype);
            if (this.mBattleShipModel != null)
            {
                this.labelLevel.text = string.Format(MyLocalization.GetString("text_shipLevel_des"), this.mBattleShipModel.Level);
                BattleShipUpgradeProtype nextLevelUpgradeProtype = this.mBattleShipModel.GetNextLevelUpgradeProtype();
                // An owned ship below max level shows its cards against the next level's
                // requirement, e.g. 12 cards and 20 needed gives "12/20"; at max level the
                // per-quality limit from the global config is used instead.
                if (nextLevelUpgradeProtype != null)
                {
                    this.SetCardsCount(this.mBattleShipModel.CardNum, nextLevelUpgradeProtype.Card, false);
                }
                else
                {
                    // The dictionary indexer throws KeyNotFoundException if the config has no
                    // entry for this quality.
                    int num = SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict[this.mBattleShipModel.Protype.Quality];
                    this.SetCardsCount(this.mBattleShipModel.CardNum, num, false);
                }
            }
            else
            {
                this.labelLevel.text = string.Format(MyLocalization.GetString("text_shipLevel_des"), this.mProtype.Level);
                // An unowned ship shows zero cards against the level-1 upgrade requirement for its
                // quality.
                BattleShipUpgradeProtype battleShipUpgradeProtype = DataBase.Instance.GetBattleShipUpgradeProtype(this.mProtype.Quality, 1);
                this.SetCardsCount(0, battleShipUpgradeProtype.Card, false);
            }
        }

        private void RequestBuyAll()
        {
            ShopData.Instance.RequestBuyBattleShip(this.mData.ProtypeId, 2, new Action(this.OnBuyBattleShipSuccess), new Action(this.OnBuyBattleShipFailed));
        }

        private void RequestBuyOne()
        {
            ShopData.Instance.RequestBuyBattleShip(this.mData.ProtypeId, 1, new Action(this.OnBuyBattleShipSuccess), new Action(this.OnBuyBattleShipFailed));
        }

        /// <summary>
        /// Updates the "count/needed" label and bar fill, and sets the bar's foreground and arrow
        /// sprites from the model, or fixed sprites when unowned.
        /// </summary>
        private void SetCardsCount(int count, int upgradeNeedCards, bool animate)
        {
            if (animate)
            {
                int currentCount = 0;
                int upgradeNeedCard = upgradeNeedCards;
                // The animation starts from the shown label, e.g. "12/20" tweens from 12 and, with
                // -1 passed, keeps 20; if the text does not split into exactly two parts, it
                // starts at 0 and the passed value is kept.
                string[] strArray = this.labelProgressValue.text.Split(new char[] { '/' });
                if (strArray.Length == 2)
                {
                    currentCount = Convert.ToInt32(strArray[0]);
                    if (upgradeNeedCard == -1)
                    {
                        upgradeNeedCard = Convert.ToInt32(strArray[1]);
                    }
                }
                // An unfinished previous sequence is killed without completing, so two tweens
                // never write the label at once.
                if ((this.mProgressTween != null) && !this.mProgressTween.IsComplete())
                {
                    this.mProgressTween.Kill(false);
                    this.mProgressTween = null;
                }
                this.mProgressTween = DG.Tweening.DOTween.Sequence();
                this.mProgressTween.Append(DG.Tweening.DOTween.To(()  => currentCount, delegate (int value)
                {
                    currentCount = value;
                    this.SetCurrentProgress(currentCount, upgradeNeedCard);
                }, count, 0.5f));
                // A pulse scales the bar to 1.3 and back to 1 over 0.08 s each; Join runs it
                // alongside the 0.5 s count tween instead of after it.
                Sequence s = DG.Tweening.DOTween.Sequence();
                s.Append(this.progressCardCount.transform.DOScale(1.3f, 0.08f).SetEase(Ease.OutSine));
                s.Append(this.progressCardCount.transform.DOScale(1f, 0.08f).SetEase(Ease.OutCubic));
                this.mProgressTween.Join(s);
            }
            else
            {
                this.SetCurrentProgress(count, upgradeNeedCards);
            }
            if (this.mBattleShipModel != null)
            {
                this.spriteProgressForeground.spriteName = this.mBattleShipModel.GetCardProgressForegroundSpriteName();
                this.spriteArrow.spriteName = this.mBattleShipModel.GetCardProgressArrowsSpriteName();
                // The arrow is hidden whenever its sprite name is null or empty.
                this.spriteArrow.enabled = !string.IsNullOrEmpty(this.spriteArrow.spriteName);
            }
            else
            {
                this.spriteProgressForeground.spriteName = "bg_buildBackprogress";
                this.spriteArrow.spriteName = "img_blue_arrow";
                this.spriteArrow.enabled = !string.IsNullOrEmpty(this.spriteArrow.spriteName);
            }
        }

        /// <summary>
        /// Writes the label as "count/needed" and fills the bar with their ratio clamped to 0..1,
        /// e.g. 25/20 gives a full bar.
        /// </summary>
        private void SetCurrentProgress(int cardNum, int upgradeneedCard)
        {
            this.labelProgressValue.text = $"{cardNum}/{upgradeneedCard}";
            this.progressCardCount.value = Mathf.Clamp01(((float)cardNum) / ((float)upgradeneedCard));
        }
    }
}
