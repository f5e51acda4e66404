using System;
using System.Collections;
using MELVITIA.Neton;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Common;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.CGI
{
    /// <summary>
    /// HTTP client of the CGI server (LocalConfiguration's cgi_host/cgi_port of the current server
    /// settings): the login check before the game server connection, and the analytics reports.
    /// Every request is a POST of an url-encoded form carrying device_id, platform and version,
    /// run as a coroutine through CoroutineUtil.
    /// </summary>
    public class CGIClient
    {
        public const string PATH_CHECK_LOGIN = "/checklogin";
        public const string PATH_TUITION_REPORT = "/report/tuition";
        public const string PATH_CDN_REPORT = "/report/cdn";

        /// <summary>
        /// Seconds CheckLogin waits for the answer before it calls onTimeout.
        /// </summary>
        private const float CHECK_LOGIN_TIMEOUT = 10f;

        private static CGIClient mInstance;

        public static CGIClient Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new CGIClient();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Asks the CGI server whether this device may log in. The answer, a JSON object, goes to
        /// onResponse as a Hashtable (null when it is not a JSON object); no answer within 10 s
        /// calls onTimeout; a transport or HTTP error calls onFailed with its text.
        /// </summary>
        public void CheckLogin(Action<Hashtable> onResponse, Action onTimeout, Action<string> onFailed)
        {
            string url = GetUrl(PATH_CHECK_LOGIN);
            if (url == null)
            {
                if (onFailed != null)
                {
                    onFailed("No CGI server configured.");
                }
                return;
            }

            CoroutineUtil.StartMonoCoroutine(DoCheckLogin(url, CreateCommonForm(), onResponse, onTimeout, onFailed));
        }

        /// <summary>
        /// Reports a tutorial step reached (field step_id). Fire and forget.
        /// </summary>
        public void PostTuitionStepReport(int stepId)
        {
            WWWForm form = CreateCommonForm();
            form.AddField("step_id", stepId.ToString());
            Post(PATH_TUITION_REPORT, form);
        }

        /// <summary>
        /// Reports one asset bundle download: its name, the time it took in milliseconds, its
        /// index in the download list and the number of tries. Fire and forget.
        /// </summary>
        public void PostCDNResourceDownloadReport(string assetBundleName, long downloadCostTimeInMilliseconds, int assetBundleIndex, int downloadTimes)
        {
            WWWForm form = CreateCommonForm();
            form.AddField("name", assetBundleName);
            form.AddField("cost_ms", downloadCostTimeInMilliseconds.ToString());
            form.AddField("index", assetBundleIndex.ToString());
            form.AddField("tries", downloadTimes.ToString());
            Post(PATH_CDN_REPORT, form);
        }

        /// <summary>
        /// http://{cgi_host}:{cgi_port}{path}, or null without server settings.
        /// </summary>
        private string GetUrl(string path)
        {
            LocalConfiguration.ServerConfig serverConfig = LocalConfiguration.Instance.CurrentServerConfig;
            if (serverConfig == null || string.IsNullOrEmpty(serverConfig.cgiHost))
            {
                LoggerSingleton<AppLogger>.Error("[CGIClient] No cgi_host in the current server settings.");
                return null;
            }
            return string.Format("http://{0}:{1}{2}", serverConfig.cgiHost, serverConfig.cgiPort, path);
        }

        private WWWForm CreateCommonForm()
        {
            WWWForm form = new WWWForm();
            form.AddField("device_id", NetonUtils.GetDeviceId());
            form.AddField("platform", AssetConfig.Platform);
            form.AddField("version", BundleVersionChecker.BundleVersion);
            return form;
        }

        private IEnumerator DoCheckLogin(string url, WWWForm form, Action<Hashtable> onResponse, Action onTimeout, Action<string> onFailed)
        {
            LoggerSingleton<AppLogger>.Info("[CGIClient] CheckLogin {0}", url);
            WWW www = new WWW(url, form);
            float deadline = Time.realtimeSinceStartup + CHECK_LOGIN_TIMEOUT;
            while (!www.isDone)
            {
                if (Time.realtimeSinceStartup >= deadline)
                {
                    LoggerSingleton<AppLogger>.Warn("[CGIClient] CheckLogin timed out after {0} s.", CHECK_LOGIN_TIMEOUT);
                    if (onTimeout != null)
                    {
                        onTimeout();
                    }
                    yield break;
                }
                yield return null;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                LoggerSingleton<AppLogger>.Warn("[CGIClient] CheckLogin failed: {0}", www.error);
                if (onFailed != null)
                {
                    onFailed(www.error);
                }
                yield break;
            }

            LoggerSingleton<AppLogger>.Debug("[CGIClient] CheckLogin response: {0}", www.text);
            if (onResponse != null)
            {
                onResponse(UtilsJson.JsonDecode(www.text) as Hashtable);
            }
        }

        private void Post(string path, WWWForm form)
        {
            string url = GetUrl(path);
            if (url != null)
            {
                CoroutineUtil.StartMonoCoroutine(DoPost(url, form));
            }
        }

        private IEnumerator DoPost(string url, WWWForm form)
        {
            WWW www = new WWW(url, form);
            while (!www.isDone)
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                LoggerSingleton<AppLogger>.Warn("[CGIClient] Report to {0} failed: {1}", url, www.error);
            }
        }
    }
}
