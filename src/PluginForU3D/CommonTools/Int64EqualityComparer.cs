/*
 * Equality comparer that compares Int64 keys by value.
 */
using UnityEngine;

using System;
using System.Collections.Generic;


namespace Telnenex.SailCraft.PluginForU3D.CommonTools
{
    public class Int64EqualityComparer : IEqualityComparer<Int64>
    {
        public bool Equals(Int64 x, Int64 y)
        {
            return (x == y);
        }

        public int GetHashCode(Int64 obj)
        {
            // Returns 0 for every value, so a dictionary using this comparer keeps all keys in one
            // bucket and tells them apart only through Equals.
            return 0;
        }
    }
}
