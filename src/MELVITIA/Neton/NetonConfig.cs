/*
 * Holds the constants shared by the Neton networking code, the current session id, and a way to
 * build the gate server's HTTP address. The address and port are read again on every call from the
 * current server configuration of `LocalConfiguration.Instance`. No state is kept other than the
 * session id.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Telnenex.SailCraft.Utils;

namespace MELVITIA.Neton
{
    public class NetonConfig
    {

        public const float NETON_REQUEST_TIMEOUT = 10f;

        /// <summary>
        /// `NetonConnection` reports one of these when it drops; only `ClientInitiated` makes
        /// `Disconnect` abort a connect thread that is still running.
        /// </summary>
        public enum DisconnectReason
        {
            ClientInitiated, // intentional call to Disconnect
            ServerDisconnected, // Server disconnect
            NetworkError, // exception or error while receiving/sending
            Timeout, // receive or send time out
            ConnectFailed, // could not make a connection to the given uri or this connection is not an initial connection
        }

        public const byte Ver = 1;

        /// <summary>
        /// The request paths begin with a slash, while the response keys below are bare field
        /// names.
        /// </summary>
        public const string Neton_ClientRequest_RegisterAccout = "/register";
        public const string Neton_ClientRequest_BindSinaAccout = "/bind";
        public const string Neton_ClientRequest_LoginAccout = "/login";
        public const string Neton_ClientRequest_LogoutAccout = "/logout";
        public const string Neton_ClientResponse_Token = "token";
        public const string Neton_ClientResponse_SessionId = "session_id";

        public const string Neton_Client_LoginToken = "LGToken";

        public const string MsgRequestParamKey_SessionId = "sessionid";
        public const string MsgRequestParamKey_DeviceId = "device_id";
        public const string MsgRequestParamKey_ClientIP = "client_ip";
        public const string MsgRequestParamKey_DeviceToken = "device_token";

        public const string MsgRequestParamKey_UIN = "uin";
        public const string MsgRequestParamKey_Platform = "platform";
        public const string MsgRequestParamKey_Platform_ID = "platform_id";
        public const string MsgRequestParamKey_GameCenter = "gamecenter"; //GameCenter, FaceBook....
        public const string MsgRequestParamKey_Language = "lang";
        public const string MsgRequestParamKey_Country = "country";
        public const string MsgRequestParamKey_UQ_UserId = "uq_user_id";
        /// <summary>
        /// The three constants that follow are the possible values for this key.
        /// </summary>
        public const string MsgRequestParamKey_Core_Source = "core_src"; //合成物品的来源。
        public const string MsgRequestParamKey_Core_Source_Gem = "gem";
        public const string MsgRequestParamKey_Core_Source_Gold = "gold";
        public const string MsgRequestParamKey_Core_Source_Mineral = "mineral";
        public const string MsgRequestParamKey_AppVersion = "version"; //App版本


        /// <summary>
        /// Static, so it is shared by every caller; it stays null until `SaveSessionId` runs, and
        /// it is not locked.
        /// </summary>
        private static string mCurrentSessionId;
        public static string CurrentSessionId { get { return mCurrentSessionId; } }

        /// <summary>
        /// Overwrites any earlier id without a check, so the last call wins, and a null is stored
        /// as given.
        /// </summary>
        public static void SaveSessionId(string sessionId)
        {
            mCurrentSessionId = sessionId;
        }

        public static string GetHttpLoginServerUri()
        {
            UriBuilder ub = new UriBuilder("http",
                GetCurrentConnectedGateServerAddress(), GetCurrentConnectedGateServerPort());
            return ub.Uri.ToString();
        }

        public static string GetCurrentConnectedGateServerAddress()
        {
            return LocalConfiguration.Instance.CurrentServerConfig.gateWayIP;
        }

        public static int GetCurrentConnectedGateServerPort()
        {
            return LocalConfiguration.Instance.CurrentServerConfig.gateWayPort;
        }
    }

}
