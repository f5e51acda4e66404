/*
 * Controls one lineup entry in the fleet title bar. SetData binds a BattleFormation and the
 * manager that owns the entries, and SetSelected swaps the background sprite. A click is passed to
 * the manager, which updates every entry's selection.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;

using DG.Tweening;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// 编队标题阵容列表“阵容”项
    /// </summary>
    public class UIFleetTitleLineupItemCtrl : MonoBehaviour
    {

        public  const string SELECTED_BACKGROUND_SPRITE_NAME = "bg_lineup_item_selected";
        public  const string UNSELECTED_BACKGROUND_SPRITE_NAME = "bg_lineup_item";

        public UISprite spriteBackground;

        private BattleFormation mBattleFormation;

        private UIFleetTitleLineupItemsMgr mItemsMgr;

        private bool mBeSelected;

        public BattleFormation BattleFormation
        {
            get { return mBattleFormation; }
        }

        public void SetData(BattleFormation battleFormation, UIFleetTitleLineupItemsMgr itemsMgr)
        {
            mBattleFormation = battleFormation;
            mItemsMgr = itemsMgr;
            
        }
    
        public void SetSelected(bool selected)
        {
            this.mBeSelected = selected;
            // Only the sprite name changes; nothing else in this class reads the stored flag.
            spriteBackground.spriteName = mBeSelected ? 
                SELECTED_BACKGROUND_SPRITE_NAME :UNSELECTED_BACKGROUND_SPRITE_NAME;
        }

        // Event Handler

        public void OnItemClick()
        {
            // Requires SetData to have supplied a manager. The manager marks this formation as
            // selected and informs UIFleet.
            mItemsMgr.OnItemSelected(mBattleFormation);
        }
    }

}
