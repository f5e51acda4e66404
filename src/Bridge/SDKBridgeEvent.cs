using System.Collections.Generic;
using System;
using UnityEngine;

using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Localization;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Utils;

using Telnenex.SailCraft.Game.ShipModels;
namespace Telnenex.SailCraft.Bridge
{
    /// <summary>
    /// One analytics event, a name plus a key/value bag that is prefilled with player and app
    /// details when it is created.
    /// </summary>
    public class SDKBridgeEvent
    {
        #region parameter.
        private string mEventName;
        /// <summary>
        /// Keys are case-sensitive strings, and a later write to an existing key replaces its
        /// value. Callers that reuse a common key such as "level" overwrite the automatic value.
        /// </summary>
        public Dictionary<string, object> eventParameter = new Dictionary<string, object>();

        private const string PARAMETER_UIN = "uin";
        private const string PARAMETER_LEVEL = "level";
        private const string PARAMETER_LEAGUE_LEVEL = "league_level";
        private const string PARAMETER_GEM = "gem";
        private const string PARAMETER_LANGUAGE = "language";
        private const string PARAMETER_COUNTRY = "country";
        private const string PARAMETER_APP_VERSION = "av";
        private const string PARAMETER_RESOURCE_PATCH_VERSION = "rpv";

        #region Define common parameter priority.
        /// <summary>
        /// Describe the priorities of these parameters' 
        /// (Before we send an event, we will automatically add a set
        /// of common parameters into this event. But such a parameter set
        /// is countless, which will make this event contain a considerable
        /// but semanticless information. So we tell this to sdk party, if
        /// us want to send too much parameters, you can ignore lower priority
        /// parameters listed besides.)
        /// </summary>
        private string[] mCommonParameterPriority =
        {
            PARAMETER_UIN,
            PARAMETER_LEVEL,
            PARAMETER_LEAGUE_LEVEL,
            PARAMETER_GEM,
            PARAMETER_APP_VERSION,
            PARAMETER_RESOURCE_PATCH_VERSION,
            PARAMETER_COUNTRY,
            PARAMETER_LANGUAGE,
            // Nothing else
        };
        #endregion
        #endregion

        #region public functions.
        public SDKBridgeEvent(string eventName)
        {
            mEventName = eventName;
            // Common parameters are captured once, at construction. A player level or gem change
            // after this point is not reflected unless RemoveAllParameter is called.
            AddCommonParameter();
        }

        /// <summary>
        /// Get the event name.
        /// </summary>
        public string EventName
        {
            get { return mEventName; }
        }

        /// <summary>
        /// Add a parameter.
        /// </summary>
        public void AddParameter(string key, System.Object value)
        {
            eventParameter[key] = value;
        }

        /// <summary>
        /// Remove all existing parameters.
        /// </summary>
        public void RemoveAllParameter()
        {
            eventParameter.Clear();
            // Clearing removes caller parameters but puts the common set back, so an event is
            // never left without it.
            AddCommonParameter();
        }
        #endregion

        #region private functions
        /// <summary>
        /// Add common parameters into this event.
        /// </summary>
        private void AddCommonParameter()
        {
            // You should call this function while you are trying to send an
            // sdk bridge event.
            if (eventParameter != null)
            {
                // With no local player yet, for example before login, only language, country and
                // the two versions are added. That means four common keys instead of eight.
                if (ShareData.Instance != null && ShareData.Instance.LocalPlayer != null)
                {
                    PlayerModel playerModelInstance = ShareData.Instance.LocalPlayer;
                    eventParameter[PARAMETER_UIN] = playerModelInstance.Uin;
                    eventParameter[PARAMETER_LEVEL] = playerModelInstance.Level;
                    eventParameter[PARAMETER_LEAGUE_LEVEL] = playerModelInstance.LeagueLevel;
                    eventParameter[PARAMETER_GEM] = playerModelInstance.Gem;
                }

                eventParameter[PARAMETER_LANGUAGE] = MyLocalization.Language;
                eventParameter[PARAMETER_COUNTRY] = MyLocalization.GetSystemCountry();
                eventParameter[PARAMETER_APP_VERSION] = BundleVersionChecker.BundleVersion;
                // This assumes CheckListMgr.Instance is non-null at construction time.
                eventParameter[PARAMETER_RESOURCE_PATCH_VERSION] = CheckListMgr.Instance.ResourceVersion;
            }
        }

        /// <summary>
        /// Trims only the common parameters, lowest priority first. Caller-added parameters are
        /// never removed, so if there are more than limitCount of them alone, the result still
        /// exceeds the limit.
        /// </summary>
        public void LimitParameterCount(int limitCount)
        {
            // We demand the parameter count should not exceed "limitCount".
            if (eventParameter.Count > limitCount)
            {
                // Count from the bottom priority to the highest priority, if we meet a
                // parameter whose key is in eventParameter, then remove it, for making the
                // size of eventParameter less than limit count.
                // Example: suppose there are entire N parameters in eventParamter, and we
                // demand only M parameters permitted, so we can remove any combination from
                // elements from idx (0) to idx (N - 1 - M).
                int ignoreElementIdx = mCommonParameterPriority.Length - eventParameter.Count + limitCount;
                if (ignoreElementIdx < 0)
                {
                    // A negative value means even removing every common key cannot reach the
                    // limit, so all of them are dropped.
                    ignoreElementIdx = 0;
                }
                // The bound is reread on each pass because the branch below lowers it. Each
                // priority key missing from the event extends the scan by one slot, so the same
                // number of keys is still removed.
                for (int i = mCommonParameterPriority.Length - 1; i >= ignoreElementIdx; i--)
                {
                    if (eventParameter.ContainsKey(mCommonParameterPriority[i]) == true)
                    {
                        eventParameter.Remove(mCommonParameterPriority[i]);
                    }
                    else if (ignoreElementIdx > 0)
                    {
                        // This only extends while the index is above 0. At 0 the scan already
                        // covers the whole priority list.
                        ignoreElementIdx--;
                    }
                }
            }
        }
        #endregion
    }
}
