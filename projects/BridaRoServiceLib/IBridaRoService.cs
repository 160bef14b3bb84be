using System;
using System.ServiceModel;

namespace BridaRoServiceLib
{
    /// <summary>
    /// The BridaRo service contract (http://tempuri.org/IBridaRoService, as the clients' copies name its actions). Every
    /// operation is request-reply; the parameter names are the ones the clients' messages carry.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IBridaRoCallbacks))]
    public interface IBridaRoService
    {
        [OperationContract]
        void Register(string clientID);
        [OperationContract]
        void UnRegister(string clientID);
        [OperationContract]
        bool Connect(ConnectionParams connParams);
        [OperationContract]
        string[] AccountsList();
        [OperationContract]
        int PlaceOrder(string symbol, string account, Order order);
        [OperationContract]
        bool CancelOrder(int id);
        [OperationContract]
        void AddTicker(string hash, string ticker);
        [OperationContract]
        Symbol SymbolByHash(string hash);
        [OperationContract]
        void DataSubscribe(Symbol symbol);
        [OperationContract]
        void DataUnsubscribe(Symbol symbol);
        [OperationContract]
        void HistorySubscribe(Symbol symbol, int id, int res, int resSize, DateTime from, DateTime to, string sessTZinfo);
        [OperationContract]
        void DOMSubscribe(int id, Symbol symbol);
        [OperationContract]
        void DOMUnsubscribe(int id);
        [OperationContract]
        void SearchSymbols(string pattern);
        [OperationContract]
        void MarketPositionUpdatesSubscribe(string account);
        [OperationContract]
        void OrderUpdatesSubscribe(string account);
        [OperationContract]
        void BalanceUpdatesSubscribe(string account);
    }
}
