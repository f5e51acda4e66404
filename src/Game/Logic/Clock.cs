using UnityEngine;

namespace Telnenex.SailCraft.Game.Logic
{
    /**
     * A clock keeps track of a time. It would execute a callback function "ClockCallback" once a while.
     * 
     * 
     */
    public class Clock
    {
        /// <summary>
        /// Receives the args array captured at construction or in SetFinishCallback, unchanged on
        /// every call.
        /// </summary>
        public delegate void ClockCallback(params object[] args);

        public int ClockId{get; set;}
        public bool ClockOver{get; set;}

        /// <summary>
        /// Shared by all clocks; ids start at 1 and rise with each construction, including clocks
        /// never registered.
        /// </summary>
        static int sId = 1;


        ClockCallback mTickCallback;
        object[] mTickCallbackArgs;

        ClockCallback mFinishCallback;
        object[] mFinishCallbackArgs;

        int mTickTimes;
        /// <summary>
        /// Zero or any negative limit means the clock never ends by itself, because the finish
        /// check needs a limit above 0.
        /// </summary>
        int mTickTimesLimit = -1;  //-1 for infinity. Otherwise this clock for only execute for mTickTimesLimit times

        float mIntervalInSeconds = 1;       // once every second
        float mClockTime;

        float mLastCallbackTime;


        /** Constructor. */
        public Clock(float intervalInSeconds, int callbackTimesLimit, ClockCallback tickCallback, params object[] args)
        {
            ClockId = sId++;
            ClockOver = false;

            mIntervalInSeconds = intervalInSeconds;
            mTickTimesLimit = callbackTimesLimit;
            mTickCallback = tickCallback;
            mTickCallbackArgs = args;
        }

        public void Restart(int tickTimesLimit)
        {
            Restart(mIntervalInSeconds, tickTimesLimit);
        }

        // restart the clock. Be careful with this function.
        public void Restart(float intervalInSeconds, int tickTimesLimit)
        {
            ClockOver = false;
            mTickTimesLimit = tickTimesLimit;
            mTickTimes = 0;
            mIntervalInSeconds = intervalInSeconds;
            mClockTime = 0;
            mLastCallbackTime = 0;
        }

        public void SetFinishCallback(ClockCallback callback, params object[] args)
        {
            mFinishCallback = callback;
            mFinishCallbackArgs = args;
        }


        public void Update()
        {
            if( ClockOver )
            {
                return ;
            }

            mClockTime += Time.deltaTime;

            // if it is time to callback
            if(mClockTime - mLastCallbackTime >= mIntervalInSeconds)
            {
                // Advancing by the interval instead of setting it to mClockTime keeps callbacks on
                // a fixed grid without accumulating drift.
                mLastCallbackTime += mIntervalInSeconds;

                // do callback
                if(mTickCallback != null)
                {
                    mTickCallback(mTickCallbackArgs);
                }

                mTickTimes++;
                // The finish callback runs in the same frame as the last tick callback, right
                // after it.
                if (mTickTimesLimit > 0 && mTickTimes >= mTickTimesLimit)
                {
                    ClockOver = true;

                    // call clock finish callback
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(mFinishCallbackArgs);
                    }
                }
            }
        }
    }
}
