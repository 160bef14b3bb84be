/*
 * Defines the two halves of a net position, a base record of identity and state and a view record
 * of prices, exposure, counts and profit or loss. Each half can copy itself, and
 * NetPositionInfo_v1 uses those copies in its copying constructor. Each record's members are value
 * types or strings.
 */
using System;

namespace RestApi20.DataTypes
{
    public class NetPositionBaseRec_v1 : ICloneable
    {
        public double Amount { get; set; }
        public string AssetType { get; set; }
        public bool CanBeClosed { get; set; }
        public string ClientId { get; set; }
        public bool IsMarketOpen { get; set; }
        public Int64 NumberOfRelatedOrders { get; set; }
        public string PositionsAccount { get; set; }
        public Int64 Uic { get; set; }
        /// <summary>
        /// ValueDate is used by GetContractName only when AssetType is "FxForwards".
        /// </summary>
        public DateTime ValueDate { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow, but all members here are value types or immutable strings,
        /// so the copy shares no changeable state with the source.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class NetPositionViewRec_v1 : ICloneable
    {
        public double AverageOpenPrice { get; set; }
        public string CalculationReliability { get; set; }
        public double CurrentPrice { get; set; }
        public Int64 CurrentPriceDelayMinutes { get; set; }
        public string CurrentPriceType { get; set; }
        public double Exposure { get; set; }
        public string ExposureCurrency { get; set; }
        public double ExposureInBaseCurrency { get; set; }
        public double InstrumentPriceDayPercentChange { get; set; }
        public Int64 PositionCount { get; set; }
        public Int64 PositionsNotClosedCount { get; set; }
        public double ProfitLossOnTrade { get; set; }
        public double ProfitLossOnTradeInBaseCurrency { get; set; }
        public string Status { get; set; }
        public double TradeCostsTotal { get; set; }
        public double TradeCostsTotalInBaseCurrency { get; set; }
        
        /// <summary>
        /// Same shallow copy as the base record. Every member is again a value type or string, so
        /// the clone is fully independent.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
