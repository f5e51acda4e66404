/*
 * Holds one row of gem prices keyed by mothership level. Load reads how much gold and how many
 * minerals one gem corresponds to as integers, and how much of each of five crystal colours it
 * corresponds to as floats.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Utils;
namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class ResourcePriceProtype : Telnenex.SailCraft.Structs.Protype
    {
        public int _mothership_level;
        public int _gold_gem;
        public int _mineral_gem;
        public float blue_crystal_gem;
        public float green_crystal_gem;
        public float orange_crystal_gem;
        public float violet_crystal_gem;
        public float white_crystal_gem;
        public ResourcePriceProtype() { }
        public override void Load(Hashtable tb)
        {
            _mothership_level = Utils.Utils.LoadInt(tb, "Mother_Ship_Level");
            _gold_gem = Utils.Utils.LoadInt(tb, "Gold_per_1_GEM");
            _mineral_gem = Utils.Utils.LoadInt(tb, "Mineral_per_1_GEM");
            // Crystal rates are floats, so a rate below one, such as 0.5 crystal per gem, is kept
            // rather than truncated.
            blue_crystal_gem = Utils.Utils.LoadFloat(tb, "blue_crystal_per_1_GEM");
            green_crystal_gem = Utils.Utils.LoadFloat(tb, "green_crystal_per_1_GEM");
            orange_crystal_gem = Utils.Utils.LoadFloat(tb, "orange_crystal_per_1_GEM");
            violet_crystal_gem = Utils.Utils.LoadFloat(tb, "violet_crystal_per_1_GEM");
            white_crystal_gem = Utils.Utils.LoadFloat(tb, "white_crystal_per_1_GEM");
        }
    }
}
