// Stand-in for the game's servers: the settings (ports, check-login answer, folders) read from server_settings.json.
using System;
using System.Collections;
using System.IO;
using Telnenex.SailCraft.Utils;

namespace GameServerStandIn
{
    public class ServerSettings
    {
        public int CgiPort = 18080;
        public int UpdatePort = 18081;
        public int GatewayPort = 18082;
        /// <summary> 0 go on, 1 account disabled, 2 new version, 3 maintenance. </summary>
        public int CheckLoginReturnCode;
        public string NewVersion = string.Empty;
        public string UpdateUrl = string.Empty;
        public int RemainingSeconds;
        /// <summary> Folder served by the update host. </summary>
        public string AssetsFolder;
        /// <summary> The player's state file. </summary>
        public string PlayerStateFile;

        /// <summary>
        /// Reads the settings file; relative folders in it are taken from the file's own folder.
        /// </summary>
        public static ServerSettings Load(string path)
        {
            var settings = new ServerSettings();
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Hashtable table = UtilsJson.JsonDecode(File.ReadAllText(path)) as Hashtable;
            if (table == null)
            {
                throw new InvalidDataException("Not a JSON object: " + path);
            }
            settings.CgiPort = Int(table, "cgi_port", settings.CgiPort);
            settings.UpdatePort = Int(table, "update_port", settings.UpdatePort);
            settings.GatewayPort = Int(table, "gateway_port", settings.GatewayPort);
            settings.CheckLoginReturnCode = Int(table, "check_login_return_code", 0);
            settings.NewVersion = Str(table, "new_version", settings.NewVersion);
            settings.UpdateUrl = Str(table, "update_url", settings.UpdateUrl);
            settings.RemainingSeconds = Int(table, "remaining_seconds", 0);
            settings.AssetsFolder = Path.GetFullPath(Path.Combine(dir, Str(table, "assets_folder", "../../Assets/StreamingAssets/AssetBundles")));
            settings.PlayerStateFile = Path.GetFullPath(Path.Combine(dir, Str(table, "player_state", "player_state.json")));
            return settings;
        }

        private static int Int(Hashtable table, string key, int fallback)
        {
            return table.ContainsKey(key) && table[key] != null ? Convert.ToInt32(table[key]) : fallback;
        }

        private static string Str(Hashtable table, string key, string fallback)
        {
            return table.ContainsKey(key) && table[key] != null ? Convert.ToString(table[key]) : fallback;
        }
    }
}
