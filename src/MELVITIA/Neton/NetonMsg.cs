/*
 * Wraps one Neton message as a transaction id plus a JSON payload string, with a decoded Hashtable
 * kept alongside it. Building from a table encodes it once and caches both forms.
 * GetPayloadHashtable decodes lazily and serves ToString and Timedout.
 */
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;
using System.Collections;

namespace MELVITIA.Neton
{
    public class NetonMsg
    {
        public string transaction { get; set; }
        public string payload { get; set; }

        private Hashtable mPayloadHashtable = null;
        private string mPreviousLoadPayloadString = null;

        public NetonMsg()
        {

        }

        public NetonMsg(Hashtable payloadHashtable)
        {
            payload = UtilsJson.JsonEncode(payloadHashtable);
            transaction = null;
            mPayloadHashtable = payloadHashtable;
            mPreviousLoadPayloadString = payload;
        }

        /// <summary>
        /// Decodes only when nothing is cached, or when a non-empty payload differs from
        /// mPreviousLoadPayloadString. A null or empty payload returns whatever is cached, possibly
        /// null.
        /// </summary>
        public Hashtable GetPayloadHashtable()
        {
            if (mPayloadHashtable == null || (!System.String.IsNullOrEmpty(payload) && !payload.Equals(mPreviousLoadPayloadString)))
            {
                mPayloadHashtable = UtilsJson.JsonDecode(payload) as Hashtable;
            }
            return mPayloadHashtable;
        }

        public override string ToString()
        {
            var hm = new Hashtable();
            hm.Add("transaction", transaction);
            hm.Add("payload", GetPayloadHashtable());
            string jsonFormat = new JsonFormatter(UtilsJson.JsonEncode(hm)).Format();
            return jsonFormat;
        }

        /// <summary>
        /// True only when the payload decodes, error_type is 75 and status is -1; otherwise false.
        /// </summary>
        public bool Timedout()
        {
            Hashtable payload = GetPayloadHashtable();
            if (payload != null)
            {
                int errorType = Telnenex.SailCraft.Utils.Utils.LoadInt(payload, Mstring.error_type);
                int msgStatus = Telnenex.SailCraft.Utils.Utils.LoadInt(payload, Mstring.status);
                return (errorType == 75 && msgStatus == -1);
            }

            return false;
        }
    }
}
