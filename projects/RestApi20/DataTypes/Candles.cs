using System;
using System.Collections.Generic;

namespace RestApi20.DataTypes
{
    // GET v3/instruments/{instrument}/candles: prices come as strings.
    public class Candles_v2
    {
        public string instrument { get; set; }
        public string granularity { get; set; }
        public List<Candlestick_v2> candles { get; set; }
    }

    public class Candlestick_v2
    {
        public DateTime time { get; set; }
        public int volume { get; set; }
        public bool complete { get; set; }
        public CandlestickData_v2 mid { get; set; }
        public CandlestickData_v2 ask { get; set; }
        public CandlestickData_v2 bid { get; set; }
    }

    public class CandlestickData_v2
    {
        public string o { get; set; }
        public string h { get; set; }
        public string l { get; set; }
        public string c { get; set; }
    }

    /// <summary>A bar of mid prices as Rest20 hands it to the history callback.</summary>
    public class CandleTrade
    {
        public DateTime time { get; set; }
        public double openMid { get; set; }
        public double highMid { get; set; }
        public double lowMid { get; set; }
        public double closeMid { get; set; }
        public int volume { get; set; }
        public bool complete { get; set; }
    }

    /// <summary>A bar of ask and bid prices as Rest20 hands it to the history callback.</summary>
    public class CandleAskBid
    {
        public DateTime time { get; set; }
        public double openAsk { get; set; }
        public double highAsk { get; set; }
        public double lowAsk { get; set; }
        public double closeAsk { get; set; }
        public double openBid { get; set; }
        public double highBid { get; set; }
        public double lowBid { get; set; }
        public double closeBid { get; set; }
        public int volume { get; set; }
        public bool complete { get; set; }
    }
}
