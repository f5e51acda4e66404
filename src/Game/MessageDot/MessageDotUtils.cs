/*
 * Defines the string keys of the two-level dot system. MessageDot splits each key at the first
 * dot: the part before the dot is the parent key and the whole string is the sub key.
 * Notification_Name is the shared notification MessageDot posts alongside each key-specific one.
 */
using MELVITIA.Neton;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Game.Common;

namespace Telnenex.SailCraft.Game.MessageDot
{
    public class MessageDotUtils
    {
        /// <summary>
        /// Subscribers should use this constant so they match the exact string MessageDot posts.
        /// </summary>
        public const string Notification_Name = "MessagetDot";

        //Mail
        public const string Mail_Key = "mail";
        public const string Mail_AttackLog_Key = "mail.attacklog";
        public const string Mail_InBox_Key = "mail.inbox";
  
        //Task
        public const string Task_Key = "task";
        public const string Task_Achievement_Key = "task.achievement";
        public const string Task_Mission_Key = "task.mission";
        
        //Fleet
        public const string Fleet_Key = "fleet";
        public const string Fleet_Ship_List_Key = "fleet.shiplist";
        public const string Fleet_Ship_New_Key = "fleet.new";

        //Shop
        public const string Shop_Key = "shop";
        public const string Shop_Support_Key = "shop.support";
        public const string Shop_BattleShip_Key = "shop.battleship";
        public const string Shop_BuyRestrictChest_Key = "shop.restrictches";

        //Friend
        public const string Friend_Key = "friend";
        public const string Friend_Apply_Key = "friend.apply";

        //Guild
        public const string Guild_Key = "guild";
        public const string Guild_Notify_Key = "guild.notify";

        // Notice
        public const string Notice_Key = "notice";
        public const string Notice_New_Key = "notice.new";

        //Gifts
        public const string GiftsPackage_Changed = "giftspackage.changed";

        // League message dot
        public const string League_Promotion_Reward_Key = "league.promotionreward";
        public const string League_Settlement_Reward_Key = "league.settlementreward";

        public static void RefreshShopMessageDot()
        {
        }

    }
}
