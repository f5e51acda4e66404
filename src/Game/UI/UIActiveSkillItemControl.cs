/*
 * Drives one active-skill button in the battle HUD, showing the skill's icon, energy cost,
 * remaining casts and whether it can be used right now. SetData stores the skill, its prototype
 * and the HUD, then calls Refresh, which picks a turn-specific refresh that tints and greys the
 * widgets. A static slot shared by every instance holds the single highlighted control, and
 * Highlight moves that slot and starts or stops a pulsing colour tween. Clicks pass a chain of
 * checks before reaching the HUD, while presses and releases go straight through. SetData must run
 * before Refresh or a click, since both read the HUD and prototype it stores.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.UICommon;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.AssetBundle;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIActiveSkillItemControl : MonoBehaviour
    {
        /// <summary>
        /// Shared across all instances and changed only inside Highlight, so at most one control
        /// holds it at a time.
        /// </summary>
        public static UIActiveSkillItemControl HighlightActiveSkillControl;
        public UISprite textureSkillIcon;
        public UILabel labelSkillCastCostEnergy;
        public GameObject remainnTime;
        public UILabel labelSkillRemainTime;
        public UISprite spriteDeadFlag;
        public UIPanel panelEnergyCost;
        public GameObject highlightEffect;

        /// <summary>
        /// Set only by SetData; every refresh and click reads its destroyed flag, remaining casts
        /// and energy cost.
        /// </summary>
        StShipSkill mSkill;
        public StShipSkill Skill
        {
            get { return mSkill; }
        }

        SkillProtype mSkillProtype;
        UIBattleHud mUIBattleHud;
        /// <summary>
        /// Reads from the HUD reference, so it is only valid once SetData has stored it.
        /// </summary>
        bool IsInTurn
        {
            get { return mUIBattleHud.IsInTurn; }
        }

        /// <summary>
        /// The prototype and HUD are stored before Refresh because Refresh reads both.
        /// </summary>
        public void SetData(StShipSkill skill, UIBattleHud battleHud)
        {
            mSkill = skill;
            // The prototype supplies the icon sprite name that RefreshData applies.
            mSkillProtype = DataBase.Instance.GetSkillProtype(skill.skillId);
            mUIBattleHud = battleHud;

            Refresh();
        }

        public void Refresh()
        {
            if (IsInTurn)
            {
                RefreshMyTurn();
            }
            else
            {
                RefreshEnermyTurn();
            }

            // Runs after the turn-specific refresh, so a disabled HUD turns off the glow even when
            // RefreshMyTurn has just turned it on.
            if (mUIBattleHud.enabled == false)
            {
                highlightEffect.SetActive(false);
            }


            // Keeps the cost panel drawing above the panel that holds the icon: with a main depth
            // of 5 and a cost depth of 5, the cost depth becomes 6. It is only ever raised, never
            // lowered.
            UIPanel mainpanel = textureSkillIcon.GetComponentInParent<UIPanel>();
            if (panelEnergyCost.depth <= mainpanel.depth)
            {
                panelEnergyCost.depth = mainpanel.depth + 1;
            }
        }

        /// <summary>
        /// Four states apply in the local player's turn: castable with enough energy (glow, all
        /// white), castable but short of energy (grey icon, red cost), no casts left (item greyed,
        /// red count) and holder destroyed (item greyed, dead flag shown).
        /// </summary>
        public void RefreshMyTurn()
        {
            if (mSkill == null)
            {
                return;
            }

            RefreshData();
            if (mSkill.holderHasBeenDestroyed == false)
            {
                spriteDeadFlag.gameObject.SetActive(false);

                if (mSkill.castTimesRemain > 0)
                {
                    // Undoes any greying left from an earlier no-casts or destroyed state before
                    // the colours are set.
                    NGUIEx.SetSelfAndChildrenNormal(gameObject);
                    // Uses the same comparison that OnSkillItemClick uses to refuse a click, so a
                    // cost of 4 against 3 energy shows a grey icon and a red cost.
                    if (mSkill.castCostEnergy > BattleProcess.Instance.GetLocalPlayerCurrentEnergy())
                    {
                        highlightEffect.SetActive(false);
                        textureSkillIcon.color = Color.gray;
                        labelSkillCastCostEnergy.color = ColorUtils.red;
                        labelSkillRemainTime.color = Color.white;
                    }
                    else
                    {
                        highlightEffect.SetActive(true);
                        textureSkillIcon.color = Color.white;
                        labelSkillCastCostEnergy.color = Color.white;
                        labelSkillRemainTime.color = Color.white;
                    }

                }
                else
                {
                    highlightEffect.SetActive(false);
                    NGUIEx.SetSelfAndChildrenGray(gameObject);
                    // The whole item is greyed first, then the remaining-count child is restored
                    // so the red count stays readable.
                    NGUIEx.SetSelfAndChildrenNormal(remainnTime);
                    textureSkillIcon.color = Color.white;
                    labelSkillCastCostEnergy.color = Color.white;
                    labelSkillRemainTime.color = ColorUtils.red;
                }

            }
            else
            {
                highlightEffect.SetActive(false);
                NGUIEx.SetSelfAndChildrenGray(gameObject);
                // The dead flag is un-greyed so it stands out against the item greyed just above.
                spriteDeadFlag.grey = false;
                spriteDeadFlag.gameObject.SetActive(true);
                textureSkillIcon.color = Color.white;
                labelSkillCastCostEnergy.color = Color.white;
                labelSkillRemainTime.color = Color.white;
            }

        }

        /// <summary>
        /// Covers the same states without an energy check; the glow is off in every branch, and a
        /// castable skill gets a grey icon because it cannot be used in the opponent's turn.
        /// </summary>
        public void RefreshEnermyTurn()
        {
            if (mSkill == null)
            {
                return;
            }

            RefreshData();
            highlightEffect.gameObject.SetActive(false);
            if (mSkill.holderHasBeenDestroyed == false)
            {
                spriteDeadFlag.gameObject.SetActive(false);

                if (mSkill.castTimesRemain > 0)
                {
                    NGUIEx.SetSelfAndChildrenNormal(gameObject);
                    textureSkillIcon.color = Color.gray;
                    labelSkillCastCostEnergy.color = Color.white;
                    labelSkillRemainTime.color = Color.white;

                }
                else
                {
                    NGUIEx.SetSelfAndChildrenGray(gameObject);
                    NGUIEx.SetSelfAndChildrenNormal(remainnTime);
                    textureSkillIcon.color = Color.white;
                    labelSkillCastCostEnergy.color = Color.white;
                    labelSkillRemainTime.color = ColorUtils.red;
                }


            }
            else
            {
                NGUIEx.SetSelfAndChildrenGray(gameObject);
                spriteDeadFlag.grey = false;
                spriteDeadFlag.gameObject.SetActive(true);
                textureSkillIcon.color = Color.white;
                labelSkillCastCostEnergy.color = Color.white;
                labelSkillRemainTime.color = Color.white;
            }


        }

        /// <summary>
        /// Each call fetches the skill-icon bundle and loads the atlas prefab again, then sets the
        /// sprite from the prototype and writes the cost and remaining casts as text.
        /// </summary>
        public void RefreshData()
        {
            UnityEngine.AssetBundle skillIconAssetBundle = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle");
            GameObject goOb = skillIconAssetBundle.LoadAsset<GameObject>("SkillIconAtlas");
            textureSkillIcon.atlas = goOb.GetComponent<UIAtlas>();
            textureSkillIcon.spriteName = mSkillProtype._icon;



            labelSkillCastCostEnergy.text = mSkill.castCostEnergy.ToString();
            labelSkillRemainTime.text = mSkill.castTimesRemain.ToString();
        }

        /// <summary>
        /// Highlighting this control first calls Highlight(false) on the previous holder, which
        /// clears the slot and stops that holder's tween, and then takes the slot. Un-highlighting
        /// clears the slot only when this control holds it. The visuals then follow the slot rather
        /// than the argument.
        /// </summary>
        public void Highlight(bool highlight)
        {
            if (HighlightActiveSkillControl != null)
            {
                if (highlight && HighlightActiveSkillControl != this)
                {
                    HighlightActiveSkillControl.Highlight(false);
                    HighlightActiveSkillControl = this;
                }
                else if (highlight == false && HighlightActiveSkillControl == this)
                {
                    HighlightActiveSkillControl = null;
                }
            }
            else if (highlight)
            {
                HighlightActiveSkillControl = this;
            }


            if (HighlightActiveSkillControl == this)
            {
                // Pulses the icon between white and grey over a 0.6 second span; from is set after
                // Begin so that each cycle starts at white.
                TweenColor tweenColor = TweenColor.Begin(textureSkillIcon.gameObject, 0.6f, Color.gray);
                tweenColor.from = Color.white;
                tweenColor.style = UITweener.Style.PingPong;
            }
            else
            {
                // The tween exists only if this control was highlighted before, and disabling it
                // leaves whatever tint it reached, so the colour is reset to white.
                TweenColor tweenColor = textureSkillIcon.GetComponent<TweenColor>();
                if (tweenColor != null)
                {
                    tweenColor.enabled = false;
                }
                textureSkillIcon.color = Color.white;
            }
        }



        /// <summary>
        /// The checks run in order, and the player hears only the first reason that fails:
        /// playback, opponent's turn, destroyed holder, no casts left, then too little energy. The
        /// HUD is told about the click only when all of them pass.
        /// </summary>
        public void OnSkillItemClick()
        {
            if (UIBattleHud.IsPlayBack)
            {
                return;
            }


            if (IsInTurn == false)
            {
                mUIBattleHud.PlayWarningMsg(UIBattleHud.Warning_Msg_Enermy_Turn);
                return;
            }

            if (mUIBattleHud == null)
            {
                return;
            }


            if (mSkill.holderHasBeenDestroyed)
            {
                mUIBattleHud.PlayWarningMsg(MyLocalization.GetString("text_damaged", true));
                return;
            }

            if (mSkill.castTimesRemain <= 0)
            {
                mUIBattleHud.PlayWarningMsg(MyLocalization.GetString("text_skill_withoutusetime", true));
                return;
            }

            if (mSkill.castCostEnergy > BattleProcess.Instance.GetLocalPlayerCurrentEnergy())
            {
                mUIBattleHud.PlayWarningMsg(MyLocalization.GetString("text_skill_notenoughenergy", true));
                return;
            }

            mUIBattleHud.OnActiveSkillItemClick(this);

        }

        /// <summary>
        /// Presses and releases skip the turn and playback checks and go to the HUD whenever it is
        /// set.
        /// </summary>
        public void OnSkillItemPress()
        {
            if (mUIBattleHud == null)
            {
                return;
            }

            mUIBattleHud.OnActiveSkillItemPress(this);
        }

        public void OnSkillItemRelease()
        {
            if (mUIBattleHud == null)
            {
                return;
            }
            mUIBattleHud.OnActiveSkillItemRelease(this);

        }
    }
}
