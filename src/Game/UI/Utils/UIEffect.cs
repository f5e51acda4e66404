/*
 * Attaches to a UI particle effect spawned by UIEffectManager and lets callers read or set how
 * many particles it emits, either through a constant emission rate over the system's duration or
 * through bursts. On enable it finds its particle system and, for non-looping systems, schedules
 * Recover after the longest time a particle can live; Recover hands the effect back through
 * UIEffectManager.StopPlay and then invokes onFinished.
 */
using System;
using Telnenex.SailCraft.Effect;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI.Utils
{
    public class UIEffect : MonoBehaviour
    {
        /// <summary>
        /// Set true by UIEffectManager.PlayEffect and cleared by StopPlay; Recover acts only while
        /// it is true, so an effect already stopped is not returned again.
        /// </summary>
        public bool isSpawned = false;

        public Action onFinished;
        		
		public ParticleSystem ps;

        public UIEffecType type;

        private int mParticleCount = 0;
        public int ParticleCount
        {
            get
            {
                // With a positive constant rate the count is rate times duration, e.g. 10 per
                // second over 2 seconds gives 20; otherwise the burst minimum counts are summed,
                // and if that is zero the last value stored by the setter is returned.
                if (ps.emission.rateOverTime.mode == ParticleSystemCurveMode.Constant)
                {
                    if (ps.emission.rateOverTime.constant > 0){
                       
                        return Convert .ToInt32 ( ps.emission.rateOverTime.constant * ps.main .duration);
                    }
                }

                var count = 0;

                if (ps.emission.burstCount > 0)
                {
                    var ary = new ParticleSystem.Burst[ps.emission.burstCount];
                    ps.emission.GetBursts(ary);

                    for (int i = 0; i < ary.Length; i++)
                    {
                        count += ary[i].minCount;
                    }

                    if (count > 0){
                        return count;
                    }
                }
                return mParticleCount;
            }

            set
            {
                // Values above 20 are capped at 20.
                var count = Convert .ToInt16 ( value < 20 ? value : 20 );
                mParticleCount = count;
                if (ps.emission.rateOverTime.mode == ParticleSystemCurveMode.Constant)
                {
                    if (ps.emission.rateOverTime.constant > 0){
                        // The emission module and its rate curve are structs, so the rate is
                        // edited on copies and assigned back to take effect.
                        var emission = ps.emission;
                        var rate = emission.rateOverTime;
                        // Rate is spread over the duration with half a particle added, e.g. 5
                        // particles over 2 seconds gives 2.75 per second.
                        rate.constant = Convert.ToSingle ((count + 0.5f) / ps.main.duration);
                        emission.rateOverTime = rate;
                        return;
                    }
                }
                // Systems without a constant positive rate get all bursts replaced by a single
                // burst at time 0 emitting exactly count particles.
                ps.emission.SetBursts(new[] { new ParticleSystem.Burst(0f, count, count) });
            }
        }
		
		void OnEnable()
		{
            ps = GetComponentInChildren<ParticleSystem>();
			if (!ps.main.loop)
			{
				var lastTime = GetParticleMaxTime(gameObject);
				// Looping systems get no timer and stay until StopPlay is called on them.
				Invoke("Recover", lastTime);
			}
		}
		
		public void Recover()
		{		
			if (isSpawned)
			{
                UIEffectManager.Instance.StopPlay(this);
				if (onFinished != null)
					onFinished();
			}	
		}

        private float GetParticleMaxTime(GameObject go)
        {
            // A particle emitted at the end of the duration lives up to startLifetime more; only
            // the constant part of that curve is used.
            return ps.main.duration + ps.main.startLifetime.constant;
        }
    }
}
