namespace Telnenex.SailCraft.UICommon
{
    /// <summary>
    /// Hit-point filter of the ship change list; each value is the hit points it selects (five
    /// or more for FivePlus).
    /// </summary>
    public enum EnumBattleShipHp
    {
        None = 0,
        BattleShipHpTwo = 2,
        BattleShipHpThree = 3,
        BattleShipHpFour = 4,
        BattleShipHpFivePlus = 5
    }
}
