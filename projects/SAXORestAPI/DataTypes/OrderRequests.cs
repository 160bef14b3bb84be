using System;

namespace RestApi20.DataTypes
{
    /// <summary>An order's duration as SAXO takes it: DayOrder, GoodTillCancel, FillOrKill, ImmediateOrCancel...</summary>
    public class OrderDuration
    {
        public OrderDuration() { }
        public OrderDuration(string durationType) { DurationType = durationType; }

        public string DurationType { get; set; }
    }

    /// <summary>GoodTillDate with its expiry ("yyyy-MM-ddTHH:mm").</summary>
    public class ExpiredOrderDuration : OrderDuration
    {
        public ExpiredOrderDuration() { }
        public ExpiredOrderDuration(string durationType, DateTime expiry) : base(durationType)
        {
            ExpirationDateTime = Rest20.GetExpiryTimeStr(expiry);
        }

        public string ExpirationDateTime { get; set; }
    }

    // Request bodies of trade/v2/orders (serialized as they are). A market order has no price, a limit or stop order
    // its OrderPrice (price 1), a stop limit order also its StopLimitPrice (price 2).
    public class OrderEx_v2<DurationType> where DurationType : OrderDuration
    {
        public string AccountKey;
        public double Amount;
        public string AmountType;
        public string AssetType;
        public string BuySell;
        public string ForwardDate;
        public bool ManualOrder;
        public DurationType OrderDuration;
        public string OrderType;
        public long Uic;

        public virtual void SetPrice1(double price) { }
        public virtual void SetPrice2(double price) { }
    }

    public class PriceOrderEx_v2<DurationType> : OrderEx_v2<DurationType> where DurationType : OrderDuration
    {
        public double OrderPrice;
        public override void SetPrice1(double price) { OrderPrice = price; }
    }

    public class StopLimitEx_v2<DurationType> : PriceOrderEx_v2<DurationType> where DurationType : OrderDuration
    {
        public double StopLimitPrice;
        public override void SetPrice2(double price) { StopLimitPrice = price; }
    }

    public class OrderExModify_v2<DurationType> : OrderEx_v2<DurationType> where DurationType : OrderDuration
    {
        public string OrderId;
    }

    public class PriceOrderExModify_v2<DurationType> : OrderExModify_v2<DurationType> where DurationType : OrderDuration
    {
        public double OrderPrice;
        public override void SetPrice1(double price) { OrderPrice = price; }
    }

    public class StopLimitExModify_v2<DurationType> : PriceOrderExModify_v2<DurationType> where DurationType : OrderDuration
    {
        public double StopLimitPrice;
        public override void SetPrice2(double price) { StopLimitPrice = price; }
    }
}
