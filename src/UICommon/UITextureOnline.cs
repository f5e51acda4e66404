/*
 * Shows a remote image in an NGUI UITexture, falling back to defaultTexture while loading, on
 * failure and when disabled. SetTexture resets the display and records the requested type and url.
 * It then serves the image from a static cache or starts a fetch: a WWW coroutine for Url, or a
 * portrait request for Facebook. Both fetch paths end in OnRequestTextureCallback, which caches
 * any texture it gets. The callback applies the texture only if it answers the latest request, so
 * late replies to older requests are ignored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Bridge;

namespace Telnenex.SailCraft.UICommon
{
    public class UITextureOnline : MonoBehaviour
    {
        public enum TextureType
        {
            None,

            Url,
            Facebook
        }

        public UITexture displayControl;
        public Texture2D defaultTexture;

        private string mUrl;

        /// <summary>
        /// Static, so every instance shares it, and keyed by the url string alone whatever the
        /// TextureType.
        /// </summary>
        public static Dictionary<string, Texture2D> mCacheTexture = new Dictionary<string, Texture2D>();

        public TextureType Type { get; set; }

        public Texture Texture
        {
            get { return displayControl.mainTexture; }
            set { displayControl.mainTexture = value; }
        }
        void Awake()
        {
            if (displayControl == null)
            {
                displayControl = GetComponent<UITexture>();
            }

            // Only resets to defaultTexture, since SetTexture returns straight after Reset for
            // None.
            SetTexture(TextureType.None, string.Empty);
        }

        void OnDisable()
        {
            Reset();
        }

        private IEnumerator LoadTexture(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                WWW www = new WWW(url);
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    OnRequestTextureCallback(TextureType.Url, url, www.texture);
                }
                else
                {
                    // The callback is not called here, so the defaultTexture set by Reset stays on
                    // screen.
                    LoggerSingleton<AppLogger>.Warn("Load texture failed : {0}", www.error);
                }
            }
            else
            {
                Reset();
            }
        }

        public void Reset()
        {
            Type = TextureType.None;

            if (displayControl != null)
            {
                displayControl.mainTexture = defaultTexture;
            }
        }

        public void SetTexture(TextureType type, string url)
        {
            // Clears the old image first, so defaultTexture shows while a new fetch is pending.
            Reset();

            if (type == TextureType.None)
                return;

            mUrl = url;
            Type = type;

            // The mUrl null check keeps ContainsKey from throwing on a null key; a null url of
            // type Url then reaches LoadTexture, which resets.
            if (type != TextureType.None && mUrl != null && mCacheTexture.ContainsKey(mUrl) && mCacheTexture[mUrl] != null)
            {
                Texture = mCacheTexture[mUrl];
                return;
            }

            switch (type)
            {
                case TextureType.Url:
                    StartCoroutine(LoadTexture(url));
                    break;

                case TextureType.Facebook:
                    FacebookUtils.Instance.GetProtrait(url, OnRequestTextureCallback);
                    break;

                default:
                    break;
            }
        }

        private void OnRequestTextureCallback(TextureType type, string url, Texture2D texture)
        {
            if (texture != null)
            {
                mCacheTexture[url] = texture;
            }

            // Example: SetTexture(Url, "a") then SetTexture(Url, "b"); when "a" arrives it is
            // cached but not shown, because mUrl is now "b".
            if (type == Type && url.Equals(mUrl))
            {
                if (texture != null)
                {
                    Texture = texture;
                }
                else
                {
                    // Reached when a fetch reports a null texture for the current request.
                    Texture = defaultTexture;
                }
            }
            else
            {
                //donnothing
            }
        }

    }
}
