/*
 * Defines trading-activity records: a header with account, activity time and type, display
 * metadata, and a record extending the header with order fields. The record offers the same
 * accessor methods as OpenOrderRec_v1, but reads average price, execution price, filled amount and
 * symbol from its own fields rather than returning constants. TradingActivityUpdate_v1 wraps an
 * array of these records.
 */
using System;
using System.Linq;
using System.Globalization;

namespace RestApi20.DataTypes
{
    public class TradingActivityHeader
    {
        public string AccountId { get; set; }
        public DateTime ActivityTime { get; set; }
        public string ActivityType { get; set; }
    }

    public class DisplayAndFormat
    {
        public string Currency { get; set; }
        public Int64 Decimals { get; set; }
        public string Description { get; set; }
        public string Format { get; set; }
        public Int64 OrderDecimals { get; set; }
        public string Symbol { get; set; }
    }

    /// <summary>
    /// Inherits AccountId, ActivityTime and ActivityType from the header; AccountID and Time read
    /// them.
    /// </summary>
    public class TradingActivityRec_v1 : TradingActivityHeader
    {
        public double Amount { get; set; }
        public string BuySell { get; set; }
        public string AssetType { get; set; }
        public string ClientId { get; set; }
        public string CorrelationKey { get; set; }
        public DisplayAndFormat DisplayAndFormat { get; set; }
        public ExpiredOrderDuration Duration { get; set; }
        public string HandledBy { get; set; }
        public string OrderId { get; set; }
        public string OrderRelation { get; set; }
        public string OrderType { get; set; }
        public string StopLimitPrice { get; set; }
        public string SequenceId { get; set; }
        public string Status { get; set; }
        public string SubStatus { get; set; }
        public string Symbol { get; set; }
        public Int64 Uic { get; set; }
        public double AveragePrice { get; set; }

        public double ExecutionPrice { get; set; }
        public Int64 FillAmount { get; set; }
        public Int64 FilledAmount { get; set; }
        public string Price;         // this filed should be parsed manually with InvariantCulture
        
        public Int64 GetID()
        {
            // A null OrderId gives -1. Any other non-numeric OrderId throws FormatException from
            // Int64.Parse.
            if (OrderId == null)
            {
                return -1;
            }
            else
            {
                return Int64.Parse(OrderId);
            }
        }

        public bool IsBuy()
        {
            return "Buy" == BuySell;
        }

        public string AccountID()
        {
            return AccountId;
        }

        public double OrderPrice()
        {
            double dPrice = 0.0;
            // A null or unreadable Price leaves 0. Parsing is invariant, so "0.95" is 0.95
            // regardless of locale.
            double.TryParse(Price, NumberStyles.Any, CultureInfo.InvariantCulture, out dPrice);

            return dPrice;
        }

        public double StopLimitOrderPrice()
        {
            double sPrice = 0.00;
            // StopLimitPrice follows the same rule: it yields 0 when absent or unparseable.
            double.TryParse(StopLimitPrice, NumberStyles.Any, CultureInfo.InvariantCulture, out sPrice);

            return sPrice;
        }

        public double AvgPrice()
        {
            return AveragePrice;
        }
        public double OrderExecutionPrice()
        {
            return ExecutionPrice;
        }
        public Int32 Qty()
        {
            // The double-to-Int32 cast truncates, so Amount 10.7 gives 10.
            return (Int32)Amount;
        }

        public Int32 FilledQty()
        {
            // FilledQty reads FilledAmount, not FillAmount. The unchecked Int64-to-Int32 cast
            // keeps the low 32 bits, so 4294967301 becomes 5.
            return (Int32) FilledAmount;
        }
        public DateTime Time()
        {
            return ActivityTime;
        }
        public string Instrument()
        {
            return Symbol;
        }
        public string TIF()
        {
            // Returns null when the activity has no Duration.
            return (null == Duration) ? null : Duration.DurationType;
        }
        public DateTime GTDTime()
        {
            // Without a GoodTillDate duration, the current local time is returned in place of an
            // expiry.
            if ((null == Duration) || ("GoodTillDate" != Duration.DurationType))
            {
                return DateTime.Now;                
            }
            else
            {
                // An empty ExpirationDateTime also falls back to now, while a null one throws on
                // Length.
                if (0 == Duration.ExpirationDateTime.Length)
                {
                    return DateTime.Now;
                }
                // Parses with the current culture, not InvariantCulture.
                return DateTime.Parse(Duration.ExpirationDateTime);
            }
        }

        public bool IsReplacing()
        {
            // Counts as replacing only when Status is exactly "Changed"; the open-order record
            // always reports false.
            return "Changed" == Status;
        }

        public string GetContractName()
        {
            // Symbol leads and no value date is added. For example, Symbol ABC, AssetType FxSpot
            // and Uic 21 give "ABC,FxSpot,21".
            return Symbol + "," + AssetType + "," + Uic;
        }
    }

    public class TradingActivityUpdate_v1
    {
        public TradingActivityRec_v1[] Data { get; set; }
    }
}
