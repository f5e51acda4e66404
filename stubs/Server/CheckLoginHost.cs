// Stand-in for the game's servers: the HTTP check-login (CGIClient) and its report posts.
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace GameServerStandIn
{
    /// <summary>
    /// Answers the check-login with {ReturnCode, ResData:{Params:{ClientInternetIP, ...}}}; ReturnCode comes from
    /// the settings: 0 go on, 1 account disabled, 2 new version (NewVersion, UpdateUrl), 3 maintenance
    /// (RemainingSeconds); any path ending in "checklogin", GET or POST. Report posts (paths with "/report")
    /// get {ReturnCode:0}.
    /// </summary>
    public class CheckLoginHost
    {
        private readonly ServerSettings mSettings;
        private readonly HttpHost mHost;

        public CheckLoginHost(ServerSettings settings)
        {
            mSettings = settings;
            mHost = new HttpHost("cgi", Handle);
        }

        public int Port { get { return mHost.Port; } }

        public void Start(int port)
        {
            mHost.Start(port);
        }

        public void Stop()
        {
            mHost.Stop();
        }

        private HttpResponse Handle(HttpRequest request)
        {
            string path = request.Path.TrimEnd('/').ToLowerInvariant();
            if (path.Contains("/report"))
            {
                return HttpResponse.Text(200, "{\"ReturnCode\":0}", "application/json");
            }
            if (!path.EndsWith("checklogin"))
            {
                return HttpResponse.Text(404, "not found", "text/plain");
            }

            int returnCode = mSettings.CheckLoginReturnCode;
            var parameters = new Hashtable();
            parameters["ClientInternetIP"] = request.RemoteAddress;
            if (returnCode == 2)
            {
                parameters["NewVersion"] = mSettings.NewVersion;
                parameters["UpdateUrl"] = mSettings.UpdateUrl;
            }
            else if (returnCode == 3)
            {
                parameters["RemainingSeconds"] = mSettings.RemainingSeconds;
            }
            var resData = new Hashtable();
            resData["Params"] = parameters;
            var answer = new Hashtable();
            answer["ReturnCode"] = returnCode;
            answer["ResData"] = resData;
            return HttpResponse.Text(200, UtilsJson.JsonEncode(answer), "application/json");
        }
    }
}
