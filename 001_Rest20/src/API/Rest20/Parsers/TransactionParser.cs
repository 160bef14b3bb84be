/*
 * Response shapes for a single transaction, a transaction list and a list typed by T; these use
 * public fields rather than properties.
 */
using System.Collections.Generic;

namespace RestApi20.Communications
{
    public class TransactionResponse_v2
    {
        public DataTypes.Transaction_v2 transaction;
    }

    public class TransactionsResponse_v2
    {
        public List<DataTypes.Transaction_v2> transactions;
        public long lastTransactionID;
    }

    public class TypeTransactionsResponse_v2<T>
    {
        public List<T> transactions;
        public long lastTransactionID;
    };
}
