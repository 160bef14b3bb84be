/*
 * Keeps one shared market-data core alive for as long as any caller holds a reference, and drives
 * it against the Poloniex public REST API and its WebSocket stream. Callers call AddRef before
 * using Impl and Release afterwards: the first AddRef constructs the core and the last Release
 * disposes it. Inside the core a one-second timer runs the connection state machine. While any
 * symbol holds a stream reference it opens or reopens the socket, and it sends subscribe or
 * unsubscribe commands whenever the subscribe methods have flagged a change. Socket messages are
 * parsed and routed by numeric pair id to per-symbol helpers. History requests run on their own
 * threads and hand packed results back through the synchronous-invocation event. Settings are
 * loaded lazily from the registry and written back whenever they are set.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Security.Authentication;

using Timer = System.Timers.Timer;

using IxteTo;
using IxteTo.DataFeeds;
using PoloniexServer.Interfaces;
using PoloniexServer.Model;
using PoloniexServerProxy;

using WebSocketSharp;

using Newtonsoft.Json;

namespace PoloniexServer
{
    /// <summary>
    /// Holds the single process-wide instance and counts its users, so the heavy core object exists
    /// only between the first AddRef and the matching last Release.
    /// </summary>
    sealed class PoloniexServerCoreImplSingleton
    {
        /// <summary>
        /// The static initializer creates only this lightweight holder; the core itself is not
        /// built until the first AddRef.
        /// </summary>
        static readonly PoloniexServerCoreImplSingleton s_this = new PoloniexServerCoreImplSingleton();
        public static PoloniexServerCoreImplSingleton Instance { get { return s_this; } }

        /// <summary>
        /// Null before the first AddRef and again after the last Release, so a caller reading Impl
        /// outside that window gets null.
        /// </summary>
        PoloniexServerCoreImpl m_impl;
        public PoloniexServerCoreImpl Impl { get { return m_impl; } }

        /// <summary>
        /// Number of outstanding AddRef calls; every change to it happens inside lock(this), which
        /// also serializes Create and Terminate.
        /// </summary>
        volatile int m_counter;
        public void AddRef()
        {
            lock (this)
            {
                // Post-increment compares the old value, so only the 0 to 1 transition builds the
                // core; for example the first call sees 0 and creates, the second sees 1 and only
                // counts.
                if (0 == m_counter++)
                {
                    Create();
                }
            }
        }
        void Create()
        {
            try
            {
                m_impl = new PoloniexServerCoreImpl();
            }
            catch (Exception e)
            {
                // Reports the construction failure through the trace assert listeners, then
                // rethrows with the original stack so the caller of AddRef sees the exception.
                Trace.Assert(false, e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns true only when this call released the last reference and the core was disposed;
        /// earlier calls return false.
        /// </summary>
        public bool Release()
        {
            lock (this)
            {
                // More Release calls than AddRef calls throw here instead of letting the count go
                // negative.
                if (0 >= m_counter)
                {
                    throw new InvalidOperationException("excess Release method call");
                }

                // Pre-decrement tests the new value: after two AddRef calls the first Release
                // leaves 1 and returns false, the second reaches 0, terminates and returns true.
                if (0 == --m_counter)
                {
                    Terminate();
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Runs under the lock taken in Release; disposing first and then clearing means later Impl
        /// reads see null rather than a disposed object.
        /// </summary>
        void Terminate()
        {
            if (!ReferenceEquals(null, m_impl))
            {
                m_impl.Dispose();
            }
            m_impl = null;
        }

        /// <summary>
        /// One object implements every facade interface itself, so the Connection, Settings and
        /// MarketData properties all hand back this same instance.
        /// </summary>
        internal sealed class PoloniexServerCoreImpl : IxteTo.Utils.MarshalByRefObjectInfiniteLifeTime, IPoloniexServer, IConnector, IMarketData, ISettings, IDisposable
        {
            /// <summary>
            /// Static locks shared by all core instances: this one guards the timer reentrancy flag
            /// and the pending-subscription flag.
            /// </summary>
            private static object syncConnection = new object();
            /// <summary>
            /// Serializes the request-permission check in GetData so only one thread at a time asks
            /// StatusHelper whether a REST call may proceed.
            /// </summary>
            private static object syncObj = new object();
            /// <summary>
            /// Guards the lazy load of the symbol list in the Symbols property.
            /// </summary>
            private static object syncSymbol = new object();
            /// <summary>
            /// Unix epoch in UTC; REST parameters and bar timestamps are seconds counted from this
            /// point.
            /// </summary>
            public static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            /// <summary>
            /// Both endpoints can be overridden through environment variables, read once when the
            /// type is initialized, so changing them needs a restart.
            /// </summary>
            private static readonly string _urlApiStream = Environment.GetEnvironmentVariable("POLONIEX_WS_URL") ?? "wss://api2.poloniex.com";
            private static readonly string _urlApi = Environment.GetEnvironmentVariable("POLONIEX_API_URL") ?? "https://poloniex.com/";
            /// <summary>
            /// A one-element stream message equal to this code counts as a keep-alive; any other
            /// one-element message closes the socket.
            /// </summary>
            private const string HEARTBEAT_CODE = "1010";

            /// <summary>
            /// The constructor attaches a handler that just runs the action, so raising this event
            /// executes the action synchronously on the raising thread, such as a history worker
            /// thread.
            /// </summary>
            private event SyncCheckInvocation OnSyncCheckInvocation;

            /// <summary>
            /// Fires every 1000 ms and drives OnTimedEvent, which owns all connect, reconnect and
            /// subscription decisions.
            /// </summary>
            private Timer m_ConnectionTimer;

            private bool? _m_htMinuteBarOfTicks;
            /// <summary>
            /// Registry-backed flag loaded on first read; when true, minute-resolution history
            /// requests return an empty bar set instead of querying chart data.
            /// </summary>
            public bool m_htMinuteBarOfTicks
            {
                get
                {
                    // Registry default is "False"; an unparsable stored value also yields false,
                    // because bool.TryParse sets its out argument to false on failure.
                    if (!_m_htMinuteBarOfTicks.HasValue)
                    {
                        string val = "False";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "HTMinuteBarOfTicks", ref val, val, false);
                        bool _val = false;
                        bool.TryParse(val, out _val);
                        _m_htMinuteBarOfTicks = _val;
                    }
                    return _m_htMinuteBarOfTicks.Value;
                }
                set
                {
                    _m_htMinuteBarOfTicks = value;
                    // The setter always writes to the registry, even when the value is unchanged.
                    BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "HTMinuteBarOfTicks", _m_htMinuteBarOfTicks.Value.ToString(), false);
                }
            }

            private int? _m_ResetRTOnPassiveSeconds;
            /// <summary>
            /// Seconds of stream silence tolerated before the timer closes the socket; the registry
            /// default is "20", and an unparsable value yields 0 because int.TryParse overwrites
            /// the initial 10 on failure.
            /// </summary>
            public int m_ResetRTOnPassiveSeconds
            {
                get
                {
                    if (!_m_ResetRTOnPassiveSeconds.HasValue)
                    {
                        string val = "20";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "RTResetTimeoutSeconds", ref val, val, false);
                        int _val = 10;
                        int.TryParse(val, out _val);
                        _m_ResetRTOnPassiveSeconds = _val;
                    }
                    return _m_ResetRTOnPassiveSeconds.Value;
                }
                set
                {
                    _m_ResetRTOnPassiveSeconds = value;
                    BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "RTResetTimeoutSeconds", _m_ResetRTOnPassiveSeconds.Value.ToString(), false);
                }
            }

            private bool? _m_isResetRTOnPassive;
            /// <summary>
            /// Enables the silence check in OnTimedEvent that compares the time since the last
            /// stream message against m_ResetRTOnPassiveSeconds.
            /// </summary>
            public bool m_isResetRTOnPassive
            {
                get
                {
                    if (!_m_isResetRTOnPassive.HasValue)
                    {
                        string val = "True";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "IsRTResetTimeout", ref val, val, false);
                        bool _val = true;
                        bool.TryParse(val, out _val);
                        _m_isResetRTOnPassive = _val;
                    }
                    return _m_isResetRTOnPassive.Value;
                }
                set
                {
                    _m_isResetRTOnPassive = value;
                    BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "IsRTResetTimeout", _m_isResetRTOnPassive.Value.ToString(), false);
                }
            }

            private bool? _m_isShowMessageWarning;
            /// <summary>
            /// Besides persisting the value, this setting is pushed down to every loaded
            /// SymbolHelper, which receives it as IsShowMessageWarning.
            /// </summary>
            public bool m_isShowMessageWarning
            {
                get
                {
                    if (!_m_isShowMessageWarning.HasValue)
                    {
                        string val = "True";
                        BrineLia.RegHelpers.ReadRegistryString(Properties.Resources.RegMain, "ShowMessageWarning", ref val, val, false);
                        bool _val = true;
                        bool.TryParse(val, out _val);
                        _m_isShowMessageWarning = _val;
                    }
                    return _m_isShowMessageWarning.Value;
                }
                set
                {
                    // Skips the registry write and the propagation when the value is unchanged;
                    // the HasValue test makes a set before any read always write.
                    if (!_m_isShowMessageWarning.HasValue || value != _m_isShowMessageWarning.Value)
                    {
                        _m_isShowMessageWarning = value;
                        BrineLia.RegHelpers.SaveRegistryString(Properties.Resources.RegMain, "ShowMessageWarning", _m_isShowMessageWarning.Value.ToString(), false);
                        // The symbol list may not be loaded yet; helpers created later receive the
                        // current value through their constructor in the Symbols property.
                        if (_symbols != null)
                        {
                            foreach (SymbolHelper item in _symbols)
                            {
                                item.IsShowMessageWarning = value;
                            }
                        }
                    }
                }
            }

            private int sss;
            /// <summary>
            /// Set by the first Dispose call so that later calls return immediately.
            /// </summary>
            volatile bool disposed;

            /// <summary>
            /// Stored by Connect and used only for trace output; Disconnect dereferences it, so
            /// Connect must run first.
            /// </summary>
            private LoginParams m_loginParam;
            /// <summary>
            /// Multicast delegate behind the ConnectionStateChanged event, invoked from the timer
            /// thread with the old state, the new state and a message.
            /// </summary>
            private TConnectionStateChanged m_connection_state_changed;
            /// <summary>
            /// Advanced only inside OnTimedEvent; the other members read it.
            /// </summary>
            private ConnectionState m_connection_state = ConnectionState.Disconnected;

            /// <summary>
            /// Reentrancy guard: System.Timers raises Elapsed on pool threads even while an earlier
            /// handler is still running, so an overlapping tick sees this flag and returns.
            /// </summary>
            private bool bInConTimer;
            /// <summary>
            /// Consecutive connect attempts without reaching Connected; it sets the backoff delay
            /// and limits the state-change notification to the first attempt, and is reset on
            /// connection.
            /// </summary>
            private int countReconnecting;

            /// <summary>
            /// Set by every subscribe and unsubscribe method and consumed by the next timer tick,
            /// which then reconciles channel subscriptions with symbol references.
            /// </summary>
            private bool isNewEventSubscribes;
            /// <summary>
            /// Current socket; ConnectToStream replaces it with a new instance on every reconnect.
            /// </summary>
            private WebSocket wbs;
            /// <summary>
            /// Most recent failure text; it is embedded in the Reconnecting notification and
            /// cleared on a successful connection.
            /// </summary>
            private string lastConnectionError;
            /// <summary>
            /// Stamped on every incoming message and on reaching Connected; the heartbeat-timeout
            /// check measures silence from this moment.
            /// </summary>
            private DateTime ActualTimeStream = DateTime.Now;


            /// <summary>
            /// The timer starts at once, so connection attempts begin on the first tick after any
            /// symbol gains a stream reference.
            /// </summary>
            public PoloniexServerCoreImpl()
            {
                Trace.TraceInformation("Start message service {0}", GetHashCode());

                OnSyncCheckInvocation += new SyncCheckInvocation(PoloniexServerCoreImpl_OnSyncCheckInvocation);
                
                try
                {
                    // ServicePointManager is process-wide, so on OS major version above 5 every
                    // HttpWebRequest in the process is forced to TLS 1.2; failures here are
                    // ignored.
                    if (isSslTsl2Provide)
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    }
                }
                catch (Exception) { }

                // Receives a random value from 1 to 9999998, since Random.Next excludes its upper
                // bound.
                sss = new Random().Next(1, 9999999);
                m_ConnectionTimer = new Timer();
                m_ConnectionTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                m_ConnectionTimer.Interval = 1000;
                m_ConnectionTimer.Enabled = true;
            }

            /// <summary>
            /// Handler attached in the constructor; it runs the command inline with no thread
            /// switch.
            /// </summary>
            private void PoloniexServerCoreImpl_OnSyncCheckInvocation(Action command)
            {
                command();
            }

            /// <summary>
            /// Idempotent; it stops and releases the timer before closing the socket so that no new
            /// tick starts a reconnect afterwards.
            /// </summary>
            public void Dispose()
            {
                if (disposed) { return; }
                disposed = true;

                if (m_ConnectionTimer != null)
                {
                    // Removing a freshly created delegate works because delegate equality compares
                    // target and method, not instance identity.
                    m_ConnectionTimer.Elapsed -= new ElapsedEventHandler(OnTimedEvent);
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
            /// Only records the login parameters; the actual connection is opened by the timer once
            /// a symbol needs the stream.
            /// </summary>
            public void Connect(LoginParams loginParam)
            {
                m_loginParam = loginParam;
                Trace.TraceInformation("PoloniexServerCoreImpl.Connect for ID = {0}. {1}", m_loginParam.GetHashCode(), GetHashCode());
            }

            public void Disconnect()
            {
                Trace.TraceInformation("PoloniexServerCoreImpl.Disconnect for ID = {0}", m_loginParam.GetHashCode());
            }

            public ConnectionState State
            {
                get
                {
                    return m_connection_state;
                }
            }

            /// <summary>
            /// Custom accessors combine and remove handlers on the backing delegate without taking
            /// a lock.
            /// </summary>
            public event TConnectionStateChanged ConnectionStateChanged
            {
                add { m_connection_state_changed = (TConnectionStateChanged)Delegate.Combine(m_connection_state_changed, value); }
                remove { m_connection_state_changed = (TConnectionStateChanged)Delegate.Remove(m_connection_state_changed, value); }
            }


            /// <summary>
            /// Tick handler that either tears down, keeps alive and reconciles, or (re)connects the
            /// stream, depending on symbol references and socket state.
            /// </summary>
            private void OnTimedEvent(object source, ElapsedEventArgs e)
            {
                // Cheap unlocked check first, then a re-check under syncConnection, so only one
                // tick at a time passes.
                if (bInConTimer)
                {
                    return;
                }

                try
                {
                    bool isCleareIsNewEventSubscribes = false;

                    lock (syncConnection)
                    {
                        if (bInConTimer)
                        {
                            return;
                        }
                        bInConTimer = true;
                        // The pending-subscription flag is copied and cleared atomically with
                        // taking the guard, so a subscribe arriving during this tick is handled on
                        // the next one.
                        isCleareIsNewEventSubscribes = isNewEventSubscribes;
                        isNewEventSubscribes = false;
                    }

                    // With no symbol holding a stream reference, subscribed channels are
                    // unsubscribed and the state drops to Disconnected; the socket itself is not
                    // closed here.
                    if (!Symbols.Any(s => s.GetIsContainsRefStream()))
                    {
                        if (m_connection_state != ConnectionState.Disconnected)
                        {
                            var items = Symbols.Where(s => s.GetIsSubscribdedStatus());
                            var isNotify = items.Any();
                            foreach (var item in items)
                            {
                                UnSubscribeSymbol(item.SymbolOriginal, item.SymbolJob);
                                item.SetSubscribeStatus(false);
                            }
                            // Listeners are told about the disconnect only when some symbol was
                            // still subscribed, but the state becomes Disconnected either way.
                            if (isNotify && m_connection_state != ConnectionState.Disconnected && !ReferenceEquals(m_connection_state_changed, null))
                            {
                                m_connection_state_changed(m_connection_state, ConnectionState.Disconnected, "Disconnected.");
                            }
                            m_connection_state = ConnectionState.Disconnected;
                        }
                        return;
                    }

                    if (IsStreamConnected)
                    {
                        // On the transition to Connected, subscription flags are cleared because a
                        // new socket carries no channels; the reconcile step below then
                        // resubscribes everything that is referenced.
                        if (m_connection_state != ConnectionState.Connected)
                        {
                            ActualTimeStream = DateTime.Now;
                            var items = Symbols.Where(s => s.GetIsSubscribdedStatus());
                            foreach (var item in items)
                            {
                                item.SetSubscribeStatus(false);
                            }
                            countReconnecting = 0;
                            lastConnectionError = string.Empty;
                            if (!ReferenceEquals(m_connection_state_changed, null))
                            {
                                m_connection_state_changed(m_connection_state, ConnectionState.Connected, "Connection established.");
                            }
                            m_connection_state = ConnectionState.Connected;
                            isCleareIsNewEventSubscribes = true;
                        }
                        else if (m_isResetRTOnPassive)
                        {
                            // Example: with a 20-second limit and the last message 21 seconds ago,
                            // the socket is closed; the next tick finds it not open and enters the
                            // reconnect path with state Reconnecting.
                            if ((DateTime.Now - ActualTimeStream).TotalSeconds > m_ResetRTOnPassiveSeconds)
                            {
                                lastConnectionError = string.Format("Heartbeat timeout ({0} sec) exceeded. An existing connection was forcibly closed. Reconnecting.", m_ResetRTOnPassiveSeconds);
                                Trace.TraceError(lastConnectionError);
                                Close();
                            }
                        }
                        // Reconcile step: referenced but unsubscribed symbols get a subscribe
                        // command, and subscribed symbols without references get an unsubscribe;
                        // each flag is set before its send.
                        if (isCleareIsNewEventSubscribes)
                        {
                            var symbols = Symbols.Where(s => s.GetIsContainsRefStream() && !s.GetIsSubscribdedStatus());
                            if (symbols.Any())
                            {
                                foreach (var item in symbols)
                                {
                                    // If SubscribeSymbol fails it closes the socket, and the next
                                    // tick reconnects and resubscribes because the Connected
                                    // transition clears every flag again.
                                    item.SetSubscribeStatus(true);
                                    SubscribeSymbol(item.SymbolOriginal, item.SymbolJob);
                                }
                            }
                            symbols = Symbols.Where(s => !s.GetIsContainsRefStream() && s.GetIsSubscribdedStatus());
                            if (symbols.Any())
                            {
                                foreach (var item in symbols)
                                {
                                    item.SetSubscribeStatus(false);
                                    UnSubscribeSymbol(item.SymbolOriginal, item.SymbolJob);
                                }
                            }
                            isCleareIsNewEventSubscribes = false;
                        }
                        return;
                    }

                    // Reached only when the socket is not open and at least one symbol wants the
                    // stream.
                    ConnectionState currentState = ConnectionState.Disconnected;

                    countReconnecting++;
                    // Linear backoff capped at five seconds: attempt 1 waits 1000 ms, attempt 3
                    // waits 3000 ms, attempt 6 and later wait 5000 ms.
                    int delayReconnecting = countReconnecting <= 5 ? countReconnecting * 1000 : 5 * 1000;
                    // The first failure after Disconnected is reported as Connecting; a drop from
                    // any other state is reported as Reconnecting, with the previous error
                    // appended.
                    if (m_connection_state == ConnectionState.Disconnected)
                    {
                        currentState = ConnectionState.Connecting;
                        lastConnectionError = string.Format("Connecting...");
                    }
                    else
                    {
                        currentState = ConnectionState.Reconnecting;
                        lastConnectionError = string.Format("ReConnecting... {0}", lastConnectionError);
                    }
                    // Only the first attempt of a failure run raises the event; further attempts
                    // update the state silently until a connection resets countReconnecting.
                    if (!ReferenceEquals(m_connection_state_changed, null) && countReconnecting <= 1)
                    {
                        m_connection_state_changed(m_connection_state, currentState, lastConnectionError);
                    }
                    m_connection_state = currentState;

                    #region Connect
                    ConnectToStream();
                    // The sleep runs while the reentrancy guard is held, so ticks arriving during
                    // the backoff return immediately.
                    Thread.Sleep( delayReconnecting );
                    #endregion Connect
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed so the timer keeps ticking; the finally
                    // block still releases the guard.
                    Trace.TraceError(string.Format("OnTimedEvent Error Message: {0}", ex.Message));
                }
                finally
                {
                    // Runs on every exit path, including the early returns, so a failing tick
                    // never blocks later ones.
                    lock (syncConnection)
                    {
                        bInConTimer = false;
                    }
                }
            }

            /// <summary>
            /// Returns the SymbolJob names; an empty list means the ticker load failed, and the
            /// stored REST error is passed back.
            /// </summary>
            public string[] InstrumentsList(out bool hazError, out string error)
            {
                var items = Symbols;

                hazError = !items.Any();
                error = "";
                if (hazError)
                {
                    error = lastSymbolsError;
                }

                return items.Select(s => s.SymbolJob).ToArray();
            }

            public void SubscribeToRT(RTSymbolRequest _request, TOnRealTime _sink)
            {
                // Single throws when the requested symbol is unknown or appears more than once;
                // the sink is registered with the helper before the flag asks the timer to
                // subscribe the channel.
                Symbols.Single(s => s.SymbolJob == _request.Symbol).AddRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeFromRT(RTSymbolRequest _request, TOnRealTime _sink)
            {
                // Dropping the last reference makes the next tick send an unsubscribe, or
                // disconnect entirely when no symbol holds a stream reference.
                Symbols.Single(s => s.SymbolJob == _request.Symbol).RemoveRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void SubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink)
            {
                Symbols.Single(s => s.SymbolJob == _request.Symbol).AddRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeDOM(DOMSymbolRequest _request, TOnDOM _sink)
            {
                Symbols.Single(s => s.SymbolJob == _request.Symbol).RemoveRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void SubscribeSL(SymbolRequest _request, TOnStatusLine _sink)
            {
                Symbols.Single(s => s.SymbolJob == _request.Symbol).AddRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            public void UnSubscribeSL(SymbolRequest _request, TOnStatusLine _sink)
            {
                Symbols.Single(s => s.SymbolJob == _request.Symbol).RemoveRef(_request, _sink);
                lock (syncConnection)
                {
                    isNewEventSubscribes = true;
                }
            }

            /// <summary>
            /// Registers the request, takes a snapshot of the minute-bar setting, and builds the
            /// history on a dedicated thread; the result arrives later through AdviseHistory.
            /// </summary>
            public void LoadData(HDataRequest _params, TOnHistory _sink)
            {
                var symbol = Symbols.Single(s => s.SymbolJob == _params.Symbol);
                symbol.AddRef(_params, _sink);
                bool htMinuteBarOfTicks = m_htMinuteBarOfTicks;
                new Thread(() => this.AdviseHistory(symbol, _params, htMinuteBarOfTicks)).Start();
            }

            public void StopLoadData(HDataRequest _params, TOnHistory _sink)
            {
                // Removing the reference also cancels delivery, because AdviseHistory only fires
                // when the request is still registered.
                Symbols.Single(s => s.SymbolJob == _params.Symbol).RemoveRef(_params, _sink);
            }

            /// <summary>
            /// Packs ticks for Tick resolution and bars for Minute or Day; any other resolution
            /// leaves data null, and null is what the sink receives.
            /// </summary>
            private void AdviseHistory(SymbolHelper symbol, HDataRequest parameters, bool htMinuteBarOfTicks)
            {
                Byte[] data = null;
                if (Resolution.Tick == parameters.Resolution)
                {
                    data = IxteTo.Packer.ProtoPack(GetHTTicks(symbol, parameters));
                }
                else if (Resolution.Minute == parameters.Resolution || Resolution.Day == parameters.Resolution)
                {
                    if (Resolution.Minute == parameters.Resolution && htMinuteBarOfTicks)
                    {
                        data = IxteTo.Packer.ProtoPack(new HBar[]{});
                    }
                    else
                    {
                        data = IxteTo.Packer.ProtoPack(GetHT(symbol, parameters));
                    }
                }
                // Delivery goes through the synchronous-invocation event; the request is looked up
                // again by RequestID, so a request stopped in the meantime gets nothing.
                OnSyncCheckInvocation(() =>
                {
                    var requestSymbol = symbol.GetIsContainsRefHistory(parameters.RequestID);
                    if (requestSymbol != null)
                    {
                        _fire_impl(requestSymbol.SinkCallback, data, parameters.RequestID);
                        // Each history request is answered once: after firing, its reference is
                        // removed from the symbol.
                        StopLoadData(requestSymbol.RequestData, requestSymbol.SinkCallback);
                    }
                });
            }

            /// <summary>
            /// Calls each subscriber on its own so that one throwing sink is logged without
            /// stopping the rest.
            /// </summary>
            public void _fire_impl(TOnHistory _delegate, Byte[] data, int Id)
            {
                if (ReferenceEquals(_delegate, null)) { return; }

                foreach (Delegate d in _delegate.GetInvocationList())
                {
                    TOnHistory _delegate_part = (TOnHistory)d;
                    try
                    {
                        _delegate_part(data, Id);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError(e.ToString());
                    }
                }
            }

            /// <summary>
            /// Walks the trade array from its last element to its first, so [a, b, c] becomes ticks
            /// [c, b, a]; sell trades become Sell ticks and everything else Buy.
            /// </summary>
            private RTTick[] GetHTTicks(SymbolHelper symbol, HDataRequest parameters)
            {
                var trades = GetHTDataTicks(symbol, parameters);
                var rttics = new RTTick[trades.Length];
                for (int i = trades.Length - 1; i >= 0; i--)
                {
                    // Volume passes through the symbol's volume-factor check before conversion to
                    // double.
                    rttics[trades.Length - 1 - i] = new RTTick((trades[i].Type == OperationType.sell) ? FieldType.Sell : FieldType.Buy,
                                 trades[i].Rate, Convert.ToDouble(symbol.VerifyVolumeMultiplierWarning(Resolution.Tick, (decimal)trades[i].Amount, false, false)), trades[i].Date, symbol.SymbolJob);
                }
                return rttics;
            }

            /// <summary>
            /// Minute requests are served with 5-minute chart bars and Day requests with daily
            /// bars; the loop retries every 3 seconds until it succeeds or the request is
            /// cancelled.
            /// </summary>
            private HBar[] GetHT(SymbolHelper symbol, HDataRequest parameters)
            {
                ChartDataPeriods ClientBalanceKind = ChartDataPeriods.Minutes_5;
                switch (parameters.Resolution)
                {
                    case Resolution.Minute:
                        ClientBalanceKind = ChartDataPeriods.Minutes_5;
                        break;
                    case Resolution.Day:
                        ClientBalanceKind = ChartDataPeriods.Days_1;
                        break;
                }

                ChartData[] mchist = null;
                bool hasError = false;
                string error = "";
                DateTime dt1;
                DateTime dt2;
                do
                {
                    // Both bounds are moved back one period: a 10:00 to 11:00 minute request
                    // queries 09:55 to 10:55.
                    dt1 = GetCorrectMCTime(parameters.From.Ticks, ClientBalanceKind, true);
                    dt2 = GetCorrectMCTime(parameters.To.Ticks, ClientBalanceKind, true);
                    var rCancel = new SymbolHTRequestMonitoring(symbol, parameters.RequestID);
                    mchist = GetChartData(symbol.SymbolOriginal, dt1, dt2, ClientBalanceKind, rCancel, out hasError, out error);
                    // Cancellation is checked before the error, so a cancelled request may leave
                    // hasError set, and the method then returns an empty array.
                    if (rCancel.GetIsRequestCancel())
                    {
                        break;
                    }
                    if (hasError)
                    {
                        Trace.TraceError(string.Format("Error GetChartData Pair: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", symbol, parameters.Resolution, parameters.From.ToString(), parameters.To.ToString(), error));
                        Thread.Sleep(3000);
                    }
                }
                while (hasError);

                // Bars are sorted by their start second, then each timestamp is moved forward one
                // period; for example a 10:50 five-minute bar is reported at 10:55.
                if (!hasError && mchist != null && mchist.Length > 0)
                {
                    mchist = mchist.OrderBy(d => d.Date).ToArray();
                    var Dates = new List<HBar>();
                    var isBreakMinute = false;
                    var fullResolution = true;
                    for (int i = 0; i < mchist.Length; i++)
                    {
                        DateTime dt = epoch.Add(TimeSpan.FromSeconds(mchist[i].Date));
                        var _dt = GetCorrectMCTime(dt.Ticks, ClientBalanceKind, false);
                        fullResolution = true;
                        // A 5-minute bar ending after To is clamped to To and kept as the last
                        // bar, while a daily bar ending after To is dropped; either way the loop
                        // stops there.
                        if (_dt > parameters.To)
                        {
                            switch (ClientBalanceKind)
                            {
                                case ChartDataPeriods.Minutes_5:
                                    _dt = parameters.To; isBreakMinute = true;
                                    break;
                                case ChartDataPeriods.Days_1:
                                    fullResolution = false; isBreakMinute = true;
                                    break;
                            }
                        }
                        if (fullResolution)
                        {
                            mchist[i].Date = (Int64)(_dt - epoch).TotalSeconds;
                            Dates.Add(GeHTBar(symbol, mchist[i], parameters.Resolution));
                        }
                        if (isBreakMinute) break;
                    }
                    return Dates.ToArray();
                }
                return new HBar[]{};
            }

            /// <summary>
            /// Converts the chart bar's epoch seconds to a DateTime and uses its quote volume,
            /// scaled through the symbol's volume-factor check.
            /// </summary>
            private HBar GeHTBar(SymbolHelper symbol, ChartData data, Resolution resolution)
            {
                DateTime dt = epoch.Add(TimeSpan.FromSeconds(data.Date));
                return new HBar(dt, data.Open, data.High, data.Low, data.Close, Convert.ToDouble(symbol.VerifyVolumeMultiplierWarning(resolution, (decimal)data.QuoteVolume, false, false)));
            }

            /// <summary>
            /// Shifts a tick count one period backward when isRevert is set and forward otherwise;
            /// periods not listed are returned unshifted.
            /// </summary>
            private DateTime GetCorrectMCTime(Int64 ticks, ChartDataPeriods chd, Boolean isRevert = false)
            {
                switch (chd)
                {
                    case ChartDataPeriods.Days_1: return new DateTime(ticks).AddDays((isRevert) ? -1 : 1);
                    case ChartDataPeriods.Hours_2: return new DateTime(ticks).AddHours((isRevert) ? -2 : 2);
                    case ChartDataPeriods.Hours_4: return new DateTime(ticks).AddHours((isRevert) ? -4 : 4);
                    case ChartDataPeriods.Minutes_5: return new DateTime(ticks).AddMinutes((isRevert) ? -5 : 5);
                    case ChartDataPeriods.Minutes_15: return new DateTime(ticks).AddMinutes((isRevert) ? -15 : 15);
                    case ChartDataPeriods.Minutes_30: return new DateTime(ticks).AddMinutes((isRevert) ? -30 : 30);
                    default:
                        return new DateTime(ticks);
                }
            }

            /// <summary>
            /// Folds trades into minute bars keyed by the next whole minute, so a trade at
            /// 10:03:27.5 falls into the 10:04:00 bucket; trades are read from the last element to
            /// the first.
            /// </summary>
            private HBar[] GetHTMinutesFromTicks(SymbolHelper symbol, HDataRequest parameters)
            {
                var trades = GetHTDataTicks(symbol, parameters);
                var rttics = new List<HBar>();
                ChartData currData = null;
                Int64 dt = 0;
                for (int i = trades.Length - 1; i >= 0; i--)
                {
                    dt = (Int64)(trades[i].Date.AddMilliseconds(-1 * trades[i].Date.Millisecond).AddSeconds(-1 * trades[i].Date.Second).AddMinutes(1) - epoch).TotalSeconds;
                    if (currData == null || currData.Date != dt)
                    {
                        if (currData != null)
                        {
                            currData.Date = dt;
                            rttics.Add(GeHTBar(symbol, currData, Resolution.Minute));
                            // The same ChartData object is reused after each emit; this works
                            // because GeHTBar copies its values into a new HBar at once.
                            currData.Clear();
                        }
                        else
                        {
                            currData = new ChartData();
                        }
                        currData.Date  = dt;
                        currData.Open  = currData.High  = currData.Low  = currData.Close = trades[i].Rate;
                        currData.QuoteVolume = trades[i].Amount;
                    }
                    else
                    {
                        if (trades[i].Rate > currData.High)
                        {
                            currData.High = trades[i].Rate;
                        }
                        if (trades[i].Rate < currData.Low)
                        {
                            currData.Low = trades[i].Rate;
                        }
                        currData.Close = trades[i].Rate;
                        currData.QuoteVolume += trades[i].Amount;
                    }

                    // The final trade has no successor to trigger an emit, so the open bar is
                    // flushed here.
                    if (i == 0) //For end cicle
                    {
                        currData.Date = (Int64)(trades[i].Date.AddMilliseconds(-1 * trades[i].Date.Millisecond)
                            .AddSeconds(-1 * trades[i].Date.Second).AddMinutes(1) - epoch).TotalSeconds;
                        rttics.Add(GeHTBar(symbol, currData, Resolution.Minute));
                    }
                }
                return rttics.ToArray();
            }

            /// <summary>
            /// Pages backwards through trade history: each batch covers From up to endTM, then
            /// endTM moves to one second before the last merged trade, until a batch comes back
            /// empty or ends exactly at endTM.
            /// </summary>
            private TradeHistory[] GetHTDataTicks(SymbolHelper symbol, HDataRequest parameters)
            {
                bool hasError = false;
                string error = string.Empty;
                TradeHistory[] result = new TradeHistory[] { };
                do
                {
                    // Example: To at 12:00:00 starts with endTM 11:59:59; if the merged array ends
                    // with 11:40:00, the next page ends at 11:39:59.
                    var endTM = parameters.To.AddSeconds(-1);
                    // Each pass allows three consecutive failures; a success resets the counter.
                    int count = 3;
                    int attempt = 0;
                    var rCancel = new SymbolHTRequestMonitoring(symbol, parameters.RequestID);
                    while (parameters.From <= endTM && attempt < count)
                    {
                        var tmpHistData = GetTradeHistory(symbol.SymbolOriginal, parameters.From, endTM, rCancel, out hasError, out error);
                        if (!hasError)
                        {
                            attempt = 0;
                            if (tmpHistData.Length <= 0)
                            {
                                break;
                            }
                            // Union drops items that are equal under TradeHistory's equality, so
                            // overlapping pages do not duplicate trades.
                            result = result.Union(tmpHistData).ToArray();
                            var lstTM = result.Last().Date;
                            if (endTM == lstTM)
                            {
                                break;
                            }
                            else
                            {
                                endTM = lstTM.AddSeconds(-1);
                            }
                        }
                        else
                        {
                            if (rCancel.GetIsRequestCancel())
                            {
                                break;
                            }
                            Trace.TraceError(string.Format("Error GetTradeHistory Pair: {0}, Start: {1}, End: {2}, Message: {3}", symbol, parameters.From.ToString(), endTM.ToString(), error));
                            attempt++;
                        }
                    }
                    if (rCancel.GetIsRequestCancel())
                    {
                        break;
                    }
                    // After a failed pass the outer loop waits 3 seconds and starts over from To
                    // minus one second, keeping what it has already merged.
                    if (hasError)
                    {
                        Thread.Sleep(3000);
                    }
                }
                while (hasError);

                return result;
            }

            /// <summary>
            /// Returns false with the ticker error when no symbols loaded; otherwise reports every
            /// symbol's volume factor, sorted by name, together with the global flags.
            /// </summary>
            public bool ShowProperties(out SettingsDataFeed settings, out string error)
            {
                var items = Symbols;
                error = string.Empty;

                if (!items.Any())
                {
                    settings = null;
                    error = lastSymbolsError;
                    return false;
                }

                var symbols = items.OrderBy(s => s.SymbolJob).ToArray();

                settings = new SettingsDataFeed(m_htMinuteBarOfTicks, symbols.Select(s => new SettingsSymbol(s.SymbolJob, s.m_VolumeFactor)).ToArray(),
                                                m_isResetRTOnPassive, m_ResetRTOnPassiveSeconds, m_isShowMessageWarning);

                return true;
            }

            public void SetProperties(SettingsDataFeed settings)
            {
                // Ignored unless settings were supplied with symbols and the symbol list is
                // loaded; each global setter persists to the registry on its own.
                if (settings != null && settings.Symbols.Any() && Symbols.Any())
                {
                    m_isResetRTOnPassive = settings.ResetRTOnPassive;
                    m_ResetRTOnPassiveSeconds = settings.ResetRTOnPassiveSeconds;
                    m_htMinuteBarOfTicks = settings.HTMinuteBarOfTicks;
                    m_isShowMessageWarning = settings.IsShowMessageWarning;

                    foreach (var item in settings.Symbols)
                    {
                        // Names not in the loaded list are skipped; SingleOrDefault throws if a
                        // name occurs twice.
                        var currSymbol = Symbols.SingleOrDefault(s => s.SymbolJob == item.Symbol);
                        if (currSymbol != null)
                        {
                            currSymbol.m_VolumeFactor = item.VolumeFactor;
                        }
                    }
                }
            }

            /// <summary>
            /// Runs a caller's action through the same synchronous-invocation event used for
            /// history delivery and trade corrections.
            /// </summary>
            public void SyncAction(Action command)
            {
                OnSyncCheckInvocation(command);
            }


            private SymbolHelper[] _symbols;
            private string lastSymbolsError;
            /// <summary>
            /// Loads the ticker on first use with double-checked locking; on failure it stores an
            /// empty array, which still counts as not loaded, so every later access calls the REST
            /// API again.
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
                                bool hasError = false;
                                string error = string.Empty;
                                var items = GetTicker(null, out hasError, out error);

                                if (!hasError)
                                {
                                    _symbols = new SymbolHelper[items.Count];
                                    int index = 0;
                                    foreach (var item in items)
                                    {
                                        // The ticker key is the exchange pair name used in REST
                                        // and channel commands, and the Id is the numeric pair id
                                        // that stream messages carry.
                                        _symbols[index++] = new SymbolHelper(item.Key, item.Value.Id, m_isShowMessageWarning);
                                    }
                                }
                                else
                                {
                                    lastSymbolsError = error;
                                    _symbols = new SymbolHelper[] { };
                                }
                            }
                        }
                    }
                    return _symbols;
                }
            }

            /// <summary>
            /// True only when a socket exists and is in the Open state; a connecting or closing
            /// socket counts as not connected.
            /// </summary>
            public bool IsStreamConnected
            {
                get { return wbs != null && wbs.ReadyState == WebSocketState.Open; }
            }

            /// <summary>
            /// Uses the OS major version as the test for whether TLS 1.2 is forced, both for HTTP
            /// and for the socket.
            /// </summary>
            public bool isSslTsl2Provide { get { return Environment.OSVersion.Version.Major > 5; } }

            /// <summary>
            /// Waits, polling every 300 ms, until StatusHelper allows a request; only a cancelled
            /// monitor ends the wait early, so with a null monitor it waits indefinitely.
            /// </summary>
            private string GetData(string url, IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                bool action = false;
                while (!action)
                {
                    if (rMon != null)
                    {
                        if (rMon.GetIsRequestCancel())
                        {
                            break;
                        }
                    }
                    lock (syncObj)
                    {
                        action = StatusHelper.Instance.IsCallRequest();
                    }
                    if (!action)
                    {
                        Thread.Sleep(300);
                    }
                }

                if (!action)
                {
                    hasError = true;
                    error = "An existing Request was forcibly canceled";
                    return string.Empty;
                }

                // The request is synchronous and blocks the calling thread until the whole body is
                // read.
                var request = System.Net.WebRequest.Create(url);
                string data = string.Empty;
                error = string.Empty;
                try
                {
                    var response = request.GetResponse();
                    var dataStream = response.GetResponseStream();
                    var reader = new StreamReader(dataStream);
                    data = reader.ReadToEnd();
                    response.Close();
                    // A body that does not start with '[' but contains one is cut to start there,
                    // so "xyz[1,2]" becomes "[1,2]"; an empty body throws on data[0] and is
                    // reported as an error.
                    if (data[0] != '[' && data.IndexOf('[') > -1)
                    {
                        data = data.Substring(data.IndexOf('['));
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("Error GetData. Message: {0}", ex.Message));
                    error = ex.Message;
                    StatusHelper.Instance.SetStatusConnect(false, ex.Message);
                }
                hasError = !string.IsNullOrWhiteSpace(error);
                // Reports the outcome to StatusHelper on every call; on failure the catch block
                // has already reported it once.
                StatusHelper.Instance.SetStatusConnect(!hasError, error);
                return data;
            }

            /// <summary>
            /// Returns null and sets hasError on a transport failure; a parse failure is also
            /// turned into an error whose text includes the raw response.
            /// </summary>
            public Dictionary<string, Currency> GetCurrencies(IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                string str = _urlApi + "public?command=returnCurrencies";
                string data = GetData(str, rMon, out hasError, out error);

                try
                {
                    return hasError ? null : JsonConvert.DeserializeObject<Dictionary<string, Currency>>(data, Converter.Settings);
                }
                catch (Exception err)
                {
                    hasError = true;
                    error = String.Format("Data:\r\n{0}\r\nError:{1}", data, err.Message);
                    Trace.TraceError(string.Format("GetCurrencies. Error: {0}", error));
                    return null;
                }
            }

            /// <summary>
            /// Runs the blocking call on a new thread and invokes OnResult on that same thread,
            /// passing tag through unchanged.
            /// </summary>
            public void GetCurrenciesAsync(ResponceResult<Dictionary<string, Currency>> OnResult, IRequestsMonitoring rMon, object tag = null)
            {
                new System.Threading.Thread(() =>
                    {
                        bool hasError = false;
                        string error = string.Empty;
                        var cur = GetCurrencies(rMon, out hasError, out error);
                        if (OnResult != null)
                        {
                            OnResult(cur, hasError, error, tag);
                        }
                    }
                    ).Start();
            }

            public Dictionary<string, Ticker> GetTicker(IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                string str = _urlApi + "public?command=returnTicker";
                string data = GetData(str, rMon, out hasError, out error);

                try
                {
                    return hasError ? null : JsonConvert.DeserializeObject<Dictionary<string, Ticker>>(data, Converter.Settings);
                }
                catch (Exception err)
                {
                    hasError = true;
                    error = String.Format("Data:\r\n{0}\r\nError:{1}", data, err.Message);
                    Trace.TraceError(string.Format("GetTicker. Error: {0}", error));
                    return null;
                }
            }
            
            public void GetTickerAsync(ResponceResult<Dictionary<string, Ticker>> OnResult, IRequestsMonitoring rMon, object tag = null)
            {
                new System.Threading.Thread(() =>
                    {
                        bool hasError = false;
                        string error = string.Empty;
                        var cur = GetTicker(rMon, out hasError, out error);
                        if (OnResult != null)
                        {
                            OnResult(cur, hasError, error, tag);
                        }
                    }
                    ).Start();
            }

            /// <summary>
            /// Converts both bounds to epoch seconds, clamps anything before 1970 to 0, and sends
            /// the period as the enum's integer value.
            /// </summary>
            public ChartData[] GetChartData(string pair, DateTime startTime, DateTime endTime, ChartDataPeriods typePeriod, IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                var ts = (startTime - epoch).TotalSeconds;
                if (ts < 0) { ts = 0; }
                var te = (endTime - epoch).TotalSeconds;
                if (te < 0) { te = 0; }
                string url = _urlApi + string.Format("public?command=returnChartData&currencyPair={0}&start={1}&end={2}&period={3}",
                                             pair, ts, te, (int)typePeriod);

                string data = GetData(url, rMon, out hasError, out error);

                try
                {
                    return hasError ? null : JsonConvert.DeserializeObject<ChartData[]>(data, Converter.Settings);
                }
                catch (Exception err)
                {
                    hasError = true;
                    error = String.Format("Data:\r\n{0}\r\nError:{1}", data, err.Message);
                    Trace.TraceError(string.Format("GetChartData. Error: {0}", error));
                    return null;
                }
            }

            public void GetChartDataAsync(ResponcePairResult<ChartData[]> OnResult, string pair, DateTime startTime, DateTime endTime, ChartDataPeriods typePeriod, 
                IRequestsMonitoring rMon, object tag = null)
            {
                new System.Threading.Thread(() =>
                    {
                        bool hasError = false;
                        string error = string.Empty;
                        var cur = GetChartData(pair, startTime, endTime, typePeriod, rMon, out hasError, out error);
                        if (OnResult != null)
                        {
                            OnResult(pair, cur, hasError, error, tag);
                        }
                    }
                    ).Start();
            }

            /// <summary>
            /// Same bound conversion as GetChartData, but without a period parameter.
            /// </summary>
            public TradeHistory[] GetTradeHistory(string pair, DateTime startTime, DateTime endTime, IRequestsMonitoring rMon, out bool hasError, out string error)
            {
                var ts = (startTime - epoch).TotalSeconds;
                if (ts < 0) { ts = 0; }
                var te = (endTime - epoch).TotalSeconds;
                if (te < 0) { te = 0; }
                string url = _urlApi + string.Format("public?command=returnTradeHistory&currencyPair={0}&start={1}&end={2}", 
                    pair, ts, te);

                string data = GetData(url, rMon, out hasError, out error);

                try
                {
                    return hasError ? null : JsonConvert.DeserializeObject<TradeHistory[]>(data, Converter.Settings);
                }
                catch (Exception err)
                {
                    hasError = true;
                    error = String.Format("Data:\r\n{0}\r\nError:{1}", data, err.Message);
                    Trace.TraceError(string.Format("GetTradeHistory. Error: {0}", error));
                    return null;
                }
            }

            public void GetTradeHistoryAsync(ResponcePairResult<TradeHistory[]> OnResult, string pair, DateTime startTime, DateTime endTime, IRequestsMonitoring rMon,
                object tag = null)
            {
                new System.Threading.Thread(() =>
                    {
                        bool hasError = false;
                        string error = string.Empty;
                        var cur = GetTradeHistory(pair, startTime, endTime, rMon, out hasError, out error);
                        if (OnResult != null)
                        {
                            OnResult(pair, cur, hasError, error, tag);
                        }
                    }
                    ).Start();
            }

            /// <summary>
            /// Creates a fresh socket whenever the current one is not open; handlers are detached
            /// from the old socket first so its late events do not reach this object.
            /// </summary>
            private bool ConnectToStream()
            {
                try
                {
                    if (!IsStreamConnected)
                    {
                        if (wbs != null)
                        {
                            wbs.OnError -= wbs_OnError;
                            wbs.OnMessage -= wbs_OnMessage;
                            wbs.OnClose -= wbs_OnClose;
                        }

                        wbs = new WebSocket(_urlApiStream);

                        var proxy = System.Net.WebProxy.GetDefaultProxy();
                        var pUri = new Uri(_urlApi);
                        var pUriResult = proxy.GetProxy(pUri);
                        // GetProxy hands back the same URI when no proxy applies, so a proxy is
                        // set only when a different address comes back for the REST host.
                        if (pUriResult != pUri)
                        {
                            wbs.SetProxy(pUriResult.ToString(), "", ""); 
                        }

                        try
                        {
                            if (isSslTsl2Provide)
                            {
                                wbs.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(string.Format("Connect WebSocket. Error: {0}", ex.Message));
                        }

                        // Handlers are attached before Connect so that no early message or error
                        // is missed.
                        wbs.OnError += wbs_OnError;
                        wbs.OnMessage += wbs_OnMessage;
                        wbs.OnClose += wbs_OnClose;

                        wbs.Connect();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Errors are logged and reported through the return value; the timer tries
                    // again on a later tick.
                    Trace.TraceError(string.Format("Connect WebSocket. Error: {0}", ex.Message));
                    return false; 
                }
            }

            /// <summary>
            /// Sends a subscribe command naming the exchange pair as the channel; a send failure
            /// records the error and closes the socket so the timer reconnects.
            /// </summary>
            public bool SubscribeSymbol(string symbolOriginal, string symbolJob)
            {
                if (IsStreamConnected)
                {
                    try
                    {
                        string json = "{\"command\":\"subscribe\",\"channel\":\"" + symbolOriginal + "\"}";
                        wbs.Send(json);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        lastConnectionError = string.Format("Subscribe Symbol ({1}) WebSocket. Error: {0}", ex.Message, symbolJob);
                        Trace.TraceError(lastConnectionError);
                        Close();
                    }
                }
                return false;                
            }

            /// <summary>
            /// Mirrors SubscribeSymbol with an unsubscribe command and gives no result; nothing is
            /// sent while the socket is not open.
            /// </summary>
            public void UnSubscribeSymbol(string symbolOriginal, string symbolJob)
            {
                if (IsStreamConnected)
                {
                    try
                    {
                        string json = "{\"command\":\"unsubscribe\",\"channel\":\"" + symbolOriginal + "\"}";
                        wbs.Send(json);
                    }
                    catch (Exception ex)
                    {
                        lastConnectionError = string.Format("UnSubscribe Symbol ({1}) WebSocket. Error: {0}", ex.Message, symbolJob);
                        Trace.TraceError(lastConnectionError);
                        Close();
                    }
                }
            }

            /// <summary>
            /// Closes only an open socket; the timer notices the closed state on its next tick and
            /// reconnects.
            /// </summary>
            private void Close()
            {
                if (wbs != null)
                {
                    if (wbs.ReadyState == WebSocketState.Open)
                    {
                        wbs.Close();
                    }
                }
            }

            /// <summary>
            /// Routes one update entry by its leading code: "i" is an order-book snapshot, "o" a
            /// book change and "t" a trade; any other code throws.
            /// </summary>
            private void OnPairData (int pairId, dynamic data)
            {
                switch ((string)data[0])
                {
                    case "i":
                        OnOrderBookSnapShot(pairId, data);
                        break;
                    case "o":
                        OnOrderBookUpdate(pairId, data);
                        break;
                    case "t":
                        OnTrade(pairId, data);
                        break;
                    default:
                        throw new Exception("Unknown incoming message format");
                }
            }

            private void OnOrderBookSnapShot(int symbolId, dynamic data)
            {
                // Single throws when no loaded symbol has this numeric id.
                var symbol = Symbols.Single(p => p.SymbolId == symbolId);

                dynamic item = data[1];
                // The snapshot's orderBook array holds two sides, which are passed to
                // OrderBook.Parse in this order.
                dynamic quoteBook = item["orderBook"][0];
                dynamic baseBook = item["orderBook"][1];

                var book = OrderBook.Parse(quoteBook, baseBook);

                symbol.UpdateOrderBook(book);
            }

            private void OnOrderBookUpdate(int symbolId, dynamic data)
            {
                var symbol = Symbols.Single(p => p.SymbolId == symbolId);

                // A side flag of 0 means sell and any other value buy; price and amount sit at
                // indexes 2 and 3, and the time is the local receipt time in UTC.
                var marketDepth = new OrderBookItem
                                      {
                                          Type = (int)data[1] == 0 ? OperationType.sell : OperationType.buy,
                                          Price = (double)data[2],
                                          Amount = (double)data[3],
                                          TimeTick = DateTime.UtcNow
                                      };
                symbol.UpdateOrderBookItem(marketDepth);
            }

            private void OnTrade(int symbolId, dynamic data)
            {
                var symbol = Symbols.Single(p => p.SymbolId == symbolId);

                // Reads the trade id, price, size and Unix time from indexes 1, 3, 4 and 5; index
                // 2 is not used.
                var trade = new Trade()
                                   {
                                       Id = (int)data[1],
                                       Price = (double)data[3],
                                       Size = (Double)data[4],
                                       UnixTime = (int)data[5]
                                   };

                symbol.UpdateTrade(trade);

                DateTime time = DateTime.MinValue;
                // The helper decides when its daily figures need refreshing; each refresh runs on
                // its own thread so the socket thread is not blocked by REST calls.
                if (symbol.IsCallUpdateTradePrevCorrect(true, out time))
                {
                    // Copies the out value into a local for the lambda, because the second call
                    // reuses time before the first thread may read it.
                    var _time = time;
                    new System.Threading.Thread(() => UpdateTradePrevCorrect(symbol, _time)).Start();
                }
                if (symbol.IsCallUpdateTradeCorrect(true, out time))
                {
                    var _time = time;
                    new System.Threading.Thread(() => UpdateTradeCorrect(symbol, _time)).Start();
                }
            }

            /// <summary>
            /// Fetches the previous day's daily bar: for a timeCorrect at 14:00 it queries from the
            /// prior midnight minus one day to one second before midnight.
            /// </summary>
            private void UpdateTradePrevCorrect(SymbolHelper symbol, DateTime timeCorrect)
            {
                bool hasError = false;
                string error = string.Empty;
                var rCancel = new SymbolRTRequestMonitoring(symbol);
                var data = GetChartData(symbol.SymbolOriginal, timeCorrect.Date.AddDays(-1), timeCorrect.Date.AddSeconds(-1), 
                    ChartDataPeriods.Days_1, rCancel, out hasError, out error);
                // The result is applied only when exactly one bar comes back; with no error but
                // another count nothing is applied and the pending state is not cleared.
                if (!hasError && data.Length == 1)
                {
                    OnSyncCheckInvocation(() =>
                    {
                        symbol.UpdateTradePrevCorrect(true, data[0], timeCorrect);
                    });
                    return;
                }
                if (hasError)
                {
                    if (!rCancel.GetIsRequestCancel())
                    {
                        Trace.TraceError(string.Format("Error Update Trade GetChartData (Prev Day) Symbol: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", 
                            symbol, Resolution.Day, timeCorrect.Date.AddDays(-1).ToString(), timeCorrect.Date.AddMilliseconds(-1).ToString(), error));
                    }
                    // On failure the pending state is cleared through the synchronous event so
                    // that a later trade can ask again.
                    OnSyncCheckInvocation(() =>
                    {
                        symbol.ClearSyncCallUpdateTradePrevCorrect();
                    });
                }
            }

            /// <summary>
            /// Fetches today's daily bar from midnight up to timeCorrect and applies it under the
            /// same one-bar and failure rules as the previous-day refresh.
            /// </summary>
            private void UpdateTradeCorrect(SymbolHelper symbol, DateTime timeCorrect)
            {
                bool hasError = false;
                string error = string.Empty;
                var rCancel = new SymbolRTRequestMonitoring(symbol);
                var data = GetChartData(symbol.SymbolOriginal, timeCorrect.Date, timeCorrect, 
                    ChartDataPeriods.Days_1, rCancel, out hasError, out error);
                if (!hasError && data.Length == 1)
                {
                    OnSyncCheckInvocation(() =>
                    {
                        symbol.UpdateTradeCorrect(true, data[0]);
                    });
                    return;
                }
                if (hasError)
                {
                    if (!rCancel.GetIsRequestCancel())
                    {
                        Trace.TraceError(string.Format("Error Update Trade GetChartData (Total Volume) Pair: {0}, Resolution: {1} Start: {2}, End: {3}, Message: {4}", 
                            symbol, Resolution.Day, timeCorrect.Date.ToString(), timeCorrect.ToString(), error));
                    }
                    OnSyncCheckInvocation(() =>
                    {
                        symbol.ClearSyncCallUpdateTradeCorrect();
                    });
                }
            }

            /// <summary>
            /// Only records the reason for close codes other than 1005; reconnecting is left to the
            /// timer.
            /// </summary>
            void wbs_OnClose(object sender, CloseEventArgs e)
            {
                if (e.Code != 1005)
                {
                    lastConnectionError = string.Format("WebSocket Closed message: {0}", e.Reason);
                    Trace.TraceError(lastConnectionError);
                }
            }

            /// <summary>
            /// Any socket error closes the socket, and the next timer tick reconnects.
            /// </summary>
            void wbs_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
            {
                lastConnectionError = string.Format("WebSocket Error message: {0}", e.Message);
                Trace.TraceError(lastConnectionError);
                Close();
            }

            /// <summary>
            /// Stamps the activity time before parsing, so any message, including a heartbeat,
            /// resets the silence timeout.
            /// </summary>
            void wbs_OnMessage(object sender, MessageEventArgs e)
            {
                ActualTimeStream = DateTime.Now;
                try
                {
                    dynamic msg = JsonConvert.DeserializeObject(e.Data);
                    // Every message is a JSON array: one element is a heartbeat, three elements
                    // carry updates for a pair, and two elements are accepted only when the first
                    // is positive and the second is 0.
                    if (msg.Count == 1)
                    {
                        if (msg[0].ToString() != HEARTBEAT_CODE)  //Heartbeat
                        {
                            lastConnectionError = string.Format("Unknown incoming message: {0}", e.Data);
                            Trace.TraceError(lastConnectionError);
                            Close();
                        }
                    }
                    else
                    {
                        if (msg.Count == 3)
                        {
                            // The first element is the numeric pair id matched against
                            // SymbolHelper.SymbolId; the updates list sits at index 2 and index 1
                            // is not read.
                            int pairId = (int)msg[0];
                            dynamic data = msg[2];
                            foreach (dynamic item in data)
                            {
                                try
                                {
                                    OnPairData(pairId, item);
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceError(string.Format("OnPairData WebSocket. Error: {0}", ex.Message));
                                    Trace.TraceError(lastConnectionError);
                                    // An entry that fails is tried once more; a second exception
                                    // escapes to the outer catch, which closes the socket.
                                    OnPairData(pairId, item);
                                }
                            }
                        }
                        else
                        {
                            bool wasError = true;
                            if (msg.Count == 2)
                            {
                                if ((int)msg[0] > 0)
                                {
                                    if ((int)msg[1] == 0)
                                    {
                                        wasError = false;
                                    }
                                }
                            }
                            // Any other shape is treated as a protocol error and closes the
                            // socket, forcing a reconnect.
                            if (wasError)
                            {
                                lastConnectionError = string.Format("Unknown incoming message format: {0}.", e.Data);
                                Trace.TraceError(lastConnectionError);
                                Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse or dispatch failure records the raw data and closes the socket; the
                    // timer reconnects, and the Connected transition resubscribes every referenced
                    // symbol.
                    Trace.TraceError(string.Format("OnMessage WebSocket. Error: {0}", ex.Message));
                    lastConnectionError = string.Format("Error parsing income data: {0}. Error message: {1}", e.Data, ex.Message);
                    Close();
                }
            }

            /// <summary>
            /// Callback shape for the async pair queries, which return the pair name along with the
            /// result, the error and the caller's tag.
            /// </summary>
            public delegate void ResponcePairResult<T>(string pair, T result, bool hasError, string error, object tag);
            public delegate void ResponceResult<T>(T result, bool hasError, string error, object tag);
        }
    }
}
