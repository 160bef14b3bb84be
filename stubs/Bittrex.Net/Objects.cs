// Stand-in for the project-modified Bittrex.Net client library (Bittrex v1.1 REST objects as BittrexServer reads them).
using System;

namespace Bittrex.Net.Objects
{
    public enum TickInterval
    {
        OneMinute,
        FiveMinutes,
        HalfHour,
        OneHour,
        OneDay
    }

    public enum OrderType
    {
        Buy,
        Sell
    }

    public class BittrexError
    {
        public BittrexError(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }
    }

    public class BittrexApiResult<T>
    {
        public bool Success { get; internal set; }
        public T Result { get; internal set; }
        public BittrexError Error { get; internal set; }

        internal static BittrexApiResult<T> Ok(T result)
        {
            return new BittrexApiResult<T> { Success = true, Result = result };
        }

        internal static BittrexApiResult<T> Fail(string message)
        {
            return new BittrexApiResult<T> { Success = false, Error = new BittrexError(message) };
        }
    }

    public class BittrexMarket
    {
        public string MarketName { get; set; }
        public string BaseCurrency { get; set; }
        public string MarketCurrency { get; set; }
    }

    /// <summary>A candle; Timestamp is the candle's start (UTC).</summary>
    public class BittrexCandle
    {
        public DateTime Timestamp { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public decimal Close { get; set; }
        public decimal Volume { get; set; }

        internal BittrexCandle Copy()
        {
            return (BittrexCandle)MemberwiseClone();
        }
    }
}
