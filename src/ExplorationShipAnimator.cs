/*
 * Drives an exploration ship's animator "Working" flag and the wake particle effects attached to
 * its numbered dummy transforms. Awake collects the dummies once, and SetShipModel must supply the
 * model before a working animation plays, because spawning reads the model's appearance particle.
 * SwitchState maps Busy to the working animation and every other status to idle. Both animations
 * first clear, stop and despawn the effects spawned earlier, so repeated switches never leave
 * extra pooled effects alive.
 */
using UnityEngine;
using System.Collections.Generic;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Common;


public class ExplorationShipAnimator : MonoBehaviour 
{
    private Animator mAnimator;
    private ExplorationShipModel mExplorationShipModel;
    private List<Transform> mWaveDummyList = new List<Transform>();
    private List<Transform> mWaveFXList = new List<Transform>();
    
    void Awake()
    {
        mAnimator = gameObject.GetComponent<Animator>();
        // Numbering starts at 1 and D2 pads to two digits, so i = 3 looks for "wave_working_03";
        // the first missing name ends the scan, so dummies after a gap in the numbering are never
        // collected.
        int i = 1;
        while(true)
        {
            string dummyName = string.Format("wave_working_{0:D2}", i);
            Transform waveDummy = transform.Find(dummyName);
            if(waveDummy == null)
            {
                break;
            }
            mWaveDummyList.Add(waveDummy);
            ++i;
        }
    }
    
    public void SetShipModel(ExplorationShipModel explorationShipModel)
    {
        mExplorationShipModel = explorationShipModel;
    }
    
    public void SwitchState(ExplorationShipWorkingStatus workingStatus)
    {
        switch(workingStatus)
        {
            case ExplorationShipWorkingStatus.Idle:
            {
                PlayIdleAnimation();
                break;
            }
            case ExplorationShipWorkingStatus.Busy:
            {
                PlayWorkingAnimation();
                break;
            }
            // Covers None as well, which ExplorationShipView sends on despawn, so that path also
            // despawns the wake effects.
            default:
            {
                PlayIdleAnimation();
                break;
            }
        }
    }

    [ContextMenu("Play Working Animation")]
    void PlayWorkingAnimation()
    {
        // Effects from an earlier working call are torn down first so a repeated Busy switch does
        // not stack a second set on the same dummies.
        for(int i=0, count=mWaveFXList.Count; i<count; ++i)
        {
            if(mWaveFXList[i] != null)
            {
                ParticleSystem[] particleSystems = mWaveFXList[i].GetComponentsInChildren<ParticleSystem>(true);
                if((particleSystems != null))
                {
                    foreach(ParticleSystem ps in particleSystems)
                    {
                        // Clearing and stopping with children included empties every nested
                        // emitter before the transform goes back to the pool.
                        ps.Clear(true);
                        ps.Stop(true);
                    }
                }
                VO<FXSpawnPool>.It.DespawnFX(mWaveFXList[i]);
            }
        }
        mWaveFXList.Clear();
        
        if(mAnimator != null)
        {
            mAnimator.SetBool("Working", true);
        }
        for(int i=0, count=mWaveDummyList.Count; i<count; ++i)
        {
            // One effect per dummy, using the model's _moveParticle; this dereferences
            // mExplorationShipModel, so SetShipModel must have run first.
            Transform waveFX = VO<FXSpawnPool>.It.SpawnFXToPoint(mExplorationShipModel.ShipAppearance._moveParticle, mWaveDummyList[i], mWaveDummyList[i]);
            if(waveFX == null)
            {
                // A failed spawn is skipped, so mWaveFXList can hold fewer entries than there are
                // dummies.
                continue;
            }
            
            // Matches the effect's rotation to the ship's current world rotation.
            waveFX.transform.eulerAngles = transform.eulerAngles;
            mWaveFXList.Add(waveFX);
        }
    }

    [ContextMenu("Play Idle Animation")]
    void PlayIdleAnimation()
    {
        // Clearing the flag before despawning the effects mirrors the teardown in the working
        // path.
        if(mAnimator != null)
        {
            mAnimator.SetBool("Working", false);
        }
        for(int i=0, count=mWaveFXList.Count; i<count; ++i)
        {
            if(mWaveFXList[i] != null)
            {
                ParticleSystem[] particleSystems = mWaveFXList[i].GetComponentsInChildren<ParticleSystem>(true);
                if((particleSystems != null))
                {
                    foreach(ParticleSystem ps in particleSystems)
                    {
                        ps.Clear(true);
                        ps.Stop(true);
                    }
                }
                VO<FXSpawnPool>.It.DespawnFX(mWaveFXList[i]);
            }
        }
        mWaveFXList.Clear();
    }
}
