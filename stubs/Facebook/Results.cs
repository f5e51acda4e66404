// Stand-in for the Facebook SDK (Facebook.Unity): the result interfaces, one result class, and the dictionary helper
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Results built here carry only a fixed cancelled or error dictionary and the matching raw
    /// JSON text. Their Texture is always null, where the SDK gives the image that a Graph picture
    /// request returned.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public interface IAppInviteResult : IResult
    {
    }

    public interface IAccessTokenRefreshResult : IResult
    {
    }

    internal sealed class Result : IGraphResult, ILoginResult, IShareResult, IAppInviteResult, IAccessTokenRefreshResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public Texture2D Texture { get { return null; } }

        internal static Result Cancelled()
        {
            return new Result
            {
                ResultDictionary = new Dictionary<string, object> { { "cancelled", true } },
                RawResult = "{\"cancelled\":true}"
            };
        }

        internal static Result Failed(string error)
        {
            return new Result
            {
                Error = error,
                ResultDictionary = new Dictionary<string, object> { { "error", error } },
                RawResult = "{\"error\":\"" + error + "\"}"
            };
        }
    }

    public static class Utilities
    {
        /// <summary>Sets value to the entry under key when there is one of type T.</summary>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, ref T value)
        {
            object found;
            if (dictionary.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            return false;
        }
    }
}
