// The last trade of a market and its day figures (open, high, low, total size, previous close), as the stream's
// fills update them and the day candles correct them.
using System;
using Bittrex.Net.Objects;

namespace BittrexServer.Model
{
    public class Trade
    {
        public double Price;
        public decimal Size;
        public DateTime TradeTime = DateTime.MinValue;
        public decimal TotalSize;
        public decimal Open;
        public decimal High;
        public decimal Low;
        public decimal PrevClose;
        public DateTime LastActualTickTime { get; private set; }
        public DateTime DT_TotalSizeCorrect = DateTime.MinValue;
        public DateTime DT_PrevCloseCorrect = DateTime.MinValue;

        public void Update(Trade trade)
        {
            Price = trade.Price;
            var price = (decimal)Price;
            if (Open == 0) Open = price;
            if (High < price) High = price;
            if (Low == 0 || Low > price) Low = price;
            Size = trade.Size;
            TradeTime = trade.TradeTime;
            LastActualTickTime = trade.TradeTime;
            TotalSize += Size;
        }

        /// <summary>Day figures from the day's candle; the next correction is due countSeconds from now.</summary>
        public void TradeCorrect(BittrexCandle data, int countSeconds)
        {
            TotalSize = data.Volume;
            Open = data.Open;
            High = data.High;
            Low = data.Low;
            DT_TotalSizeCorrect = DateTime.Now.AddSeconds(countSeconds);
        }

        /// <summary>Previous close from the previous day's candle, corrected as of time.</summary>
        public void PrevCorrect(BittrexCandle data, DateTime time)
        {
            PrevClose = data.Close;
            DT_PrevCloseCorrect = time;
        }
    }
}
