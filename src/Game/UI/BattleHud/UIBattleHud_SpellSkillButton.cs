/*
 * Battle HUD button for a ship's spell skill. SetData stores the player and skill, looks up the
 * skill prototype by id, sets the icon from the skill icon atlas, and draws the state for whether
 * it is the player's turn. RefreshUI lights the looping frame effect only while casts remain and
 * it is the player's turn. PlayCloseAnimation switches to the gray frame, plays the close
 * particles, and fades the normal frame out.
 */
using System.Linq;
using Telnenex.SailCraft.Game.Battle;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.BattleHud
{
    public class UIBattleHud_SpellSkillButton : MonoBehaviour
    {
        public ParticleSystem spellSkillCloseEffect;
        public GameObject spellSkillFrameLightingLoopEffect;
        public UISprite spriteSpellSkillIcon;
        public UISprite spriteSpellSkillFrameNormal;
        public UISprite spriteSpellSkillFrameGray;

        private PlayerModel mPlayer;

        private Structs.SkillProtype mSkillProtype;
        private StShipSkill spellSkill;
        public void SetData(PlayerModel player, StShipSkill spellSkill, bool isInTurn)
        {
            this.mPlayer = player;
            this.spellSkill = spellSkill;
            mSkillProtype = Db.DataBase.Instance.GetSkillProtype(this.spellSkill.skillId);

            InitUI();
            RefreshUI(isInTurn);
        }

        void InitUI()
        {
            this.spriteSpellSkillIcon.atlas = AssetBundleMgr.Instance.GetAssetBundle("skillicons.assetbundle").LoadAsset<GameObject>("SkillIconAtlas").GetComponent<UIAtlas>();
            this.spriteSpellSkillIcon.spriteName = mSkillProtype._icon;
        }

        public void RefreshUI(bool isInTurn)
        {
            Show();

            // With no casts left, only Show runs, so the button keeps whatever look
            // PlayCloseAnimation or an earlier call left.
            if (spellSkill.castTimesRemain > 0)
            {
                if (isInTurn)
                {
                    NGUIEx.SetSelfAndChildrenNormal(this.spriteSpellSkillIcon.gameObject);
                    this.spriteSpellSkillFrameGray.gameObject.SetActive(false);
                    this.spellSkillCloseEffect.gameObject.SetActive(false);

                    this.spellSkillFrameLightingLoopEffect.gameObject.SetActive(true);
                    // Plays the "uikuang" state on the first Animator in the lighting effect's
                    // hierarchy.
                    Animator animator = this.spellSkillFrameLightingLoopEffect.GetComponentInChildren<Animator>();
                    animator.Play("uikuang");
                }
                else
                {
                    NGUIEx.SetSelfAndChildrenNormal(this.spriteSpellSkillIcon.gameObject);
                    this.spriteSpellSkillFrameGray.gameObject.SetActive(false);
                    this.spellSkillCloseEffect.gameObject.SetActive(false);
                    this.spellSkillFrameLightingLoopEffect.gameObject.SetActive(false);
                }
            }
        }

        public void PlayCloseAnimation()
        {
            NGUIEx.SetSelfAndChildrenNormal(this.spriteSpellSkillIcon.gameObject);
            this.spriteSpellSkillFrameGray.gameObject.SetActive(true);

            this.spellSkillFrameLightingLoopEffect.gameObject.SetActive(false);
            this.spellSkillCloseEffect.gameObject.SetActive(true);

            // Stopping the system and its children first makes Play start the close particles from
            // the beginning, even if they are already playing.
            this.spellSkillCloseEffect.Stop(true);
            this.spellSkillCloseEffect.Play(true);

            // The normal frame fades from alpha 1 to 0 over 0.5 seconds after a 0.5 second delay,
            // ending about a second after the call.
            TweenAlpha skillFrameDisappearTween = TweenAlpha.Begin(this.spriteSpellSkillFrameNormal.gameObject, 0.5f, 0);
            skillFrameDisappearTween.from = 1f;
            skillFrameDisappearTween.delay = 0.5f;
            skillFrameDisappearTween.PlayForward();
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// True while the close particle system's playback time is above zero.
        /// </summary>
        public bool IsClosed
        {
            get { return this.spellSkillCloseEffect.time > 0; }
        }
    }
}
