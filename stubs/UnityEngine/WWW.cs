// Stand-in for the Unity engine: WWW and WWWForm (real HTTP through the UnityWebRequest stand-in)
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>Starts at once (GET, or POST with a form or body); isDone turns true in a later frame.</summary>
    public class WWW
    {
        readonly UnityWebRequest mRequest;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.Body, new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            mRequest = UnityWebRequest.Get(url);
            if (postData != null) { mRequest.mMethod = System.Net.Http.HttpMethod.Post; mRequest.mBody = postData; }
            mRequest.mHeaders = headers;
            mRequest.Send();
        }

        public bool isDone { get { return mRequest.isDone; } }
        public byte[] bytes { get { return mRequest.downloadHandler.data; } }
        public string text { get { return mRequest.downloadHandler.text; } }
        /// <summary>Null on success; the transport error, or the HTTP status line for a status of 400 and above.</summary>
        public string error
        {
            get
            {
                if (!isDone) return null;
                return mRequest.isError ? mRequest.error : mRequest.responseCode >= 400 ? mRequest.mStatusText : null;
            }
        }
        /// <summary>A blank texture: images are not decoded.</summary>
        public Texture2D texture { get { return new Texture2D(2, 2, TextureFormat.ARGB32, false); } }
        public ThreadPriority threadPriority { get; set; }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }

    public class WWWForm
    {
        readonly StringBuilder mBody = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (mBody.Length > 0) mBody.Append('&');
            mBody.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
        }

        internal byte[] Body { get { return Encoding.UTF8.GetBytes(mBody.ToString()); } }
    }
}
