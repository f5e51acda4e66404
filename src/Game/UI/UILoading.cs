using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Common;
using UnityEngine;

namespace Telnenex.SailCraft.Game.UI
{
    /// <summary>
    /// The loading overlay. Each caller holds it up under a key of its own; it shows (its GameObject
    /// is active) while any key is held and past that key's delay, and a key with a timeout is let
    /// go by itself when the timeout runs out.
    /// </summary>
    public class UILoading : MonoBehaviour
    {
        /// <summary>
        /// Seconds a key is held when the caller gives no timeout.
        /// </summary>
        public const float DEFAULT_TIMEOUT = 10f;

        private class LoadingKey
        {
            public float showAt;
            /// <summary>
            /// Negative for a key held until Hide or ForceHide.
            /// </summary>
            public float expireAt;
        }

        private static UILoading mInstance;

        /// <summary>
        /// Created on first use on a GameObject of its own that survives scene loads, hidden.
        /// </summary>
        public static UILoading Instance
        {
            get
            {
                if (mInstance == null)
                {
                    GameObject go = new GameObject("UILoading");
                    DontDestroyOnLoad(go);
                    mInstance = go.AddComponent<UILoading>();
                    go.SetActive(false);
                }
                return mInstance;
            }
        }

        private Dictionary<string, LoadingKey> mKeys = new Dictionary<string, LoadingKey>();
        private Coroutine mTickCoroutine;

        /// <summary>
        /// Holds the overlay under key. It appears after delay seconds if the key is still held,
        /// and the key is released after timeout seconds; a negative timeout holds it until Hide.
        /// Showing a key that is already held keeps its first show time and renews its timeout.
        /// </summary>
        public void Show(string key, float delay = 0f, float timeout = DEFAULT_TIMEOUT)
        {
            if (key == null)
            {
                return;
            }

            float now = Time.realtimeSinceStartup;
            lock (mKeys)
            {
                LoadingKey loadingKey;
                if (!mKeys.TryGetValue(key, out loadingKey))
                {
                    loadingKey = new LoadingKey();
                    loadingKey.showAt = now + Mathf.Max(0f, delay);
                    mKeys.Add(key, loadingKey);
                }
                loadingKey.expireAt = timeout < 0f ? -1f : now + timeout;
            }

            Refresh();
            if (mTickCoroutine == null)
            {
                mTickCoroutine = CoroutineUtil.Instance.StartCoroutine(Tick());
            }
        }

        /// <summary>
        /// Releases key; the overlay stays up while other keys are held.
        /// </summary>
        public void Hide(string key)
        {
            if (key == null)
            {
                return;
            }

            lock (mKeys)
            {
                mKeys.Remove(key);
            }
            Refresh();
        }

        /// <summary>
        /// Releases every key and hides the overlay.
        /// </summary>
        public void ForceHide()
        {
            lock (mKeys)
            {
                mKeys.Clear();
            }
            Refresh();
        }

        /// <summary>
        /// Drops the keys whose timeout has run out and shows the overlay when a held key is past
        /// its delay. Returns false when no key is held.
        /// </summary>
        private bool Refresh()
        {
            float now = Time.realtimeSinceStartup;
            bool visible = false;
            bool anyHeld;
            lock (mKeys)
            {
                List<string> expired = null;
                foreach (KeyValuePair<string, LoadingKey> pair in mKeys)
                {
                    if (pair.Value.expireAt >= 0f && now >= pair.Value.expireAt)
                    {
                        if (expired == null)
                        {
                            expired = new List<string>();
                        }
                        expired.Add(pair.Key);
                    }
                    else if (now >= pair.Value.showAt)
                    {
                        visible = true;
                    }
                }
                if (expired != null)
                {
                    for (int i = 0; i < expired.Count; i++)
                    {
                        mKeys.Remove(expired[i]);
                    }
                }
                anyHeld = mKeys.Count > 0;
            }

            if (gameObject.activeSelf != visible)
            {
                gameObject.SetActive(visible);
            }
            return anyHeld;
        }

        /// <summary>
        /// Runs on CoroutineUtil, since this object is inactive while hidden, until no key is held.
        /// </summary>
        private IEnumerator Tick()
        {
            while (Refresh())
            {
                yield return null;
            }
            mTickCoroutine = null;
        }

        void OnDestroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }
    }
}
