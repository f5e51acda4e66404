/*
 * Keeps the game's local settings and first-time progress flags in memory and mirrors each one to
 * Unity PlayerPrefs. One lazily created instance serves the whole game. LoadCommonSetting fills
 * the fields from storage, and LoadSettingsForPlayer sets the per-player skill-casting key. Each
 * property setter writes through to PlayerPrefs and saves at once. Getters only return the
 * in-memory fields, so a value stored in an earlier run is seen only after LoadCommonSetting has
 * run.
 */
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Localization;
using UnityEngine;
using Telnenex.SailCraft.Game.Common;
using MELVITIA.Neton;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.AssetBundle;


namespace Telnenex.SailCraft.Game
{
	public class SettingsData
	{
		private static SettingsData mInstance;
        /// <summary>
        /// Built by LoadSettingsForPlayer from the player's Uin. The ShouldSkipSkillCastingStage
        /// setter writes under whatever key is held here, so that method must run for the current
        /// player before the flag is changed.
        /// </summary>
        private string mShouldSkipSkillCastingStageKey;
        private bool mShouldSkipSkillCastingStage;
		/// <summary>
		/// Each of these flags mirrors the PlayerPrefs bool named in LoadCommonSetting and the
		/// matching setter. Each defaults to false when nothing is stored, and each keeps its value
		/// across launches because every change is saved immediately.
		/// </summary>
		private bool mHasFirstLoadChecklistSucceed;
		private bool mHasFirstDownloadedAllAssetBundles;
		private bool mHasFirstLoginSDK;
		private bool mHasFirstCheckLogin;
		private bool mHasFirstConnectToGameServer;
		private bool mHasFirstLoginGame;
		private bool mHasFirstQueryBattleShipList;
		private bool mHasFirstQueryLineupInfo;
		private bool mHasFirstQueryDonationInfo;
		private bool mHasFirstBindThirdPartyAccount;
		private bool mHasFirstQueryThirdPartyUserInfo;
		private bool mHasFirstLoadCommonResource;
		private bool mHasFirstLoadSeaSurfaceInHometown;
		private bool mHasFirstLoadFunctionShips;
		private bool mHasFirstLoadBattleShipsInFormation;
		private bool mHasFirstLoadUITownhud;
		private bool mHasFirstInitCompleted;
		private bool mHasFirstEnterHometown;

		private SettingsData()
		{
		}

		/// <summary>
		/// Created on first access. The private constructor keeps this the only instance, so every
		/// caller shares the same fields.
		/// </summary>
		public static SettingsData Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new SettingsData();
				}
				
				return mInstance;
			}
		}

		/// <summary>
		/// Overwrites every cached field with its stored value, or with the default given here when
		/// the key was never written. Sound and music default to enabled, and both volumes default
		/// to 1.0.
		/// </summary>
		public void LoadCommonSetting()
		{
			mLastTipIndex = GetInt("key_last_view_tip_index_int", 0);

			mIsFirstTimeOpen = GetBool("prefs_first_time_open", true);
			mHasFirstLoadChecklistSucceed = GetBool("key_has_first_load_checklist_succeed", false);
			mHasFirstDownloadedAllAssetBundles = GetBool("key_has_first_downloaded_all_assetbundles", false);
			mHasFirstLoginSDK = GetBool("key_has_first_login_sdk", false);
			mHasFirstCheckLogin = GetBool("key_has_first_check_login", false);
			mHasFirstConnectToGameServer = GetBool("key_has_first_connect_game_server", false);
			mHasFirstLoginGame = GetBool("key_has_first_login_game", false);
			mHasFirstQueryBattleShipList = GetBool("key_has_first_query_battleship_list", false);
			mHasFirstQueryLineupInfo = GetBool("key_has_first_query_lineup_info", false);
			mHasFirstQueryDonationInfo = GetBool("key_has_first_query_donation_info", false);
			mHasFirstBindThirdPartyAccount = GetBool("key_has_first_bind_third_party_account", false);
			mHasFirstQueryThirdPartyUserInfo = GetBool("key_has_first_query_third_party_user_info", false);
			mHasFirstLoadCommonResource = GetBool("key_has_first_load_common_resource", false);
			mHasFirstLoadSeaSurfaceInHometown = GetBool("key_has_first_load_sea_surface_in_hometown", false);
			mHasFirstLoadFunctionShips = GetBool("key_has_first_load_function_ships", false);
			mHasFirstLoadBattleShipsInFormation = GetBool("key_has_first_load_battle_ships_in_formation", false);
			mHasFirstLoadUITownhud = GetBool("key_has_first_load_uitownhud", false);
			mHasFirstInitCompleted = GetBool("key_has_first_init_completed", false);
			mHasFirstEnterHometown = GetBool("key_has_first_enter_hometown", false);
			mEnableSound = GetBool("Sound_Enable", true);
			mEnableMusic = GetBool("Music_Enable", true);
			mSoundVolume = GetFloat("Sound_Volume", 1.0f);
			mMusicVolume = GetFloat("Music_Volume", 1.0f);
			mShouldSkipSkillCastingStage = GetBool(mShouldSkipSkillCastingStageKey, false);

			// With no saved choice, the language falls back to the one MyLocalization reports for
			// the system.
			mLanguage = GetString("language", MyLocalization.GetSystemLanguage());
		}


		/// <summary>
		/// The skip flag is kept per account, for example Uin 12345 uses the key
		/// "prefs_skip_skill_casting_stage_12345". Calling this again for another player swaps both
		/// the key and the cached value.
		/// </summary>
		public void LoadSettingsForPlayer(PlayerModel player)
		{
			mShouldSkipSkillCastingStageKey = string.Format("prefs_skip_skill_casting_stage_{0}", player.Uin);
            mShouldSkipSkillCastingStage = GetBool(mShouldSkipSkillCastingStageKey, false);
		}

        public bool ShouldSkipSkillCastingStage 
		{
			get
			{
				return mShouldSkipSkillCastingStage;
			}
			set
			{   
				// Like every setter here, this returns early on an unchanged value, which avoids a
				// PlayerPrefs write and a disk save.
				if (mShouldSkipSkillCastingStage == value)
                {
					return;
				}

				mShouldSkipSkillCastingStage = value;
                SetBool(mShouldSkipSkillCastingStageKey, mShouldSkipSkillCastingStage);
			}
		}

		/// <summary>
		/// Starts true, and LoadCommonSetting also uses true as the default, so a fresh install
		/// reports a first open until the setter stores false.
		/// </summary>
		private bool mIsFirstTimeOpen = true;
		/// <summary>
		/// 本次启动是否第一次打开
		/// </summary>
		public bool IsFirstTimeOpen
		{
			get
			{
				return mIsFirstTimeOpen;
			}
			set
			{
				if (mIsFirstTimeOpen == value)
				{
					return;
				}

				mIsFirstTimeOpen = value;
				SetBool("prefs_first_time_open", mIsFirstTimeOpen);
			}
		}

		public bool HasFirstLoadChecklistSucceed
		{
			get
			{
				return mHasFirstLoadChecklistSucceed;
			}
			set
			{
				if (mHasFirstLoadChecklistSucceed == value)
				{
					return;
				}

				// Each HasFirst setter writes under the same key that LoadCommonSetting reads. If
				// the two strings differ, a stored value is never read back and the default
				// returns after the next launch.
				mHasFirstLoadChecklistSucceed = value;
				SetBool("key_has_first_load_checklist_succeed", mHasFirstLoadChecklistSucceed);
			}
		}


		public bool HasFirstDownloadedAllAssetBundles
		{
			get
			{
				return mHasFirstDownloadedAllAssetBundles;
			}
			set
			{
				if (mHasFirstDownloadedAllAssetBundles == value)
				{
					return;
				}

				mHasFirstDownloadedAllAssetBundles = value;
				SetBool("key_has_first_downloaded_all_assetbundles", mHasFirstDownloadedAllAssetBundles);
			}
		}


		public bool HasFirstLoginSDK
		{
			get
			{
				return mHasFirstLoginSDK;
			}
			set
			{
				if (mHasFirstLoginSDK == value)
				{
					return;
				}

				mHasFirstLoginSDK = value;
				SetBool("key_has_first_login_sdk", mHasFirstLoginSDK);
			}
		}


		public bool HasFirstCheckLogin
		{
			get
			{
				return mHasFirstCheckLogin;
			}
			set
			{
				if (mHasFirstCheckLogin == value)
				{
					return;
				}

				mHasFirstCheckLogin = value;
				SetBool("key_has_first_check_login", mHasFirstCheckLogin);
			}
		}


		public bool HasFirstConnectToGameServer
		{
			get
			{
				return mHasFirstConnectToGameServer;
			}
			set
			{
				if (mHasFirstConnectToGameServer == value)
				{
					return;
				}

				mHasFirstConnectToGameServer = value;
				SetBool("key_has_first_connect_game_server", mHasFirstConnectToGameServer);
			}
		}


		public bool HasFirstLoginGame
		{
			get
			{
				return mHasFirstLoginGame;
			}
			set
			{
				if (mHasFirstLoginGame == value)
				{
					return;
				}

				mHasFirstLoginGame = value;
				SetBool("key_has_first_login_game", mHasFirstLoginGame);
			}
		}


		public bool HasFirstQueryBattleShipList
		{
			get
			{
				return mHasFirstQueryBattleShipList;
			}
			set
			{
				if (mHasFirstQueryBattleShipList == value)
				{
					return;
				}

				mHasFirstQueryBattleShipList = value;
				SetBool("key_has_first_query_battleship_list", mHasFirstQueryBattleShipList);
			}
		}


		public bool HasFirstQueryLineupInfo
		{
			get
			{
				return mHasFirstQueryLineupInfo;
			}
			set
			{
				if (mHasFirstQueryLineupInfo == value)
				{
					return;
				}

				mHasFirstQueryLineupInfo = value;
				SetBool("key_has_first_query_lineup_info", mHasFirstQueryLineupInfo);
			}
		}


		public bool HasFirstQueryDonationInfo
		{
			get
			{
				return mHasFirstQueryDonationInfo;
			}
			set
			{
				if (mHasFirstQueryDonationInfo == value)
				{
					return;
				}

				mHasFirstQueryDonationInfo = value;
				SetBool("key_has_first_query_donation_info", mHasFirstQueryDonationInfo);
			}
		}


		public bool HasFirstBindThirdPartyAccount
		{
			get
			{
				return mHasFirstBindThirdPartyAccount;
			}
			set
			{
				if (mHasFirstBindThirdPartyAccount == value)
				{
					return;
				}

				mHasFirstBindThirdPartyAccount = value;
				SetBool("key_has_first_bind_third_party_account", mHasFirstBindThirdPartyAccount);
			}
		}


		public bool HasFirstQueryThirdPartyUserInfo
		{
			get
			{
				return mHasFirstQueryThirdPartyUserInfo;
			}
			set
			{
				if (mHasFirstQueryThirdPartyUserInfo == value)
				{
					return;
				}

				mHasFirstQueryThirdPartyUserInfo = value;
				SetBool("key_has_first_query_third_party_user_info", mHasFirstQueryThirdPartyUserInfo);
			}
		}


		public bool HasFirstLoadCommonResource
		{
			get
			{
				return mHasFirstLoadCommonResource;
			}
			set
			{
				if (mHasFirstLoadCommonResource == value)
				{
					return;
				}

				mHasFirstLoadCommonResource = value;
				SetBool("key_has_first_load_common_resource", mHasFirstLoadCommonResource);
			}
		}


		public bool HasFirstLoadSeaSurfaceInHometown
		{
			get
			{
				return mHasFirstLoadSeaSurfaceInHometown;
			}
			set
			{
				if (mHasFirstLoadSeaSurfaceInHometown == value)
				{
					return;
				}

				mHasFirstLoadSeaSurfaceInHometown = value;
				SetBool("key_has_first_load_sea_surface_in_hometown", mHasFirstLoadSeaSurfaceInHometown);
			}
		}


		public bool HasFirstLoadFunctionShips
		{
			get
			{
				return mHasFirstLoadFunctionShips;
			}
			set
			{
				if (mHasFirstLoadFunctionShips == value)
				{
					return;
				}

				mHasFirstLoadFunctionShips = value;
				SetBool("key_has_first_load_function_ships", mHasFirstLoadFunctionShips);
			}
		}


		public bool HasFirstLoadBattleShipsInFormation
		{
			get
			{
				return mHasFirstLoadBattleShipsInFormation;
			}
			set
			{
				if (mHasFirstLoadBattleShipsInFormation == value)
				{
					return;
				}

				mHasFirstLoadBattleShipsInFormation = value;
				SetBool("key_has_first_load_battle_ships_in_formation", mHasFirstLoadBattleShipsInFormation);
			}
		}


		public bool HasFirstLoadUITownhud
		{
			get
			{
				return mHasFirstLoadUITownhud;
			}
			set
			{
				if (mHasFirstLoadUITownhud == value)
				{
					return;
				}

				mHasFirstLoadUITownhud = value;
				SetBool("key_has_first_load_uitownhud", mHasFirstLoadUITownhud);
			}
		}


		public bool HasFirstInitCompleted
		{
			get
			{
				return mHasFirstInitCompleted;
			}
			set
			{
				if (mHasFirstInitCompleted == value)
				{
					return;
				}

				mHasFirstInitCompleted = value;
				SetBool("key_has_first_init_completed", mHasFirstInitCompleted);
			}
		}


		public bool HasFirstEnterHometown
		{
			get
			{
				return mHasFirstEnterHometown;
			}
			set
			{
				if (mHasFirstEnterHometown == value)
				{
					return;
				}

				mHasFirstEnterHometown = value;
				SetBool("key_has_first_enter_hometown", mHasFirstEnterHometown);
			}
		}


		private bool mEnableMusic;
		/// <summary>
		/// 游戏是否开启了背景音乐。这个设置并不与Unity的背景音乐相关联。
		/// </summary>
		public bool EnableMusic
		{
			get
			{
				// The effective state depends on the volume too. With mMusicVolume at 0.005 this
				// returns false even when the stored flag is true, while EnableSound has no such
				// check.
				if (mMusicVolume < 0.01f)
				{
					return false;
				}
				return mEnableMusic;
			}

			// Only the stored flag is compared and written here, so with the volume near zero,
			// setting true still leaves the getter returning false.
			set
			{
				if (mEnableMusic == value)
				{
					return;
				}

				mEnableMusic = value;
				SetBool("Music_Enable", mEnableMusic);
			}
		}

		private bool mEnableSound;
		/// <summary>
		/// 游戏是否开启了音效。这个设置并不与Unity的音效相关联。
		/// </summary>
		public bool EnableSound
		{
			get
			{
				return mEnableSound;
			}

			set
			{
				if (mEnableSound == value)
				{
					return;
				}

				mEnableSound = value;
				SetBool("Sound_Enable", mEnableSound);
			}
		}


		/// <summary>
		/// Holds 0.5 only until LoadCommonSetting runs, which loads the stored value or 1.0.
		/// </summary>
		private float mMusicVolume = 0.5f;
		/// <summary>
		/// 游戏的背景音乐大小（0-1）。这个设置并不与Unity的背景音乐相关联。
		/// </summary>
		public float MusicVolume
		{
			get
			{
				return mMusicVolume;
			}

			set
			{
				// The unclamped input is compared first. With 1.0 stored, setting 1.5 passes this
				// check, is clamped back to 1.0 and is written again.
				if (mMusicVolume == value)
				{
					return;
				}

				// Mathf.Clamp01 keeps the stored volume within 0 to 1, so the EnableMusic
				// threshold of 0.01 always applies to a value in that range.
				mMusicVolume = Mathf.Clamp01(value);
				SetFloat("Music_Volume", mMusicVolume);
			}
		}


		private float mSoundVolume = 1.0f;
		/// <summary>
		/// 游戏的音效大小（0-1）。这个设置并不与Unity的音效关联。
		/// </summary>
		public float SoundVolume
		{
			get
			{
				return mSoundVolume;
			}

			set
			{
				if (mSoundVolume == value)
				{
					return;
				}

				// Same compare-then-clamp order as MusicVolume, so out-of-range input is saved as
				// 0 or 1.
				mSoundVolume = Mathf.Clamp01(value);
				SetFloat("Sound_Volume", mSoundVolume);
			}
		}


		private string mLanguage;
		public string Language
		{
			get
			{
				return mLanguage;
			}

			set
			{
				// Compares by string value, so assigning the same language code again causes no
				// write.
				if (mLanguage == value)
				{
					return;
				}

				mLanguage = value;
				SetString("language", mLanguage);
			}
		}

		/// <summary>
		/// Persisted under an int key and loaded with a default of 0 when absent.
		/// </summary>
		private int mLastTipIndex;
		/// <summary>
		/// 上一次加载界面随机到的Tip的Index
		/// </summary>
		public int LastTipIndex
		{
			get
			{
				return mLastTipIndex;
			}

			set
			{
				if (mLastTipIndex == value)
				{
					return;
				}

				mLastTipIndex = value;
				SetInt("key_last_view_tip_index_int", mLastTipIndex);
			}
		}

		/// <summary>
		/// CDKEY按钮是否右下角显示，随时间变化而改变
		/// </summary>
		public bool IsCDKeyVisible { get; set; }


		/// <summary>
		/// Per-player key when a local player exists, for example Uin 42 gives
		/// "BttaleVideoState_42". Otherwise it falls back to the shared base key.
		/// </summary>
		string BattleVideoKey
		{
			get 
			{
				if (ShareData.Instance.LocalPlayer != null) {
					return string.Format("BttaleVideoState_{0}",ShareData.Instance.LocalPlayer.Uin);
				}
				return "BttaleVideoState";
			}
		}


		public bool IsOpenBattleVideo
		{
			get 
			{
				return false;
			}
			
			set
			{
			}
		}


		/// <summary>
		/// Built the same way as BattleVideoKey, with the player's Uin appended when ShareData has
		/// a local player.
		/// </summary>
		string FreedomVideoKey
		{
			get 
			{
				if (ShareData.Instance.LocalPlayer != null) {
					return string.Format("KeyFreedomVideoState_{0}",ShareData.Instance.LocalPlayer.Uin);
				}
				return "KeyFreedomVideoState";
			}
		}

		public bool IsOpenFreedomVideo
		{
			get
			{
				return false;
			}
			
			set
			{
			}
		}

		/// <summary>
		/// Every write helper calls PlayerPrefs.Save right after setting the value, so each change
		/// is flushed to disk as it happens rather than at shutdown.
		/// </summary>
		internal static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
			PlayerPrefs.Save();
		}

		internal static int GetInt(string key, int defaultValue)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}


		internal static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
		}


		/// <summary>
		/// Returns the given default, an empty string unless one is passed, when the key is absent.
		/// </summary>
		internal static string GetString(string key, string defaultValue = "")
		{
			return PlayerPrefs.GetString(key, defaultValue);
		}


		internal static void SetFloat(string key, float value)
		{
			PlayerPrefs.SetFloat(key, value);
			PlayerPrefs.Save();
		}


		/// <summary>
		/// Float counterpart of GetInt, returning 0 unless another default is passed.
		/// </summary>
		internal static float GetFloat(string key, float defaultValue = 0)
		{
			return PlayerPrefs.GetFloat(key, defaultValue);
		}


		/// <summary>
		/// Bools are stored as ints 1 and 0, because PlayerPrefs has no bool type. GetBool decodes
		/// this form.
		/// </summary>
		internal static void SetBool(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
			PlayerPrefs.Save();
		}


		internal static bool GetBool(string key, bool defaultValue = false)
		{
			// -1 serves as the "never written" marker, because SetBool only ever stores 0 or 1. An
			// absent key therefore yields the caller's default instead of false.
			int value = PlayerPrefs.GetInt(key, -1);
			if (value == -1)
			{
				return defaultValue;
			}

			// Only a stored 1 counts as true, so 0, or any other int written under the same key
			// through SetInt, reads as false.
			return value == 1 ? true : false;
		}
	}
}
