/*
 * Reads shop settings from a hashtable. ShopInfo looks for a "support" table and passes it to its
 * nested Support, which collects the view names, the engineer prices and the engineer maximum.
 * ShopInfoProtype keeps a ShopInfo inside a Unity ScriptableObject.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Telnenex.SailCraft.Utils;
using UnityEngine;

namespace Telnenex.SailCraft.Structs
{
    [System.Serializable]
    public class ShopInfo
    {
        [System.Serializable]
        public class Support
        {
            public List<string> _support_list = new List<string>();
            public int _engineer_max;
            public List<int> _engineer_price_list = new List<int>();

            public Support()
            {
            }

            /// <summary>
            /// Needs a "view" list and an "engineer" table holding a "price" list; the as casts
            /// give null when one is missing or of another type, and then Count throws. The lists
            /// are added to and never cleared, so calling Load twice doubles their entries.
            /// </summary>
            public void Load(Hashtable tb)
            {
                ArrayList views = tb["view"] as ArrayList;
                for (int i = 0; i < views.Count; i++)
                {
                    string view = views[i].ToString();
                    _support_list.Add(view);
                }
                Hashtable engineer_list = tb["engineer"] as Hashtable;
                ArrayList prices = engineer_list["price"] as ArrayList;
                for (int i = 0; i < prices.Count; i++)
                {
                    // Convert.ToInt32 takes boxed numbers of any numeric type and also numeric
                    // strings.
                    int price = System.Convert.ToInt32(prices[i]);
                    _engineer_price_list.Add(price);
                }
                _engineer_max = Utils.Utils.LoadInt(engineer_list, "max");
            }
        }

        public Support _support = new Support();

        public ShopInfo()
        {
        }

        public void Load(Hashtable tb)
        {
            // Without a "support" key, _support keeps its empty lists and an engineer maximum of
            // 0.
            if (!tb.ContainsKey("support"))
            {
                return;
            }
            Hashtable support = tb["support"] as Hashtable;
            _support.Load(support);
        }
    }

    public class ShopInfoProtype : ScriptableObject
    {
        public ShopInfo _data = new ShopInfo();
    }

}
