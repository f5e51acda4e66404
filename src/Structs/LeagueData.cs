/*
 * Holds one league's settings read from a row Hashtable, with every value set once in Load through
 * private setters. Plain numbers and names come straight from top-level keys. The donation,
 * reward, medal and victory sections are each pulled out as a nested Hashtable and handed to their
 * own struct decoder. The ship list is turned into a string array. Until Load runs, every property
 * keeps its default: zero for numbers and null for names and sections.
 */
using System;
using System.Collections;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.Structs
{
    /// <summary>
    /// One league, a row of the LeagueData table. Id is the league level, starting at 1. Name and
    /// NickName are localization keys; the icon fields are sprite, texture or effect names.
    /// </summary>
    [Serializable]
    public class LeagueData : Protype
    {
        /// <summary>
        /// Leaves every property at its default, so the object only holds league data once Load has
        /// been called with a row table.
        /// </summary>
        public LeagueData()
        {
        }

        public int Id
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string NickName
        {
            get;
            private set;
        }

        public string Icon
        {
            get;
            private set;
        }

        public string IconSmall
        {
            get;
            private set;
        }

        public string IconSmallWithFill
        {
            get;
            private set;
        }

        public string IconEffect
        {
            get;
            private set;
        }

        public string LeagueSettlementIconEffect
        {
            get;
            private set;
        }

        public string BattleSettlementIconEffect
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from its own key, independent of Id, so nothing in this class ties the shown grade
        /// to the level.
        /// </summary>
        public int LeagueDisplayGrade
        {
            get;
            private set;
        }

        public int RangeFrom
        {
            get;
            private set;
        }

        public int PromotionLine
        {
            get;
            private set;
        }

        /// <summary>
        /// Callers can loop over this without a null check once Load has run.
        /// </summary>
        public string[] UnlockShips
        {
            get;
            private set;
        }

        /// <summary>
        /// The only fractional setting, read with LoadFloat rather than LoadInt.
        /// </summary>
        public float ChestOutputFactor
        {
            get;
            private set;
        }

        public int GoldGainTimesDaily
        {
            get;
            private set;
        }

        public int HonorGainTimesDaily
        {
            get;
            private set;
        }

        public int DailyDonationLimit
        {
            get;
            private set;
        }

        public MaxDonationCountStruct MaxDonateCount
        {
            get;
            private set;
        }

        public RequestDonationSizeStruct RequestDonateSize
        {
            get;
            private set;
        }

        public DonateCardExpStruct DonateCardExp
        {
            get;
            private set;
        }

        public DonateCardGoldStruct DonateCardGold
        {
            get;
            private set;
        }

        public PromotionRewardStruct PromotionReward
        {
            get;
            private set;
        }

        public PromotionRewardStruct SeasonReward
        {
            get;
            private set;
        }

        /// <summary>
        /// The property carries its type's name, so in Load the name SeasonMedalAdjustStruct
        /// resolves to the property or to the type as each use needs, by the usual C# rule for a
        /// member named like its type.
        /// </summary>
        public SeasonMedalAdjustStruct SeasonMedalAdjustStruct
        {
            get;
            private set;
        }

        public PvpVictoryRewardStruct PvpVictoryRewards
        {
            get;
            private set;
        }

        /// <summary>
        /// The donation, reward and medal sections are nested tables of their own; UnlockShips is
        /// empty without an "unlock_ships" list.
        /// </summary>
        public override void Load(Hashtable tb)
        {
            // The order of these assignments does not matter: each reads its own key and none uses
            // a value set earlier.
            Id = Utils.Utils.LoadInt(tb, "id");
            Name = Utils.Utils.LoadString(tb, "name");
            NickName = Utils.Utils.LoadString(tb, "nick_name");
            Icon = Utils.Utils.LoadString(tb, "icon");
            IconSmall = Utils.Utils.LoadString(tb, "icon_small");
            IconSmallWithFill = Utils.Utils.LoadString(tb, "icon_small_with_fill");
            IconEffect = Utils.Utils.LoadString(tb, "icon_effect");
            LeagueSettlementIconEffect = Utils.Utils.LoadString(tb, "league_settlement_icon_effect");
            BattleSettlementIconEffect = Utils.Utils.LoadString(tb, "battle_settlement_icon_effect");
            LeagueDisplayGrade = Utils.Utils.LoadInt(tb, "league_display_grade");
            RangeFrom = Utils.Utils.LoadInt(tb, "range_from");
            PromotionLine = Utils.Utils.LoadInt(tb, "promotion_line");
            ChestOutputFactor = Utils.Utils.LoadFloat(tb, "chest_output_factor");
            GoldGainTimesDaily = Utils.Utils.LoadInt(tb, "gold_gain_times_daily");
            HonorGainTimesDaily = Utils.Utils.LoadInt(tb, "honor_gain_times_daily");
            DailyDonationLimit = Utils.Utils.LoadInt(tb, "daily_donation_limit");
            // Each section takes two steps: LoadHashtable picks the nested table under its key,
            // then the struct's static decoder builds the value from that table.
            MaxDonateCount = MaxDonationCountStruct.DecodeDataStruct(Utils.Utils.LoadHashtable(tb, "max_donate_count"));
            RequestDonateSize = RequestDonationSizeStruct.DecodeDataStuct(Utils.Utils.LoadHashtable(tb, "request_donate_size"));
            DonateCardExp = DonateCardExpStruct.DecodeDataStruct(Utils.Utils.LoadHashtable(tb, "donate_card_exp"));
            DonateCardGold = DonateCardGoldStruct.DecodeDataStruct(Utils.Utils.LoadHashtable(tb, "donate_card_gold"));
            PromotionReward = PromotionRewardStruct.DecodePromotionRewardStruct(Utils.Utils.LoadHashtable(tb, "promotion_reward"));
            // The same decoder and struct serve both the promotion and the season reward; only the
            // source key differs.
            SeasonReward = PromotionRewardStruct.DecodePromotionRewardStruct(Utils.Utils.LoadHashtable(tb, "season_reward"));
            SeasonMedalAdjustStruct = SeasonMedalAdjustStruct.DecodeDataStruct(Utils.Utils.LoadHashtable(tb, "season_medal_adjust"));
            PvpVictoryRewards = PvpVictoryRewardStruct.DecodeDataStruct(Utils.Utils.LoadHashtable(tb, "pvp_victory_rewards"));

            // The list is checked for null before conversion, so ConvertArrayListToStringArray is
            // only ever given a real list.
            ArrayList unlockShips = Utils.Utils.LoadArrayList(tb, "unlock_ships");
            UnlockShips = unlockShips != null ? Utils.Utils.ConvertArrayListToStringArray(unlockShips) : new string[0];
        }
    }
}
