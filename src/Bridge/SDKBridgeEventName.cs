/*
 * Gathers the names of analytics events as public string constants in one class, so code creating
 * an SDKBridgeEvent can pass a shared value as its event name instead of repeating a literal. The
 * string value, not the constant's identifier, becomes the event's EventName. Because the fields
 * are const, their values are copied into calling code at compile time, so changing a value means
 * the callers must be rebuilt before they send the new name.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.Localization;

namespace Telnenex.SailCraft.Bridge
{
    /// <summary>
    /// This class declares all event names which would be sent to analysis service. 
    /// </summary>
    public class SDKBridgeEventName
    {
        // Manually define all event names you will sent in one place.
        // use the format "EVENT_NAME_CAMEL_CAPITAL" for define an event name.
        // each event name should and only alphabet (private gracefully) and '_'
        // combined.
        // Example: EVENT_NAME_EXAMPLE = "EventNameExample"
        public const string EVENT_NAME_SHOP_BUY_CHEST = "Shop_Buy_Chest";
        /// <summary>
        /// Shop purchase names. The gem purchase has separate Begin and Result names, while chest,
        /// coin and battleship purchases each have a single name.
        /// </summary>
        public const string EVENT_NAME_SHOP_BUY_COIN = "Shop_Buy_Coin";
        public const string EVENT_NAME_SHOP_BUY_BATTLESHIP = "Shop_Buy_BattleShip";
        public const string EVENT_NAME_SHOP_BUY_GEM_BEGIN = "Shop_Buy_Gem_Begin";
        public const string EVENT_NAME_SHOP_BUY_GEM_RESULT = "Shop_Buy_Gem_Result";
        /// <summary>
        /// UI_ names cover shop screen clicks rather than completed purchases. The IAP click
        /// constant's value says Gem, matching the gem purchase names above.
        /// </summary>
        public const string EVENT_NAME_UI_SHOP_OPEN = "UI_Shop_Open";
        public const string EVENT_NAME_UI_SHOP_CHEST_CLICK = "UI_Shop_Chest_Click";
        public const string EVENT_NAME_UI_SHOP_GOLD_CLICK = "UI_Shop_Gold_Click";
        public const string EVENT_NAME_UI_SHOP_IAP_CLICK = "UI_Shop_Gem_Click";

        /// <summary>
        /// Login and startup stage names. Most of them have a First_ counterpart further down that
        /// repeats the same value with a First_ prefix. For example, CheckLogin pairs with
        /// First_CheckLogin and Load_Resource pairs with First_Load_Resource. Login has no such
        /// pair.
        /// </summary>
        public const string EVENT_NAME_CHECK_LOGIN = "CheckLogin";
        public const string EVENT_NAME_LOGIN = "Login";
        public const string EVENT_NAME_LOGIN_SDK = "Login_SDK";
        public const string EVENT_NAME_CONNECT_GAMESERVER = "Connect_GameServer";
        public const string EVENT_NAME_LOGIN_GAMESERVER = "Login_GameServer";
        public const string EVENT_NAME_LOAD_RESOURCE = "Load_Resource";

        /// <summary>
        /// Feature-area names, one per ship type or game system. Unlike the action names around
        /// them, these values are single words with no underscores.
        /// </summary>
        public const string EVENT_NAME_GUILD = "Guild";
        public const string EVENT_NAME_MOTHER_SHIP = "MotherShip";
        public const string EVENT_NAME_LABSHIP = "LabShip";
        public const string EVENT_NAME_EXPLORATIONSHIP = "ExplorationShip";
        public const string EVENT_NAME_MERCHANTSHIP = "MerchantShip";
        public const string EVENT_NAME_GUILDSHIP = "GuildShip";
        public const string EVENT_NAME_ENERGYSHIP = "EnergyShip";
        public const string EVENT_NAME_SHIP_BATTLESHIP = "BattleShip";
        public const string EVENT_NAME_LINUP = "LineUp";
        public const string EVENT_NAME_DAILY_TASK = "DailyTask";
        public const string EVENT_NAME_ACHIEVEMENT = "Achievement";
        public const string EVENT_NAME_FRIEND = "Friend";
        public const string EVENT_NAME_PLAYBACK = "Playback";
        public const string EVENT_NAME_SPELL_SKILL = "SpellSkill";

        public const string EVENT_NAME_CHANGE_PLAYER_NAME = "Change_Player_Name";
        public const string EVENT_NAME_BATTLE_BEGIN = "Battle_Begin";
        public const string EVENT_NAME_BATTLE_END = "Battle_End";

        /// <summary>
        /// Tutorial step names, each a separate event rather than one event with a step parameter.
        /// </summary>
        public const string EVENT_NAME_TUITION_DONE = "Tuition_Done";
        public const string EVENT_NAME_TUITION_SPLASH_BATTLE = "Tuition_Splash_Battle";
        public const string EVENT_NAME_TUITION_SECOND_BATTLE = "Tuition_Second_Battle";
        public const string EVENT_NAME_TUITION_LEAGUE_UPGRADE = "Tuiton_League_Upgrade";
        public const string EVENT_NAME_TUITION_OPEN_BOX = "Tuition_Open_Box";
        public const string EVENT_NAME_TUITION_BATTLE_SHIP_TAKUP = "Tuition_BattleShip_Takeup";
        public const string EVENT_NAME_TUITION_THIRD_BATTLE = "Tuition_Third_Battle";
        public const string EVENT_NAME_TUITION_MAIN_QUEST = "Tuition_Main_Quest";

        public const string EVENT_NAME_LEAGUE = "League";

        public const string EVENT_NAME_ENTER_CHAT = "Enter_Chat";
        public const string EVENT_NAME_PLAYER_LEVELUP = "Player_LevelUp";
        public const string EVENT_NAME_NETWORK = "NetWork";
        public const string EVENT_NAME_REBOOT_GAME = "RebootGame";
        public const string EVENT_NAME_EXCEPTION = "Exception";

        /// <summary>
        /// Download names for asset bundles and the check list. Their First_ counterparts follow
        /// below.
        /// </summary>
        public const string EVENT_NAME_ASSETBUNDLE_DOWNLOAD = "Assetbundle_Download";
        public const string EVENT_NAME_CHECKLIST_DOWNLOAD = "Checklist_Download";

        public const string EVENT_NAME_EXIT = "Exit";
        
        /// <summary>
        /// First_ variants of the two download names above. They are kept as distinct values so
        /// they can be reported apart from the repeatable ones.
        /// </summary>
        public const string EVENT_NAME_FIRST_CHECKLIST_DOWNLOAD = "First_Checklist_Download";
        public const string EVENT_NAME_FIRST_ASSETBUNDLE_DOWNLOAD = "First_Assetbundle_Download";

        public const string EVENT_NAME_FIRST_LOGIN_SDK = "First_Login_SDK";
        public const string EVENT_NAME_FIRST_CHECK_LOGIN = "First_CheckLogin";
        public const string EVENT_NAME_FIRST_CONNECT_GAMESERVER = "First_Connect_GameServer";
        public const string EVENT_NAME_FIRST_LOGIN_GAMESERVER = "First_Login_GameServer";
        /// <summary>
        /// Query and account-binding names that exist only in a First_ form in this class.
        /// </summary>
        public const string EVENT_NAME_FIRST_QUERY_BATTLESHIP_LIST = "First_Query_BattleShip_List";
        public const string EVENT_NAME_FIRST_QUERY_LINEUP_INFO = "First_Query_Lineup_Info";
        public const string EVENT_NAME_FIRST_QUERY_DONATION_INFO = "First_Query_Donation_Info";
        public const string EVENT_NAME_FIRST_BIND_THIRD_PARTY_ACCOUNT = "First_Bind_Third_Party_Account";
        public const string EVENT_NAME_FIRST_QUERY_THIRD_PARTY_USER_INFO = "First_Query_Third_Party_User_Info";

        /// <summary>
        /// First_ loading-stage names, ending with entering the home town. First_Load_Resource
        /// pairs with Load_Resource above.
        /// </summary>
        public const string EVENT_NAME_FIRST_LOAD_COMMON_RESOURCE = "First_Load_Common_Resource";
        public const string EVENT_NAME_FIRST_LOAD_SEA_SURFACE_IN_HOMETOWN = "First_Load_SeaSurface_In_Hometown";
        public const string EVENT_NAME_FIRST_LOAD_FUNCTION_SHIPS = "First_Load_Function_Ships";
        public const string EVENT_NAME_FIRST_LOAD_BATTLE_SHIPS_IN_FORMATION = "First_Load_Battle_Ships_In_Formation";
        public const string EVENT_NAME_FIRST_LOAD_UITOWNHUD = "First_Load_UITownhud";
        public const string EVENT_NAME_FIRST_LOAD_RESOURCE = "First_Load_Resource";
        public const string EVENT_NAME_FIRST_ENTER_HOMETOWN = "First_Enter_Hometown";
    }
}
