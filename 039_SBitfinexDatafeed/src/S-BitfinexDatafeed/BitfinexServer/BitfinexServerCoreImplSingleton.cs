/*
 * Keeps one shared, reference-counted market-data core for Bitfinex, built on the first AddRef and
 * disposed on the last Release. The core runs a one-second timer that opens or reopens a WebSocket
 * stream and keeps the trades and book channel subscriptions in line with the real-time, DOM and
 * status-line references held by each symbol helper. Incoming stream messages are matched to
 * symbols by channel id and passed to the helpers as ticks, trades and order-book updates. History
 * requests run on worker threads. They page candles or trade history backward through the REST v2
 * API, pack the result and hand it to the sink only if the request is still registered. Every REST
 * call first waits on StatusHelper for permission, and settings are cached in memory and saved to
 * the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BitfinexServerProxy;
using Resolution = IxteTo.DataFeeds.Resolution;

namespace BitfinexServer
{
    /// <summary>
    /// Counts its users: the first AddRef builds the core and the Release that brings the count
    /// back to zero disposes it. Every client therefore shares a single core, with one timer, one
    /// socket and one symbol list.
    /// </summary>
    internal sealed class BitfinexServerCoreImplSingleton
    {
        /// <summary>
        /// Created by the static initializer, so Instance never returns null. The core inside it
        /// exists only while the reference count is above zero.
        /// </summary>
        private static readonly BitfinexServerCoreImplSingleton s_this = new BitfinexServerCoreImplSingleton();
        /// <summary>
        /// Null before the first AddRef and after the last Release, so a caller must hold a
        /// reference before it reads Impl.
        /// </summary>
        private BitfinexServerCoreImpl m_impl;
        /// <summary>
        /// Count of AddRef calls not yet matched by Release. It is changed only inside lock(this)
        /// in AddRef and Release.
        /// </summary>
        private volatile int m_counter;

        /// <summary>
        /// Return singleton instance.
        /// </summary>
        public static BitfinexServerCoreImplSingleton Instance
        {
            get { return s_this; }
        }

        /// <summary>
        /// Return implementation
        /// </summary>
        public BitfinexServerCoreImpl Impl
        {
            get { return m_impl; }
        }

        /// <summary>
        /// Add reference to core. 
        /// If the instance of the class doesn't exist, create that instance.
        /// </summary>
        public void AddRef()
        {
            lock (this)
            {
                // The post-increment compares the old value, so only the call that moves the count
                // from 0 to 1 creates the core. For example, three AddRef calls create it once and
                // leave the count at 3.
                if (m_counter++ == 0)
                    Create();
            }
        }

        /// <summary>
        /// Create implementation. 
        /// </summary>
        private void Create()
        {
            try
            {
                m_impl = new BitfinexServerCoreImpl();
            }
            catch (Exception ex)
            {
                // Shows the full exception text in the assert before rethrowing, so the AddRef
                // caller still gets the original exception.
                System.Diagnostics.Trace.Assert(false, ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// For use in dispose method of client.
        /// </summary>
        /// <returns></returns>
        public bool Release()
        {
            lock (this)
            {
                // A Release with no matching AddRef is rejected before the count can go negative.
                if (0 >= m_counter)
                    throw new System.InvalidOperationException("excess Release method call");

                // For example, with a count of 2 Release leaves 1 and returns false. The next call
                // leaves 0, disposes the core and returns true.
                if (--m_counter == 0)
                {
                    Terminate();
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Terminate core and release core instance.
        /// </summary>
        private void Terminate()
        {
            // Disposing the core stops its timer and closes the socket. Clearing the field
            // afterward lets a later AddRef build a fresh core.
            if (!object.ReferenceEquals(null, m_impl))
                m_impl.Dispose();

            m_impl = null;
        }

        /// <summary>
        /// Implements each client-facing interface itself and returns itself from Connection,
        /// Settings and MarketData. All state lives in this one object, which the outer singleton
        /// owns.
        /// </summary>
        internal sealed class BitfinexServerCoreImpl : IxteTo.Utils.MarshalByRefObjectInfiniteLifeTime, IBitfinexServer, IConnector, IMarketData, ISettings, IDisposable
        {
            private const string _urlApiStreamV1 = "wss://api.bitfinex.com/ws";
            /// <summary>
            /// Read once when the type is initialized. The BITFINEX_WS_URL environment variable
            /// replaces the default stream endpoint.
            /// </summary>
            private static readonly string _urlApiStreamV2 = Environment.GetEnvironmentVariable("BITFINEX_WS_URL") ?? "wss://api.bitfinex.com/ws/2";
            /// <summary>
            /// The suffix is joined to BITFINEX_API_URL as plain text, so an override needs its own
            /// trailing slash.
            /// </summary>
            private static readonly string _urlApiV1 = (Environment.GetEnvironmentVariable("BITFINEX_API_URL") ?? "https://api.bitfinex.com/") + "v1/";
            private static readonly string _urlApiV2 = (Environment.GetEnvironmentVariable("BITFINEX_API_URL") ?? "https://api.bitfinex.com/") + "v2/";
            /// <summary>
            /// Compared with the "code" field of server "info" events in OnInfoServer. A match
            /// closes the socket, and the timer then reconnects.
            /// </summary>
            private const string MSG_CODE_RECONECT = "20051";
            /// <summary>
            /// Payload of keep-alive frames on data channels. wbs_OnMessage drops these only after
            /// it has refreshed ActualTimeStream, so they still count as activity.
            /// </summary>
            private const string HEARTBEAT_CODE = "hb";

            /// <summary>
            /// Guards bInConTimer and isNewEventSubscribes. Being static, it is shared by every
            /// core instance.
            /// </summary>
            private static object syncConnection = new object();
            /// <summary>
            /// Makes the StatusHelper permission check in GetData run one caller at a time.
            /// </summary>
            private static object syncObj = new object();
            /// <summary>
            /// Used for the double-checked load of the symbol list in Symbols.
            /// </summary>
            private static object syncSymbol = new object();
            /// <summary>
            /// Unix epoch in UTC. Every millisecond timestamp sent to or read from the API is
            /// measured from it.
            /// </summary>
            public static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            /// <summary>
            /// Fires every second and drives OnTimedEvent. Dispose stops it and sets it to null.
            /// </summary>
            private System.Timers.Timer m_ConnectionTimer;
            /// <summary>
            /// These nullable fields cache the registry-backed properties below. Null means the
            /// registry has not yet been read.
            /// </summary>
            private bool? _m_htTicksBarOfMinute;
            private int? _m_ResetRTOnPassiveSeconds;
            private bool? _m_isResetRTOnPassive;
            private bool? _m_isShowMessageWarning;
            /// <summary>
            /// Picked at construction from 1 to 9999998, because the upper bound of Random.Next is
            /// exclusive.
            /// </summary>
            private int m_randomId;
            /// <summary>
            /// Volatile, so a Dispose on one thread is seen by calls on other threads.
            /// </summary>
            private volatile bool disposed;
            private LoginParams m_loginParam;
            /// <summary>
            /// Set while a timer tick is running, so overlapping ticks on other thread-pool threads
            /// return at once.
            /// </summary>
            private bool bInConTimer;
            /// <summary>
            /// Consecutive ticks that found the stream closed. It sets the back-off delay and is
            /// reset to zero once the stream is open.
            /// </summary>
            private int countReconnecting;
            /// <summary>
            /// Raised by every subscribe and unsubscribe call. The next timer tick takes and clears
            /// it, then reconciles channel subscriptions.
            /// </summary>
            private bool isNewEventSubscribes;
            private WebSocketSharp.WebSocket wbs;
            private string lastConnectionError;
            /// <summary>
            /// Null until Symbols is first read. After a failed load it is an empty array, and
            /// Symbols treats that as "load again".
            /// </summary>
            private Model.SymbolHelper[] _symbols;
            private string lastSymbolsError;
            private ConnectionState m_connection_state = ConnectionState.Disconnected;
            /// <summary>
            /// Local time of the most recent stream message of any kind. The timer compares it with
            /// m_ResetRTOnPassiveSeconds to catch a silent connection.
            /// </summary>
            private DateTime ActualTimeStream = DateTime.Now;

            /// <summary>
            /// Has exactly one handler, added in the constructor, which runs the action on the
            /// calling thread. History delivery, trade corrections and SyncAction all go through
            /// it.
            /// </summary>
            private event SyncCheckInvocation OnSyncCheckInvocation;

            /// <summary>
            /// Callback shapes for the Async wrappers. They carry the result, the error state and
            /// the caller's tag back on the worker thread.
            /// </summary>
            public delegate void ResponcePairResult<T>(string pair, T result, bool hasError, string error, object tag);
            public delegate void ResponceResult<T>(T result, bool hasError, string error, object tag);

            /// <summary>
            /// Chooses how tick history is built: from minute bars, four ticks each, when true, or
            /// from real trades when false.
            /// </summary>
            public bool m_htTicksBarOfMinute
            {
                get
                {
                    if (!_m_htTicksBarOfMinute.HasValue)
                    {
                        string text = "True";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "HTTicksBarOfMinute", ref text, text, false, null);
                        bool value = true;
                        // bool.TryParse sets its out value to false when it fails, so unreadable
                        // registry text yields false, not the default "True".
                        bool.TryParse(text, out value);
                        _m_htTicksBarOfMinute = value;
                    }
                    return _m_htTicksBarOfMinute.Value;
                }
                set
                {
                    _m_htTicksBarOfMinute = value;
                    // Each set writes to the registry right away, even when the value has not
                    // changed.
                    BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "HTTicksBarOfMinute", _m_htTicksBarOfMinute.Value.ToString(), false, null);
                }
            }

            /// <summary>
            /// Seconds of stream silence allowed before the timer forces the socket closed. The
            /// default is 20, and registry text that int.TryParse cannot read yields 0.
            /// </summary>
            public int m_ResetRTOnPassiveSeconds
            {
                get
                {
                    if (!_m_ResetRTOnPassiveSeconds.HasValue)
                    {
                        string text = "20";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "RTResetTimeoutSeconds", ref text, text, false, null);
                        int value = 20;
                        int.TryParse(text, out value);
                        _m_ResetRTOnPassiveSeconds = value;
                    }
                    return _m_ResetRTOnPassiveSeconds.Value;
                }
                set
                {
                    _m_ResetRTOnPassiveSeconds = value;
                    BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "RTResetTimeoutSeconds", _m_ResetRTOnPassiveSeconds.Value.ToString(), false, null);
                }
            }

            /// <summary>
            /// Turns the silence check in OnTimedEvent on or off. The default is true, but
            /// unreadable text again yields false.
            /// </summary>
            public bool m_isResetRTOnPassive
            {
                get
                {
                    if (!_m_isResetRTOnPassive.HasValue)
                    {
                        string text = "True";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "IsRTResetTimeout", ref text, text, false, null);
                        bool value = true;
                        bool.TryParse(text, out value);
                        _m_isResetRTOnPassive = value;
                    }
                    return _m_isResetRTOnPassive.Value;
                }
                set
                {
                    _m_isResetRTOnPassive = value;
                    BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "IsRTResetTimeout", _m_isResetRTOnPassive.Value.ToString(), false, null);
                }
            }

            /// <summary>
            /// The getter defaults to true. The setter also passes the new value to every loaded
            /// symbol helper, so existing helpers follow the change.
            /// </summary>
            public bool m_isShowMessageWarning
            {
                get
                {
                    if (!_m_isShowMessageWarning.HasValue)
                    {
                        string text = "True";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "ShowMessageWarning", ref text, text, false, null);
                        bool value = true;
                        bool.TryParse(text, out value);
                        _m_isShowMessageWarning = value;
                    }
                    return _m_isShowMessageWarning.Value;
                }
                set
                {
                    // Writes only on first set or an actual change, which avoids a registry write
                    // and a pass over all symbols when nothing changed.
                    if (!_m_isShowMessageWarning.HasValue || value != _m_isShowMessageWarning.Value)
                    {
                        _m_isShowMessageWarning = value;
                        BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "ShowMessageWarning", _m_isShowMessageWarning.Value.ToString(), false, null);
                        if (_symbols != null)
                        {
                            foreach (Model.SymbolHelper symbol in _symbols)
                                symbol.IsShowMessageWarning = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Starts the timer as its last step, so connection and symbol loading begin in the
            /// background as soon as the core exists.
            /// </summary>
            public BitfinexServerCoreImpl()
            {
                System.Diagnostics.Trace.TraceInformation("Start message service {0}", this.GetHashCode());
                OnSyncCheckInvocation += BitfinexServerCoreImpl_OnSyncCheckInvocation;
                try
                {
                    // On Windows versions above major version 5 this sets TLS 1.2 for every
                    // ServicePointManager-based request in the process. Any failure is ignored.
                    if (isSslTsl2Provide)
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    }
                }
                catch (Exception)
                {
                }
                m_randomId = new Random().Next(1, 9999999);
                m_ConnectionTimer = new System.Timers.Timer();
                m_ConnectionTimer.Elapsed += OnTimedEvent;
                m_ConnectionTimer.Interval = 1000d;
                m_ConnectionTimer.Enabled = true;
            }

            private void BitfinexServerCoreImpl_OnSyncCheckInvocation(Action command)
            {
                command.Invoke();
            }

            /// <summary>
            /// Safe to call twice because of the disposed flag. The timer is unhooked and stopped
            /// before the socket is closed, so no new tick is scheduled to reopen it.
            /// </summary>
            public void Dispose()
            {
                if (disposed)
                    return;

                disposed = true;
                if (m_ConnectionTimer != null)
                {
                    m_ConnectionTimer.Elapsed -= OnTimedEvent;
                    m_ConnectionTimer.Stop();
                    m_ConnectionTimer.Dispose();
                    m_ConnectionTimer = null;
                }
                Close();
            }

            public IConnector Connection
            {
                get { return this; }
            }

            public ISettings Settings
            {
                get { return this; }
            }

            public IMarketData MarketData
            {
                get { return this; }
            }

            /// <summary>
            /// Only stores the login parameters and logs. Opening the stream depends only on
            /// whether any symbol holds stream references.
            /// </summary>
            public void Connect(LoginParams loginParam)
            {
                m_loginParam = loginParam;
                System.Diagnostics.Trace.TraceInformation("BitfinexServerCoreImpl.Connect for ID = {0}. {1}", m_loginParam.GetHashCode(), this.GetHashCode());
            }

            /// <summary>
            /// Only writes a trace line. Stream state still follows symbol references through the
            /// timer.
            /// </summary>
            public void Disconnect()
            {
                System.Diagnostics.Trace.TraceInformation("BitfinexServerCoreImpl.Disconnect for ID = {0}", m_loginParam.GetHashCode());
            }

            /// <summary>
            /// Holds the state the timer set last. Changes are reported through
            /// ConnectionStateChanged from inside the timer tick.
            /// </summary>
            public ConnectionState State
            {
                get { return m_connection_state; }
            }

            public event TConnectionStateChanged ConnectionStateChanged;

            /// <summary>
            /// Called once per second, it runs one of three paths. With no stream references it
            /// unsubscribes and reports Disconnected. With an open socket it handles a fresh
            /// connection, the silence timeout and subscription changes. With a closed socket it
            /// tries to connect, with back-off.
            /// </summary>
            private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
            {
                // A quick check without the lock, then a second check under the lock, so only one
                // tick does the work at a time.
                if (bInConTimer)
                    return;

                try
                {
                    bool isNewSubscribes = false;
                    lock (syncConnection)
                    {
                        if (bInConTimer)
                            return;
                        bInConTimer = true;
                        // The flag is taken and cleared in one step. A subscribe that arrives
                        // during this tick sets it again and is handled on the next tick.
                        isNewSubscribes = isNewEventSubscribes;
                        isNewEventSubscribes = false;
                    }

                    // No symbol has a real-time, DOM or status-line reference, so the stream is no
                    // longer needed.
                    if (!Symbols.Any(s => s.GetIsContainsRefStream()))
                    {
                        if (m_connection_state != ConnectionState.Disconnected)
                        {
                            string[] subscribed = Symbols.Where(s => s.GetIsSubscribdedStatus()).Select(s => s.Symbol).ToArray();
                            bool hasSubscribed = subscribed.Any();
                            foreach (string symbol in subscribed)
                            {
                                UnSubscribeSymbol(symbol);
                                // Single throws if the name appears twice. The name came from this
                                // same list, so exactly one match is expected.
                                Symbols.Single(s => s.Symbol == symbol).SetSubscribeStatus(false);
                            }
                            // The event fires only if at least one symbol was subscribed.
                            // Otherwise the state moves to Disconnected without notice, for
                            // example from Connecting.
                            if (hasSubscribed && m_connection_state != ConnectionState.Disconnected && ConnectionStateChanged != null)
                                ConnectionStateChanged(m_connection_state, ConnectionState.Disconnected, "Disconnected.");
                            m_connection_state = ConnectionState.Disconnected;
                        }
                    }
                    else if (IsStreamConnected)
                    {
                        // The first tick after the socket opens. Channel ids from any earlier
                        // socket are stale, so they are cleared and every symbol is marked
                        // unsubscribed so the step below subscribes again.
                        if (m_connection_state != ConnectionState.Connected)
                        {
                            // Starting the silence clock at connect time stops a long reconnect
                            // from tripping the heartbeat timeout at once.
                            ActualTimeStream = DateTime.Now;
                            string[] subscribed = Symbols.Where(s => s.GetIsSubscribdedStatus()).Select(s => s.Symbol).ToArray();
                            foreach (string symbol in subscribed)
                            {
                                Model.SymbolHelper helper = Symbols.Single(s => s.Symbol == symbol);
                                helper.ClearStreamInfo();
                                helper.SetSubscribeStatus(false);
                            }
                            countReconnecting = 0;
                            lastConnectionError = string.Empty;
                            if (!object.ReferenceEquals(ConnectionStateChanged, null))
                                ConnectionStateChanged(m_connection_state, ConnectionState.Connected, "Connection established.");
                            m_connection_state = ConnectionState.Connected;
                            // Forces the reconcile step on this tick, even if no subscribe call
                            // raised the flag.
                            isNewSubscribes = true;
                        }
                        else if (m_isResetRTOnPassive)
                        {
                            // For example, with the 20-second default and a last message 25
                            // seconds ago, the socket is closed. The next tick finds it closed and
                            // takes the reconnect path.
                            if ((DateTime.Now - ActualTimeStream).TotalSeconds > m_ResetRTOnPassiveSeconds)
                            {
                                lastConnectionError = string.Format("Heartbeat timeout ({0} sec) exceeded. An existing connection was forcibly closed. Reconnecting.", m_ResetRTOnPassiveSeconds);
                                System.Diagnostics.Trace.TraceError(lastConnectionError);
                                Close();
                            }
                        }

                        if (isNewSubscribes)
                        {
                            // Each symbol is marked subscribed before its messages are sent.
                            // SubscribeSymbol waits 500 ms per symbol, so a tick that subscribes
                            // many symbols lasts that much longer.
                            string[] symbols = Symbols.Where(s => s.GetIsContainsRefStream() && !s.GetIsSubscribdedStatus()).Select(s => s.Symbol).ToArray();
                            if (symbols.Any())
                            {
                                foreach (string symbol in symbols)
                                {
                                    Symbols.Single(s => s.Symbol == symbol).SetSubscribeStatus(true);
                                    SubscribeSymbol(symbol);
                                }
                            }

                            // Symbols still marked subscribed but without references lose their
                            // channels here.
                            symbols = Symbols.Where(s => !s.GetIsContainsRefStream() && s.GetIsSubscribdedStatus()).Select(s => s.Symbol).ToArray();
                            if (symbols.Any())
                            {
                                foreach (string symbol in symbols)
                                {
                                    Symbols.Single(s => s.Symbol == symbol).SetSubscribeStatus(false);
                                    UnSubscribeSymbol(symbol);
                                }
                            }
                        }
                    }
                    else
                    {
                        ConnectionState newState = ConnectionState.Disconnected;
                        countReconnecting++;
                        // Back-off grows by one second per failed tick and is capped at five
                        // seconds. Attempts 1 to 5 wait 1 to 5 s, and every later attempt waits 5
                        // s. The sleep keeps bInConTimer set, so no other tick runs meanwhile.
                        int delay = countReconnecting <= 5 ? countReconnecting * 1000 : 5000;
                        // Coming from Disconnected, the state becomes Connecting. From any other
                        // state it becomes Reconnecting, with the previous error text kept after
                        // the prefix.
                        if (m_connection_state == ConnectionState.Disconnected)
                        {
                            newState = ConnectionState.Connecting;
                            lastConnectionError = string.Format("Connecting...");
                        }
                        else
                        {
                            newState = ConnectionState.Reconnecting;
                            lastConnectionError = string.Format("ReConnecting... {0}", lastConnectionError);
                        }
                        // Listeners are told only on the first attempt of a series. Later attempts
                        // change the state without raising the event.
                        if (!object.ReferenceEquals(ConnectionStateChanged, null) && countReconnecting <= 1)
                            ConnectionStateChanged(m_connection_state, newState, lastConnectionError);
                        m_connection_state = newState;
                        ConnectToStream();
                        Thread.Sleep(delay);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the tick with a trace line only. The finally block still
                    // clears bInConTimer, so the next tick runs as usual.
                    System.Diagnostics.Trace.TraceError(string.Format("OnTimedEvent Error Message: {0}", ex.Message));
                }
                finally
                {
                    lock (syncConnection)
                    {
                        bInConTimer = false;
                    }
                }
            }

            /// <summary>
            /// Returns an empty array with hazError set when the list could not be loaded, and the
            /// message from the last failed load.
            /// </summary>
            public string[] InstrumentsList(out bool hazError, out string error)
            {
                Model.SymbolHelper[] symbols = Symbols;
                hazError = !symbols.Any();
                error = "";
                if (hazError)
                    error = lastSymbolsError;
                return symbols.Select(s => s.Symbol).ToArray();
            }

            public void SubscribeToRT(RTSymbolRequest _request, TOnRealTime _sink)
            {
                // Single throws for a symbol missing from the loaded list. The stream work happens
                // later on the timer, within about a second.
                Symbols.Single(s => s.Symbol == _request.Symbol).AddRef<RTSymbolRequest, TOnRealTime>(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeFromRT(RTSymbolRequest _request, TOnRealTime _sink)
            {
                Symbols.Single(s => s.Symbol == _request.Symbol).RemoveRef<RTSymbolRequest, TOnRealTime>(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void SubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink)
            {
                Symbols.Single(s => s.Symbol == _request.Symbol).AddRef<DOMSymbolRequest, TOnDOM>(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink)
            {
                Symbols.Single(s => s.Symbol == _request.Symbol).RemoveRef<DOMSymbolRequest, TOnDOM>(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void SubscribeSL(SymbolRequest _request, TOnStatusLine _sink)
            {
                Symbols.Single(s => s.Symbol == _request.Symbol).AddRef<SymbolRequest, TOnStatusLine>(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeSL(SymbolRequest _request, TOnStatusLine _sink)
            {
                Symbols.Single(s => s.Symbol == _request.Symbol).RemoveRef<SymbolRequest, TOnStatusLine>(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            /// <summary>
            /// Registers the sink first, then fetches on a new thread. The setting is read once
            /// here, so a change made during the fetch does not alter this request.
            /// </summary>
            public void LoadData(HDataRequest _params, TOnHistory _sink)
            {
                Model.SymbolHelper symbol = Symbols.Single(s => s.Symbol == _params.Symbol);
                symbol.AddRef<HDataRequest, TOnHistory>(_params, _sink);
                bool __htTicksBarOfMinute = m_htTicksBarOfMinute;
                new Thread(() => AdviseHistory(symbol, _params, __htTicksBarOfMinute)).Start();
            }

            public void StopLoadData(HDataRequest _params, TOnHistory _sink)
            {
                // Removing the registration before the worker finishes suppresses delivery,
                // because AdviseHistory checks the registration again before firing.
                Symbols.Single(s => s.Symbol == _params.Symbol).RemoveRef<HDataRequest, TOnHistory>(_params, _sink);
            }

            /// <summary>
            /// Tick requests become ticks from minute bars or from trades, depending on the flag.
            /// Minute and Day requests become bars. Any other resolution leaves data null, and null
            /// is what the sink receives.
            /// </summary>
            private void AdviseHistory(Model.SymbolHelper symbol, HDataRequest parameters, bool htTicksBarOfMinute)
            {
                byte[] data = null;
                if (Resolution.Tick == parameters.Resolution)
                {
                    if (htTicksBarOfMinute)
                        data = IxteTo.Packer.ProtoPack<RTTick>(GetHTTicksFromMinutes(symbol, parameters));
                    else
                        data = IxteTo.Packer.ProtoPack<RTTick>(GetHTTicks(symbol, parameters));
                }
                else if (Resolution.Minute == parameters.Resolution || Resolution.Day == parameters.Resolution)
                {
                    data = IxteTo.Packer.ProtoPack<HBar>(GetHT(symbol, parameters, false));
                }

                OnSyncCheckInvocation(() =>
                {
                    // The request may have been stopped or cancelled during the fetch. The data is
                    // delivered only if it is still registered, and is unregistered right after.
                    var request = symbol.GetIsContainsRefHistory(parameters.RequestID);
                    if (request != null)
                    {
                        _fire_impl(request.SinkCallback, data, parameters.RequestID);
                        StopLoadData(request.RequestData, request.SinkCallback);
                    }
                });
            }

            /// <summary>
            /// Calls each subscriber on its own, so one throwing handler is logged and does not
            /// stop the rest.
            /// </summary>
            public void _fire_impl(TOnHistory _delegate, byte[] data, int Id)
            {
                if (object.ReferenceEquals(_delegate, null))
                    return;

                foreach (Delegate item in _delegate.GetInvocationList())
                {
                    TOnHistory callback = (TOnHistory)item;
                    try
                    {
                        callback(data, Id);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                }
            }

            private RTTick[] GetHTTicks(Model.SymbolHelper symbol, HDataRequest parameters)
            {
                Model.TradeHistory[] trades = GetHTDataTicks(symbol, parameters);
                RTTick[] ticks = new RTTick[trades.Length];
                // Trades are walked from the last element to the first, reversing their order. For
                // example, three trades at indexes 0, 1, 2 become ticks 2, 1, 0. A positive amount
                // gives an Ask tick and any other amount a Bid tick, with the absolute amount as
                // volume.
                for (int i = trades.Length - 1; i >= 0; i--)
                {
                    DateTime time = epoch.Add(TimeSpan.FromMilliseconds(trades[i].MTS));
                    ticks[trades.Length - 1 - i] = new RTTick(trades[i].AMOUNT > 0d ? FieldType.Ask : FieldType.Bid, trades[i].PRICE, Convert.ToDouble(symbol.VerifyVolumeMultiplierWarning(parameters.Resolution, Math.Abs((decimal)trades[i].AMOUNT), false, false, true)), time, symbol.Symbol);
                }
                return ticks;
            }

            private RTTick[] GetHTTicksFromMinutes(Model.SymbolHelper symbol, HDataRequest parameters)
            {
                // Asks for minute bars over the same range and request id, so cancelling the
                // request also stops this fetch.
                HDataRequest minuteRequest = new HDataRequest(parameters.Symbol, parameters.Field, Resolution.Minute, parameters.From, parameters.To, parameters.RequestID);
                HBar[] bars = GetHT(symbol, minuteRequest, true);
                // Four ticks per bar, for example 10 bars give 40 ticks, filled in open, high, low
                // and close order.
                RTTick[] ticks = new RTTick[bars.Length * 4];
                if (bars.Length > 0)
                {
                    int index = 0;
                    for (int i = 0; i < bars.Length; i++)
                    {
                        RTTick[] barTicks = GeHTTicksFromMinuteBar(symbol, bars[i]);
                        ticks[index++] = barTicks[0];
                        ticks[index++] = barTicks[1];
                        ticks[index++] = barTicks[2];
                        ticks[index++] = barTicks[3];
                    }
                }
                return ticks;
            }

            private static RTTick[] GeHTTicksFromMinuteBar(Model.SymbolHelper symbol, HBar data)
            {
                uint volume = 0u;
                try
                {
                    // Each of the four ticks carries a quarter of the bar's volume. If the
                    // conversion to uint fails, volume stays 0 and the ticks are still built.
                    volume = Convert.ToUInt32(symbol.VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)data.TotalVolume / 4m, false, false, false));
                }
                catch (Exception)
                {
                }
                return new RTTick[]
                {
                    new RTTick(FieldType.Trade, data.Open, volume, data.TimeStamp, symbol.Symbol),
                    new RTTick(FieldType.Trade, data.High, volume, data.TimeStamp, symbol.Symbol),
                    new RTTick(FieldType.Trade, data.Low, volume, data.TimeStamp, symbol.Symbol),
                    new RTTick(FieldType.Trade, data.Close, volume, data.TimeStamp, symbol.Symbol)
                };
            }

            private HBar[] GetHT(Model.SymbolHelper symbol, HDataRequest parameters, bool isVerifyOnly = false)
            {
                ChartDataPeriods period = ChartDataPeriods.Minutes_1;
                // Only Minute and Day are mapped. Any other resolution keeps the one-minute
                // period.
                switch (parameters.Resolution)
                {
                    case Resolution.Minute:
                        period = ChartDataPeriods.Minutes_1;
                        break;
                    case Resolution.Day:
                        period = ChartDataPeriods.Days_1;
                        break;
                }

                Model.ChartData[] result = new Model.ChartData[0];
                bool hasError = false;
                string error = "";
                // Both ends move back one period first. For example, a one-minute request from
                // 10:00 to 10:05 queries 09:59 to 10:04.
                DateTime end = GetCorrectMCTime(parameters.To.Ticks, period, true);
                DateTime start = GetCorrectMCTime(parameters.From.Ticks, period, true);
                Model.SymbolHTRequestMonitoring monitoring = new Model.SymbolHTRequestMonitoring(symbol, parameters.RequestID);
                // Pages backward. After each page, end is set 1 ms before the timestamp of the
                // last element collected so far. Paging stops on an empty page, when end already
                // equals that timestamp, or on cancellation.
                while (start <= end)
                {
                    Model.ChartData[] chunk = GetChartData(symbol.Symbol, start, end, period, false, monitoring, out hasError, out error);
                    if (!hasError)
                    {
                        if (chunk.Length <= 0)
                            break;
                        result = result.Union(chunk).ToArray();
                        DateTime last = epoch.Add(TimeSpan.FromMilliseconds(result.Last().MTS));
                        if (end == last)
                            break;
                        end = last.AddMilliseconds(-1d);
                    }
                    else
                    {
                        if (monitoring.GetIsRequestCancel())
                            break;
                        System.Diagnostics.Trace.TraceError(string.Format("Error GetChartData Pair: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", symbol.Symbol, parameters.Resolution, parameters.From.ToString(), parameters.To.ToString(), error));
                        // On failure it waits 500 ms and tries the same page again, until a call
                        // succeeds or the request is cancelled.
                        Thread.Sleep(500);
                    }
                    if (monitoring.GetIsRequestCancel())
                        break;
                }

                // hasError comes from the last call. If that call failed and the loop then stopped
                // on cancel, an empty array is returned even when earlier pages succeeded.
                if (!hasError && result.Length > 0)
                {
                    result = result.OrderBy(c => c.MTS).ToArray();
                    List<HBar> bars = new List<HBar>();
                    bool isLast = false;
                    bool isAdd = true;
                    for (int i = 0; i < result.Length; i++)
                    {
                        DateTime barTime = epoch.Add(TimeSpan.FromMilliseconds(result[i].MTS));
                        // Each candle time moves forward one period. For example, a one-minute
                        // candle at 09:59 becomes a bar stamped 10:00, and a daily candle at
                        // midnight is stamped the next midnight.
                        DateTime correctTime = GetCorrectMCTime(barTime.Ticks, period, false);
                        isAdd = true;
                        // Daily candles whose moved time falls after To are dropped, and the loop
                        // ends. Minute bars match no case in the switch, so they are kept.
                        if (correctTime > parameters.To)
                        {
                            switch (period)
                            {
                                case ChartDataPeriods.Minutes_5:
                                    correctTime = parameters.To;
                                    isLast = true;
                                    break;
                                case ChartDataPeriods.Days_1:
                                    isAdd = false;
                                    isLast = true;
                                    break;
                            }
                        }
                        if (isAdd)
                        {
                            // MTS is rewritten in place with the moved time, so GeHTBar builds the
                            // bar at that time.
                            result[i].MTS = (long)(correctTime - epoch).TotalMilliseconds;
                            bars.Add(GeHTBar(symbol, result[i], parameters.Resolution, isVerifyOnly));
                        }
                        if (isLast)
                            break;
                    }
                    return bars.ToArray();
                }
                return new HBar[0];
            }

            private HBar GeHTBar(Model.SymbolHelper symbol, Model.ChartData data, Resolution resolution, bool isVerifyOnly = false)
            {
                DateTime time = epoch.Add(TimeSpan.FromMilliseconds(data.MTS));
                // Volume is the absolute value, passed through the helper's multiplier check. With
                // isVerifyOnly set, that check does not warn.
                return new HBar(time, data.OPEN, data.HIGH, data.LOW, data.CLOSE, Convert.ToDouble(symbol.VerifyVolumeMultiplierWarning(resolution, Math.Abs((decimal)data.VOLUME), isVerifyOnly, false, true)));
            }

            /// <summary>
            /// Moves a time by one period, forward or back when isRevert is set. For example,
            /// Hours_3 turns 12:00 into 15:00 or 09:00. Month_1 uses AddMonths, which clamps the
            /// day, so January 31 plus one month gives the last day of February. Unknown periods
            /// return the time unchanged.
            /// </summary>
            private static DateTime GetCorrectMCTime(long ticks, ChartDataPeriods chd, bool isRevert = false)
            {
                DateTime time = new DateTime(ticks);
                switch (chd)
                {
                    case ChartDataPeriods.Month_1:
                        return time.AddMonths(isRevert ? -1 : 1);
                    case ChartDataPeriods.Minutes_1:
                        return time.AddMinutes(isRevert ? -1 : 1);
                    case ChartDataPeriods.Minutes_5:
                        return time.AddMinutes(isRevert ? -5 : 5);
                    case ChartDataPeriods.Minutes_15:
                        return time.AddMinutes(isRevert ? -15 : 15);
                    case ChartDataPeriods.Minutes_30:
                        return time.AddMinutes(isRevert ? -30 : 30);
                    case ChartDataPeriods.Hours_1:
                        return time.AddHours(isRevert ? -1 : 1);
                    case ChartDataPeriods.Hours_3:
                        return time.AddHours(isRevert ? -3 : 3);
                    case ChartDataPeriods.Hours_6:
                        return time.AddHours(isRevert ? -6 : 6);
                    case ChartDataPeriods.Hours_12:
                        return time.AddHours(isRevert ? -12 : 12);
                    case ChartDataPeriods.Days_1:
                        return time.AddDays(isRevert ? -1 : 1);
                    case ChartDataPeriods.Days_7:
                        return time.AddDays(isRevert ? -7 : 7);
                    case ChartDataPeriods.Days_14:
                        return time.AddDays(isRevert ? -14 : 14);
                    default:
                        return time;
                }
            }

            private Model.TradeHistory[] GetHTDataTicks(Model.SymbolHelper symbol, HDataRequest parameters)
            {
                bool hasError = false;
                string error = string.Empty;
                Model.TradeHistory[] result = new Model.TradeHistory[0];
                // The outer loop runs the whole backward pass again after a 3-second pause while
                // the last call failed. Trades already collected are kept and joined with each new
                // pass.
                do
                {
                    // The first page ends 1 ms before To, so a trade exactly at To is left out.
                    // For example, To 11:00:00 gives an end of 10:59:59.999.
                    DateTime end = parameters.To.AddMilliseconds(-1d);
                    int maxAttempts = 3;
                    int attempts = 0;
                    Model.SymbolHTRequestMonitoring monitoring = new Model.SymbolHTRequestMonitoring(symbol, parameters.RequestID);
                    // Allows three consecutive failures per pass. A success resets the count, so
                    // only an unbroken run of errors ends the pass.
                    while (parameters.From <= end && attempts < maxAttempts)
                    {
                        Model.TradeHistory[] chunk = GetTradeHistory(symbol.Symbol, parameters.From, end, monitoring, out hasError, out error);
                        if (!hasError)
                        {
                            attempts = 0;
                            if (chunk.Length <= 0)
                                break;
                            result = result.Union(chunk).ToArray();
                            DateTime last = epoch.Add(TimeSpan.FromMilliseconds(result.Last().MTS));
                            if (end == last)
                                break;
                            end = last.AddMilliseconds(-1d);
                        }
                        else
                        {
                            if (monitoring.GetIsRequestCancel())
                                break;
                            System.Diagnostics.Trace.TraceError(string.Format("Error GetTradeHistory Pair: {0}, Start: {1}, End: {2}, Message: {3}", symbol.Symbol, parameters.From.ToString(), end.ToString(), error));
                            attempts++;
                        }
                        if (monitoring.GetIsRequestCancel())
                            break;
                    }
                    if (monitoring.GetIsRequestCancel())
                        break;
                    if (hasError)
                        Thread.Sleep(3000);
                }
                while (hasError);
                return result;
            }

            /// <summary>
            /// Returns false with the last load error when the symbol list is empty. Otherwise it
            /// builds settings from the cached values and lists the symbols sorted by name.
            /// </summary>
            public bool ShowProperties(out SettingsDataFeed settings, out string error)
            {
                if (!Symbols.Any())
                {
                    settings = null;
                    error = lastSymbolsError;
                    return false;
                }
                error = string.Empty;
                Model.SymbolHelper[] symbols = Symbols.OrderBy(s => s.Symbol).ToArray();
                settings = new SettingsDataFeed(m_htTicksBarOfMinute, symbols.Select(s => new SettingsSymbol(s.Symbol, s.m_VolumeFactor)).ToArray(), m_isResetRTOnPassive, m_ResetRTOnPassiveSeconds, m_isShowMessageWarning);
                return true;
            }

            public void SetProperties(SettingsDataFeed settings)
            {
                // Does nothing when settings are null, list no symbols, or the symbol list is not
                // loaded. Each property set below writes to the registry.
                if (settings != null && settings.Symbols.Any() && Symbols.Any())
                {
                    m_isResetRTOnPassive = settings.ResetRTOnPassive;
                    m_ResetRTOnPassiveSeconds = settings.ResetRTOnPassiveSeconds;
                    m_htTicksBarOfMinute = settings.HTTicksBarOfMinute;
                    m_isShowMessageWarning = settings.IsShowMessageWarning;
                    foreach (SettingsSymbol item in settings.Symbols)
                    {
                        // Symbols in the settings that are not loaded are skipped without error.
                        Model.SymbolHelper symbol = Symbols.SingleOrDefault(s => s.Symbol == item.Symbol);
                        if (symbol != null)
                            symbol.m_VolumeFactor = item.VolumeFactor;
                    }
                }
            }

            /// <summary>
            /// Runs the command at once on the calling thread through the same path that history
            /// delivery and trade corrections use.
            /// </summary>
            public void SyncAction(Action command)
            {
                OnSyncCheckInvocation(command);
            }

            private Model.SymbolHelper[] Symbols
            {
                get
                {
                    // Double-checked load. An empty list counts as not loaded, so after a failed
                    // request each read of Symbols tries the REST call again, each time waiting on
                    // StatusHelper.
                    if (_symbols == null || !_symbols.Any())
                    {
                        lock (syncSymbol)
                        {
                            if (_symbols == null || !_symbols.Any())
                            {
                                bool hasError = false;
                                string error;
                                string[] names = GetSymbols(null, out hasError, out error);
                                if (!hasError)
                                {
                                    _symbols = new Model.SymbolHelper[names.Length];
                                    int index = 0;
                                    foreach (string name in names)
                                        _symbols[index++] = new Model.SymbolHelper(name.ToUpperInvariant(), m_isShowMessageWarning);
                                }
                                else
                                {
                                    lastSymbolsError = error;
                                    _symbols = new Model.SymbolHelper[0];
                                }
                            }
                        }
                    }
                    return _symbols;
                }
            }

            public bool IsStreamConnected
            {
                // True only while a socket exists and its ReadyState is Open. The timer and the
                // subscribe methods all rely on this check.
                get { return wbs != null && wbs.ReadyState == WebSocketSharp.WebSocketState.Open; }
            }

            public bool isSslTsl2Provide
            {
                // Windows versions above major version 5 get TLS 1.2 set both here and on the
                // WebSocket.
                get { return Environment.OSVersion.Version.Major > 5; }
            }

            private string GetData(string url, RequestType requestType, Interfaces.IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                bool isCallRequest = false;
                // Polls StatusHelper once a second until it allows this kind of request. A
                // cancellation seen between polls ends the wait, and the method returns an error
                // with an empty string.
                while (!isCallRequest)
                {
                    if (rMon != null && rMon.GetIsRequestCancel())
                        break;
                    lock (syncObj)
                    {
                        isCallRequest = Model.StatusHelper.Instance.IsCallRequest(requestType);
                    }
                    if (!isCallRequest)
                        Thread.Sleep(1000);
                }
                if (!isCallRequest)
                {
                    hasError = true;
                    error = "An existing Request was forcibly canceled";
                    return string.Empty;
                }

                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                string result = string.Empty;
                error = string.Empty;
                try
                {
                    System.Net.WebResponse response = request.GetResponse();
                    System.IO.Stream stream = response.GetResponseStream();
                    System.IO.StreamReader reader = new System.IO.StreamReader(stream);
                    result = reader.ReadToEnd();
                    response.Close();
                    // Drops any text before the first '[', for example "xx[1,2]" becomes "[1,2]".
                    // An empty body makes result[0] throw, and the general catch turns that into
                    // an error.
                    if (result[0] != '[' && result.IndexOf('[') > -1)
                        result = result.Substring(result.IndexOf('['));
                }
                catch (System.Net.WebException ex)
                {
                    System.Net.HttpWebResponse response = ex.Response as System.Net.HttpWebResponse;
                    error = ex.Message;
                    System.Diagnostics.Trace.TraceError(string.Format("Error GetData. Message: {0}", ex.Message));
                    // On HTTP 429 (Too Many Requests), StatusHelper is told about the limit and
                    // returns the request count, which is added to the error text.
                    if (response != null && (int)response.StatusCode == 429)
                    {
                        int requestCount = 0;
                        Model.StatusHelper.Instance.CallLimitError(requestType, out requestCount);
                        error = error + string.Format(" Request # {0} per minute. Waiting for 1 minutes.", requestCount);
                    }
                    Model.StatusHelper.Instance.SetStatusConnect(false, ex.Message);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(string.Format("Error GetData. Message: {0}", ex.Message));
                    error = ex.Message;
                    Model.StatusHelper.Instance.SetStatusConnect(false, ex.Message);
                }
                // Errors are judged by the error text alone. The final status update records
                // success or the last error message.
                hasError = !string.IsNullOrWhiteSpace(error);
                Model.StatusHelper.Instance.SetStatusConnect(!hasError, error);
                return result;
            }

            public string[] GetSymbols(Interfaces.IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                string url = _urlApiV1 + "symbols";
                string json = GetData(url, RequestType.V1_Symbols, rMon, out hasError, out error);
                try
                {
                    // Returns null both on a failed request and on a failed parse. A parse failure
                    // puts the raw response into the error text.
                    return !hasError ? JsonConvert.DeserializeObject<string[]>(json, Converter.Settings) : null;
                }
                catch (Exception ex)
                {
                    hasError = true;
                    error = string.Format("Data:\r\n{0}\r\nError:{1}", json, ex.Message);
                    System.Diagnostics.Trace.TraceError(string.Format("GetSymbols. Error: {0}", error));
                    return null;
                }
            }

            public void GetSymbolsAsync(Interfaces.IRequestsMonitoring rMon, ResponceResult<string[]> OnResult, object tag = null)
            {
                // Each call starts its own thread. OnResult runs on that thread, not on the
                // caller's.
                new Thread(() =>
                {
                    bool hasError = false;
                    string error = string.Empty;
                    string[] result = GetSymbols(rMon, out hasError, out error);
                    if (OnResult != null)
                        OnResult(result, hasError, error, tag);
                }).Start();
            }

            public Model.SymbolDetails[] GetSymbolsDetails(Interfaces.IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                string url = _urlApiV1 + "symbols_details";
                string json = GetData(url, RequestType.V1_SymbolsDetails, rMon, out hasError, out error);
                try
                {
                    return !hasError ? JsonConvert.DeserializeObject<Model.SymbolDetails[]>(json, Converter.Settings) : null;
                }
                catch (Exception ex)
                {
                    hasError = true;
                    error = string.Format("Data:\r\n{0}\r\nError:{1}", json, ex.Message);
                    System.Diagnostics.Trace.TraceError(string.Format("GetSymbols. Error: {0}", error));
                    return null;
                }
            }

            public void GetSymbolsDetailsAsync(Interfaces.IRequestsMonitoring rMon, ResponceResult<Model.SymbolDetails[]> OnResult, object tag = null)
            {
                new Thread(() =>
                {
                    bool hasError = false;
                    string error = string.Empty;
                    Model.SymbolDetails[] result = GetSymbolsDetails(rMon, out hasError, out error);
                    if (OnResult != null)
                        OnResult(result, hasError, error, tag);
                }).Start();
            }

            /// <summary>
            /// Turns a period into its time-frame text for the candles path. Any unmapped value
            /// falls back to "1m".
            /// </summary>
            private static string GetRequestFormatChartDataPeriods(ChartDataPeriods typePeriod)
            {
                switch (typePeriod)
                {
                    case ChartDataPeriods.Month_1:
                        return "1M";
                    case ChartDataPeriods.Minutes_1:
                        return "1m";
                    case ChartDataPeriods.Minutes_5:
                        return "5m";
                    case ChartDataPeriods.Minutes_15:
                        return "15m";
                    case ChartDataPeriods.Minutes_30:
                        return "30m";
                    case ChartDataPeriods.Hours_1:
                        return "1h";
                    case ChartDataPeriods.Hours_3:
                        return "3h";
                    case ChartDataPeriods.Hours_6:
                        return "6h";
                    case ChartDataPeriods.Hours_12:
                        return "12h";
                    case ChartDataPeriods.Days_1:
                        return "1D";
                    case ChartDataPeriods.Days_7:
                        return "7D";
                    case ChartDataPeriods.Days_14:
                        return "14D";
                    default:
                        return "1m";
                }
            }

            public Model.ChartData[] GetChartData(string symbol, DateTime startTime, DateTime endTime, ChartDataPeriods typePeriod, bool isLast, Interfaces.IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                // Times become milliseconds since the epoch, and anything before the epoch is
                // clamped to 0. For example, epoch plus 90 seconds gives 90000.
                long start = (long)(startTime - epoch).TotalMilliseconds;
                if (start < 0L)
                    start = 0L;
                long end = (long)(endTime - epoch).TotalMilliseconds;
                if (end < 0L)
                    end = 0L;

                // With isLast the "last" endpoint returns a single candle and start and end are
                // not sent. Otherwise "hist" is queried for at most 1000 candles between start and
                // end.
                string url = _urlApiV2 + string.Format("candles/trade:{0}:t{1}/{2}", GetRequestFormatChartDataPeriods(typePeriod), symbol, isLast ? "last" : "hist");
                if (!isLast)
                    url += string.Format("?limit=1000&start={0}&end={1}", start, end);

                string json = GetData(url, RequestType.V2_Candles, rMon, out hasError, out error);
                try
                {
                    // A failed or cancelled request leaves json empty, so the method returns an
                    // empty array while hasError stays true. A parse failure returns null instead.
                    if (string.IsNullOrWhiteSpace(json))
                        return new Model.ChartData[0];

                    Model.ChartData[] result = new Model.ChartData[1];
                    if (isLast)
                    {
                        double[] candle = !hasError ? JsonConvert.DeserializeObject<double[]>(json, Converter.Settings) : null;
                        // Columns are read as time, open, close, high, low, volume, in that order,
                        // not open, high, low, close.
                        result[0] = new Model.ChartData() { MTS = (long)candle[0], OPEN = candle[1], CLOSE = candle[2], HIGH = candle[3], LOW = candle[4], VOLUME = candle[5] };
                    }
                    else
                    {
                        double[][] candles = !hasError ? JsonConvert.DeserializeObject<double[][]>(json, Converter.Settings) : null;
                        result = new Model.ChartData[candles.Length];
                        for (int i = 0; i < result.Length; i++)
                            result[i] = new Model.ChartData() { MTS = (long)candles[i][0], OPEN = candles[i][1], CLOSE = candles[i][2], HIGH = candles[i][3], LOW = candles[i][4], VOLUME = candles[i][5] };
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    hasError = true;
                    error = string.Format("Data:\r\n{0}\r\nError:{1}", json, ex.Message);
                    System.Diagnostics.Trace.TraceError(string.Format("GetChartData. Error: {0}", error));
                    return null;
                }
            }

            public void GetChartDataAsync(ResponcePairResult<Model.ChartData[]> OnResult, string symbol, DateTime startTime, DateTime endTime, ChartDataPeriods typePeriod, bool isLast, Interfaces.IRequestsMonitoring rMon, object tag = null)
            {
                new Thread(() =>
                {
                    bool hasError = false;
                    string error = string.Empty;
                    Model.ChartData[] result = GetChartData(symbol, startTime, endTime, typePeriod, isLast, rMon, out hasError, out error);
                    if (OnResult != null)
                        OnResult(symbol, result, hasError, error, tag);
                }).Start();
            }

            public Model.TradeHistory[] GetTradeHistory(string symbol, DateTime startTime, DateTime endTime, Interfaces.IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                long start = (long)(startTime - epoch).TotalMilliseconds;
                if (start < 0L)
                    start = 0L;
                long end = (long)(endTime - epoch).TotalMilliseconds;
                if (end < 0L)
                    end = 0L;

                // At most 1000 trades per call between the clamped millisecond bounds.
                // GetHTDataTicks pages backward when there are more.
                string url = _urlApiV2 + string.Format("trades/t{0}/hist?limit=1000&start={1}&end={2}", symbol, start, end);
                string json = GetData(url, RequestType.V2_Trades, rMon, out hasError, out error);
                try
                {
                    if (string.IsNullOrWhiteSpace(json))
                        return new Model.TradeHistory[0];

                    double[][] trades = !hasError ? JsonConvert.DeserializeObject<double[][]>(json, Converter.Settings) : null;
                    Model.TradeHistory[] result = new Model.TradeHistory[trades.Length];
                    for (int i = 0; i < result.Length; i++)
                        result[i] = new Model.TradeHistory() { ID = (long)trades[i][0], MTS = (long)trades[i][1], AMOUNT = trades[i][2], PRICE = trades[i][3] };
                    return result;
                }
                catch (Exception ex)
                {
                    hasError = true;
                    error = string.Format("Data:\r\n{0}\r\nError:{1}", json, ex.Message);
                    System.Diagnostics.Trace.TraceError(string.Format("GetTradeHistory. Error: {0}", error));
                    return null;
                }
            }

            public void GetTradeHistoryAsync(ResponcePairResult<Model.TradeHistory[]> OnResult, string symbol, DateTime startTime, DateTime endTime, Interfaces.IRequestsMonitoring rMon, object tag = null)
            {
                new Thread(() =>
                {
                    bool hasError = false;
                    string error = string.Empty;
                    Model.TradeHistory[] result = GetTradeHistory(symbol, startTime, endTime, rMon, out hasError, out error);
                    if (OnResult != null)
                        OnResult(symbol, result, hasError, error, tag);
                }).Start();
            }

            private bool ConnectToStream()
            {
                try
                {
                    if (!IsStreamConnected)
                    {
                        // The old socket's handlers are removed first, so late events from it
                        // cannot set errors or close the new one.
                        if (wbs != null)
                        {
                            wbs.OnError -= wbs_OnError;
                            wbs.OnMessage -= wbs_OnMessage;
                            wbs.OnClose -= wbs_OnClose;
                        }
                        wbs = new WebSocketSharp.WebSocket(_urlApiStreamV2);
                        System.Net.WebProxy proxy = System.Net.WebProxy.GetDefaultProxy();
                        Uri apiUri = new Uri(_urlApiV2);
                        // The system default proxy is used only when it sends the API address
                        // somewhere other than itself.
                        Uri proxyUri = proxy.GetProxy(apiUri);
                        if (proxyUri != apiUri)
                            wbs.SetProxy(proxyUri.ToString(), "", "");
                        try
                        {
                            if (isSslTsl2Provide)
                            {
                                wbs.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError(string.Format("Connect WebSocket. Error: {0}", ex.Message));
                        }
                        wbs.OnError += wbs_OnError;
                        wbs.OnMessage += wbs_OnMessage;
                        wbs.OnClose += wbs_OnClose;
                        // Runs on the timer thread. Success shows up as IsStreamConnected on the
                        // next tick, and a failure is only logged and returns false.
                        wbs.Connect();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(string.Format("Connect WebSocket. Error: {0}", ex.Message));
                    return false;
                }
            }

            public bool SubscribeSymbol(string symbol)
            {
                if (IsStreamConnected)
                {
                    try
                    {
                        // Sends a trades subscription and, 500 ms later, a book subscription, each
                        // with the "t" prefix. The reply from the server records the channel ids,
                        // through OnSubscribed.
                        string message = "{\"event\":\"subscribe\",\"channel\":\"trades\",\"symbol\":\"t" + symbol + "\"}";
                        wbs.Send(message);
                        Thread.Sleep(500);
                        message = "{\"event\":\"subscribe\",\"channel\":\"book\",\"symbol\":\"t" + symbol + "\"}";
                        wbs.Send(message);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        lastConnectionError = string.Format("Subscribe Symbol ({1}) WebSocket. Error: {0}", ex.Message, symbol);
                        System.Diagnostics.Trace.TraceError(lastConnectionError);
                        // A failed send records the error and closes the socket. The timer then
                        // reconnects and subscribes all symbols again.
                        Close();
                    }
                }
                return false;
            }

            public void UnSubscribeSymbol(string symbol)
            {
                if (IsStreamConnected)
                {
                    try
                    {
                        Model.SymbolHelper helper = Symbols.Single(p => p.Symbol == symbol);
                        // One unsubscribe is sent per channel id recorded for the symbol, and each
                        // id is forgotten locally at once. With no ids, nothing is sent.
                        string[] chanIds = helper.GetStreamInfo();
                        if (chanIds.Any())
                        {
                            foreach (string chanId in chanIds)
                            {
                                string message = "{\"event\":\"unsubscribe\",\"chanId\":" + chanId + "}";
                                wbs.Send(message);
                                helper.RemoveStreamInfo(chanId);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        lastConnectionError = string.Format("UnSubscribe Symbol ({1}) WebSocket. Error: {0}", ex.Message, symbol);
                        System.Diagnostics.Trace.TraceError(lastConnectionError);
                        Close();
                    }
                }
            }

            private void Close()
            {
                // Closes only an open socket. Every forced close in the core goes through here and
                // relies on the timer to reconnect.
                if (wbs != null && wbs.ReadyState == WebSocketSharp.WebSocketState.Open)
                    wbs.Close();
            }

            private void OnSubscribed(object data, out bool hasError)
            {
                hasError = false;
                string symbol = "";
                JContainer container = data as JContainer;
                IDictionary<string, JToken> fields = container as IDictionary<string, JToken>;
                // A "pair" field is used as given. A "symbol" field loses its first character, the
                // "t" prefix added on subscribe. For example, "tBTCUSD" gives "BTCUSD".
                if (fields.Keys.Contains("pair"))
                    symbol = container["pair"].ToString();
                else if (fields.Keys.Contains("symbol"))
                    symbol = container["symbol"].ToString().Substring(1);
                else
                    hasError = true;

                if (!hasError)
                {
                    Model.SymbolHelper helper = Symbols.SingleOrDefault(s => s.Symbol == symbol);
                    if (helper != null && fields.Keys.Contains("channel") && fields.Keys.Contains("chanId"))
                    {
                        ChanelStreamType streamType = ChanelStreamType.None;
                        // The channel name must match a ChanelStreamType member, for example
                        // "trades" or "book". An unknown name, an unknown symbol or a missing
                        // field marks the message as unknown.
                        if (Enum.TryParse<ChanelStreamType>(container["channel"].ToString(), out streamType))
                        {
                            helper.AddStreamInfo(streamType, container["chanId"].ToString());
                            return;
                        }
                    }
                    hasError = true;
                }
            }

            private void OnUnSubscribed(object data, out bool hasError)
            {
                // Always reports success. Channel ids were already removed when the unsubscribe
                // was sent.
                hasError = false;
            }

            private void OnInfoServer(object data, out bool isReconectError)
            {
                isReconectError = false;
                JContainer container = data as JContainer;
                // Only an "info" event with the reconnect code asks the caller to close the
                // socket. Other info events are just logged.
                if ((container as IDictionary<string, JToken>).Keys.Contains("code") && container["code"].ToString() == MSG_CODE_RECONECT)
                    isReconectError = true;
            }

            private void OnTicker(string symbol, dynamic data)
            {
                Model.SymbolHelper helper = Symbols.SingleOrDefault(s => s.Symbol == symbol);
                if (helper != null)
                {
                    Model.Ticker ticker = new Model.Ticker();
                    // The update array at index 1 is read as ten fields: bid, bid size, ask, ask
                    // size, daily change, daily change percent, last price, volume, high, low.
                    ticker.BID = (double)data[1][0];
                    ticker.BID_SIZE = (double)data[1][1];
                    ticker.ASK = (double)data[1][2];
                    ticker.ASK_SIZE = (double)data[1][3];
                    ticker.DAILY_CHANGE = (double)data[1][4];
                    ticker.DAILY_CHANGE_PERC = (double)data[1][5];
                    ticker.LAST_PRICE = (double)data[1][6];
                    ticker.VOLUME = (double)data[1][7];
                    ticker.HIGH = (double)data[1][8];
                    ticker.LOW = (double)data[1][9];
                    helper.UpdateTick(ticker);
                }
            }

            private void OnTrade(string symbol, dynamic data)
            {
                // Only messages whose second element is the plain value "tu" are handled. Snapshot
                // arrays and other markers pass through unchanged.
                if (data[1] as JContainer == null && data[1] == "tu")
                {
                    Model.SymbolHelper iSymbol = Symbols.SingleOrDefault(s => s.Symbol == symbol);
                    if (iSymbol != null)
                    {
                        Model.Trade trade = new Model.Trade();
                        trade.Id = (long)data[2][0];
                        trade.TimeMilliseconds = (long)data[2][1];
                        // Trade fields come from index 2 as id, time, amount, price. Size takes
                        // the absolute amount, so trade direction is not kept.
                        trade.Size = Math.Abs((double)data[2][2]);
                        trade.Price = (double)data[2][3];
                        iSymbol.UpdateTrade(trade);

                        DateTime time = DateTime.MinValue;
                        // The helper decides whether the previous-day or current-day volume
                        // correction is due. Each one runs on its own thread so the socket thread
                        // is not blocked by REST calls.
                        if (iSymbol.IsCallUpdateTradePrevCorrect(true, out time))
                        {
                            DateTime _time = time;
                            new Thread(() => UpdateTradePrevCorrect(iSymbol, _time)).Start();
                        }
                        if (iSymbol.IsCallUpdateTradeCorrect(true, out time))
                        {
                            DateTime _time = time;
                            new Thread(() => UpdateTradeCorrect(iSymbol, _time)).Start();
                        }
                    }
                }
            }

            private void UpdateTradePrevCorrect(Model.SymbolHelper symbol, DateTime timeCorrect)
            {
                bool hasError = false;
                string error = string.Empty;
                Model.SymbolRTRequestMonitoring monitoring = new Model.SymbolRTRequestMonitoring(symbol);
                // Asks for the previous day's daily candle. For example, a trade at 14:30 on day D
                // queries D-1 00:00 to D-1 23:59:59. Only a result of exactly one candle is
                // applied.
                Model.ChartData[] data = GetChartData(symbol.Symbol, timeCorrect.Date.AddDays(-1d), timeCorrect.Date.AddSeconds(-1d), ChartDataPeriods.Days_1, false, monitoring, out hasError, out error);
                if (!hasError && data.Length == 1)
                {
                    OnSyncCheckInvocation(() => symbol.UpdateTradePrevCorrect(true, data[0], timeCorrect));
                    return;
                }
                if (hasError)
                {
                    if (!monitoring.GetIsRequestCancel())
                        System.Diagnostics.Trace.TraceError(string.Format("Error Update Trade GetChartData (Prev Day) Symbol: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", symbol, Resolution.Day, timeCorrect.Date.AddDays(-1d).ToString(), timeCorrect.Date.AddMilliseconds(-1d).ToString(), error));
                    // After a failure the helper's pending correction is cleared through the sync
                    // path. A successful call that returns other than one candle does neither.
                    OnSyncCheckInvocation(() => symbol.ClearSyncCallUpdateTradePrevCorrect());
                }
            }

            private void UpdateTradeCorrect(Model.SymbolHelper symbol, DateTime timeCorrect)
            {
                bool hasError = false;
                string error = string.Empty;
                Model.SymbolRTRequestMonitoring monitoring = new Model.SymbolRTRequestMonitoring(symbol);
                // Uses the "last" endpoint, so timeCorrect.Date and timeCorrect are not sent. The
                // day's latest daily candle is returned.
                Model.ChartData[] data = GetChartData(symbol.Symbol, timeCorrect.Date, timeCorrect, ChartDataPeriods.Days_1, true, monitoring, out hasError, out error);
                if (!hasError && data.Length == 1)
                {
                    OnSyncCheckInvocation(() => symbol.UpdateTradeCorrect(true, data[0]));
                    return;
                }
                if (hasError)
                {
                    if (!monitoring.GetIsRequestCancel())
                        System.Diagnostics.Trace.TraceError(string.Format("Error Update Trade GetChartData (Total Volume) Pair: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", symbol, Resolution.Day, timeCorrect.Date.ToString(), timeCorrect.ToString(), error));
                    OnSyncCheckInvocation(() => symbol.ClearSyncCallUpdateTradeCorrect());
                }
            }

            private void OnBook(string symbol, dynamic data)
            {
                JContainer book = data[1] as JContainer;
                if (book != null && book.Type == JTokenType.Array)
                {
                    Model.SymbolHelper helper = Symbols.SingleOrDefault(s => s.Symbol == symbol);
                    if (helper != null)
                    {
                        Model.OrderBookItem[] items = null;
                        // If the first element is itself an array, the payload is a list of
                        // entries. Otherwise it is one entry.
                        if (book[0] is JContainer)
                        {
                            items = new Model.OrderBookItem[book.Count];
                            for (int i = 0; i < items.Length; i++)
                                items[i] = parseStreamOrderBook(book[i] as JContainer);
                        }
                        else
                        {
                            items = new Model.OrderBookItem[] { parseStreamOrderBook(book) };
                        }
                        helper.UpdateOrderBook(items);
                    }
                }
            }

            private Model.OrderBookItem parseStreamOrderBook(JContainer dataObject)
            {
                if (dataObject == null || dataObject.Type != JTokenType.Array)
                    return null;

                return new Model.OrderBookItem()
                {
                    Price = (double)dataObject[0],
                    Type = (double)dataObject[2] > 0d ? OperationType.Buy : OperationType.Sell,
                    Amount = (int)dataObject[1] > 0 ? Math.Abs((double)dataObject[2]) : 0d,
                    TimeTick = DateTime.UtcNow
                };
            }

            private void wbs_OnClose(object sender, WebSocketSharp.CloseEventArgs e)
            {
                // Every close except code 1005 records its reason. This handler does not
                // reconnect: the timer finds the socket closed and reconnects.
                if (e.Code != 1005)
                {
                    lastConnectionError = string.Format("WebSocket Closed message: {0}", e.Reason);
                    System.Diagnostics.Trace.TraceError(lastConnectionError);
                }
            }

            private void wbs_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
            {
                // The error text is kept so the next Reconnecting notice can include it.
                lastConnectionError = string.Format("WebSocket Error message: {0}", e.Message);
                System.Diagnostics.Trace.TraceError(lastConnectionError);
                Close();
            }

            private void wbs_OnMessage(object sender, WebSocketSharp.MessageEventArgs e)
            {
                // Refreshed before parsing, so heartbeats and even malformed messages keep the
                // silence timeout from firing.
                ActualTimeStream = DateTime.Now;
                try
                {
                    bool isClose = false;
                    bool isUnknownFormat = false;
                    dynamic message = JsonConvert.DeserializeObject(e.Data);
                    JContainer container = message as JContainer;
                    if (container.Type == JTokenType.Object)
                    {
                        if ((container as IDictionary<string, JToken>).Keys.Contains("event"))
                        {
                            switch (container["event"].ToString())
                            {
                                case "subscribed":
                                    OnSubscribed(message, out isUnknownFormat);
                                    break;
                                case "unsubscribed":
                                    OnUnSubscribed(message, out isUnknownFormat);
                                    break;
                                case "pong":
                                    System.Diagnostics.Trace.TraceInformation(string.Format("Ping/Pong: {0}", e.Data));
                                    break;
                                case "info":
                                    System.Diagnostics.Trace.TraceInformation(string.Format("Info Messages Server: {0}", e.Data));
                                    OnInfoServer(message, out isClose);
                                    break;
                                default:
                                    isUnknownFormat = true;
                                    break;
                            }
                        }
                        else
                        {
                            // An object without an "event" field is unknown and also closes the
                            // socket. An event with an unknown name is only logged.
                            isClose = isUnknownFormat = true;
                        }
                    }
                    else if (container.Type == JTokenType.Array)
                    {
                        // Data frames start with the channel id. It is matched against the ids
                        // each symbol recorded from its subscribe replies.
                        string chanId = container[0].ToString();
                        if (message[1] as JContainer == null && message[1] == HEARTBEAT_CODE)
                            return;

                        ChanelStreamType streamType = ChanelStreamType.None;
                        foreach (Model.SymbolHelper helper in Symbols)
                        {
                            if (helper.GetStreamTypeByChanelId(chanId, out streamType))
                            {
                                switch (streamType)
                                {
                                    case ChanelStreamType.ticker:
                                        OnTicker(helper.Symbol, message);
                                        break;
                                    case ChanelStreamType.trades:
                                        OnTrade(helper.Symbol, message);
                                        break;
                                    case ChanelStreamType.book:
                                        OnBook(helper.Symbol, message);
                                        break;
                                }
                                // The loop ends at the first owner of the channel. Frames for a
                                // channel no symbol owns are dropped without logging.
                                break;
                            }
                        }
                    }
                    else
                    {
                        isClose = isUnknownFormat = true;
                    }

                    if (isUnknownFormat)
                    {
                        lastConnectionError = string.Format("Unknown incoming message format: {0}.", e.Data);
                        System.Diagnostics.Trace.TraceError(lastConnectionError);
                    }
                    // The socket is closed for reconnect codes and unknown shapes. The timer does
                    // the reconnect.
                    if (isClose)
                        Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(string.Format("OnMessage WebSocket. Error: {0}", ex.Message));
                    lastConnectionError = string.Format("Error parsing income data: {0}. Error message: {1}", e.Data, ex.Message);
                    // Any parse or dispatch exception closes the socket, so the connection is
                    // rebuilt and subscribed again.
                    Close();
                }
            }
        }
    }
}
