using System;
using System.Collections.Generic;
using RestApi20.Communications;

namespace RestApi20.DataTypes
{
    public enum EHistoryRequestStatus
    {
        Complete,
        Aborted,
        AsyncCompleted
    }

    [Serializable]
    public delegate void HistoryCallback(int id, List<CandleTrade> trades, List<CandleAskBid> askBids, EHistoryRequestStatus status);

    [Serializable]
    public delegate void TransactionCallback(List<Transaction_v2> transactions);

    public delegate void AccountDetailsCallback(string id, AccountResponse_v2 details);
    public delegate void AccountPositionsCallback(string id, PositionsResponse_v2 positions);
    public delegate void AccountTransactionsCallback(string id, TransactionsResponse_v2 transactions);
    public delegate void AccountRequestCompletedCallback(string id);

    /// <summary>What Rest20.UpdateAccount reports: the account, its positions, the transactions since an id, the end.</summary>
    public class AccountCallbacks
    {
        public AccountDetailsCallback account_details_callback;
        public AccountPositionsCallback account_positions_callback;
        public AccountTransactionsCallback account_transactions_callback;
        public AccountRequestCompletedCallback request_completed_callback;
    }
}
