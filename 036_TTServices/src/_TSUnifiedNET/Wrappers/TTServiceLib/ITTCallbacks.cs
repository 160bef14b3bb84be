using System;
using System.ServiceModel;

namespace TTServiceLib
{
    public interface ITTCallbacks
    {
        [OperationContract]
        void TTInfo(int code, int addressee, string info);

        [OperationContract]
        void OnConnectionState(int state);
        [OperationContract]
        void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action, double limitPrice, double stopPrice, double executionPrice,
                        int state, string brokerID, int TIFType, DateTime TIFDate);
        [OperationContract]
        void OnRealTime(RTTick tick);
        [OperationContract]
        void OnStatusLine(SLData tick);
        [OperationContract]
        void OnHistoryTicks(int reqID, HTick[] ticks);
        [OperationContract]
        void OnHistoryBars(int reqID, HBar[] bars);
        [OperationContract]
        void OnSymbolSearch(string pattern, Symbol[] symbols);
        [OperationContract]
        void OnDOM(int id, DOMData data);
        [OperationContract]
        void OnBalance(string account, double balance);
        [OperationContract]
        void OnPosition(string account, string symbol_hash, int quantity, double avg_price, double pl, string currency);
        [OperationContract]
        void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
    }
}
