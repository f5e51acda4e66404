/*
 * Shows the level-up dialog. When enabled, it resets and animates the title, then slides in the
 * bottom panel and shows a character. At init, it builds up to three preview cards for what the
 * new player level unlocks or upgrades. GeneratePreviewItemsData collects matching spell-skill
 * upgrade steps and function-ship levels as UIPlayerLevelUpPreviewItemInfo subclasses, and
 * RefreshPreviewItemsGrid resizes the grid's children to match. Each
 * UIPlayerLevelUpPreviewItemControl renders one entry; ship entries create 3D previews that
 * StopPreviewItems tears down on close. A background click runs the caller's one-shot callback and
 * closes the dialog only after the entrance animation has finished.
 */
using DG.Tweening;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.UI;
using Telnenex.SailCraft.Game.UI.Dialog;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Skill;
using Telnenex.SailCraft.Sound;
using Telnenex.SailCraft.Structs;
using System.Collections.Generic;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 玩家升级奖励/更多要做的事 弹窗视图
    /// </summary>
    public class UIPlayerLevelUp : UIDialog
    {
        /// <summary>
        /// Cap on preview cards; GeneratePreviewItemsData drops every entry from this index onward.
        /// </summary>
        private const int PREVIEW_ITEM_MAX_COUNT = 3;

        [SerializeField]
        public UISprite bottomContent;

        [SerializeField]
        public UILabel labelTitle;

        [SerializeField]
        public UIGrid levelUpPreviewItemGrid;

        [SerializeField]
        public GameObject levelUpPreviewItemPrefab;

        /// <summary>
        /// Created on enable when null, then cleared and set to null on disable, so each enable
        /// after a disable gets a new instance.
        /// </summary>
        CharacterMgr mCharacter = null;
        /// <summary>
        /// Set only when the bottom slide-in finishes; until then background clicks run the
        /// callback but don't close the dialog.
        /// </summary>
        private bool mAnimationFinished = false;

        /// <summary>
        /// Optional callback taken from OnInit's first argument, run at most once by
        /// OnBackgroundClick and then dropped.
        /// </summary>
        private VoidDelegate mOnDialogClose = null;

        #region override functions

        public override bool OnInit(params object[] param)
        {
            mAnimationFinished = false;
            List<UIPlayerLevelUpPreviewItemInfo> previewItemInfoList = GeneratePreviewItemsData();

            // Fills the localized title template's {0} with the player's current level.
            labelTitle.text = string.Format(MyLocalization.GetString("text_player_level_up_title_tempalte"), ShareData.Instance.LocalPlayer.Level);

            RefreshPreviewItemsGrid(previewItemInfoList);

            // A first argument that isn't a VoidDelegate leaves the callback null because of the
            // as cast; with no argument, any earlier callback is kept.
            if (param.Length > 0 && param[0] != null) {
                mOnDialogClose = param[0] as VoidDelegate;
            }

            return base.OnInit(param);
        }

        public override void OnDialogOpen()
        {
            base.OnDialogOpen();

            SoundManager.Instance.PlaySoundEffect("sfx_player_levelup");
        }

        public override void OnDialogClose()
        {
            // Each card's StopPreview destroys its ship preview before the base class handles
            // closing.
            StopPreviewItems();

            base.OnDialogClose();
        }

        protected override void OnEnable()
        {
            // Puts the title and bottom panel back at their hidden start poses, which
            // PlayTitleAnimation animates from.
            InitUI();

            if (mCharacter == null)
            {
                mCharacter = new CharacterMgr();
            }
            // The character is prepared but hidden here; ShowGirlWaitForAnimation shows it once
            // the bottom animation starts.
            mCharacter.InitShowCharacter();
            mCharacter._showCharacter.SetActive(false);

            PlayTitleAnimation();

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            // Clears and releases the character manager whenever the dialog is disabled, so
            // OnEnable builds a new one next time.
            CloseCharacter();

            base.OnDisable();
        }

        #endregion override functions

        #region logic

        /// <summary>
        /// Collects what the current player level unlocks: at most one entry per skill upgrade
        /// chain, then at most one per function-ship kind in the order mother, guild, lab, energy,
        /// merchant, then truncated to PREVIEW_ITEM_MAX_COUNT. The equality test means only things
        /// requiring exactly this level appear, not ones from levels passed earlier.
        /// </summary>
        public List<UIPlayerLevelUpPreviewItemInfo> GeneratePreviewItemsData()
        {
            List<UIPlayerLevelUpPreviewItemInfo> previewItemInfoList = new List<UIPlayerLevelUpPreviewItemInfo>();

            PlayerModel localPlayer = ShareData.Instance.LocalPlayer;

            List<SpellSkillUpgradeChain> spellSkillUpgradeChainList = SpellSkillUpgradeConfigUtils.Instance.GetSpellSkillUpgradeChainList();

            for (int i = 0; i < spellSkillUpgradeChainList.Count; i++)
            {
                SpellSkillUpgradeChain spellSkillUpgradeChain = spellSkillUpgradeChainList[i];
                List<SpellSkillUpgradeProtype> spellSkillUpgradeProtypeList = spellSkillUpgradeChain.spellSkillUpgradeProtypeList;
                for (int j = 0; j < spellSkillUpgradeProtypeList.Count; j++)
                {
                    SpellSkillUpgradeProtype spellSkillUpgradeProtype = spellSkillUpgradeProtypeList[j];
                    // Matches the first step of the chain requiring exactly this level. Index 0 is
                    // the chain's first step and counts as an unlock, any later step as an
                    // upgrade; break keeps one entry per chain.
                    if (spellSkillUpgradeProtype.requirePlayerLevel == localPlayer.Level)
                    {
                        if (j == 0)
                        {
                            previewItemInfoList.Add(new UIPlayerLevelUpPreviewSpellSkillUpgradeInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.SpellSkillUnlock, spellSkillUpgradeProtype));
                        } else
                        {
                            previewItemInfoList.Add(new UIPlayerLevelUpPreviewSpellSkillUpgradeInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.SpellSkillUpgrade, spellSkillUpgradeProtype));
                        }
                        break;
                    }
                }
            }

            Dictionary<int, MotherShipProtype> dictMotherShipProtype = DataBase.Instance.DictMotherShipProtype;
            // Takes the first prototype the dictionary enumeration reaches with this required
            // level; Level 1 means the ship is unlocked, a higher level an upgrade. The same
            // pattern repeats for the other four ship tables.
            foreach (KeyValuePair<int, MotherShipProtype> kv in dictMotherShipProtype)
            {
                MotherShipProtype shipProtype = kv.Value;
                if (shipProtype.RequirePlayerlevel == localPlayer.Level)
                {
                    if (shipProtype.Level == 1)
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUnlock, shipProtype));
                    } else
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUpgrade, shipProtype));
                    }
                    break;
                }
            }

            Dictionary<int, GuildShipProtype> dictGuildShipProtype = DataBase.Instance.DictGuildShipProtype;
            foreach (KeyValuePair<int, GuildShipProtype> kv in dictGuildShipProtype)
            {
                GuildShipProtype shipProtype = kv.Value;
                if (shipProtype.RequirePlayerlevel == localPlayer.Level)
                {
                    if (shipProtype.Level == 1)
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUnlock, shipProtype));
                    } else
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUpgrade, shipProtype));
                    }
                    break;
                }
            }

            Dictionary<int, LabShipProtype> dictLabShipProtype = DataBase.Instance.DictLabShipProtype;
            foreach (KeyValuePair<int, LabShipProtype> kv in dictLabShipProtype)
            {
                LabShipProtype shipProtype = kv.Value;
                if (shipProtype.RequirePlayerlevel == localPlayer.Level)
                {
                    if (shipProtype.Level == 1)
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUnlock, shipProtype));
                    } else
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUpgrade, shipProtype));
                    }
                    break;
                }
            }

            Dictionary<int, EnergyShipProtype> dictEnergyShipProtype = DataBase.Instance.DictEnergyShipProtype;
            foreach (KeyValuePair<int, EnergyShipProtype> kv in dictEnergyShipProtype)
            {
                EnergyShipProtype shipProtype = kv.Value;
                if (shipProtype.RequirePlayerlevel == localPlayer.Level)
                {
                    if (shipProtype.Level == 1)
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUnlock, shipProtype));
                    } else
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUpgrade, shipProtype));
                    }
                    break;
                }
            }

            Dictionary<int, MerchantShipProtype> dictMerchantShipProtype = DataBase.Instance.DictMerchantShipProtype;
            foreach (KeyValuePair<int, MerchantShipProtype> kv in dictMerchantShipProtype)
            {
                MerchantShipProtype shipProtype = kv.Value;
                if (shipProtype.RequirePlayerlevel == localPlayer.Level)
                {
                    if (shipProtype.Level == 1)
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUnlock, shipProtype));
                    } else
                    {
                        previewItemInfoList.Add(new UIPlayerLevelUpPreviewFunctionShipInfo(UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUpgrade, shipProtype));
                    }
                    break;
                }
            }

            // Trims from the end of the collected order. For example, two skill entries plus lab
            // and merchant entries make 4; RemoveAt(3) drops the merchant entry and 3 remain, so
            // skills come before ships and earlier ship kinds before later ones.
            while (previewItemInfoList.Count > PREVIEW_ITEM_MAX_COUNT)
            {
                previewItemInfoList.RemoveAt(PREVIEW_ITEM_MAX_COUNT);
            }

            return previewItemInfoList;
        }

        /// <summary>
        /// Reuses existing child cards, destroying surplus ones from the end or instantiating the
        /// prefab until the child count equals the list size, then binds each card to the entry at
        /// its index.
        /// </summary>
        private void RefreshPreviewItemsGrid(List<UIPlayerLevelUpPreviewItemInfo> previewItemInfoList)
        {
            if (levelUpPreviewItemGrid.transform.childCount > previewItemInfoList.Count)
            {
                while (levelUpPreviewItemGrid.transform.childCount > previewItemInfoList.Count)
                {
                    // Always targets the child just past the needed count; the loop ends only as
                    // childCount drops after each NGUITools.Destroy call.
                    NGUITools.Destroy(levelUpPreviewItemGrid.transform.GetChild(previewItemInfoList.Count).gameObject);
                }
            } else
            {
                while (levelUpPreviewItemGrid.transform.childCount < previewItemInfoList.Count)
                {
                    NGUITools.AddChild(levelUpPreviewItemGrid.gameObject, levelUpPreviewItemPrefab);
                }
            }

            for (int i = 0; i < previewItemInfoList.Count; i++)
            {
                // Expects each instantiated prefab to carry UIPlayerLevelUpPreviewItemControl;
                // child i shows entry i.
                UIPlayerLevelUpPreviewItemControl itemControl = levelUpPreviewItemGrid.transform.GetChild(i).GetComponent<UIPlayerLevelUpPreviewItemControl>();
                itemControl.Preview(previewItemInfoList[i]);
            }

            // Asks UIGrid to lay the cards out again on its next update, since the child count may
            // have changed.
            levelUpPreviewItemGrid.repositionNow = true;
        }

        private void StopPreviewItems()
        {
            for (int i = 0; i < levelUpPreviewItemGrid.transform.childCount; i++)
            {
                UIPlayerLevelUpPreviewItemControl itemControl = levelUpPreviewItemGrid.transform.GetChild(i).GetComponent<UIPlayerLevelUpPreviewItemControl>();
                itemControl.StopPreview();
            }
        }

        /// <summary>
        /// Scales the title from the 1.5 set in InitUI down to 1 while fading its alpha from 0 to
        /// 1, both over 0.5 s. Insert(0, ...) runs the fade alongside the scale instead of after
        /// it, and PlayBottomAnimation starts when both end.
        /// </summary>
        private void PlayTitleAnimation()
        {
            var titleScale = labelTitle.transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetEase(Ease.OutBack);
            var titleAlpha = DOTween.To(() => { return labelTitle.alpha; }, x => labelTitle.alpha = x, 1f, 0.5f).SetEase(Ease.OutBack);
            var seq = DOTween.Sequence();
            seq.Append(titleScale);
            seq.Insert(0, titleAlpha);
            seq.SetAutoKill();
            seq.OnComplete(PlayBottomAnimation);
        }

        private void PlayBottomAnimation()
        {
            // Slides the bottom panel from y = -900 up to y = -35 while fading it in, both over
            // 0.5 s in parallel.
            var titleMove = bottomContent.transform.DOLocalMove(new Vector3(0f, -35f, 0f), 0.5f).SetEase(Ease.OutBack);
            var titleAlpha = DOTween.To(() => { return bottomContent.alpha; }, x => bottomContent.alpha = x, 1f, 0.5f).SetEase(Ease.OutBack);
            var seq = DOTween.Sequence();
            seq.Append(titleMove);
            seq.Insert(0, titleAlpha);
            seq.SetAutoKill();
            seq.OnComplete(OnBottomAnimationCompleted);
            // The character appears as the slide starts, not when it ends; only mAnimationFinished
            // waits for the end.
            ShowGirlWaitForAnimation();
        }

        private void OnBottomAnimationCompleted()
        {
            mAnimationFinished = true;
        }

        private void ShowGirlWaitForAnimation()
        {
            mCharacter.ShowGirlForUI("happy", mCharacter.CharacterOnScreenLeftCenter());
        }

        private void InitUI()
        {
            // Title start pose is 1.5x scale and transparent; PlayTitleAnimation brings it to
            // scale 1 and full alpha.
            labelTitle.transform.localPosition = new Vector3(0f, -56f, 0f);
            labelTitle.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

            bottomContent.gameObject.SetActive(true);
            // The bottom panel starts far below and invisible; PlayBottomAnimation raises it to
            // -35.
            bottomContent.transform.localPosition = new Vector3(0f, -900f, 0f);
            bottomContent.alpha = 0f;
            labelTitle.alpha = 0f;
        }

        #endregion logic

        #region events

        /// <summary>
        /// The callback fires on the first click even mid-animation and is then nulled, so it never
        /// fires twice. The dialog closes only on a click after the entrance has finished.
        /// </summary>
        public void OnBackgroundClick()
        {
            if (mOnDialogClose != null) {
                mOnDialogClose();
            }
            mOnDialogClose = null;

            if (mAnimationFinished) {
                Close();
            }
        }

        #endregion events

        #region night girl

        public void CloseCharacter()
        {
            if (mCharacter != null) {
                mCharacter.Clear();
                mCharacter = null;
            }
        }

        #endregion night girl
    }

    /// <summary>
    /// Preview entry for a function ship, holding the prototype whose name and level the card
    /// shows; built with FunctionShipUnlock or FunctionShipUpgrade.
    /// </summary>
    public class UIPlayerLevelUpPreviewFunctionShipInfo : UIPlayerLevelUpPreviewItemInfo
    {
        public FunctionShipBaseProtype previewFunctionShipBaseProtype;

        public UIPlayerLevelUpPreviewFunctionShipInfo(PreviewType previewType, FunctionShipBaseProtype previewFunctionShipBaseProtype) : base(previewType)
        {
            this.previewFunctionShipBaseProtype = previewFunctionShipBaseProtype;
        }
    }

    /// <summary>
    /// Renders one preview card. A skill card shows name, tip and atlas icon; a ship card hides the
    /// icon and shows a 3D model placed between two viewport corner transforms.
    /// </summary>
    public class UIPlayerLevelUpPreviewItemControl : MonoBehaviour
    {
        [SerializeField]
        public UILabel labelTitle;

        [SerializeField]
        public UILabel labelTip;

        [SerializeField]
        public UISprite spellSkillTextureIcon;

        [SerializeField]
        public Transform previewFunctionShipViewportTopLeft;

        [SerializeField]
        public Transform previewFunctionShipViewportBottomRight;

        /// <summary>
        /// Kept so StopPreview can rebuild the ship preview key.
        /// </summary>
        UIPlayerLevelUpPreviewItemInfo mPreviewItemInfo;

        /// <summary>
        /// Dispatches on the runtime subclass; an entry of neither subclass leaves the card
        /// unchanged.
        /// </summary>
        public void Preview(UIPlayerLevelUpPreviewItemInfo previewItemInfo)
        {
            mPreviewItemInfo = previewItemInfo;

            if (mPreviewItemInfo is UIPlayerLevelUpPreviewSpellSkillUpgradeInfo)
            {
                PreviewSpellSkillItem(mPreviewItemInfo as UIPlayerLevelUpPreviewSpellSkillUpgradeInfo);
            } else if (mPreviewItemInfo is UIPlayerLevelUpPreviewFunctionShipInfo)
            {
                PreviewFunctionShipItem(mPreviewItemInfo as UIPlayerLevelUpPreviewFunctionShipInfo);
            }
        }

        private void PreviewSpellSkillItem(UIPlayerLevelUpPreviewSpellSkillUpgradeInfo spellSkillUprgradeInfo)
        {
            int checkSkillId = spellSkillUprgradeInfo.previewSpellSkillUpgradeProtype.skillId;
            SkillProtype skillProtype = DataBase.Instance.GetSkillProtype(checkSkillId);
            labelTitle.text = MyLocalization.GetString(skillProtype._name);
            if (spellSkillUprgradeInfo.previewType == UIPlayerLevelUpPreviewItemInfo.PreviewType.SpellSkillUnlock)
            {
                labelTip.text = MyLocalization.GetString("text_player_level_up_spell_skill_unlock_tip");
            } else
            {
                // Upgrade tips show the level of the chain step the player has just reached.
                labelTip.text = string.Format(MyLocalization.GetString("text_player_level_up_spell_skill_upgrade_tip_template"), spellSkillUprgradeInfo.previewSpellSkillUpgradeProtype.level);
            }

            spellSkillTextureIcon.gameObject.SetActive(true);
            // Loads the atlas object from the skill icon bundle on every call, then picks the
            // sprite named by the skill's icon field.
            spellSkillTextureIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            spellSkillTextureIcon.spriteName = skillProtype._icon;
        }

        private void PreviewFunctionShipItem(UIPlayerLevelUpPreviewFunctionShipInfo functionShipInfo)
        {
            spellSkillTextureIcon.gameObject.SetActive(false);

            labelTitle.text = ShipUtils.GetShipName(functionShipInfo.previewFunctionShipBaseProtype);
            if (functionShipInfo.previewType == UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUnlock)
            {
                labelTip.text = MyLocalization.GetString("text_player_level_up_function_ship_unlock_tip");
            } else if (functionShipInfo.previewType == UIPlayerLevelUpPreviewItemInfo.PreviewType.FunctionShipUpgrade)
            {
                labelTip.text = string.Format(MyLocalization.GetString("text_player_level_up_function_ship_level_up_tip_template"), functionShipInfo.previewFunctionShipBaseProtype.Level);
            }

            // The preview key is built from the ship type enum name and the prototype id;
            // StopPreview must build the identical string to destroy the same preview.
            string uiShip = string.Format("{0}_{1}", (EnumShipType)functionShipInfo.previewFunctionShipBaseProtype.Type, functionShipInfo.previewFunctionShipBaseProtype.Id);
            PreviewShipControlMgr.Instance.PreviewShip(uiShip,
                                                functionShipInfo.previewFunctionShipBaseProtype,
                                                previewFunctionShipViewportTopLeft,
                                                previewFunctionShipViewportBottomRight,
                                                false,
                                                false,
                                                false,
                                                false,
                                                EnumShipQuality.Common,
                                                false,
                                                30);
        }

        public void StopPreview()
        {
            // Only ship cards own a preview; skill cards have nothing to stop.
            if (mPreviewItemInfo is UIPlayerLevelUpPreviewFunctionShipInfo)
            {
                UIPlayerLevelUpPreviewFunctionShipInfo functionShipInfo = mPreviewItemInfo as UIPlayerLevelUpPreviewFunctionShipInfo;
                string uiShip = string.Format("{0}_{1}", (EnumShipType)functionShipInfo.previewFunctionShipBaseProtype.Type, functionShipInfo.previewFunctionShipBaseProtype.Id);
                PreviewShipControlMgr.Instance.DestroyPreview(uiShip);
            }
        }
    }

    public class UIPlayerLevelUpPreviewItemInfo
    {
        /// <summary>
        /// In GeneratePreviewItemsData, values 1 and 2 go with
        /// UIPlayerLevelUpPreviewSpellSkillUpgradeInfo, and 3 and 4 with
        /// UIPlayerLevelUpPreviewFunctionShipInfo.
        /// </summary>
        public enum PreviewType
        {
            SpellSkillUnlock = 1,
            SpellSkillUpgrade = 2,
            FunctionShipUnlock = 3,
            FunctionShipUpgrade = 4,
        }

        public PreviewType previewType;

        public UIPlayerLevelUpPreviewItemInfo(PreviewType previewType)
        {
            this.previewType = previewType;
        }
    }

    /// <summary>
    /// Preview entry for one step of a spell skill upgrade chain: SpellSkillUnlock for the chain's
    /// first step, SpellSkillUpgrade for later ones.
    /// </summary>
    public class UIPlayerLevelUpPreviewSpellSkillUpgradeInfo : UIPlayerLevelUpPreviewItemInfo
    {
        public SpellSkillUpgradeProtype previewSpellSkillUpgradeProtype;

        public UIPlayerLevelUpPreviewSpellSkillUpgradeInfo(PreviewType previewType, SpellSkillUpgradeProtype previewSpellSkillUpgradeProtype) : base(previewType)
        {
            this.previewSpellSkillUpgradeProtype = previewSpellSkillUpgradeProtype;
        }
    }
}
