/*
 * Holds three shared opaque colors, each built by dividing 0–255 channel values by 255 so they fit
 * Unity's 0–1 Color range.
 */
using UnityEngine;
using Telnenex.SailCraft.Game.UI;

namespace Telnenex.SailCraft.Common
{
    public class ColorUtils
    {
        //色值的定义
        //红色：(205,32,60)
        //绿色：(42,181,94)
        //橙色：(255,171,80)
        public static Color red = new Color(205 / 255f, 32 / 255f, 60 / 255f, 1);
        public static Color green = new Color(42 / 255f, 181 / 255f, 94 / 255f, 1);
        public static Color orange = new Color(255 / 255f, 171 / 255f, 80 / 255f, 1);

    }
}
