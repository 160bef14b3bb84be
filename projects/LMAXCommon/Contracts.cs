// The LMAX server's contract, shared by the server (LMAXServer), its proxy (LMAXServerProxy) and the plug-ins
// (LMAXDataFeed, LMAXTradingPlugin): interfaces, delegates and enums the first-commit files use and nobody defines.
using System;
using System.Collections.Generic;
using Com.Lmax.Api;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.Position;
using IxteTo.ActiveObject;

namespace LMAX.Common
{
    /// <summary>Connection states the server core raises (ServerCoreImpl) and its listeners await.</summary>
    public enum ConnectionState
    {
        /// <summary>Not logged in (after Logout or before the first login).</summary>
        Logout,
        /// <summary>Logged in, session running.</summary>
        Login,
        /// <summary>The session was lost; logging in again.</summary>
        Connecting,
    }

    /// <summary>Price fields; the other spellings callers use are aliases.</summary>
    public enum FieldType
    {
        Trade,
        Bid,
        Ask,
        AskBid,

        TRADE = Trade, Last = Trade, LastTradedPrice = Trade,
        BID = Bid,
        ASK = Ask, Offer = Ask,
    }

    public enum OrderCategory { Market, Limit, Stop }

    public enum OrderAction { Buy, Sell }

    public delegate void TConnectionStateChanged(ConnectionState _old_state, ConnectionState _new_state);
    public delegate void TItemsChanged<T>(T[] _items);
    public delegate void TItemsChangedLL(byte[] _packed_items);
    public delegate void TOnHistory(byte[] _packed, bool _complete);
    public delegate void TOnRealTime(params RTTick[] _ticks);
    public delegate void TOnDOM(byte[] _packed_dom);
    public delegate void TOnStatusLine(StatusLine _status_line);

    public interface ICloneable<T>
    {
        T Clone();
    }

    public interface IEntity<T>
    {
        string ID { get; }
    }

    public interface IProcessingCtx
    {
        void Async(TVoidFunc _lamda);
    }

    public interface ICollectionItems<TEntity>
    {
        TEntity[] Items { get; }
        TEntity GetByID(string _id);
        bool TryGetByID(string _id, out TEntity _result);
        bool Exists(string _id);
        event TItemsChanged<TEntity> Added;
        event TItemsChanged<TEntity> Changed;
        event TItemsChanged<TEntity> Deleted;
        void RequestAllEntities(TItemsChanged<TEntity> _sink);
    }

    public interface ILMAXServer : IDisposable
    {
        IConnector Connection { get; }
        ITrading Trading { get; }
        ITradingData TradingData { get; }
        ISymbology Symbology { get; }
        ISymbolFinder SymbolFinder { get; }
    }

    public interface ILMAXServerAccessor : IDisposable
    {
        ILMAXServer Server(LoginParams _params);
        ILMAXServer DefaultServer { get; }
    }

    /// <summary>The server core as its parts (symbology, orders, trading) see it.</summary>
    public interface ICore : IProcessingCtx
    {
        ISession Session { get; }
        ConnectionState State { get; }
        LoginParams Params { get; }
        LoginParams Settings { get; }
        ISymbology Symbology { get; }
        event TConnectionStateChanged ConnectionStateChanged;
    }

    /// <summary>Login and connection keeping.</summary>
    public interface IConnector : ICore
    {
        void Login(LoginParams _params);
        void Logout();
        void AccureLogin();
        bool IsLoggedIn { get; }
        string LoggedInUserName { get; }
    }

    public interface ISymbolFinder
    {
        Instrument GetByName(string _name);
    }

    public interface ISymbology : ISymbolFinder, ICollectionItems<Instrument>, IDisposable
    {
        IHistoryData History { get; }
        IRealTimeData RT { get; }
        IMarketViewData MarketView { get; }
        bool IsLoaded { get; }
        event EventHandler SymbolsLoaded;
        List<Instrument> GetByAsset(string[] _asset_class);
    }

    public interface IHistoryData
    {
        void LoadData(HDataRequest _params, TOnHistory _sink);
        void StopLoadData(HDataRequest _params, TOnHistory _sink);
    }

    public interface IRealTimeData
    {
        void SubscribeToRT(RTDataRequest _request, TOnRealTime _sink);
        void SubscribeToRT(RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state);
        void SubscribeToRT(RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state, bool _high_priority);
        void UnSubscribeFromRT(RTDataRequest _request, TOnRealTime _sink);
        void SubscribeDOM(DomRequest _request, TOnDOM _sink);
        void UnSubscribeDOM(DomRequest _request, TOnDOM _sink);
        void SubscribeSL(StatusLineRequest _request, TOnStatusLine _sink);
        void UnSubscribeSL(StatusLineRequest _request, TOnStatusLine _sink);
    }

    public interface IMarketViewData : ICollectionItems<MarketViewData>
    {
    }

    public interface IRequestInfo
    {
        IxteTo.DataFeeds.Resolution Resolution { get; }
        bool IsDaily { get; }
        IxteTo.DataFeeds.Sessions Sessions { get; }
        FieldType Field { get; }
        Instrument Instrument { get; }
    }

    /// <summary>The orders of the logged-in account as the server tracks them.</summary>
    public interface IOrders : ICollectionItems<Order>
    {
        void Add(OrderPlaceParams _params, string _order_id);
        void Remove(OrderPlaceParams _params, string _order_id, string _reason);
    }

    /// <summary>Order instructions (LMAX.Server.Trading).</summary>
    public interface ITrading
    {
        /// <summary>Places the order; returns its instruction id (the order's OrderId).</summary>
        string PlaceOrder(OrderPlaceParams _params);
        void CancelOrder(long _instrument_id, string _order_id);
        void RequestAccountState();
    }

    /// <summary>Account, orders and positions of the logged-in account.</summary>
    public interface ITradingData
    {
        AccountDetails Account { get; }
        IOrders Orders { get; }
        event OnPositionEvent PositionChanged;
        event OnAccountStateEvent AccountStateUpdated;
    }
}
