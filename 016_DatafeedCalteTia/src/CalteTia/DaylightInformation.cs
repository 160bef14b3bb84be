/*
 * Holds a daylight-saving rule as month, week and weekday numbers plus a bias in minutes, built
 * from integers or from strings parsed with defaults.
 */
using System;

namespace DataFeed
{
    public class DaylightInformation
    {
        public int Month;
        public int Week;
        public int WeekOfDay;

        public System.TimeSpan DaylightBias;

        public DaylightInformation(int mon, int week, int day, int daylightbias)
        {
            this.Month = mon;
            this.Week = week;
            this.WeekOfDay = day;
            // The minutes argument may exceed 59; a bias of 90 becomes 1 hour 30 minutes.
            this.DaylightBias = new System.TimeSpan(0, daylightbias, 0);
        }

        public DaylightInformation(string mon, string week, string day, string dl)
        {
            // A bad month returns early, leaving every field at its default: Month, Week and
            // WeekOfDay 0, DaylightBias zero.
            if (!int.TryParse(mon, out this.Month))
            {// invalid
                return;
            }

            if (!int.TryParse(week, out this.Week))
            {
                this.Week = 1;
            }

            if (!int.TryParse(day, out this.WeekOfDay))
            {
                this.WeekOfDay = 0;
            }

            int val;
            if (!int.TryParse(dl, out val))
            {
                this.DaylightBias = new System.TimeSpan(0, 0, 0);
            }
            else
            {
                this.DaylightBias = new System.TimeSpan(0, val, 0);
            }
        }
    }
}
