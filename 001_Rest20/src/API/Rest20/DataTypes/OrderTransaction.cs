/*
 * Models order-related transaction records as plain auto-property objects and exposes each of them
 * through a common set of order accessors: id, buy side, price, quantity, filled quantity, P/L,
 * time, time-in-force and good-till time. OrderTransactionSpecifier holds the identity fields
 * shared by all of them and declares the accessors. OrderTransactionBase derives side and size
 * from the signed units field. Each market, limit and stop class, with its reject variant, then
 * fills in the rest from its own fields or returns a fixed placeholder. OrderFillTransaction_v2
 * derives straight from the specifier and works out its filled size from the trades it opened,
 * closed or reduced.
 */
using System;
using System.Collections.Generic;

namespace RestApi20.DataTypes
{
    /// <summary>
    /// Base for every order transaction: stores the identifying fields and declares the per-type
    /// accessors that subclasses implement.
    /// </summary>
    public abstract class OrderTransactionSpecifier : IOrderProperties
    {
        /// <summary>
        /// Returned by GetIntID when no integer order id can be read from the transaction.
        /// </summary>
        public const int INVALID_ORDER_ID = -1;
        /// <summary>
        /// Placeholder returned by Price or AvgPrice when a transaction type carries no such price.
        /// </summary>
        public const double EMPTY_PRICE = 0;
        // 0 is default for int. AccountId can become 0 if account was closed. However OrderFill transaction always try to return correct identifier
        public const int INVALID_ACCOUNT_ID = 0;
        /// <summary>
        /// Sentinel text in a closeout's units string meaning the whole order size, which
        /// MarketOrderTransaction_v2.FilledQty checks before parsing the string as a number.
        /// </summary>
        public const string QTY_ALL = "ALL";
        public long id { get; set; }
        public long batchID { get; set; }
        public string instrument { get; set; }
        public string accountID { get; set; }
        public string type { get; set; }

        public long GetID() { return id; }
        /// <summary>
        /// The account name string is turned into an integer id by Account_v2.GetAccountIDByName,
        /// so the result depends on that lookup and not on this object.
        /// </summary>
        public int AccountID() { return Account_v2.GetAccountIDByName(accountID); }
        public string Instrument() { return instrument; }

        public abstract int GetIntID();
        public abstract bool IsBuy();
        public abstract double Price();
        public abstract double AvgPrice();
        public abstract int Qty();
        public abstract int FilledQty();
        public abstract double PL();
        public abstract System.DateTime Time();
        public abstract string TIF();
        public abstract System.DateTime GTDTime();
    }

    /// <summary>
    /// Holds the same identity fields and accessors as OrderTransactionSpecifier, but it is not
    /// abstract, declares no order accessors and does not implement IOrderProperties.
    /// </summary>
    public class OrderTransactionSpecifier2
    {
        public const int INVALID_ORDER_ID = -1;
        public const double EMPTY_PRICE = 0;
        // 0 is default for int. AccountId can become 0 if account was closed. However OrderFill transaction always try to return correct identifier
        public const int INVALID_ACCOUNT_ID = 0;
        public long id { get; set; }
        public long batchID { get; set; }
        public string instrument { get; set; }
        public string accountID { get; set; }

        public long GetID() { return id; }
        public int AccountID() { return Account_v2.GetAccountIDByName(accountID); }
        public string Instrument() { return instrument; }
    }

    /// <summary>
    /// Adds the fields common to order-creation and order-reject transactions, and derives side and
    /// size from the signed units value.
    /// </summary>
    public abstract class OrderTransactionBase : OrderTransactionSpecifier, IOrderProperties
    {
        public System.DateTime time { get; set; }
        public long userID { get; set; }
        public string requestID { get; set; }
        public int units { get; set; }
        public string timeInForce { get; set; }
        public string positionFill { get; set; }

        /// <summary>
        /// A positive units value means a buy. Zero or negative means a sell, so units = -500 gives
        /// false.
        /// </summary>
        public override bool IsBuy() { return units > 0; }
        /// <summary>
        /// Size is the magnitude of units, so units = -500 gives 500 whatever the side.
        /// </summary>
        public override int Qty() { int qty = Math.Abs(units); return qty; }

        // never
        public override double PL() { return 0; }
        public override System.DateTime Time() { return time; }
        /// <summary>
        /// Passes the raw timeInForce string through with no check or mapping.
        /// </summary>
        public override string TIF() { return timeInForce; }
    }

    public class MarketOrderTransaction_v2 : OrderTransactionBase
    {
        public double priceBound { get; set; }
        public MarketOrderTradeClose_v2 tradeClose { get; set; }
        public MarketOrderPositionCloseout_v2 longPositionCloseout { get; set; }
        public MarketOrderPositionCloseout_v2 shortPositionCloseout { get; set; }
        public MarketOrderMarginCloseout_v2 marginCloseout { get; set; }
        public MarketOrderDelayedTradeClose_v2 delayedTradeClose { get; set; }
        public string reason { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
        public TakeProfitDetails_v2 takeProfitOnFill { get; set; }
        public StopLossDetails_v2 stopLossOnFill { get; set; }
        public TrailingStopLossDetails_v2 trailingStopLossOnFill { get; set; }
        public ClientExtensions_v2 tradeClientExtensions { get; set; }

        /// <summary>
        /// Reads the order id from clientExtensions.id. "42" gives 42, while a missing extension
        /// block, a null id or non-numeric text such as "abc" gives INVALID_ORDER_ID (-1).
        /// </summary>
        public override int GetIntID() { int intId; if (clientExtensions != null && int.TryParse(clientExtensions.id, out intId)) { return intId; } return INVALID_ORDER_ID; }
        public override double Price() { return EMPTY_PRICE; }
        public override double AvgPrice() { return EMPTY_PRICE; }     // n/a, only used for fill order
        /// <summary>
        /// Adds up the absolute closeout unit counts from tradeClose, longPositionCloseout and
        /// shortPositionCloseout, in that order. Any of them set to "ALL" replaces the running
        /// total with Qty(). For example, with units = -300, tradeClose "100" and
        /// longPositionCloseout "ALL", the total goes 100 then 300, and a later numeric short
        /// closeout would add to that 300. int.Parse throws if a units string is neither "ALL" nor
        /// an integer.
        /// </summary>
        public override int FilledQty() { int filled = 0; if(tradeClose != null) { if (QTY_ALL == tradeClose.units) { filled = Qty(); }else{ filled += Math.Abs(int.Parse(tradeClose.units)); }}
                                            if(longPositionCloseout != null) { if (QTY_ALL == longPositionCloseout.units) { filled = Qty(); }else{ filled += Math.Abs(int.Parse(longPositionCloseout.units)); }}
                                            if(shortPositionCloseout != null) { if (QTY_ALL == shortPositionCloseout.units) { filled = Qty(); }else{ filled += Math.Abs(int.Parse(shortPositionCloseout.units)); }}                                
                                            return filled; }
        public override System.DateTime GTDTime() { return System.DateTime.MinValue; }           // n/a
    }

    /// <summary>
    /// A rejected market order. It carries the same fields as the market order plus rejectReason,
    /// and it reports no fill and no price.
    /// </summary>
    public class MarketOrderRejectTransaction_v2 : OrderTransactionBase
    {
        public double priceBound { get; set; }
        public MarketOrderTradeClose_v2 tradeClose { get; set; }
        public MarketOrderPositionCloseout_v2 longPositionCloseout { get; set; }
        public MarketOrderPositionCloseout_v2 shortPositionCloseout { get; set; }
        public MarketOrderMarginCloseout_v2 marginCloseout { get; set; }
        public MarketOrderDelayedTradeClose_v2 delayedTradeClose { get; set; }
        public string reason { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
        public TakeProfitDetails_v2 takeProfitOnFill { get; set; }
        public StopLossDetails_v2 stopLossOnFill { get; set; }
        public TrailingStopLossDetails_v2 trailingStopLossOnFill { get; set; }
        public ClientExtensions_v2 tradeClientExtensions { get; set; }
        public string rejectReason { get; set; }

        /// <summary>
        /// Reads the id the same way as the market order: it parses clientExtensions.id and falls
        /// back to -1 when the block is missing or the id is not numeric.
        /// </summary>
        public override int GetIntID() { int intId; if (clientExtensions != null && int.TryParse(clientExtensions.id, out intId)) { return intId; } return INVALID_ORDER_ID; }
        public override double Price() { return EMPTY_PRICE; }  // n/a
        public override double AvgPrice() { return EMPTY_PRICE; }     // n/a, only used for fill order
        /// <summary>
        /// A rejected order never filled, so this is always zero.
        /// </summary>
        public override int FilledQty() { int filled = 0; return filled; }
        public override System.DateTime GTDTime() { return System.DateTime.MinValue; }           // n/a
    }

    /// <summary>
    /// A resting limit order. Price and GTDTime come straight from its price and gtdTime fields,
    /// and it reports no fill.
    /// </summary>
    public class LimitOrderTransaction_v2 : OrderTransactionBase, IOrderProperties
    {
        public double price { get; set; }
        public System.DateTime gtdTime { get; set; }
        public string triggerCondition { get; set; }
        public string reason { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
        public TakeProfitDetails_v2 takeProfitOnFill { get; set; }
        public StopLossDetails_v2 stopLossOnFill { get; set; }
        public TrailingStopLossDetails_v2 trailingStopLossOnFill { get; set; }
        public ClientExtensions_v2 tradeClientExtensions { get; set; }
        public long replacesOrderID { get; set; }
        public long cancellingTransactionID { get; set; }

        /// <summary>
        /// Parses clientExtensions.id into the order id and returns -1 when the block is absent or
        /// the id is not an integer.
        /// </summary>
        public override int GetIntID() { int intId; if (clientExtensions != null && int.TryParse(clientExtensions.id, out intId)) { return intId; } return INVALID_ORDER_ID; }
        public override double Price() { return price; }
        public override double AvgPrice() { return EMPTY_PRICE; }     // n/a, only used for fill order
        public override int FilledQty() { int filled = 0; return filled; }
        public override System.DateTime GTDTime() { return gtdTime; }
    }

    /// <summary>
    /// A rejected limit order. intendedReplacesOrderID takes the place of replacesOrderID, and the
    /// accessors behave as for the limit order.
    /// </summary>
    public class LimitOrderRejectTransaction_v2 : OrderTransactionBase, IOrderProperties
    {
        public double price { get; set; }
        public System.DateTime gtdTime { get; set; }
        public string triggerCondition { get; set; }
        public string reason { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
        public TakeProfitDetails_v2 takeProfitOnFill { get; set; }
        public StopLossDetails_v2 stopLossOnFill { get; set; }
        public TrailingStopLossDetails_v2 trailingStopLossOnFill { get; set; }
        public ClientExtensions_v2 tradeClientExtensions { get; set; }
        public long intendedReplacesOrderID { get; set; }
        public string rejectReason { get; set; }

        public override int GetIntID() { int intId; if (clientExtensions != null && int.TryParse(clientExtensions.id, out intId)) { return intId; } return INVALID_ORDER_ID; }
        public override double Price() { return price; }
        public override double AvgPrice() { return EMPTY_PRICE; }     // n/a, only used for fill order
        public override int FilledQty() { int filled = 0; return filled; }
        public override System.DateTime GTDTime() { return gtdTime; }
    }

    /// <summary>
    /// A stop order. It has the same accessor results as the limit order and adds priceBound to its
    /// stored fields.
    /// </summary>
    public class StopOrderTransaction_v2 : OrderTransactionBase, IOrderProperties
    {
        public double price { get; set; }
        public double priceBound { get; set; }
        public System.DateTime gtdTime { get; set; }
        public string triggerCondition { get; set; }
        public string reason { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
        public TakeProfitDetails_v2 takeProfitOnFill { get; set; }
        public StopLossDetails_v2 stopLossOnFill { get; set; }
        public TrailingStopLossDetails_v2 trailingStopLossOnFill { get; set; }
        public ClientExtensions_v2 tradeClientExtensions { get; set; }
        public long replacesOrderID { get; set; }
        public long cancellingTransactionID { get; set; }

        public override int GetIntID() { int intId; if (clientExtensions != null && int.TryParse(clientExtensions.id, out intId)) { return intId; } return INVALID_ORDER_ID; }
        public override double Price() { return price; }
        public override double AvgPrice() { return EMPTY_PRICE; }     // n/a, only used for fill order
        public override int FilledQty() { int filled = 0; return filled; }
        public override System.DateTime GTDTime() { return gtdTime; }
    }

    /// <summary>
    /// A rejected stop order. It stores rejectReason and intendedReplacesOrderID, and its accessors
    /// match StopOrderTransaction_v2.
    /// </summary>
    public class StopOrderRejectTransaction_v2 : OrderTransactionBase, IOrderProperties
    {
        public double price { get; set; }
        public double priceBound { get; set; }
        public System.DateTime gtdTime { get; set; }
        public string triggerCondition { get; set; }
        public string reason { get; set; }
        public ClientExtensions_v2 clientExtensions { get; set; }
        public TakeProfitDetails_v2 takeProfitOnFill { get; set; }
        public StopLossDetails_v2 stopLossOnFill { get; set; }
        public TrailingStopLossDetails_v2 trailingStopLossOnFill { get; set; }
        public ClientExtensions_v2 tradeClientExtensions { get; set; }
        public long intendedReplacesOrderID { get; set; }
        public string rejectReason { get; set; }

        public override int GetIntID() { int intId; if (clientExtensions != null && int.TryParse(clientExtensions.id, out intId)) { return intId; } return INVALID_ORDER_ID; }
        public override double Price() { return price; }
        public override double AvgPrice() { return EMPTY_PRICE; }     // n/a, only used for fill order
        public override int FilledQty() { int filled = 0; return filled; }
        public override System.DateTime GTDTime() { return gtdTime; }
    }

    /// <summary>
    /// A fill record. It does not inherit OrderTransactionBase, so it defines its own units-based
    /// side and size along with the fill price and realised P/L.
    /// </summary>
    public class OrderFillTransaction_v2 : OrderTransactionSpecifier
    {
        public long orderID { get; set; }
        public string clientOrderID { get; set; }
        public int units { get; set; }
        public double price { get; set; }
        public string reason { get; set; }
        public double pl { get; set; }
        public double financing { get; set; }
        public double accountBalance { get; set; }
        public TradeOpen_v2 tradeOpened { get; set; }
        public List<TradeReduce_v2> tradesClosed { get; set; }
        public TradeReduce_v2 tradeReduced { get; set; }

        /// <summary>
        /// Tries the numeric client order id first, then the broker orderID if it is positive.
        /// clientOrderID "123" gives 123, and null or "abc" with orderID 456 gives 456. Neither
        /// gives -1.
        /// </summary>
        public override int GetIntID() { int intId; if (clientOrderID != null && int.TryParse(clientOrderID, out intId)) {return intId;} if (orderID > 0) { return (int) orderID; } return INVALID_ORDER_ID; }
        public override bool IsBuy() { return units > 0; }
        public override int Qty() { int qty = Math.Abs(units); return qty; }
        public override double Price() { return price; }
        /// <summary>
        /// A fill has a single execution price, so the average is that same price.
        /// </summary>
        public override double AvgPrice() { return price; }
        /// <summary>
        /// Adds the absolute units of the opened trade, every closed trade and the reduced trade.
        /// tradeOpened 50, tradesClosed [-30, -20] and tradeReduced null give 100. Null parts are
        /// skipped, so an empty fill gives 0.
        /// </summary>
        public override int FilledQty() { int filled = 0; if (tradeOpened != null) { filled += Math.Abs(tradeOpened.units); } if (tradesClosed != null) { foreach (var trade in tradesClosed) { filled += Math.Abs(trade.units); } } if (tradeReduced != null) { filled += Math.Abs(tradeReduced.units); } return filled;  }
        /// <summary>
        /// A fill carries no time-in-force, so this is an empty string and not null.
        /// </summary>
        public override string TIF() { return ""; }
        public override double PL() { return pl; }  // at the time of modification
        public override System.DateTime GTDTime() { return System.DateTime.MinValue; }  // n/a
        public override System.DateTime Time() { return System.DateTime.Now; }     // local time, not the fill time
    }
}
