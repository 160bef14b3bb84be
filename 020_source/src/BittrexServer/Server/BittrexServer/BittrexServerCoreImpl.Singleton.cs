/*
 * Keeps one shared service object alive while it has users, and that object connects to the
 * Bittrex exchange, holds the market list and settings, and routes trades, order books and history
 * to subscribers. AddRef creates the object on the first call and Release disposes it when the
 * last reference goes. Inside, a one-second timer drives the connection: it opens or reopens the
 * socket client, reports state changes, and subscribes or unsubscribes markets to match the
 * references that the Subscribe and UnSubscribe methods record on each SymbolHelper. Socket
 * callbacks turn fills and book levels into trades and OrderBookItem arrays for the matching
 * symbol. History requests run on their own threads, fetch candles over REST, pack them, and hand
 * results back through the OnSyncCheckInvocation event, whose only attached handler runs the
 * action at once on the calling thread. Settings are read from the registry on first use, cached,
 * and written back whenever they are set.
 */
using BittrexServer;
using BittrexServer.Model;
using Bittrex.Net;
using Bittrex.Net.Interfaces;
using Bittrex.Net.Objects;
using BrineLia;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using IxteTo;
using IxteTo.DataFeeds;
using System.Net.WebSockets;
using BittrexServer.Properties;
using BittrexDataFeed.Bittrex.Net.Objects;
using static IxteTo.Utils;
using BittrexServerProxy;
using Bittrex.Net.Logging;

namespace BittrexServer
{
    // -----------------------------------------------------------------------
    // Singleton wrapper around BittrexServer service impl object.
    // The main entity of wrapper - class BittrexServerCoreImpl (defined
    // in at the end of this file).
    internal sealed class BittrexServerCoreImplSingleton
    {
        // Signleton implementation
        private static readonly BittrexServerCoreImplSingleton s_this =
           new BittrexServerCoreImplSingleton();

        /// <summary>
        /// The static readonly field is built once by the type initializer, so every caller shares
        /// this one wrapper and its reference count.
        /// </summary>
        public static BittrexServerCoreImplSingleton Instance
        {
            get { return s_this; }
        }

        //--- DATA MEMBERS -----------------------------------------------
        private BittrexServerCoreImpl m_impl;         // object impl
        /// <summary>
        /// Number of AddRef calls not yet matched by Release; the service object is meant to exist
        /// only while this is above zero.
        /// </summary>
        private volatile int m_counter;               // reference counter

        //--- ACCESSORS --------------------------------------------------
        public BittrexServerCoreImpl Impl
        {
            // Null before the first AddRef and after the Release that drops the count to zero, so
            // callers must hold a reference while they use it.
            get { return m_impl; }
        }

        //--- CREATE / DELETE --------------------------------------------
        public void AddRef()
        {
            // Locking the wrapper serializes AddRef and Release, so creation and teardown cannot
            // interleave with a concurrent count change.
            lock (this)
            {
                // Post-increment compares the old value, so only the call that moves the count
                // from 0 to 1 builds the service object; later calls just count.
                if (m_counter++ == 0)
                    Create();
            }
        }

        private void Create()
        {
            // do not forget to check if m_impl is null !!!
            try
            {
                m_impl = new BittrexServerCoreImpl();
            }
            catch (System.Exception ex)
            {
                // The assertion sends the exception text to the trace listeners, and the bare
                // throw then passes the original exception and stack up to the AddRef caller.
                Trace.Assert(false, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns true only for the call that released the last reference and disposed the service
        /// object; every other successful call returns false.
        /// </summary>
        public bool Release()
        {
            lock (this)
            {
                // Checked before the decrement so the count can never go below zero; a Release
                // with no matching AddRef throws instead.
                if (0 >= m_counter)
                    throw new InvalidOperationException("excess Release method call");

                if (--m_counter == 0)
                {
                    Terminate();
                    return true;
                }
                return false;
            }

        }

        /// <summary>
        /// Runs under the lock taken in Release; the null check covers a Create that threw and left
        /// no object behind.
        /// </summary>
        private void Terminate()
        {
            if (m_impl != null)
                m_impl.Dispose();
            // Clearing the field makes Impl report null, and a later AddRef starting from zero
            // builds a fresh object.
            m_impl = null;
        }
        // ------------------------------------------------------------------
        // Actual service object wrapped by the class.
        // ------------------------------------------------------------------
        internal sealed class BittrexServerCoreImpl : MarshalByRefObjectInfiniteLifeTime,
          BittrexServerProxy.IBittrexServer,
          System.IDisposable,
          BittrexServerProxy.IConnector,
          BittrexServerProxy.IMarketData,
          BittrexServerProxy.ISettings
        {

            //settingsObject
            public Int32 m_ResetRTOnPassiveSeconds
            {
                // Loaded from the registry on first read and cached afterwards. The value starts
                // as "20" and is passed as both the target and the default; if the stored text is
                // not an integer, int.TryParse writes 0 into sec, so the cached timeout becomes 0
                // rather than 10.
                get
                {
                    if (!_m_ResetRTOnPassiveSeconds.HasValue)
                    {
                        var secs = "20";
                        RegHelpers.ReadRegistryString(Resources.RegMain, "RTResetTimeoutSeconds", ref secs, secs);
                        int sec = 10;
                        int.TryParse(secs, out sec);
                        _m_ResetRTOnPassiveSeconds = sec;
                    }

                    return _m_ResetRTOnPassiveSeconds.Value;
                }
                set
                {
                    // The cache is updated before the registry write, and later reads use the
                    // cache, never the registry.
                    _m_ResetRTOnPassiveSeconds = value;
                    RegHelpers.SaveRegistryString(Resources.RegMain, "RTResetTimeoutSeconds", _m_ResetRTOnPassiveSeconds.Value.ToString());
                }
            }
            public Boolean m_isResetRTOnPassive
            {
                // Same lazy pattern as the timeout: default text "True"; text that bool.TryParse
                // cannot read leaves outstr false, so the heartbeat reset is then off.
                get
                {
                    if (!_m_isResetRTOnPassive.HasValue)
                    {
                        var structured = "True";
                        RegHelpers.ReadRegistryString(Resources.RegMain, "IsRTResetTimeout", ref structured, structured);
                        bool outstr = true;
                        bool.TryParse(structured, out outstr);
                        _m_isResetRTOnPassive = outstr;
                    }

                    return _m_isResetRTOnPassive.Value;
                }
                set
                {
                    _m_isResetRTOnPassive = value;
                    RegHelpers.SaveRegistryString(Resources.RegMain, "IsRTResetTimeout", _m_isResetRTOnPassive.Value.ToString());
                }
            }
            public int m_CountRateLimitPerSeconds
            {
                // Besides caching the value, the first read pushes it to StatusHelper as the call
                // limit, so reading this property also configures the rate limiter. Non-numeric
                // text yields 0, and 0 or a negative value is cached but never passed to
                // SetCallLimit.
                get
                {
                    if (!_m_CountRateLimitPerSeconds.HasValue)
                    {
                        var count = "5";
                        RegHelpers.ReadRegistryString(Resources.RegMain, "CountRateLimitPerSeconds", ref count, count);
                        int countOut = 5;
                        int.TryParse(count, out countOut);
                        _m_CountRateLimitPerSeconds = countOut;
                        if (countOut > 0)
                        {
                            StatusHelper.Instance.SetCallLimit(countOut);
                        }
                    }

                    return _m_CountRateLimitPerSeconds.Value;
                }
                set
                {
                    // Only positive limits reach StatusHelper; a zero or negative value is still
                    // cached and saved, leaving the previous limit in force.
                    if (value > 0)
                    {
                        StatusHelper.Instance.SetCallLimit(value);
                    }
                    _m_CountRateLimitPerSeconds = value;
                    RegHelpers.SaveRegistryString(Resources.RegMain, "CountRateLimitPerSeconds", _m_CountRateLimitPerSeconds.Value.ToString());
                }
            }
            public Boolean m_isShowMessageWarning
            {
                get
                {
                    if (!_m_isShowMessageWarning.HasValue)
                    {
                        var structured = "True";
                        RegHelpers.ReadRegistryString(Resources.RegMain, "ShowMessageWarning", ref structured, structured);
                        bool outstr = true;
                        bool.TryParse(structured, out outstr);
                        _m_isShowMessageWarning = outstr;
                    }

                    return _m_isShowMessageWarning.Value;
                }
                set
                {
                    // Writes the registry and updates the symbols only when the value actually
                    // changes or has never been loaded, so repeated identical sets cost nothing.
                    if (!_m_isShowMessageWarning.HasValue || value != _m_isShowMessageWarning.Value)
                    {
                        _m_isShowMessageWarning = value;
                        RegHelpers.SaveRegistryString(Resources.RegMain, "ShowMessageWarning", _m_isShowMessageWarning.Value.ToString());
                        // Goes through _symbols rather than Symbols so that changing the setting
                        // never triggers a market-list download; helpers created later pick up the
                        // flag in the Symbols loader instead.
                        if (_symbols != null)
                        {
                            foreach (var sym in _symbols)
                            {
                                sym.IsShowMessageWarning = value;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The four nullable backing fields hold null until the matching property is first read
            /// or set, which is what triggers the registry read.
            /// </summary>
            private Int32? _m_ResetRTOnPassiveSeconds;
            private Nullable<Boolean> _m_isResetRTOnPassive;
            private Nullable<int> _m_CountRateLimitPerSeconds;
            private Nullable<Boolean> _m_isShowMessageWarning;

            /// <summary>
            /// Replaced by ConnectToStream whenever the stream is down; null until the first
            /// connection attempt and again after Dispose.
            /// </summary>
            private BittrexSocketClient _bittrexSocketClient;

            /// <summary>
            /// Text used as the reason in state-change notices; written by subscription failures,
            /// the socket status callback, the heartbeat timeout and the reconnect branch of the
            /// timer.
            /// </summary>
            private string lastConnectionError;
            /// <summary>
            /// One SymbolHelper per exchange market, or an empty array after a failed download.
            /// </summary>
            private SymbolHelper[] _symbols;
            private string lastSymbolsError;
            private static object syncObj = new Object();
            /// <summary>
            /// Guards only the market-list download in Symbols, so concurrent first readers do not
            /// fetch the list twice.
            /// </summary>
            private static object syncSymbol = new Object();
            /// <summary>
            /// Drives OnTimedEvent once per second from the constructor until Dispose.
            /// </summary>
            private System.Timers.Timer m_ConnectionTimer;
            public static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            private BittrexClient _bittrexClient = new BittrexClient();
            private int sss;

            /// <summary>
            /// Double-checked load: the cheap test outside the lock skips locking once markets are
            /// present, and the repeat inside stops two threads from both downloading. An empty
            /// array counts as not loaded, so after a failed GetMarkets every later access,
            /// including each timer tick, tries the download again.
            /// </summary>
            private SymbolHelper[] Symbols
            {
                get
                {
                    if (_symbols == null || !_symbols.Any())
                    {
                        lock (syncSymbol)
                        {
                            if (_symbols == null || !_symbols.Any())
                            {
                                var markets = _bittrexClient.GetMarkets();
                                if (markets.Success)
                                {
                                    _symbols = new SymbolHelper[markets.Result.Length];
                                    int i = 0;
                                    foreach (var m in markets.Result)
                                    {
                                        // Each helper is created with the current warning setting,
                                        // so it matches what the setter would have pushed to it.
                                        _symbols[i++] = new SymbolHelper(m.MarketName, m_isShowMessageWarning);
                                    }
                                }
                                else
                                {
                                    // Keeps the exchange's error text for InstrumentsList and
                                    // ShowProperties to report while the list is empty.
                                    lastSymbolsError = markets.Error?.ErrorMessage;
                                    _symbols = new SymbolHelper[0];
                                }
                            }
                        }
                    }

                    return _symbols;
                }
            }

            /// <summary>
            /// False when no socket client exists yet, so callers need no null check of their own.
            /// </summary>
            public Boolean IsStreamConnected
            {
                get
                {
                    return _bittrexSocketClient != null ? _bittrexSocketClient.IsStreamConnected : false;
                }
            }

            /// <summary>
            /// True on Windows versions with a major number above 5; the constructor uses it to
            /// decide whether to force TLS 1.2.
            /// </summary>
            public Boolean isSslTsl2Provide
            {
                get
                {
                    return Environment.OSVersion.Version.Major > 5;
                }
            }

            /// <summary>
            /// Returns true at once when the stream is already up. Otherwise it unhooks and
            /// disposes any old client, builds a new one with both handlers attached, and returns
            /// what CheckConnection reports; any exception is traced and gives false. The timer
            /// ignores this result and checks IsStreamConnected on its next tick instead.
            /// </summary>
            private bool ConnectToStream()
            {
                try
                {
                    if (!IsStreamConnected)
                    {
                        if (_bittrexSocketClient != null)
                        {
                            // Handlers are detached before Dispose so that late events from the
                            // old client can no longer reach this object.
                            _bittrexSocketClient.OnOrderBookUpdateCallBack -= _bittrexSocketClient_OnOrderBookUpdateCallBack;
                            _bittrexSocketClient.OnBittrexConnectStatus -= _bittrexSocketClient_OnBittrexConnectStatus;
                            _bittrexSocketClient.Dispose();
                        }
                        _bittrexSocketClient = new BittrexSocketClient();
                        _bittrexSocketClient.OnOrderBookUpdateCallBack += _bittrexSocketClient_OnOrderBookUpdateCallBack;
                        _bittrexSocketClient.OnBittrexConnectStatus += _bittrexSocketClient_OnBittrexConnectStatus;
                        var error = string.Empty;
                        var hazError = _bittrexSocketClient.CheckConnection(out error);
                        return hazError;
                    }
                    else
                        return true;
                }
                catch (System.Exception e)
                {
                    Trace.TraceError($"Connect WebSocket. Error: {e.Message}");
                    return false;
                }
            }

            /// <summary>
            /// Does nothing and returns false unless the stream is connected. A failed result
            /// stores the exchange error in lastConnectionError; an exception also drops the
            /// connection so the timer's reconnect branch takes over.
            /// </summary>
            public bool SubscribeSymbol(string symbol)
            {
                if (IsStreamConnected)
                {
                    try
                    {
                        var result = _bittrexSocketClient.SubscribeToMarketDeltaStream(symbol);
                        if (!result.Success)
                        {
                            lastConnectionError = $"Subscribe Symbol ({symbol}) WebSocket. Error: {result.Error?.ErrorMessage}";
                        }
                        return result.Success;
                    }
                    catch (System.Exception e)
                    {
                        lastConnectionError = $"Subscribe Symbol ({symbol}) WebSocket. Error: {e.Message}";
                        Trace.TraceError(lastConnectionError);
                        Close();
                    }
                }

                return false;
            }

            /// <summary>
            /// Same guard and failure handling as SubscribeSymbol, but there is no result to
            /// report, so only exceptions are recorded.
            /// </summary>
            public void UnSubscribeSymbol(string symbol)
            {
                if (IsStreamConnected)
                {
                    try
                    {
                        _bittrexSocketClient.UnsubscribeFromStream(symbol);
                    }
                    catch (System.Exception e)
                    {
                        lastConnectionError = $"UnSubscribe Symbol ({symbol}) WebSocket. Error: {e.Message}";
                        Trace.TraceError(lastConnectionError);
                        Close();
                    }
                }
            }

            /// <summary>
            /// Assumes a client exists; every caller shown reaches it only after IsStreamConnected
            /// was true, which requires a non-null client.
            /// </summary>
            private void Close()
            {
                _bittrexSocketClient.Disconnect();
            }

            /// <summary>
            /// Looks for the daily candle of the day before timeCorrect. If timeCorrect is day D at
            /// 10:00, the window is D-1 at 00:00 inclusive up to D at 00:00 exclusive. A match is
            /// handed to the symbol through OnSyncCheckInvocation; a failed request clears the
            /// symbol's pending mark instead, and a successful response without a match does
            /// neither.
            /// </summary>
            private void UpdateTradePrevCorrect(SymbolHelper symbol, DateTime timeCorrect)
            {
                var hasError = false;
                var error = string.Empty;

                var monData = new SymbolRTRequestMonitoring(symbol);
                var mCadle = _bittrexClient.GetCandles(symbol.Symbol, TickInterval.OneDay, monData);
                if (mCadle.Success)
                {
                    // The comparison with true is needed because Any on a null Result yields null
                    // through the ?. operator.
                    if (mCadle.Result?.Any(c => c.Timestamp >= timeCorrect.Date.AddDays(-1) && c.Timestamp < timeCorrect.Date) == true)
                    {
                        OnSyncCheckInvocation(() =>
                        {
                            symbol.UpdateTradePrevCorrect(true, mCadle.Result.First(c => c.Timestamp >= timeCorrect.Date.AddDays(-1) && c.Timestamp < timeCorrect.Date), timeCorrect);
                        });
                        return;
                    }
                }
                else
                {
                    hasError = true;
                }

                if (hasError)
                {
                    // A request cancelled through the monitoring object is not logged as an error,
                    // but the pending mark is still cleared below.
                    if (!monData.GetIsRequestCancel())
                    {
                        Trace.TraceError("Error Update Trade GetChartData (Prev Day) Symbol: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", symbol.Symbol, Resolution.Day, timeCorrect.Date.AddDays(-1), timeCorrect.Date.AddMilliseconds(-1), error);
                    }
                    OnSyncCheckInvocation(() =>
                    {
                        symbol.ClearSyncCallUpdateTradePrevCorrect();
                    });
                }
            }

            /// <summary>
            /// Asks for the latest daily candle and accepts the answer only when exactly one candle
            /// comes back; as in the previous-day case, only a failed request clears the symbol's
            /// pending mark.
            /// </summary>
            private void UpdateTradeCorrect(SymbolHelper symbol, DateTime timeCorrect)
            {
                var hasError = false;
                var error = string.Empty;

                var monData = new SymbolRTRequestMonitoring(symbol);
                var mCadle = _bittrexClient.GetLatestCandle(symbol.Symbol, TickInterval.OneDay, monData);
                if (mCadle.Success)
                {
                    if (mCadle.Result?.Length == 1)
                    {
                        OnSyncCheckInvocation(() =>
                        {
                            symbol.UpdateTradeCorrect(true, mCadle.Result.Last());
                        });
                        return;
                    }
                }
                else
                {
                    hasError = true;
                }

                if (hasError)
                {
                    if (!monData.GetIsRequestCancel())
                    {
                        Trace.TraceError("Error Update Trade GetLatestCandle (Total Volume) Pair: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", symbol.Symbol, Resolution.Day, timeCorrect.Date, timeCorrect, error);
                    }
                    OnSyncCheckInvocation(() =>
                    {
                        symbol.ClearSyncCallUpdateTradeCorrect();
                    });
                }
            }

            /// <summary>
            /// Local time of the last order-book message; the heartbeat check in OnTimedEvent
            /// measures silence against it, and the timer resets it when a connection is first
            /// seen.
            /// </summary>
            private DateTime ActualTimeStream = DateTime.Now;

            /// <summary>
            /// Socket callback for one market's delta. Messages for names not in the market list
            /// are ignored. Fills become trades, may trigger the two candle corrections, and the
            /// buy and sell levels become one order-book update.
            /// </summary>
            private void _bittrexSocketClient_OnOrderBookUpdateCallBack(string symbol, BittrexStreamOrderBook orderBookItem)
            {
                ActualTimeStream = DateTime.Now;
                var iSymbol = Symbols.SingleOrDefault(s => s.Symbol == symbol);
                if (iSymbol != null)
                {
                    if (orderBookItem.Fills?.Length > 0)
                    {
                        // Sorting by exchange timestamp makes UpdateTrade see the fills oldest
                        // first, whatever order they arrived in.
                        orderBookItem.Fills = orderBookItem.Fills.OrderBy(t => t.TimeStamp).ToArray();
                        for (int i = 0; i < orderBookItem.Fills?.Length; i++)
                        {
                            iSymbol.UpdateTrade(new Trade()
                            {
                                Price = orderBookItem.Fills[i].Rate,
                                Size = orderBookItem.Fills[i].Quantity,
                                TradeTime = orderBookItem.Fills[i].TimeStamp
                            });
                        }

                        DateTime _time = DateTime.MinValue;
                        // Each correction makes a blocking REST call, so it runs on its own thread
                        // and the socket callback returns without waiting.
                        if (iSymbol.IsCallUpdateTradePrevCorrect(true, out _time))
                        {
                            // Each time is copied into its own local because both lambdas would
                            // otherwise capture _time, which the second IsCall check overwrites
                            // before the first thread may have read it.
                            var prevTime = _time;
                            new Thread(() => { UpdateTradePrevCorrect(iSymbol, prevTime); }).Start();
                        }

                        if (iSymbol.IsCallUpdateTradeCorrect(true, out _time))
                        {
                            var currTime = _time;
                            new Thread(() => { UpdateTradeCorrect(iSymbol, currTime); }).Start();
                        }
                    }

                    // Sized as buys plus sells with a missing side counted as zero. With 3 buys
                    // and 2 sells the array holds 5 items: buys at indexes 0 to 2, sells at 3 and
                    // 4.
                    var items = new OrderBookItem[(orderBookItem.Buys != null ? orderBookItem.Buys.Length : 0) +
                        (orderBookItem.Sells != null ? orderBookItem.Sells.Length : 0)];
                    int index = 0;

                    if (orderBookItem.Buys != null)
                        foreach (var o in orderBookItem.Buys)
                        {
                            // TimeTick is the local receive time in UTC, not an exchange
                            // timestamp.
                            items[index++] = new OrderBookItem()
                            {
                                Type = OrderType.Buy,
                                Amount = o.Quantity,
                                Price = o.Rate,
                                TimeTick = DateTime.UtcNow
                            };
                        }

                    if (orderBookItem.Sells != null)
                        foreach (var o in orderBookItem.Sells)
                        {
                            items[index++] = new OrderBookItem()
                            {
                                Type = OrderType.Sell,
                                Amount = o.Quantity,
                                Price = o.Rate,
                                TimeTick = DateTime.UtcNow
                            };
                        }

                    // A delta with no book levels is not forwarded, so subscribers only get
                    // non-empty updates.
                    if (items.Length > 0)
                        iSymbol.UpdateOrderBook(items);
                }
            }

            private void _bittrexSocketClient_OnBittrexPairSubscribing(string marketName, bool isSubscribe)
            {
            }

            /// <summary>
            /// Only records the error text when the state is not Connected and a message exists;
            /// connection state itself is left for the timer to work out from IsStreamConnected.
            /// </summary>
            private void _bittrexSocketClient_OnBittrexConnectStatus(bool isError, string error, Microsoft.AspNet.SignalR.Client.ConnectionState state)
            {
                if (state != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected && !String.IsNullOrWhiteSpace(error))
                {
                    lastConnectionError = error;
                }
            }

            /// <summary>
            /// Every result delivery from worker threads goes through this event. The constructor
            /// attaches a handler that runs the action immediately on the raising thread.
            /// </summary>
            private event SyncCheckInvocation OnSyncCheckInvocation;

            //-------------------------------------------------------
            public delegate void ResponcePairResult<T>(
              string pair, T result, bool hasError, string error, object tag);

            public delegate void ResponceResult<T>(T result, bool hasError, string error, object tag);

            //-------------------------------------------------------
            public BittrexServerCoreImpl()
            {
                // The hash code lets trace lines from this instance be matched with the Connect
                // trace.
                Trace.TraceInformation("Start message service {0}", GetHashCode());
                OnSyncCheckInvocation += BittrexServerCoreImpl_OnSyncCheckInvocation;

                try
                {
                    // Setting ServicePointManager.SecurityProtocol affects every HTTP connection
                    // in the process; any exception from the setting is swallowed so construction
                    // still succeeds.
                    if (isSslTsl2Provide)
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }
                }
                catch (Exception exor)
                {

                }

                //-------------------------------------------------------
                sss = new Random().Next(1, 9999999);
                // System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap;
                // OnTimedEvent guards against that itself. The timer starts here, but it opens a
                // connection only once some symbol holds a stream reference.
                m_ConnectionTimer = new System.Timers.Timer();
                m_ConnectionTimer.Elapsed += OnTimedEvent;
                m_ConnectionTimer.Interval = 1000;
                m_ConnectionTimer.Enabled = true;
            }

            /// <summary>
            /// Runs the action synchronously, so callers of OnSyncCheckInvocation and SyncAction
            /// continue only after it returns.
            /// </summary>
            private void BittrexServerCoreImpl_OnSyncCheckInvocation(Action command)
            {
                command();
            }

            /// <summary>
            /// Makes Dispose safe to call more than once; only the first call tears anything down.
            /// </summary>
            private volatile bool disposed = false;
            public void Dispose()
            {
                if (disposed)
                    return;
                disposed = true;


                // The timer is stopped and unhooked before the socket client is released, so a new
                // tick cannot start a fresh connection during teardown.
                if (m_ConnectionTimer != null)
                {
                    m_ConnectionTimer.Stop();
                    m_ConnectionTimer.Elapsed -= OnTimedEvent;
                    m_ConnectionTimer.Dispose();
                    m_ConnectionTimer = null;
                }

                if (_bittrexSocketClient != null)
                {
                    _bittrexSocketClient.OnOrderBookUpdateCallBack -= _bittrexSocketClient_OnOrderBookUpdateCallBack;
                    _bittrexSocketClient.OnBittrexConnectStatus -= _bittrexSocketClient_OnBittrexConnectStatus;
                    _bittrexSocketClient.Dispose();
                    _bittrexSocketClient = null;
                }
            }

            //-------------------------------------------------------
            //--- IBittrexServer IMPLEMENTATION  ---------------------
            //-------------------------------------------------------
            public BittrexServerProxy.IConnector Connection
            {
                // This object implements all three interfaces itself, so each accessor returns the
                // same instance.
                get { return this; }
            }
            public BittrexServerProxy.ISettings Settings
            {
                get { return this; }
            }
            public BittrexServerProxy.IMarketData MarketData
            {
                get { return this; }
            }

            private BittrexServerProxy.LoginParams m_loginParam;
            /// <summary>
            /// Only stores the login parameters and traces; the connection is actually driven by
            /// the timer, not by this call.
            /// </summary>
            public void Connect(BittrexServerProxy.LoginParams loginParam)
            {
                m_loginParam = loginParam;
                Trace.TraceInformation("BittrexServerCoreImpl.Connect for ID = {0}. {1}", m_loginParam.GetHashCode(), GetHashCode());
            }

            /// <summary>
            /// Only traces; it dereferences m_loginParam, so Connect must have been called first.
            /// </summary>
            public void Disconnect()
            {
                Trace.TraceInformation("BittrexServerCoreImpl.Disconnect for ID = {0}", m_loginParam.GetHashCode());
            }

            /// <summary>
            /// Starts Disconnected and is changed only inside OnTimedEvent.
            /// </summary>
            private BittrexServerProxy.ConnectionState m_connection_state = BittrexServerProxy.ConnectionState.Disconnected;

            public BittrexServerProxy.ConnectionState State
            {
                get { return m_connection_state; }
            }
            /// <summary>
            /// Raised from timer threads with the old state, the new state and a reason text.
            /// </summary>
            public event BittrexServerProxy.TConnectionStateChanged ConnectionStateChanged;

            /// <summary>
            /// True while a tick is running; read without the lock for a fast exit and changed only
            /// under syncConnection.
            /// </summary>
            private Boolean bInConTimer = false;

            /// <summary>
            /// Consecutive ticks that found the stream down; it sets the retry delay and is reset
            /// to 0 once a connection is seen.
            /// </summary>
            private Int32 countReconnecting = 0;

            /// <summary>
            /// Connection state machine, run every second. With no stream references it drops all
            /// subscriptions and reports Disconnected. With a live stream it reports Connected on
            /// the first such tick, enforces the heartbeat timeout and reconciles subscriptions
            /// when asked. Otherwise it reports Connecting or Reconnecting and tries to reconnect
            /// with a growing delay.
            /// </summary>
            private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
            {
                if (bInConTimer)
                    return;

                try
                {
                    bool newSubscribes;
                    // The flag is tested again under the lock, since another tick may have claimed
                    // the run after the unlocked check.
                    lock (syncConnection)
                    {
                        if (bInConTimer)
                            return;
                        bInConTimer = true;
                        // The pending-subscription flag is taken and cleared in one locked step,
                        // so a Subscribe call arriving during this tick sets it again and is
                        // handled on the next tick.
                        newSubscribes = isNewEventSubscribes;
                        isNewEventSubscribes = false;
                    }

                    // No symbol wants streaming data. The socket itself stays open; only the
                    // market subscriptions are dropped.
                    if (!Symbols.Any(s => s.GetIsContainsRefStream()))
                    {
                        if (m_connection_state != BittrexServerProxy.ConnectionState.Disconnected)
                        {
                            // Computed before the loop clears the marks, so it tells whether any
                            // market was actually subscribed and the Disconnected notice is raised
                            // only then.
                            var change = Symbols.Where(s => s.GetIsSubscribdedStatus() == true).Select(s => s.Symbol).ToArray().Any();
                            foreach (var symbol in Symbols.Where(s => s.GetIsSubscribdedStatus() == true).Select(s => s.Symbol).ToArray())
                            {
                                UnSubscribeSymbol(symbol);
                                Symbols.Single(s => s.Symbol == symbol).SetSubscribeStatus(false);
                            }

                            if (change && m_connection_state != BittrexServerProxy.ConnectionState.Disconnected)
                                ConnectionStateChanged(m_connection_state, BittrexServerProxy.ConnectionState.Disconnected, "Disconnected.");

                            m_connection_state = BittrexServerProxy.ConnectionState.Disconnected;
                        }
                    }
                    else if (IsStreamConnected)
                    {
                        // First tick that finds the stream up after being in another state. All
                        // subscribed marks are cleared and newSubscribes forced to true, so the
                        // pass below subscribes every referenced market again on this connection.
                        if (m_connection_state != BittrexServerProxy.ConnectionState.Connected)
                        {
                            ActualTimeStream = DateTime.Now;
                            foreach (var symbol in Symbols.Where(s => s.GetIsSubscribdedStatus() == true).Select(s => s.Symbol).ToArray())
                            {
                                Symbols.Single(s => s.Symbol == symbol).SetSubscribeStatus(false);
                            }
                            countReconnecting = 0;
                            lastConnectionError = string.Empty;
                            if (ConnectionStateChanged != null)
                                ConnectionStateChanged(m_connection_state, BittrexServerProxy.ConnectionState.Connected, "Connection established.");
                            m_connection_state = BittrexServerProxy.ConnectionState.Connected;
                            newSubscribes = true;
                        }
                        else if (m_isResetRTOnPassive)
                        {
                            // Heartbeat: with the default 20 seconds, a stream whose last
                            // order-book message came 25 seconds ago is closed, and a later tick
                            // reconnects it. Any silence triggers it, including a market with no
                            // activity.
                            if ((DateTime.Now - ActualTimeStream).TotalSeconds > m_ResetRTOnPassiveSeconds)
                            {
                                lastConnectionError = $"Heartbeat timeout ({m_ResetRTOnPassiveSeconds} sec) exceeded. An existing connection was forcibly closed. Reconnecting.";
                                Trace.TraceError(lastConnectionError);
                                Close();
                            }
                        }

                        //POINT OF NEW SUBSCRIBE EVENTS
                        if (newSubscribes)
                        {
                            // Markets that are referenced but not yet subscribed. The mark is set
                            // before the call and stays set whatever SubscribeSymbol returns.
                            var array = Symbols.Where(s => s.GetIsContainsRefStream() && s.GetIsSubscribdedStatus() == false).Select(s => s.Symbol).ToArray();
                            if (array.Any())
                            {
                                foreach (var symbol in array)
                                {
                                    Symbols.Single(s => s.Symbol == symbol).SetSubscribeStatus(true);
                                    SubscribeSymbol(symbol);
                                }
                            }

                            // Markets still subscribed after their last stream reference was
                            // removed.
                            array = Symbols.Where(s => s.GetIsContainsRefStream() == false && s.GetIsSubscribdedStatus() == true).Select(s => s.Symbol).ToArray();
                            if (array.Any())
                            {
                                foreach (var symbol in array)
                                {
                                    Symbols.Single(s => s.Symbol == symbol).SetSubscribeStatus(false);
                                    UnSubscribeSymbol(symbol);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Symbols want data but the stream is down. The delay grows by one second
                        // per failed tick and caps at five: tick 1 waits 1000 ms, tick 3 waits
                        // 3000 ms, tick 6 and later wait 5000 ms.
                        var newState = BittrexServerProxy.ConnectionState.Disconnected;
                        countReconnecting++;
                        var msecs = (countReconnecting > 5) ? 5000 : countReconnecting * 1000;
                        if (m_connection_state == BittrexServerProxy.ConnectionState.Disconnected)
                        {
                            // Coming from Disconnected this is a first connection attempt; from
                            // any other state it is a reconnect, and the previous error is kept in
                            // the reason text.
                            newState = BittrexServerProxy.ConnectionState.Connecting;
                            lastConnectionError = "Connecting...";
                        }
                        else
                        {
                            newState = BittrexServerProxy.ConnectionState.Reconnecting;
                            lastConnectionError = $"ReConnecting... {lastConnectionError}";
                        }
                        // Raised only on the first failing tick of a run, so listeners get one
                        // Connecting or Reconnecting notice rather than one per second.
                        if (ConnectionStateChanged != null && countReconnecting <= 1)
                            ConnectionStateChanged(m_connection_state, newState, lastConnectionError);
                        m_connection_state = newState;
                        ConnectToStream();
                        // Sleeping inside the tick keeps bInConTimer set, so overlapping ticks
                        // exit at once and attempts are spaced by at least this delay.
                        Thread.Sleep(msecs);
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception ends the tick with a trace; the finally block still clears the
                    // guard so the next tick can run.
                    Trace.TraceError($"OnTimedEvent Error Message: {ex.Message}");
                }
                finally
                {
                    lock (syncConnection)
                    {
                        bInConTimer = false;
                    }
                }
            }
            //--------------------------------------------------------
            //--- IMarketData IMPLEMENTATION  ------------------------
            //--------------------------------------------------------

            //----- InstrumentsList Request/Response:
            public String[] InstrumentsList(out bool hazError, out string error)
            {
                // Symbols is read once so the emptiness check and the returned names come from the
                // same array; an empty list is the error signal, with the last download error as
                // its text.
                var symbols = Symbols;
                hazError = !symbols.Any();
                error = "";
                if (hazError)
                {
                    error = lastSymbolsError;
                }
                return symbols.Select(s => s.Symbol).ToArray();
            }


            //----- RealTime data subscriptions: 
            //--------------------------------------------------------
            // RTSymbolRequest
            // RTSymbolCorrect
            // RTBar
            // TOnRealTime
            // Quote
            // TradeQuote
            //--------------------------------------------------------
            public void SubscribeToRT(BittrexServerProxy.RTSymbolRequest _request, BittrexServerProxy.TOnRealTime _sink)
            {
                // Single throws InvalidOperationException if the requested market is not in the
                // list, so the symbol must be one of InstrumentsList's names. The reference is
                // recorded at once; the actual exchange subscription waits for the next timer
                // tick, which sees the flag set below.
                Symbols.Single(s => s.Symbol == _request.Symbol).AddRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeFromRT(BittrexServerProxy.RTSymbolRequest _request, BittrexServerProxy.TOnRealTime _sink)
            {
                // Removes the reference; the timer unsubscribes the market once no stream
                // references remain on it.
                Symbols.Single(s => s.Symbol == _request.Symbol).RemoveRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void SubscribeDOM(BittrexServerProxy.DOMSymbolRequest _request, BittrexServerProxy.TOnDOM _sink)
            {
                // Same pattern as SubscribeToRT, for order-book subscribers.
                Symbols.Single(s => s.Symbol == _request.Symbol).AddRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink)
            {
                Symbols.Single(s => s.Symbol == _request.Symbol).RemoveRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void SubscribeSL(SymbolRequest _request, BittrexServerProxy.TOnStatusLine _sink)
            {
                // Same pattern as SubscribeToRT, for status-line subscribers.
                Symbols.Single(s => s.Symbol == _request.Symbol).AddRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeSL(SymbolRequest _request, BittrexServerProxy.TOnStatusLine _sink)
            {
                Symbols.Single(s => s.Symbol == _request.Symbol).RemoveRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }
            //-------------------------------------------------------
            public void LoadData(BittrexServerProxy.HDataRequest _params, BittrexServerProxy.TOnHistory _sink)
            {
                // The reference is registered before the worker thread starts, so AdviseHistory
                // can later find the request and StopLoadData can cancel it first.
                var symbol = Symbols.Single(s => s.Symbol == _params.Symbol);
                symbol.AddRef(_params, _sink);
                new Thread(() =>
                {
                    AdviseHistory(symbol, _params);
                }).Start();
            }

            public void StopLoadData(BittrexServerProxy.HDataRequest _params, BittrexServerProxy.TOnHistory _sink)
            {
                Symbols.Single(s => s.Symbol == _params.Symbol).RemoveRef(_params, _sink);
            }

            /// <summary>
            /// Ticks for Resolution.Tick, bars for Minute and Day; any other resolution leaves data
            /// null, and null is what gets delivered. Delivery happens only if the request is still
            /// registered, meaning StopLoadData did not run in the meantime, and the request is
            /// then removed so it fires once.
            /// </summary>
            private void AdviseHistory(SymbolHelper symbol, HDataRequest parameters)
            {
                byte[] data = null;
                if (Resolution.Tick == parameters.Resolution)
                {
                    data = Packer.ProtoPack(GetHTTicks(symbol, parameters));
                }
                else if (Resolution.Minute == parameters.Resolution || Resolution.Day == parameters.Resolution)
                {
                    data = Packer.ProtoPack(GetHT(symbol, parameters));
                }

                OnSyncCheckInvocation(() =>
                {
                    var dataHO = symbol.GetIsContainsRefHistory(parameters.RequestID);

                    if (dataHO != null)
                    {
                        _fire_impl(dataHO.SinkCallback, data, parameters.RequestID);
                        StopLoadData(dataHO.RequestData, dataHO.SinkCallback);
                    }
                });
            }

            /// <summary>
            /// Calls each subscriber separately so one that throws does not stop the rest;
            /// exceptions are traced and swallowed. A null delegate means no subscribers.
            /// </summary>
            public void _fire_impl(
              BittrexServerProxy.TOnHistory _delegate, byte[] data, int Id
            )
            {
                if (_delegate == null)
                    return;

                Delegate[] list = _delegate.GetInvocationList();
                foreach (BittrexServerProxy.TOnHistory dlg in list)
                {
                    try
                    {
                        dlg(data, Id);
                    }
                    catch (System.Exception exc)
                    {
                        Trace.TraceError(exc.ToString());
                    }
                }
            }

            /// <summary>
            /// Resolution Day uses daily candles and every other resolution minute candles. The
            /// whole series comes back from GetCandles and is filtered here: candles before From
            /// are skipped, and the loop stops at the first one after To, which relies on ascending
            /// order. The request repeats until it succeeds or is cancelled.
            /// </summary>
            private BittrexCandle[] GetHTData(SymbolHelper symbol, BittrexServerProxy.HDataRequest parameters)
            {
                TickInterval tInterval = TickInterval.OneMinute;
                switch (parameters.Resolution)
                {
                    case Resolution.Minute:
                        tInterval = TickInterval.OneMinute;
                        break;
                    case Resolution.Day:
                        tInterval = TickInterval.OneDay;
                        break;
                }

                var hasError = false;

                List<BittrexCandle> mResults = new List<BittrexCandle>();
                var monData = new SymbolHTRequestMonitoring(symbol, parameters.RequestID);
                do
                {
                    hasError = false;
                    BittrexApiResult<BittrexCandle[]> RespChart = null;
                    try
                    {

                        RespChart = _bittrexClient.GetCandles(symbol.Symbol, tInterval, monData);
                    }
                    catch (Exception exGet)
                    {
                        Trace.TraceError("Error GetCandles Pair: " + symbol.Symbol +
                            ", Start: " + parameters.From + ", End: " + parameters.To + ", Message: " + exGet.Message);
                        // After an exception RespChart is still null, so the else branch below
                        // marks an error without its own sleep, and the next attempt follows after
                        // these 200 ms.
                        Thread.Sleep(200);
                    }
                    if (RespChart != null && RespChart.Success)
                    {
                        if (RespChart.Result != null)
                        {
                            foreach (var chart in RespChart.Result)
                            {
                                // Each timestamp is moved forward by one interval, so a minute
                                // candle stamped 10:00 is filtered and returned as 10:01; with
                                // From at 10:01 it is kept.
                                DateTime chartTime = GetCorrectMCTime(chart.Timestamp.Ticks, tInterval);
                                bool isAdd = true;
                                if (chartTime < parameters.From)
                                {
                                    isAdd = false;
                                }
                                else if (chartTime > parameters.To)
                                {
                                    break;
                                }

                                if (isAdd)
                                {
                                    chart.Timestamp = chartTime;
                                    mResults.Add(chart);
                                }
                            }

                        }
                        else
                        {
                            // A success with no result ends the loop with whatever was collected,
                            // which may be nothing.
                            Trace.TraceError("Error - Request Successed but GetCandles Result = null. Pair: " + symbol.Symbol +
                            ", Start: " + parameters.From + ", End: " + parameters.To);
                        }
                    }
                    else
                    {
                        hasError = true;
                        // A cancelled request stops retrying and returns the candles collected so
                        // far.
                        if (monData.GetIsRequestCancel())
                            break;

                        if (RespChart != null)
                        {
                            Trace.TraceError("Error GetCandles Pair: " + symbol.Symbol +
                            ", Start: " + parameters.From + ", End: " + parameters.To + ", Message: " + RespChart.Error?.ErrorMessage);

                            // An error response from the exchange waits three seconds before the
                            // next try.
                            Thread.Sleep(3000);
                        }
                    }
                } while (hasError);

                return mResults.ToArray();
            }

            /// <summary>
            /// Each candle becomes four ticks, so 10 candles give 40 ticks, in open, high, low,
            /// close order.
            /// </summary>
            private RTTick[] GetHTTicks(SymbolHelper symbol, HDataRequest parameters)
            {
                var items = GetHTData(symbol, parameters);
                var result = new RTTick[0];
                if (items != null && items.Length > 0)
                {
                    result = new RTTick[items.Length * 4];
                    int index = 0;
                    for (int i = 0; i < items.Length; i++)
                    {
                        var v = GeHTTicksFromMinuteBar(symbol, items[i]);
                        result[index++] = v[0];
                        result[index++] = v[1];
                        result[index++] = v[2];
                        result[index++] = v[3];
                    }
                }
                return result;
            }

            private static RTTick[] GeHTTicksFromMinuteBar(SymbolHelper symbol, BittrexCandle data)
            {
                // Each of the four ticks carries a quarter of the candle's volume, passed through
                // VerifyVolumeMultiplierWarning; if that or the conversion throws, the ticks carry
                // volume 0.
                var volume = 0.0;
                try
                {
                    volume = Convert.ToDouble(symbol.VerifyVolumeMultiplierWarning(Resolution.Tick, data.Volume / 4));
                }
                catch (Exception) { }

                return new RTTick[]{
                 new RTTick(BittrexServerProxy.FieldType.Last, (double)data.Open, volume, data.Timestamp, symbol.Symbol),
                 new RTTick(BittrexServerProxy.FieldType.Last, (double)data.High, volume, data.Timestamp, symbol.Symbol),
                 new RTTick(BittrexServerProxy.FieldType.Last, (double)data.Low, volume, data.Timestamp, symbol.Symbol),
                 new RTTick(BittrexServerProxy.FieldType.Last, (double)data.Close, volume, data.Timestamp, symbol.Symbol),
              };
            }

            /// <summary>
            /// One bar per candle in the order GetHTData returned them; an empty result gives an
            /// empty array, never null.
            /// </summary>
            private BittrexServerProxy.HBar[] GetHT(SymbolHelper symbol, BittrexServerProxy.HDataRequest parameters)
            {
                var items = GetHTData(symbol, parameters);
                var result = new BittrexServerProxy.HBar[0];
                if (items != null && items.Length > 0)
                {
                    result = new BittrexServerProxy.HBar[items.Length];
                    for (int i = 0; i < items.Length; i++)
                    {
                        result[i] = GeHTBar(symbol, parameters, items[i]);
                    }
                }
                return result;
            }

            private BittrexServerProxy.HBar GeHTBar(SymbolHelper symbol, BittrexServerProxy.HDataRequest parameters, BittrexCandle data)
            {
                // Volume goes through VerifyVolumeMultiplierWarning with the requested resolution;
                // unlike the tick path, an exception here is not caught.
                return new BittrexServerProxy.HBar(data.Timestamp,
                   (double)data.Open,
                   (double)data.High,
                   (double)data.Low,
                   (double)data.Close,
                   Convert.ToDouble(symbol.VerifyVolumeMultiplierWarning(parameters.Resolution, data.Volume)));
            }

            /// <summary>
            /// Shifts a candle time by one interval, forward by default or back when isRevert is
            /// set; unknown intervals are left unchanged. The result is built from raw ticks, so
            /// its Kind is Unspecified.
            /// </summary>
            private DateTime GetCorrectMCTime(Int64 ticks, TickInterval tInterval, bool isRevert = false)
            {
                switch (tInterval)
                {
                    case TickInterval.OneDay:
                        return new DateTime(ticks).AddDays(isRevert ? -1 : 1);
                    case TickInterval.OneHour:
                        return new DateTime(ticks).AddHours(isRevert ? -1 : 1);
                    case TickInterval.HalfHour:
                        return new DateTime(ticks).AddMinutes(isRevert ? -30 : 30);
                    case TickInterval.FiveMinutes:
                        return new DateTime(ticks).AddMinutes(isRevert ? -5 : 5);
                    case TickInterval.OneMinute:
                        return new DateTime(ticks).AddMinutes(isRevert ? -1 : 1);
                    default:
                        return new DateTime(ticks);
                }
            }

            //-------------------------------------------------------
            private static object syncConnection = new object();
            /// <summary>
            /// Set by every Subscribe and UnSubscribe call and consumed by the timer; access is
            /// under syncConnection.
            /// </summary>
            private bool isNewEventSubscribes = false;

            /// <summary>
            /// Fails with the last download error when no markets are loaded. Otherwise returns
            /// every market sorted by name with its volume factor, plus the four settings; reading
            /// them may load their values from the registry for the first time.
            /// </summary>
            public bool ShowProperties(out SettingsDataFeed settings, out string error)
            {
                if (!Symbols.Any())
                {
                    settings = null;
                    error = lastSymbolsError;
                    return false;
                }
     
                error = String.Empty;
                var symbols = Symbols.OrderBy(s => s.Symbol).ToArray();
                settings = new SettingsDataFeed(symbols.Select(s => new SettingsSymbol(s.Symbol, s.m_VolumeFactor)).ToArray(), m_isResetRTOnPassive, m_ResetRTOnPassiveSeconds, m_CountRateLimitPerSeconds, m_isShowMessageWarning);
                return true;
            }

            /// <summary>
            /// Ignored unless settings exist, contain symbols and the market list is loaded. Each
            /// property assignment saves to the registry and may update the rate limiter or the
            /// symbols' warning flag; entries for unknown markets are skipped.
            /// </summary>
            public void SetProperties(SettingsDataFeed settings)
            {
                if (settings != null && settings.Symbols.Any() && Symbols.Any())
                {
                    m_isResetRTOnPassive = settings.ResetRTOnPassive;
                    m_ResetRTOnPassiveSeconds = settings.ResetRTOnPassiveSeconds;
                    m_CountRateLimitPerSeconds = settings.CountRateLimitPerSeconds;
                    m_isShowMessageWarning = settings.IsShowMessageWarning;

                    foreach (var item in settings.Symbols)
                    {
                        var s = Symbols.SingleOrDefault(sob => sob.Symbol == item.Symbol);
                        if (s != null)
                        {
                            s.m_VolumeFactor = item.VolumeFactor;
                        }
                    }
                }
            }


            /// <summary>
            /// Runs an outside action through the same event used for result delivery,
            /// synchronously on the caller's thread.
            /// </summary>
            public void SyncAction(Action command)
            {
                OnSyncCheckInvocation(command);
            }
        }

    }

}
