using System;

namespace SAXO_API
{
    // Bars of the OANDA-style candle lists (mid, ask/bid) and the plain bar GetTradeCandles/GetAskCandles/GetBidCandles
    // turn them into.
    public class Candle
    {
        public DateTime time;
        public double open;
        public double high;
        public double low;
        public double close;
        public int volume;
        public bool complete;
    }

    public class CandleTrade
    {
        public DateTime time;
        public double openMid;
        public double highMid;
        public double lowMid;
        public double closeMid;
        public int volume;
        public bool complete;
    }

    public class CandleAskBid
    {
        public DateTime time;
        public double openAsk;
        public double highAsk;
        public double lowAsk;
        public double closeAsk;
        public double openBid;
        public double highBid;
        public double lowBid;
        public double closeBid;
        public int volume;
        public bool complete;
    }
}
