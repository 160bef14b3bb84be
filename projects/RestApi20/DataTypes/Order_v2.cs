using System;

namespace RestApi20.DataTypes
{
    // OANDA v20 order records (GET pendingOrders / orders/{id}); Order_v2 carries the common part and, after parsing
    // by type, the typed order in market_order, limit_order or stop_order.
    public class Order_v2
    {
        public long id { get; set; }
        public string type { get; set; }
        public string state { get; set; }
        public string instrument { get; set; }
        public DateTime createTime { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
        public MarketOrder_v2 market_order { get; set; }
        public LimitOrder_v2 limit_order { get; set; }
        public StopOrder_v2 stop_order { get; set; }
    }

    public class OrderBase_v2
    {
        public long id { get; set; }
        public string type { get; set; }
        public string state { get; set; }
        public DateTime createTime { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
    }

    public class MarketOrder_v2 : OrderBase_v2
    {
        public string instrument { get; set; }
        public int units { get; set; }
        public string timeInForce { get; set; }
        public double priceBound { get; set; }
        public string positionFill { get; set; }
    }

    public class LimitOrder_v2 : OrderBase_v2
    {
        public string instrument { get; set; }
        public int units { get; set; }
        public double price { get; set; }
        public string timeInForce { get; set; }
        public DateTime gtdTime { get; set; }
        public string positionFill { get; set; }
        public string triggerCondition { get; set; }
    }

    public class StopOrder_v2 : LimitOrder_v2
    {
        public double priceBound { get; set; }
    }

    // Orders attached to a trade: a stop loss is kept as a stop order, a take profit as a limit order, a trailing
    // stop as a market order (Rest20.SetOrderInfo/ParseOrderInfo).
    public class StopLossOrder_v2 : StopOrder_v2
    {
        public long tradeID { get; set; }
        public string clientTradeID { get; set; }
        public double distance { get; set; }
    }

    public class TakeProfitOrder_v2 : LimitOrder_v2
    {
        public long tradeID { get; set; }
        public string clientTradeID { get; set; }
    }

    public class TrailingStopLossOrder_v2 : MarketOrder_v2
    {
        public long tradeID { get; set; }
        public string clientTradeID { get; set; }
        public double distance { get; set; }
        public DateTime gtdTime { get; set; }
        public double trailingStopValue { get; set; }
    }

    public class ClientExtensions_v2
    {
        public string id { get; set; }
        public string tag { get; set; }
        public string comment { get; set; }
    }

    public class StopLossDetails_v2
    {
        public double price { get; set; }
        public string timeInForce { get; set; }
        public DateTime gtdTime { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
    }

    public class TakeProfitDetails_v2
    {
        public double price { get; set; }
        public string timeInForce { get; set; }
        public DateTime gtdTime { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
    }

    public class TrailingStopLossDetails_v2
    {
        public double distance { get; set; }
        public string timeInForce { get; set; }
        public DateTime gtdTime { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
    }

    public class MarketOrderTradeClose_v2
    {
        public long tradeID { get; set; }
        public string clientTradeID { get; set; }
        public string units { get; set; }   // a number or "ALL"
    }

    public class MarketOrderPositionCloseout_v2
    {
        public string instrument { get; set; }
        public string units { get; set; }   // a number or "ALL"
    }

    public class MarketOrderMarginCloseout_v2
    {
        public string reason { get; set; }
    }

    public class MarketOrderDelayedTradeClose_v2
    {
        public long tradeID { get; set; }
        public string clientTradeID { get; set; }
        public long sourceTransactionID { get; set; }
    }
}
