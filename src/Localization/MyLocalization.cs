using System.Collections;
using System.Collections.Generic;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Localization
{
    /// <summary>
    /// The game's texts by key. Two tables: the local one, read at boot from the Resources text
    /// asset Localization/local_strings (a JSON object key → text) for what is shown before the
    /// static data is there; and the table of the current language, which DataBase loads from the
    /// static data and announces by setting LocalizationBundleLoaded. The language table wins.
    /// </summary>
    public static class MyLocalization
    {
        public const string LOCAL_STRINGS_RESOURCE_PATH = "Localization/local_strings";

        private const string DEFAULT_LANGUAGE = "en";
        private const string DEFAULT_COUNTRY = "US";
        private const string LANGUAGE_PREFS_KEY = "language";

        private static Dictionary<string, string> mLocalStringDict = new Dictionary<string, string>();

        /// <summary>
        /// Set by DataBase.LoadLanguageProtypeList once the current language's table is loaded;
        /// cleared by ClearAll.
        /// </summary>
        public static bool LocalizationBundleLoaded { get; set; }

        /// <summary>
        /// The current language code ("en", "zh-Hans", "fr"...), kept in PlayerPrefs "language"
        /// through SettingsData. With nothing stored it is the system language.
        /// </summary>
        public static string Language
        {
            get
            {
                string language = SettingsData.Instance.Language;
                if (string.IsNullOrEmpty(language))
                {
                    language = PlayerPrefs.GetString(LANGUAGE_PREFS_KEY, GetSystemLanguage());
                }
                return language;
            }
            set
            {
                SettingsData.Instance.Language = value;
            }
        }

        /// <summary>
        /// The device language as one of the game's codes. The engine here does not tell the
        /// device language, so this is English.
        /// </summary>
        public static string GetSystemLanguage()
        {
            return DEFAULT_LANGUAGE;
        }

        /// <summary>
        /// The device country code sent with the login and analytics. The engine here does not tell
        /// it, so this is the country of the default language.
        /// </summary>
        public static string GetSystemCountry()
        {
            return DEFAULT_COUNTRY;
        }

        public static void ClearAll()
        {
            mLocalStringDict.Clear();
            LocalizationBundleLoaded = false;
        }

        /// <summary>
        /// Reads the local table (LOCAL_STRINGS_RESOURCE_PATH). A missing or malformed asset leaves
        /// it empty; keys already there are overwritten.
        /// </summary>
        public static void LoadStringDictFromLocalJson()
        {
            TextAsset textAsset = Resources.Load<TextAsset>(LOCAL_STRINGS_RESOURCE_PATH);
            if (textAsset == null)
            {
                LoggerSingleton<AppLogger>.Warn("[MyLocalization] Local strings {0} not found.", LOCAL_STRINGS_RESOURCE_PATH);
                return;
            }

            Hashtable strings = UtilsJson.JsonDecode(textAsset.text) as Hashtable;
            if (strings == null)
            {
                LoggerSingleton<AppLogger>.Warn("[MyLocalization] Local strings {0} are not a JSON object.", LOCAL_STRINGS_RESOURCE_PATH);
                return;
            }

            foreach (DictionaryEntry entry in strings)
            {
                mLocalStringDict[entry.Key.ToString()] = entry.Value == null ? string.Empty : entry.Value.ToString();
            }
        }

        /// <summary>
        /// The text of key in the current language, else in the local table. On a miss: the key
        /// itself when fallbackWithKey is true, else an empty string (callers with false test for
        /// an empty result).
        /// </summary>
        public static string GetString(string key, bool fallbackWithKey = true)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            string value;
            if (LocalizationBundleLoaded && DataBase.Instance.GetLanguageValue(key, out value, false))
            {
                return value;
            }
            if (mLocalStringDict.TryGetValue(key, out value))
            {
                return value;
            }
            return fallbackWithKey ? key : string.Empty;
        }

        /// <summary>
        /// The display price of an IAP tier, from the IAPTier table of the static data, whose
        /// entries are keyed by currency type: the client setting currency_type (local_conf), or the
        /// language when that is not set. An unknown currency or tier gives an empty string.
        /// </summary>
        public static string GetPriceByTier(int tier)
        {
            string currencyType = null;
            LocalConfiguration configuration = LocalConfiguration.Instance;
            if (configuration != null && configuration.CurrentClientConfig != null)
            {
                currencyType = configuration.CurrentClientConfig.currencyType;
            }
            if (string.IsNullOrEmpty(currencyType))
            {
                currencyType = Language;
            }

            try
            {
                return DataBase.Instance.GetCurrencyStringByTier(currencyType, tier);
            }
            catch (KeyNotFoundException)
            {
                LoggerSingleton<AppLogger>.Warn("[MyLocalization] No price for tier {0} in {1}.", tier, currencyType);
                return string.Empty;
            }
        }
    }
}
