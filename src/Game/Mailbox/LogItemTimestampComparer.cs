/*
 * Sorts log entries stored as Hashtables by their integer "timestamp" value, with higher
 * timestamps first.
 */
using System.Collections.Generic;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Game.Mailbox
{
    public class LogItemTimestampComparer : IComparer
    {
        public LogItemTimestampComparer()
        {
        }

        #region IComparer Members

        /// <summary>
        /// Example: timestamps 120 and 100 return -1, so the 120 entry sorts ahead; equal
        /// timestamps return 0 and leave the order to the sort.
        /// </summary>
        int IComparer.Compare(object dataA, object dataB)
        {
            Hashtable ha = dataA as Hashtable;
            Hashtable hb = dataB as Hashtable;
            int a = Utils.Utils.LoadInt(ha, "timestamp");
            int b = Utils.Utils.LoadInt(hb, "timestamp");

            if (a > b)
            {
                return -1;
            }
            else if (a < b)
            {
                return 1;
            }
            return 0;
        }

        #endregion
    }
}
