/*
 * Shows a chest prototype's icon and localized name in a scroll list entry; SetData stores the
 * prototype and redraws at once.
 */
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIScrollItem_Chest : MonoBehaviour
    {
        public UISprite spriteChest;
        public UILabel labelChestName;

        private ChestProtype mChestProtype;
        
        public void SetData(ChestProtype protype)
        {
            mChestProtype = protype;

            RefreshUI();
        }

        public void RefreshUI()
        {
            // A null prototype leaves the sprite and label untouched.
            if (mChestProtype == null)
            {
                return;
            }
            
            spriteChest.spriteName = mChestProtype.Icon;
            labelChestName.text = MyLocalization.GetString(mChestProtype.NameKey);
        }
    }
}
