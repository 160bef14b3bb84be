/*
 * Keeps a running trade snapshot. Update folds each incoming trade into price, tick direction,
 * open/high/low and accumulated volume. TradeCorrect and PrevCorrect overwrite those aggregates
 * and the previous close from chart data, and stamp when each correction applies.
 */
using System;

namespace BitfinexServer.Model
{
    public class Trade
    {
        public DateTime DT_TotalSizeCorrect=DateTime.MinValue;
        public DateTime DT_PrevCloseCorrect = DateTime.MinValue;

        public long Id;
        public double Price;
        public double Size;
        public long TimeMilliseconds;
        public DateTime LastActualTickTime { get; private set; }
        public bool IsUpTick;
        public decimal TotalSize;
        public double Open;
        public double High;
        public double Low;
        public double PrevClose;

        public void Update(Trade trade)
        {
            Id = trade.Id;

            if (Price != trade.Price)
            {
                // Direction changes only when the price moves, so equal-price trades keep the
                // prior flag.
                IsUpTick = trade.Price > Price;
                Price = trade.Price;
            }

            if (Open == 0) { Open = Price; }
            if (High < Price) { High = Price; }
            // Zero means Low is unset, so Low 0 and Price 5 give Low 5.
            if (Low == 0 || Low > Price) { Low = Price; }

            Size = trade.Size;
            TimeMilliseconds = trade.TimeMilliseconds;
            

            LastActualTickTime = DateTime.UtcNow;
            // Volume keeps growing until TradeCorrect replaces it with the chart volume.
            TotalSize += (decimal)Size;            
        }

        public void TradeCorrect(ChartData chData, int countSeconds)
        {
            TotalSize = (decimal)chData.VOLUME;
            Open = chData.OPEN;
            High = chData.HIGH;
            Low = chData.LOW;
            // The stamp is local time shifted forward by countSeconds.
            DT_TotalSizeCorrect = DateTime.Now.AddSeconds(countSeconds);

        }

        public void PrevCorrect(ChartData chData, DateTime dt)
        {
            PrevClose = chData.CLOSE;
            DT_PrevCloseCorrect = dt;
        }
    }
}
