/*
 * Response shapes for order-modify requests and their error replies. The generic base holds the
 * transactions a response may carry, typed by T for create and reissue, and exposes them through
 * the IOrderProperties accessors. The market, limit and stop subclasses implement those accessors
 * by reading whichever transaction is present. Most accessors read orderCreateTransaction only,
 * fill-derived values read orderFillTransaction, and IsBuy and Qty fall back through create, fill
 * and reissue in turn. When the needed transaction is null an accessor returns a sentinel (-1, 0,
 * empty string, DateTime.MinValue or false) instead of throwing, so callers must test for these
 * values.
 */
using System.Collections.Generic;

namespace RestApi20.Communications
{
    // This object is returned by requests that attempt to modify an Order
    public abstract class OrderModifyRequestResponse_v2<T> : DataTypes.IOrderProperties
    {
        /// <summary>
        /// Returned by GetIntID, and widened to long by GetID, when no create transaction is
        /// present.
        /// </summary>
        public const int INVALID_ORDER_ID = -1;
        /// <summary>
        /// Sentinel for Price and AvgPrice when the transaction that carries the price is null; it
        /// cannot be told apart from a real zero price.
        /// </summary>
        public const double EMPTY_PRICE = 0;
        // 0 is default for int. AccountId can become 0 if account was closed. However OrderFill transaction always try to return correct identifier
        public const int INVALID_ACCOUNT_ID = 0; 
        // This object is returned when the request to modify an order has been successfully created
        public DataTypes.OrderCancelTransaction_v2 orderCancelTransaction { get; set; }
        /// <summary>
        /// Generic so each subclass gets the concrete create transaction type whose accessors it
        /// forwards to.
        /// </summary>
        public T orderCreateTransaction { get; set; }
        public DataTypes.OrderFillTransaction_v2 orderFillTransaction { get; set; }
        /// <summary>
        /// Only IsBuy and Qty read this, as fallbacks when orderCreateTransaction is null.
        /// </summary>
        public T orderReissueTransaction { get; set; }
        public T orderReissueRejectTransaction { get; set; }
        // This object is returned when a replaced order has been filled, and closes the replacing order.
        public DataTypes.OrderCancelTransaction_v2 replacingOrderCancelTransaction { get; set; }

        /// <summary>
        /// Each subclass answers these from its typed transactions; the base cannot, since T
        /// carries no constraint exposing them.
        /// </summary>
        public abstract int GetIntID();
        public abstract long GetID();

        public abstract int AccountID();
        public abstract bool IsBuy();
        public abstract double Price();
        public abstract double AvgPrice();
        public abstract int Qty();
        public abstract int FilledQty();
        /// <summary>
        /// Always 0 whatever transactions the response holds; it is not virtual, so no subclass
        /// changes it.
        /// </summary>
        public double PL() { return 0; }     // result of modification
        public abstract System.DateTime Time();
        public abstract string Instrument();
        public abstract string TIF();
        public abstract System.DateTime GTDTime();

        public List<int> relatedTransactionIDs { get; set; }
        public long lastTransactionID { get; set; }
    }
    /// <summary>
    /// Market variant: Price has no create-transaction source and always returns EMPTY_PRICE, while
    /// the other accessors match the limit and stop variants.
    /// </summary>
    public class MarketOrderModifyRequestResponse_v2 : OrderModifyRequestResponse_v2<DataTypes.MarketOrderTransaction_v2>
    {
        /// <summary>
        /// When create is null this returns -1 even if a fill transaction is present, since the ID
        /// is read from create only.
        /// </summary>
        public override int GetIntID() { if (orderCreateTransaction == null) { return INVALID_ORDER_ID; } return orderCreateTransaction.GetIntID(); }
        public override long GetID() { if (orderCreateTransaction == null) { return INVALID_ORDER_ID; } return orderCreateTransaction.GetID(); }
        public override int AccountID() { if (orderCreateTransaction == null) { return INVALID_ACCOUNT_ID; } return orderCreateTransaction.AccountID(); }
        /// <summary>
        /// Side comes from create, else fill, else reissue; with none of them false is returned, so
        /// false does not prove a sell.
        /// </summary>
        public override bool IsBuy() { if (orderCreateTransaction == null) { if (orderFillTransaction == null) { if (orderReissueTransaction == null) { return false; } return orderReissueTransaction.IsBuy(); } return orderFillTransaction.IsBuy(); } return orderCreateTransaction.IsBuy(); }
        public override double Price() { return EMPTY_PRICE; }
        /// <summary>
        /// Average price exists only on the fill; with no fill it is 0 even when create carries a
        /// price.
        /// </summary>
        public override double AvgPrice() { if (orderFillTransaction == null) { return EMPTY_PRICE; } return orderFillTransaction.AvgPrice(); }
        /// <summary>
        /// Create quantity wins when present; otherwise fill plus reissue quantity, e.g. fill 100
        /// and reissue 50 give 150, fill 100 alone gives 100, and no fill gives 0 even if a reissue
        /// exists.
        /// </summary>
        public override int Qty() { if (orderCreateTransaction == null) { if (orderFillTransaction == null) { return 0; } return orderFillTransaction.Qty() + (orderReissueTransaction != null ? orderReissueTransaction.Qty() : 0); } return orderCreateTransaction.Qty(); }
        /// <summary>
        /// Filled quantity is 0 without a fill transaction, regardless of create or reissue.
        /// </summary>
        public override int FilledQty() { if (orderFillTransaction == null) { return 0; } return orderFillTransaction.FilledQty(); }
        /// <summary>
        /// Time, Instrument, TIF and GTDTime read only create, so a fill-only response yields
        /// DateTime.MinValue or empty strings here.
        /// </summary>
        public override System.DateTime Time() { if (orderCreateTransaction == null) { return System.DateTime.MinValue; } return orderCreateTransaction.Time(); }
        public override string Instrument() { if (orderCreateTransaction == null) { return ""; } return orderCreateTransaction.Instrument(); }
        public override string TIF() { if (orderCreateTransaction == null) { return ""; } return orderCreateTransaction.TIF(); }
        public override System.DateTime GTDTime() { if (orderCreateTransaction == null) { return System.DateTime.MinValue; } return orderCreateTransaction.GTDTime(); }
    }
    /// <summary>
    /// Limit variant: identical to the market one except Price forwards to
    /// orderCreateTransaction.Price().
    /// </summary>
    public class LimitOrderModifyRequestResponse_v2 : OrderModifyRequestResponse_v2<DataTypes.LimitOrderTransaction_v2>
    {
        public override int GetIntID() { if (orderCreateTransaction == null) { return INVALID_ORDER_ID; } return orderCreateTransaction.GetIntID(); }
        public override long GetID() { if (orderCreateTransaction == null) { return INVALID_ORDER_ID; } return orderCreateTransaction.GetID(); }
        public override int AccountID() { if (orderCreateTransaction == null) { return INVALID_ACCOUNT_ID; } return orderCreateTransaction.AccountID(); }
        public override bool IsBuy() { if (orderCreateTransaction == null) { if (orderFillTransaction == null) { if (orderReissueTransaction == null) { return false; } return orderReissueTransaction.IsBuy(); } return orderFillTransaction.IsBuy(); } return orderCreateTransaction.IsBuy(); }
        /// <summary>
        /// Returns EMPTY_PRICE when create is null, even if a fill supplies AvgPrice.
        /// </summary>
        public override double Price() { if (orderCreateTransaction == null) { return EMPTY_PRICE; } return orderCreateTransaction.Price(); }
        public override double AvgPrice() { if (orderFillTransaction == null) { return EMPTY_PRICE; } return orderFillTransaction.AvgPrice(); }
        public override int Qty() { if (orderCreateTransaction == null) { if (orderFillTransaction == null) { return 0; } return orderFillTransaction.Qty() + (orderReissueTransaction != null ? orderReissueTransaction.Qty() : 0); } return orderCreateTransaction.Qty(); }
        public override int FilledQty() { if (orderFillTransaction == null) { return 0; } return orderFillTransaction.FilledQty(); }
        public override System.DateTime Time() { if (orderCreateTransaction == null) { return System.DateTime.MinValue; } return orderCreateTransaction.Time(); }
        public override string Instrument() { if (orderCreateTransaction == null) { return ""; } return orderCreateTransaction.Instrument(); }
        public override string TIF() { if (orderCreateTransaction == null) { return ""; } return orderCreateTransaction.TIF(); }
        public override System.DateTime GTDTime() { if (orderCreateTransaction == null) { return System.DateTime.MinValue; } return orderCreateTransaction.GTDTime(); }
    }
    /// <summary>
    /// Stop variant: same logic as the limit variant, over StopOrderTransaction_v2.
    /// </summary>
    public class StopOrderModifyRequestResponse_v2 : OrderModifyRequestResponse_v2<DataTypes.StopOrderTransaction_v2>
    {
        public override int GetIntID() { if (orderCreateTransaction == null) { return INVALID_ORDER_ID; } return orderCreateTransaction.GetIntID(); }
        public override long GetID() { if (orderCreateTransaction == null) { return INVALID_ORDER_ID; } return orderCreateTransaction.GetID(); }
        public override int AccountID() { if (orderCreateTransaction == null) { return INVALID_ACCOUNT_ID; } return orderCreateTransaction.AccountID(); }
        public override bool IsBuy() { if (orderCreateTransaction == null) { if (orderFillTransaction == null) { if (orderReissueTransaction == null) { return false; } return orderReissueTransaction.IsBuy(); } return orderFillTransaction.IsBuy(); } return orderCreateTransaction.IsBuy(); }
        public override double Price() { if (orderCreateTransaction == null) { return EMPTY_PRICE; } return orderCreateTransaction.Price(); }
        public override double AvgPrice() { if (orderFillTransaction == null) { return EMPTY_PRICE; } return orderFillTransaction.AvgPrice(); }
        public override int Qty() { if (orderCreateTransaction == null) { if (orderFillTransaction == null) { return 0; } return orderFillTransaction.Qty() + (orderReissueTransaction != null ? orderReissueTransaction.Qty() : 0); } return orderCreateTransaction.Qty(); }
        public override int FilledQty() { if (orderFillTransaction == null) { return 0; } return orderFillTransaction.FilledQty(); }
        public override System.DateTime Time() { if (orderCreateTransaction == null) { return System.DateTime.MinValue; } return orderCreateTransaction.Time(); }
        public override string Instrument() { if (orderCreateTransaction == null) { return ""; } return orderCreateTransaction.Instrument(); }
        public override string TIF() { if (orderCreateTransaction == null) { return ""; } return orderCreateTransaction.TIF(); }
        public override System.DateTime GTDTime() { if (orderCreateTransaction == null) { return System.DateTime.MinValue; } return orderCreateTransaction.GTDTime(); }
    }

    // This object is returned when the request to cancel an order has been rejected
    public class InvalidOrderModifyRequestResponse_v2
    {
        /// <summary>
        /// Typed as the base Transaction_v2 rather than an order-specific transaction.
        /// </summary>
        public DataTypes.Transaction_v2 orderRejectTransaction { get; set; }
        public List<int> relatedTransactionIDs { get; set; }
        public long lastTransactionID { get; set; }
        /// <summary>
        /// errorCode is a string, not a number as in RequestError.code.
        /// </summary>
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    // This object is returned when the client tries to cancel a non-existing OrderID
    public class NotExistOrderModifyRequestResponse_v2
    {
        /// <summary>
        /// Differs from InvalidOrderModifyRequestResponse_v2 only in the name of its reject
        /// transaction field.
        /// </summary>
        public DataTypes.Transaction_v2 orderCancelRejectTransaction { get; set; }
        public List<int> relatedTransactionIDs { get; set; }
        public long lastTransactionID { get; set; }
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    // This object is returned as error message by any requests that are unable to find a Trade
    public class RequestError
    {
        /// <summary>
        /// Numeric code plus message and moreInfo, unlike RequestError_v2 which carries only
        /// errorMessage.
        /// </summary>
        public int code { get; set; }
        public string message { get; set; }
        public string moreInfo { get; set; }
    }

    // This object is returned as error message by any requests that are unable to find a Trade
    public class RequestError_v2
    {
        public string errorMessage { get; set; }
    }
}
