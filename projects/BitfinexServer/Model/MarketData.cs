// Bitfinex v2 records as the server parses them: candles [MTS, OPEN, CLOSE, HIGH, LOW, VOLUME], trades [ID, MTS,
// AMOUNT, PRICE] (amount < 0: sell), ticker [BID, BID_SIZE, ASK, ASK_SIZE, DAILY_CHANGE, DAILY_CHANGE_PERC,
// LAST_PRICE, VOLUME, HIGH, LOW], book levels.
using System;

namespace BitfinexServer.Model
{
    public class ChartData
    {
        public long MTS;
        public double OPEN;
        public double CLOSE;
        public double HIGH;
        public double LOW;
        public double VOLUME;
    }

    public class TradeHistory
    {
        public long ID;
        public long MTS;
        public double AMOUNT;
        public double PRICE;
    }

    public class Ticker
    {
        public double BID;
        public double BID_SIZE;
        public double ASK;
        public double ASK_SIZE;
        public double DAILY_CHANGE;
        public double DAILY_CHANGE_PERC;
        public double LAST_PRICE;
        public double VOLUME;
        public double HIGH;
        public double LOW;
    }

    /// <summary>A price level of the book; Amount 0 = the level is gone.</summary>
    public class OrderBookItem
    {
        public double Price;
        public OperationType Type;
        public double Amount;
        public DateTime TimeTick;
    }
}
