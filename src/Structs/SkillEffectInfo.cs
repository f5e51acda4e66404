/*
 * Describes the visual and sound effects of a skill. SkillEffectInfo.Parse reads a hashtable whose
 * effect slots are comma-separated strings; each visual slot goes to SkillFXInfo.Parse, which
 * needs eight fields, and each sound slot to SkillSFXInfo.Parse, which needs three. A slot that is
 * missing, empty or too short becomes null instead of failing. ToHashtable and ToString write the
 * same keys and the same field order back, turning null slots into empty strings, so parsing the
 * output gives an equal object again.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;


namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// Effect slots come in visual and sound pairs, except buffFX and fieldFX, which have no sound
    /// slot.
    /// </summary>
    public class SkillEffectInfo 
    {
        public int skillId;
        public string skillName;
        public SkillFXInfo releaseFX;
        public SkillSFXInfo releaseSFX;
        public SkillFXInfo hitFX;
        public SkillSFXInfo hitSFX;
        public SkillFXInfo missFX;
        public SkillSFXInfo missSFX;
        public SkillFXInfo triggerFX;
        public SkillSFXInfo triggerSFX;
        public SkillFXInfo beDefensiveFX;
        public SkillSFXInfo beDefensiveSFX;
        public SkillFXInfo beCounteredFX;
        public SkillSFXInfo beCounteredSFX;
        public SkillFXInfo penetrateFX;
        public SkillSFXInfo penetrateSFX;
        public SkillFXInfo markFX;
        public SkillSFXInfo markSFX;
        public SkillFXInfo buffFX;
        public SkillFXInfo fieldFX;

        /// <summary>
        /// Only a null table returns null; a table without some keys still gives an object, with
        /// those slots left null.
        /// </summary>
        public static SkillEffectInfo Parse(Hashtable hashtable)
        {
            if (hashtable == null) return null;

            // Each key read here must match the key written in ToHashtable, or a round trip loses
            // that slot.
            SkillEffectInfo info = new SkillEffectInfo
            {
                skillId = Utils.Utils.LoadInt(hashtable, "skill_id"),
                skillName = Utils.Utils.LoadString(hashtable, "skill_name"),
                releaseFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "release_fx")),
                releaseSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "release_sfx")),
                hitFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "hit_fx")),
                hitSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "hit_sfx")),
                missFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "miss_fx")),
                missSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "miss_sfx")),
                triggerFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "trigger_fx")),
                triggerSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "trigger_sfx")),
                beDefensiveFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "be_defensive_fx")),
                beDefensiveSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "be_defensive_sfx")),
                beCounteredFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "be_countered_fx")),
                beCounteredSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "be_countered_sfx")),
                penetrateFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "penetrate_fx")),
                penetrateSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "penetrate_sfx")),
                markFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "mark_fx")),
                markSFX = SkillSFXInfo.Parse(Utils.Utils.LoadString(hashtable, "mark_sfx")),
                buffFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "buff_fx")),
                fieldFX = SkillFXInfo.Parse(Utils.Utils.LoadString(hashtable, "field_fx")),
            };
            return info;
        }


        /// <summary>
        /// Serializes through UtilsJson, so the text holds the same keys and string values as
        /// ToHashtable.
        /// </summary>
        public override string ToString()
        {
            return UtilsJson.JsonEncode(ToHashtable());
        }

        /// <summary>
        /// Builds a new table on each call, so Add cannot meet a duplicate key. A null slot is
        /// written as an empty string, which the Parse methods turn back into null.
        /// </summary>
        public Hashtable ToHashtable()
        {
            Hashtable hashtable = new Hashtable();
            hashtable.Add("skill_id", skillId);
            hashtable.Add("skill_name", skillName);
            hashtable.Add("release_fx", releaseFX == null ? string.Empty : releaseFX.ToString());
            hashtable.Add("release_sfx", releaseSFX == null ? string.Empty : releaseSFX.ToString());
            hashtable.Add("hit_fx", hitFX == null ? string.Empty : hitFX.ToString());
            hashtable.Add("hit_sfx", hitSFX == null ? string.Empty : hitSFX.ToString());
            hashtable.Add("miss_fx", missFX == null ? string.Empty : missFX.ToString());
            hashtable.Add("miss_sfx", missSFX == null ? string.Empty : missSFX.ToString());
            hashtable.Add("trigger_fx", triggerFX == null ? string.Empty : triggerFX.ToString());
            hashtable.Add("trigger_sfx", triggerSFX == null ? string.Empty : triggerSFX.ToString());
            hashtable.Add("be_defensive_fx", beDefensiveFX == null ? string.Empty : beDefensiveFX.ToString());
            hashtable.Add("be_defensive_sfx", beDefensiveSFX == null ? string.Empty : beDefensiveSFX.ToString());
            hashtable.Add("be_countered_fx", beCounteredFX == null ? string.Empty : beCounteredFX.ToString());
            hashtable.Add("be_countered_sfx", beCounteredSFX == null ? string.Empty : beCounteredSFX.ToString());
            hashtable.Add("penetrate_fx", penetrateFX == null ? string.Empty : penetrateFX.ToString());
            hashtable.Add("penetrate_sfx", penetrateSFX == null ? string.Empty : penetrateSFX.ToString());
            hashtable.Add("mark_fx", markFX == null ? string.Empty : markFX.ToString());
            hashtable.Add("mark_sfx", markSFX == null ? string.Empty : markSFX.ToString());
            hashtable.Add("buff_fx", buffFX == null ? string.Empty : buffFX.ToString());
            hashtable.Add("field_fx", fieldFX == null ? string.Empty : fieldFX.ToString());
            return hashtable;
        }
    }

    /// <summary>
    /// One visual effect, parsed from and written to a string of eight comma-separated fields in
    /// the order prefab, delay, duration, key frame progress, cast target, play mode, lifetime and
    /// hint key.
    /// </summary>
    public class SkillFXInfo
    {
        public string fxPrefabName;
        public float delay;
        public float duration;
        /// <summary>
        /// Parse overwrites this default and the lifetime default of 6, so they hold only for
        /// instances created directly with new.
        /// </summary>
        public float keyFrameProgress = 0;
        public SkillFXCastTarget castTarget;
        public SkillFXPlayMode playMode;
        public string hintTextKey;
        public float lifetime = 6f;

        /// <summary>
        /// Returns null for null or empty text, for fewer than eight fields, or for an empty prefab
        /// name; fields after the eighth are ignored. For example
        /// "fx_hit,0,1.5,0.5,ship_head,loop,3," gives CastTarget ShipHead, PlayMode Loop, lifetime
        /// 3 and an empty hint key. float.Parse follows the current culture and throws
        /// FormatException on a number it cannot read.
        /// </summary>
        public static SkillFXInfo Parse(string segment)
        {
            if (string.IsNullOrEmpty(segment)) return null;

            string[] infos = segment.Split(',');
            if (infos == null || infos.Length < 8) return null;

            SkillFXInfo skillFXInfo = new SkillFXInfo();
            skillFXInfo.fxPrefabName = infos[0];
            if (string.IsNullOrEmpty(skillFXInfo.fxPrefabName)) return null;
            skillFXInfo.delay = float.Parse(infos[1]);
            skillFXInfo.duration = float.Parse(infos[2]);
            skillFXInfo.keyFrameProgress = float.Parse(infos[3]);
            skillFXInfo.castTarget = ParseCastTarget(infos[4]);
            skillFXInfo.playMode = ParsePlayMode(infos[5]);
            skillFXInfo.lifetime = float.Parse(infos[6]);
            skillFXInfo.hintTextKey = infos[7];

            return skillFXInfo;
        }

        /// <summary>
        /// Any name not listed, including an empty one, becomes HitPoint, the same default
        /// CastTargetToString writes.
        /// </summary>
        private static SkillFXCastTarget ParseCastTarget(string castTarget)
        {
            switch (castTarget)
            {
                case "center_sight":
                    return SkillFXCastTarget.CenterSight;
                case "hit_point":
                    return SkillFXCastTarget.HitPoint;
                case "ship_head":
                    return SkillFXCastTarget.ShipHead;
                case "cell_edge_forward":
                    return SkillFXCastTarget.CellEdgeForward;
                case "cell_field":
                    return SkillFXCastTarget.CellField;
                default:
                    return SkillFXCastTarget.HitPoint;
            }
        }

        private static string CastTargetToString(SkillFXCastTarget castTarget)
        {
            switch (castTarget)
            {
                case SkillFXCastTarget.CenterSight:
                    return "center_sight";
                case SkillFXCastTarget.HitPoint:
                    return "hit_point";
                case SkillFXCastTarget.ShipHead:
                    return "ship_head";
                case SkillFXCastTarget.CellEdgeForward:
                    return "cell_edge_forward";
                case SkillFXCastTarget.CellField:
                    return "cell_field";
                default:
                    return "hit_point";
            }
        }

        /// <summary>
        /// Anything except "loop" becomes Once.
        /// </summary>
        private static SkillFXPlayMode ParsePlayMode(string playMode)
        {
            switch (playMode)
            {
                case "once":
                    return SkillFXPlayMode.Once;
                case "loop":
                    return SkillFXPlayMode.Loop;
                default:
                    return SkillFXPlayMode.Once;
            }
        }

        private static string PlayModeToString(SkillFXPlayMode playMode)
        {
            switch (playMode)
            {
                case SkillFXPlayMode.Once:
                    return "once";
                case SkillFXPlayMode.Loop:
                    return "loop";
                default:
                    return "once";
            }
        }

        /// <summary>
        /// Returns an empty string when there is no prefab name, the same case Parse rejects. The
        /// numbers are formatted in the current culture just as Parse reads them, and a prefab name
        /// or hint key that contains a comma would shift the fields on the next parse.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(fxPrefabName)) return string.Empty;

            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", new object[]
            {
                fxPrefabName,
                delay,
                duration,
                keyFrameProgress,
                CastTargetToString(castTarget),
                PlayModeToString(playMode),
                lifetime,
                hintTextKey,
            });
        }
    }
}
