/*
 * Turns time amounts and Unix second timestamps into localized display strings and DateTime
 * values. The enum-based GetTimeBeforeString picks a localized template by unit and count. The
 * seconds-based helpers build a TimeSpan and let GetTimeSpanString show up to two units, starting
 * from the largest nonzero one. Timestamp strings become ticks by appending seven zeros and are
 * added to the 1970 epoch, in local or UTC form. GetChangeTime and GetTimeOffset compare that
 * result against the current local time.
 */
using System;
using Telnenex.SailCraft.Localization;
using UnityEngine;

namespace Telnenex.SailCraft.Common
{
    public class TimeUtils
    {
        //time type
        public enum EnumTimeType
        {
            Sec = 1,
            Min = 2,
            Hour = 3,
            Day = 4,
            Month = 5,
            Year = 6
        }

        /// <summary>
        /// A count above 1 uses a numbered template, exactly 1 uses a singular phrase, and 0 or a
        /// negative count falls back to the just-now text; for seconds, 1 also maps to just-now.
        /// For example, (5, Min) fills the minutes template with 5, while (0, Year) returns
        /// just-now.
        /// </summary>
        public static string GetTimeBeforeString(int timeBefore, EnumTimeType timeType)
        {
            switch (timeType)
            {
                case EnumTimeType.Sec:
                    if (timeBefore > 1)
                    {
                        return string.Format(MyLocalization.GetString("text_seconds_before_template"), timeBefore);
                    }
                    if (timeBefore == 1)
                    {
                        return MyLocalization.GetString("text_just_right_now");
                    }
                    return MyLocalization.GetString("text_just_right_now");

                case EnumTimeType.Min:
                    if (timeBefore > 1)
                    {
                        return string.Format(MyLocalization.GetString("text_minutes_before_template"), timeBefore);
                    }
                    if (timeBefore == 1)
                    {
                        return MyLocalization.GetString("text_one_minute_before");
                    }
                    return MyLocalization.GetString("text_just_right_now");

                case EnumTimeType.Hour:
                    if (timeBefore > 1)
                    {
                        return string.Format(MyLocalization.GetString("text_hours_before_template"), timeBefore);
                    }
                    if (timeBefore == 1)
                    {
                        return MyLocalization.GetString("text_one_hour_before");
                    }
                    return MyLocalization.GetString("text_just_right_now");

                case EnumTimeType.Day:
                    if (timeBefore > 1)
                    {
                        return string.Format(MyLocalization.GetString("text_days_before_template"), timeBefore);
                    }
                    if (timeBefore == 1)
                    {
                        return MyLocalization.GetString("text_one_day_before");
                    }
                    return MyLocalization.GetString("text_just_right_now");

                case EnumTimeType.Month:
                    if (timeBefore > 1)
                    {
                        return string.Format(MyLocalization.GetString("text_monthes_before_template"), timeBefore);
                    }
                    if (timeBefore == 1)
                    {
                        return MyLocalization.GetString("text_one_month_before");
                    }
                    return MyLocalization.GetString("text_just_right_now");

                case EnumTimeType.Year:
                    if (timeBefore > 1)
                    {
                        return string.Format(MyLocalization.GetString("text_years_before_template"), timeBefore);
                    }
                    if (timeBefore == 1)
                    {
                        return MyLocalization.GetString("text_one_year_before");
                    }
                    return MyLocalization.GetString("text_just_right_now");

                default:
                    return MyLocalization.GetString("text_just_right_now");
            }
        }


        public static long GetTimeStamp()
        {
            // Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional
            // seconds rather than truncating them.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        }

        public static long GetTimeStampInMilliseconds()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
        }

        /// <summary>
        ///     根据时间戳返回本地时间
        /// </summary>
        public static DateTime GetLocalTime(string timeStamp)
        {
            // The epoch is converted to local time, so adding the elapsed span gives a local
            // wall-clock time.
            DateTime timeStampStartTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // Appending seven zeros multiplies the seconds by 10,000,000 to get 100-nanosecond
            // ticks; for example "60" becomes 600000000 ticks, which is one minute. long.Parse
            // throws on non-numeric text or overflow.
            long lTime = long.Parse(timeStamp + "0000000");
            var toNow = new TimeSpan(lTime);
            return timeStampStartTime.Add(toNow);
        }

        public static DateTime GetUtcTime(string timeStamp)
        {
            // Uses the same tick conversion as GetLocalTime, but the epoch is not converted, so
            // the result is the UTC wall-clock value.
            var timeStampStartTime = new DateTime(1970, 1, 1);
            long lTime = long.Parse(timeStamp + "0000000");
            var toNow = new TimeSpan(lTime);
            return timeStampStartTime.Add(toNow);
        }

        /// <summary>
        /// Shows at most two adjacent units, starting from the largest nonzero one: days with
        /// hours, hours with minutes, or minutes with seconds, and a zero lower unit is dropped.
        /// For example, 1 day 0 h 30 min gives only the day template with 1. A span of 2 min 5 s
        /// gives the minute-second template.
        /// </summary>
        public static string GetTimeSpanString(TimeSpan span, bool isShowSecond = true)
        {
            if (span.Days > 0)
            {
                if (span.Hours > 0)
                {
                    return string.Format(MyLocalization.GetString("text_timespan_day_hour_template"), span.Days,
                        span.Hours);
                }
                return string.Format(MyLocalization.GetString("text_timespan_day_template"), span.Days);
            }


            if (span.Hours > 0)
            {
                if (span.Minutes > 0)
                {
                    return string.Format(MyLocalization.GetString("text_timespan_hour_minute_template"), span.Hours,
                        span.Minutes);
                }
                return string.Format(MyLocalization.GetString("text_timespan_hour_template"), span.Hours);
            }


            if (span.Minutes > 0)
            {
                // With seconds hidden, 3 min 40 s shows only 3 minutes.
                if (isShowSecond)
                {
                    if (span.Seconds > 0)
                    {
                        return string.Format(MyLocalization.GetString("text_timespan_minute_second_template"),
                            span.Minutes, span.Seconds);
                    }
                    return string.Format(MyLocalization.GetString("text_timespan_minute_template"), span.Minutes);
                }
                else
                {
                    return string.Format(MyLocalization.GetString("text_timespan_minute_template"), span.Minutes);
                }
            }
            // Spans under a minute, and negative spans, reach this point. They show the seconds,
            // or a fixed one-minute text when seconds are hidden, so the result never reads as
            // zero minutes.
            if (isShowSecond)
            {
                return string.Format(MyLocalization.GetString("text_timespan_second_template"), span.Seconds);
            }
            return string.Format(MyLocalization.GetString("text_timespan_minute_template"),1);
        }

        #region 根据比较当前时间结果和后期时间，返回文字显示

        public static string GetTimeString(int seconds)
        {
            // A negative input is clamped to zero, which reaches the seconds template with 0.
            if (seconds < 0)
                seconds = 0;
            var span = new TimeSpan(0, 0, seconds);
            return GetTimeSpanString(span);
        }

        public static string GetTimeBeforeString(int seconds)
        {
            if (seconds < 0)
                seconds = 0;
            var span = new TimeSpan(0, 0, seconds);
            // The GetTimeSpanString text is then wrapped in a "before" template.
            string time = GetTimeSpanString(span);
            return string.Format(MyLocalization.GetString("text_timespan_before_template"), time);
        }

        /// <summary>
        ///     获得多少之间之前，多少时间之后
        /// </summary>
        public static string GetChangeTime(string timespan)
        {
            // Elapsed time since the timestamp, with seconds hidden. A future timestamp gives a
            // negative span whose parts are all at most zero, so the result falls through to the
            // one-minute text.
            DateTime start = GetLocalTime(timespan);
            DateTime end = DateTime.Now;
            TimeSpan span = end - start;
            return GetTimeSpanString(span, false);
        }

        /// <summary>
        ///     获得距离现在时间差
        /// </summary>
        public static string GetTimeOffset(string timespan)
        {
            // The reverse of GetChangeTime: time left until the timestamp. A past timestamp
            // likewise gives the one-minute text.
            DateTime start = GetLocalTime(timespan);
            DateTime end = DateTime.Now;
            TimeSpan span = start - end;
            return GetTimeSpanString(span, false);
        }

        #endregion
    }
}
