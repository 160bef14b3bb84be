/*
 * Wraps one transaction in an envelope: the common header fields plus one slot for each
 * transaction kind, of which normally only one is set. GetOrder picks the first filled slot in a
 * fixed priority order and returns it as IOrderProperties. GetIntID builds on that and falls back
 * to folding the envelope's own id when no slot is set. IsReplacing finds replacement-driven
 * cancels and rejects by matching text in their reason strings. The heartbeat and account-creation
 * records are separate plain data holders.
 */
using System;
using System.Web.Script.Serialization;

namespace RestApi20.DataTypes
{
    public class Transaction_v2
    {
        public long id { get; set; }
        public DateTime time { get; set; }
        public long userID { get; set; }
        public string accountID { get; set; }
        public long batchID { get; set; }
        public string requestID { get; set; }
        public string type { get; set; }
        public string instrument { get; set; }
        public MarketOrderTransaction_v2 market_order_trans { get; set; }
        public MarketOrderRejectTransaction_v2 market_order_reject_trans { get; set; }
        public LimitOrderTransaction_v2 limit_order_trans { get; set; }
        public LimitOrderRejectTransaction_v2 limit_order_reject_trans { get; set; }
        public StopOrderTransaction_v2 stop_order_trans { get; set; }
        public StopOrderRejectTransaction_v2 stop_order_reject_trans { get; set; }
        public OrderFillTransaction_v2 order_fill_trans { get; set; }
        public OrderCancelTransaction_v2 order_cancel_trans { get; set; }
        public OrderCancelRejectTransaction_v2 order_cancel_reject_trans { get; set; }
        public OrderClientExtensionsModifyTransaction_v2 order_client_extensions_modify_trans { get; set; }

        /// <summary>
        /// Resolves the account name to an integer id with the same Account_v2 lookup the order
        /// classes use.
        /// </summary>
        public int account_Id()
        {
            return Account_v2.GetAccountIDByName(accountID);
        }

        public bool IsInitialized()
        {
            // Also replaces a null instrument with an empty string, so callers that check
            // initialisation first can use instrument without a null check.
            if (instrument == null) { instrument = ""; }
            return (id != 0);
        }

        public bool IsCreated()
        {
            // True only for the market, limit and stop creation slots. Fills, cancels and rejects
            // do not count as created.
            return (market_order_trans != null) || (limit_order_trans != null) || (null != stop_order_trans);
        }

        public bool IsReplacing()
        {
            // Each check is case-insensitive, because the reason is upper-cased before searching
            // for "REQUEST_REPLACE" or "REPLACEMENT". A cancel qualifies only when it has a
            // clientOrderID, and a limit or stop reject only when it has a client extension id.
            // The first match returns true.
            if (null != order_cancel_trans && null != order_cancel_trans.clientOrderID) { if (-1 != order_cancel_trans.reason.ToUpper().IndexOf("REQUEST_REPLACE") || -1 != order_cancel_trans.reason.ToUpper().IndexOf("REPLACEMENT")) { return true; } }
            if (null != limit_order_reject_trans && null != limit_order_reject_trans.clientExtensions && null != limit_order_reject_trans.clientExtensions.id) { if (-1 != limit_order_reject_trans.reason.ToUpper().IndexOf("REQUEST_REPLACE") || -1 != limit_order_reject_trans.reason.ToUpper().IndexOf("REPLACEMENT")) { return true; } }
            if (null != stop_order_reject_trans && null != stop_order_reject_trans.clientExtensions && null != stop_order_reject_trans.clientExtensions.id) { if (-1 != stop_order_reject_trans.reason.ToUpper().IndexOf("REQUEST_REPLACE") || -1 != stop_order_reject_trans.reason.ToUpper().IndexOf("REPLACEMENT")) { return true; } }
            return false;
        }

        public long GetID() { return id; }

        /// <summary>
        /// For example, 2147483648 gives 1, and an id below int.MaxValue comes back unchanged.
        /// </summary>
        private static long GetIntID32(long BrokerID) { return BrokerID % int.MaxValue; }   // folds the broker id into the 32-bit range
        /// <summary>
        /// Prefers the order-level integer id from whichever slot GetOrder picks. If every slot is
        /// empty, it folds the transaction id instead.
        /// </summary>
        public long GetIntID() { IOrderProperties ordProp = GetOrder(); if (null != ordProp) { return ordProp.GetIntID(); } else { return GetIntID32(GetID()); } }
        
        /// <summary>
        /// Checks the slots in a fixed order: creations first, then fill, cancel, cancel reject,
        /// the three rejects and client-extension modify. If more than one slot is set, the
        /// earliest in this order wins, and null means none is set.
        /// </summary>
        public IOrderProperties GetOrder()
        {
            if (null != this.market_order_trans)
            {
                return this.market_order_trans;
            }
            else if (null != this.limit_order_trans)
            {
                return this.limit_order_trans;
            }
            else if (null != this.stop_order_trans)
            {
                return this.stop_order_trans;
            }
            else if (null != this.order_fill_trans)
            {
                return this.order_fill_trans;
            }
            else if (null != this.order_cancel_trans)
            {
                return this.order_cancel_trans;
            }
            else if (null != this.order_cancel_reject_trans)
            {
                return this.order_cancel_reject_trans;
            }
            else if (null != this.market_order_reject_trans)
            {
                return this.market_order_reject_trans;
            }
            else if (null != this.limit_order_reject_trans)
            {
                return this.limit_order_reject_trans;
            }
            else if (null != this.stop_order_reject_trans)
            {
                return this.stop_order_reject_trans;
            } 
            else if (null != this.order_client_extensions_modify_trans)
            {
                return this.order_client_extensions_modify_trans;
            }
            return null;
        }
    }

    // This object is used to keep alive the connection between client and server
    public class TransactionHeartbeat_v2
    {
        public string type { get; set; }
        public long lastTransactionID { get; set; }
        public DateTime time { get; set; }
    }

    /// <summary>
    /// Account-creation record: the standard header fields plus division, site, account user,
    /// account number and home currency.
    /// </summary>
    public class CreateTransaction_v2
    {
        public long id { get; set; }
        public DateTime time { get; set; }
        public long userID { get; set; }
        public string accountID { get; set; }
        public long batchID { get; set; }
        public string requestID { get; set; }
        public string type { get; set; }
        public long divisionID { get; set; }
        public long siteID { get; set; }
        public long accountUserID { get; set; }
        public long accountNumber { get; set; }
        public string homeCurrency { get; set; }
    }
}
