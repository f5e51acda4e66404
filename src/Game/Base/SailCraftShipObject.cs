/*
 * Base for ship objects. It holds the database id, the server guid and the owning player's uin,
 * and maps ShipAnimatorState values to animator trigger names and state names. The trigger and
 * state names differ only for Idle, where the trigger is "idle" and the state is "stop". Unknown
 * states fall back to idle in both mappings.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.Base
{
    public abstract class SailCraftShipObject
    {
        public const string ANIMATOR_TRIGGER_IDLE = "idle";
        public const string ANIMATOR_TRIGGER_MOVE = "move";
        public const string ANIMATOR_TRIGGER_HIT = "hit";
        public const string ANIMATOR_TRIGGER_DEAD = "dead";
        
        public const string ANIMATOR_STATE_IDLE = "stop";
        public const string ANIMATOR_STATE_MOVE = "move";
        public const string ANIMATOR_STATE_HIT = "hit";
        public const string ANIMATOR_STATE_DEAD = "dead";
        
        /// <summary>
        /// Set only by derived classes and exposed read-only through OwnerPlayerUin.
        /// </summary>
        protected int mOwnerPlayerUin;
        
        public int Id {
            get;
            set;
        } //id from db

        public string Guid { get; set; }//guid from server

        public int OwnerPlayerUin {
            get {
                return mOwnerPlayerUin;
            }
        }

        /// <summary>
        /// When there is no room manager or no local player, every ship counts as owned by the
        /// local player.
        /// </summary>
        public bool OwnedByLocalPlayer {
            get {
                if (RoomMgr.Instance != null && ShareData.Instance.LocalPlayer != null)
                {
                    return mOwnerPlayerUin == ShareData.Instance.LocalPlayer.Uin;
                }
                else
                {
                    //单机模式/demo
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns the animator state name used to recognise the current state, defaulting to idle.
        /// </summary>
        public static string GetAnimatorStateName(ShipAnimatorState state)
        {
            switch (state)
            {
                case ShipAnimatorState.Idle:
                    return ANIMATOR_STATE_IDLE;
                    
                case ShipAnimatorState.Move:
                    return ANIMATOR_STATE_MOVE;
                    
                case ShipAnimatorState.Hit:
                    return ANIMATOR_STATE_HIT;
                    
                case ShipAnimatorState.Dead:
                    return ANIMATOR_STATE_DEAD;
                    
                default:
                    return ANIMATOR_STATE_IDLE;
            }
        }

        /// <summary>
        /// Returns the trigger to fire to enter the given state, defaulting to idle.
        /// </summary>
        public static string GetAnimatorTriggerForState(ShipAnimatorState state)
        {
            switch (state)
            {
                case ShipAnimatorState.Idle:
                    return ANIMATOR_TRIGGER_IDLE;
                    
                case ShipAnimatorState.Move:
                    return ANIMATOR_TRIGGER_MOVE;
                    
                case ShipAnimatorState.Hit:
                    return ANIMATOR_TRIGGER_HIT;
                    
                case ShipAnimatorState.Dead:
                    return ANIMATOR_TRIGGER_DEAD;
                    
                default:
                    return ANIMATOR_TRIGGER_IDLE;
            }
        }
    }
}
