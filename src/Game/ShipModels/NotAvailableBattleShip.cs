/*
 * Holds the display data for one battleship the player cannot use yet. One of two loaders fills it
 * from a BattleShipProtype: LoadExchangeShipInfo adds an honour price, and LoadLockShipInfo adds a
 * localized unlock-condition text. Both copy the name, hp and ship code, and keep the prototype in
 * Protype, which GetShipNameWithColor reads later.
 */
using Telnenex.SailCraft.Structs;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Ships;

namespace Telnenex.SailCraft.Game.ShipModels
{
    public class NotAvailableBattleShip
    {//unlock exchange
        /// <summary>
        /// Takes the flag passed to whichever loader ran, which defaults to false for exchange
        /// entries and true for locked entries.
        /// </summary>
        public bool Lock { get; private set; } //锁
        public string BattleShipName { get; private set; } //名称
        public int BattleShipHp { get; private set; } //hp
        public int HonourFull { get; private set; } //荣誉值
        public string UnlockCondition { get; private set; } //解锁条件

        public string ShipCode
        {
            get;
            private set;
        }

        public BattleShipProtype Protype
        {
            get;
            private set;
        }

        public void LoadExchangeShipInfo(BattleShipProtype battleShipProtype, int honour, bool unlock = false)//可兑换
        {
            Protype = battleShipProtype;
            Lock = unlock;
            BattleShipName = MyLocalization.GetString(battleShipProtype.NameKey, true);
            BattleShipHp = battleShipProtype.Hp;
            HonourFull = honour;
            ShipCode = battleShipProtype.ShipCode;
        }

        public void LoadLockShipInfo(BattleShipProtype battleShipProtype, string unLockCondition, bool unlock = true)
        {
            Protype = battleShipProtype;
            Lock = unlock;
            BattleShipName = MyLocalization.GetString(battleShipProtype.NameKey, true);
            BattleShipHp = battleShipProtype.Hp;
            UnlockCondition = string.Format(MyLocalization.GetString("text_unlock_condition", true), unLockCondition);
            ShipCode = battleShipProtype.ShipCode;
        }

        /// <summary>
        /// Colours and outlines the label by the prototype's quality and returns the localized name
        /// without writing it to the label; Protype must already be set by a loader.
        /// </summary>
        public string GetShipNameWithColor(UILabel label)
        {
            label.color = ShipUtils.GetBattleShipTitleTextNormalColor(Protype.Quality);
            ShipUtils.SetBattleShipRarityTypeColorOutline8(label);
            
            return MyLocalization.GetString(Protype.NameKey, true);
        }
    }
}
