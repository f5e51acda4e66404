/*
 * Fills one row of the exchange popup with a cost's icon sprite and amount.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Structs;

namespace Telnenex.SailCraft.Game.UI {
    public class UIGemExchangeToResource_ResourceItemCtrl : MonoBehaviour
    {
		public UISprite spriteResourceTypeIcon;
		public UILabel labelResourceCount;

        /// <summary>
        /// The popup calls this once per cost entry each time it opens.
        /// </summary>
        public void SetData(CommonCost cost)
        {
			spriteResourceTypeIcon.spriteName = cost.CostTypeIconSpriteName;
			labelResourceCount.text = cost.amount.ToString();
        }
    }
}
