// Stand-in for the game's servers: the few static tables the server needs (costs, upgrades), read from the shipped staticdata bundle.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Telnenex.SailCraft.Utils;

namespace GameServerStandIn
{
    /// <summary>
    /// Reads the JSON tables of the staticdata bundle (the stand-in's text format: "#asset NAME" lines each
    /// starting an asset) from the update host's folder. A missing bundle or table gives null.
    /// </summary>
    public class StaticData
    {
        private readonly Dictionary<string, string> mAssets = new Dictionary<string, string>();
        private readonly Dictionary<string, object> mDecoded = new Dictionary<string, object>();

        public StaticData(string bundleFolder)
        {
            foreach (string name in new[] { "staticdata.assetbundle", "staticdata" })
            {
                string file = Path.Combine(bundleFolder ?? string.Empty, name);
                if (File.Exists(file))
                {
                    Read(File.ReadAllText(file));
                    break;
                }
            }
        }

        private void Read(string text)
        {
            string name = null;
            var content = new System.Text.StringBuilder();
            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.StartsWith("#asset "))
                {
                    if (name != null)
                    {
                        mAssets[name] = content.ToString();
                    }
                    name = line.Substring(7).Trim();
                    content.Length = 0;
                }
                else if (name != null)
                {
                    content.Append(line).Append('\n');
                }
            }
            if (name != null)
            {
                mAssets[name] = content.ToString();
            }
        }

        public object Table(string name)
        {
            object value;
            if (!mDecoded.TryGetValue(name, out value))
            {
                string text;
                value = mAssets.TryGetValue(name, out text) ? UtilsJson.JsonDecode(text) : null;
                mDecoded[name] = value;
            }
            return value;
        }

        /// <summary>
        /// The row of a list table whose key field equals the value.
        /// </summary>
        public Hashtable Row(string table, string key, object value)
        {
            ArrayList rows = Table(table) as ArrayList;
            if (rows == null)
            {
                return null;
            }
            foreach (object row in rows)
            {
                Hashtable item = row as Hashtable;
                if (item != null && item[key] != null && System.Convert.ToString(item[key]) == System.Convert.ToString(value))
                {
                    return item;
                }
            }
            return null;
        }

        public Hashtable BattleShip(int protypeId)
        {
            return Row("BattleShipProtype", "id", protypeId);
        }

        /// <summary>
        /// BattleShipUpgrade[color] entry for a level (the client's GetBattleShipUpgradeProtype(quality, level)).
        /// </summary>
        public Hashtable BattleShipUpgrade(string color, int level)
        {
            Hashtable table = Table("BattleShipUpgrade") as Hashtable;
            ArrayList list = table == null ? null : table[color] as ArrayList;
            if (list == null)
            {
                return null;
            }
            foreach (Hashtable item in list)
            {
                if (PlayerState.ToInt(item["level"]) == level)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The first battleship prototype of a ship code at a level.
        /// </summary>
        public Hashtable BattleShipByCode(string shipCode, int level)
        {
            ArrayList rows = Table("BattleShipProtype") as ArrayList;
            if (rows == null)
            {
                return null;
            }
            foreach (Hashtable row in rows)
            {
                if ((row["ship_code"] as string) == shipCode && PlayerState.ToInt(row["level"]) == level)
                {
                    return row;
                }
            }
            return null;
        }
    }
}
