/*
 * Maps skill ids to indicator effect objects and passes indicator loading, position adjustment and
 * effect playback on to them. Init runs once, when the singleton is first read, and registers one
 * creator delegate per skill attribute. GetIndicatorEffect turns a skill id into its attribute,
 * creates an effect through the matching delegate on the first request, and caches it by skill id.
 * NormalBomb skills and cast-to-player skills skip the table and share two preallocated effects.
 * The three public forwarding methods all resolve through GetIndicatorEffect, and each handles a
 * null effect in its own way.
 */
using System.Collections.Generic;
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;

namespace Telnenex.SailCraft.Skill.Indicator
{
    public class IndicatorEffectFactory
    {
        /// <summary>
        /// Created lazily by Instance; the constructor is private, so all access goes through that
        /// property.
        /// </summary>
        private static IndicatorEffectFactory mInstance;
        /// <summary>
        /// Holds the creator for each skill attribute, filled by Init through AddFunction; the
        /// first delegate registered for an attribute is the one kept.
        /// </summary>
        private Dictionary<Skill.SkillAttr, CreateIndicatorEffectInstance> mCreateIndicatorEffectDelegateDict = new Dictionary<Skill.SkillAttr, CreateIndicatorEffectInstance>();
        /// <summary>
        /// Caches effects already created, keyed by skill id rather than attribute, so two skills
        /// with the same attribute each get their own instance.
        /// </summary>
        private Dictionary<int, IndicatorEffect> mIndicatorEffectDict = new Dictionary<int, IndicatorEffect>();
        /// <summary>
        /// Shared by every skill that Skill.IsCastToPlayer accepts, and never stored in the
        /// per-skill cache.
        /// </summary>
        private CastToPlayerEffect mCastToPlayerIndicator = new CastToPlayerEffect();
        /// <summary>
        /// Returned as-is for every NormalBomb skill instead of a new effect being created per
        /// skill.
        /// </summary>
        private NormalAttackEffect mNormalAttackIndicator = new NormalAttackEffect();

        private IndicatorEffectFactory()
        {
        }

        public static IndicatorEffectFactory Instance
        {
            get
            {
                // Init runs right after construction and before the instance is returned, so the
                // first caller already sees the registered delegates.
                if (mInstance == null)
                {
                    mInstance = new IndicatorEffectFactory();
                    mInstance.Init();
                }

                return mInstance;
            }
        }

        public delegate IndicatorEffect CreateIndicatorEffectInstance();

        /// <summary>
        /// Ignores a null delegate and any attribute that already has a creator, so registering
        /// again neither throws nor replaces the earlier creator.
        /// </summary>
        public void AddFunction(Skill.SkillAttr skillAttr, CreateIndicatorEffectInstance createIndicatorEffectDelegate)
        {
            if (createIndicatorEffectDelegate != null && !mCreateIndicatorEffectDelegateDict.ContainsKey(skillAttr))
            {
                mCreateIndicatorEffectDelegateDict.Add(skillAttr, createIndicatorEffectDelegate);
            }
        }

        /// <summary>
        /// Returns a new effect on each call; the delegate registered in Init uses it for both
        /// Torpedo and TorpedoPrediction, and each skill id still gets its own instance.
        /// </summary>
        private IndicatorEffect CreateTorpedoEffectIndicator()
        {
            TorpedoEffect indicator = new TorpedoEffect();
            return indicator;
        }

        private IndicatorEffect CreateNormalAttackIndicator()
        {
            NormalAttackEffect indicator = new NormalAttackEffect();
            return indicator;
        }

        private IndicatorEffect CreateSalvoIndicator()
        {
            SalvoEffect indicator = new SalvoEffect();
            return indicator;
        }

        /// <summary>
        /// Registered for both Mortar and AdvMortar, so each skill of either attribute gets a
        /// separate MortarEffect.
        /// </summary>
        private IndicatorEffect CreateMortarIndicator()
        {
            MortarEffect indicator = new MortarEffect();
            return indicator;
        }

        private IndicatorEffect CreateSpyPlaneIndicator()
        {
            SpyPlaneEffect indicator = new SpyPlaneEffect();
            return indicator;
        }

        private IndicatorEffect CreateFragIndicator()
        {
            FragEffect indicator = new FragEffect();
            return indicator;
        }

        private IndicatorEffect CreateDefenceSystemIndicator()
        {
            DefenceSystemEffect indicator = new DefenceSystemEffect();
            return indicator;
        }

        private IndicatorEffect CreateCrossSalvoIndicator()
        {
            CrossSalvoEffect indicator = new CrossSalvoEffect();
            return indicator;
        }

        private IndicatorEffect CreateXSalvoIndicator()
        {
            XSavloEffect indicator = new XSavloEffect();
            return indicator;
        }

        private IndicatorEffect CreateBomberIndicator()
        {
            BomberEffect indicator = new BomberEffect();
            return indicator;
        }

        private IndicatorEffect CreateFlareIndicator()
        {
            FlareEffect indicator = new FlareEffect();
            return indicator;
        }

        private IndicatorEffect CreateFeelingIndicator()
        {
            FeelingEffect indicator = new FeelingEffect();
            return indicator;
        }

        private IndicatorEffect CreateAdvFragIndicator()
        {
            AdvFragEffect indicator = new AdvFragEffect();
            return indicator;
        }

        private IndicatorEffect CreateMissileIndicator()
        {
            MissileEffect indicator = new MissileEffect();
            return indicator;
        }


        private IndicatorEffect CreateBurstIndicator()
        {
            BurstEffect indicator = new BurstEffect();
            return indicator;
        }


        private IndicatorEffect CreateSetInstallationOneCellIndicator()
        {
            SetInstallationOneCellEffect indicator = new SetInstallationOneCellEffect();
            return indicator;
        }

        /// <summary>
        /// Public, but calling it again changes nothing, because AddFunction skips attributes that
        /// already have a creator. Attributes not listed here resolve to a null effect, unless the
        /// skill is NormalBomb or cast-to-player.
        /// </summary>
        public void Init()
        {

            this.AddFunction(Skill.SkillAttr.Burst, this.CreateBurstIndicator);

            this.AddFunction(Skill.SkillAttr.Salvo, this.CreateSalvoIndicator);
            this.AddFunction(Skill.SkillAttr.XSalvo, this.CreateXSalvoIndicator);
            this.AddFunction(Skill.SkillAttr.CrossSalvo, this.CreateCrossSalvoIndicator);
            this.AddFunction(Skill.SkillAttr.Bomber, this.CreateBomberIndicator);
            this.AddFunction(Skill.SkillAttr.Torpedo, this.CreateTorpedoEffectIndicator);
            this.AddFunction(Skill.SkillAttr.TorpedoPrediction, this.CreateTorpedoEffectIndicator);
            this.AddFunction(Skill.SkillAttr.Mortar, this.CreateMortarIndicator);
            this.AddFunction(Skill.SkillAttr.AdvMortar, this.CreateMortarIndicator);
            this.AddFunction(Skill.SkillAttr.Missile, this.CreateMissileIndicator);
            this.AddFunction(Skill.SkillAttr.Frag, this.CreateFragIndicator);
            this.AddFunction(Skill.SkillAttr.AdvFrag, this.CreateAdvFragIndicator);
            this.AddFunction(Skill.SkillAttr.Flare, this.CreateFlareIndicator);
            this.AddFunction(Skill.SkillAttr.Visual, this.CreateSpyPlaneIndicator);

            this.AddFunction(Skill.SkillAttr.Feeling, this.CreateFeelingIndicator);
            this.AddFunction(Skill.SkillAttr.DefSystem, this.CreateDefenceSystemIndicator);
            this.AddFunction(Skill.SkillAttr.Installation, this.CreateSetInstallationOneCellIndicator);
        }

        /// <summary>
        /// Only effects made by a delegate are cached; the NormalBomb, cast-to-player and
        /// unregistered cases are worked out again on every call.
        /// </summary>
        public IndicatorEffect GetIndicatorEffect(int skillId)
        {
            if (mIndicatorEffectDict.ContainsKey(skillId) == false)
            {
                Skill.SkillAttr skillAttr = Skill.GetSkillAttr(skillId);
                // Checked before IsCastToPlayer, so a NormalBomb skill never reaches the
                // cast-to-player branch.
                if (skillAttr == Skill.SkillAttr.NormalBomb)
                {
                    return mNormalAttackIndicator;
                }
                else if (Skill.IsCastToPlayer(skillId))
                {
                    // Cast-to-player is decided per skill id, not per attribute, so it takes
                    // priority over an attribute that has a registered creator.
                    return mCastToPlayerIndicator;
                }
                else if (mCreateIndicatorEffectDelegateDict.ContainsKey(skillAttr))
                {
                    // This is the first request for this id, so the effect is created and cached,
                    // and later calls return the same instance from the final return.
                    CreateIndicatorEffectInstance createIndicatorEffectDelegate = mCreateIndicatorEffectDelegateDict[skillAttr];
                    IndicatorEffect indicatorEffect = createIndicatorEffectDelegate();
                    mIndicatorEffectDict.Add(skillId, indicatorEffect);
                    return indicatorEffect;
                }
                else
                {
                    // Not cached, so the next request for this id repeats the attribute lookup.
                    return null;
                }
            }

            return mIndicatorEffectDict[skillId];
        }

        /// <summary>
        /// A skill whose attribute has no registered factory yields no indicator.
        /// </summary>
        public SkillIndicator LoadSkillIndicator(int castToTargetPlayer, int skillId)
        {
            IndicatorEffect indicatorEffect = GetIndicatorEffect(skillId);
            if (indicatorEffect == null)
            {
                return null;
            }
            // Passes the target player value through to the effect unchanged.
            return indicatorEffect.LoadSkillIndicator(castToTargetPlayer, skillId);

        }

        public void AdjustIndicatorPosition(IndicatorParams iParams)
        {
            // A skill with no effect leaves iParams untouched.
            IndicatorEffect indicatorEffect = GetIndicatorEffect(iParams.skillId);
            if (indicatorEffect != null)
            {
                indicatorEffect.AdjustIndicatorPosition(iParams);
            }
        }

        /// <summary>
        /// If the skill has no effect, the generic IndicatorUtils.PlayFX runs instead; if it has
        /// one, playback is left entirely to that effect's PlayFX.
        /// </summary>
        public void PlaySkillFX(SkillFXParams fxParams)
        {
            int skillId = fxParams.skillChainInfo.skillId;
            IndicatorEffect indicatorEffect = GetIndicatorEffect(skillId);

            if (indicatorEffect != null)
            {
                indicatorEffect.PlayFX(fxParams);
            }
            else
            {
                IndicatorUtils.PlayFX(fxParams);
            }
        }

    }
}
