using System.Collections.Generic;

namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// How to ask a web service for the player's IP address: the config's "ip_query" url, HTTP
    /// method and request parameters.
    /// </summary>
    public class QueryIpMethod
    {
        public string url;
        public string method;
        public Dictionary<string, object> parameters = new Dictionary<string, object>();

        public QueryIpMethod()
        {
        }
    }
}
