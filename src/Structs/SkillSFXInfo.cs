/*
 * One sound effect stored as "name,delay,duration"; Parse and ToString use the same format, so
 * each reads what the other writes.
 */
using Telnenex.SailCraft.Utils;


namespace Telnenex.SailCraft.Structs
{
    public class SkillSFXInfo
    {
        public string sfxName;
        public float delay;
        public float duration;

        /// <summary>
        /// Returns null for empty text, fewer than three fields or an empty name, and ignores any
        /// extra fields; "shot,0.2,1" gives delay 0.2 and duration 1. A non-numeric delay or
        /// duration throws FormatException.
        /// </summary>
        public static SkillSFXInfo Parse(string segment)
        {
            if (string.IsNullOrEmpty(segment)) return null;

            string[] infos = segment.Split(',');
            if (infos == null || infos.Length < 3) return null;

            SkillSFXInfo skillSFXInfo = new SkillSFXInfo();
            skillSFXInfo.sfxName = infos[0];
            if (string.IsNullOrEmpty(skillSFXInfo.sfxName)) return null;
            skillSFXInfo.delay = float.Parse(infos[1]);
            skillSFXInfo.duration = float.Parse(infos[2]);

            return skillSFXInfo;
        }

        /// <summary>
        /// An empty name gives an empty string, the value Parse turns back into null.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(sfxName)) return string.Empty;

            return string.Format("{0},{1},{2}", sfxName, delay, duration);
        }
    }
}
