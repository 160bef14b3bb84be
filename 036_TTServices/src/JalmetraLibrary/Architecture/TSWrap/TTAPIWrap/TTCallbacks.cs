/*
 * Declares the delegate types the wrapper uses for callbacks. The first ten take a string CID
 * first, then event data such as connection state, positions, ticks, DOM levels and order updates;
 * the last four take no CID.
 */
using System;
using System.Collections.Generic;
using tt_net_sdk;
using IxteTo.Common;

namespace TTAPIWrap
{
    public delegate void OnConnectionState(string CID, EConnectionStates state);
    public delegate void OnPosition(string CID, string account, string symbol_hash, int quantity, double avg_price, double pl, string currency);
    public delegate void OnPositionPL(string CID, string account, string symbol_hash, double pl, string currency);
    public delegate void OnRealTimeImpl(string CID, string symbol_hash, double price, int volume, int field);
    public delegate void OnStatusLineImpl(string CID, string symbol_hash, double open, double high, double low, double last, int volume);
    public delegate void OnSymbolSearch(string CID, string pattern, SymbolData[] data);
    public delegate void OnInfo(string CID, EMessageCodes code, EMessageAddressee addressee, string message);
    public delegate void OnBalanceUpdate(string CID, string account, double balance);
    public delegate void OnDomImpl(string CID, int id, List<DOMlvl> levels, double last);
    /// <summary>
    /// Order fields arrive as plain ints (action, state, TIFType) next to limit, stop and fill
    /// prices, with the broker ID and the time-in-force date last.
    /// </summary>
    public delegate void OnOrderState(string CID, string account, string symbol_hash, int id, int q, int qFilled, int action, double priceL, double priceS, double priceFill, int state, string brokerID, int TIFType, DateTime TIFDate);
    /// <summary>
    /// This is the only delegate here that returns a value: an Instrument looked up from a symbol,
    /// an exchange and an id.
    /// </summary>
    public delegate Instrument InstrumentGetter(string symbol, string exchange, string id);
    public delegate void OnData(string data);
    public delegate void OnConnectionLoss();
    public delegate void OnDataByID(int id, string data);

}
