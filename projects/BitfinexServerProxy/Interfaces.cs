// The Bitfinex server's contract as its server (039) uses it: the twin of 050 BittrexServerProxy/qe_interfaces.cs and
// projects/PoloniexServerProxy/Interfaces.cs, with the members the Bitfinex callers name.
using System;

namespace BitfinexServerProxy
{
    public enum ConnectionState
    {
        Disconnected = 1,
        Connecting = 1 << 1,
        Reconnecting = 1 << 2,
        Connected = 1 << 3
    }

    /// <summary>Data stream of a tick; Last is the last trade.</summary>
    public enum FieldType
    {
        Bid = 1,
        Trade = 1 << 1,
        Ask = 1 << 2,
        Last = Trade
    }

    public interface IConnector
    {
        void Connect(LoginParams loginParam);
        void Disconnect();
        ConnectionState State { get; }
        event TConnectionStateChanged ConnectionStateChanged;
    }

    public interface ISettings
    {
        bool ShowProperties(out SettingsDataFeed settings, out string error);
        void SetProperties(SettingsDataFeed settings);
    }

    public interface IMarketData
    {
        string[] InstrumentsList(out bool hazError, out string error);
        void SubscribeToRT(RTSymbolRequest _request, TOnRealTime _sink);
        void UnSubscribeFromRT(RTSymbolRequest _request, TOnRealTime _sink);
        void SubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink);
        void UnSubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink);
        void SubscribeSL(SymbolRequest _request, TOnStatusLine _sink);
        void UnSubscribeSL(SymbolRequest _request, TOnStatusLine _sink);
        void LoadData(HDataRequest _params, TOnHistory _sink);
        void StopLoadData(HDataRequest _params, TOnHistory _sink);
    }

    public delegate void TConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state, string message);

    public delegate void TOnHistory(byte[] data, int Id);

    public delegate void TOnDOM(byte[] data);

    public delegate void TOnRealTime(byte[] data);

    public delegate void TOnStatusLine(byte[] data);

    public interface ICloneable<T> : ICloneable
    {
        new T Clone();
    }

    public interface IServerAccessor : IDisposable
    {
        IBitfinexServer DefaultServer { get; }
        IBitfinexServer Server(LoginParams pluginParams);
    }

    interface IActivator : IDisposable
    {
        IBitfinexServer Server { get; }
    }

    public interface IBitfinexServer : IDisposable
    {
        ISettings Settings { get; }
        IConnector Connection { get; }
        IMarketData MarketData { get; }
    }
}
