/*
 * Reads chest definitions from hashtables: display keys, card counts and colour weights, gold
 * range, opening sound, appearance bundle and prefab, and a list of guaranteed extra ships. Each
 * ExtraShipStructure holds a ship code and count, and resolves its ship prototype from DataBase
 * each time Protype is read. ChestProtype sums the ship counts while loading so callers need not
 * total them.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Db;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// 额外船只获得数据
    /// * 每个宝箱可能出现若干个额外的船只
    /// </summary>
    public class ExtraShipStructure
    {
        public ExtraShipStructure()
        { 
        }

        /// <summary>
        /// 船只代号
        /// </summary>
        public string ShipCode
        {
            get;
            private set;
        }
        public int Count
        {
            get;
            private set;
        }
        /// <summary>
        /// Looked up anew on every access; an empty or missing code gives null without querying
        /// DataBase.
        /// </summary>
        public BattleShipProtype Protype
        {
            get
            {
                if (!string.IsNullOrEmpty(ShipCode))
                {
                    return DataBase.Instance.GetBattleShipProtypeByShipCode(ShipCode);
                }

                return null;
            }
        }

        /// <summary>
        /// Keys are ship_code and number.
        /// </summary>
        public void Load(Hashtable tb)
        {
            ShipCode = Utils.Utils.LoadString(tb, "ship_code");
            Count = Utils.Utils.LoadInt(tb, "number");
        }
    }

    [Serializable]
    public class ChestProtype : Protype
    {
        public string Id
        {
            get;
            private set;
        }

        public string NameKey
        {
            get;
            private set;
        }

        public string Color
        {
            get;
            private set;
        }

        public string Icon
        {
            get;
            private set;
        }

        public string ChestEffectIcon;

        public string SoundEffect
        {
            get;
            private set;
        }

        public int LeagueLevelDepended
        {
            get;
            private set;
        }


        public int TotalCardCount
        {
            get;
            private set;
        }

        public int TotalCardTypeCount
        {
            get;
            private set;
        }

        public int OrangeCardWeight
        {
            get;
            private set;
        }

        public int VioletCardWeight
        {
            get;
            private set;
        }

        public int BlueCardWeight
        {
            get;
            private set;
        }

        public int MinGold
        {
            get;
            private set;
        }

        public int MaxGold
        {
            get;
            private set;
        }

        public string AppearanceBundleName
        {
            get;
            private set;
        }

        public string AppearancePrefabName
        {
            get;
            private set;
        }

        public int TotalExtraShipCount
        {
            get;
            private set;
        }

        /// <summary>
        /// 额外出现的船只数据
        /// </summary>
        public ExtraShipStructure[] ExtraShips;

        public string CardOutputLimitColor
        {
            get;
            private set;
        }

        /// <summary>
        /// Values are read with the Utils loaders; ChestEffectIcon is a plain public field, unlike
        /// the private-set properties.
        /// </summary>
        public override void Load(Hashtable tb)
        {
            Id = Utils.Utils.LoadString(tb, "id");
            NameKey = Utils.Utils.LoadString(tb, "name_key");
            Color = Utils.Utils.LoadString(tb, "color");
            Icon = Utils.Utils.LoadString(tb, "icon");
            ChestEffectIcon = Utils.Utils.LoadString(tb, "chest_effect_icon");

            LeagueLevelDepended = Utils.Utils.LoadInt(tb, "depend_on_league_level");
            TotalCardCount = Utils.Utils.LoadInt(tb, "total_card_count");
            TotalCardTypeCount = Utils.Utils.LoadInt(tb, "total_card_type_count");

            OrangeCardWeight = Utils.Utils.LoadInt(tb, "orange_card_weight");
            VioletCardWeight = Utils.Utils.LoadInt(tb, "violet_card_weight");
            BlueCardWeight = Utils.Utils.LoadInt(tb, "blue_card_weight");

            MinGold = Utils.Utils.LoadInt(tb, "min_gold");
            MaxGold = Utils.Utils.LoadInt(tb, "max_gold");

            SoundEffect = Utils.Utils.LoadString(tb, "open_chest_sound_effect");

            CardOutputLimitColor = Utils.Utils.LoadString(tb, "card_output_limit_color");

            // Bundle and prefab names come from the nested appearance table rather than the top
            // level.
            Hashtable appearanceTb = Utils.Utils.LoadHashtable(tb, "appearance");
            AppearanceBundleName = Utils.Utils.LoadString(appearanceTb, "bundle_name");
            AppearancePrefabName = Utils.Utils.LoadString(appearanceTb, "prefab_name");

            // The guarantee list becomes ExtraShips, one entry per element, and
            // TotalExtraShipCount adds up their counts: two entries with number 2 and 1 give 3.
            ArrayList guarantee = Utils.Utils.LoadArrayList(tb, "guarantee");
            if (guarantee != null)
            {
                TotalExtraShipCount = 0;
                ExtraShips = new ExtraShipStructure[guarantee.Count];
                for( int i = 0; i < guarantee.Count; ++i)
                {
                    ExtraShips[i] = new ExtraShipStructure();
                    ExtraShips[i].Load(guarantee[i] as Hashtable);
                    TotalExtraShipCount += ExtraShips[i].Count;
                }
            }
            else
            {
                // Without a guarantee list ExtraShips is an empty array, never null, and
                // TotalExtraShipCount is not touched, so it keeps its previous value (zero on a
                // fresh object).
                ExtraShips = new ExtraShipStructure[0];
            }
        }
    }
}
