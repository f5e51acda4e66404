namespace MELVITIA.Neton
{
    /// <summary>
    /// Key names of the Neton payloads and of the PlayerPrefs the login writes. Each value is the
    /// constant's own name: the server and the rest of the game read the same names as literals
    /// ("msg", "status", "error_type", "key_last_login_player_level_int" in UISplash...).
    /// </summary>
    public static class Mstring
    {
        // Common request fields.
        public const string platform = "platform";
        public const string device_id = "device_id";
        public const string client_ip = "client_ip";
        public const string lang = "lang";
        public const string version = "version";
        public const string device_token = "device_token";
        public const string platform_id = "platform_id";

        // SDK login fields.
        public const string user_id = "user_id";
        public const string token = "token";
        public const string ext_info = "ext_info";
        public const string channel_id = "channel_id";
        public const string channel_action = "channel_action";
        public const string region = "region";
        public const string cp_id = "cp_id";
        public const string app_id = "app_id";
        public const string op = "op";

        // Response fields.
        public const string msg = "msg";
        public const string data = "data";
        public const string status = "status";
        public const string error_type = "error_type";
        public const string sessionid = "sessionid";
        public const string notifyurl = "notifyurl";
        public const string cdkey_on_off = "cdkey_on_off";
        public const string android = "android";
        public const string info = "info";
        public const string newbie_guide = "newbie_guide";
        public const string lastbattle = "lastbattle";
        public const string config = "config";

        // PlayerPrefs keys.
        public const string key_last_login_player_uin_int = "key_last_login_player_uin_int";
        public const string key_last_login_player_level_int = "key_last_login_player_level_int";
    }
}
