/*
 * Holds one shop row. Load copies the scalar columns and reads the price as either one number or a
 * list; the shield-only columns are read just when the view type is "shield". GetPrice then picks
 * a price by mother ship level, or returns the single price for every level.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    [Serializable]
    public class ShopProtype : Protype
    {
        /// <summary>
        /// 船厂编号
        /// </summary>
        public int _id;

        /// <summary>
        /// 船舰样式，矿场样式，中转站样子，盾牌样式
        /// </summary>
        public string _view_type;

        /// <summary>
        /// 中转站样本
        /// </summary>
        public string _view;

        /// <summary>
        /// 船厂类型
        /// </summary>
        public string _name;

        /// <summary>
        /// 消耗类型,1，2，3，4表示资源类型，5表示功勋点，6表示荣誉，7表示vp, -1表示免费,因为原来取值都是从1开始的，0是资源消耗类型
        /// </summary>
        public int _costtype;

        /// <summary>
        /// 船舰造价，以及等级列表，1级，2级，3级，4级（A）；护盾服务（A，B，C）
        /// </summary>
        public List<float> _price;

        /// <summary>
        /// 船舰最长建造时长，矿场容量，数量，每天服务器拉取货物转移，限制，数量
        /// </summary>
        public int _max;

        /// <summary>
        /// 暂时保留，后期用到时
        /// </summary>
        public int _protect;

        /// <summary>
        /// 保护服务
        /// </summary>
        public int _cd;

        /// <summary>
        /// 维修加速
        /// </summary>
        public int _vip;

        /// <summary>
        /// 详细说明
        /// </summary>
        public string _desc_long;

        /// <summary>
        /// 简述
        /// </summary>
        public string _desc_short;

        public ShopProtype()
        {
        }

        public override void Load(Hashtable tb)
        {
            _id = Utils.Utils.LoadInt(tb, "id");
            _view_type = Utils.Utils.LoadString(tb, "viewtype");
            _view = Utils.Utils.LoadString(tb, "view");
            _name = Utils.Utils.LoadString(tb, "name");
            _costtype = Utils.Utils.LoadInt(tb, "costtype");
            _desc_long = Utils.Utils.LoadString(tb, "explainlong");
            _desc_short = Utils.Utils.LoadString(tb, "explainshort");
            _price = new List<float>();
            // The price column can be a single boxed number or an ArrayList; a missing or null
            // price fails the ValueType check, the as cast then gives null, and Count throws.
            var temp = tb["price"];
            if (temp is ValueType)
            {
                // A single value becomes a one-entry list, which GetPrice treats as one price for
                // every level.
                _price.Add(Convert.ToSingle(temp));
            }
            else
            {
                ArrayList price = temp as ArrayList;
                for (int isr = 0; isr < price.Count; isr++)
                {
                    _price.Add(Convert.ToSingle(price[isr]));
                }
            }
            _max = Utils.Utils.LoadInt(tb, "max");
            // Only shield rows read protect, cd and vip; other rows leave those fields at 0, or at
            // their old values if the object is loaded again.
            if (_view_type == "shield")
            {
                _protect = Utils.Utils.LoadInt(tb, "protect");
                _cd = Utils.Utils.LoadInt(tb, "cd");
                _vip = Utils.Utils.LoadInt(tb, "vip");
            }
        }

        /// <summary>
        /// With one price, every level returns it. Otherwise level n uses index n - 1: for prices
        /// [100, 200, 300], level 2 gives 200. A level of 0, or a level above the list's count,
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public float GetPrice(int motherShipLevel = 1)
        {
            float price = 0;
            if (_price.Count == 1)
            {
                price = _price[0];
            }
            else
            {
                price = _price[motherShipLevel - 1];
            }
            return price;
        }
    }
}
