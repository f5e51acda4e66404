namespace Telnenex.SailCraft.Common
{
    /// <summary>
    /// The string values, not the member names, are what get stored. Changing a value, including
    /// its spelling or case as in "BttaleVideoState_{0}", means values saved under the old string
    /// are no longer found. Values containing {0} are templates and must go through string.Format
    /// with an id before use, so that each id gets its own entry. Keys are case-sensitive, so
    /// "Key_last_login_facebook_userId" and a lower-case form would be different entries. New keys
    /// must not repeat an existing string, or two settings would share one stored value.
    /// </summary>
    public class PrefKeys {
        /// <summary>
        /// 表示上次登录玩家的 uin (存储为程序 int)
        /// (由于不同账号登录共用 facebook uid, 因此使用 1. 如果玩家上次登录的是设备账号, 则游客可以直接登录, 2. 如果登录的是游戏账号, 则需要登录验证)
        /// </summary>
        public const string KeyLastLoginPlayerUinInt = "key_last_login_player_uin_int";

        /// <summary>
        /// 上次登录玩家等级
        /// </summary>
        public const string KeyLastLoginPlayerLevelInt = "key_last_login_player_level_int";

        /// <summary>
        /// 表示上次浏览过的 tip
        /// </summary>
        public const string KeyLastViewTipIndexInt = "key_last_view_tip_index_int";

        /// <summary>
        /// 上次登录Facebook 玩家
        /// </summary>
        public const string KeyLastLoginFacebookUserId = "Key_last_login_facebook_userId";

        /// <summary>
        /// 上次登录Facebook 玩家
        /// </summary>
        public const string KeyLastLoginFacebookToken = "Key_last_login_facebook_Token";

        /// <summary>
        /// 是否已经修改过战斗出战舰船编制
        /// </summary>
        public const string KeyHasChangedBattleFormationPrefix = "key_has_changed_battle_formation";

        /// <summary>
        /// 是否已经修改过防守舰船编制
        /// </summary>
        public const string KeyHasChangedDefenseFormationPrefix = "key_has_changed_defense_formation";

        /// <summary>
        /// 是否持久化过Facebook 登录信息
        /// </summary>
        public const string KeyHasPersistFacebookLoginData = "key_has_persist_facebook_login_data";

        /// <summary>
        /// 该游戏语言
        /// </summary>
        public const string KeyLanguage = "language";

        /// <summary>
        /// 是否开启音乐
        /// </summary>
        public const string KeyMusicEnable = "Music_Enable";

        /// <summary>
        /// 音乐音量
        /// </summary>
        public const string KeyMusicVolume = "Music_Volume";

        /// <summary>
        /// 是否开启音效
        /// </summary>
        public const string KeySoundEnable = "Sound_Enable";

        /// <summary>
        /// 音效音量
        /// </summary>
        public const string KeySoundVolume = "Sound_Volume";

        /// <summary>
        /// 是否第一次打开游戏
        /// </summary>
        public const string KeyFirstTimeOpen = "prefs_first_time_open";

        /// <summary>
        /// 是否能录制视频
        /// </summary>
        public const string KeyBattleVideoState = "BttaleVideoState_{0}";

        /// <summary>
        /// 自由视频分享状态
        /// </summary>
        public const string KeyFreedomVideoState = "KeyFreedomVideoState_{0}";

        // ----------------------- 联盟赛季革退版 ----------------------
        /// <summary>
        /// 联盟赛季ID
        /// </summary>
        public const string KeySettlementLeagueSeasonId = "Key_Settlement_League_Season_Id_{0}";

        // ---------------------------------------------------------------

        //--------------------------后备系统（内购）-------------------
        /// <summary>
        /// 曾经的段位
        /// </summary>
        public const string KeyLastLeagueLevel = "last_league_level";
        /// <summary>
        /// 曾经的勋章
        /// </summary>
        public const string KeyLastLeagueMedal = "last_league_medal";


        // Loading系列全局显示状态
        /// <summary>
        /// 是否是首次成功进行loading的checklist
        /// </summary>
        public const string KeyHasFirstLoadChecklistSucceed = "key_has_first_load_checklist_succeed";
        /// <summary>
        /// 是否是首次getpacks
        /// </summary>
        public const string KeyHasFirstDownloadedAllAssetBundles = "key_has_first_downloaded_all_assetbundles";
        /// <summary>
        /// 是否是首次登录sdk  facebook
        /// </summary>
        public const string KeyHasFirstLoginSDK = "key_has_first_login_sdk";

        /// <summary>
        /// 是否是首次检查sdk  的token 有效性
        /// </summary>
        public const string KeyHasFirstCheckLogin = "key_has_first_check_login";
        /// <summary>
        /// 是否是首次链接GameServer
        /// </summary>
        public const string KeyHasFirstConnectToGameServer = "key_has_first_connect_game_server";
        /// <summary>
        /// 是否是首次登录gameServer
        /// </summary>
        public const string KeyHasFirstLoginGame = "key_has_first_login_game";
        /// <summary>
        /// 是否首次getBattleShipList
        /// </summary>
        public const string KeyHasFirstQueryBattleShipList = "key_has_first_query_battleship_list";
        /// <summary>
        /// 是否是首次QueryLineupInfo
        /// </summary>
        public const string KeyHasFirstQueryLineupInfo = "key_has_first_query_lineup_info";
        /// <summary>
        /// 是否首次请求 资源捐赠相关
        /// </summary>
        public const string KeyHasFirstQueryDonationInfo = "key_has_first_query_donation_info";
        /// <summary>
        /// 是否是首次绑定
        /// </summary>
        public const string KeyHasFirstBindThirdPartyAccount = "key_has_first_bind_third_party_account";
        /// <summary>
        /// 是否是第一次查询游戏 绑定账户
        /// </summary>
        public const string KeyHasFirstQueryThirdPartyUserInfo = "key_has_first_query_third_party_user_info";
        /// <summary>
        /// 是否首次加载共享资源
        /// </summary>
        public const string KeyHasFirstLoadCommonResource = "key_has_first_load_common_resource";
        /// <summary>
        /// 是否是首次loadSurfaceInHometown
        /// </summary>
        public const string KeyHasFirstLoadSeaSurfaceInHometown = "key_has_first_load_sea_surface_in_hometown";
        /// <summary>
        ///是否是首次加载功能舰船
        /// </summary>
        public const string KeyHasFirstLoadFunctionShips = "key_has_first_load_function_ships";
        /// <summary>
        /// 是否是首次加载编队中的战斗舰船
        /// </summary>
        public const string KeyHasFirstLoadBattleShipsInFormation = "key_has_first_load_battle_ships_in_formation";
        /// <summary>
        /// 是否首次加载Uitownhud
        /// </summary>
        public const string KeyHasFirstLoadUITownhud = "key_has_first_load_uitownhud";
        /// <summary>
        /// 是否首次初始化完成
        /// </summary>
        public const string KeyHasFirstInitCompleted = "key_has_first_init_completed";
        /// <summary>
        /// 是否是首次进入故土
        /// </summary>
        public const string KeyHasFirstEnterHometown = "key_has_first_enter_hometown";
    }
}
