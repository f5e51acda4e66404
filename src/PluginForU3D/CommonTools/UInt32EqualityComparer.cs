/*
 * Value-equality comparer for the UInt32 message ids in UnityDelegate's handler table.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;


namespace Telnenex.SailCraft.PluginForU3D.CommonTools
{
    public class UInt32EqualityComparer : IEqualityComparer<UInt32>
    {
        public bool Equals(UInt32 x, UInt32 y)
        {
            return (x == y);
        }

        public int GetHashCode(UInt32 obj)
        {
            // Every id hashes to 0, so each lookup is checked against the registered ids through
            // Equals.
            return 0;
        }
    }
}
