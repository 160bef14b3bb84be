/*
 * Exposes a trading and market-data core to WCF clients with duplex callbacks. Clients register a
 * callback channel, connect, then subscribe to real-time quotes, history, depth of market, symbol
 * search, positions, orders and balances. Each public operation forwards its arguments to the
 * BridaRoCoreImpl instance and usually logs and swallows failures, returning a neutral value
 * instead. Each subscription first advises a private on_* handler on the core; that handler
 * converts the core's data into the data-contract types at the bottom of the file and pushes it to
 * every registered client under one shared lock. After each push the idle timer is moved back five
 * minutes, so its placeholder tick goes out only when nothing else was sent for that long.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Windows.Forms;
using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;
using BridaRoAPI;

namespace BridaRoServiceLib
{
    /// <summary>
    /// Multiple concurrency lets WCF run calls on this service in parallel, which is why the client
    /// table is only touched under m_clients_locker.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BridaRoService : IBridaRoService
    {
        /// <summary>
        /// Guards m_clients. Every callback handler holds it while calling each client in turn, so
        /// a slow client delays delivery to the others and blocks Register and UnRegister
        /// meanwhile.
        /// </summary>
        private static readonly object m_clients_locker = new object();
        /// <summary>
        /// Static, so the registered callback channels are shared by every service instance, keyed
        /// by the client-chosen ID.
        /// </summary>
        private static volatile Dictionary<string, IBridaRoCallbacks> m_clients = new Dictionary<string, IBridaRoCallbacks>();
        private BridaRoCoreImpl m_impl;
        /// <summary>
        /// Idle period in milliseconds. 300000 ms is five minutes, used both as the first due time
        /// and as the repeat period.
        /// </summary>
        private static int _5_minutes = 300000;
        /// <summary>
        /// Largest number of history ticks sent in one OnHistoryTicks call; on_ticks splits longer
        /// lists into chunks of this size.
        /// </summary>
        private static int MaxTicksCount = 65500;
        /// <summary>
        /// Created when the first client registers and disposed when the last one unregisters. It
        /// is null in between, which reset_idle checks for.
        /// </summary>
        private System.Threading.Timer m_idle_timer;
        private BridaRoUtils m_utils = new BridaRoUtils();

        public BridaRoService()
        {
            // The info channel is advised here so status messages from the core reach clients even
            // before any subscription is made.
            m_impl = BridaRoCoreImpl.Construct();
            m_impl.AdviseInfoChannel(on_info);
        }

        /// <summary>
        /// Runs on a thread-pool thread when no handler has reset the timer for five minutes. It
        /// sends every client a placeholder tick with an empty hash, zero price and volume and
        /// field -1. Any exception, including one from a single client, ends the loop and is
        /// dropped, so the remaining clients in the table miss that tick.
        /// </summary>
        private void on_idle_timer(Object state)
        {
            try
            {
                lock (m_clients_locker)
                {
                    foreach (var c in m_clients)
                    {
                        c.Value.OnRealTime(new RTTick("", 0d, 0, -1));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pushes both the next due time and the period five minutes forward. It is called after
        /// each broadcast, so the placeholder tick only fills gaps.
        /// </summary>
        private void reset_idle()
        {
            if (m_idle_timer != null)
                m_idle_timer.Change(_5_minutes, _5_minutes);
        }

        /// <summary>
        /// Stores the caller's duplex callback channel under clientID. It must run inside a WCF
        /// operation because it reads OperationContext.Current. A duplicate ID makes Dictionary.Add
        /// throw; the exception is traced and the first channel stays registered.
        /// </summary>
        public void Register(string clientID)
        {
            try
            {
                lock (m_clients_locker)
                {
                    m_clients.Add(clientID, OperationContext.Current.GetCallbackChannel<IBridaRoCallbacks>());
                    // Count becomes 1 only for the first client after the table was empty, so one
                    // timer is started for each period with active clients.
                    if (m_clients.Count == 1)
                        m_idle_timer = new System.Threading.Timer(on_idle_timer, new object(), _5_minutes, _5_minutes);
                }
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
        }

        /// <summary>
        /// Removing an unknown ID does nothing. Removing the last client disconnects the core and
        /// stops the timer, so Register and then Connect are needed to resume.
        /// </summary>
        public void UnRegister(string clientID)
        {
            try
            {
                lock (m_clients_locker)
                {
                    if (m_clients.ContainsKey(clientID))
                    {
                        m_clients.Remove(clientID);
                        if (m_clients.Count == 0)
                        {
                            m_impl.Disconnect();
                            if (m_idle_timer != null) { m_idle_timer.Dispose(); m_idle_timer = null; }
                        }
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
        }

        /// <summary>
        /// Drops all callback channels at once but leaves the idle timer running; the core is
        /// disconnected after the lock is released.
        /// </summary>
        public void Disconnect()
        {
            lock (m_clients_locker)
            {
                m_clients.Clear();
            }
            m_impl.Disconnect();
        }

        /// <summary>
        /// Returns true only when the core reports Connected, but any resulting state is broadcast
        /// to all clients. An exception is traced and broadcast as Failed, and then false is
        /// returned.
        /// </summary>
        public bool Connect(ConnectionParams connParams)
        {
            try
            {
                EConnectionStates e = m_impl.Connect(connParams.IP, connParams.Port, connParams.HttpIP,
                                                     connParams.HttpPort);
                on_connection_state(e);
                return (e == EConnectionStates.Connected);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
                on_connection_state(EConnectionStates.Failed);
            }
            return false;
        }
        
        /// <summary>
        /// Returns whatever the core returns for the order, or -1 when the call throws.
        /// </summary>
        public int PlaceOrder(string symbol, string account, Order order)
        {
            try
            {
                return m_impl.PlaceOrder(symbol, account, order.IsBuy, order.Quantity, order.PriceLimit, order.PriceStop);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
            return -1;
        }

        public bool CancelOrder(int id)
        {
            try
            {
                return m_impl.CancelOrder(id);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns an empty array rather than null when the core throws.
        /// </summary>
        public string[] AccountsList()
        {
            try
            {
                return m_impl.GetAccountNames();
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
            return new string[0];
        }
        
        public void AddTicker(string hash, string ticker)
        {
            try
            {
                m_impl.AddTicker(hash, ticker);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
        }
        
        /// <summary>
        /// On failure, Trace.Assert(false) reports the message through the trace listeners and an
        /// empty Symbol is returned. Its type is empty, so its Root equals the empty name.
        /// </summary>
        public Symbol SymbolByHash(string hash)
        {
            try
            {
                return m_utils.SymbolData2Symbol(m_impl.SymbolByHash(hash));
            }
            catch (Exception exc)
            {
                Trace.Assert(false, exc.Message);
            }
            return new Symbol("", "", "", "");
        }

        /// <summary>
        /// Unlike the other operations, a failure here is rethrown as BridaRoSubscribeException, so
        /// the caller learns that the subscription did not happen.
        /// </summary>
        public void DataSubscribe(Symbol symbol)
        {
            try
            {
                m_impl.AdviseRT(on_real_time, on_status_line);
                // The core receives the text before the first ';' of Description, or the whole
                // Description when it has none. The unsubscribe, history and DOM operations use
                // the same split.
                m_impl.SubscribeRealTime(symbol.Name, symbol.Exchange, symbol.Description.Split(';')[0]);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
                throw new BridaRoSubscribeException(exc.Message);
            }
        }
        
        /// <summary>
        /// Every failure here is dropped silently, including one caused by a null symbol.
        /// </summary>
        public void DataUnsubscribe(Symbol symbol)
        {
            try
            {
                m_impl.UnsubscribeRealTime(symbol.Name, symbol.Exchange, symbol.Description.Split(';')[0]);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Its signature matches m_impl.RequestHistory, so the request can be started with
        /// BeginInvoke.
        /// </summary>
        private delegate void history_request(string symbol, string exchange, string id, int reqId, Resolution res, int size, DateTime from,
                                              DateTime to, string sessTZinfo);

        /// <summary>
        /// Returns as soon as the request is started. The data arrives later through on_ticks or
        /// on_bars, tagged with id. res is cast to Resolution with no range check.
        /// </summary>
        public void HistorySubscribe(Symbol symbol, int id, int res, int resSize, DateTime from, DateTime to, string sessTZinfo)
        {
            try
            {
                m_impl.AdviseOnHistoryTick(on_ticks);
                m_impl.AdviseOnHistoryBar(on_bars);
                history_request requester = new history_request(m_impl.RequestHistory);
                // BeginInvoke runs RequestHistory on a thread-pool thread. The surrounding try
                // covers only advising and starting the call, not errors raised while the history
                // is fetched.
                requester.BeginInvoke(symbol.Name, symbol.Exchange, symbol.Description.Split(';')[0], id, (Resolution) res, resSize, 
                                      from, to, sessTZinfo, null, null);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
        }

        public void DOMSubscribe(int id, Symbol symbol)
        {
            try
            {
                m_impl.AdviseDOM(on_DOM);
                m_impl.SubscribeDOM(id, symbol.Description.Split(';')[0]);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
        }

        /// <summary>
        /// There is no try here, so an exception from the core reaches the WCF caller.
        /// </summary>
        public void DOMUnsubscribe(int id)
        {
            m_impl.UnsubscribeDOM(id);
        }

        private delegate void m_searcher(string pattern);

        /// <summary>
        /// Starts the search asynchronously, like HistorySubscribe. Matches come back through
        /// on_symbols together with the same pattern, so clients can pair them with their request.
        /// </summary>
        public void SearchSymbols(string pattern)
        {
            try
            {
                m_impl.AdviseOnSearch(on_symbols);
                m_searcher search = new m_searcher(m_impl.SearchSymbols);
                search.BeginInvoke(pattern, null, null);
            }
            catch (Exception exc)
            {
                Trace.TraceError(exc.Message);
            }
        }

        /// <summary>
        /// Both the open-PL and position handlers are advised before subscribing, so the first
        /// updates for the account already have a receiver.
        /// </summary>
        public void MarketPositionUpdatesSubscribe(string account)
        {
            try
            {
                m_impl.AdviseOpenPLCallback(on_positionPL);
                m_impl.AdvisePositionsUpadates(on_position);
                m_impl.SubscribePositionUpdates(account);
            }
            catch (Exception exc)
            {
                Trace.TraceError("MarketPositionUpdatesSubscribe exception: " + exc.Message);
            }
        }

        public void OrderUpdatesSubscribe(string account)
        {
            try
            {
                m_impl.AdviseOrderStates(on_order_state);
                m_impl.SubscribeOrderStates(account);
            }
            catch (Exception exc)
            {
                Trace.TraceError("OrderUpdatesSubscribe exception: " + exc.Message);
            }
        }

        public void BalanceUpdatesSubscribe(string account)
        {
            try
            {
                m_impl.AdviseBalanceUpadates(on_balance);
                m_impl.SubscribeBalanceUpdates(account);
            }
            catch (Exception exc)
            {
                Trace.TraceError("BalanceUpdatesSubscribe exception: " + exc.Message);
            }
        }

        /// <summary>
        /// This broadcast pattern is shared by every on_* handler. Each client call has its own
        /// try, so a failing channel is traced and the others still get the message. The idle timer
        /// is reset after the lock is released.
        /// </summary>
        private void on_info(EMessageCodes code, EMessageAddressee addressee, string message)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.BridaRoInfo((int) code, (int) addressee, message);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        private void on_connection_state(EConnectionStates state)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnConnectionState((int) state);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        /// <summary>
        /// Called by the core for each real-time update; a new RTTick wrapping the raw arguments is
        /// built for each client.
        /// </summary>
        private void on_real_time(string symbol_hash, double price, int volume, int field)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnRealTime(new RTTick(symbol_hash, price, volume, field));
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_real_time exception ({0}): {1}", c.Key, exc.Message);
                    }
                }
            }
            reset_idle();
        }

        private void on_status_line(string symbol_hash, double open, double high, double low, double last, int volume)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnStatusLine(new SLData(symbol_hash, open, high, low, last, volume));
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        /// <summary>
        /// Clients whose ID contains "BrokerProfile" never receive history ticks. The conversion to
        /// HTick is repeated inside the loop, once per client.
        /// </summary>
        private void on_ticks(int reqId, List<TickData> data)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    if (c.Key.IndexOf("BrokerProfile") >= 0) continue;
                    try
                    {
                        List<HTick> src = data.Select(m_utils.TickData2HTick).ToList();

                        // With 140000 ticks, the loop sends ranges 0–65499 and 65500–130999. It
                        // stops at i = 2 because 196500 is not below 140000, and the remainder
                        // sends the last 9000. With exactly 131000 ticks, the loop sends one chunk
                        // and the remainder holds the other 65500, so the remainder is never empty
                        // on this path.
                        if (src.Count > MaxTicksCount)
                        {
                            int i = 0;
                            for (; (i + 1)*MaxTicksCount < src.Count; i++)
                            {
                                c.Value.OnHistoryTicks(reqId, src.GetRange(i*MaxTicksCount, MaxTicksCount).ToArray());
                            }
                            List<HTick> rest = src.GetRange(i*MaxTicksCount, src.Count - i*MaxTicksCount);
                            if (rest.Count > 0)
                                c.Value.OnHistoryTicks(reqId, rest.ToArray());
                        }
                        else
                        {
                            c.Value.OnHistoryTicks(reqId, src.ToArray());
                        }
                    }
                    catch (Exception exc)
                    {
                        // If conversion or delivery fails, the client gets an empty array for
                        // reqId, so it still sees a reply to its request. A failure of that second
                        // call is ignored.
                        try
                        {
                            c.Value.OnHistoryTicks(reqId, new HTick[0]);
                        }
                        catch (Exception)
                        {
                        }
                        Trace.TraceError(exc.Message);
                    }
                }
            }
            reset_idle();
        }

        /// <summary>
        /// Bars go out as one array with no chunking, and unlike ticks every client receives them.
        /// </summary>
        private void on_bars(int reqId, List<BarData> data)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        List<HBar> result = data.Select(m_utils.BarData2HBar).ToList();
                        c.Value.OnHistoryBars(reqId, result.ToArray());
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        private void on_symbols(string pattern, SymbolData[] data)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnSymbolSearch(pattern, data.Select(m_utils.SymbolData2Symbol).ToList().ToArray());
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        /// <summary>
        /// Each native level is converted with NativeLevel2DOMLevel, and DOMData then turns the
        /// converted list into an array.
        /// </summary>
        private void on_DOM(int id, List<DOMlvl> levels, double last)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnDOM(id, new DOMData(levels.Select(m_utils.NativeLevel2DOMLevel).ToList(), last));
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_DOM exception ({0}): {1}", c.Key, exc.Message);
                    }
                }
            }
            reset_idle();
        }

        private void on_balance(string account, double balance)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnBalance(account, balance);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        private void on_position(string account, string symbol_hash, int quantity, double avg_price)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnPosition(account, symbol_hash, quantity, avg_price);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        private void on_positionPL(string account, string symbol_hash, double openPL, string currency)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnPositionPL(account, symbol_hash, openPL, currency);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }

        /// <summary>
        /// All values are passed to clients unchanged as raw integers and doubles; their meanings
        /// come from the core.
        /// </summary>
        private void on_order_state(string account, string symbol_hash, int id, int q, int qFilled, int action, double priceL, double priceS,
                                    double priceFill, int state)
        {
            lock (m_clients_locker)
            {
                foreach (KeyValuePair<string, IBridaRoCallbacks> c in m_clients)
                {
                    try
                    {
                        c.Value.OnOrderState(account, symbol_hash, id, q, qFilled, action, priceL, priceS, priceFill, state);
                    }
                    catch (Exception exc)
                    {
                        Trace.TraceError("on_info exception: " + exc.Message);
                    }
                }
            }
            reset_idle();
        }
    }

    /// <summary>
    /// Order details sent by clients to PlaceOrder.
    /// </summary>
    [DataContract]
    public class Order
    {
        /// <summary>
        /// This initializer applies only to orders built in code. DataContractSerializer runs no
        /// initializers or constructors, so a deserialized order whose message lacks IsBuy gets
        /// false.
        /// </summary>
        private bool m_isBuy = true;
        private int m_quantity;
        private double m_priceLimit;
        private double m_priceStop;

        [DataMember]
        public bool IsBuy
        {
            get { return m_isBuy; }
            set { m_isBuy = value; }
        }

        [DataMember]
        public int Quantity
        {
            get { return m_quantity; }
            set { m_quantity = value; }
        }

        [DataMember]
        public double PriceLimit
        {
            get { return m_priceLimit; }
            set { m_priceLimit = value; }
        }

        [DataMember]
        public double PriceStop
        {
            get { return m_priceStop; }
            set { m_priceStop = value; }
        }
    }

    [DataContract]
    public class ConnectionParams
    {
        /// <summary>
        /// Default endpoints for parameters built in code: localhost on port 5333, with the HTTP
        /// endpoint on localhost port 8333. Deserialized instances skip this constructor.
        /// </summary>
        public ConnectionParams() : this("localhost", 5333, "localhost", 8333) { }
        public ConnectionParams(string ip, ushort port, string ip_http, ushort port_http)
        {
            m_IP = ip;
            m_port = port;
            m_http_IP = ip_http;
            m_http_port = port_http;
        }

        private string m_IP;
        private ushort m_port;
        private string m_http_IP;
        private ushort m_http_port;

        [DataMember]
        public string IP { set { m_IP = value; } get { return m_IP; } }

        /// <summary>
        /// ushort limits both ports to 0–65535.
        /// </summary>
        [DataMember]
        public ushort Port { set { m_port = value; } get { return m_port; } }

        [DataMember]
        public string HttpIP { set { m_http_IP = value; } get { return m_http_IP; } }

        [DataMember]
        public ushort HttpPort { set { m_http_port = value; } get { return m_http_port; } }

    }

    [DataContract]
    public class Symbol
    {
        public Symbol(string name, string desc, string exch, string type)
        {
            Name = name;
            Description = desc;
            Exchange = exch;
            SymbolType = type;
            // For "Futures", the last two characters of Name are dropped; for example "ESZ4" gives
            // "ES". A futures name shorter than two characters makes Substring throw. Every other
            // type uses the full name.
            Root = type == "Futures" ? Name.Substring(0, Name.Length - 2) : Name;
        }

        private string m_name = "", m_root = "", m_description = "", m_exchange = "", m_symbolType = "";
        [DataMember]
        public string Name { set { m_name = value; } get { return m_name; } }
        [DataMember]
        public string Root { set { m_root = value; } get { return m_root; } }
        [DataMember]
        public string Description { set { m_description = value; } get { return m_description; } }
        [DataMember]
        public string Exchange { set { m_exchange = value; } get { return m_exchange; } }
        [DataMember]
        public string SymbolType { set { m_symbolType = value; } get { return m_symbolType; } }
        
        /// <summary>
        /// Not set by the constructor; these stay zero unless assigned through their properties.
        /// </summary>
        private int m_minMove;
        private double m_priceScale, m_pointValue;

        [DataMember]
        public int MinMove { set { m_minMove = value; } get { return m_minMove; } }
        [DataMember]
        public double PriceScale { set { m_priceScale = value; } get { return m_priceScale; } }
        [DataMember]
        public double PointValue { set { m_pointValue = value; } get { return m_pointValue; } }
    }

    /// <summary>
    /// Value type sent by OnRealTime. It is also used for the idle placeholder tick, which has an
    /// empty hash and field -1.
    /// </summary>
    [DataContract]
    public struct RTTick
    {
        [DataMember]
        public string SymbolHash;
        [DataMember]
        public double Price;
        [DataMember]
        public int Volume;
        [DataMember]
        public int Field;

        public RTTick(string symbol_hash, double price, int vol, int field)
        {
            SymbolHash = symbol_hash;
            Price = price;
            Volume = vol;
            Field = field;
        }
    }

    /// <summary>
    /// Summary prices and volume for one symbol, sent through OnStatusLine.
    /// </summary>
    [DataContract]
    public class SLData
    {
        [DataMember]
        public string SymbolHash;
        [DataMember]
        public double Open;
        [DataMember]
        public double High;
        [DataMember]
        public double Low;
        [DataMember]
        public double Last;
        [DataMember]
        public int Volume;

        public SLData(string hash, double open, double high, double low, double last, int volume)
        {
            SymbolHash = hash;
            Open = open;
            High = high;
            Low = low;
            Last = last;
            Volume = volume;
        }
    }

    /// <summary>
    /// One historic tick. Lists of these are split into chunks of at most MaxTicksCount before
    /// sending.
    /// </summary>
    [DataContract]
    public class HTick
    {
        [DataMember]
        public DateTime Time;
        [DataMember]
        public double Price;
        [DataMember]
        public int Volume;

        public HTick(DateTime time, double price, int volume)
        {
            Time = time;
            Price = price;
            Volume = volume;
        }
    }

    /// <summary>
    /// One history bar. Bars are sent through OnHistoryBars in a single array.
    /// </summary>
    [DataContract]
    public class HBar
    {
        [DataMember]
        public DateTime Time;
        [DataMember]
        public double Open;
        [DataMember]
        public double High;
        [DataMember]
        public double Low;
        [DataMember]
        public double Close;
        [DataMember]
        public int Volume;

        public HBar(DateTime time, double open, double high, double low, double close, int volume)
        {
            Time = time;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
        }
    }
    /// <summary>
    /// One row of depth of market, holding ask and bid prices and their sizes.
    /// </summary>
    [DataContract]
    public class DOMLevel
    {
        public DOMLevel(double ask, double bid, int askSize, int bidSize)
        {
            Ask = ask;
            Bid = bid;
            AskSize = askSize;
            BidSize = bidSize;
        }

        [DataMember]
        public double Ask;
        [DataMember]
        public double Bid;
        [DataMember]
        public int AskSize;
        [DataMember]
        public int BidSize;
    }

    /// <summary>
    /// Levels is a new array, so later adds or removes on the list passed in do not change it.
    /// </summary>
    [DataContract]
    public class DOMData
    {
        public DOMData(List<DOMLevel> levels, double last)
        {
            Levels = levels.ToArray();
            Last = last;
        }

        [DataMember]
        public DOMLevel[] Levels;
        [DataMember]
        public double Last;
    }
}
