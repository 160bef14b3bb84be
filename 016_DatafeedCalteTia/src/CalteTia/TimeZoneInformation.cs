/*
 * Parses a comma-separated time zone record into a fixed minute offset and two yearly transition
 * rules, then converts times between UTC and local with them. The constructor fills toUTC_ and
 * daylights_, and every conversion and ToString read both. GetDaylight turns a rule into a
 * concrete date in the year of the time being converted. A zero month in the earlier rule turns
 * off the daylight step, so only the fixed offset applies.
 */
using System;
using System.Globalization;

namespace DataFeed
{
    public class TimeZoneInformation
    {
        /// <summary>
        /// Minutes to add to a local time to reach UTC; ToLocal subtracts it and ToUTC adds it.
        /// </summary>
        System.TimeSpan toUTC_;
        /// <summary>
        /// Two transition rules, ordered by month once the constructor finishes.
        /// </summary>
        DaylightInformation[] daylights_;

        public class DaylightDate
        {
            public System.DateTime Date;
            public System.TimeSpan DaylightBias;

            public DaylightDate(System.DateTime date, System.TimeSpan bias)
            {
                this.Date = date;
                this.DaylightBias = bias;
            }
        }

        public TimeZoneInformation(string data)
        {
            this.Data = data;

            string[] strs = data.Split(',');

            int val;
            // At least 11 fields are required. Field 0 is the offset in minutes, fields 1–4 and
            // 6–9 feed the two rules, and fields 5 and 10 are not read here.
            if (11 <= strs.Length && int.TryParse(strs[0], out val))
            {
                toUTC_ = new System.TimeSpan(0, val, 0);

                daylights_ = new DaylightInformation[2];
                for (int i = 0; i < 2; ++i)
                {
                    // Fields go in the order 2, 4, 3, 1, and then 7, 9, 8, 6 for the second rule,
                    // not in their order in the record.
                    DaylightInformation di = new DaylightInformation(
                        strs[i * 5 + 2],
                        strs[i * 5 + 4],
                        strs[i * 5 + 3],
                        strs[i * 5 + 1]);
                    daylights_[i] = di;
                }

                // Sorting by month puts a zero month into slot 0, which is the only slot ToLocal,
                // ToUTC and ToString test.
                if (daylights_[0].Month > daylights_[1].Month)
                {
                    DaylightInformation tmp = daylights_[1];
                    daylights_[1] = daylights_[0];
                    daylights_[0] = tmp;
                }
            }
            else
            {
                // Also reached when field 0 is not an integer; the raw record is passed as the
                // parameter name.
                throw new ArgumentException(string.Format("TimeZoneInformation format invalid! [{0}]", data), data);
            }
        }

        public string Data { get; private set; }

        /// <summary>
        /// Returns midnight of the rule's day in dt's year, with WeekOfDay counted from Sunday as
        /// 0.
        /// </summary>
        private DateTime GetDaylight(DateTime dt, DaylightInformation info)
        {
            DateTime ret = new DateTime(dt.Year, info.Month, 1);
            // Week 1–4 picks the nth matching weekday. March 2024 starts on a Friday, so addDate
            // is -5. A Sunday target gives -5 < 0, so addDate becomes 2, and Week 2 adds 7 more,
            // landing on March 10.
            if (5 != info.Week)
            {
                int addDate = 0 - (int)ret.DayOfWeek;
                if (addDate + info.WeekOfDay < 0) addDate += 7;

                ret = ret.AddDays(addDate + 7 * (info.Week - 1)).AddDays(info.WeekOfDay);                
            }
            else
            {
                // Week 5 means the last matching weekday: step to the month's last day and back
                // up. October 2024 ends on a Thursday (4), so a Sunday target goes back 4 days to
                // October 27.
                ret = ret.AddMonths(1).AddDays(-1);
                int addDate = 0 - (int)ret.DayOfWeek;
                if (addDate + info.WeekOfDay > 0) addDate -= 7;
                ret = ret.AddDays(addDate).AddDays(info.WeekOfDay); 
            }
            return ret;
        }
        
        /// <summary>
        /// UTC轔徕Local
        /// </summary>
        public DateTime ToLocal(DateTime dt)
        {
            if (0 != daylights_[0].Month)
            {
                DateTime[] days = new DateTime[2]; 

                days[0] = GetDaylight(dt, daylights_[0]);
                days[1] = GetDaylight(dt, daylights_[1]);

                // who indexes the earlier of this year's two dates. A dt strictly between them
                // takes that rule's bias. Anything else, including a dt exactly on a transition,
                // takes the other rule's bias.
                int who, other;
                if (days[0] < days[1])
                {
                    who = 0;
                    other = 1;
                }
                else
                {
                    who = 1;
                    other = 0;
                }

                if (days[who] < dt && dt < days[other])
                {
                    dt = dt - daylights_[who].DaylightBias;
                }
                else
                {
                    dt = dt - daylights_[other].DaylightBias;
                }
            }
            // With toUTC_ at -540 minutes and no bias applied, 00:00 UTC becomes 09:00 local.
            return  dt - toUTC_;            
        }
        public DateTime ToLocal(int Date, int Time)
        {
            return ToLocal(DateTimeKit.JD2DT(Date, Time));
        }

        /// <summary>
        /// Local轔徕UTC
        /// </summary>
        public DateTime ToUTC(DateTime dt)
        {
            // Mirrors ToLocal with the signs flipped, so ToUTC(ToLocal(t)) returns t whenever both
            // calls pick the same rule.
            if (0 != daylights_[0].Month)
            {
                DateTime[] days = new DateTime[2];

                days[0] = GetDaylight(dt, daylights_[0]);
                days[1] = GetDaylight(dt, daylights_[1]);

                int who, other;
                if (days[0] < days[1])
                {
                    who = 0;
                    other = 1;
                }
                else
                {
                    who = 1;
                    other = 0;
                }

                if (days[who] < dt && dt < days[other])
                {
                    dt = dt + daylights_[who].DaylightBias;
                }
                else
                {
                    dt = dt + daylights_[other].DaylightBias;
                }
            }
            return dt + toUTC_;            
        }
        public DateTime ToUTC(int Date, int Time) {
            return ToUTC(DateTimeKit.JD2DT(Date, Time));
        }


        public override string ToString()
        {
            // Judged against the current clock rather than a stored time, so the result can change
            // with the date. Rule 0's date is the start and rule 1's the end, without the ordering
            // check the conversions use.
            DateTime dt = System.DateTime.Now;

            if (0 != daylights_[0].Month)
            {
                if (GetDaylight(dt, daylights_[0]) < dt && dt < GetDaylight(dt, daylights_[1]))
                {
                    // Hours are -toUTC_/60, and this branch adds a fixed hour instead of reading a
                    // bias. -540 minutes gives "GMT+10(s)" here, or "GMT+9(w)" otherwise; zero
                    // prints as "+0".
                    return string.Format("GMT{0:+#;-#;+0}(s)", this.toUTC_.TotalMinutes / -60 + 1);
                }
                else
                {
                    return string.Format("GMT{0:+#;-#;+0}(w)", this.toUTC_.TotalMinutes/-60);
                }
            }
            return string.Format("GMT{0:+#;-#;+0}", this.toUTC_.TotalMinutes / -60);
        }

        /// <summary>
        /// Counts Sunday-started rows from the first of the month, starting at 1. For March 3 2024,
        /// a Sunday after Friday March 1, the result is 2.
        /// </summary>
        public int GetWeekOfMonth(DateTime dt)
        {
            DateTime firstDayOfMonth = new DateTime(dt.Year, dt.Month, 1);
            GregorianCalendar cal = new GregorianCalendar();
            int first = cal.GetWeekOfYear(firstDayOfMonth, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            int second = cal.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            return second - first + 1;            
        }
    }
}
