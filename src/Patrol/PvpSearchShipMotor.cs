/*
 * Plays a looping cannon shot from a ship. After a wait there is a muzzle flash, then a cannonball
 * flies along a parabola to cannonTarget. On impact it plays the hit effect, shakes the screen
 * through the parent PvpSearchMotor, and waits interval seconds before flashing again. Update runs
 * this as three countdowns, delay, mCannonBallDelayRest and mIntervalRest, checked in that order,
 * with -1 marking a finished stage.
 */
using UnityEngine;

namespace Telnenex.SailCraft.Patrol
{
    public class PvpSearchShipMotor : MonoBehaviour
    {
        public Transform cannonTarget;
    
        public ParticleSystem muzzleEffect;

        public ParticleSystem hitEffect;
    
        public GameObject cannonBall;

        public float delay;

        public float cannonBallDelay;

        public float targetDuration;

        public float interval;

        private PvpSearchMotor mPvpSearchMotor;

        public enum ShakeStrength
        {
            None,
            Normal,
            Strong,
        }

        /// <summary>
        /// None matches no case in the impact callback's switch, so no shake runs.
        /// </summary>
        public ShakeStrength shakeStrength = ShakeStrength.Strong;

        float mCannonBallDelayRest;

        float mIntervalRest;

	
        void OnEnable()
        {
            if(cannonTarget == null || cannonBall == null )
            {
                enabled = false;
            }

            if(mPvpSearchMotor == null)
            {
                // GetComponentInParent searches this GameObject and then its ancestors. The motor
                // it finds is only used when shakeStrength is Normal or Strong.
                mPvpSearchMotor = this.GetComponentInParent<PvpSearchMotor>();
            }

            cannonBall.SetActive(false);
            muzzleEffect.gameObject.SetActive(false);
            hitEffect.gameObject.SetActive(false);
        }

        void Update()
        {
            // A negative delay set in the Inspector skips the opening shot, and because both rests
            // start at 0 no later branch fires either. Example: delay 1, cannonBallDelay 0.2 and
            // interval 3 give a flash at 1 s, a launch at 1.2 s, and the next flash 3 s after
            // impact.
            if(delay >= 0f)
            {
                delay -= Time.deltaTime;
                if(delay <= 0f)
                {
                    muzzleEffect.gameObject.SetActive(true);
                    muzzleEffect.Play(true);
                    mCannonBallDelayRest = cannonBallDelay;
                    delay = -1f;
                }
            }
            else if(mCannonBallDelayRest > 0f)
            {
                mCannonBallDelayRest -= Time.deltaTime;
                if(mCannonBallDelayRest <= 0f)
                {
                    ParabolaMoveMotor pmm = ParabolaMoveMotor.Get(cannonBall);
                    pmm.pointA = muzzleEffect.transform;
                    pmm.pointB = cannonTarget;
                    pmm.time = targetDuration;
                    // This runs when ParabolaMoveMotor reports the flight is over. Setting
                    // mIntervalRest here restarts the loop through the third branch.
                    pmm.onFinished = delegate() {
                        switch (shakeStrength)
                        {
                            case ShakeStrength.Normal: 
                            {
                                mPvpSearchMotor.ShakeScreenNormal();
                            }
                            break;
                            case ShakeStrength.Strong:
                            {
                                mPvpSearchMotor.ShakeScreenStrong();
                            }
                            break;
                        }
                        
                        hitEffect.gameObject.SetActive(true);
                        hitEffect.Play(true);
                        mIntervalRest = interval;
                        cannonBall.SetActive(false);              
                    };
                    muzzleEffect.gameObject.SetActive(false);
                    cannonBall.SetActive(true);
                  
                    // With all three counters at or below 0, Update does nothing during the flight
                    // until the callback sets mIntervalRest.
                    mCannonBallDelayRest = -1f;
                }
            }
            else if(mIntervalRest > 0f)
            {
                mIntervalRest -= Time.deltaTime;
                if(mIntervalRest <= 0f)
                {
                    muzzleEffect.gameObject.SetActive(true);
                    muzzleEffect.Play(true);
                    mCannonBallDelayRest = cannonBallDelay;
                    mIntervalRest = -1f;
                }
            }
        }

       
    }

}
