/*
 * Implements a duplex WCF service that keeps a per-domain registry of callback clients and
 * forwards their requests to native core objects obtained from TTAPIWrap.TTCoreImpl. Register must
 * come first: it splits the client ID to get an app key, constructs the core object for that key
 * and stores the caller's callback channel with an idle timer. Request methods look up the core
 * object by an ID string, attach this instance's handlers and start subscriptions, searches or
 * orders, turning failures into logged errors and default return values. The core then calls the
 * on_* handlers, which, under one shared lock, fan each event out to every registered client whose
 * stored app key equals the ID the event carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;

namespace TTServiceLib
{
    /// <summary>
    /// ConcurrencyMode.Multiple lets WCF run several operations on one instance at once, which is
    /// why every access to the shared client table in Register, UnRegister, the idle timer and the
    /// on_* handlers is wrapped in m_clients_locker. As a MarshalByRefObject, instances can be used
    /// from another application domain through a proxy.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    [System.Serializable]
    public class TTService : MarshalByRefObject, ITTService
    {
        /// <summary>
        /// Single static lock shared by all instances; it guards m_thisDomainClients and is held
        /// for the whole of each fan-out, including the remote callback calls.
        /// </summary>
        private static object m_clients_locker = new object();
        /// <summary>
        /// Keyed by the full client ID string. Being static, it is shared by every TTService
        /// instance in the application domain, so handlers attached by one instance reach clients
        /// registered through another.
        /// </summary>
        private volatile static Dictionary<string, client_ident> m_thisDomainClients = new Dictionary<string, client_ident>();
        /// <summary>
        /// Milliseconds (300000 ms = 5 minutes), used both as the first delay and the repeat period
        /// of each client's idle timer.
        /// </summary>
        private static int _5_minutes = 300000;
        private static int _RegistersCounter = 0;
        /// <summary>
        /// Value type, so the dictionary holds copies; the channel and timer fields are references,
        /// so calls such as IdleTimer.Change act on the one shared timer.
        /// </summary>
        struct client_ident
        {
            public ITTCallbacks CallbackChannel;
            public Timer IdleTimer;
            public string AppKey;
        }
        /// <summary>
        /// Must run during a WCF call, since it reads the callback channel from
        /// OperationContext.Current. It takes no lock itself; Register calls it while holding
        /// m_clients_locker. Dictionary.Add throws on a duplicate clientID, which Register catches
        /// and logs. The timer passes clientID as its state to on_idle_timer.
        /// </summary>
        public void AddCurrentContextAsClient(string clientID, string appKey)
        {
            m_thisDomainClients.Add(clientID, 
                new client_ident { 
                    AppKey = appKey, CallbackChannel = OperationContext.Current.GetCallbackChannel<ITTCallbacks>(), 
                    IdleTimer = new Timer(on_idle_timer, clientID, _5_minutes, _5_minutes) });
        }
        /// <summary>
        /// Called by UnRegister under the lock. Returns false when the ID is unknown. Otherwise it
        /// disposes the timer, removes the entry and returns true only if no remaining client's
        /// AppKey occurs as a substring of the removed ID. For example, if two IDs share app key K,
        /// removing the first returns false because the second's K is still contained in it, so the
        /// core object survives. Removing the second then returns true.
        /// </summary>
        public bool RemoveClient(string clientID) 
        { 
            if (m_thisDomainClients.ContainsKey(clientID))
            {
                // The timer is disposed before the entry is removed, so on_idle_timer stops being
                // scheduled for an ID that is no longer in the table.
                m_thisDomainClients[clientID].IdleTimer.Dispose();
                m_thisDomainClients.Remove(clientID);
            }
            else
            {
                Trace.TraceInformation("No client with ID = {0}", clientID);
                return false;
            }
            return !m_thisDomainClients.Any(_1 => clientID.Contains(_1.Value.AppKey)); 
        }
        TTUtils m_utils = new TTUtils();
        public TTService() { }        
        /// <summary>
        /// Runs on a thread-pool thread every five minutes per client, unless an outgoing callback
        /// pushes the timer back. If the client is still registered, it sends that client a tick
        /// with an empty hash, zero price and volume and field -1, then asks the core to ping its
        /// clients. Any exception, including a dead channel, is swallowed, and the entry stays in
        /// the table.
        /// </summary>
        void on_idle_timer(object state) 
        { 
            try 
            { 
                lock (m_clients_locker) 
                { 
                    var CID = state as string; 
                    if (m_thisDomainClients.ContainsKey(CID))
                        m_thisDomainClients[CID].CallbackChannel.OnRealTime(new RTTick("", 0, 0, -1));

                    TTAPIWrap.TTCoreImpl.PingClients();
                } 
            } 
            catch (Exception) { return; } 
        }
        /// <summary>
        /// Logging shortens the ID to its first TTPublicKeyPartLength characters. Under the lock,
        /// the second delimiter-separated piece of the ID becomes the app key; the core object is
        /// constructed for it before the client entry is added. Any failure, such as too few pieces
        /// or a duplicate ID, is only logged, so the caller gets no error.
        /// </summary>
        public void Register(string clientID)
        {
            try
            {
                Trace.TraceInformation(string.Format("Register client: {0}...", clientID.Length > IxteTo.Utils.TTPublicKeyPartLength ? clientID.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : clientID));
                lock (m_clients_locker)
                {
                    var pieces = clientID.Split(IxteTo.Utils.TTParamsDelimeterStr.ToCharArray());
                    // With fewer than two pieces the assertion fails. If execution continues,
                    // pieces[1] throws, and the catch below logs it.
                    Trace.Assert(pieces.Count() > 1);
                    TTAPIWrap.TTCoreImpl.Construct(pieces[1], clientID);
                    AddCurrentContextAsClient(clientID, pieces[1]);
                }
                Trace.TraceInformation(string.Format("Register client: {0} finished.", clientID.Length > IxteTo.Utils.TTPublicKeyPartLength ? clientID.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : clientID));
            }
            catch (Exception ex)
            {
                Trace.TraceError("[TT] Register client {0} error: {1}", clientID.Length > IxteTo.Utils.TTPublicKeyPartLength ? clientID.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : clientID, ex.Message);
            }
        }
        /// <summary>
        /// Reverse of Register. Under the lock the client entry is removed, and only when
        /// RemoveClient reports that no other client still uses the app key is the core object
        /// disconnected and destroyed. An ObjectDisposedException is ignored silently; any other
        /// error is logged.
        /// </summary>
        public void UnRegister(string clientID)
        {
            try
            {
                Trace.TraceInformation(string.Format("UnRegister client: {0}", clientID.Length > IxteTo.Utils.TTPublicKeyPartLength ? clientID.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : clientID));
                lock (m_clients_locker)
                {
                    var pieces = clientID.Split(IxteTo.Utils.TTParamsDelimeterStr.ToCharArray());
                    Trace.Assert(pieces.Count() > 1);
                    if (RemoveClient(clientID))
                    {
                        // GetImpl runs and its Disconnect method is bound to the delegate before
                        // Destroy runs on the next line. Disconnect then executes asynchronously
                        // on a pool thread, so UnRegister neither waits for it nor sees its
                        // exceptions.
                        new m_disconnectDelegate(TTAPIWrap.TTCoreImpl.GetImpl(pieces[1]).Disconnect).BeginInvoke(null, null);
                        TTAPIWrap.TTCoreImpl.Destroy(pieces[1]);
                    }
                }
                Trace.TraceInformation(string.Format("UnRegister client {0} finished.", clientID.Length > IxteTo.Utils.TTPublicKeyPartLength ? clientID.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : clientID));
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex)
            {
                Trace.TraceError("[TT] UnRegister client {0} error: {1}", clientID.Length > IxteTo.Utils.TTPublicKeyPartLength ? clientID.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : clientID, ex.Message);
            }
        }
        /// <summary>
        /// The core object is keyed by the app key followed by the connection type's name, not by a
        /// client ID. The connection-state and info handlers are attached before Connect, so state
        /// changes raised during the connection reach on_connection_state. Returns true only when
        /// Connect reports Registered.
        /// </summary>
        public bool Connect(ConnectionParams connParams)
        {
            try
            {
                var impl = TTAPIWrap.TTCoreImpl.GetImpl(connParams.AppKey + connParams.Type.ToString());
                impl.AdviseConnectionStateCallback(on_connection_state, on_info);
                return impl.Connect(connParams.AppKey, (int)connParams.Type) == IxteTo.Common.EConnectionStates.Registered;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                // On failure, clients whose stored AppKey equals the same key-plus-type string are
                // told the state is Error, and the method returns false.
                on_connection_state(connParams.AppKey + connParams.Type.ToString(), IxteTo.Common.EConnectionStates.Error);
            }
            return false;
        }
        /// <summary>
        /// Unpacks the Order into separate arguments for the core. Returns whatever the core
        /// returns, or -1 when an exception is caught and logged.
        /// </summary>
        public int PlaceOrder(string CID, string symbol, string account, Order order)
        {
            try { return TTAPIWrap.TTCoreImpl.GetImpl(CID).PlaceOrder(CID, symbol, account, order.IsBuy, order.Quantity, order.PriceLimit, order.PriceStop, order.TIFType, order.TIFDate); }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return -1;
        }
        /// <summary>
        /// Returns the core's result, or false if the lookup or cancel throws.
        /// </summary>
        public bool CancelOrder(string CID, int id)
        {
            try { return TTAPIWrap.TTCoreImpl.GetImpl(CID).CancelOrder(CID, id); }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Any exception yields an empty array rather than null.
        /// </summary>
        public string[] AccountsList(string CID)
        {
            try { return TTAPIWrap.TTCoreImpl.GetImpl(CID).GetAccountNames(CID); }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return new string[] { };
        }
        /// <summary>
        /// Errors are logged and not reported to the caller.
        /// </summary>
        public void AddTicker(string CID, string hash, string ticker)
        {
            try { TTAPIWrap.TTCoreImpl.GetImpl(CID).AddTicker(hash, ticker); }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
        /// <summary>
        /// Converts the core's symbol data with TTUtils. On an exception it raises a failed
        /// Trace.Assert carrying the message instead of logging an error, then returns a Symbol
        /// built from four empty strings.
        /// </summary>
        public Symbol SymbolByHash(string CID, string hash)
        {
            try { return m_utils.SymbolData2Symbol(TTAPIWrap.TTCoreImpl.GetImpl(CID).SymbolByHash(hash)); }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
            return new Symbol("", "", "", "");
        }
        /// <summary>
        /// Attaches the tick and status-line handlers, then subscribes using only the text before
        /// the first ';' in the symbol description. For example, a description "A;B" passes "A".
        /// Unlike the other request methods, failures are rethrown to the caller as
        /// TTSubscribeException.
        /// </summary>
        public void DataSubscribe(string CID, Symbol symbol)
        {
            try
            {
                var impl = TTAPIWrap.TTCoreImpl.GetImpl(CID);
                impl.AdviseRT(on_real_time, on_status_line);
                impl.SubscribeRealTime(CID, symbol.Name, symbol.Exchange, symbol.Description.Split(';')[0]);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                throw new IxteTo.TTSubscribeException(ex.Message);
            }
        }
        /// <summary>
        /// Uses the same description prefix as DataSubscribe. All exceptions are discarded.
        /// </summary>
        public void DataUnsubscribe(string CID, Symbol symbol)
        {
            try { TTAPIWrap.TTCoreImpl.GetImpl(CID).UnsubscribeRealTime(CID, symbol.Name, symbol.Exchange, symbol.Description.Split(';')[0]); }
            catch (Exception) { }
        }
        /// <summary>
        /// Attaches on_DOM and subscribes the book under the caller's id, again using the
        /// description text before the first ';'. Errors are only logged.
        /// </summary>
        public void DOMSubscribe(string CID, int id, Symbol symbol)
        {
            try
            {
                var impl = TTAPIWrap.TTCoreImpl.GetImpl(CID);
                impl.AdviseDOM(on_DOM);
                impl.SubscribeDOM(CID, id, symbol.Description.Split(';')[0]);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
        /// <summary>
        /// Has no try block, so a failed lookup or unsubscribe propagates to the caller.
        /// </summary>
        public void DOMUnsubscribe(string CID, int id)
        {
            TTAPIWrap.TTCoreImpl.GetImpl(CID).UnsubscribeDOM(CID, id);
        }
        /// <summary>
        /// Takes the next value of the static search counter as a request code, registers
        /// on_symbols for that code, then starts the core's search on a pool thread and returns at
        /// once. Results arrive later through on_symbols. In the log call, placeholder {0} is the
        /// code, {1} the shortened ID and {2} the pattern.
        /// </summary>
        public void SearchSymbols(string CID, string pattern)
        {
            try
            {
                var code = m_SearchCode++;
                var impl = TTAPIWrap.TTCoreImpl.GetImpl(CID);
                var CIDshorten = CID.Length > IxteTo.Utils.TTPublicKeyPartLength ? CID.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : CID;
                Trace.TraceInformation("Search symbols for client {1} and pattern {2} (id = {0})", code, CIDshorten, pattern);
                impl.AdviseOnSearch(on_symbols, code);
                new m_searcher(impl.SearchSymbols).BeginInvoke(CID, pattern, code, null, null);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
        /// <summary>
        /// Attaches both the open-PL and the position handlers before subscribing the account, so
        /// updates produced by the subscription already have handlers.
        /// </summary>
        public void MarketPositionUpdatesSubscribe(string CID, string account)
        {
            try
            {
                var impl = TTAPIWrap.TTCoreImpl.GetImpl(CID);
                impl.AdviseOpenPLCallback(on_positionPL);
                impl.AdvisePositionsUpadates(CID, on_position);
                impl.SubscribePositionUpdates(CID, account);
            }
            catch (Exception ex)
            {
                Trace.TraceError("MarketPositionUpdatesSubscribe exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Handler first, then subscription. Errors are logged only.
        /// </summary>
        public void OrderUpdatesSubscribe(string CID, string account)
        {
            try
            {
                var impl = TTAPIWrap.TTCoreImpl.GetImpl(CID);
                impl.AdviseOrderStates(CID, on_order_state);
                impl.SubscribeOrderStates(CID, account);
            }
            catch (Exception ex)
            {
                Trace.TraceError("OrderUpdatesSubscribe exception: " + ex.Message);
            }
        }
        /// <summary>
        /// The subscribe call gets only the account, while the handler is attached under the CID.
        /// </summary>
        public void BalanceUpdatesSubscribe(string CID, string account)
        {
            try
            {
                var impl = TTAPIWrap.TTCoreImpl.GetImpl(CID);
                impl.AdviseBalanceUpadates(CID, on_balance);
                impl.SubscribeBalanceUpdates(account);
            }
            catch (Exception ex)
            {
                Trace.TraceError("BalanceUpdatesSubscribe exception: " + ex.Message);
            }
        }
        /// <summary>
        /// An empty or null message is treated as a ping reply: it is logged and goes to no client.
        /// For matching clients, DataFeed-addressed messages skip IDs not starting with "DataFeed",
        /// and Broker-addressed ones skip IDs not starting with "Broker"; any other addressee
        /// reaches every client with that app key.
        /// </summary>
        void on_info(string CID, IxteTo.Common.EMessageCodes code, IxteTo.Common.EMessageAddressee addressee, string message)
        {
            if (string.IsNullOrEmpty(message)) 
            {
                Trace.TraceInformation("Ping back");
                return; 
            }
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (addressee == IxteTo.Common.EMessageAddressee.DataFeed && !c.Key.StartsWith("DataFeed")) continue;
                        else if (addressee == IxteTo.Common.EMessageAddressee.Broker && !c.Key.StartsWith("Broker")) continue;
                        
                        // Timing wraps the remote call and the timer reset. It is logged when the
                        // seconds component of the elapsed time is above 2.
                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.TTInfo((int)code, (int)addressee, message);
                        // Pushing the idle timer back after each successful delivery means the
                        // keep-alive tick in on_idle_timer fires only after five minutes without
                        // traffic to that client.
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_info for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_info exception: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Sends the numeric state to every client whose AppKey equals CID, with no DataFeed or
        /// Broker filter, then resets each client's idle timer.
        /// </summary>
        void on_connection_state(string CID, IxteTo.Common.EConnectionStates state)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.OnConnectionState((int)state);
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_connection_state for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_connection_state exception: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Forwards a tick to every client with a matching app key, whatever its ID prefix. This is
        /// the same call that on_idle_timer uses with an empty hash.
        /// </summary>
        void on_real_time(string CID, string symbol_hash, double price, int volume, int field)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.OnRealTime(new RTTick(symbol_hash, price, volume, field));
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_real_time for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                        Trace.TraceError("on_real_time exception ({0}): {1}", ckeyShorten, ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Only clients whose ID starts with "DataFeed" get status lines.
        /// </summary>
        void on_status_line(string CID, string symbol_hash, double open, double high, double low, double last, int volume)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (!c.Key.StartsWith("DataFeed")) continue;

                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.OnStatusLine(new SLData(symbol_hash, open, high, low, last, volume));
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_status_line for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_status_line exception: " + ex.Message);
                    }
                }
            }
        }
        static int m_SearchCode = 0;
        /// <summary>
        /// Search results go only to "DataFeed" clients with the matching app key. A null result
        /// array is passed on as null; otherwise each entry is converted with TTUtils. The
        /// conversion is redone for every matching client.
        /// </summary>
        void on_symbols(string CID, string pattern, TTAPIWrap.SymbolData[] data)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (!c.Key.StartsWith("DataFeed")) continue;

                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        var symbols = data == null ? null : (data.Select(m_utils.SymbolData2Symbol)).ToList().ToArray();
                        c.Value.CallbackChannel.OnSymbolSearch(pattern, symbols);
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_symbols for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch(Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_symbols exception: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Book levels are converted per matching "DataFeed" client. If levels is null, Select
        /// throws inside the per-client try, and the error is logged for each client.
        /// </summary>
        void on_DOM(string CID, int id, List<TTAPIWrap.DOMlvl> levels, double last)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (!c.Key.StartsWith("DataFeed")) continue;

                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        var DOMLevels = (levels.Select(m_utils.NativeLevel2DOMLevel)).ToList();
                        c.Value.CallbackChannel.OnDOM(id, new DOMData(DOMLevels, last));
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_DOM for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                        Trace.TraceError("on_DOM exception ({0}): {1}", ckeyShorten, ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Balance updates go only to clients whose ID starts with "Broker".
        /// </summary>
        void on_balance(string CID, string account, double balance)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (!c.Key.StartsWith("Broker")) continue;

                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.OnBalance(account, balance);
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_balance for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_balance exception: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Position updates are delivered only to "Broker" clients, with all fields passed through
        /// unchanged.
        /// </summary>
        void on_position(string CID, string account, string symbol_hash, int quantity, double avg_price, double pl, string currency)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (!c.Key.StartsWith("Broker")) continue;

                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.OnPosition(account, symbol_hash, quantity, avg_price, pl, currency);
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_position for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }

                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_position exception: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Open-PL updates follow the same "Broker"-only path as on_position.
        /// </summary>
        void on_positionPL(string CID, string account, string symbol_hash, double openPL, string currency)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (!c.Key.StartsWith("Broker")) continue;

                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.OnPositionPL(account, symbol_hash, openPL, currency);
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_positionPL for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_positionPL exception: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Order-state fields are forwarded one-to-one to "Broker" clients; the integer action and
        /// state values are not interpreted here.
        /// </summary>
        void on_order_state(string CID, string account, string symbol_hash, int id, int q, int qFilled, int action, double priceL, double priceS, double priceFill, int state, string brokerID, int TIFType, DateTime TIFDate)
        {
            lock (m_clients_locker)
            {
                var clients = m_thisDomainClients.Where(_1 => _1.Value.AppKey == CID);
                foreach (var c in clients)
                {
                    try
                    {
                        if (!c.Key.StartsWith("Broker")) continue;

                        var stw = new System.Diagnostics.Stopwatch();
                        stw.Start();
                        c.Value.CallbackChannel.OnOrderState(account, symbol_hash, id, q, qFilled, action, priceL, priceS, priceFill, state, brokerID, TIFType, TIFDate);
                        c.Value.IdleTimer.Change(_5_minutes, _5_minutes);
                        stw.Stop();

                        if(stw.Elapsed.Seconds>2)
                        {
                            var ckeyShorten = c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key;
                            Trace.TraceError("on_order_state for client {0} to long operation time {1}", ckeyShorten, stw.Elapsed.Seconds);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError((c.Key.Length > IxteTo.Utils.TTPublicKeyPartLength ? c.Key.Substring(0, IxteTo.Utils.TTPublicKeyPartLength) : c.Key) + " on_order_state exception: " + ex.Message);
                    }
                }
            }
        }

        private delegate void history_request(string symbol, string exchange, string id, int reqId, IxteTo.DataFeeds.Resolution res, int size, DateTime from, DateTime to, string sessTZinfo);
        /// <summary>
        /// Wraps the core's Disconnect so UnRegister can start it with BeginInvoke.
        /// </summary>
        private delegate void m_disconnectDelegate();
        /// <summary>
        /// Matches the core's SearchSymbols signature so SearchSymbols can run it asynchronously
        /// with BeginInvoke.
        /// </summary>
        private delegate void m_searcher(string CID, string pattern, int code);
    }
}
