// Copy of the BridaRo service client contract of 012 (Source/BridaRo/Process/BridaRoService.cs) for the data feed (CynoDor.BridaRoServiceRef).
using System;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using CynoDor.BridaRoServiceRef;
using System.ServiceModel.Description;


namespace CynoDor.BridaRoServiceRef
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IBridaRoServiceCallback
    {
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/BridaRoInfo", ReplyAction = "http://tempuri.org/IBridaRoService/BridaRoInfoResponse")]
        void BridaRoInfo(int /*enInfo*/ code, int /*enAddressee*/  addressee, string info);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnConnectionState", ReplyAction = "http://tempuri.org/IBridaRoService/OnConnectionStateResponse")]
        void OnConnectionState(int state);

        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnOrderState", ReplyAction = "http://tempuri.org/IBridaRoService/OnOrderStateResponse")]
        void OnOrderState(string account, string symbol, int id, int q, int qFilled, int /*action*/ action, double limitPrice, double stopPrice, double executionPrice, int state);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnRealTime", ReplyAction = "http://tempuri.org/IBridaRoService/OnRealTimeResponse")]
        void OnRealTime(RTTick tick);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnStatusLine", ReplyAction = "http://tempuri.org/IBridaRoService/OnStatusLineResponse")]
        void OnStatusLine(SLData tick);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnHistoryTicks", ReplyAction = "http://tempuri.org/IBridaRoService/OnHistoryTicksResponse")]
        void OnHistoryTicks(int reqID, HTick[] ticks);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnHistoryBars", ReplyAction = "http://tempuri.org/IBridaRoService/OnHistoryBarsResponse")]
        void OnHistoryBars(int reqID, HBar[] bars);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnSymbolSearch", ReplyAction = "http://tempuri.org/IBridaRoService/OnSymbolSearchResponse")]
        void OnSymbolSearch(string pattern, Symbol[] symbols);
        // regarding DOM
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnDOM", ReplyAction = "http://tempuri.org/IBridaRoService/OnDOMResponse")]
        void OnDOM(int id, DOMData data);
        // regarding accounting
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnBalance", ReplyAction = "http://tempuri.org/IBridaRoService/OnBalanceResponse")]
        void OnBalance(string account, double balance);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnPosition", ReplyAction = "http://tempuri.org/IBridaRoService/OnPositionResponse")]
        void OnPosition(string account, string symbol_hash, int quantity, double avg_price);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OnPositionPL", ReplyAction = "http://tempuri.org/IBridaRoService/OnPositionPLResponse")]
        void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
    }
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "BridaRoServiceRef.IBridaRoService", CallbackContract = typeof(IBridaRoServiceCallback))]
    public interface IBridaRoService
    {
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/Register", ReplyAction = "http://tempuri.org/IBridaRoService/RegisterResponse")]
        void Register(string clientID);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/UnRegister", ReplyAction = "http://tempuri.org/IBridaRoService/UnRegisterResponse")]
        void UnRegister(string clientID);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/Connect", ReplyAction = "http://tempuri.org/IBridaRoService/ConnectResponse")]
        bool Connect(ConnectionParams connParams);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/AccountsList", ReplyAction = "http://tempuri.org/IBridaRoService/AccountsListResponse")]
        string[] AccountsList();
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/PlaceOrder", ReplyAction = "http://tempuri.org/IBridaRoService/PlaceOrderResponse")]
        int PlaceOrder(string symbol, string account, Order order);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/CancelOrder", ReplyAction = "http://tempuri.org/IBridaRoService/CancelOrderResponse")]
        bool CancelOrder(int id);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/AddTicker", ReplyAction = "http://tempuri.org/IBridaRoService/AddTickerResponse")]
        void AddTicker(string hash, string ticker);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/SymbolByHash", ReplyAction = "http://tempuri.org/IBridaRoService/SymbolByHashResponse")]
        Symbol SymbolByHash(string hash);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DataSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DataSubscribeResponse")]
        void DataSubscribe(Symbol symbol);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DataUnsubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DataUnsubscribeResponse")]
        void DataUnsubscribe(Symbol symbol);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/HistorySubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/HistorySubscribeResponse")]
        void HistorySubscribe(Symbol symbol, int id, int res, int resSize, DateTime from, DateTime to, string sessTZinfo);
        // regarding DOM
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DOMSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DOMSubscribeResponse")]
        void DOMSubscribe(int id, Symbol symbol);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/DOMUnsubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/DOMUnsubscribeResponse")]
        void DOMUnsubscribe(int id);
        // symbol search
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/SearchSymbols", ReplyAction = "http://tempuri.org/IBridaRoService/SearchSymbolsResponse")]
        void SearchSymbols(string pattern);

        // accounting
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/MarketPositionUpdatesSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/MarketPositionUpdatesSubscribeResponse")]
        void MarketPositionUpdatesSubscribe(string account);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/OrderUpdatesSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/OrderUpdatesSubscribeResponse")]
        void OrderUpdatesSubscribe(string account);
        [OperationContract(Action = "http://tempuri.org/IBridaRoService/BalanceUpdatesSubscribe", ReplyAction = "http://tempuri.org/IBridaRoService/BalanceUpdatesSubscribeResponse")]
        void BalanceUpdatesSubscribe(string account);
    }
}
