/*
 * Chooses whether a skill effect plays a single time or repeats.
 */
namespace Telnenex.SailCraft.Structs
{
    public enum SkillFXPlayMode
    {
        Once,
        Loop
    }
}
