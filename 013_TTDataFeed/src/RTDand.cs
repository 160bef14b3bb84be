/*
 * Defines the records that carry real-time ticks, history ticks and bars, and depth-of-market
 * snapshots through the feed, and converts history ticks and bars into the feed's own tick and bar
 * structures. RTData pairs a tick with a field and can restamp it with the current time.
 * RealTimeData adds a symbol hash. The history and depth-of-market wrappers tie a list or snapshot
 * to a request ID. The converters copy prices field by field and split the source timestamp into
 * separate Date and Time values.
 */
using System;
using System.Collections.Generic;
using IxteTo;
using IxteTo.ComInterop;
using IxteTo.Trading;
using IxteTo.DataFeeds;
using System.Windows.Controls;
using TTDataFeedImpl.TTServiceRef;
using Match = System.Text.RegularExpressions.Match;
using System.Windows;

namespace TTDataFeedImpl
{
    public class RTData
    {
        public STick m_tickData;
        public Field m_field;
        public RTData(STick tick, Field field)
        {
            m_tickData = tick;
            m_field = field;
        }

        /// <summary>
        /// Overwrites the stored tick's Date and Time with the current UTC time, discarding
        /// whatever time the tick carried before.
        /// </summary>
        public void UpdateTickDT()
        {
            Utils.DateTime2JulianDate(DateTime.UtcNow, out m_tickData.Date, out m_tickData.Time);
        }
    }
    public class RealTimeData : RTData
    {
        public string m_symbol_hash;
        public RealTimeData(string hash, STick tick, Field field): base(tick, field){
            m_symbol_hash = hash;
        }
    }
    public class HistoryTickData
    {
        public int m_reqID;
        public List<HTick> m_ticks;
        public HistoryTickData(int id, List<HTick> ticks)
        {
            m_reqID = id;
            m_ticks = ticks;
        }
    }
    public class HistoryBarData
    {
        public int m_reqID;
        public List<HBar> m_bars;
        public HistoryBarData(int id, List<HBar> bars)
        {
            m_reqID = id;
            m_bars = bars;
        }
    }
    public class DOMDataEx
    {
        public int ID;
        public DOMData Data;
        public DOMDataEx(int id, DOMData data)
        {
            ID = id;
            Data = data;
        }
    }
    public static class  Converters
    {
        public static STick HTick2STick(HTick tick)
        {
            STick t = new STick();
            // The source timestamp is written into the new tick's Date and Time fields through out
            // parameters.
            Utils.DateTime2JulianDate(tick.Time, out t.Date, out t.Time);
            t.Price = tick.Price;
            t.Volume = tick.Volume;
            // Every converted tick gets the fixed status 13, the same value the bar converters
            // assign.
            t.Status = 13;
            return t;
        }
        public static SBar HBar2SBar(HBar bar)
        {
            SBar bar2 = new SBar();
            Utils.DateTime2JulianDate(bar.Time, out bar2.Date, out bar2.Time);
            bar2.Open = bar.Open;
            bar2.High = bar.High;
            bar2.Low = bar.Low;
            bar2.Close = bar.Close;
            // A history bar has only one volume figure, so it fills all four up and total
            // counters. A bar with Volume 500 gives TotalTicks, UpTicks, TotalVolume and UpVolume
            // of 500, while the next line sets the down counters to zero.
            bar2.TotalTicks = bar2.UpTicks = bar2.TotalVolume = bar2.UpVolume = bar.Volume;
            bar2.DownTicks = bar2.DownVolume = 0;
            bar2.Status = 13;
            return bar2;
        }
        /// <summary>
        /// Performs the same field mapping as HBar2SBar, but fills the extended bar structure.
        /// </summary>
        public static SBarEx HBar2SBarEx(HBar bar)
        {
            SBarEx bar2 = new SBarEx();
            Utils.DateTime2JulianDate(bar.Time, out bar2.Date, out bar2.Time);
            bar2.Open = bar.Open;
            bar2.High = bar.High;
            bar2.Low = bar.Low;
            bar2.Close = bar.Close;
            bar2.TotalTicks = bar2.UpTicks = bar2.TotalVolume = bar2.UpVolume = bar.Volume;
            bar2.DownTicks = bar2.DownVolume = 0;
            bar2.Status = 13;
            return bar2;
        }
    }
}
