/*
 * Drives two kinds of timing from Unity's per-frame Update: plain Action callbacks fired together
 * about once per second, and Clock objects updated every frame and dropped once they report
 * ClockOver. Each kind is kept in a HashSet for duplicate checks and a List for ordered iteration,
 * and the two are always changed together. Instance points at the most recently awakened component
 * and is null before Awake and after OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Telnenex.SailCraft.Game.Logic
{
	/**
	 * This is a time manager. It would tick once every second since it has started.
	 */
	public class TimeMgr : MonoBehaviour
	{
		public static TimeMgr Instance {
			get {
				return mInstance;
			}
		}
		
		const float TICK_DURATION = 1.0f;
		
		HashSet<Action> mTickSet = new HashSet<Action>();
		List<Action> mTickList = new List<Action>();
		
		HashSet<Clock> mClockSet = new HashSet<Clock>();
		List<Clock> mClockList = new List<Clock>();
		
		static TimeMgr mInstance = null;
		
		bool mTicking;
		
		float mExecutedTime;
		
		public DateTime Now{
			get{
				return DateTime.UtcNow;
			}
		}
		
		void Awake ()
		{
			mInstance = this;
		}
		
		// Use this for initialization
		void Start ()
		{
			mExecutedTime = 0;
		}
	
		// Update is called once per frame
		void Update ()
		{
			mExecutedTime += Time.deltaTime;
			// The overshoot is discarded rather than carried over: with 0.3-second frames the sum
			// reaches 1.2, Tick runs, and counting restarts from 0, so ticks fall later than once
			// per second.
			if(mExecutedTime >= TICK_DURATION){
				Tick();
				mExecutedTime = 0;
			}
			
			UpdateClocks();
		}
		
		void OnDestroy()
		{
			mTickSet.Clear();
			mTickList.Clear();

			mClockSet.Clear();
			mClockList.Clear();

			mInstance = null;
		}
	
		/**
		 * Add a new timer.
		 */
		public void AddTimer(Action timeCallback)
		{
			if(!mTickSet.Contains(timeCallback))
			{
				mTickSet.Add(timeCallback);
				mTickList.Add(timeCallback);
			}
		}
	
		/**
		 * Remove a timer.
		 */
		public void RemoveTimer(Action timeCallback)
		{
			if(mTickSet.Contains(timeCallback))
			{
				mTickSet.Remove(timeCallback);
				// While Tick is iterating, removing from the list would shift indices and skip the
				// next callback, so the slot is nulled instead and Tick compacts the list
				// afterward.
				if(mTicking)
				{
					mTickList[mTickList.IndexOf(timeCallback)] = null;
				}
				else
				{
					mTickList.Remove(timeCallback);
				}
			}
		}
	
		/**
		 * Tick.
		 */
		void Tick()
		{
			mTicking = true;
			// Count is re-read on each pass, so a callback added by AddTimer during a tick is also
			// invoked in this same tick.
			for (int i = 0; i < mTickList.Count; i++) {
				var tickDele = mTickList[i];
				if(tickDele != null)
				{
					tickDele();
				}
			}
			mTicking = false;
			mTickList.RemoveAll(a => a == null);
		}
		
		/**
		 * Add a clock.
		 */
		public void RegisterClock(Clock clock)
		{
			if(!mClockSet.Contains(clock))
			{
				mClockSet.Add (clock);
				mClockList.Add (clock);
			}
		}
		
		/**
		 * Remove a clock.
		 */
		public void RemoveClock (int id)
		{
			for (int i = 0; i < mClockList.Count; i++) {
				if( mClockList[i].ClockId == id )
				{
					mClockSet.Remove(mClockList[i]);
					mClockList.RemoveAt (i);
					break;
				}
			}
		}

        public Clock GetClock(int clockId)
        {
            for (int i = 0; i < mClockList.Count; i++)
            {
                if (mClockList[i].ClockId == clockId)
                {
                    return mClockList[i];
                }
            }
            return null;
        }

        public bool HasClockBeenRegistered(Clock clock)
        {
            return mClockSet.Contains(clock);
        }
		
		/**
		 * Update the clocks.
		 */
		public void UpdateClocks ()
		{
			// Finished clocks are collected by ascending index and removed in reverse, so earlier
			// indices stay valid: with clocks finishing at 1 and 3, index 3 is removed first, then
			// 1.
			List<int> pendingRemoveIndexList = new List<int>();
			for (int i = 0; i < mClockList.Count; i++) {
				var clock = mClockList[i];
				clock.Update();
				if(clock.ClockOver)
				{
					mClockSet.Remove (clock);
					pendingRemoveIndexList.Add (i);
				}
			}
			
			for (int i = pendingRemoveIndexList.Count - 1; i >= 0; i--) {
				int index = pendingRemoveIndexList[i];
				mClockList.RemoveAt (index);
			}
		}
	}
}
