/*
 * Holds tag name strings as constants for comparisons elsewhere.
 */
namespace Telnenex.SailCraft.Common
{
    public class TagUtils
    {
        public const string TAG_SKILL_INDICATOR = "SkillIndicator";
        public const string TAG_UI_OVERFLOW_PREVIEW_3D = "UIOverflowPreview3D";
    }
}
