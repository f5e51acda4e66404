namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// Where a skill effect is placed, from the effect's cast target name.
    /// </summary>
    public enum SkillFXCastTarget
    {
        HitPoint,
        CenterSight,
        ShipHead,
        CellEdgeForward,
        CellField,
        ChessboardCenter
    }
}
