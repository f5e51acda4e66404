/*
 * Reads the game's global tuning values from a JSON text asset named GlobalConfig inside the
 * staticdata asset bundle, and stores them in public fields on one lazily created shared instance.
 * LoadConfig decodes the JSON into a Hashtable and passes that root to a chain of section loaders.
 * Each loader looks up its own top-level key and writes its fields only when that section is a
 * table. The instance is never replaced, so fields whose section is absent keep their initializer
 * or whatever an earlier LoadConfig call left. Other code reads the fields directly once
 * LoadConfig has run.
 */
namespace Telnenex.SailCraft.Common
{
	using UnityEngine;
	using SailCraft.Utils;
	using Telnenex.SailCraft.Structs;

	public class SailCraftGlobalConfig
	{
		/// <summary>
		/// Created on the first read of Instance; the private constructor leaves that as the only
		/// way to get an object.
		/// </summary>
		private static  SailCraftGlobalConfig   mInstance;

        public static SailCraftGlobalConfig     Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new SailCraftGlobalConfig();
                }

                return mInstance;
            }
        }

        #region member variables
        public int pvpBattleRoundCountLimit;
        public int mineralLimit;
	    public int defaultSeaArea;

	    public int[] areaRangs;
	    public int[] rateRanges;

        public int friendsCountLimit = 50;
	    public float hireDiscount;
        public float lineUpCameraRotateAngle = 30f;
        public int timeInSecondToGemRate = 600;
        public int settlementLeagueMedal;

        public QueryIpMethod                    queryIpMethod = new QueryIpMethod();
        public int                              requestDonationTime;
        public int                              missionDTCount;
        public int                              missionRefreshTime;

        /// <summary>
        /// Filled by LoadBattleShipMaxLevelCanHoldCardCountLimit, and empty until LoadConfig finds
        /// the max_level_card_limit section.
        /// </summary>
        public System.Collections.Generic.Dictionary<EnumShipQuality, int> battleShipMaxLevelCanHoldCardCountLimitDict = new System.Collections.Generic.Dictionary<EnumShipQuality, int>();
        #endregion

        private SailCraftGlobalConfig()
        {
        }

		public void LoadConfig()
		{
			var assetBundle = Telnenex.SailCraft.AssetBundle.AssetBundleMgr.Instance.GetAssetBundle("staticdata.assetbundle");

            var globalConfigObj = assetBundle.LoadAsset("GlobalConfig") as TextAsset;
            var jsonText = globalConfigObj.text;

            // If the JSON root is not an object, the cast gives null. The method then logs and
            // returns before any loader runs, so every field keeps its previous value.
            var configRootHashtable = UtilsJson.JsonDecode(jsonText) as System.Collections.Hashtable;

            if (configRootHashtable == null) {
                LoggerSingleton<AppLogger>.Info("configRootHashtable is null");
                return;
            }

            // The loaders read separate top-level keys and write separate fields, so their order
            // does not change the result.
            LoadBattleConfig(configRootHashtable);

            LoadOtherData(configRootHashtable);
            LoadQueryIpMethod(configRootHashtable);
            LoadTimeToGemConfig(configRootHashtable);
            LoadFunctionShipConfigure(configRootHashtable);
            LoadBattleShipMaxLevelCanHoldCardCountLimit(configRootHashtable);
            LoadLeagueInfo(configRootHashtable);
            LoadGuildInfo(configRootHashtable);
            LoadMissionConfigure(configRootHashtable);
        }
        
        void LoadGuildInfo(System.Collections.Hashtable configRootHashtable)
        {
            var node = Utils.LoadHashtable(configRootHashtable, "guild");
            if (node != null) {
                // 25200 is passed here as a third argument, while the league and mission values
                // are read with the two-argument form.
                requestDonationTime = Utils.LoadInt(node, "donationcd_request", 25200);
            }
        }

        void LoadLeagueInfo(System.Collections.Hashtable configRootHashtable)
        {
            var node = Utils.LoadHashtable(configRootHashtable, "league_season");
            if (node != null) {
                settlementLeagueMedal = Utils.LoadInt(node, "legend_medal_threshold");
            }
        }

        void LoadTimeToGemConfig(System.Collections.Hashtable configRootHashtable)
        {
            var node = Utils.LoadHashtable(configRootHashtable, "time_to_gem");
            if (node != null) {
                // Passing timeInSecondToGemRate back in as the third argument ties this read to
                // the field's current value, which is 600 on a first load.
                timeInSecondToGemRate = Utils.LoadInt(node, "rate", timeInSecondToGemRate);
            }
        }

		private void LoadBattleConfig (System.Collections.Hashtable configRootHashtable)
		{
            var node = Utils.LoadHashtable(configRootHashtable, "battle");
            if (node != null)
            {
                var roundCountNode = Utils.LoadHashtable(node, "battle_round_count");
                if (roundCountNode != null) {
                    // This value comes from the nested battle.battle_round_count table. A battle
                    // section without that sub-table leaves it unchanged, while default_sea_area
                    // is still read.
                    pvpBattleRoundCountLimit = Utils.LoadInt(roundCountNode, "pvponline", 20);
                }
                
                defaultSeaArea = Utils.LoadInt(node, "default_sea_area", 600);
            }
		}

		private void LoadOtherData (System.Collections.Hashtable configRootHashtable)
		{
			// Unlike the other loaders, this one checks keys by hand. A mineral value that is not
			// a table becomes null through the as cast, and mineralLimit is written only when the
			// limit key is present.
			if (configRootHashtable.ContainsKey("mineral"))
			{
				var node = configRootHashtable["mineral"] as System.Collections.Hashtable;
				if (node != null && node.ContainsKey("limit"))
				{
					mineralLimit = Utils.LoadInt(node, "limit");
				}
			}
		}

        void LoadQueryIpMethod(System.Collections.Hashtable configRootHashtable)
        {
            var node = Utils.LoadHashtable(configRootHashtable, "ip_query");
            if (node != null) {
                queryIpMethod.url = Utils.LoadString(node, "url");
                queryIpMethod.method = Utils.LoadString(node, "method");
                // Cleared before refilling so that a reload does not keep parameter entries from
                // an earlier load; url and method are simply overwritten.
                queryIpMethod.parameters.Clear();

                var parameterNode = Utils.LoadHashtable(node, "params");
                // The unbraced if governs the whole foreach, so a missing params table just leaves
                // the parameter set empty.
                if (parameterNode != null)
                foreach (System.Collections.DictionaryEntry item in parameterNode)
                {
                    // Keys that are not strings become null through the as cast; values are passed
                    // on exactly as decoded.
                    var key = item.Key as string;
                    var val = item.Value;

                    queryIpMethod.parameters.Add(key, val);
                }
            }
        }

        void LoadFunctionShipConfigure(System.Collections.Hashtable configRootHashtable)
        {
            var node = Utils.LoadHashtable(configRootHashtable, "functionship");
            if (node != null) {
                hireDiscount = Utils.LoadFloat(node, "hire_discount");
            }
        }

        #region MaxLevelCanHoldCardCountLimit
        void LoadBattleShipMaxLevelCanHoldCardCountLimit(System.Collections.Hashtable configRootHashtable)
        {
            // Cleared first because Dictionary.Add throws on a duplicate key, which would make a
            // second LoadConfig fail here. Without the section, the dictionary stays empty.
            battleShipMaxLevelCanHoldCardCountLimitDict.Clear();

            var node = Utils.LoadHashtable(configRootHashtable, "max_level_card_limit");
            if (node != null)
            {
                // Qualities map to colour keys: Common to white, Rare to blue, Epic to violet and
                // Legendary to orange.
                battleShipMaxLevelCanHoldCardCountLimitDict.Add(EnumShipQuality.Common, Utils.LoadInt(node, "white"));
                battleShipMaxLevelCanHoldCardCountLimitDict.Add(EnumShipQuality.Rare, Utils.LoadInt(node, "blue"));
                battleShipMaxLevelCanHoldCardCountLimitDict.Add(EnumShipQuality.Epic, Utils.LoadInt(node, "violet"));
                battleShipMaxLevelCanHoldCardCountLimitDict.Add(EnumShipQuality.Legendary, Utils.LoadInt(node, "orange"));
            }
        }
        #endregion

        void LoadMissionConfigure(System.Collections.Hashtable configRootHashtable)
        {
            var node = Utils.LoadHashtable(configRootHashtable, "mission");
            if (node != null) {
                // dtcount fills the mission count and dtdeadlinetime fills the refresh time.
                missionDTCount = Utils.LoadInt(node, "dtcount");
                missionRefreshTime = Utils.LoadInt(node, "dtdeadlinetime");
            }
        }

    }
}
