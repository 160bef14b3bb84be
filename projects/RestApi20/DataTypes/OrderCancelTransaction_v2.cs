using System;

namespace RestApi20.DataTypes
{
    // Transactions about an existing order: cancelled, cancel refused, client extensions changed. They name the
    // order (orderID, clientOrderID) and carry no quantity or price.
    public abstract class OrderReferenceTransaction_v2 : OrderTransactionSpecifier
    {
        public DateTime time { get; set; }
        public long orderID { get; set; }
        public string clientOrderID { get; set; }

        /// <summary>
        /// Preference is a clientOrderID that parses as an int, then orderID, then
        /// INVALID_ORDER_ID. For example, "42" gives 42, while a null clientOrderID with orderID
        /// 1005 gives 1005.
        /// </summary>
        public override int GetIntID() { int intId; if (clientOrderID != null && int.TryParse(clientOrderID, out intId)) { return intId; } if (orderID > 0) { return (int)orderID; } return INVALID_ORDER_ID; }
        /// <summary>
        /// These transactions carry no side, price, quantity or time in force, so each accessor
        /// returns its neutral value.
        /// </summary>
        public override bool IsBuy() { return false; }
        public override double Price() { return EMPTY_PRICE; }
        public override double AvgPrice() { return EMPTY_PRICE; }
        public override int Qty() { return 0; }
        public override int FilledQty() { return 0; }
        public override double PL() { return 0; }
        public override DateTime Time() { return time; }
        public override string TIF() { return ""; }
        public override DateTime GTDTime() { return DateTime.MinValue; }
    }

    public class OrderCancelTransaction_v2 : OrderReferenceTransaction_v2
    {
        public string reason { get; set; }
        public long replacedByOrderID { get; set; }
    }

    public class OrderCancelRejectTransaction_v2 : OrderReferenceTransaction_v2
    {
        public string rejectReason { get; set; }
    }

    public class OrderClientExtensionsModifyTransaction_v2 : OrderReferenceTransaction_v2
    {
        public ClientExtensions_v2 clientExtensionsModify { get; set; }
        public ClientExtensions_v2 tradeClientExtensionsModify { get; set; }
    }
}
