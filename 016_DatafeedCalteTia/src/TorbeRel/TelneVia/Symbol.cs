/*
 * Holds one instrument and works out its trading hours and time zone. Values set on the symbol
 * itself come first, then those of its Exchange. ImplSessions and ImplExchange fill each reference
 * only while it is still null, so the first call's data is kept and later calls are ignored. Time
 * conversion, session adjustment and start/finish padding all follow the same order: the symbol's
 * own value, then the Exchange's, then an unchanged pass-through. DockDateTime snaps minute-bar
 * times to whole minutes and moves day-bar times by the end of a session region.
 */
using System;
using MdcCSApi;

namespace DataFeed
{
    public class Symbol : SymbolKey, IChartAdjustment
    {
        public Symbol(DatafeedCenter center, int id,
           IxteTo.DataFeeds.SymbolCategory category, string name, string description) : base(category, name)
        {
            // Assignment failures are logged rather than thrown, so construction still completes
            // and the optional PublicWork log line below still runs.
            try
            {
                this.Center      = center;
                this.Id          = id;
                this.Description = description;
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            if (Log.IsLog(LogFlag.PublicWork))
            {
                Log.Write(LogFlag.PublicWork, string.Format("Add Symbol {0}", ToString()));
            }
        }

        public DatafeedCenter Center { get; private set; }

        public int Id { get; internal set; }

        public string Description { get; private set; }

        public Sessions Sessions { get; private set; }

        public TimeZoneInformation TimeZoneInformation { get; private set; }

        public Exchange Exchange { get; private set; }

        public void ImplSessions(string sessions, string timeZoneInformation)
        {
            if (Sessions == null)
            {
                Sessions = Center.GetSessions(sessions);
            }

            if (TimeZoneInformation == null)
            {
                TimeZoneInformation = Center.GetTimeZoneInformation(timeZoneInformation);
            }
        }

        public void ImplExchange(int ExchangeId)
        {
            // An id of zero is skipped, so Exchange stays null until a nonzero id or the
            // four-argument overload supplies one.
            if (Exchange == null && ExchangeId != 0)
            {
                Exchange = Center.GetExchange(ExchangeId);
            }
        }

        public void ImplExchange(int ExchangeId, string name, string sessions, string timeZoneInformation)
        {
            // Unlike the single-argument overload, this one has no zero-id check.
            if (Exchange == null)
            {
                Exchange = Center.GetExchange(ExchangeId, name, sessions, timeZoneInformation);
            }
        }

        public DateTime ToLocal(int Date, int Time)
        {
            // Converts the integer date and time pair with DateTimeKit.JD2DT, then applies the
            // same fallback chain as the DateTime overload.
            return ToLocal(DateTimeKit.JD2DT(Date, Time));
        }

        public DateTime ToLocal(DateTime dtUTC)
        {
            // The symbol's own zone wins over the exchange's; with neither, the value is treated
            // as already local and returned as is.
            if (TimeZoneInformation != null)
            {
                return TimeZoneInformation.ToLocal(dtUTC);
            }
            else if (Exchange != null && Exchange.TimeZoneInformation != null)
            {
                return Exchange.TimeZoneInformation.ToLocal(dtUTC);
            }
            else
            {
                return dtUTC;
            }
        }

        public DateTime ToUTC(DateTime dt)
        {
            if (TimeZoneInformation != null)
            {
                return TimeZoneInformation.ToUTC(dt);
            }
            else if (Exchange != null && Exchange.TimeZoneInformation != null)
            {
                return Exchange.TimeZoneInformation.ToUTC(dt);
            }
            else
            {
                return dt;
            }
        }

        public override string ToString()
        {
            return string.Format("Id={0} Name={1} Desc={2} Cate={3} TZI={4} Sess={5}",
                Id, Name, Description, Log.str_enum<IxteTo.DataFeeds.SymbolCategory>(Category), TimeZoneInformation, Sessions);
        }

        public DateTime AdjustInSession(IxteTo.DataFeeds.Resolution resl, DateTime dateTime, out Sessions.StateEnum se)
        {
            if (Sessions != null)
            {
                return Sessions.AdjustInSession(resl, dateTime, out se);
            }
            else if (Exchange != null)
            {
                return Exchange.AdjustInSession(resl, dateTime, out se);
            }
            else
            {
                se = Sessions.StateEnum.SE_OPENING;
                return dateTime;
            }
        }

        public void AdjustStartFinish(ref DateTime start, ref DateTime finish)
        {
            if (Sessions != null)
            {
                // Even when the symbol has its own sessions, the padding buffers come from the
                // exchange's MCExchange entry; without one, zero buffers are used.
                if (Exchange != null && Exchange.MCExchange != null)
                {
                    Sessions.AdjustStartFinish(
                        ref start, Exchange.MCExchange.StartForwardBuffer,
                        ref finish, Exchange.MCExchange.EndBackwardBuffer);
                }
                else
                {
                    Sessions.AdjustStartFinish(ref start, 0, ref finish, 0);
                }
            }
            else if (Exchange != null)
            {
                // With neither Sessions nor Exchange, start and finish stay unchanged.
                Exchange.AdjustStartFinish(ref start, ref finish);
            }
        }

        public DateTime DockDateTime(IxteTo.DataFeeds.Resolution resl, DockMode dockMode, DateTime dateTime)
        {
            switch (resl)
            {
            case IxteTo.DataFeeds.Resolution.eR_MINUTE:
            {
                int   hms = dateTime.Hour;
                int   minute = dateTime.Minute;
                int   second = dateTime.Second;

                // Forward always moves to the next minute: 09:59:00 becomes 10:00. Backward rounds
                // up only when seconds are nonzero: 09:59:00 stays 09:59, while 09:59:10 becomes
                // 10:00. Any other mode returns the input untouched.
                switch (dockMode)
                {
                case DockMode.forward:
                    ++minute;
                    break;

                case DockMode.backward:
                    if (second > 0)
                    {
                        ++minute;
                    }
                    break;

                default:
                    return dateTime;
                }

                // Carries a minute overflow into the hour: minute 60 at hms 23 becomes hms 24,
                // minute 0.
                if (minute >= 60)
                {
                    ++hms;
                    minute -= 60;
                }

                // An hour of 24 rolls over to the next day: 23:59:10 backward ends as 00:00 on the
                // following date.
                if (hms >= 24)
                {
                    dateTime = dateTime + new TimeSpan(0, 24, 0, 0, 0);
                    hms -= 24;
                }

                // Seconds and smaller parts are dropped, so the result always lies on a whole
                // minute.
                return dateTime.Date + new TimeSpan(0, hms, minute, 0, 0); 
            }

            case IxteTo.DataFeeds.Resolution.eR_DAY:
                // day调整到最后时间
                Sessions.Region region = null;
                if (Sessions != null)
                {
                    // The region comes from the symbol's sessions first, then the exchange's; with
                    // no region, the time is left unchanged.
                    region = Sessions.GetRegion(dateTime, true);
                }
                else if (Exchange != null && Exchange.Sessions != null)
                {
                    region = Exchange.Sessions.GetRegion(dateTime, true);
                }
                if (region != null)
                {
                    dateTime = DateTimeKit.AdjustWeekMinute(dateTime, region.End);
                }
                break;
            }

            // Resolutions other than minute and day reach here and come back unchanged.
            return dateTime;
        }
    }
}
