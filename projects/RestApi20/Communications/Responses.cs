using System.Collections.Generic;
using RestApi20.DataTypes;

namespace RestApi20.Communications
{
    public class AccountsResponse_v2
    {
        public List<AccountProperties_v2> accounts { get; set; }
    }

    public class AccountResponse_v2
    {
        public Account_v2 account { get; set; }
        public long lastTransactionID { get; set; }
    }

    public class PositionsResponse_v2
    {
        public List<Position_v2> positions { get; set; }
        public long lastTransactionID { get; set; }
    }

    public class OrdersResponse_v2
    {
        public List<Order_v2> orders { get; set; }
        public long lastTransactionID { get; set; }
    }

    public class TypeOrdersResponse_v2<T>
    {
        public List<T> orders { get; set; }
        public long lastTransactionID { get; set; }
    }

    public class TypeOrderResponse_v2<T>
    {
        public T order { get; set; }
        public long lastTransactionID { get; set; }
    }

    public class OrderResponse_v2
    {
        public Order_v2 order { get; set; }
        public long lastTransactionID { get; set; }
    }

    public class OrderCancelResponse_v2
    {
        public OrderCancelTransaction_v2 orderCancelTransaction { get; set; }
        public List<int> relatedTransactionIDs { get; set; }
        public long lastTransactionID { get; set; }
    }
}
