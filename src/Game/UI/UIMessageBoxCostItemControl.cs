/*
 * Shows one cost entry, an icon sprite name and an amount taken from a CommonCost, in one of two
 * layouts. SetData stores the cost and calls Refresh, which turns on either the background group
 * or the plain group and fills that group's icon and number.
 */
using UnityEngine;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Localization;
namespace Telnenex.SailCraft.Game.UI
{
    public class UIMessageBoxCostItemControl : MonoBehaviour
    {
        /// <summary>
        /// transformBg and transformNoBg are the two alternative layouts, and Refresh keeps exactly
        /// one of them active.
        /// </summary>
        public Transform transformBg;
        /// <summary>
        /// 图标
        /// </summary>
        public UISprite spriteIcon;
        /// <summary>
        /// 拥有数量
        /// </summary>
        public UILabel labelNum;
        public Transform transformNoBg;
        public UISprite spriteCostIcon;
        public UILabel labelCostNum;
        /// <summary>
        /// The last cost passed to SetData; Refresh reads it, so Refresh can be called again with
        /// other layout flags without passing the cost again.
        /// </summary>
        private Telnenex.SailCraft.Structs.CommonCost mCommonCost;
        public void SetData(Telnenex.SailCraft.Structs.CommonCost commonCost,bool haveBg=true,bool labelRed=false)
        {
            mCommonCost = commonCost;
            Refresh(haveBg, labelRed);

        }
        public void Refresh(bool haveBg, bool labelRed)
        {
            // A null cost leaves both layouts and all labels as they were.
            if (mCommonCost != null)
            {
                if (haveBg)
                {
                    transformBg.gameObject.SetActive(true);
                    transformNoBg.gameObject.SetActive(false);
                    spriteIcon.spriteName = mCommonCost.CostTypeIconSpriteName;
                    labelNum.text = mCommonCost.amount.ToString();
                }
                else
                {
                    transformBg.gameObject.SetActive(false);
                    transformNoBg.gameObject.SetActive(true);
                    // The color is set in both branches because the same item can be refreshed
                    // again; labelRed only affects the layout without a background.
                    if (labelRed)
                        labelCostNum.color = ColorUtils.red;
                    else
                        labelCostNum.color = Color.white;
                    spriteCostIcon.spriteName = mCommonCost.CostTypeIconSpriteName;
                    labelCostNum.text = mCommonCost.amount.ToString();
                }

            }
        }
    }
}
