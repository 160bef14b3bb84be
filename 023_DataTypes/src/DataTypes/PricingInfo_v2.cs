/*
 * Collects pricing records: depth buckets, percent changes over several periods, and instrument
 * price details. Quotes come in two shapes, a single real-time snapshot and an info-price snapshot
 * holding an array of records. Both are wrapped by envelopes with ContextId, InactivityTimeout,
 * ReferenceId, Snapshot and State. One small class pairs an asset type with an account.
 */
using System;

namespace RestApi20.DataTypes
{
    public class PriceBucket_v2
    {
        public double price { get; set; }

        /// <summary>
        /// liquidity is an int, while price is a double.
        /// </summary>
        public int liquidity { get; set; }
    }

    public class HistoricalChanges
    {
        public double PercentChange1Month { get; set; }

        public double PercentChange2Months { get; set; }

        public double PercentChange3Months { get; set; }

        public double PercentChange6Months { get; set; }

        public double PercentChangeDaily { get; set; }

        public double PercentChangeWeekly { get; set; }
    }

    public class InstrumentPriceDetails
    {
        /// <summary>
        /// ExpiryDate, SpotDate and ValueDate are kept as strings, not parsed into DateTime.
        /// </summary>
        public string ExpiryDate { get; set; }

        public bool IsMarketOpen { get; set; }

        public double MidForwardPrice { get; set; }

        public bool ShortTradeDisabled { get; set; }

        public double SpotAsk { get; set; }

        public double SpotBid { get; set; }

        public string SpotDate { get; set; }

        public double StrikePrice { get; set; }

        public string ValueDate { get; set; }
    }

    public class QuoteRT
    {
        /// <summary>
        /// Amount is an Int64, although amounts elsewhere in these records are doubles.
        /// </summary>
        public Int64 Amount { get; set; }
        public double Ask { get; set; }
        public double Bid { get; set; }
        public Int64 DelayedByMinutes { get; set; }
        /// <summary>
        /// ErrorCode is a string, and nothing here sets it when a quote has no error.
        /// </summary>
        public string ErrorCode { get; set; }
        public double Mid { get; set; }
        public string PriceTypeAsk { get; set; }
        public string PriceTypeBid { get; set; }
    }

    /// <summary>
    /// Holds a single Quote, while InfoPricesRec_v1 carries the same AssetType, PriceSource,
    /// LastUpdated, Quote and Uic plus format and price-info records.
    /// </summary>
    public class PriceRTSnapshot_v1
    {
        public string AssetType { get; set; }
        public string PriceSource { get; set; }
        public DateTime LastUpdated { get; set; }
        public QuoteRT Quote { get; set; }
        public Int64 Uic { get; set; }
    }

    /// <summary>
    /// Its Snapshot holds one quote record, while InfoPricesRT_v1 holds a Snapshot whose Data is an
    /// array.
    /// </summary>
    public class PriceRT_v1
    {
        public string ContextId { get; set; }
        public Int64 InactivityTimeout { get; set; }
        public string ReferenceId { get; set; }
        public PriceRTSnapshot_v1 Snapshot { get; set; }
        public string State { get; set; }
    }

    public class DisplayAndFormat_v1
    {
        public string Currency { get; set; }
        /// <summary>
        /// Decimals and OrderDecimals are separate counts, and nothing here applies either of them
        /// to any price.
        /// </summary>
        public Int64 Decimals { get; set; }
        public string Description { get; set; }
        public string Format { get; set; }
        public Int64 OrderDecimals { get; set; }
        public string Symbol { get; set; }
    }

    public class PriceInfo_v1
    {
        public double High { get; set; }
        public double Low { get; set; }
        public double NetChange { get; set; }
        public double PercentChange { get; set; }
    }

    public class PriceInfoDetails_v1
    {
        public double AskSize { get; set; }
        public double BidSize { get; set; }
        public double LastClose { get; set; }
        public double LastTraded { get; set; }
        public double LastTradedSize { get; set; }
        public double Open { get; set; }
        /// <summary>
        /// Volume is a double here, while ChartRec_v1.Volume is an Int64.
        /// </summary>
        public double Volume { get; set; }
    }

    public class InfoPricesSnapshot_v1
    {
        public InfoPricesRec_v1[] Data { get; set; }
    }

    /// <summary>
    /// Each element of InfoPricesSnapshot_v1.Data, with DisplayAndFormat, PriceInfo,
    /// PriceInfoDetails and Quote as nested records that may be null.
    /// </summary>
    public class InfoPricesRec_v1
    {
        public string AssetType { get; set; }
        public DisplayAndFormat_v1 DisplayAndFormat { get; set; }
        public DateTime LastUpdated { get; set; }
        public PriceInfo_v1 PriceInfo { get; set; }
        public PriceInfoDetails_v1 PriceInfoDetails { get; set; }
        public string PriceSource { get; set; }
        public QuoteRT Quote { get; set; }
        public Int64 Uic { get; set; }
    }

    public class InfoPricesRT_v1
    {
        public string ContextId { get; set; }
        public Int64 InactivityTimeout { get; set; }
        public string ReferenceId { get; set; }
        public InfoPricesSnapshot_v1 Snapshot { get; set; }
        public string State { get; set; }
    }
    /// <summary>
    /// This is the only class in the namespace with just a two-argument constructor; since there is
    /// no parameterless one, an instance cannot be created without both values.
    /// </summary>
    public class InfoPricesSubscrInfo
    {
        public InfoPricesSubscrInfo(string _AssetType, string _Account)
        {
            AssetType = _AssetType;
            Account = _Account;
        }
        public string AssetType { get; set; }
        public string Account { get; set; }
    }
}
