/*
 * Drives one entry in a scrollable list of spell skills. Refresh binds a SpellSkillItem and an
 * operation callback, fills the name, level and icon, and then lays out either the unlock state
 * (locked item) or the upgrade state (next level's cost and player-level gate). A tap on the
 * button goes through OnUpgradeButtonClick to an unlock or upgrade request on the local player's
 * spell-skill data, and first offers a gem exchange when gold is short. A tap on the entry sends a
 * switch request and plays the activation effect locally in a coroutine. Unlock and upgrade
 * requests receive a method of this entry that spawns an effect under objEffectPosition; the
 * clones are kept in fields so they can be replaced, and OnDisable destroys them, stops coroutines
 * and restores touch if the unlock effect had turned it off.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.ShipModels;

namespace Telnenex.SailCraft.Game.UI.UIScrollItems
{
    public class UIScrollItem_SpellSkill : MonoBehaviour
    {
        #region NGUI组件

        /// <summary>
        /// Compact face of the entry; OnEnable forces it on, and Refresh only updates the in-use
        /// highlight and background while it is active.
        /// </summary>
        [SerializeField]
        private GameObject simple;

        /// <summary>
        /// Back face that SwitchState flips to; OnEnable hides it again.
        /// </summary>
        [SerializeField]
        private GameObject detail;

        /// <summary>
        /// Highlight for the item currently in use; it is hidden whenever the entry flips to the
        /// detail face.
        /// </summary>
        [SerializeField]
        private GameObject selectedSpellSkillEffet;

        [SerializeField]
        private UISprite spriteBg;

        [SerializeField]
        private UILabel labelSkillName;

        [SerializeField]
        private UILabel labelSkillLevel;

        [SerializeField]
        private UISprite textureSkillIcon;

        /// <summary>
        /// Holds the unlock/upgrade button and gold cost; it is hidden only when the skill has no
        /// next level.
        /// </summary>
        [SerializeField]
        private GameObject containerUpgrade;

        [SerializeField]
        private UILabel labelButtonUpgrade;

        [SerializeField]
        private UILabel labelCostGold;

        /// <summary>
        /// Shown when the player's level is below the required level, alongside labelNotice.
        /// </summary>
        [SerializeField]
        private GameObject containerNotice;

        [SerializeField]
        private UILabel labelNotice;

        [SerializeField]
        private UILabel labelSpellSkillLimit;

        [SerializeField]
        private UILabel labelDetailSkillName;

        [SerializeField]
        private UILabel labelDetailSkillLevel;

        [SerializeField]
        private UILabel labelDetailSkillDescription;

        /// <summary>
        /// Its grey flag doubles as the enabled state: OnUpgradeButtonClick sends a request only
        /// while it is false.
        /// </summary>
        [SerializeField]
        private UISprite buttonUpgrade;

        [SerializeField]
        private UISprite spriteLockIcon;

        /// <summary>
        /// Parent for every spawned effect clone; its UIWidget is the sort reference for those
        /// clones.
        /// </summary>
        [SerializeField]
        private GameObject objEffectPosition;

        /// <summary>
        /// Prefab cloned by UnLockSpellSkillEffect; the live clone is kept in effectUnlock.
        /// </summary>
        [SerializeField]
        private GameObject objEffectUnLock;

        /// <summary>
        /// Prefab cloned by UpgradeSpellSkillShowEffect; the live clone is kept in effectUpgrade.
        /// </summary>
        [SerializeField]
        private GameObject objEffectUpgrade;

        /// <summary>
        /// Prefab cloned on the first switch; the clone in effectActived is then reused.
        /// </summary>
        [SerializeField]
        private GameObject objEffectActived;

        [SerializeField]
        private UIWidget widgetSkillInfo;
        #endregion

        #region private variable

        /// <summary>
        /// Live unlock effect clone; a new unlock destroys it before making another, and OnDisable
        /// destroys it.
        /// </summary>
        private GameObject effectUnlock;

        private GameObject effectUpgrade;

        /// <summary>
        /// Live activation effect clone; unlike the other clones it is hidden and re-shown rather
        /// than re-created on each switch.
        /// </summary>
        private GameObject effectActived;

        /// <summary>
        /// Passed into every unlock, upgrade and switch request sent from this entry.
        /// </summary>
        private SpellSkillData.RequestSpellSkillOperationCallback mSpellSkillOperationCallback;

        private SpellSkillItem mSpellSkillItem;

        /// <summary>
        /// Cached in Awake so each UIEffectSortBehavior added to a clone can use it as
        /// widgetInFrontOfMe.
        /// </summary>
        private UIWidget effectPositionWidget;

        /// <summary>
        /// True only between DisableTouch and EnableTouch in UnLockSpellSkillEffect, so OnDisable
        /// knows whether it owes an EnableTouch.
        /// </summary>
        private bool unlockTouchDisabled;

        /// <summary>
        /// Locked icon tint: each channel 100/255 ≈ 0.39, a dark grey; the unlocked tint below is
        /// full white, so the sprite shows its own colours.
        /// </summary>
        private Color lockSpellSkillIconColor = new Color(100f/255f, 100f/255f,100f/255f);

        private Color unLockSpellSkillIconColor = new Color(255f/255f, 255f / 255f, 255f / 255);
        #endregion

        #region properties

        public SpellSkillItem SpellSkillItem
        {
            get
            {
                return mSpellSkillItem;
            }
        }

        public SpellSkillData.RequestSpellSkillOperationCallback SpellSkillOperationCallback
        {
            get
            {
                return mSpellSkillOperationCallback;
            }
            set
            {
                mSpellSkillOperationCallback = value;
            }
        }

        #endregion

        #region MonoBehaviour   

        /// <summary>
        /// Must run before any effect is spawned, since every spawn reads effectPositionWidget.
        /// </summary>
        void Awake()
        {
            effectPositionWidget = objEffectPosition.GetComponent<UIWidget>();
        }

        /// <summary>
        /// Resets the gating widgets and the faces, so state from an earlier item does not carry
        /// over when the entry is shown again; Refresh repeats the widget reset.
        /// </summary>
        void OnEnable()
        {
            labelNotice.gameObject.SetActive(false);
            labelSpellSkillLimit.gameObject.SetActive(false);
            buttonUpgrade.grey = false;
            
            // 避免和console同步状态的sero中忘记设置，而导致停留在详情界面
            simple.SetActive(true);
            detail.SetActive(false);
            simple.transform.rotation = Quaternion.Euler(Vector3.zero);

        }

        #endregion

        #region event handler

        /// <summary>
        /// The callback and item are stored before the null check, so a null item still replaces
        /// both but leaves the widgets showing what they held. The steps run in order: reset the
        /// gating widgets, fill base info, then pick one layout method, which may grey the button
        /// again. Example: a locked item with player level 12 and requirePlayerLevel 15 goes to
        /// RefreshUnlockInfo, which greys the button and icon and shows the notice.
        /// </summary>
        public void Refresh(SpellSkillItem item, SpellSkillData.RequestSpellSkillOperationCallback operationCB)
        {

            mSpellSkillOperationCallback = operationCB;

            mSpellSkillItem = item;

            if (mSpellSkillItem == null)
            {
                return;
            }

            #region reset

            labelNotice.gameObject.SetActive(false);

            labelSpellSkillLimit.gameObject.SetActive(false);

            buttonUpgrade.grey = false;

            #endregion


            #region base info
            SkillProtype skillProtype = mSpellSkillItem.GetSkillProtype();

            RefreshBaseInfo(skillProtype);

            #endregion

            SpellSkillUpgradeProtype upgradeProtype = mSpellSkillItem.GetUpgradeProtype();
            if (mSpellSkillItem.isLocked)
            {
                RefreshUnlockInfo(upgradeProtype);
            }
            else
            {
                RefreshUpgradeInfo(upgradeProtype);
            }

            // On the detail face the highlight and background are left as they are; SwitchState
            // restores the highlight when it flips back.
            if (simple.activeSelf)
            {
                //选中效果为一个Spell技能ID对应的一个固定特效
                if (mSpellSkillItem.IsInUse)
                {
                    selectedSpellSkillEffet.gameObject.SetActive(true);
                    spriteBg.spriteName = "bg_spellSelect";
                }
                else
                {
                    selectedSpellSkillEffet.gameObject.SetActive(false);
                    spriteBg.spriteName = "bg_spellNormal";
                }
            }
        }

        /// <summary>
        /// Fills both faces from the same prototype. On a null prototype it only logs, so name,
        /// level and icon keep their previous values. The icon atlas is loaded from the skill icon
        /// asset bundle on every call.
        /// </summary>
        private void RefreshBaseInfo(SkillProtype skillProtype)
        {
            if (skillProtype == null)
            {
                LoggerSingleton<AppLogger>.Info("Protype of skill(id : {0}) is null.", mSpellSkillItem.skillProtypeId);
                return;
            }
            labelSkillName.text = MyLocalization.GetString(skillProtype._name, true);

            // The localized format string receives the item's level as its first argument.
            labelSkillLevel.text = string.Format(MyLocalization.GetString("text_level_format"), mSpellSkillItem.level);

            textureSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            textureSkillIcon.spriteName = skillProtype._icon;
            // Clears grey left by an earlier locked refresh; RefreshUnlockInfo sets it again when
            // the level gate fails.
            textureSkillIcon.grey = false;
            labelDetailSkillName.text = MyLocalization.GetString(skillProtype._name, true);

            labelDetailSkillLevel.text = string.Format(MyLocalization.GetString("text_level_format"), mSpellSkillItem.level);

            labelDetailSkillDescription.text = MyLocalization.GetString(skillProtype._desc_id, true);
        }

        /// <summary>
        /// For a locked skill, the current level's prototype supplies both the level gate and the
        /// unlock price. The button area is shown in both branches; only the notice, the grey state
        /// and the notice text differ. Example: player level 9 with requirePlayerLevel 10 greys the
        /// button and icon, and the notice names level 10.
        /// </summary>
        private void RefreshUnlockInfo(SpellSkillUpgradeProtype upgradeProtype)
        {
            textureSkillIcon.color = lockSpellSkillIconColor;
            spriteLockIcon.gameObject.SetActive(true);

            // The test is >=, so a player exactly at the required level can unlock.
            if (ShareData.Instance.LocalPlayer.Level >= upgradeProtype.requirePlayerLevel)
            {
                if (containerNotice.gameObject.activeSelf)
                {
                    containerNotice.gameObject.SetActive(false);
                }

                if (!containerUpgrade.gameObject.activeSelf)
                {
                    containerUpgrade.gameObject.SetActive(true);
                }
            }
            else
            {
                if (!containerNotice.gameObject.activeSelf)
                {
                    containerNotice.gameObject.SetActive(true);
                }

                if (!containerUpgrade.gameObject.activeSelf)
                {
                    containerUpgrade.gameObject.SetActive(true);
                }

                buttonUpgrade.grey = true;
                textureSkillIcon.grey = true;
                labelNotice.gameObject.SetActive(true);

                labelNotice.text = string.Format(MyLocalization.GetString("text_unlock_spell_skill_need_upper_player_level_template"), upgradeProtype.requirePlayerLevel);
            }

            labelButtonUpgrade.text = MyLocalization.GetString("text_button_unlock");

            CostStruct cost = upgradeProtype.cost;

            // With no gold cost (null or 0) the label is left untouched and keeps its old text and
            // colour. Otherwise it turns white when affordable and red when not; for example, a
            // cost of 500 with 400 gold shows a red "500".
            if (cost != null && cost.Gold > 0)
            {

                if (cost.Gold <= ShareData.Instance.LocalPlayer.Gold)
                {
                    labelCostGold.color = Color.white;
                }
                else
                {
                    labelCostGold.color = ColorUtils.red;
                }
                labelCostGold.text = cost.Gold.ToString();
            }
        }

        /// <summary>
        /// For an unlocked skill, the gate and cost come from the next level's prototype, found
        /// through nextLevelSkillId. Without a next level the skill is at its cap: the button area
        /// is hidden and the highest-level label is shown. The icon tint and lock icon are set
        /// before the null check, so they apply even when the prototype is missing.
        /// </summary>
        private void RefreshUpgradeInfo(SpellSkillUpgradeProtype upgradeProtype)
        {
            textureSkillIcon.color = unLockSpellSkillIconColor;
            spriteLockIcon.gameObject.SetActive(false);

            if (upgradeProtype == null)
            {
                LoggerSingleton<AppLogger>.Info("Upgrade protype of skill(id : {0}) is null.", mSpellSkillItem.skillProtypeId);
                return;
            }

            SpellSkillUpgradeProtype nextLevelUpgradeProtype = SpellSkillUpgradeConfigUtils.Instance.GetSpellSkillUpgradeProtype(upgradeProtype.nextLevelSkillId);

            if (nextLevelUpgradeProtype == null)
            {
                if (containerUpgrade.gameObject.activeSelf)
                {
                    containerUpgrade.gameObject.SetActive(false);
                }

                labelSpellSkillLimit.gameObject.SetActive(true);
                labelSpellSkillLimit.text = MyLocalization.GetString("text_highest_level");
            }
            else
            {

                // The test is a strict >, so equal levels may upgrade; unlike the unlock path, the
                // icon is not greyed here.
                if (nextLevelUpgradeProtype.requirePlayerLevel > ShareData.Instance.LocalPlayer.Level)
                {

                    if (!containerNotice.gameObject.activeSelf)
                    {
                        containerNotice.gameObject.SetActive(true);
                    }

                    if (!containerUpgrade.gameObject.activeSelf)
                    {
                        containerUpgrade.gameObject.SetActive(true);
                    }

                    buttonUpgrade.grey = true;

                    labelNotice.gameObject.SetActive(true);

                    labelNotice.text = string.Format(MyLocalization.GetString("text_upgrade_spell_skill_need_upper_player_level_template"), nextLevelUpgradeProtype.requirePlayerLevel);
                }
                else
                {
                    if (containerNotice.gameObject.activeSelf)
                    {
                        containerNotice.gameObject.SetActive(false);
                    }

                    if (!containerUpgrade.gameObject.activeSelf)
                    {
                        containerUpgrade.gameObject.SetActive(true);
                    }
                }
                // The same cost rule as the unlock path applies, but priced from the next level's
                // prototype.
                labelButtonUpgrade.text = MyLocalization.GetString("text_button_upgrade");

                CostStruct cost = nextLevelUpgradeProtype.cost;

                if (cost != null && cost.Gold > 0)
                {
                    if (cost.Gold <= ShareData.Instance.LocalPlayer.Gold)
                    {
                        labelCostGold.color = Color.white;
                    }
                    else
                    {
                        labelCostGold.color = ColorUtils.red;
                    }
                    labelCostGold.text = cost.Gold.ToString();
                }
            }
        }



        #endregion

        #region UGUI button event handler

        /// <summary>
        /// A greyed button means the level gate failed, so instead of sending a request it flashes
        /// the notice text in red; the locked state decides between unlock and upgrade.
        /// </summary>
        public void OnUpgradeButtonClick()
        {
            if (mSpellSkillItem != null)
            {

                if (!buttonUpgrade.grey)
                {
                    
                    if (mSpellSkillItem.isLocked)
                    {
                        HandleUnlockSpellSkill();
                    }
                    else
                    {
                         HandleUpgradeSpellSkill();
                    }
                }
                else
                {
                    if (labelNotice.gameObject.activeSelf)
                    {
                         UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(labelNotice.text, Vector3.zero, ColorUtils.red, true);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the next level's cost and compares its gold with the player's. When gold is
        /// short, it opens the gem exchange for only the missing amount (cost 800 with 500 gold
        /// asks for 300) and sends the SDK event and the upgrade request from the callback given to
        /// that dialog; otherwise it sends both at once. UpgradeSpellSkillShowEffect is handed to
        /// the request to play the effect.
        /// </summary>
        private void HandleUpgradeSpellSkill()
        {
            var currentSkillProtype = mSpellSkillItem.GetUpgradeProtype();
            var nextLevelSkillProtype = SpellSkillUpgradeConfigUtils.Instance.GetSpellSkillUpgradeProtype(currentSkillProtype.nextLevelSkillId);
             var costOriginal = nextLevelSkillProtype.cost;
             var costInfo = new CostStruct(costOriginal);
            if (costInfo.Gold > ShareData.Instance.LocalPlayer.Gold)
            {
                UIGemExchangeToResource.Show(new CostStruct{Gold = costInfo.Gold - ShareData.Instance.LocalPlayer.Gold}, () =>
                {
                    SDKBridge.Instance.OnEventSpellSkillUpgrade(mSpellSkillItem.GetSkillProtype(), costInfo);
    
                    ShareData.Instance.LocalPlayer.SpellSkill.RequestSpellSkillUpgrade(mSpellSkillItem, mSpellSkillOperationCallback, UpgradeSpellSkillShowEffect);
                });
            }
            else
            {
                SDKBridge.Instance.OnEventSpellSkillUpgrade(mSpellSkillItem.GetSkillProtype(), costInfo);
                ShareData.Instance.LocalPlayer.SpellSkill.RequestSpellSkillUpgrade(mSpellSkillItem, mSpellSkillOperationCallback, UpgradeSpellSkillShowEffect);
            }
        }
        
        /// <summary>
        /// Follows the same shortfall flow as upgrading, but is priced from the current prototype's
        /// cost. The green success hint is shown right after the unlock request is sent, in both
        /// branches, rather than from UnLockSpellSkillShowEffect.
        /// </summary>
        private void HandleUnlockSpellSkill()
        {
            var upgradeSkillProtype = mSpellSkillItem.GetUpgradeProtype();
            var unclockCostOriginal = upgradeSkillProtype.cost;
            var unclockCost = new CostStruct(unclockCostOriginal);
            if (unclockCost.Gold > ShareData.Instance.LocalPlayer.Gold)
            {
                UIGemExchangeToResource.Show(new CostStruct { Gold = unclockCost.Gold - ShareData.Instance.LocalPlayer.Gold }, () =>
                {
                    SDKBridge.Instance.OnEventSpellSkillUnlcok(mSpellSkillItem.GetSkillProtype(), unclockCost);

                    ShareData.Instance.LocalPlayer.SpellSkill.RequestSpellSkillUnlock(mSpellSkillItem, mSpellSkillOperationCallback, UnLockSpellSkillShowEffect);
					UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guildship_unlock_success"), Vector3.zero, Color.green, true);
                });
            }
            else
            {
                SDKBridge.Instance.OnEventSpellSkillUnlcok(mSpellSkillItem.GetSkillProtype(), unclockCost);

                ShareData.Instance.LocalPlayer.SpellSkill.RequestSpellSkillUnlock(mSpellSkillItem, mSpellSkillOperationCallback, UnLockSpellSkillShowEffect);
				UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_guildship_unlock_success"), Vector3.zero, Color.green, true);
            }
        }

        /// <summary>
        /// Shows the description text in a pop message anchored to widgetSkillInfo instead of
        /// flipping the entry.
        /// </summary>
        public void OnDetailButtonClick()
        {
            UIPopMessage.Instance.ShowPopMessage(UIPopMessage.ShowType.Normal, labelDetailSkillDescription.text, widgetSkillInfo, Vector3.zero, RelativePivot.Bottom);
        }

        public void OnDetailPageClick()
        {
        }

        /// <summary>
        /// Flips between the compact and detail faces and records the chosen face on the item. It
        /// returns early when the requested face is already the only active one. Without a tween it
        /// swaps at once; with a tween, the outgoing face rotates from 0 to 90° about Y over 0.1 s,
        /// then is hidden while the incoming face rotates from 90° back to 0 over 0.1 s, so the
        /// entry appears to turn over edge-on.
        /// </summary>
        private void SwitchState(bool isDetail, bool tween = true)
        {
            GameObject active = null;
            GameObject deactive = null;

            if (isDetail)
            {
                if (detail.activeSelf && !simple.activeSelf)
                {
                    return;
                }
                active = detail;
                deactive = simple;
                selectedSpellSkillEffet.gameObject.SetActive(false);
            }
            else
            {
                if (!detail.activeSelf && simple.activeSelf)
                {
                    return;
                }
                active = simple;
                deactive = detail;
            }

            mSpellSkillItem.isDetail = isDetail;

            if (!tween)
            {
                active.SetActive(true);
                deactive.SetActive(false);
                active.transform.rotation = Quaternion.Euler(Vector3.zero);
                return;
            }

            TweenRotation rotation = TweenRotation.Begin(deactive, 0.1f, Quaternion.Euler(new Vector3(0, 90, 0)));
            rotation.from = Vector3.zero;
            // Snaps the face to the start angle so the tween begins flat even if an earlier flip
            // left it rotated.
            deactive.transform.localRotation = Quaternion.Euler(rotation.from);

            rotation.AddOnFinished(() =>
                {
                    deactive.SetActive(false);
                    active.SetActive(true);
                    TweenRotation simpleTween = TweenRotation.Begin(active, 0.1f, Quaternion.Euler(Vector3.zero));
                    // Drops finish handlers on the incoming face's tween so handlers from earlier
                    // flips do not fire when this rotation ends.
                    simpleTween.onFinished.Clear();
                    simpleTween.from = new Vector3(0, 90, 0);
                    active.transform.localRotation = Quaternion.Euler(simpleTween.from);
                    // The highlight comes back only after the flip to the compact face completes.
                    if (mSpellSkillItem.IsInUse && !isDetail)
                    {
                        selectedSpellSkillEffet.gameObject.SetActive(true);
                    }
                }
            );

            // Any upgrade or activation effect still playing is removed when the entry flips.
            if (effectUpgrade != null)
            {
                GameObject.Destroy(effectUpgrade);
            }

            if (effectActived)
            {
                GameObject.Destroy(effectActived);
            }
        }

        /// <summary>
        /// Tapping an entry that is not in use equips it; a locked entry gets a red hint instead,
        /// and taps on the in-use entry do nothing.
        /// </summary>
        public void OnSpellSkillClick()
        {
            if (mSpellSkillItem != null && !mSpellSkillItem.IsInUse)
            {
                if(mSpellSkillItem.isLocked)
                {
                    UIBlackBoard.Instance.ShowFadeAnimationHintTextWithoutOverLap(MyLocalization.GetString("text_unlock_spell_skill_before_equip_hint"), Vector3.zero, ColorUtils.red, true);
                }
                else
                {
                    //在显示特效过程中，不允许再次点击切换！
                    if (effectActived != null && selectedSpellSkillEffet.activeSelf)
                    {
                        return;
                    }
                    StartCoroutine(ShowSwitchSpellSkillEffect());
                }
            }
        }
        
        /// <summary>
        /// Plays the activation effect and sends the switch request at once, shows the highlight
        /// and sound after 0.2 s, then hides the effect, without destroying it, after another 0.3
        /// s, for 0.5 s in all. OnDisable stops this coroutine along with any others.
        /// </summary>
        IEnumerator ShowSwitchSpellSkillEffect()
        {
            SwitchSpellSkillShowEffect();
            ShareData.Instance.LocalPlayer.SpellSkill.RequestSpellSkillSwitch(mSpellSkillItem, mSpellSkillOperationCallback);
            yield return new WaitForSeconds(0.2f);
            selectedSpellSkillEffet.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundEffect("sfx_spell_chosen_once");
            yield return new WaitForSeconds(0.3f);
            effectActived.SetActive(false);
        }

        /// <summary>
        /// Re-shows the kept clone when it exists; otherwise it creates the clone on the first
        /// switch.
        /// </summary>
        private void SwitchSpellSkillShowEffect()
        {
            if(effectActived != null)
            {
                effectActived.SetActive(true);
            }
            else
            {
                effectActived = NGUITools.AddChild(objEffectPosition, objEffectActived);
                // A sort behaviour is added only when the clone lacks one, so the effect is
                // ordered against effectPositionWidget.
                if (effectActived.GetComponent<UIEffectSortBehavior>() == null)
                {
                    UIEffectSortBehavior sort = effectActived.AddComponent<UIEffectSortBehavior>();
                    sort.widgetInFrontOfMe = effectPositionWidget;
                }
            }
        }


        /// <summary>
        /// Runs as the upgrade request's callback; the previous clone is destroyed first so at most
        /// one upgrade effect exists at a time.
        /// </summary>
        private void UpgradeSpellSkillShowEffect()
        {
            if (effectUpgrade != null)
            {
                GameObject.Destroy(effectUpgrade);
            }
            SoundManager.Instance.PlaySoundEffect("sfx_spell_upgrade_once");
            effectUpgrade = NGUITools.AddChild(objEffectPosition, objEffectUpgrade);
            if (effectUpgrade.GetComponent<UIEffectSortBehavior>() == null)
            {
                UIEffectSortBehavior sort = effectUpgrade.AddComponent<UIEffectSortBehavior>();
                sort.widgetInFrontOfMe = effectPositionWidget;
            }
        }

        /// <summary>
        /// Runs as the unlock request's callback; the sound starts at once while the coroutine
        /// plays its one-second effect.
        /// </summary>
        private void UnLockSpellSkillShowEffect()
        {
            StartCoroutine(UnLockSpellSkillEffect());
            SoundManager.Instance.PlaySoundEffect("sfx_spell_chosen_once");
        }

        /// <summary>
        /// Touch stays disabled for the 1 s effect so the entry cannot be used while it plays.
        /// OnDisable stops this coroutine and then re-enables touch itself.
        /// </summary>
        IEnumerator UnLockSpellSkillEffect()
        {
            UIMgr.Instance.DisableTouch();
            unlockTouchDisabled = true;
            // The lock icon disappears immediately, but the icon keeps its grey tint until the
            // wait below ends.
            spriteLockIcon.gameObject.SetActive(false);
            if (effectUnlock != null)
            {
                GameObject.Destroy(effectUnlock);
            }

            effectUnlock = NGUITools.AddChild(objEffectPosition, objEffectUnLock);
            if (effectUnlock.GetComponent<UIEffectSortBehavior>() == null)
            {
                UIEffectSortBehavior sort = effectUnlock.AddComponent<UIEffectSortBehavior>();
                sort.widgetInFrontOfMe = effectPositionWidget;
            }

            yield return new WaitForSeconds(1);

            textureSkillIcon.color = unLockSpellSkillIconColor;
            unlockTouchDisabled = false;
            UIMgr.Instance.EnableTouch();
        }

        #endregion

        /// <summary>
        /// Destroys every live effect clone so a re-enabled entry starts without any, and stops
        /// pending coroutines so neither the switch timeline nor the unlock timeline resumes later.
        /// </summary>
        void OnDisable()
        {
            if(effectActived != null)
            {
                GameObject.Destroy(effectActived);
            }
            if(effectUpgrade != null)
            {
                GameObject.Destroy(effectUpgrade);
            }
            if (effectUnlock != null)
            {
                GameObject.Destroy(effectUnlock);
            }
            StopAllCoroutines();
            if (unlockTouchDisabled)
            {
                unlockTouchDisabled = false;
                UIMgr.Instance.EnableTouch();
            }
        }
    }
}
