/*
 * Declares the duplex WCF contract that clients call over the named pipe, with ITTCallbacks as the
 * channel back to each client. Register and UnRegister take a client ID, and most other operations
 * take a CID string as their first argument.
 */
using System.ServiceModel;
using IxteTo;
using TTAPIWrap;

namespace TTServiceLib
{
    [ServiceContract(CallbackContract = typeof (ITTCallbacks))]
    public interface ITTService
    {
        [OperationContract]
        void Register(string clientID);

        [OperationContract]
        void UnRegister(string clientID);

        /// <summary>
        /// Unlike the account, order and data operations, this one takes no CID.
        /// </summary>
        [OperationContract]
        bool Connect(ConnectionParams connParams);

        [OperationContract]
        string[] AccountsList(string CID);

        [OperationContract]
        int PlaceOrder(string CID, string symbol, string account, Order order);

        [OperationContract]
        bool CancelOrder(string CID, int id);

        [OperationContract]
        void AddTicker(string CID, string hash, string ticker);

        [OperationContract]
        Symbol SymbolByHash(string CID, string hash);

        [OperationContract]
        void DataSubscribe(string CID, Symbol symbol);

        [OperationContract]
        void DataUnsubscribe(string CID, Symbol symbol);

        [OperationContract]
        void DOMSubscribe(string CID, int id, Symbol symbol);

        [OperationContract]
        void DOMUnsubscribe(string CID, int id);

        /// <summary>
        /// It returns nothing, so any matches can reach the client only through the callback
        /// contract.
        /// </summary>
        [OperationContract]
        void SearchSymbols(string CID, string pattern);

        [OperationContract]
        void MarketPositionUpdatesSubscribe(string CID, string account);

        [OperationContract]
        void OrderUpdatesSubscribe(string CID, string account);

        [OperationContract]
        void BalanceUpdatesSubscribe(string CID, string account);
    }
}
