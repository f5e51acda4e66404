/*
 * Holds one skill indicator row. Apart from the numeric id, every column, scale and moveable
 * included, is kept as the raw string from the table, with no parsing here.
 */
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [System.Serializable]
    public class SkillIndicatorProtype : Protype
    {
        public int id;
        public string name;
        public string main;
        public string sub;
        public string hit;
        public string scale;
        public string moveable;

        /// <summary>
        /// Copies each column into the public field of the same name.
        /// </summary>
        public override void Load(Hashtable tb)
        {
            id = Utils.Utils.LoadInt(tb, "id");
            name = Utils.Utils.LoadString(tb, "name");
            main = Utils.Utils.LoadString(tb, "main");
            sub = Utils.Utils.LoadString(tb, "sub");
            hit = Utils.Utils.LoadString(tb, "hit");
            scale = Utils.Utils.LoadString(tb, "scale");
            moveable = Utils.Utils.LoadString(tb, "moveable");
        }
    }
}
