/*
 * Holds a unit's progress time, which keeps advancing by the time-stamp difference since it was
 * last set.
 */
using System;
using Telnenex.SailCraft.Common;

namespace Telnenex.SailCraft.Game.Sim
{
    public class SimUnit
    {
        public int id;
        public int totalTime;
        public int produce;

        int mCurrentTime = 0;
        long mTimeStamp;
        public int CurrentTime
        {
            get
            {
                // Converting the stamp difference to int throws OverflowException if it exceeds
                // Int32 range.
                return mCurrentTime + Convert.ToInt32(TimeUtils.GetTimeStamp() - mTimeStamp);
            }
            set
            {
                mTimeStamp = TimeUtils.GetTimeStamp();
                mCurrentTime = value;
            }
        }
    }
}
