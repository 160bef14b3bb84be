/*
 * Declares an order-accessor interface and open-order record types with wrappers: a snapshot and a
 * list, each holding an array of records, and an update message carrying a snapshot with context,
 * reference and state strings. OpenOrderRec_v1 keeps its values as raw fields, some of them
 * strings. It derives the id, prices, quantity, time-in-force, expiry and contract key from them
 * through methods named like the interface's members. Several of those methods return fixed values
 * because the record has no matching field.
 */
using System;
using System.Globalization;

namespace RestApi20.DataTypes
{
    public interface IOrderProperties
    {
        int GetIntID();
        Int64 GetID();
        string AccountID();
        bool IsBuy();
        double Price();
        double AvgPrice();
        int Qty();
        int FilledQty();
        double PL();
        DateTime Time();
        string Instrument();
        string TIF();
        DateTime GTDTime();
    }

    public class OpenOrderRec_v1
    {
        public string AccountId { get; set; }
        public string AccountKey { get; set; }
        public double Amount { get; set; }
        public string AssetType { get; set; }
        public string BuySell { get; set; }
        public string ClientKey { get; set; }
        public double CurrentPrice { get; set; }
        public ExpiredOrderDuration Duration { get; set; }
        public bool IsMarketOpen { get; set; }
        public double MarketPrice { get; set; }
        public string OpenOrderType { get; set; }
        public string OrderAmountType { get; set; }
        public string OrderId { get; set; }
        public DateTime OrderTime { get; set; }
        public string StopLimitPrice { get; set; }
        public string Status { get; set; }
        public Int64 Uic { get; set; }
        public DateTime ValueDate { get; set; }
        public string Price; // this filed should be parsed manually with InvariantCulture
        
        public Int64 GetID()
        {
            // A null OrderId yields -1. Any other non-numeric string makes Int64.Parse throw
            // FormatException.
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
            // On a null or unparseable Price, TryParse sets dPrice to 0, so 0 stands for both a
            // missing price and a real zero. With InvariantCulture and NumberStyles.Any, "1,234.5"
            // reads as 1234.5 on any machine locale.
            double.TryParse(Price, NumberStyles.Any, CultureInfo.InvariantCulture, out dPrice);

            return dPrice;
        }

        public double StopLimitOrderPrice()
        {
            double sPrice = 0.00;
            // Same rule as OrderPrice: a null, empty or unreadable StopLimitPrice gives 0.
            double.TryParse(StopLimitPrice, NumberStyles.Any, CultureInfo.InvariantCulture, out sPrice);

            return sPrice;
        }

        public double AvgPrice()
        {
            // Fixed at 0 because an open-order record has no average price field.
            // OrderExecutionPrice, FilledQty and Instrument below likewise return constants.
            return 0.0;
        }

        public double OrderExecutionPrice()
        {
            return 0.0;
        }

        public Int32 Qty()
        {
            // The cast truncates toward zero, so Amount 2.9 gives 2 and -2.9 gives -2.
            return (Int32)Amount;
        }

        public int FilledQty()
        {
            return 0;
        }

        public DateTime Time()
        {
            return OrderTime;
        }

        public string Instrument()
        {
            return "";
        }

        public string TIF()
        {
            // Returns null when no Duration is present.
            return (null == Duration) ? null : Duration.DurationType;
        }

        public DateTime GTDTime()
        {
            // Orders without a GoodTillDate duration report the current local time rather than an
            // expiry.
            if ((null == Duration) || ("GoodTillDate" != Duration.DurationType))
            {
                return DateTime.Now;                
            }
            else
            {
                // An empty expiration string also falls back to now. A null ExpirationDateTime
                // throws here on the Length access.
                if( 0 == Duration.ExpirationDateTime.Length )
                {
                    return DateTime.Now;
                }
                // DateTime.Parse uses the current culture, unlike the invariant price parsing
                // above.
                return DateTime.Parse(Duration.ExpirationDateTime);
            }
        }

        public bool IsReplacing()
        {
            return false;
        }

        public string GetContractName()
        {
            // Builds a key with a leading comma where TradingActivityRec_v1 puts Symbol. For
            // example, AssetType FxSpot and Uic 21 give ",FxSpot,21". FxForwards also appends the
            // value date formatted as yyyy-MM-dd.
            return "," + AssetType + "," + Uic + ((("FxForwards" == AssetType) ? "," + ValueDate.ToString("yyyy-MM-dd") : ""));
        }
    }

    public class OpenOrderSnapshot_v1
    {
        public OpenOrderRec_v1[] Data { get; set; }
    }

    public class OpenOrderList_v1
    {
        public OpenOrderRec_v1[] Data { get; set; }
        public string __next;
    }

    public class OpenOrderUpdate_v1
    {
        public string ContextId { get; set; }
        public string ReferenceId { get; set; }
        public OpenOrderSnapshot_v1 Snapshot { get; set; }
        public string State { get; set; }
    }
}
