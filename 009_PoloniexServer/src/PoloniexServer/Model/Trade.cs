/*
 * Keeps a running trade snapshot. Update folds each incoming tick into price, tick direction,
 * open/high/low and a cumulative size, while TradeCorrect and PrevCorrect overwrite those
 * aggregates from chart data and record a correction time.
 */
using PoloniexServer.Interfaces;
using System;
using IxteTo.DataFeeds;

namespace PoloniexServer.Model
{
    public class Trade
    {
        public int Id;
        public double Price;
        public double Size;
        public int UnixTime;
        public bool IsUpTick;
        public decimal TotalSize;
        public double Open;
        public double High;
        public double Low;
        public double PrevClose;
        public DateTime LastActualTickTime { get; private set; }
        public DateTime DT_TotalSizeCorrect = DateTime.MinValue;
        public DateTime DT_PrevCloseCorrect = DateTime.MinValue;

        public void Update(Trade trade) {
            Id = trade.Id;

            if (Price != trade.Price) {
                // Direction changes only when the price changes, so a repeat at the same price
                // keeps the previous tick direction.
                IsUpTick = (trade.Price > Price) ? true : false;
                Price = trade.Price;
            }

            if (Open == 0) Open = Price;

            if (High < Price) High = Price;

            // Zero means unset, so the first tick sets Low; for example, Low 0 and price 5 gives
            // Low 5.
            if (Low == 0 || Low > Price) Low = Price;

            Size = trade.Size;
            UnixTime = trade.UnixTime;
            LastActualTickTime = DateTime.UtcNow;
            TotalSize += (decimal)Size;
        }

        public void TradeCorrect(ChartData chData, int countSeconds) {
            TotalSize = (decimal)chData.QuoteVolume;
            Open = chData.Open;
            High = chData.High;
            Low = chData.Low;

            // Local time plus countSeconds, unlike the UTC tick time that Update stores.
            DT_TotalSizeCorrect = DateTime.Now.AddSeconds(countSeconds);
        }

        public void PrevCorrect(ChartData chData,DateTime dt) {
            PrevClose = chData.Close;

            DT_PrevCloseCorrect = dt;
        }
    }
}
