/*
 * Parse turns a hashtable into two int arrays, resourceRanges from "resource_ranges" and gemRanges
 * from "gem_ranges", converting each entry with Convert.ToInt32. It always returns an object: a
 * null hashtable, or a null list from LoadArrayList, leaves that array null, so readers must check
 * for null.
 */
using System;
using System.Collections;

namespace Telnenex.SailCraft.Game.ConfigData
{
    public class ResourceGemExchangeConfig
    {
        public int[] resourceRanges;
        public int[] gemRanges;

        public static ResourceGemExchangeConfig Parse(Hashtable hashtable)
        {
            ResourceGemExchangeConfig instance = new ResourceGemExchangeConfig();

            if (hashtable != null)
            {
                ArrayList tempList = Utils.Utils.LoadArrayList(hashtable, "resource_ranges");
                if (tempList != null)
                {
                    instance.resourceRanges = new int[tempList.Count];
                    for (int i = 0; i < tempList.Count; ++i)
                    {
                        // Entries keep list order; for example, a list holding 100 and 1000
                        // becomes {100, 1000}.
                        instance.resourceRanges[i] = System.Convert.ToInt32(tempList[i]);
                    }
                }

                tempList = Utils.Utils.LoadArrayList(hashtable, "gem_ranges");
                if (tempList != null)
                {
                    instance.gemRanges = new int[tempList.Count];
                    for (int i = 0; i < tempList.Count; ++i)
                    {
                        instance.gemRanges[i] = System.Convert.ToInt32(tempList[i]);
                    }
                }
            }
            
            return instance;
        }
    }
}
