/*
 * Fills one row of the gained battle ship list from a BattleShipCountPair. It shows the localized
 * name coloured by quality, the count as "x" followed by the number, and the ship icon.
 */
using UnityEngine;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Ships;

namespace Telnenex.SailCraft.Game.UI
{
    public class UIGainBattleShipItemCtrl : MonoBehaviour
    {
        public UILabel labelBattleShipName;
        public UISprite spriteBattleShipIcon;
        public UILabel labelBattleShipCardsCount;

        private BattleShipCountPair mBattleShipCountPair;


        public void SetData(BattleShipCountPair battleShipCountPair)
        {
            mBattleShipCountPair = battleShipCountPair;

            labelBattleShipName.text = MyLocalization.GetString(mBattleShipCountPair.BattleShipProtype.NameKey);
            labelBattleShipName.color = ShipUtils.GetBattleShipTitleTextNormalColor(mBattleShipCountPair.BattleShipProtype.Quality);
            // A count of 3 displays as "x3".
            labelBattleShipCardsCount.text = string.Format("x{0}", mBattleShipCountPair.Count);
            // The atlas is set before the sprite name so that the Appearance name is looked up in
            // the ship icon atlas.
            spriteBattleShipIcon.atlas = ShipUtils.ShipIconAtlas;
            spriteBattleShipIcon.spriteName = mBattleShipCountPair.BattleShipProtype.Appearance;
        }
    }
}
