/*
 * Models a trading venue. The constructor turns the session and time-zone strings into objects
 * through the DatafeedCenter, and looks up the matching SvcGuide.MCExchange by name.
 * AdjustInSession and AdjustStartFinish pass the work to Sessions when it is present;
 * AdjustStartFinish also uses the MCExchange buffers to pad the start and finish.
 */
using System;

namespace DataFeed
{
    /// <summary>
    ///   交易所
    /// </summary>
    public class Exchange : IChartAdjustment
    {
        public Exchange(DatafeedCenter center, int id, string name, string sessions, string timeZoneInformation)
        {
            Center = center;
            Id     = id;
            Name   = name;

            Sessions           = center.GetSessions(sessions);
            TimeZoneInformation = center.GetTimeZoneInformation(timeZoneInformation);

            SvcGuide.MCExchange mcExchange;
            // A name that is not found leaves mcExchange null, so MCExchange stays null, and
            // AdjustStartFinish then pads with zero buffers.
            center.Guide.SymbolCenter.McExchanges.TryGetValue(name, out mcExchange);
            MCExchange = mcExchange;
        }

        public DatafeedCenter Center { get; private set; }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public Sessions Sessions { get; private set; }

        public TimeZoneInformation TimeZoneInformation { get; private set; }

        public SvcGuide.MCExchange MCExchange { get; private set; }

        public override string ToString()
        {
            return string.Format("Id={0} Name={1} TZI={2}", Id, Name, TimeZoneInformation);
        }

        public DateTime AdjustInSession(IxteTo.DataFeeds.Resolution resl, DateTime dateTime, out Sessions.StateEnum se)
        {
            if (Sessions != null)
            {
                return Sessions.AdjustInSession(resl, dateTime, out se);
            }
            else
            {
                // With no sessions, every time counts as the opening state and is returned
                // unchanged.
                se = Sessions.StateEnum.SE_OPENING;
                return dateTime;
            }
        }

        public void AdjustStartFinish(ref DateTime start, ref DateTime finish)
        {
            // Without Sessions, start and finish are left untouched whether or not an MCExchange
            // exists.
            if (Sessions != null)
            {
                if (MCExchange != null)
                {
                    Sessions.AdjustStartFinish(
                        ref start, MCExchange.StartForwardBuffer,
                        ref finish, MCExchange.EndBackwardBuffer);
                }
                else
                {
                    Sessions.AdjustStartFinish(ref start, 0, ref finish, 0);
                }
            }
        }

        public DateTime DockDateTime(IxteTo.DataFeeds.Resolution resl, MdcCSApi.DockMode dockMode, DateTime dateTime)
        {
            return DateTime.Now;
        }
    }
}
