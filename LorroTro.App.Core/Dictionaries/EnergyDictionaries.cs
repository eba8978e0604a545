/*
 * Turns the current local clock into start and end instants for six reporting periods, each
 * converted to UTC, and pairs each period with a localized hint and title.
 * GetDateTimesForDateRange picks the matching From and To properties and adds whether results are
 * bucketed hourly or daily. Every property reads DateTime.Now anew on each call, so the values
 * move with the clock and two calls can differ. The dates are built with an unspecified kind,
 * which ToUniversalTime treats as local time.
 */
using System;
using System.Collections.Generic;
using LorroTro.Api.Schema;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Dictionaries
{
    public static class EnergyDictionaries
    {
        public static DateTime LastSevenDaysFrom
        {
            get
            {
                // Local midnight at the start of today, moved back seven days; LastSevenDaysTo
                // ends at today's midnight, so the range covers the seven whole days before today.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(-7).ToUniversalTime();
            }
        }

        public static DateTime LastSevenDaysTo
        {
            get
            {
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).ToUniversalTime();
            }
        }

        public static DateTime LastThirtyDaysFrom
        {
            get
            {
                // Same pattern as the seven-day range, over the thirty whole days before today.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(-30).ToUniversalTime();
            }
        }

        public static DateTime LastThirtyDaysTo
        {
            get
            {
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).ToUniversalTime();
            }
        }

        public static DateTime LastTwentyFourHoursFrom
        {
            get
            {
                // Drops only the seconds, so minutes and fractions of a second stay: at 14:37:25.3
                // local this gives 14:37:00.3 one day earlier, while LastTwentyFourHoursTo gives
                // 14:00:00 today.
                return DateTime.Now.AddSeconds(-DateTime.Now.Second).AddHours(-24).ToUniversalTime();
            }
        }

        public static DateTime LastTwentyFourHoursTo
        {
            get
            {
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0).ToUniversalTime();
            }
        }

        public static DateTime ThisMonthFrom
        {
            get
            {
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0).ToUniversalTime();
            }
        }

        public static DateTime ThisMonthTo
        {
            get
            {
                // Midnight at the start of the month's last day; DaysInMonth yields 28 to 31 by
                // month and leap year, so in a leap-year February the day is 29.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), 0, 0, 0).ToUniversalTime();
            }
        }

        public static DateTime ThisWeekFrom
        {
            get
            {
                // DayOfWeek counts Sunday as 0, so subtracting it lands on the latest Sunday
                // midnight: on a Wednesday (3) this goes back three days, and on a Sunday it stays
                // today.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(0 - ((int)DateTime.Now.DayOfWeek)).ToUniversalTime();
            }
        }

        public static DateTime ThisWeekTo
        {
            get
            {
                // Adding 7 minus the weekday reaches the next Sunday midnight: four days ahead on
                // a Wednesday, seven days ahead on a Sunday.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).AddDays(7 - ((int)DateTime.Now.DayOfWeek)).ToUniversalTime();
            }
        }

        public static DateTime TodayFrom
        {
            get
            {
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0).ToUniversalTime();
            }
        }

        public static DateTime TodayTo
        {
            get
            {
                // Ends at 23:00 local, the start of the day's last hour.
                return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 0, 0).ToUniversalTime();
            }
        }

        /// <summary>
        /// Built once when the class is first used; the indexer throws KeyNotFoundException for any
        /// DateRange beyond the six listed.
        /// </summary>
        public static Dictionary<DateRange, string> Hints { get; } = new Dictionary<DateRange, string>
        {
            { DateRange.LastThirtyDays  ,Resources.HintUsedLastThirtyDays    },
            { DateRange.ThisMonth       ,Resources.HintUsedThisMonth         },
            { DateRange.LastSevenDays   ,Resources.HintUsedLastSevenDays     },
            { DateRange.ThisWeek        ,Resources.HintUsedThisWeek          },
            { DateRange.LastTwentyFourHours,Resources.HintUsedLastTwentyFourHours },
            { DateRange.Today,           Resources.HintUsedToday  }
        };

        public static Dictionary<DateRange, string> Titles { get; } = new Dictionary<DateRange, string>
        {
            { DateRange.LastThirtyDays  ,Resources.TitleLastThirtyDays    },
            { DateRange.ThisMonth       ,Resources.TitleThisMonth         },
            { DateRange.LastSevenDays   ,Resources.TitleLastSevenDays     },
            { DateRange.ThisWeek        ,Resources.TitleThisWeek          },
            { DateRange.LastTwentyFourHours,Resources.TitleLastTwentyFourHours },
            { DateRange.Today,           Resources.TitleToday             }
        };

        public static Tuple<DateTime, DateTime, HistoricalGrouping> GetDateTimesForDateRange(DateRange dateRange)
        {
            // LastTwentyFourHours and Today are grouped hourly and the other four ranges daily;
            // Today and any unlisted value share the default branch.
            switch (dateRange)
            {
                case DateRange.LastTwentyFourHours:
                    return Tuple.Create(LastTwentyFourHoursFrom, LastTwentyFourHoursTo, HistoricalGrouping.Hourly);
                case DateRange.ThisWeek:
                    return Tuple.Create(ThisWeekFrom, ThisWeekTo, HistoricalGrouping.Daily);
                case DateRange.LastSevenDays:
                    return Tuple.Create(LastSevenDaysFrom, LastSevenDaysTo, HistoricalGrouping.Daily);
                case DateRange.ThisMonth:
                    return Tuple.Create(ThisMonthFrom, ThisMonthTo, HistoricalGrouping.Daily);
                case DateRange.LastThirtyDays:
                    return Tuple.Create(LastThirtyDaysFrom, LastThirtyDaysTo, HistoricalGrouping.Daily);
                default:
                    return Tuple.Create(TodayFrom, TodayTo, HistoricalGrouping.Hourly);
            }
        }
    }
}
