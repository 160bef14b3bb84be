/*
 * Carries a chart request's mode and start and finish times on top of the shared base parameters,
 * and renders all of them as one line of text.
 */
using System;
using IxteTo.DataFeeds;

namespace DataFeed
{
    public class ChartsParameter : ParameterBase
    {
        public ChartsParameter(Fenvivia64V2 datafeed, RequestMode mode, int resolutionSize,
            Resolution resolution, Field field, DateTime start, DateTime finish)
            : base(datafeed, resolutionSize, resolution, field)
        {
            Mode = mode;
            Start = start;
            Finish = finish;
        }

        public RequestMode Mode { get; private set; }

        public DateTime Start { get; private set; }

        public DateTime Finish { get; private set; }

        public override string ToString()
        {
            // Starts with the base class's text, so the shared fields come first, then adds the
            // mode and both times in a fixed key=value order.
            return string.Format("{0} Mode={1} Start={2} Finish={3}",
                base.ToString(), Log.str_enum(Mode), DateTimeKit.toYMDHmSs(Start),DateTimeKit.toYMDHmSs(Finish));
        }
    }
}
