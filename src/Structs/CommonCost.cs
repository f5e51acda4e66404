/*
 * Pairs a cost type with an amount and maps the type to the UI sprite name for its icon.
 */
using System;


namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class CommonCost
    {
        public EnumCostType type;
        public int amount;

        public CommonCost(EnumCostType type, int amount)
        {
            this.type = type;
            this.amount = amount;
        }

        public string CostTypeIconSpriteName
        {
            get
            {
                // Gem, Gold and Mineral have icons; Honor and any other type give an empty string,
                // so callers should expect no sprite for them.
                switch (type)
                {
                    case EnumCostType.Gem:
                        return "img_gem";
                    case EnumCostType.Gold:
                        return "img_coin";
                    case EnumCostType.Mineral:
                        return "img_mineral";
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
