using System.ServiceModel;

namespace BridaRoServiceLib
{
    /// <summary>What the service sends back to its clients (their IBridaRoServiceCallback).</summary>
    public interface IBridaRoCallbacks
    {
        [OperationContract(IsOneWay = true)]
        void BridaRoInfo(int code, int addressee, string info);
        [OperationContract(IsOneWay = true)]
        void OnConnectionState(int state);
        [OperationContract(IsOneWay = true)]
        void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action, double limitPrice, double stopPrice, double executionPrice, int state);
        [OperationContract(IsOneWay = true)]
        void OnRealTime(RTTick tick);
        [OperationContract(IsOneWay = true)]
        void OnStatusLine(SLData tick);
        [OperationContract(IsOneWay = true)]
        void OnHistoryTicks(int reqID, HTick[] ticks);
        [OperationContract(IsOneWay = true)]
        void OnHistoryBars(int reqID, HBar[] bars);
        [OperationContract(IsOneWay = true)]
        void OnSymbolSearch(string pattern, Symbol[] symbols);
        [OperationContract(IsOneWay = true)]
        void OnDOM(int id, DOMData data);
        [OperationContract(IsOneWay = true)]
        void OnBalance(string account, double balance);
        [OperationContract(IsOneWay = true)]
        void OnPosition(string account, string symbol_hash, int quantity, double avg_price);
        [OperationContract(IsOneWay = true)]
        void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
    }
}
