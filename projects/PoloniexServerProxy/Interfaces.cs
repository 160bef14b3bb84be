// The Poloniex server's contract as its proxy, its server (009) and its data feed (003) use it: the twin of
// 050 BittrexServerProxy/qe_interfaces.cs, with the members the Poloniex callers name.
using System;

namespace PoloniexServerProxy
{
    public enum ConnectionState
    {
        Disconnected = 1,
        Connecting = 1 << 1,
        Reconnecting = 1 << 2,
        Connected = 1 << 3,
        WaitCommand = 1 << 4,
        Failed = 1 << 5
    }

    /// <summary>Data stream of a tick: LAST_TRADE/ASK/BID as the server spells them; Sell/Buy are trades by side.</summary>
    public enum FieldType
    {
        Bid = 1,
        Trade = 1 << 1,
        Ask = 1 << 2,
        BID = Bid,
        LAST_TRADE = Trade,
        ASK = Ask,
        Sell = Trade,
        Buy = Trade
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
        IPoloniexServer DefaultServer { get; }
        IPoloniexServer Server(LoginParams pluginParams);
    }

    interface IActivator : IDisposable
    {
        IPoloniexServer Server { get; }
    }

    public interface IPoloniexServer : IDisposable
    {
        ISettings Settings { get; }
        IConnector Connection { get; }
        IMarketData MarketData { get; }
    }
}
