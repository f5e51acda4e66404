/*
 * Tracks notification dots on two levels. A parent key such as mail owns sub keys such as
 * mail.inbox, each stored as 0 or 1 in mDictMessage under the parent. LoadMessageDot maps server
 * flags to EnableDotStatus and DisableDotStatus calls. Those post notifications for each sub key
 * that changes, and for the parent when its combined status changes. A parent counts as lit while
 * any of its sub keys is 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Telnenex.SailCraft.Notification;
using Telnenex.SailCraft.Game.Shop;
using Telnenex.SailCraft.Utils;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.Common;


namespace Telnenex.SailCraft.Game.MessageDot
{
    public class MessageDot
    {
        /// <summary>
        /// Raw noticedot value from the server, narrowed from long to int. It is kept as a number
        /// and is not turned into a dot here.
        /// </summary>
        public int noticeTime;

        //二级Dot,处理二级红点叠加问题
        private Dictionary<string, Dictionary<string, int>> mDictMessage = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// Each section is applied only when its key is present, so absent keys leave the earlier
        /// dot state alone. A flag of 1 enables a dot and any other value disables it. friend.apply
        /// can be set by both the mail table and the top-level frienddot key; the top-level one is
        /// processed later and wins. tb must be non-null.
        /// </summary>
        public void LoadMessageDot(Hashtable tb)
        {
            if (tb.ContainsKey("mail"))
            {
                Hashtable mailDot = tb["mail"] as Hashtable;
                LoadMailBox(mailDot);
            }
            
            if (tb.ContainsKey("amdot"))
            {
                int amdot = Utils.Utils.LoadInt(tb, "amdot");
                if (amdot == 1)
                {
                    EnableDotStatus("task.achievement");
                }
                else
                {
                    DisableDotStatus("task.achievement");
                }
            }

            if (tb.ContainsKey("dtdot"))
            {
                int dtdot = Utils.Utils.LoadInt(tb, "dtdot");
                if (dtdot == 1)
                {
                    EnableDotStatus("task.mission");
                }
                else
                {
                    DisableDotStatus("task.mission");
                }
            }

            if (tb.ContainsKey("frienddot"))
            {
                int frienddot = Utils.Utils.LoadInt(tb, "frienddot");
                if (frienddot == 1)
                {
                    EnableDotStatus("friend.apply");
                }
                else
                {
                    DisableDotStatus("friend.apply");
                }
            }

            if (tb.ContainsKey("guild_dot"))
            {
                // guild_dot, special_chest and league_dot are nested tables; only their named
                // flags are read.
                Hashtable guildDot = Utils.Utils.LoadHashtable(tb, "guild_dot");
                int guild_notify_dot_message = Utils.Utils.LoadInt(guildDot, "guild_notify_dot_message");
                if (guild_notify_dot_message == 1)
                {
                    EnableDotStatus("guild.notify");
                }
                else
                {
                    DisableDotStatus("guild.notify");
                }

            }

            if (tb.ContainsKey("noticedot"))
            {
                noticeTime = (int)Utils.Utils.LoadLong(tb, "noticedot", 0);
            }

            if (tb.ContainsKey("special_chest"))
            {
                Hashtable cbDot = Utils.Utils.LoadHashtable(tb, "special_chest");
                int chestDot = Utils.Utils.LoadInt(cbDot, "chest_dot", 0);
                if (chestDot == 1)
                {
                    EnableDotStatus("shop.restrictches");
                }
                else
                {
                    DisableDotStatus("shop.restrictches");
                }
            }

            if (tb.ContainsKey("league_dot"))
            {
                Hashtable leagueDot = Utils.Utils.LoadHashtable(tb, "league_dot");
                int promoteLeagueRewardDot = Utils.Utils.LoadInt(leagueDot, "promote_league_reward_dot");
                int leagueSeasonRewardDot = Utils.Utils.LoadInt(leagueDot, "league_season_reward_dot");
                if (promoteLeagueRewardDot == 1)
                {
                    EnableDotStatus("league.promotionreward");
                }
                else
                {
                    DisableDotStatus("league.promotionreward");
                }

                if (leagueSeasonRewardDot == 1)
                {
                    EnableDotStatus("league.settlementreward");
                }
                else
                {
                    DisableDotStatus("league.settlementreward");
                }
            }

            //舰队列表更新
            LoadShop(Utils.Utils.LoadHashtable(tb, "fresh_ship"));

        }

        /// <summary>
        /// Mail flags test &gt;= 1 rather than == 1, so a count such as 3 in inbox still lights
        /// mail.inbox.
        /// </summary>
        private void LoadMailBox(Hashtable tb)
        {
            if (tb.Contains("inbox"))
            {
                int inbox = Utils.Utils.LoadInt(tb, "inbox");
                if (inbox >= 1)
                {
                    EnableDotStatus("mail.inbox");
                }
                else
                {
                    DisableDotStatus("mail.inbox");
                }
            }

            if (tb.Contains("frienddot"))
            {
                int frienddot = Utils.Utils.LoadInt(tb, "frienddot");
                if (frienddot >= 1)
                {
                    EnableDotStatus("friend.apply");
                }
                else
                {
                    DisableDotStatus("friend.apply");
                }
            }
        }

        //批量舰队刷新管理
        private void LoadShop(Hashtable tb)
        {
            // A missing fresh_ship table leaves both the battleship dot and the shop refresh time
            // unchanged.
            if (tb == null)
                return;
            int fresh_ship_dot = Utils.Utils.LoadInt(tb, "fresh_ship_dot", 0);
            if (fresh_ship_dot == 1)
            {
                EnableDotStatus("shop.battleship");
            }
            else
            {
                DisableDotStatus("shop.battleship");
            }

            // The current timeToRefreshShip is the fallback, so when left_time_to_fresh is absent
            // the assignment below keeps the old value.
            int fleetTimeToRefresh = Utils.Utils.LoadInt(tb, "left_time_to_fresh", ShopData.Instance.timeToRefreshShip);
            ShopData.Instance.timeToRefreshShip = fleetTimeToRefresh;
        }

        /// <summary>
        /// Enabling a sub key sets it to 1 and posts two notifications: the shared
        /// Notification_Name one carrying the key, and one named by the key itself. This happens
        /// only on a 0 to 1 change, so repeated enables are silent. Enabling a bare parent key
        /// lights every sub key already registered under it, so a parent with no registered sub
        /// keys stays at 0. The method always returns 0.
        /// </summary>
        public int EnableDotStatus(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return 0;
            }
            // Only the first two dot-separated parts are inspected. The full key string, not just
            // its second part, is what gets stored in the sub dictionary.
            string[] array = key.Split(new char[] { '.' });
            if (!mDictMessage.ContainsKey(array[0]))
            {
                Dictionary<string, int> dictSubMessage = new Dictionary<string, int>();
                mDictMessage[array[0]] = dictSubMessage;
            }

            // The parent's status is sampled before and after the change, so the parent
            // notification is posted only when the combined status flips. Example: enabling
            // mail.inbox while mail.attacklog is already 1 posts for mail.inbox only.
            int oldStatus = GetDotStatus(array[0]);
            Dictionary<string, int> dictMessage = mDictMessage[array[0]];
            
            if (array.Length >= 2 && !string.IsNullOrEmpty(array[1]) )
            {
                if (!dictMessage.ContainsKey(key))
                {
                    dictMessage[key] = 0;
                }

                if (dictMessage[key] == 0)
                {
                    dictMessage[key] = 1;
                    NotificationCenter.GetInstance().PostNotification(MessageDotUtils.Notification_Name, key, 1);
                    NotificationCenter.GetInstance().PostNotification(key, 1);
                }
            }
            else
            {
                // Keys are copied into a new list first because values are written during the
                // loop, and writing through the live Keys enumeration would invalidate it.
                foreach (string subKey in new List<string>(dictMessage.Keys))
                {
                    if (dictMessage[subKey] == 0)
                    {
                        dictMessage[subKey] = 1;
                        NotificationCenter.GetInstance().PostNotification(MessageDotUtils.Notification_Name, subKey, 1);
                        NotificationCenter.GetInstance().PostNotification(subKey, 1);
                    }
                }
            }


            int newStatus = GetDotStatus(array[0]);

            if (newStatus != oldStatus)
            {
                NotificationCenter.GetInstance().PostNotification(MessageDotUtils.Notification_Name, array[0], newStatus);
                NotificationCenter.GetInstance().PostNotification(array[0], newStatus);
            }

            return 0;
        }

        /// <summary>
        /// For a sub key, returns its stored 0 or 1, or 0 if it was never set. For a parent key,
        /// returns 1 if any of its sub keys is 1, otherwise 0. An unknown parent gives 0.
        /// </summary>
        public int GetDotStatus(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return 0;
            }
            string[] array = key.Split(new char[] { '.' });
            if (mDictMessage.ContainsKey(array[0]))
            {
                Dictionary<string, int> dictSubMessage = mDictMessage[array[0]];
                if (array.Length >=2 && !string.IsNullOrEmpty(array[1]))
                {
                    if (dictSubMessage.ContainsKey(key))
                    {
                        return dictSubMessage[key];
                    }
                    return 0;
                }
                else
                {
                    foreach (KeyValuePair<string, int> pair in dictSubMessage)
                    {
                        if (pair.Value == 1)
                        {
                            return 1;
                        }
                    }
                }
            }

            return 0;
        }

        //需要清除，以免影响因为存在二级菜单的红点把二级菜单的红点刷掉 
        public void DisableDotStatus(string key)
        {
            // Mirrors EnableDotStatus: a sub key goes from 1 to 0 with both notifications, and a
            // bare parent key clears all its sub keys. Keys under a parent that was never enabled
            // are ignored, since no dictionary entry is created here.
            if (string.IsNullOrEmpty(key))
            {
                return ;
            }
            //判断此key处于几级key,删除本身或者处于同级的红点，父级菜单关联红点刷新  
            string[] array = key.Split(new char[] { '.' });
            if (mDictMessage.ContainsKey(array[0]))
            {
                Dictionary<string, int> dictMessage = mDictMessage[array[0]];
                int oldStatus = GetDotStatus(array[0]);
                if (array.Length >=2 && !string.IsNullOrEmpty(array[1]))
                {
                    if (dictMessage.ContainsKey(key) && dictMessage[key] == 1)
                    {
                        dictMessage[key] = 0;
                        NotificationCenter.GetInstance().PostNotification(MessageDotUtils.Notification_Name, key, 0);
                        NotificationCenter.GetInstance().PostNotification(key, 0);
                    }
                }
                else
                {
                    foreach (string subKey in new List<string>(dictMessage.Keys))
                    {
                        if (dictMessage[subKey] == 1)
                        {
                            dictMessage[subKey] = 0;
                            NotificationCenter.GetInstance().PostNotification(MessageDotUtils.Notification_Name, subKey, 0);
                            NotificationCenter.GetInstance().PostNotification(subKey, 0);
                        }
                    }
                }

                // Example: disabling mail.inbox while mail.attacklog is still 1 leaves mail at 1,
                // so no parent notification is posted.
                int newStatus = GetDotStatus(array[0]);

                if (newStatus != oldStatus)
                {
                    NotificationCenter.GetInstance().PostNotification(MessageDotUtils.Notification_Name, array[0], newStatus);
                    NotificationCenter.GetInstance().PostNotification(array[0], newStatus);
                }
                
            }
        }
    }
}
