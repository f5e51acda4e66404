// Stand-in for the game's servers: the one player's state, loaded from player_state.json and kept in memory.
using System;
using System.Collections;
using System.IO;
using Telnenex.SailCraft.Utils;

namespace GameServerStandIn
{
    /// <summary>
    /// The state is the JSON tree of player_state.json, its parts already in the shapes the client reads
    /// ("info", "ships", "lineup_info", "guild", ...). Handlers read and change it under the lock (the object
    /// itself); changes live as long as the server runs, the file is not written back.
    /// </summary>
    public class PlayerState
    {
        public Hashtable Root { get; private set; }

        public PlayerState(Hashtable root)
        {
            Root = root;
        }

        public static PlayerState Load(string file)
        {
            Hashtable root = UtilsJson.JsonDecode(File.ReadAllText(file)) as Hashtable;
            if (root == null)
            {
                throw new InvalidDataException("Not a JSON object: " + file);
            }
            return new PlayerState(root);
        }

        public Hashtable Info { get { return Table(Root, "info"); } }
        public Hashtable Ships { get { return Table(Root, "ships"); } }
        public ArrayList BattleShips { get { return List(Ships, "ship_battle"); } }
        public Hashtable LineupInfo { get { return Table(Root, "lineup_info"); } }
        public int Uin { get { return ToInt(Info["uin"]); } }

        /// <summary>
        /// A new id for things the server creates (ships, mails, orders, chat lines).
        /// </summary>
        public int NextId()
        {
            int id = ToInt(Root["next_id"]);
            if (id <= 0)
            {
                id = 100000;
            }
            Root["next_id"] = id + 1;
            return id;
        }

        public int Get(string infoKey)
        {
            return ToInt(Info[infoKey]);
        }

        public void Add(string infoKey, int amount)
        {
            Info[infoKey] = Get(infoKey) + amount;
        }

        /// <summary>
        /// Takes gold, gem, mineral or honor if the player holds that much; false (nothing taken) otherwise.
        /// </summary>
        public bool Pay(string infoKey, int amount)
        {
            if (amount < 0 || Get(infoKey) < amount)
            {
                return false;
            }
            Add(infoKey, -amount);
            return true;
        }

        /// <summary>
        /// The user_info_changed node the client applies with PlayerModel.LoadUserInfoChanged.
        /// </summary>
        public Hashtable UserInfoChanged()
        {
            var changed = new Hashtable();
            foreach (string key in new[] { "user_name", "change_name_price", "level", "exp", "gold", "mineral", "gem", "medal", "honor", "friends_win", "win", "lose", "maxmedal", "current_league_level", "totalhonor", "collect_ship_number" })
            {
                if (Info.ContainsKey(key))
                {
                    changed[key] = Info[key];
                }
            }
            changed["current_league_level"] = ToInt(Table(Root, "leagueinfo")["current_league_level"]);
            changed["collect_ship_number"] = BattleShips.Count;
            return changed;
        }

        public Hashtable FindById(ArrayList list, string key, object id)
        {
            if (list == null)
            {
                return null;
            }
            foreach (object item in list)
            {
                Hashtable table = item as Hashtable;
                if (table != null && table[key] != null && Convert.ToString(table[key]) == Convert.ToString(id))
                {
                    return table;
                }
            }
            return null;
        }

        public static int ToInt(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value is string)
            {
                int parsed;
                return int.TryParse((string)value, out parsed) ? parsed : 0;
            }
            return Convert.ToInt32(value);
        }

        public static long ToLong(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value is string)
            {
                long parsed;
                return long.TryParse((string)value, out parsed) ? parsed : 0;
            }
            return Convert.ToInt64(value);
        }

        /// <summary>
        /// The table under key, created empty when missing.
        /// </summary>
        public static Hashtable Table(Hashtable parent, string key)
        {
            Hashtable table = parent[key] as Hashtable;
            if (table == null)
            {
                table = new Hashtable();
                parent[key] = table;
            }
            return table;
        }

        /// <summary>
        /// The list under key, created empty when missing.
        /// </summary>
        public static ArrayList List(Hashtable parent, string key)
        {
            ArrayList list = parent[key] as ArrayList;
            if (list == null)
            {
                list = new ArrayList();
                parent[key] = list;
            }
            return list;
        }

        /// <summary>
        /// A deep copy (through JSON), so that answers don't share tables with the state.
        /// </summary>
        public static object Copy(object value)
        {
            if (value == null)
            {
                return null;
            }
            Hashtable wrapper = new Hashtable();
            wrapper["v"] = value;
            return ((Hashtable)UtilsJson.JsonDecode(UtilsJson.JsonEncode(wrapper)))["v"];
        }

        public static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
