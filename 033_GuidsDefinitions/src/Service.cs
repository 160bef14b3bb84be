using System;
using System.ServiceModel;

namespace TTATPlugin
{
    namespace TTServiceRef
    {
        [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
        [ServiceContract(ConfigurationName = "TTServiceRef.ITTService", CallbackContract = typeof(TTServiceRef.ITTServiceCallback))]
        public interface ITTService
        {
            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/Register", ReplyAction = "http://tempuri.org/ITTService/RegisterResponse")]
            void Register(string clientID);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/UnRegister", ReplyAction = "http://tempuri.org/ITTService/UnRegisterResponse")]
            void UnRegister(string clientID);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/Connect", ReplyAction = "http://tempuri.org/ITTService/ConnectResponse")]
            bool Connect(ConnectionParams connParams);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/AccountsList", ReplyAction = "http://tempuri.org/ITTService/AccountsListResponse")]
            string[] AccountsList(string CID);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/PlaceOrder", ReplyAction = "http://tempuri.org/ITTService/PlaceOrderResponse")]
            int PlaceOrder(string CID, string symbol, string account, Order order);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/CancelOrder", ReplyAction = "http://tempuri.org/ITTService/CancelOrderResponse")]
            bool CancelOrder(string CID, int id);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/AddTicker", ReplyAction = "http://tempuri.org/ITTService/AddTickerResponse")]
            void AddTicker(string CID, string hash, string ticker);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/SymbolByHash", ReplyAction = "http://tempuri.org/ITTService/SymbolByHashResponse")]
            Symbol SymbolByHash(string CID, string hash);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/DataSubscribe", ReplyAction = "http://tempuri.org/ITTService/DataSubscribeResponse")]
            void DataSubscribe(string CID, Symbol symbol);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/DataUnsubscribe", ReplyAction = "http://tempuri.org/ITTService/DataUnsubscribeResponse")]
            void DataUnsubscribe(string CID, Symbol symbol);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/DOMSubscribe", ReplyAction = "http://tempuri.org/ITTService/DOMSubscribeResponse")]
            void DOMSubscribe(string CID, int id, Symbol symbol);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/DOMUnsubscribe", ReplyAction = "http://tempuri.org/ITTService/DOMUnsubscribeResponse")]
            void DOMUnsubscribe(string CID, int id);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/SearchSymbols", ReplyAction = "http://tempuri.org/ITTService/SearchSymbolsResponse")]
            void SearchSymbols(string CID, string pattern);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/MarketPositionUpdatesSubscribe", ReplyAction = "http://tempuri.org/ITTService/MarketPositionUpdatesSubscribeResponse")]
            void MarketPositionUpdatesSubscribe(string CID, string account);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OrderUpdatesSubscribe", ReplyAction = "http://tempuri.org/ITTService/OrderUpdatesSubscribeResponse")]
            void OrderUpdatesSubscribe(string CID, string account);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/BalanceUpdatesSubscribe", ReplyAction = "http://tempuri.org/ITTService/BalanceUpdatesSubscribeResponse")]
            void BalanceUpdatesSubscribe(string CID, string account);
        }


        [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
        public interface ITTServiceCallback
        {
            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/TTInfo", ReplyAction = "http://tempuri.org/ITTService/TTInfoResponse")]
            void TTInfo(int code, int addressee, string info);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnConnectionState", ReplyAction = "http://tempuri.org/ITTService/OnConnectionStateResponse")]
            void OnConnectionState(int state);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnOrderState", ReplyAction = "http://tempuri.org/ITTService/OnOrderStateResponse")]
            void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action,
                              double limitPrice, double stopPrice, double executionPrice, int state,
                              string brokerID, int TIFType, System.DateTime TIFDate);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnRealTime", ReplyAction = "http://tempuri.org/ITTService/OnRealTimeResponse")]
            void OnRealTime(TTServiceRef.RTTick tick);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnStatusLine", ReplyAction = "http://tempuri.org/ITTService/OnStatusLineResponse")]
            void OnStatusLine(SLData tick);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnHistoryTicks", ReplyAction = "http://tempuri.org/ITTService/OnHistoryTicksResponse")]
            void OnHistoryTicks(int reqID, TTServiceRef.HTick[] ticks);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnHistoryBars", ReplyAction = "http://tempuri.org/ITTService/OnHistoryBarsResponse")]
            void OnHistoryBars(int reqID, TTServiceRef.HBar[] bars);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnSymbolSearch", ReplyAction = "http://tempuri.org/ITTService/OnSymbolSearchResponse")]
            void OnSymbolSearch(string pattern, TTServiceRef.Symbol[] symbols);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnDOM", ReplyAction = "http://tempuri.org/ITTService/OnDOMResponse")]
            void OnDOM(int id, TTServiceRef.DOMData data);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnBalance", ReplyAction = "http://tempuri.org/ITTService/OnBalanceResponse")]
            void OnBalance(string account, double balance);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnPosition", ReplyAction = "http://tempuri.org/ITTService/OnPositionResponse")]
            void OnPosition(string account, string symbol_hash, int quantity, double avg_price, double pl, string currency);

            [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/ITTService/OnPositionPL", ReplyAction = "http://tempuri.org/ITTService/OnPositionPLResponse")]
            void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
        }

    }
}
