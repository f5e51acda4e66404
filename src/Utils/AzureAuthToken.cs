/*
 * Obtains an access token from the Microsoft Cognitive Services token service by posting a
 * subscription key, and caches the result for five minutes. GetAccessTokenAsync is a coroutine
 * that answers from the cache when the token is fresh. Otherwise it sends the request with WWW,
 * stores "Bearer " plus the response text together with the current time, and passes that string
 * to the callback; on error it passes null. GetAccessToken makes the same cache check and
 * otherwise starts GetAccessTokenAsync through CoroutineUtil.StartMonoCoroutine and yields on the
 * result.
 */
using Telnenex.SailCraft.Common;
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Telnenex.SailCraft.Utils {
    public class AzureAuthToken {
        private static readonly Uri ServiceUrl = new Uri("https://api.cognitive.microsoft.com/sts/v1.0/issueToken");
        private static readonly TimeSpan TokenCacheDuration = new TimeSpan(0, 5, 0);
        private const string OcpApimSubscriptionKeyHeader = "Ocp-Apim-Subscription-Key";

        public string SubscriptionKey;
        private string _storedTokenValue = string.Empty;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first age check is far above five minutes and forces
        /// a request.
        /// </summary>
        private DateTime _storedTokenTime = DateTime.MinValue;


        public AzureAuthToken(string key) {
            if (string.IsNullOrEmpty(key)) {
                throw new ArgumentNullException("A subscription key is required");
            }

            SubscriptionKey = key;
            RequestStatusCode = HttpStatusCode.InternalServerError;
        }


        public HttpStatusCode RequestStatusCode { get; private set; }

        public IEnumerator GetAccessTokenAsync(Action<string> callBack) {
            if (string.IsNullOrEmpty(SubscriptionKey)) {
                if (callBack != null)
                    callBack(null);
                yield break;
            }

            if (DateTime.Now - _storedTokenTime < TokenCacheDuration) {
                if(callBack != null)
                    callBack(_storedTokenValue);
                yield break;
            }
            // A non-null body makes WWW send a POST rather than a GET.
            byte[] body = Encoding.UTF8.GetBytes(" ");
            var headers = new Dictionary<string, string>();
            headers.Add(OcpApimSubscriptionKeyHeader, SubscriptionKey);
            WWW www = new WWW(ServiceUrl.ToString(), body, headers);
            yield return www;

            // On failure the cached token and time stay unchanged; since the cache was already
            // stale, the next call sends a new request.
            if (www.isDone && www.error == null) {
                AppLogger.Debug("MS token response received");
                _storedTokenTime = DateTime.Now;
                // The stored string already includes the scheme prefix, so callers use it as is.
                _storedTokenValue = "Bearer " + www.text;
                if (callBack != null)
                    callBack(_storedTokenValue);
            }
            else {
                AppLogger.Debug("MS token response" + www.error);
                if (callBack != null)
                    callBack(null);
            }
        }

        public IEnumerator GetAccessToken(Action<string> callBack)
        {
            // A fresh cache answers without yielding, so the callback runs before this coroutine's
            // first step ends.
            if (DateTime.Now - _storedTokenTime < TokenCacheDuration) {
                if (callBack != null)
                    callBack(_storedTokenValue);
            }
            else {
                yield return CoroutineUtil.StartMonoCoroutine(GetAccessTokenAsync(callBack));
            }
        }
    } 

} 
