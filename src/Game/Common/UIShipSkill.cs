/*
 * Shows one pop-up that describes a ship, a ship skill, a skill upgrade, a spell or a placed
 * installation, anchored next to a UI widget or a 3D object. A singleton instance, created on
 * first use, owns every panel. Each public Show method activates one panel (two for the upgrade
 * case), fills its labels from DataBase prototypes and localized strings, places it through
 * SetPosition and optionally places the arrow. Each then ends in the parameterless Show, which
 * raises the panel depth and plays the open tween. Hide, CloseUI or the end of the first touch in
 * a later frame play the close tween, whose callback deactivates the object unless a Show came in
 * between. When a placement is stored with follow on, Update re-projects the stored world point
 * every frame so the panel tracks a moving 3D object.
 */
using DG.Tweening;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Game.Common
{
    /// <summary>
    /// A MonoBehaviour on the prefab root. It needs a UIPanel on the same object, because Awake
    /// caches it, both tweens drive its alpha and Show may raise its depth.
    /// </summary>
    public class UIShipSkill : MonoBehaviour
    {
        /// <summary>
        /// Backing field for Instance. It stays null until Instance is first read, so CloseUI
        /// before that does nothing.
        /// </summary>
        private static UIShipSkill mInstance;
        /// <summary>
        /// Widgets of the skill panel. Both ShowSkillInfo overloads fill them, and the panel stays
        /// active beneath the upgrade panel in ShowUpgradeShipSkillInfo.
        /// </summary>
        [Space(10)]
        public UIWidget skillInfo;
        public UISprite textureSkilInfoIcon;
        public UILabel labelSkillInfoName;
        public UILabel labelSkillInfoTypePassive;
        public UILabel labelSkillInfoTypeActive;
        public UILabel labelSkillInfoEnergyCost;
        public UILabel labelSkillInfoUseTimes;
        public UILabel labelSkillInfoDescription;
        public UILabel labelSkillInfoShipName;
        public UISprite spriteLine;
        /// <summary>
        /// Visible only when the ship overload of ShowSkillInfo gets isUnlock false; it is then
        /// shown in red and formatted with UpgradeSkillShipLevel.
        /// </summary>
        public UILabel labelUnlockSkillInfoShipLevel;
        /// <summary>
        /// Rows for energy cost and use count. They are hidden for passive skills, and the
        /// description label then moves to the upper Y position.
        /// </summary>
        public Transform transformEnergyContent;
        public Transform transformSkillCountContent;

        /// <summary>
        /// Widgets of the spell panel, filled only by ShowSpellSkillInfo.
        /// </summary>
        [Space(10)]
        public UIWidget spellInfo;
        public UISprite textureSpellInfoIcon;
        public UILabel labelSpellInfoDescription;
        public UILabel labelSpellInfoSkillName;

        /// <summary>
        /// Widgets of the ship panel, shared by the four Show overloads that take a ship or an
        /// installation. Each of those calls sets the panel's width and height from the skill
        /// count.
        /// </summary>
        [Space(10)]
        public UIWidget shipInfo;
        /// <summary>
        /// Only one of these three name labels is visible at a time. LabelShipNameControl picks it
        /// by LabelShipNameType so it fits the panel width for two, one or no skills.
        /// </summary>
        public UILabel labelDoubleShipInfoName;
        public UILabel labelSingleShipInfoName;
        public UILabel labelWishShipInfoName;
        public UILabel labelShipInfoWithouSkill;
        public UIGrid gridShipInfoSkill;
        /// <summary>
        /// Only two skill items exist, so a ship or installation with more skills shows its first
        /// two.
        /// </summary>
        public UIShipSkillItem shipSkillItem0;
        public UIShipSkillItem shipSkillItem1;
        public UISprite shipShapeIcon;

        /// <summary>
        /// Every Show method in this class sets this panel inactive. The tween methods still check
        /// it when picking what to animate.
        /// </summary>
        [Space(10)]
        public UIWidget defenseSystemInfo;
        public UILabel labelDefenseSystemName;
        public UILabel labelDefenseSystemDes;

        /// <summary>
        /// Widgets of the upgrade panel. ShowUpgradeShipSkillInfo shows them while the skill panel
        /// is already open.
        /// </summary>
        [Space(10)]
        public UIWidget upgradeSkillInfo;
        public UISprite spriteupgradeSkillInfoIcon;
        public UILabel labelupgradeSkillInfoName;
        public UILabel labelupgradeSkillInfoTypePassive;
        public UILabel labelupgradeSkillInfoTypeActive;
        public UILabel labelupgradeSkillInfoEnergyCost;
        public UILabel labelupgradeSkillInfoUseTimes;
        public UILabel labelupgradeSkillInfoDescription;
        public UILabel labelupgradeSkillInfoShipName;
        public UILabel labelUpgradeSkillInfoShipLevel;
        /// <summary>
        /// One arrow sprite serves every panel. SetArrowState reparents it under the panel it
        /// points from, so it scales together with that panel's tween.
        /// </summary>
        public UISprite spriteArrow;
        public Transform transformUpgradeEnergyContent;
        public Transform transformUpgradeSkillCountContent;

        /// <summary>
        /// Switched on by each ship-panel Show overload before the shape icon is set.
        /// </summary>
        public GameObject shipShapeContainer;

        /// <summary>
        /// Ship level written into the unlock and upgrade labels. Neither ShowSkillInfo nor
        /// ShowUpgradeShipSkillInfo takes it as a parameter, so callers assign it before calling
        /// them.
        /// </summary>
        public int UpgradeSkillShipLevel = 0;
        /// <summary>
        /// The arrow goes back under this transform whenever it is hidden, including in OnDisable.
        /// </summary>
        public Transform TweeTransform;
        //default value
        private int mShipInfoSkillDescriptUpPostionY = 234; 
        private int mShipInfoSkillDescriptDownPostionY = 135;

        /// <summary>
        /// On first access, loads the prefab from Resources, adds it as a child of the UIMgr root
        /// and deactivates it. The pop-up then stays hidden until a Show call activates it.
        /// </summary>
        public static UIShipSkill Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject ob = Resources.Load<GameObject>("UIPrefabs/other/UIShipSkill");
                    GameObject go = NGUITools.AddChild(UIMgr.Instance.root.gameObject, ob);
                    mInstance = go.GetComponent<UIShipSkill>();
                    go.SetActive(false);
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Plays the close tween on an existing instance. Unlike Instance, it never creates the
        /// pop-up.
        /// </summary>
        public static void CloseUI()
        {
            if (mInstance != null)
            {
                mInstance.Hide();
            }
        }
        #region params
        /// <summary>
        /// True from Show until Hide. It is already false while the object is still active during
        /// the 0.2 s close tween. The toggle checks in the Show methods read activeSelf rather than
        /// this flag.
        /// </summary>
        private bool mIsOpen = false;
        /// <summary>
        /// Transform last picked by the tween methods. It keeps its previous value when none of the
        /// checked panels is active.
        /// </summary>
        private Transform mTweenTransform;
        /// <summary>
        /// Frame of the last OnEnable. Unlike mOpenFrame, it does not change when Show runs while
        /// the object is already active.
        /// </summary>
        private int mFrameCountWhenShow;
        private BattleShipModel mBattleShip;
        private ShipView mBattleShipView;
        /// <summary>
        /// Picks which ship name label LabelShipNameControl fills: Double for two skills, Single
        /// for one and WishShip for none.
        /// </summary>
        private enum LabelShipNameType
        {
            Single,
            Double,
            WishShip
        };
        #endregion

        public bool IsOpen
        {
            get { return mIsOpen; }
        }

        public int FrameCountSinceWhenShow
        {
            get { return mFrameCountWhenShow; }
        }

        public BattleShipModel BattleShip
        {
            get { return mBattleShip; }
        }
        private UIPanel mPanel;
        /// <summary>
        /// Caches the UIPanel whose alpha the open and close tweens animate.
        /// </summary>
        private void Awake()
        {
            mPanel = GetComponent<UIPanel>();
        }

        /// <summary>
        /// Runs each time the object turns active. It moves the object to the topmost UI layer,
        /// lets UIMgr assign its depth, records the frame and hides the upgrade level label until
        /// ShowUpgradeShipSkillInfo turns it on.
        /// </summary>
        private void OnEnable()
        {
            NGUITools.SetLayer(gameObject, LayerUtils.LayerUIToppest);
            UIMgr.Instance.SetLayerDepth(gameObject);
            mFrameCountWhenShow = Time.frameCount;
            labelUpgradeSkillInfoShipLevel.gameObject.SetActive(false);

            // Paired with the unsubscribe in OnDisable, so the handler is registered once per
            // activation instead of piling up across opens.
            UICamera.onCustomInput += this.OnCustomInput;
        }
        /// <summary>
        /// Undoes OnEnable. It restores the depth, hides the arrow under TweeTransform and clears
        /// the recorded target widget. mClickShipView and mClickInstallationObjectStatus keep their
        /// values.
        /// </summary>
        private void OnDisable()
        {
            UIMgr.Instance.RestoreLayerDepth(gameObject);
            SetArrowState(TweeTransform);
            labelUpgradeSkillInfoShipLevel.gameObject.SetActive(false);
            Instance.mTargetGameObject = null;

            UICamera.onCustomInput -= this.OnCustomInput;
        }

        /// <summary>
        /// Closes the pop-up when the first touch ends in a frame after the one in which Show last
        /// ran. Example: Show runs in frame 100, so mOpenFrame is 100; a touch ending in frame 100
        /// is ignored, and one ending in frame 101 calls CloseUI.
        /// </summary>
        private void OnCustomInput()
        {
            if (Input.touchCount > 0 && mOpenFrame < Time.frameCount)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    CloseUI();
                }
            }
        }

        /// <summary>
        /// Picks the first active panel in the order ship, skill, spell, defense. The upgrade panel
        /// is not checked, so while it shows, the skill panel active beside it is the one animated.
        /// </summary>
        private void TweenOnOpen()
        {
            if (shipInfo.gameObject.activeSelf)
            {
                mTweenTransform = shipInfo.transform;
            }
            else if (skillInfo.gameObject.activeSelf)
            {
                mTweenTransform = skillInfo.transform;
            }
            else if (spellInfo.gameObject.activeSelf)
            {
                mTweenTransform = spellInfo.transform;
            }
            else if (defenseSystemInfo.gameObject.activeSelf)
            {
                mTweenTransform = defenseSystemInfo.transform;
            }

            // Completes and then kills earlier tweens on the chosen transform and the panel before
            // new ones are built on the same targets.
            mTweenTransform.DOComplete();
            mTweenTransform.DOKill();

            mPanel.DOComplete();
            mPanel.DOKill();

            // The scale starts at 0.8, grows to 1.05 in 0.1 s and settles to 1 in another 0.1 s.
            // Meanwhile the panel alpha goes from 0 to 1 over the same 0.2 s.
            mTweenTransform.localScale = Vector3.one * 0.8f;

            Sequence seq = DOTween.Sequence();
            seq.Append(mTweenTransform.DOScale(1.05f, 0.1f).SetEase(Ease.OutSine));
            seq.Append(mTweenTransform.DOScale(1f, 0.1f).SetEase(Ease.OutCubic));

            DOTween.To(value => { mPanel.alpha = value; }, 0f, 1f, 0.2f).SetEase(Ease.OutCubic);
        }

        /// <summary>
        /// Uses the same panel choice as TweenOnOpen. Here the scale only pulses to 1.05 and back
        /// to 1 while alpha fades from 1 to 0. The callback appended after both 0.1 s steps fires
        /// 0.2 s in and decides whether the object stays active.
        /// </summary>
        private void TweenOnClose()
        {
            if (shipInfo.gameObject.activeSelf)
            {
                mTweenTransform = shipInfo.transform;
            }
            else if (skillInfo.gameObject.activeSelf)
            {
                mTweenTransform = skillInfo.transform;
            }
            else if (spellInfo.gameObject.activeSelf)
            {
                mTweenTransform = spellInfo.transform;
            }
            else if (defenseSystemInfo.gameObject.activeSelf)
            {
                mTweenTransform = defenseSystemInfo.transform;
            }

            mTweenTransform.DOComplete();
            mTweenTransform.DOKill();

            mPanel.DOComplete();
            mPanel.DOKill();

            Sequence seq = DOTween.Sequence();
            seq.Append(mTweenTransform.DOScale(1.05f, 0.1f).SetEase(Ease.InCubic));
            seq.Append(mTweenTransform.DOScale(1f, 0.1f).SetEase(Ease.InSine));
            seq.AppendCallback(OnTweenCloseCompleted);

            DOTween.To(value => { mPanel.alpha = value; }, 1f, 0f, 0.2f).SetEase(Ease.InCubic);
        }

        /// <summary>
        /// If a Show ran during the 0.2 s close tween, mIsOpen is true again, so SetActive(true)
        /// keeps the pop-up visible with its new content.
        /// </summary>
        private void OnTweenCloseCompleted()
        {
            //Do not use "Hide()". If user open and close the UI continually in a very short time. The false open may before true close.
            gameObject.SetActive(mIsOpen);
        }

        /// <summary>
        /// 根据舰船的技能，显示技能info.
        /// </summary>
        /// <param name="battleShip"></param>
        /// <param name="shipSkill"></param>
        /// <param name="targetWidget"></param>
        /// <param name="relativePivot"></param>
        /// <param name="offsetInUI">offset in ui coordinate.</param>
        public void ShowSkillInfo(BattleShipModel battleShip, StShipSkill shipSkill, UIWidget targetWidget, RelativePivot relativePivot, Vector3 offsetInUI, bool canOutOfScreen = false, bool isShowShipName = true, bool isUnlock = true, bool isShowArrow = false)
        {
            // Nothing is shown without a skill or a widget to anchor to. A missing ship only
            // removes the ship name row.
            if (shipSkill == null || targetWidget == null)
            {
                return;
            }

            if (battleShip == null) 
            {
                //如果传入的决定不显示舰船名，显示为空
                isShowShipName = false;
            }

            // Toggle: a second call for the same widget while the object is active hides the
            // pop-up instead of refreshing it. The widget's GameObject is recorded just below for
            // the next comparison.
            if (Instance.gameObject.activeSelf && Instance.mTargetGameObject == targetWidget.gameObject)
            {
                Hide();
                return;
            }
            Instance.mTargetGameObject = targetWidget.gameObject;

            // Only the skill panel stays active. Panels must be switched before
            // MoveUpSkillDescript or MoveDownSkillDescript run, because those move labels of
            // active panels only.
            skillInfo.gameObject.SetActive(true);
            upgradeSkillInfo.gameObject.SetActive(false);
            shipInfo.gameObject.SetActive(false);
            spellInfo.gameObject.SetActive(false);
            defenseSystemInfo.gameObject.SetActive(false);

            // Icon, name, costs and description come from the DataBase prototype looked up by
            // skill id. The row visibility just below instead reads shipSkill.SkillProtype.
            SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(shipSkill.skillId);


            if (isUnlock)
            {
                labelUnlockSkillInfoShipLevel.gameObject.SetActive(false);
            }
            else
            {
                labelUnlockSkillInfoShipLevel.gameObject.SetActive(true);
                labelUnlockSkillInfoShipLevel.text = string.Format(MyLocalization.GetString("text_battleship_unlockskill_shiplevel", true), UpgradeSkillShipLevel);
                labelUnlockSkillInfoShipLevel.color = ColorUtils.red;
            }


            // Starts from the active-skill layout, with both rows shown and the description at Y
            // 135. It switches to the passive layout, with rows hidden and Y 234, only when the
            // skill is not active.
            transformEnergyContent.gameObject.SetActive(true);
            MoveDownSkillDescript();
            transformSkillCountContent.gameObject.SetActive(true);
            if (!shipSkill.SkillProtype.IsActiveSkill)//if not activeSkill(release energy, will not show energy  and count)
            {
                transformEnergyContent.gameObject.SetActive(false);
                MoveUpSkillDescript();
                transformSkillCountContent.gameObject.SetActive(false);
            }

            // The atlas is fetched from the skill icon asset bundle on every call, before the
            // sprite name is assigned.
            this.textureSkilInfoIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            textureSkilInfoIcon.spriteName = skillProtype._icon;
            labelSkillInfoName.text = MyLocalization.GetString(skillProtype._name, true);
            if (skillProtype.IsActiveSkill)
            {
                labelSkillInfoTypeActive.gameObject.SetActive(true);
                labelSkillInfoTypePassive.gameObject.SetActive(false);
            }
            else
            {
                labelSkillInfoTypeActive.gameObject.SetActive(false);
                labelSkillInfoTypePassive.gameObject.SetActive(true);
            }
            
            // Energy and use count are written even for passive skills, whose rows are hidden.
            labelSkillInfoEnergyCost.text = skillProtype._energy_cost.ToString();
            labelSkillInfoUseTimes.text = skillProtype._amount.ToString();
            labelSkillInfoDescription.text = MyLocalization.GetString(skillProtype._desc_id, true);

            if (isShowShipName)
            {
                labelSkillInfoShipName.gameObject.SetActive(true);
                spriteLine.gameObject.SetActive(true);
                // Ship title and quality colour come from battleShip. It is non-null here because
                // a null ship turned isShowShipName off above.
                labelSkillInfoShipName.text = ShipUtils.GetBattleShipTitleWithLevel(battleShip);
                labelSkillInfoShipName.color = ShipUtils.GetBattleShipTitleTextNormalColor(battleShip.Protype.Quality);
            }
            else
            {
                labelSkillInfoShipName.gameObject.SetActive(false);
                spriteLine.gameObject.SetActive(false);
            }

            // The panel's top-right corner is attached to the target's pivot position plus
            // offsetInUI, with follow off. It is then kept inside the screen with a 10 unit margin
            // on each edge.
            SetPosition(skillInfo, RelativePivot.TopRight, targetWidget.GetPivotWorldPosition(relativePivot, offsetInUI), false, true);
            
            if (isShowArrow)
            {
                // Half sizes use integer division, so odd sizes round down: a widget 75 wide gives
                // 37.
                targetHalfWidth = targetWidget.width / 2;
                targetHalfHeight = targetWidget.height / 2;
                arrowIconHalfWidth = spriteArrow.width / 2;
                arrowIconHalfHeight = spriteArrow.height / 2;
                // Arrow position = the target's local position + its pivot offset + a per-pivot
                // shift, converted to world space through the target's parent. A Z rotation of 0
                // or 180 sets which way the arrow points.
                targetPivot = targetWidget.GetPivotLocalPosition(relativePivot);
                // Left pivot: the arrow is shifted 20 units right. Example: a target at local
                // (100, 50) with a pivot offset of (-60, 0) puts the arrow at (60, 50) before
                // conversion.
                if(relativePivot == RelativePivot.Left)
                {
                    mXPadding = 20;
                    Vector3 v = targetWidget.transform.parent.TransformPoint(targetWidget.transform.localPosition + targetPivot + new Vector3(mXPadding, 0, 0));
                    spriteArrow.transform.position = v;
                    spriteArrow.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                else if(relativePivot == RelativePivot.Right)
                {
                    // Right pivot: the arrow is shifted right by half its own width, so an arrow
                    // 30 wide moves 15 units. mXPadding is not read in this branch.
                    Vector3 v = targetWidget.transform.parent.TransformPoint(targetWidget.transform.localPosition + targetPivot + new Vector3(arrowIconHalfWidth, 0, 0));
                    spriteArrow.transform.position = v;
                    spriteArrow.transform.localEulerAngles = new Vector3(0, 0, 180);
                }
                else if (relativePivot == RelativePivot.BottomRight)
                {
                    // Bottom pivots raise the arrow by half the target height. The X shift is 6
                    // units right for BottomRight and half the arrow width left for BottomLeft.
                    mXPadding = 6;
                    Vector3 v = targetWidget.transform.parent.TransformPoint(targetWidget.transform.localPosition + targetPivot + new Vector3(mXPadding, targetHalfHeight, 0));
                    spriteArrow.transform.position = v;
                    spriteArrow.transform.localEulerAngles = new Vector3(0, 0, 180);
                }
                else if (relativePivot == RelativePivot.BottomLeft)
                {
                    mXPadding = 6;
                    Vector3 v = targetWidget.transform.parent.TransformPoint(targetWidget.transform.localPosition + targetPivot + new Vector3(-arrowIconHalfWidth, targetHalfHeight, 0));
                    spriteArrow.transform.position = v;
                    spriteArrow.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                else if (relativePivot == RelativePivot.TopRight)
                {
                    // TopRight shifts the arrow 21 units right and lowers it by half the target
                    // height. Any other pivot leaves the arrow where it last was, though it is
                    // still shown below.
                    mXPadding = 21;
                    Vector3 v = targetWidget.transform.parent.TransformPoint(targetWidget.transform.localPosition + targetPivot + new Vector3(mXPadding, -targetHalfHeight, 0));
                    spriteArrow.transform.position = v;
                    spriteArrow.transform.localEulerAngles = new Vector3(0, 0, 180);
                }
                // Reparenting under the skill panel makes the arrow scale along with that panel in
                // the open and close tweens.
                SetArrowState(skillInfo.transform, true);
            }
            else
            {
                // Without an arrow, it goes back under TweeTransform and is hidden.
                SetArrowState(TweeTransform);
            }

            // Activates the object, lifts its depth if needed, plays the open tween and records
            // the frame for OnCustomInput.
            Show();
        }

        /// <summary>
        /// 级联刷新使用限制.
        /// </summary>
        /// <param name="battleShip"></param>
        /// <param name="shipSkill"></param>
        /// <param name="targetWidget"></param>
        /// <param name="relativePivot"></param>
        /// <param name="offsetInUI"></param>
        /// <param name="canOutOfScreen"></param>
        public void ShowUpgradeShipSkillInfo(BattleShipModel battleShip, StShipSkill shipSkill, UIWidget targetWidget, RelativePivot relativePivot, Vector3 offsetInUI, bool canOutOfScreen = false) 
        {
            // battleShip must be non-null here too, unlike in ShowSkillInfo, even though the lines
            // below read only the skill and the widget.
            if (battleShip == null || shipSkill == null || targetWidget == null)
            {
                return;
            }

            //这句话是禁止在没打开普通的技能info，先打开skill lock悬浮框的情况.
            //正常情况下，finger的触摸会先拥有skill info的悬浮框信息.
            //但是在级联刷新的时候，skillinfoItem的sphere的hover事件会晚于shipInfo的上面.
            //所以在这里再限制一次.
            if (!IsOpen)
            {
                return;
            }

            // Unlike the other show methods, this one neither records nor compares a target
            // widget. Repeated calls therefore refresh the content instead of toggling, and the
            // skill panel stays active beneath it.
            upgradeSkillInfo.gameObject.SetActive(true);
            skillInfo.gameObject.SetActive(true);
            shipInfo.gameObject.SetActive(false);
            spellInfo.gameObject.SetActive(false);
            defenseSystemInfo.gameObject.SetActive(false);
            // The level text uses UpgradeSkillShipLevel as set by the caller. OnEnable and
            // OnDisable hide this label again.
            labelUpgradeSkillInfoShipLevel.gameObject.SetActive(true);
            labelUpgradeSkillInfoShipLevel.text = string.Format(MyLocalization.GetString("text_battleship_upgradeskill_shiplevel", true), UpgradeSkillShipLevel);
            labelUpgradeSkillInfoShipLevel.color = ColorUtils.red;

            SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(shipSkill.skillId);

            // Icon, name and costs come from the DataBase prototype, and the atlas is loaded again
            // from the asset bundle as in ShowSkillInfo.
            this.spriteupgradeSkillInfoIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            spriteupgradeSkillInfoIcon.spriteName = skillProtype._icon;
            labelupgradeSkillInfoName.text = MyLocalization.GetString(skillProtype._name, true);

            // Both panels are active at this point, so MoveDownSkillDescript and
            // MoveUpSkillDescript also move the skill panel's own description label, not just the
            // upgrade one.
            transformUpgradeEnergyContent.gameObject.SetActive(true);
            MoveDownSkillDescript();
            transformUpgradeSkillCountContent.gameObject.SetActive(true);
            // The active-or-passive layout is read from the DataBase prototype here. The passive
            // branch overrides the lower description position set just above.
            if (skillProtype.IsActiveSkill)
            {
                labelupgradeSkillInfoTypeActive.gameObject.SetActive(true);
                labelupgradeSkillInfoTypePassive.gameObject.SetActive(false);
            }
            else
            {
                MoveUpSkillDescript();
                transformUpgradeEnergyContent.gameObject.SetActive(false);
                transformUpgradeSkillCountContent.gameObject.SetActive(false);
                labelupgradeSkillInfoTypeActive.gameObject.SetActive(false);
                labelupgradeSkillInfoTypePassive.gameObject.SetActive(true);
            }
            labelupgradeSkillInfoEnergyCost.text = skillProtype._energy_cost.ToString();
            labelupgradeSkillInfoUseTimes.text = skillProtype._amount.ToString();
            labelupgradeSkillInfoDescription.text = MyLocalization.GetString(skillProtype._desc_id, true);

            // Only the upgrade panel is placed, with its top-right corner at the target pivot plus
            // offsetInUI. The skill panel keeps its earlier position.
            SetPosition(upgradeSkillInfo, RelativePivot.TopRight, targetWidget.GetPivotWorldPosition(relativePivot, offsetInUI), false, true);

            // The open tween targets the skill panel, because TweenOnOpen never looks at the
            // upgrade panel.
            Show();
        }

        public void ShowSkillInfo(SetInstallationObjectStatus setInstallationStatus, StShipSkill shipSkill, UIWidget targetWidget, RelativePivot relativePivot = RelativePivot.Left, bool canOutOfScreen = false, bool isUnlock = true)
        {
            // Variant for a skill of a placed installation. Its ship name row shows the localized
            // name of the skill that released the installation, in white.
            if (setInstallationStatus == null || shipSkill == null || targetWidget == null)
            {
                return;
            }

            // Same toggle as the ship variant: the same widget while active hides the pop-up.
            if (Instance.gameObject.activeSelf && Instance.mTargetGameObject == targetWidget.gameObject)
            {
                Hide();
                return;
            }
            Instance.mTargetGameObject = targetWidget.gameObject;

            skillInfo.gameObject.SetActive(true);
            upgradeSkillInfo.gameObject.SetActive(false);
            shipInfo.gameObject.SetActive(false);
            spellInfo.gameObject.SetActive(false);
            defenseSystemInfo.gameObject.SetActive(false);
            // The arrow is always hidden in this variant.
            SetArrowState(TweeTransform);

            SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(shipSkill.skillId);

            this.textureSkilInfoIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            textureSkilInfoIcon.spriteName = skillProtype._icon;
            labelSkillInfoName.text = MyLocalization.GetString(skillProtype._name, true);
            if (skillProtype.IsActiveSkill)
            {
                labelSkillInfoTypeActive.gameObject.SetActive(true);
                labelSkillInfoTypePassive.gameObject.SetActive(false);
            }
            else
            {
                labelSkillInfoTypeActive.gameObject.SetActive(false);
                labelSkillInfoTypePassive.gameObject.SetActive(true);
            }
            // With isUnlock false, the unlock label keeps whatever visibility the last call gave
            // it.
            if (isUnlock)
            {
                labelUnlockSkillInfoShipLevel.gameObject.SetActive(false);
            }
            // Unlike the ship variant, this one does not touch the energy and count rows or the
            // description position. They stay as the previous skill panel call left them.
            labelSkillInfoEnergyCost.text = skillProtype._energy_cost.ToString();
            labelSkillInfoUseTimes.text = skillProtype._amount.ToString();
            labelSkillInfoDescription.text = MyLocalization.GetString(skillProtype._desc_id, true);

            // The row's active state is not switched here either, so the name is visible only if
            // the last ShowSkillInfo call left the row on.
            SkillProtype releaseBySkillProtype = DataBase.Instance.GetSkillProtype(setInstallationStatus.ReleaseBySkillId);
            labelSkillInfoShipName.text = MyLocalization.GetString(releaseBySkillProtype._name, true);
            labelSkillInfoShipName.color = Color.white;

            // No extra offset is added to the pivot position, and the default pivot is Left.
            SetPosition(skillInfo, RelativePivot.TopRight, targetWidget.GetPivotWorldPosition(relativePivot), false, true);

            Show();
        }

        public void Show(BattleShipModel battleShipModel, UIWidget targetWidget, RelativePivot relativePivot = RelativePivot.Bottom, bool canOutOfScreen = false)
        {
            // Ship panel for a ship anchored to a UI widget. mBattleShip keeps the ship afterwards
            // and is exposed through BattleShip.
            if (battleShipModel == null || targetWidget == null)
            {
                return;
            }

            // Toggle on the widget's GameObject, as in ShowSkillInfo.
            if (Instance.gameObject.activeSelf && Instance.mTargetGameObject == targetWidget.gameObject)
            {
                Hide();
                return;
            }
            Instance.mTargetGameObject = targetWidget.gameObject;

            skillInfo.gameObject.SetActive(false);
            upgradeSkillInfo.gameObject.SetActive(false);
            shipInfo.gameObject.SetActive(true);
            spellInfo.gameObject.SetActive(false);
            defenseSystemInfo.gameObject.SetActive(false);

            mBattleShip = battleShipModel;
            BattleShipProtype battleShipProtype = battleShipModel.Protype;
            if (!shipShapeContainer.activeSelf)
            {
                shipShapeContainer.SetActive(true);
            }
            // The sprite name is the prefix plus the prototype's shape value, so shape 3 selects
            // shipshape_3. MakePixelPerfect then sizes the sprite to that image.
            shipShapeIcon.spriteName = "shipshape_" + battleShipProtype.Shape;
            shipShapeIcon.MakePixelPerfect();

            // Panel size follows the skill count: none gives 565 by 332 with the no-skill text,
            // one gives 600 by 816 and two give 1174 by 816.
            if (mBattleShip.Skills == null ||  mBattleShip.Skills.Count == 0)
            {
                labelShipInfoWithouSkill.gameObject.SetActive(true);
                gridShipInfoSkill.gameObject.SetActive(false);
                shipInfo.height = 332;
                shipInfo.width = 565;         
                LabelShipNameControl(LabelShipNameType.WishShip, ShipUtils.GetBattleShipTitleWithLevel(mBattleShip), ShipUtils.GetBattleShipTitleTextNormalColor(battleShipProtype.Quality), true);
            }
            else
            {
                labelShipInfoWithouSkill.gameObject.SetActive(false);
                gridShipInfoSkill.gameObject.SetActive(true);
                shipInfo.height = 816;
                shipSkillItem0.gameObject.SetActive(true);
                // Only the first two skills are shown; any later entries in Skills are ignored.
                shipSkillItem0.Show(mBattleShip.Skills[0]);
                if (mBattleShip.Skills.Count > 1)
                {
                    shipSkillItem1.gameObject.SetActive(true);
                    shipSkillItem1.Show(mBattleShip.Skills[1]);
                    LabelShipNameControl(LabelShipNameType.Double, ShipUtils.GetBattleShipTitleWithLevel(mBattleShip), ShipUtils.GetBattleShipTitleTextNormalColor(battleShipProtype.Quality), true);
                    shipInfo.width = 1174;
                }
                else
                {
                    shipSkillItem1.gameObject.SetActive(false);
                    shipInfo.width = 600;
                    LabelShipNameControl(LabelShipNameType.Single, ShipUtils.GetBattleShipTitleWithLevel(mBattleShip), ShipUtils.GetBattleShipTitleTextNormalColor(battleShipProtype.Quality), true);
                }
            }
            // Asks the grid to lay out its children again on its next update, since the number of
            // visible items may have changed.
            gridShipInfoSkill.repositionNow = true;

            // The panel's top edge is attached 30 units below the target's pivot point, with
            // follow off.
            Vector3 pivotToCenterOffset = new Vector3(0, -30, 0);
            SetPosition(shipInfo, RelativePivot.Top, targetWidget.GetPivotWorldPosition(relativePivot, pivotToCenterOffset), false, true);
            // Only a Bottom pivot gets an arrow. It sits at the target's bottom pivot, lowered by
            // half its own height, raised by mYPadding and turned 90 degrees. Example: an arrow 40
            // high gets a Y shift of -20 + 2 = -18.
            if (relativePivot == RelativePivot.Bottom)
            {
                targetHalfHeight = targetWidget.height / 2;
                arrowIconHalfHeight = spriteArrow.height / 2;
                targetPivot = targetWidget.GetPivotLocalPosition(relativePivot);
                mYPadding = 2;
                Vector3 v = targetWidget.transform.parent.TransformPoint(targetWidget.transform.localPosition + targetPivot + new Vector3(0, -arrowIconHalfHeight + mYPadding, 0));
                spriteArrow.transform.position = v;
                spriteArrow.transform.localEulerAngles = new Vector3(0, 0, 90);
                SetArrowState(shipInfo.transform, true);
            }
            else
            {
                SetArrowState(TweeTransform);
            }

            Show();
        }

        public void Show(ShipView battleShipView, RelativePivot relativePivot = RelativePivot.Bottom)
        {
            // Ship panel for a ship in the 3D scene. The data and layout logic match the widget
            // overload.
            if (battleShipView == null)
            {
                return;
            }

            // Toggle compares the ShipView itself instead of a widget.
            if (Instance.gameObject.activeSelf && Instance.mClickShipView == battleShipView)
            {
                Hide();
                return;
            }

            Instance.mClickShipView = battleShipView;
            skillInfo.gameObject.SetActive(false);
            upgradeSkillInfo.gameObject.SetActive(false);
            shipInfo.gameObject.SetActive(true);
            spellInfo.gameObject.SetActive(false);
            defenseSystemInfo.gameObject.SetActive(false);
            SetArrowState(TweeTransform);

            mBattleShipView = battleShipView;
            if (!shipShapeContainer.activeSelf)
            {
                shipShapeContainer.SetActive(true);
            }
            // The view's ShipModel is cast to BattleShipModel, which feeds both the shape sprite
            // and mBattleShip.
            BattleShipProtype battleShipProtype = (mBattleShipView.ShipModel as BattleShipModel).Protype;
            mBattleShip = mBattleShipView.ShipModel as BattleShipModel;
            shipShapeIcon.spriteName = "shipshape_" + battleShipProtype.Shape;
            shipShapeIcon.MakePixelPerfect();

            if (mBattleShip.Skills == null || mBattleShip.Skills.Count == 0)
            {
                labelShipInfoWithouSkill.gameObject.SetActive(true);
                gridShipInfoSkill.gameObject.SetActive(false);

                shipInfo.height = 332;
                shipInfo.width = 565;
                LabelShipNameControl(LabelShipNameType.WishShip, ShipUtils.GetBattleShipTitleWithLevel(mBattleShip), ShipUtils.GetBattleShipTitleTextNormalColor(battleShipProtype.Quality), true);
            }
            else
            {
                labelShipInfoWithouSkill.gameObject.SetActive(false);
                gridShipInfoSkill.gameObject.SetActive(true);

                shipInfo.height = 816;
                shipSkillItem0.gameObject.SetActive(true);
                shipSkillItem0.Show(mBattleShip.Skills[0]);
                if (mBattleShip.Skills.Count > 1)
                {
                    shipSkillItem1.gameObject.SetActive(true);
                    shipSkillItem1.Show(mBattleShip.Skills[1]);
                    shipInfo.width = 1174;
                    LabelShipNameControl(LabelShipNameType.Double, ShipUtils.GetBattleShipTitleWithLevel(mBattleShip), ShipUtils.GetBattleShipTitleTextNormalColor(battleShipProtype.Quality), true);
                }
                else
                {
                    shipSkillItem1.gameObject.SetActive(false);
                    shipInfo.width = 600;
                    LabelShipNameControl(LabelShipNameType.Single, ShipUtils.GetBattleShipTitleWithLevel(mBattleShip), ShipUtils.GetBattleShipTitleTextNormalColor(battleShipProtype.Quality), true);
                }
            }
            gridShipInfoSkill.repositionNow = true;

            // The anchor is the bounds centre of the MeshRenderer on a child named body, else of
            // the first MeshRenderer found in the hierarchy, else the object's own position.
            if (mBattleShipView.ShipGameObject != null)
            {
                Transform trans = mBattleShipView.ShipGameObject.transform.Find("body");
                MeshRenderer renderer = null;
                if (trans)
                {
                    renderer = trans.GetComponent<MeshRenderer>();
                }
                else
                {
                    renderer = mBattleShipView.ShipGameObject.GetComponentInChildren<MeshRenderer>();
                }

                Vector3 v = mBattleShipView.ShipGameObject.transform.position;
                if (renderer != null)
                {
                    v = renderer.bounds.center;
                }

                // Follow is on, so Update converts this world point to UI space every frame while
                // the pop-up is active. The panel's top-left corner then tracks the ship as it or
                // the camera moves.
                SetPosition(shipInfo, RelativePivot.TopLeft, v, true, true);
            }
            else
            {
                // Without a ship object, the panel keeps its last position and is only pushed
                // inside the 10 unit screen margins.
                shipInfo.RestrictInScreen(10, 10, 10, 10);
            }

            Show();
        }

        public void Show(SetInstallationObjectStatus setInstallationStatus, RelativePivot relativePivot = RelativePivot.Bottom)
        {
            if (setInstallationStatus == null)
            {
                return;
            }

            // Toggle compares the status object, so the same installation hides an active pop-up.
            if (Instance.gameObject.activeSelf && Instance.mClickInstallationObjectStatus == setInstallationStatus)
            {
                Hide();
                return;
            }

            Instance.mClickInstallationObjectStatus = setInstallationStatus;
            skillInfo.gameObject.SetActive(false);
            upgradeSkillInfo.gameObject.SetActive(false);
            shipInfo.gameObject.SetActive(true);
            spellInfo.gameObject.SetActive(false);
            defenseSystemInfo.gameObject.SetActive(false);
            SetArrowState(TweeTransform);

            // Installations have no ship prototype. The shape and name come from the skill that
            // released them, and the name uses the Common quality colour without an outline.
            SkillProtype releaseBySkillProtype = DataBase.Instance.GetSkillProtype(setInstallationStatus.ReleaseBySkillId);
            SetInstallationStatusShipShape(releaseBySkillProtype);
            if (setInstallationStatus.shipSkillList == null || setInstallationStatus.shipSkillList.Count == 0)
            {
                labelShipInfoWithouSkill.gameObject.SetActive(true);
                gridShipInfoSkill.gameObject.SetActive(false);
                shipInfo.height = 332;
                shipInfo.width = 565;
                LabelShipNameControl(LabelShipNameType.WishShip, MyLocalization.GetString(releaseBySkillProtype._name, true), ShipUtils.GetBattleShipTitleTextNormalColor(EnumShipQuality.Common), false);
            }
            else
            {
                labelShipInfoWithouSkill.gameObject.SetActive(false);
                gridShipInfoSkill.gameObject.SetActive(true);
                shipInfo.height = 816;
                shipSkillItem0.gameObject.SetActive(true);
                // Each listed skill id is looked up in DataBase, and the item gets the prototype
                // rather than the list entry.
                shipSkillItem0.Show(DataBase.Instance.GetSkillProtype(setInstallationStatus.shipSkillList[0].skillId));
                if (setInstallationStatus.shipSkillList.Count > 1)
                {
                    shipSkillItem1.gameObject.SetActive(true);
                    shipSkillItem1.Show(DataBase.Instance.GetSkillProtype(setInstallationStatus.shipSkillList[1].skillId));
                    shipInfo.width = 1174;
                    LabelShipNameControl(LabelShipNameType.Double, MyLocalization.GetString(releaseBySkillProtype._name, true), ShipUtils.GetBattleShipTitleTextNormalColor(EnumShipQuality.Common), false);
                }
                else
                {
                    shipSkillItem1.gameObject.SetActive(false);
                    shipInfo.width = 600;
                    LabelShipNameControl(LabelShipNameType.Single, MyLocalization.GetString(releaseBySkillProtype._name, true), ShipUtils.GetBattleShipTitleTextNormalColor(EnumShipQuality.Common), false);
                }
            }
            gridShipInfoSkill.repositionNow = true;

            // The local gameObject hides the component's own gameObject only within this method;
            // the parameterless Show call below still works on the pop-up itself.
            GameObject gameObject = BattleSetInstallationObjectMgr.Instance.GetSetInstallationGameObject(setInstallationStatus.setInstallationObjectKey);
            if(gameObject != null)
            {
                BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
                // The anchor is the BoxCollider centre converted from the installation's local
                // space to world space, with follow on as for ships.
                Vector3 position = gameObject.transform.TransformPoint(boxCollider.center);
                SetPosition(shipInfo, RelativePivot.TopLeft, position, true, true); 
            }
            else
            {
                shipInfo.RestrictInScreen(10, 10, 10, 10);
            }

            Show();
        }

        public void Show(SetInstallationObjectStatus setInstallationStatus, UIWidget targetWidget, RelativePivot relativePivot = RelativePivot.Bottom, bool canOutOfScreen = false)
        {
            // Installation panel anchored to a UI widget. It uses the installation data of the
            // overload above with the placement and Bottom arrow of the ship widget overload.
            if (setInstallationStatus == null || targetWidget == null)
            {
                return;
            }

            // Toggle on the widget's GameObject.
            if (Instance.gameObject.activeSelf && Instance.mTargetGameObject == targetWidget.gameObject)
            {
                Hide();
                return;
            }
            Instance.mTargetGameObject = targetWidget.gameObject;

            skillInfo.gameObject.SetActive(false);
            upgradeSkillInfo.gameObject.SetActive(false);
            shipInfo.gameObject.SetActive(true);
            spellInfo.gameObject.SetActive(false);
            defenseSystemInfo.gameObject.SetActive(false);
            
            SetArrowState(TweeTransform);
            SkillProtype releaseBySkillProtype = DataBase.Instance.GetSkillProtype(setInstallationStatus.ReleaseBySkillId);
            SetInstallationStatusShipShape(releaseBySkillProtype);
            if (setInstallationStatus.shipSkillList == null || setInstallationStatus.shipSkillList.Count == 0)
            {
                labelShipInfoWithouSkill.gameObject.SetActive(true);
                gridShipInfoSkill.gameObject.SetActive(false);
                shipInfo.height = 332;
                shipInfo.width = 565;
                LabelShipNameControl(LabelShipNameType.WishShip, MyLocalization.GetString(releaseBySkillProtype._name, true), ShipUtils.GetBattleShipTitleTextNormalColor(EnumShipQuality.Common), false);
            }
            else
            {
                labelShipInfoWithouSkill.gameObject.SetActive(false);
                gridShipInfoSkill.gameObject.SetActive(true);
                shipInfo.height = 816;
                shipSkillItem0.gameObject.SetActive(true);
                shipSkillItem0.Show(DataBase.Instance.GetSkillProtype(setInstallationStatus.shipSkillList[0].skillId));
                if (setInstallationStatus.shipSkillList.Count > 1)
                {
                    shipSkillItem1.gameObject.SetActive(true);
                    shipSkillItem1.Show(DataBase.Instance.GetSkillProtype(setInstallationStatus.shipSkillList[1].skillId));
                    shipInfo.width = 1174;
                    LabelShipNameControl(LabelShipNameType.Double, MyLocalization.GetString(releaseBySkillProtype._name, true), ShipUtils.GetBattleShipTitleTextNormalColor(EnumShipQuality.Common), false);
                }
                else
                {
                    shipSkillItem1.gameObject.SetActive(false);
                    shipInfo.width = 600;
                    LabelShipNameControl(LabelShipNameType.Single, MyLocalization.GetString(releaseBySkillProtype._name, true), ShipUtils.GetBattleShipTitleTextNormalColor(EnumShipQuality.Common), false);
                }
            }
            gridShipInfoSkill.repositionNow = true;

            Vector3 pivotToCenterOffset = new Vector3(0, -30, 0);
            SetPosition(shipInfo, RelativePivot.Top, targetWidget.GetPivotWorldPosition(relativePivot, pivotToCenterOffset), false, true);
            if (relativePivot == RelativePivot.Bottom)
            {
                targetHalfHeight = targetWidget.height / 2;
                arrowIconHalfHeight = spriteArrow.height / 2;
                targetPivot = targetWidget.GetPivotLocalPosition(relativePivot);
                mYPadding = 2;
                Vector3 v = targetWidget.transform.parent.TransformPoint(targetWidget.transform.localPosition + targetPivot + new Vector3(0, -arrowIconHalfHeight + mYPadding, 0));
                spriteArrow.transform.position = v;
                spriteArrow.transform.localEulerAngles = new Vector3(0, 0, 90);
                SetArrowState(shipInfo.transform, true);
            }
            else
            {
                SetArrowState(TweeTransform);
            }

            Show();
        }

        private void SetInstallationStatusShipShape(SkillProtype releaseBySkillProtype)
        {
            // Parses the prototype's installation string into a hashtable and reads its obj entry.
            // The three decoy names map to shipshape_4, _3 and _2, and the listed tower, lifeboat,
            // mine and defense names map to shipshape_1.
            if (!string.IsNullOrEmpty(releaseBySkillProtype._installation))
            {
                System.Collections.Hashtable installationHashtable = Telnenex.SailCraft.Utils.Utils.ConvertStringToHashtable(releaseBySkillProtype._installation);
                if (installationHashtable != null)
                {
                    string objName = Telnenex.SailCraft.Utils.Utils.LoadString(installationHashtable, "obj");
                    if ("4gridsdecoy".Equals(objName))
                    {
                        shipShapeIcon.spriteName = "shipshape_4";
                    }
                    else if ("3gridsdecoy".Equals(objName))
                    {
                        shipShapeIcon.spriteName = "shipshape_3";
                    }
                    else if ("2gridsdecoy".Equals(objName))
                    {
                        shipShapeIcon.spriteName = "shipshape_2";
                    }
                    else if ("salvotower".Equals(objName) || "mortartower".Equals(objName) || "energytower".Equals(objName) || "lifeboat".Equals(objName) || "countermine".Equals(objName) || "decoydefense".Equals(objName))
                    {
                        shipShapeIcon.spriteName = "shipshape_1";
                    }
                    // An unmatched name, an empty string or an unparsable string leaves the sprite
                    // from the previous show. MakePixelPerfect runs whenever the string parses.
                    shipShapeIcon.MakePixelPerfect();
                }
            }
        }

        public void ShowSpellSkillInfo(SkillProtype skilProtype, UIWidget targetWidget, RelativePivot relativePivot = RelativePivot.Left, bool canOutOfScreen = false)
        {
            // Spell panel with name, description and icon only. Its top-right corner sits at the
            // target's pivot with no offset, the arrow is hidden, and the widget toggle applies.
            if (skilProtype == null || targetWidget == null)
            {
                return;
            }

            if (Instance.gameObject.activeSelf && Instance.mTargetGameObject == targetWidget.gameObject)
            {
                Hide();
                return;
            }
            Instance.mTargetGameObject = targetWidget.gameObject;

            skillInfo.gameObject.SetActive(false);
            upgradeSkillInfo.gameObject.SetActive(false);
            shipInfo.gameObject.SetActive(false);
            spellInfo.gameObject.SetActive(true);
            defenseSystemInfo.gameObject.SetActive(false);
            SetArrowState(TweeTransform);
            labelSpellInfoSkillName.text = MyLocalization.GetString(skilProtype._name, true);
            labelSpellInfoDescription.text = MyLocalization.GetString(skilProtype._desc_id, true);
            this.textureSpellInfoIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            this.textureSpellInfoIcon.spriteName = skilProtype._icon;

            SetPosition(spellInfo, RelativePivot.TopRight, targetWidget.GetPivotWorldPosition(relativePivot), false, true);

            Show();
        }

        /// <summary>
        /// Stores the placement so Update can repeat it, then applies it once. With follow on,
        /// worldPosition is converted to UI space; with follow off, the value goes to AttachPoint
        /// unchanged. This first clamp uses 10 units per edge, while Update calls RestrictInScreen
        /// with its default arguments.
        /// </summary>
        private void SetPosition(UIWidget followingWidget, RelativePivot relativePivotOfWidget, Vector3 worldPosition, bool follow, bool restrictInScreen)
        {
            mFollow = follow;
            mFollowPosition = worldPosition;
            mFollowingWidget = followingWidget;
            mRelativePivotOfWidget = relativePivotOfWidget;
            mRestriceInScreen = restrictInScreen;

            Vector3 localPosition;
            if (mFollow) //计算相对于uiroot的位置
            {
                UIUtils.WorldPosition2UIPosition(mFollowPosition, out localPosition);
            }
            else
            {
                localPosition = worldPosition;
            }
            followingWidget.AttachPoint(relativePivotOfWidget, localPosition);
            if (mRestriceInScreen)
            {
                followingWidget.RestrictInScreen(10, 10, 10, 10);
            }
        }

        /// <summary>
        /// Shared last step of every show method. It can also be called alone to reopen the pop-up
        /// with its current content.
        /// </summary>
        public void Show()
        {
            // Setting mIsOpen before activation makes a close callback still pending from Hide
            // keep the object active.
            mIsOpen = true;
            gameObject.SetActive(true);

            //表情中不可修改图鉴弹框深度  解决弹框层级顺序
            GameObject[] objs = GameObject.FindGameObjectsWithTag("UIOverflowPreview3D");
            int maxDepth = 0;
            if (objs != null && objs.Length > 0)
            {
                for (int i = 0; i < objs.Length; i++)
                {
                    GameObject obj = objs[i];
                    UIPanel[] panel = obj.GetComponentsInChildren<UIPanel>();
                    foreach (var p in panel)
                    {
                        if (p.depth > maxDepth) {
                            maxDepth = p.depth;
                        }
                    }
                }

                UIPanel uipanel = GetComponent<UIPanel>();
                if (uipanel != null) {
                    uipanel.depth = maxDepth + 10;
                }
            }
            // mOpenFrame is set on every Show, so OnCustomInput ignores touch ends in this frame
            // even when the object was already active.
            TweenOnOpen();
            mOpenFrame = Time.frameCount;
        }

        /// <summary>
        /// Set Arrow state
        /// </summary>
        /// <param name="arrowParent"></param>
        /// <param name="arrowState"></param>
        private void SetArrowState(Transform arrowParent, bool arrowState = false)
        {
            // Assigning transform.parent keeps the arrow's world position, so callers place the
            // arrow first and reparent it after.
            spriteArrow.gameObject.SetActive(arrowState);
            spriteArrow.transform.parent = arrowParent;
        }

        /// <summary>
        /// Sets only the Y of the description label in each active skill panel, to 234. Assigning a
        /// Vector2 also sets the local Z to 0.
        /// </summary>
        public void MoveUpSkillDescript()
        {
            if (skillInfo.gameObject.activeSelf)
            {
                labelSkillInfoDescription.transform.localPosition = new Vector2(labelSkillInfoDescription.transform.localPosition.x, mShipInfoSkillDescriptUpPostionY);
            }
            if (upgradeSkillInfo.gameObject.activeSelf)
            {
                labelupgradeSkillInfoDescription.transform.localPosition = new Vector2(labelupgradeSkillInfoDescription.transform.localPosition.x, mShipInfoSkillDescriptUpPostionY);
            }
        }

        /// <summary>
        /// Same as MoveUpSkillDescript but with Y 135, the position used while the energy and count
        /// rows are visible.
        /// </summary>
        public void MoveDownSkillDescript()
        {
            if (skillInfo.gameObject.activeSelf)
            {
                labelSkillInfoDescription.transform.localPosition = new Vector2(labelSkillInfoDescription.transform.localPosition.x, mShipInfoSkillDescriptDownPostionY);
            }
            if (upgradeSkillInfo.gameObject.activeSelf)
            {
                labelupgradeSkillInfoDescription.transform.localPosition = new Vector2(labelupgradeSkillInfoDescription.transform.localPosition.x, mShipInfoSkillDescriptDownPostionY);
            }
        }

        /// <summary>
        /// Marks the pop-up closed first so the close tween's callback deactivates it after 0.2 s.
        /// Until then the object stays active and Update keeps running.
        /// </summary>
        public void Hide()
        {
            mIsOpen = false;
            TweenOnClose();
        }

        /// <summary>
        /// Placement last passed to SetPosition. Update replays it while mFollow is true, and it
        /// stays set until the next SetPosition call.
        /// </summary>
        private bool mFollow = false;
        private Vector3 mFollowPosition;
        private UIWidget mFollowingWidget;
        private RelativePivot mRelativePivotOfWidget;
        /// <summary>
        /// Shifts written by the arrow placement code in the show methods.
        /// </summary>
        private int mXPadding;
        private int mYPadding;
        private bool mRestriceInScreen;
        private int targetHalfWidth, targetHalfHeight;
        private int arrowIconHalfWidth, arrowIconHalfHeight;
        private Vector3 targetPivot;
        /// <summary>
        /// Target recorded by the widget-anchored show methods for their toggle check, and cleared
        /// in OnDisable.
        /// </summary>
        private GameObject mTargetGameObject;
        /// <summary>
        /// Objects recorded by the two 3D-anchored Show overloads for their own toggle checks.
        /// OnDisable leaves them set.
        /// </summary>
        private ShipView mClickShipView;
        private SetInstallationObjectStatus mClickInstallationObjectStatus;
        /// <summary>
        /// Frame of the last Show. OnCustomInput ignores touch ends that happen in that same frame.
        /// </summary>
        private int mOpenFrame = 0;
        /// <summary>
        /// Runs only while the object is active. With follow on, it re-projects the stored world
        /// point each frame, re-attaches the widget and clamps it with RestrictInScreen's default
        /// margins.
        /// </summary>
        private void Update()
        {
            if (mFollow)
            {
                Vector3 localPosition;
                UIUtils.WorldPosition2UIPosition(mFollowPosition, out localPosition);
                mFollowingWidget.AttachPoint(mRelativePivotOfWidget, localPosition);
                if (mRestriceInScreen)
                {
                    mFollowingWidget.RestrictInScreen();
                }
            }
        }

        /// <summary>
        /// Shows the name label for the chosen layout and hides the other two. Text and colour are
        /// set only on the visible label.
        /// </summary>
        private void LabelShipNameControl(LabelShipNameType shipName, string contentText, Color shipQuality, bool isSetOutLine = false)
        {
            if (shipName == LabelShipNameType.Single)
            {
                labelSingleShipInfoName.text = contentText;
                labelSingleShipInfoName.color = shipQuality;
                labelSingleShipInfoName.gameObject.SetActive(true);
                labelDoubleShipInfoName.gameObject.SetActive(false);
                labelWishShipInfoName.gameObject.SetActive(false);
            }
            else if (shipName == LabelShipNameType.Double)
            {
                labelDoubleShipInfoName.text = contentText;
                labelDoubleShipInfoName.color = shipQuality;
                labelSingleShipInfoName.gameObject.SetActive(false);
                labelDoubleShipInfoName.gameObject.SetActive(true);
                labelWishShipInfoName.gameObject.SetActive(false);
            }
            else
            {
                labelWishShipInfoName.text = contentText;
                labelWishShipInfoName.color = shipQuality;
                labelSingleShipInfoName.gameObject.SetActive(false);
                labelDoubleShipInfoName.gameObject.SetActive(false);
                labelWishShipInfoName.gameObject.SetActive(true);
            }

            // When isSetOutLine is true, the outline is applied to all three labels, visible or
            // not. The installation panels pass false, and the ship panels pass true.
            if (isSetOutLine)
            {
                labelSingleShipInfoName.SetBattleShipRarityTypeColorOutline8();
                labelDoubleShipInfoName.SetBattleShipRarityTypeColorOutline8();
                labelWishShipInfoName.SetBattleShipRarityTypeColorOutline8();
            }
        }
    }
}
