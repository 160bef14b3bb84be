/*
 * Declares the service operations that deliver connection, order, market-data, DOM, balance and
 * position events. Every operation is marked IsOneWay, so the sender does not wait for a reply,
 * and none of them can return data or report a fault back. Unlike the wrapper delegates, no
 * operation takes a connection ID.
 */
using System;
using System.ServiceModel;

namespace TTServiceLib
{
    public interface ITTCallbacks
    {
        /// <summary>
        /// Code and addressee are sent as plain ints rather than the wrapper's enum types.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TTInfo(int code, int addressee, string info);

        [OperationContract(IsOneWay = true)]
        void OnConnectionState(int state);
        /// <summary>
        /// The parameter order matches the wrapper's OnOrderState delegate with the CID removed.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action, double limitPrice, double stopPrice, double executionPrice,
                        int state, string brokerID, int TIFType, DateTime TIFDate);
        [OperationContract(IsOneWay = true)]
        void OnRealTime(RTTick tick);
        [OperationContract(IsOneWay = true)]
        void OnStatusLine(SLData tick);
        /// <summary>
        /// reqID is passed back with the history data, which arrives as an array in a single call.
        /// </summary>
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
        void OnPosition(string account, string symbol_hash, int quantity, double avg_price, double pl, string currency);
        [OperationContract(IsOneWay = true)]
        void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
    }
}
