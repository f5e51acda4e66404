/*
 * Holds the fields of a login response and fills them from a Hashtable in Parse; a null table
 * leaves every field as it was.
 */
using System.Collections;

namespace Telnenex.SailCraft.UQPayUtils
{
    public class LoginResult
    {
        public string userId;
        public string accessToken;
        public string region;
        public string extInfo;
        public string channelId;
        public string channelAction;

        public void Parse(Hashtable tb)
        {
            if (tb == null)
            {
                return;
            }
            userId = Utils.Utils.LoadString(tb, "userId");
            // The access token comes from the key "token", not "accessToken".
            accessToken = Utils.Utils.LoadString(tb, "token");
            region = Utils.Utils.LoadString(tb, "region");
            extInfo = Utils.Utils.LoadString(tb, "extInfo");
            channelId = Utils.Utils.LoadString(tb, "channelId");
            channelAction = Utils.Utils.LoadString(tb, "channelAction");
        }
    }
}
