namespace Telnenex.SailCraft.Skill
{
    /// <summary>
    /// What a shot hit on a cell, as the server sends it (target_type); the tutorial's own
    /// results use 5 for a ship and 9 for open water.
    /// </summary>
    public enum EHitTargetType
    {
        eShip = 5,
        eSetInstallationObject = 6,
        eShield = 7,
        eWater = 9
    }
}
