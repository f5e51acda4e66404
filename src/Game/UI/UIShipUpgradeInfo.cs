/*
 * Shows the outcome of a ship upgrade in a dialog: the ship title, each attribute whose value
 * differs from the previous level together with its increase, any changed skills, a 3D preview and
 * a level-up effect. OnInit stores either a function-ship or a battle-ship model plus a
 * player-level-up flag and an optional close callback, and OnDialogOpen routes to the matching
 * RefreshUIData overload. Both overloads first hide every child of attrGrid and then switch on
 * only the rows and skill icons that changed. A coroutine fades those children in one by one, and
 * only when it finishes does the close button respond. For battle ships a tween first drains the
 * card bar, and its completion switches the bar to the next level's card requirement.
 * OnDialogClose tears down the preview, particles, coroutines and model references, and may pass
 * the stored callback on to the player level-up dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Sound;
using DG.Tweening;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIShipUpgradeInfo : UIDialog
    {
        #region Declaration

        /// <summary>
        /// Arrow sprite used while the bar shows the cards being spent; the tween completion later
        /// switches it to the blue arrow or, at max level, to the sprite the model supplies.
        /// </summary>
        private const string IMG_GREEN_ARROW_SPRITENAME = "img_green_arrow";

        /// <summary>
        /// Bar foreground restored on every battle-ship refresh, because the max-level branch may
        /// have swapped it for a model-specific sprite on an earlier open.
        /// </summary>
        private const string CARD_PROGRESS_SPRITENAME = "img_upgradeFrontprogress";

        public UILabel nameAndLevel;

        public UILabel carProgressCount;

        public UISlider cardProgress;

        public UISprite cardArrow;

        public UISprite cardProgressForeground;

        //prefabs related

        public GameObject skillItemPrefab;

        public GameObject skillGrid;

        public GameObject attrGrid;

        public UIShipAttrItemControl ShipProtypeOne;

        public UIShipAttrItemControl ShipProtypeTwo;

        public UIShipAttrItemControl ShipProtypeThree;

        //3Dviewpoint related

        public Transform preview3DViewportTopLeft;

        public Transform preview3DViewPortBottomRight;

        //Particle System

        public Transform UpgradeParticleSystem;

        //add attr

        public UILabel attrAddOneText;

        public UILabel attrAddTwoText;

        public UILabel attrAddThreeText;

        public UISprite skillIconOne;

        public UISprite skillIconTwo;

        private FunctionShipModel functionShipModel;

        private BattleShipModel battleShipModel;

        private ShipAttrItem mShipAttrFirst;

        private ShipAttrItem mShipAttrSecond;

        private ShipAttrItem mShipAttrThird;

        private int gainExp;

        /// <summary>
        /// Indexed so that attrCountInts[n] == n; AttrItemCountControl(n) then turns on attrGrid
        /// child n - 1, e.g. attrCountInts[2] turns on child 1, the second attribute row, and 0
        /// turns on nothing.
        /// </summary>
        private int[] attrCountInts = new int[] { 0, 1, 2, 3 };

        /// <summary>
        /// Gate for closing: set true only at the end of WaitForShowAttrAndSkill and reset in
        /// OnDialogClose, so close clicks are ignored while rows are still appearing.
        /// </summary>
        private bool canClickSpriteMask;

        /// <summary>
        /// When true, the close callback is not invoked here but handed to the UIPlayerLevelUp
        /// dialog opened in OnDialogClose.
        /// </summary>
        private bool mLocalPlayerLevelUpJustNow;

        private VoidDelegate mOnDialogClose;

        /// <summary>
        /// Holds the card-drain tween so RefreshUIData can attach its completion handler right
        /// after PlayExpendShipCard creates it.
        /// </summary>
        private Tweener expendCardTweener;

        /// <summary>
        /// Reused across opens; cleared before each refill so skills from an earlier ship do not
        /// linger.
        /// </summary>
        private List<UIBattleShipSkillItemInfo> mBattleShipChangeSkillList = new List<UIBattleShipSkillItemInfo>();
        #endregion

        #region UIDialog Events

        /// <summary>
        /// Expects param[0] to be the ship model, param[1] the level-up flag and an optional
        /// param[2] close callback. With fewer than two entries neither model nor flag is set.
        /// Anything in param[0] that is not a FunctionShipModel is cast to BattleShipModel, so
        /// another type throws InvalidCastException. An empty array returns false without calling
        /// the base.
        /// </summary>
        public override bool OnInit(params object[] param)
        {
            if (param.Length > 1)
            {
                if (param[0] is FunctionShipModel)
                {
                    functionShipModel = (FunctionShipModel)param[0];
                }
                else
                {
                    battleShipModel = (BattleShipModel)param[0];
                }
                mLocalPlayerLevelUpJustNow = (bool)param[1];
            }

            if (param.Length > 2 && param[2] != null)
            {
                // The as-cast leaves the callback null if param[2] is not a VoidDelegate.
                mOnDialogClose = param[2] as VoidDelegate;
            }

            if (param.Length == 0)
            {
                return false;
            }

            return base.OnInit(param);
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();
            // A function-ship model takes priority; OnDialogClose nulls both fields so a later
            // open does not pick up a stale model from a previous ship.
            if (functionShipModel != null)
            {
                RefreshUIData(functionShipModel);
            }
            else
            {
                RefreshUIData(battleShipModel);
            }
            // Re-lays out the table after RefreshUIData has chosen which children are active.
            attrGrid.GetComponent<UITable>().Reposition();
        }

        public override void OnOpenAnimation(VoidDelegate onOpenAnimationCompleted)
        {
            base.OnOpenAnimation(onOpenAnimationCompleted);
        }

        #endregion

        #region 方法

        /// <summary>
        /// For each function-ship type, compares the current protype with the previous level's
        /// (GetPreLevelProtype) and fills one row per stat that changed. Mother and lab ships have
        /// one possible row, merchant ships two and energy ships three. If there is no
        /// previous-level protype, no row is shown and gainExp is left unchanged.
        /// </summary>
        private void RefreshUIData(FunctionShipModel functionShipData)
        {
            InitAttrState();

            // The card progress bar is only used for battle ships.
            cardProgress.gameObject.SetActive(false);
            nameAndLevel.text = functionShipData.GetShipTitleText();
            ShipUtils.SetBattleShipTitleTextGradientColor(nameAndLevel, EnumShipQuality.None);

            if (functionShipData.ShipType == EnumShipType.MotherShip)
            {
                MotherShipModel motherShipModel = (MotherShipModel)functionShipData;
                MotherShipProtype currentLevelProtype = 
                    (MotherShipProtype)motherShipModel.Protype.GetPreLevelProtype();
                if (currentLevelProtype != null)
                {
                    // Rows are only filled while Level does not exceed TopLevel.
                    if (motherShipModel.Level <= motherShipModel.TopLevel())
                    {
                        if (currentLevelProtype.FleetHp != motherShipModel.Protype.FleetHp)
                        {
                            mShipAttrFirst = new ShipAttrItem(
                                ShipAttrItem.ShipAttrType.FleetHP,
                                motherShipModel.Protype.FleetHp.ToString());
                            ShipProtypeOne.SetData(mShipAttrFirst);
                            // The row's number label is set to the previous level's value, while
                            // the add label below carries the difference to the new value.
                            ShipProtypeOne.labelAttrNumber.text = currentLevelProtype.FleetHp.ToString();
                            attrAddOneText.text =
                                ShipAttrItem.GetAttrAddValueText(currentLevelProtype.FleetHp, motherShipModel.Protype.FleetHp);
                            PlayLabelAnimation(attrAddOneText.gameObject);
                            AttrItemCountControl(attrCountInts[1]);
                        }
                    }
                    // Read by ShowLevelUpEffect for the gained-experience hint.
                    gainExp = motherShipModel.Protype.GainExp;
                }
            }
            else if (functionShipData.ShipType == EnumShipType.MerchantShip)
            {
                MerchantShipModel merchantShipModel = (MerchantShipModel)functionShipData;
                MerchantShipProtype currentLevelProtype = 
                    (MerchantShipProtype)merchantShipModel.Protype.GetPreLevelProtype();
                if (currentLevelProtype != null)
                {
                    if (merchantShipModel.Level <= merchantShipModel.TopLevel())
                    {
                        if (currentLevelProtype.Capacity != merchantShipModel.Protype.Capacity)
                        {
                            mShipAttrFirst =
                                new ShipAttrItem(ShipAttrItem.ShipAttrType.CoinMaxCapacity,
                                merchantShipModel.Protype.Capacity.ToString());
                            ShipProtypeOne.SetData(mShipAttrFirst);
                            ShipProtypeOne.labelAttrNumber.text = currentLevelProtype.Capacity.ToString();
                            attrAddOneText.text = ShipAttrItem.GetAttrAddValueText
                                (currentLevelProtype.Capacity, merchantShipModel.Protype.Capacity);
                            PlayLabelAnimation(attrAddOneText.gameObject);
                            AttrItemCountControl(attrCountInts[1]);
                        }
                        if (currentLevelProtype.Output != merchantShipModel.Protype.Output)
                        {
                            mShipAttrSecond = 
                                new ShipAttrItem(ShipAttrItem.ShipAttrType.CoinOutput, 
                                merchantShipModel.Protype.Output.ToString());
                            ShipProtypeTwo.SetData(mShipAttrSecond);
                            ShipProtypeTwo.labelAttrNumber.text = currentLevelProtype.Output.ToString();
                            attrAddTwoText.text = ShipAttrItem.GetAttrAddValueText
                                (currentLevelProtype.Output, merchantShipModel.Protype.Output);
                            PlayLabelAnimation(attrAddTwoText.gameObject);
                            AttrItemCountControl(attrCountInts[2]);
                        }
                    }
                    gainExp = merchantShipModel.Protype.GainExp;
                }
            }
            else if (functionShipData.ShipType == EnumShipType.EnergyShip)
            {
                EnergyShipModel energyShipModel = (EnergyShipModel)functionShipData;
                EnergyShipProtype currentLevelProtype = 
                    (EnergyShipProtype)energyShipModel.Protype.GetPreLevelProtype();
                if (currentLevelProtype != null)
                {
                    if (energyShipModel.Level <= energyShipModel.TopLevel())
                    {
                        if (currentLevelProtype.BaseEnergy != energyShipModel.Protype.BaseEnergy)
                        {
                            mShipAttrFirst =
                                new ShipAttrItem(ShipAttrItem.ShipAttrType.EnergyBase,
                                energyShipModel.Protype.BaseEnergy.ToString());
                            ShipProtypeOne.SetData(mShipAttrFirst);
                            ShipProtypeOne.labelAttrNumber.text = currentLevelProtype.BaseEnergy.ToString();
                            attrAddOneText.text = ShipAttrItem.GetAttrAddValueText
                                (currentLevelProtype.BaseEnergy, energyShipModel.Protype.BaseEnergy);
                            PlayLabelAnimation(attrAddOneText.gameObject);
                            AttrItemCountControl(attrCountInts[1]);
                        }
                        if (currentLevelProtype.EnergyOutput != energyShipModel.Protype.EnergyOutput)
                        {
                            mShipAttrSecond =
                                new ShipAttrItem(ShipAttrItem.ShipAttrType.EnergyOutput,
                                energyShipModel.Protype.EnergyOutput.ToString());
                            ShipProtypeTwo.SetData(mShipAttrSecond);
                            ShipProtypeTwo.labelAttrNumber.text = currentLevelProtype.EnergyOutput.ToString();
                            attrAddTwoText.text = ShipAttrItem.GetAttrAddValueText
                                (currentLevelProtype.EnergyOutput, energyShipModel.Protype.EnergyOutput);
                            PlayLabelAnimation(attrAddTwoText.gameObject);
                            AttrItemCountControl(attrCountInts[2]);
                        }
                        if (currentLevelProtype.EnergyMax != energyShipModel.Protype.EnergyMax)
                        {
                            mShipAttrThird =
                                new ShipAttrItem(ShipAttrItem.ShipAttrType.EnergyLimit,
                                energyShipModel.Protype.EnergyMax.ToString());
                            ShipProtypeThree.SetData(mShipAttrThird);
                            ShipProtypeThree.labelAttrNumber.text = currentLevelProtype.EnergyMax.ToString();
                            attrAddThreeText.text = ShipAttrItem.GetAttrAddValueText
                                (currentLevelProtype.EnergyMax, energyShipModel.Protype.EnergyMax);
                            PlayLabelAnimation(attrAddThreeText.gameObject);
                            AttrItemCountControl(attrCountInts[3]);
                        }
                    }
                    gainExp = energyShipModel.Protype.GainExp;
                }
            }
            else if (functionShipData.ShipType == EnumShipType.LabShip)
            {
                LabShipModel shipModel = (LabShipModel)functionShipData;
                LabShipProtype currentLevelProtype = (LabShipProtype)shipModel.Protype.GetPreLevelProtype();
                if (currentLevelProtype != null)
                {
                    if (shipModel.Level <= shipModel.TopLevel())
                    {
                        if (currentLevelProtype.SeaArea != shipModel.Protype.SeaArea)
                        {
                            mShipAttrFirst =
                                new ShipAttrItem(ShipAttrItem.ShipAttrType.SeaAreaCoefficient,
                                shipModel.Protype.SeaArea.ToString());
                            ShipProtypeOne.SetData(mShipAttrFirst);
                            // Sea area is shown as a percentage, so both the old value and the
                            // increase get a % suffix.
                            ShipProtypeOne.labelAttrNumber.text =
                                currentLevelProtype.SeaArea.ToString() + "%";
                            attrAddOneText.text =
                                ShipAttrItem.GetAttrAddValueText
                                (currentLevelProtype.SeaArea, shipModel.Protype.SeaArea) + "%";
                            PlayLabelAnimation(attrAddOneText.gameObject);
                            AttrItemCountControl(attrCountInts[1]);
                        }
                    }
                    gainExp = shipModel.Protype.GainExp;
                }
            }
            // Started by name so StopCoroutine("ShowLevelUpEffect") can address it; both run in
            // parallel, the hint appearing after 0.2 s and the rows after 0.7 s.
            StartCoroutine("ShowLevelUpEffect");
            StartCoroutine("WaitForShowAttrAndSkill");
            PreviewShipControlMgr.Instance.
                PreviewShip("Preview3D", functionShipData.BaseProtype, preview3DViewportTopLeft,
                preview3DViewPortBottomRight, false, false, false, true, EnumShipQuality.Rare, false, 60);
        }

        /// <summary>
        /// 刷新战船详细属性显示
        /// </summary>
        private void RefreshUIData(BattleShipModel battleShipModel)
        {
            AppLogger.Info(this.gameObject.name + this.gameObject.activeSelf.ToString());

            InitAttrState();
            //no battleShipCard show , only have a progress bar about upgrade card
            cardProgress.gameObject.SetActive(true);
            // Previous-level protype; when null the bar is not drained, no attribute row is shown
            // and, since ShowLevelUpEffect is only started from the tween completion, no level-up
            // effect plays.
            BattleShipProtype currentLevelProtype = (BattleShipProtype)battleShipModel.Protype.GetPreLevelProtype();
            // Unlike function ships, the gained experience comes from the model rather than the
            // protype.
            gainExp = battleShipModel.GetCurrentBattleShipGainExp();

            nameAndLevel.text = battleShipModel.GetShipTitleText();
            ShipUtils.SetBattleShipTitleTextGradientColor(nameAndLevel, battleShipModel.Protype.Quality);

            cardArrow.spriteName = IMG_GREEN_ARROW_SPRITENAME;
            cardProgressForeground.spriteName = CARD_PROGRESS_SPRITENAME;
            if (currentLevelProtype != null)
            {
                // The bar starts full, with the count shown as X/X where X is
                // GetCurrentBattleshipCard(), and the tween then drains it to 0 over one second.
                cardProgress.value = 1;
                carProgressCount.text = string.Format("{0}/{1}",
                  battleShipModel.GetCurrentBattleshipCard(), battleShipModel.GetCurrentBattleshipCard());

                PlayExpendShipCard();
                // Runs after the one-second drain; StartCoroutine cannot run on an inactive
                // GameObject, hence the activeSelf check.
                expendCardTweener.OnComplete(() =>
                {
                    if (gameObject.activeSelf)
                    {
                        StartCoroutine("ShowLevelUpEffect");
                    }
                    cardArrow.spriteName = "img_blue_arrow";

                    BattleShipUpgradeProtype nextBattleShipLevelProtype =
                        battleShipModel.GetNextLevelUpgradeProtype();
                    // If there is a next level, the bar restarts empty against that level's card
                    // requirement, e.g. "0/50" when Card is 50.
                    if (nextBattleShipLevelProtype != null)
                    {
                        cardProgress.value = 0;
                        carProgressCount.text = string.Format("{0}/{1}", 0, nextBattleShipLevelProtype.Card);
                    }
                    else
                    {
                        // At max level the bar shows held cards against the per-quality limit,
                        // e.g. CardNum 30 with a limit of 120 gives value 0.25 and "30/120"; a
                        // quality missing from the dictionary throws KeyNotFoundException.
                        int shipCardConfig =
                            SailCraftGlobalConfig.Instance.battleShipMaxLevelCanHoldCardCountLimitDict
                            [battleShipModel.Protype.Quality];
                        // The float cast avoids integer division, which would give 0 for 30/120.
                        cardProgress.value = (float)battleShipModel.CardNum / shipCardConfig;
                        carProgressCount.text = string.Format("{0}/{1}",
                            battleShipModel.CardNum, shipCardConfig);
                        cardProgressForeground.spriteName = battleShipModel.GetCardProgressForegroundSpriteName();
                        cardArrow.spriteName = battleShipModel.GetCardProgressArrowsSpriteName();
                    }
                });

                // battleship seaarea info -    
                if (currentLevelProtype.Seaarea != battleShipModel.Protype.Seaarea)
                {
                    mShipAttrFirst = new ShipAttrItem(ShipAttrItem.ShipAttrType.BattleShipSeaArea,
                        battleShipModel.Protype.Seaarea.ToString());
                    ShipProtypeOne.SetData(mShipAttrFirst);
                    ShipProtypeOne.labelAttrNumber.text = currentLevelProtype.Seaarea.ToString();
                    attrAddOneText.text = ShipAttrItem.GetAttrAddValueText
                        (currentLevelProtype.Seaarea, battleShipModel.Protype.Seaarea);
                    PlayLabelAnimation(attrAddOneText.gameObject);
                    AttrItemCountControl(attrCountInts[1]);
                }

                // battleship lucky info - 
                if (currentLevelProtype.Lucky != battleShipModel.Protype.Lucky)
                {
                    mShipAttrSecond = new ShipAttrItem(ShipAttrItem.ShipAttrType.LucklyValue,
                        battleShipModel.Protype.Lucky.ToString());
                    ShipProtypeTwo.SetData(mShipAttrSecond);
                    ShipProtypeTwo.labelAttrNumber.text = currentLevelProtype.Lucky.ToString();
                    attrAddTwoText.text = ShipAttrItem.GetAttrAddValueText
                        (currentLevelProtype.Lucky, battleShipModel.Protype.Lucky);
                    PlayLabelAnimation(attrAddTwoText.gameObject);
                    AttrItemCountControl(attrCountInts[2]);
                }
            }
            else
            {
                // A count of 0 activates nothing, so all rows stay hidden from InitAttrState.
                AttrItemCountControl(0);
            }
            cardArrow.MakePixelPerfect();
            mBattleShipChangeSkillList.Clear();
            mBattleShipChangeSkillList.AddRange
                (ShipUtils.GetChangeBattleShipSkillInfo(battleShipModel.Protype, currentLevelProtype));
            if (mBattleShipChangeSkillList != null && mBattleShipChangeSkillList.Count != 0)
            {
                for (var index = 0; index < mBattleShipChangeSkillList.Count; index++)
                {
                    // Skill icons occupy attrGrid children from index 3 onward, after the three
                    // attribute rows, so the first changed skill goes to child 3; the grid needs
                    // at least 3 + skill count children or GetChild throws.
                    attrGrid.transform.GetChild(index + 3).gameObject.SetActive(true);
                    GameObject skillIconObj = attrGrid.transform.GetChild(index + 3).gameObject;
                    if (skillIconObj != null)
                    {
                        //skill icon
                        UIShipUpgradeSkillIconItem upgradeSkillIcon =
                            skillIconObj.GetComponent<UIShipUpgradeSkillIconItem>();
                        if (upgradeSkillIcon != null)
                        {
                            upgradeSkillIcon.SetData(mBattleShipChangeSkillList[index]);
                            // The particle loop is hidden here and turned on by
                            // WaitForShowAttrAndSkill when the icon fades in.
                            upgradeSkillIcon.skillParticleLoop.gameObject.SetActive(false);
                        }
                    }
                }
            }
            //修改技能2的左的位置，有时会遮挡白条的位置
            if (skillIconOne.transform.localPosition.x < Mathf.Abs(540.000f))
            {
                skillIconOne.transform.localPosition = new Vector3(540.000f, skillIconOne.transform.localPosition.y);
            }
            // Same clamp for the second icon at x = 640.
            if (skillIconTwo.transform.localPosition.x < Mathf.Abs(640.00f))
            {
                skillIconTwo.transform.localPosition = new Vector3(640.000f, skillIconTwo.transform.localPosition.y);
            }

            // ShowLevelUpEffect is not started here; for battle ships it comes from the tween
            // completion.
            StartCoroutine("WaitForShowAttrAndSkill");
            PreviewShipControlMgr.Instance.
                PreviewShip("Preview3D", battleShipModel.BaseProtype, preview3DViewportTopLeft,
                preview3DViewPortBottomRight, false, false, false, true, battleShipModel.Protype.Quality, false, 60);

        }

        /// <summary>
        /// Puts the particle system at local z = -500, shows it, plays the level-up sound and after
        /// 0.2 s shows a fading hint with gainExp formatted into the localized string.
        /// </summary>
        private IEnumerator ShowLevelUpEffect()
        {
            UpgradeParticleSystem.transform.localPosition = new Vector3(0, 0, -500);
            UpgradeParticleSystem.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundEffect("sfx_levelup_once");
            yield return new WaitForSeconds(0.2f);
            UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(
                string.Format(MyLocalization.GetString("text_shipupgrade_gainexp", true), gainExp),
                Vector3.zero, Color.white, true, 50, UILabel.Effect.Shadow, 0.5f, 3f, 1f, 300f, true);
            
            StopCoroutine("ShowLevelUpEffect");
        }

        /// <summary>
        /// First hides every active child by alpha 0 with an x offset of i * 100 and re-lays out
        /// the table. After 0.7 s it reveals each active child in turn, 0.5 s apart, with a scale
        /// pop to 1.3 and back over 0.16 s. With three active rows, the last appears at 0.7 + 3 ×
        /// 0.5 = 2.2 s, and only then is closing allowed.
        /// </summary>
        private IEnumerator WaitForShowAttrAndSkill()
        {
            //hide all skill and attr item
            for (int i = 0; i < attrGrid.transform.childCount; i++)
            {
                if(attrGrid.transform.GetChild(i).gameObject.activeSelf)
                {
                    attrGrid.transform.GetChild(i).GetComponent<UIWidget>().alpha = 0;
                    attrGrid.transform.GetChild(i).localPosition = new Vector3(i * 100, 0);
                }
            }
            attrGrid.GetComponent<UITable>().Reposition();

            yield return new WaitForSeconds(0.7f);
            for (int i = 0; i < attrGrid.transform.childCount; i++)
            {
                if (attrGrid.transform.GetChild(i).gameObject.activeSelf)
                {
                    yield return new WaitForSeconds(0.5f);
                    attrGrid.transform.GetChild(i).GetComponent<UIWidget>().alpha = 1f;
                    if (i >= 3)
                    {
                        // Children from index 3 on are expected to carry
                        // UIShipUpgradeSkillIconItem; their looping particle starts as each icon
                        // becomes visible.
                        attrGrid.transform.GetChild(i).GetComponent<UIShipUpgradeSkillIconItem>().skillParticleLoop.gameObject.SetActive(true);
                    }
                    //attr add icon and value
                    Sequence sequenceAttr = DOTween.Sequence();
                    sequenceAttr.Append(attrGrid.transform.GetChild(i).DOScale(1.3f, 0.08f).SetEase(Ease.OutSine));
                    sequenceAttr.Append(attrGrid.transform.GetChild(i).DOScale(1f, 0.08f).SetEase(Ease.OutCubic));
                }
            }
            canClickSpriteMask = true;
        }

        /// <summary>
        /// Deactivates every child, skill icons included, so each refresh starts from an empty grid
        /// and only changed items are turned back on.
        /// </summary>
        private void InitAttrState()
        {
            for (int i = 0; i < attrGrid.transform.childCount; i++)
            {
                attrGrid.transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Activates only the single child at index IsActiveCount - 1 and never deactivates any; 0
        /// is a no-op.
        /// </summary>
        private void AttrItemCountControl(int IsActiveCount)
        {
            if (IsActiveCount != 0)
            {
                attrGrid.transform.GetChild(IsActiveCount - 1).gameObject.SetActive(true);
            }
        }

        #endregion

        #region Methods
        /*--------------------UiButton method-----------------------*/

        public override void OnDialogClose()
        {
            // Closing is blocked again at once, so clicks during teardown are ignored.
            base.OnDialogClose();
            canClickSpriteMask = false;
            PreviewShipControlMgr.Instance.ClosePreview("Preview3D");

            //显示玩家升级
            
            if (mLocalPlayerLevelUpJustNow)
            {
                // With a player level-up pending, the callback is passed to the level-up dialog;
                // OnCloseButtonClick skips calling it in this case.
                if (mOnDialogClose != null)
                {
                    UIDialogManager.Instance.OpenDialog("UIPlayerLevelUp", true, null, mOnDialogClose);
                }
                else
                {
                    UIDialogManager.Instance.OpenDialog("UIPlayerLevelUp", true, null);
                }
            }

            //reset particle to init state
            UpgradeParticleSystem.transform.position = Vector3.zero;
            // ShowLevelUpEffect sets the local position again before the next display.
            UpgradeParticleSystem.gameObject.SetActive(false);

            // Removes any TweenAlpha components left on the add labels so a later open starts
            // without them.
            if (attrAddOneText.gameObject.GetComponent<TweenAlpha>()!=null)
            {
                Object.Destroy(attrAddOneText.gameObject.GetComponent<TweenAlpha>());
            }

            if (attrAddTwoText.gameObject.GetComponent<TweenAlpha>() != null)
            {
                Object.Destroy(attrAddTwoText.gameObject.GetComponent<TweenAlpha>());
            }

            if (attrAddThreeText.gameObject.GetComponent<TweenAlpha>() != null)
            {
                Object.Destroy(attrAddThreeText.gameObject.GetComponent<TweenAlpha>());
            }
            
            StopAllCoroutines();
            
            // Clearing both references matters because OnDialogOpen prefers functionShipModel; a
            // leftover one would be shown instead of a newly passed battle ship.
            if (functionShipModel != null)
            {
                functionShipModel = null;
            }
            if (battleShipModel != null)
            {
                battleShipModel = null;
            }
        }

        private void PlayLabelAnimation(GameObject ChangeObj)
        {
        }

        /// <summary>
        /// 船卡减少 显示船卡经过动画
        /// </summary>
        private void PlayExpendShipCard()
        {
            //play SoundEffect,play animation
            SoundManager.Instance.PlaySoundEffect("sfx_battle_end_win_trophy_loop");
            // Tweens cardProgress.value from its current value to 0 over one second; the returned
            // tweener must be stored before RefreshUIData attaches OnComplete.
            expendCardTweener = DOTween.To(
                () => cardProgress.value,
                x => cardProgress.value = x,
                0, 1);
        }

        protected override void OnBackPressed()
        {
            // Back presses are ignored unless the dialog is fully open; otherwise they follow the
            // same canClickSpriteMask gate as the close button.
            if (this.cycle != UICycle.Openned)
            {
                return;
            }
            OnCloseButtonClick();
        }

        public void OnCloseButtonClick()
        {
            if (canClickSpriteMask)
            {
                if (!mLocalPlayerLevelUpJustNow)
                {
                    if (mOnDialogClose != null)
                    {
                        // The callback is cleared after its single call so a repeated click cannot
                        // fire it twice.
                        mOnDialogClose();
                        mOnDialogClose = null;
                    }
                }
                Close();
            }
        }
        #endregion
    }
}
