/*
 * Wraps a broker gateway: TCP socket subscriptions stream quotes, trades, depth, balance,
 * positions and order-book records, and blocking HTTP GET requests serve history, symbol search,
 * accounts, order entry and cancellation. TCP handlers split text on CRLF and '|', update static
 * snapshots and call the delegates stored by the Advise methods, so those delegates need setting
 * before Connect and any subscription. Quote and depth subscriptions are reference-counted in one
 * dictionary guarded by m_subcribes_lock. Stop orders are held locally under ids above
 * StopOrders_FromID and are sent through PlaceOrder when a bid or ask crosses the stop. A lost
 * connection stops all services, and a five-second retry loop restarts them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using IxteTo;
using IxteTo.Common;
using IxteTo.Broker;
using IxteTo.DataFeeds;
using System.Diagnostics;
using System.Linq;

namespace BridaRoAPI
{
    public class BridaRoWrapper
    {
        #region Internals

        #region Subscribtions
        /// <summary>
        /// Field positions in a '|'-split quote record: the item hash, then ask, bid, ask size and
        /// bid size. They follow the same order as the schema that SubscribeRealTime sends.
        /// </summary>
        const int m_symbol_idx = 0;
        const int m_ask_idx = 1;
        const int m_bid_idx = 2;
        const int m_askVol_idx = 3;
        const int m_bidVol_idx = 4;

        /// <summary>
        /// Positions 5 to 9 carry open, day high, day low, last price and traded volume. A full
        /// quote record therefore has exactly 10 fields, which is the count OnRealTime requires.
        /// </summary>
        const int m_dOpen_idx = 5;
        const int m_dHigh_idx = 6;
        const int m_dLow_idx = 7;
        const int m_dLast_idx = 8;
        const int m_dVolume_idx = 9;

        /// <summary>
        /// Positions in a time-and-sales record: hash, trade price, trade volume and trade time.
        /// OnRealTimeEx accepts only records with exactly 4 fields.
        /// </summary>
        const int m_trade_idx = 1;
        const int m_trade_vol_idx = 2;
        const int m_trade_time_idx = 3;

        /// <summary>
        /// One dictionary entry per subscription key: the main connection, an optional second
        /// connection for time and sales, and how many subscribers share them. Being a struct, it
        /// is copied out of the dictionary, so any change to m_count has to be written back by key.
        /// </summary>
        struct SubscribeValue
        {
            public TcpSocketConnection m_subscribe;
            public TcpSocketConnection m_subscribeEx;
            /// <summary>
            /// check_subscribtions increments this for each extra subscriber and
            /// check_subscribtions_ex decrements it; the connections are closed only when it
            /// reaches zero.
            /// </summary>
            public int m_count;

            /// <summary>
            /// Single-connection form used for depth, balance, position and order-book
            /// subscriptions. m_subscribeEx stays null here, and Disconnect and restart_services
            /// test for that.
            /// </summary>
            public SubscribeValue(TcpSocketConnection subscribe, int count)
            {
                m_subscribe = subscribe;
                m_count = count;
                m_subscribeEx = null;
            }

            /// <summary>
            /// Two-connection form, used only by SubscribeRealTime, pairing the quote stream with
            /// the time-and-sales stream.
            /// </summary>
            public SubscribeValue(TcpSocketConnection subscribe, TcpSocketConnection subscribeEx, int count)
            {
                m_subscribe = subscribe;
                m_count = count;
                m_subscribeEx = subscribeEx;
            }
        }

        /// <summary>
        /// All live subscriptions by subscribe_key. The subscribe, unsubscribe, Disconnect and
        /// connection-loss paths all touch it under m_subcribes_lock.
        /// </summary>
        Dictionary<string, SubscribeValue> m_subscribtions = new Dictionary<string, SubscribeValue>();

        /// <summary>
        /// Last reported holding of one instrument, kept only to value open profit and loss on each
        /// tick.
        /// </summary>
        struct Position
        {
            public string Account;
            /// <summary>
            /// Signed size: onRTtick values a positive Count against bids and a negative one
            /// against asks.
            /// </summary>
            public int Count;
            public double AvgPrice;
            public string Currency;

            public Position(string account, int count, double avgPrice, string currency)
            {
                Account = account;
                AvgPrice = avgPrice;
                Count = count;
                Currency = currency;
            }
        }

        /// <summary>
        /// Open positions keyed by symbol hash. OnPositionsData feeds them through update_position
        /// and remove_position, and every quote tick that OnRealTime forwards values them.
        /// </summary>
        class PositionControl : Dictionary<string, Position>
        {
            /// <summary>
            /// fire_position_pl invokes this directly, so AdvisePositionsPL must run before a tick
            /// arrives for a held hash.
            /// </summary>
            OnPositionPL m_position_updatePL;

            /// <summary>
            /// Computes open P/L as Count times the move from AvgPrice, using the side a market
            /// exit would trade on. Example: Count 10 at AvgPrice 100 with a bid of 101 gives 10;
            /// Count -5 at 50 with an ask of 52 gives -10. Ticks for hashes not held are ignored.
            /// </summary>
            public void onRTtick(string hash, bool is_ask, double price)
            {
                if (ContainsKey(hash))
                {
                    Position elem = this[hash];
                    // && binds tighter than ||, so this reads (long and ask) or (short and bid). A
                    // Count of 0 passes on both sides and reports 0.
                    if (elem.Count > 0 && is_ask == true || elem.Count < 0 && is_ask == false) return; // not an acceptable price for market exit 
                    double pl = (double)elem.Count * (price - elem.AvgPrice);
                    fire_position_pl(hash, pl);
                }
            }

            /// <summary>
            /// Replaces or inserts the stored position. A true result marks a hash seen for the
            /// first time, which update_position uses to subscribe to quotes only once per
            /// position.
            /// </summary>
            public bool UpdatePosition(string hash, string account, int count, double avg_price, string currency)
            {
                if (ContainsKey(hash))
                {
                    this[hash] = new Position(account, count, avg_price, currency);
                    return false;
                }
                else Add(hash, new Position(account, count, avg_price, currency));
                return true;
            }

            /// <summary>
            /// Returns true only when the hash was held, so remove_position unsubscribes once for
            /// each subscription that update_position made.
            /// </summary>
            public bool RemovePosition(string hash)
            {
                if (ContainsKey(hash))
                {
                    Remove(hash);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Stores a single callback; a later call replaces the earlier one.
            /// </summary>
            public void AdvisePositionsPL(OnPositionPL updatePL)
            {
                m_position_updatePL = updatePL;
            }

            void fire_position_pl(string hash, double pl)
            {
                m_position_updatePL(this[hash].Account, hash, pl, this[hash].Currency);
            }
        }

        PositionControl m_positions = new PositionControl();

        /// <summary>
        /// Number of book levels handled. It matches the five ask/bid groups in the SubscribeDOM
        /// schema and the loop in OnDOM.
        /// </summary>
        const int DOMdepth = 5;

        /// <summary>
        /// Latest book for one depth subscription id; -1 marks a price or size not yet received.
        /// </summary>
        class DOMSnapshot
        {
            public List<DOMlvl> m_DOMlvls = new List<DOMlvl>(DOMdepth);
            public double Last = -1.0;

            public DOMSnapshot()
            {
                // The five levels are created up front so that Update can index levels 0 to 4
                // directly instead of growing the list.
                m_DOMlvls.Add(new DOMlvl(0, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(1, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(2, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(3, -1, -1, -1, -1));
                m_DOMlvls.Add(new DOMlvl(4, -1, -1, -1, -1));
            }

            /// <summary>
            /// lvl must lie in 0..DOMdepth-1; a higher value throws from the list indexer.
            /// </summary>
            public void Update(int lvl, double ask, double bid, int volAsk, int volBid)
            {
                m_DOMlvls[lvl].Update(ask, bid, volAsk, volBid);
            }
        }

        /// <summary>
        /// Parsing and formatting rules for every price. apply sets the decimal separator to '.',
        /// so the gateway's numbers parse the same whatever the machine culture. The field is
        /// static and shared by all wrapper instances.
        /// </summary>
        static NumberFormatInfo m_format = new NumberFormatInfo();
        /// <summary>
        /// Static snapshot caches keyed by symbol hash (status line and quotes) or by depth
        /// subscription id. All instances share them, and unsubscribing does not remove their
        /// entries.
        /// </summary>
        static Dictionary<string, StatusLineSnapshot> m_sl_snapshots = new Dictionary<string, StatusLineSnapshot>();
        static Dictionary<string, RealTimeSnapshot> m_rt_snapshots = new Dictionary<string, RealTimeSnapshot>();
        static Dictionary<int, DOMSnapshot> m_DOM_snapshots = new Dictionary<int, DOMSnapshot>();

        #endregion Subscribtions

        #region Mapper

        /// <summary>
        /// Order-book action values reported as buys; OnOrderData reports every other action as a
        /// sell.
        /// </summary>
        static ArrayList m_OrderBuyActions = new ArrayList() { "BUY", "BUY_INTRADAY" };
        static ArrayList m_OrderSellActions = new ArrayList() { "SELL", "SELL_INTRADAY" };

        //      OrderID  StrID;
        Dictionary<int, string> ExecTimeByOrderID = new Dictionary<int, string>();
        /// <summary>
        /// OnOrderData fills this from each order-book record with the order number text exactly as
        /// received; ExecTimeByOrderID above gets the entry time. CancelOrder sends both back, so
        /// text such as "00123", which parses to 123, returns to the gateway unchanged.
        /// </summary>
        Dictionary<int, string> StrIDByOrderID = new Dictionary<int, string>();

        #endregion Mapper

        #region Messages

        /// <summary>
        /// Info channel set by AdviseInfoChannel. PlaceOrder, CancelOrder, RequestHistory and
        /// connection_loss call it directly.
        /// </summary>
        OnMessage m_fromBridaRo_message;

        #endregion Messages

        #region Orders With Stop

        /// <summary>
        /// Shape of PlaceOrder, handed to OrdersWithStopControl so it can send triggered orders
        /// without a reference to the wrapper.
        /// </summary>
        delegate int OrderPlacer(string symbolHash, string account, bool isBuy, int quantity, double limitPrice, double stopPrice);

        /// <summary>
        /// Shape of UnsubscribeRealTime, used by RemoveOrder to drop the quote subscription that a
        /// stop order opened.
        /// </summary>
        delegate void Unsubscriber(string ticker, string exch, string hash);

        /// <summary>
        /// A stop or stop-limit order held locally until its trigger. A PriceLimit of 0 or less
        /// means it is sent as a market order when triggered.
        /// </summary>
        class OrderWithStop
        {
            public string Ticker;
            public string SymbolHash;
            public string Account;
            public bool IsBuy;
            public int Quantity;
            public double PriceLimit;
            public double PriceStop;

            public OrderWithStop(string hash, string ticker, string account, bool isBuy, int q, double priceL, double priceS)
            {
                Ticker = ticker;
                SymbolHash = hash;
                Account = account;
                IsBuy = isBuy;
                Quantity = q;
                PriceLimit = priceL;
                PriceStop = priceS;
            }
        }

        /// <summary>
        /// Pending synthetic stop orders keyed by local id. OnRTtick checks them on each quote tick
        /// and, on a trigger, sends a real order and records the broker id in MarketPlacedOrders.
        /// Order-book updates for that broker id are then reported under the local id. Public
        /// members lock on this object.
        /// </summary>
        class OrdersWithStopControl : Dictionary<int, OrderWithStop>
        {
            Unsubscriber m_unsubscriber;
            OrderPlacer m_order_placer;
            OnOrderState m_onOrderState;
            OnMessage m_onMessage;
            /// <summary>
            /// Maps a broker order id to the synthetic id it came from. Its values mark orders that
            /// OnRTtick must not send again. Its keys let CheckStopOrderFireStateImpl recognise
            /// order-book updates that belong to a synthetic order.
            /// </summary>
            Dictionary<int, int> MarketPlacedOrders = new Dictionary<int, int>();

            /// <summary>
            /// Sequence for synthetic ids, pre-incremented in AddOrder and added to
            /// StopOrders_FromID.
            /// </summary>
            int orderID;
            object m_fireStateLock = new object();

            /// <summary>
            /// caller1 and caller2 are the wrapper's UnsubscribeRealTime and PlaceOrder, as passed
            /// in the wrapper constructor.
            /// </summary>
            public OrdersWithStopControl(Unsubscriber caller1, OrderPlacer caller2)
            {
                m_unsubscriber = caller1;
                m_order_placer = caller2;
            }

            public void AdviseOrderStates(OnOrderState order_states)
            {
                m_onOrderState = order_states;
            }

            public void AdviseInfoChannel(OnMessage callback)
            {
                m_onMessage = callback;
            }

            /// <summary>
            /// Trigger rule: a buy fires when the ask reaches or passes its stop, and a sell fires
            /// when the bid reaches or falls below its stop. Example: a buy with PriceStop 10.50 is
            /// sent on an ask of 10.55 and waits on 10.45. Each triggered order goes to
            /// m_order_placer with a stop of 0.0.
            /// </summary>
            public void OnRTtick(string hash, bool is_ask, double price)
            {
                // Prices of zero or less come from empty snapshots or missing fields and do not
                // trigger anything.
                if (price <= 0) return;
                lock (this)
                {
                    // The matches are copied into a separate dictionary before the loop. A
                    // rejected send reports synchronously and removes its entry from this
                    // collection, which would break enumeration of the live query.
                    var valid_orders = from ord in this where ord.Value.SymbolHash == hash select ord;

                    var checkingByResult = valid_orders.ToDictionary(elem => elem.Key, elem => elem.Value);

                    foreach (var ord in checkingByResult)
                    {
                        // Sent orders stay in the dictionary until a terminal broker state
                        // arrives, so without this check every later tick would send them again.
                        if (MarketPlacedOrders.Values.Contains(ord.Key)) continue;// Skip stop ids those have been already placed on market

                        if ( ord.Value.IsBuy && is_ask == true  && price >= ord.Value.PriceStop ||
                             ord.Value.IsBuy == false && is_ask == false && price <= ord.Value.PriceStop 
                            )
                        {
                            if (m_onMessage != null)
                            {
                                m_onMessage(EMessageCodes.MSG_CODE_INFO, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                            string.Format("Stop price for order {0} have been triggered, order goes to market. StopPrice = {1}, Price = {2}.", ord.Key, ord.Value.PriceStop, price));
                            }
                            // The stop is passed as 0.0 so that PlaceOrder sends a real order
                            // instead of routing it back into add_order_with_stop. PriceLimit then
                            // decides between a limit and a market order.
                            int brokerOrdID = m_order_placer(ord.Value.SymbolHash, ord.Value.Account, ord.Value.IsBuy, ord.Value.Quantity, ord.Value.PriceLimit, 0.0);
                            // PlaceOrder returns a negative id on failure. The REJECTED report
                            // then runs synchronously (timeout 0) and removes the synthetic order.
                            if (brokerOrdID < 0)
                            {
                                fire_order_state(ord.Key, EOrderState.ORDER_STATUS_CUSTOM_REJECTED, 0, true);
                            }
                            else
                            {
                                MarketPlacedOrders.Add(brokerOrdID, ord.Key); // mark as placed order
                                if (m_onMessage != null)
                                {
                                    m_onMessage(EMessageCodes.MSG_CODE_INFO, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                        string.Format("Synthetic Order ID = {0} have been changed to BridaRo ID = {1}", ord.Key, brokerOrdID));
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// OnOrderData calls this for every broker order-book record. If brokerID belongs to a
            /// triggered synthetic order, the state is reported under the synthetic id after 100
            /// ms, and true tells the caller not to report it again under the broker id. Cancelled,
            /// filled and rejected states also drop the synthetic order.
            /// </summary>
            public bool CheckStopOrderFireStateImpl(int brokerID, EOrderState state, int qtyFilled, double fillPrice)
            {
                lock (this) // OnRTtick holds it while it places the market order and marks it placed
                if (MarketPlacedOrders.ContainsKey(brokerID))
                {
                    bool need_remove = state == EOrderState.ORDER_STATUS_CUSTOM_CANCELLED ||   // cancelled order
                                       state == EOrderState.ORDER_STATUS_FILLED ||             // fully executed order
                                       state == EOrderState.ORDER_STATUS_CUSTOM_REJECTED;      // rejected order

                    fire_order_state(MarketPlacedOrders[brokerID], state, 100, need_remove, qtyFilled, fillPrice);
                    return true; // no need update due to already fire    
                }
                return false;
            }

            /// <summary>
            /// Finds the broker id that a synthetic order was sent as. Single throws
            /// InvalidOperationException when no entry, or more than one, maps to the id, and that
            /// is read as not yet sent. On true, brokerOrdID holds the broker id.
            /// </summary>
            public bool CheckStopOrderMovedToMarket(int syntheticOrdID, ref int brokerOrdID)
            {
                try
                {
                    KeyValuePair<int, int> bro_syn = MarketPlacedOrders.Single(_1 => _1.Value == syntheticOrdID);
                    brokerOrdID = bro_syn.Key;
                    return true;
                }
                catch (InvalidOperationException) { return false; } // not found subelement
                catch (Exception ex) { Trace.TraceError("unpredictable behaviour, error = {0}", ex.Message); }
                return false;
            }

            /// <summary>
            /// Registers a new synthetic order and returns its id. The OPEN report is queued with a
            /// 100 ms delay, and its worker needs this lock, so it is delivered only after AddOrder
            /// has released the lock on return.
            /// </summary>
            public int AddOrder(string hash, string ticker, string account, bool is_buy, int quantity, double limitPrice, double stopPrice)
            {
                int id;
                lock(this)
                {
                    // The first id is StopOrders_FromID + 1 = 1000000001, then 1000000002 and so
                    // on. CancelOrder recognises these ids because they lie above
                    // StopOrders_FromID.
                    id = StopOrders_FromID + (++orderID);
                    Add(id, new OrderWithStop(hash, ticker, account, is_buy, quantity, limitPrice, stopPrice));
                    if (m_onMessage != null)
                    {
                        m_onMessage(EMessageCodes.MSG_CODE_INFO, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                    string.Format("{0} order accepted. Symbol: {1}, id: {2}.", ((limitPrice <= 0.0) ? "Stop" : "StopLimit"), ticker, id));
                    }
                    fire_order_state(id, EOrderState.ORDER_STATUS_OPEN, 100, false);
                    return id;
                }
            }
            /// <summary>
            /// Cancels a synthetic order that has not been sent: it closes the quote subscription
            /// opened for the order, logs, and reports CANCELLED synchronously, which removes the
            /// entry. Unknown ids do nothing.
            /// </summary>
            public void RemoveOrder(int id)
            {
                lock(this)
                {
                    if (ContainsKey(id))
                    {
                        OrderWithStop rem = this[id];
                        // The exchange argument is the hash up to the first '.', the same segment
                        // add_order_with_stop passes when subscribing. subscribe_key therefore
                        // rebuilds the same key, and the right reference count is decremented.
                        m_unsubscriber(rem.Ticker, rem.SymbolHash.Split('.')[0], rem.SymbolHash);
                        if (m_onMessage != null)
                        {
                            m_onMessage(EMessageCodes.MSG_CODE_INFO, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                        string.Format("{0} order cancelled. Symbol: {1}, id: {2}.", ((rem.PriceLimit <= 0.0) ? "Stop" : "StopLimit"), rem.Ticker, id));
                        }
                        fire_order_state(id, EOrderState.ORDER_STATUS_CUSTOM_CANCELLED, 0, true);
                    }
                }
            }

            #region Delayed execution of callback

            /// <summary>
            /// Delegate type needed for BeginInvoke; its defaults match fire_order_state.
            /// </summary>
            delegate void fire_state(int id, EOrderState state, int timeout, bool need_remove, int qtyFilled = 0, double priceFilled = 0);

            /// <summary>
            /// With timeout 0 the report runs on the calling thread. Otherwise BeginInvoke queues
            /// it to a pool thread, which must take both locks before it sleeps for the timeout.
            /// </summary>
            void fire_order_state(int id, EOrderState state, int timeout, bool need_remove, int qtyFilled = 0, double priceFilled = 0)
            {
                fire_state call = fire_state_impl;
                if (timeout == 0) { call(id, state, timeout, need_remove, qtyFilled, priceFilled); return; }
                IAsyncResult res = call.BeginInvoke(id, state, timeout, need_remove, qtyFilled, priceFilled, null, null);
                if (timeout == 0) res.AsyncWaitHandle.WaitOne();
            }

            /// <summary>
            /// Takes this lock and m_fireStateLock and waits out the delay. It then passes the
            /// stored order's account, hash, quantity and prices together with the given fill data.
            /// Side is 1 for buy and 2 for sell, the same encoding OnOrderData uses. need_remove
            /// drops the order after the report.
            /// </summary>
            private void fire_state_impl(int id, EOrderState state, int timeout, bool need_remove, int qtyFilled, double priceFilled)
            {
                lock (this)
                lock (m_fireStateLock)
                {
                    // The delay runs while both locks are held, so other locked members of this
                    // control wait for it too.
                    Thread.Sleep(timeout);
                    OrderWithStop ord = this[id];
                    if (m_onOrderState != null)
                    {
                        m_onOrderState(ord.Account, ord.SymbolHash, id, ord.Quantity, qtyFilled, ord.IsBuy ? 1 : 2, ord.PriceLimit, ord.PriceStop, priceFilled, (int)state);
                    }
                    if (need_remove) Remove(id);
                }
            }

            #endregion Delayed execution of callback
        }

        /// <summary>
        /// Created in the constructor and wired to UnsubscribeRealTime and PlaceOrder.
        /// </summary>
        OrdersWithStopControl m_orders_with_stop;

        #endregion Orders With Stop

        #region Constant timeouts

        /// <summary>
        /// HTTP timeouts for make_request, in milliseconds. -1 means no timeout, as
        /// WebRequest.Timeout accepts, and is used for history and symbol search.
        /// </summary>
        const int timeout10 = 10 * 1000;
        const int timeout30 = 30 * 1000;
        const int timeoutInfinite = -1;
        
        #endregion Constant timeouts
        #region Constant ids

        /// <summary>
        /// Synthetic stop-order ids start just above this value, and CancelOrder treats any id
        /// above it as synthetic.
        /// </summary>
        const int StopOrders_FromID = 1000000000;

        #endregion Constant ids

        #endregion Internals
        #region On Events

        /// <summary>
        /// Callbacks stored by the Advise methods and invoked from the data handlers and the
        /// request methods.
        /// </summary>
        OnRealTimeImpl m_on_realtime = null;
        OnStatusLineImpl m_on_status_line = null;

        OnDomImpl m_on_dom = null;

        OnBalanceUpdate m_balance_updates = null;
        /// <summary>
        /// Last nonzero balance total; OnBalance reports it again when a record sums to 0. One
        /// value is kept for all accounts.
        /// </summary>
        double last_non_null_balance = 0.0;

        OnPosition m_position_updates = null;

        OnOrderState m_fire_order_state = null;

        OnTickHistory m_on_history_ticks = null;
        OnBarHistory m_on_history_bars = null;

        OnSymbolSearch m_on_symbol = null;

        #endregion On Events

        #region On Recover connection

        /// <summary>
        /// Gateway endpoints. Connect replaces these defaults, and every new TCP connection and
        /// HTTP request reads them.
        /// </summary>
        string m_tcp_host = "localhost"; // TCP
        int m_tcp_port = 5333;

        string m_http_host = "localhost"; // HTTP
        int m_http_port = 8333;

        /// <summary>
        /// connection_loss sets this; restore_connection or Disconnect clears it. While it is set,
        /// subscribe methods still record new entries but skip sending the request, and the retry
        /// loop keeps running. It is volatile because that loop reads it on another thread.
        /// </summary>
        volatile bool m_connectLossDetected = false;

        #endregion On Recover connection

        #region History Data Request

        /// <summary>
        /// Static caches of the last downloaded history. Ticks are keyed by request hash, with "_s"
        /// added for same-day requests, and bars by hash plus resolution text. parse_ticks and
        /// parse_bars clear and refill them on each download.
        /// </summary>
        static Dictionary<string, List<TickData>>   m_last_tickRequest_data = new Dictionary<string, List<TickData>>();
        static Dictionary<string, List<BarData> >   m_last_BarRequest_data = new Dictionary<string, List<BarData> >();
        
        /// <summary>
        /// One lock object per item id, so history requests for the same item run one at a time
        /// while different items can run in parallel.
        /// </summary>
        Dictionary<string, object> m_HData_locker = new Dictionary<string, object>(); // HistoryData lockers
        #endregion History Data Request

        #region Symbol search

        /// <summary>
        /// Serialises SearchSymbols calls.
        /// </summary>
        object m_search_locker = new object();
       
        #endregion Symbol search

        #region Symbol info

        /// <summary>
        /// Guards m_subscribtions and changes to m_connectLossDetected.
        /// </summary>
        object m_subcribes_lock = new object();
        /// <summary>
        /// Maps a symbol hash ("a.b.c" built from the gateway's three item fields) to its ticker
        /// code. OnPositionsData, OnOrderData and AddTicker fill it, and the first value stored for
        /// a hash stays. add_order_with_stop and SymbolByHash need an entry here.
        /// </summary>
        Dictionary<string, string> TickersByHash = new Dictionary<string, string>();
        
        #endregion Symbol info

        #region Trace in log file

        bool m_log_server;
        bool m_log_prices;
        bool m_log_answers;

        #endregion Trace in log file

        #region Test Order Quantity config
        
        /// <summary>
        /// When positive, PlaceOrder sends an order of exactly this size with quantity 0; -1 leaves
        /// every size as given.
        /// </summary>
        int m_test_qty = -1;

        #endregion Test Order Quantity config

        #region GMT <-> CET
        /// <summary>
        /// Hours from GMT to CET and back, defaulting to standard time. get_timezone_offset sets
        /// them to 2 and -2 when daylight saving is in force at construction.
        /// </summary>
        int GMT_2_CET = 1;
        int CET_2_GMT = -1;
        TimeZoneInfo m_cet = null;
        #endregion GMT <-> CET


        #region Codes erorr

        /// <summary>
        /// Static counter for failed order ids. Each non-stop PlaceOrder call pre-decrements it, so
        /// failures across all instances return distinct negative ids: -1, -2, -3 and so on.
        /// </summary>
        static int invalid_id = 0;
        /// <summary>
        /// Broker rejection codes mapped to their descriptions. try_parse_error appends the
        /// description when the code in an error answer is listed here.
        /// </summary>
        static Dictionary<string, string> ErrorCodes = new Dictionary<string, string>()
        {
            {"GENE",        "generic error"},
            {"MITE",        "the item parameter is malformed (e.g. it is not passed or is not in the form borsa.mercato.idTitolo. This error is returned if the item was composed of a number of parameters different from 3)"},
            {"BNE",         "attribute borsa of the parameter item is null or an empty string"},
            {"MNE",         "attribute mercato of the parameter item is null or an empty string"},
            {"ITNE",        "attribute idTitolo of the parameter item is null or an empty string"},
            {"ITE",         "the couple formed by the attributes borsa and mercato of the item parameter takes a value that is not among those admitted"},
            {"TITE",        "the financial instrument on which you want to work there (or rather, the attribute idTitolo associated to the pair borsa.mercato doesn’t match any financial instrument)"},
            {"ANE",         "the parameter action is not passed or is valued on the empty string"},
            {"TAE",         "the parameter action takes a value that does not fall in those admitted"},
            {"QNE",         "the parameter qr is not passed or is valued on the empty string"},
            {"QTE",         "the parameter qr assumes a non numeric value"},
            {"TQE",         "the parameter tipoQ takes a value that does not fall in those admitted"},
            {"TPNE",        "the parameter tipoPrezzo is not passed or is valued on the empty string"},
            {"TPE",         "the parameter tipoPrezzo takes a value that does not fall in those admitted"},
            {"PNE",         "the parameter prezzo is not passed or is valued an empty string"},
            {"PRE",         "the parameter prezzo assumes a non-numeric value"},
            {"FNE",         "the parameter fase is valued an empty string"},
            {"TFE",         "the parameter fase takes a value that does not fall in those admitted"},
            {"ECE",         "unable to submit the order on the specified instrument because it is subject to a conflict of interest"},
            {"RWCE",        "the parameter conto was passed but not the parameter rubrica (or has been passed but has been enhanced to empty string)"},
            {"CWRE",        "the parameter rubrica has been passed but not the parameter conto (or has been passed but has been enhanced to empty string)"},
            {"RCE",         "parameters conto and rubrica are enhanced both empty string (or, rather, the parameters have been passed but are not valued)"},
            {"ICE",         "the parameter conto takes a value that does not fall under the deposits associated with the user"},
            {"IRE",         "the parameter rubrica assumes a value that does not fall under the accounts associated with the user deposit"},
            {"DCOE",        "the user is not allowed to operate through T3 OPEN on the deposit passed as a parameter"},
            {"PMAE",        "error triggered when there are problems in the calculation of the price margins. It’s an internal error of T3 OPEN, the cause is not attributable to the parameters passed from client"},
            {"QME",         "error triggered when there are problems with the back-end of BridaRo and it was not possible to retrieve the necessary values. It’s an internal error of T3 OPEN, the cause is not attributable to the parameters passed from the client"},
            {"SLPE",        "the parameter sl_prezzo assumes a non-numeric value"},
            {"SLPNE",       "the parameter sl_prezzo is valued an empty string (or, rather, the parameter has been passed but is not set)"},
            {"TPPE",        "the parameter tp_prezzo assumes a non-numeric value"},
            {"TPPNE",       "the parameter tp_prezzo is valued an empty string (or, rather, the parameter has been passed but is not set)"},
            {"STWFE",       "the parameter flagTAH was passed (regardless of how it was valued), but not the parameter sl_prezzo and / or tp_prezzo (or have been passed but not enhanced)"},
            {"STFNE",       "the parameter flagTAH was not passed"},
            {"STFE",        "the parameter flagTAH takes a value that does not fall in those admitted to or is valued empty string (or, rather, the parameter has been passed but is not set)"},
            {"STNE",        "the parameter sl_tp_notify takes a value that does not fall in those admitted to or is valued empty string (or, rather, the parameter has been passed but is not set)"},
            {"STWNE",       "the parameter sl_tp_notify was passed (regardless of how it was valued), but not the parameter sl_prezzo and / or tp_prezzo (or have been passed but not enhanced)"},
            {"DCWDPE",      "the parameter der_pr was passed but not the parameter der_cond (or the past but has been enhanced to empty string)"},
            {"DPWDCE",      "the parameter der_cond was passed but not der_pr (or the past but has been enhanced to empty string)"},
            {"DPDCNE",      "the parameters der_pr and der_cond are enhanced to empty string (or, rather, the parameters have been passed but are not valued)"},
            {"DCE",         "the parameter der_cond takes a value that does not fall in those admitted"},
            {"DPE",         "the parameter der_pr assumes a non-numeric value"},
            {"ADE",         "when there are error triggered problems with authorization for access the back-end of BridaRo (e.g. invalid session). It’s an internal error of T3 OPEN, the cause is not attributable to the parameters passed from the client"},
            {"SVCE",        "internal service error for entering orders of the back-end of BridaRo, the cause is not attributable to the parameters passed from client"},
            {"HPE",         "error triggered when there are connection problems (HTTP) to the back-end of BridaRo. It’s an internal error of T3 OPEN, the cause is not attributable to the parameters passed from the client"},
            {"SRVE",        "error triggered when the back-end of BridaRo fails because of invalid parameters, such as the value of the parameter is invalid"},
            {"UAE",         "error triggered when the user aborts the order entry from the specific summary dialog"},
            {"LRE",         "error triggered when an user reaches the maximum number (60) of requests per minutes made to the services exposed by T3 OPEN to submit general and conditional orders"},
            {"IPAE",        "not allowed to enter orders from remote clients"},
            {"NRE",         "if the financial instrument is nominative the parameter rubrica can not assume the value 00000 (joint account). This type of error appears only in the presence of a deposit with more than one account"},
            {"DEDE",        "the user has not enabled to submit orders of foreign derivatives: you can enable the operation on foreign derivatives in the section \" Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi \" on site www.bridaro.it"},
            {"DEDCE",       "the user has not enabled the placing of orders of foreign derivatives. To complete the authorization to send the contract and activate the service in the \"Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi\""},
            {"DEDKE",       "for this operation, it is necessary to have a high level of knowledge and experience: you can change the answers to the questionnaire online in the \"Costi e attivazioni > Documenti > Questionario Mifid\" on site www.bridaro.it"},
            {"DEDOE",       "the user has not enabled to submit orders of foreign derivatives: you can enable the operation on foreign derivatives in the section \"Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi\" on site www.bridaro.it"},
            {"DIDE",        "the user has not enabled to submit orders on derivatives"},
            {"DIDCE",       "users are not authorized the placing of orders of derivatives. to complete the qualification "},
            {"DIDKE",       "for this you need a high level of knowledge and experience, you can change the answers to the questionnaire online in the \"Costi e attivazioni > Documenti > Questionario Mifid\" sul sito www.bridaro.it"},
            {"DIDOE",       "the user has not enabled the placing of orders of derivatives, derivatives enable the operation of section \"Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi\" on site www.bridaro.it"},
            {"ISDE",        "the user has not enabled to submit orders on Isoalpha options"},
            {"ISDCE",       "the user has not enabled to submit orders on Isoalpha options. To complete the authorization to send the contract and activate the service in the \"Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi\""},
            {"ISDKE",       "for this operation, it is necessary to have a high level of knowledge and experience: you can change the answers to the questionnaire online here \"Costi e attivazioni > Documenti > Questionario Mifid\" on site www.bridaro.it"},
            {"ISDOE",       "the user has not enabled to submit orders on Isoalpha options, enable the operation on the Isoalpha options in the section \"Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi\" on site www.bridaro.it"},
            {"DINYDE",      "to operate intraday derivative Idem and/or foreign is needed to qualify as described in section \"Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi\" del sito www.bridaro.it. For further information contact the Call Center al the phone number 800 060 070"},
            {"LDE",         "the user has not enabled to submit orders"},
            {"LIEE",        "is not allowed to enter buy intraday orders on this financial instrument (foreign market)"},
            {"LIDE",        "is not allowed to enter buy intraday orders on this financial instrument"},
            {"LIDKE",       "the user has not enabled to submit buy intraday orders. To do this you must have a high level of knowledge and experience: you can change the answers to the questionnaire online here \"Costi e attivazioni > Documenti > Questionario Mifid\" on site www.bridaro.it"},
            {"LIDOE",       "the user is not authorized to submit buy intraday orders on this instrument"},
            {"LIVSDE",      "buy intraday orders must be valid till closing"},
            {"SIEE",        "is not allowed to enter sell intraday orders on this instrument (foreign market)"},
            {"SIDE",        "the user has not enabled to submit sell intraday orders on this instrument"},
            {"SIDKE",       "the user has not enabled to submit sell intraday orders. To do this you must have a high level of knowledge and experience: you can change the answers to the questionnaire online here \"Costi e attivazioni > Documenti > Questionario Mifid\" on site www.bridaro.it"},
            {"SIVSDE",      "sell intraday orders must be valid until closing"},
            {"SOEE",        "is not allowed to submit short overnight orders on this instrument (foreign market)"},
            {"SODKE",       "the user has not enabled to submit short overnight orders. For this feature, you must have a high level of knowledge and experience: you can change the answers to the questionnaire online here \"Costi e attivazioni > Documenti > Questionario Mifid\". In addition, you must have enabled the facility by the short operation in the section \"Costi e attivazioni > Servizi, strumenti e piattaforme > Attivazione altri servizi\". For further information contact the Call Center at the phone number 800 060 070"},
            {"SOVSDE",      "short overnight orders must be valid till closing"},
            {"CPE",         "the financial instrument can not be an ETF when using the platform in Cariparma mode"},
            {"STSDE",       "if the instrument is derived, you can not enter orders Stop Loss / Take Profit on sales transactions"},
            {"COINE",       "for derivatives (esters and Idem) account must be the joint account \"00000\""},
            {"MIFE",        "the order hasn’t passed the checks MiFID suitability"},
            {"SAHE",        "if the order was submitted during After Hours phase, the difference between the price entered and the reference must remain within the limits allowed"},
            {"BTAHE",       "the user has not enabled to open positions during the After Hours phase"},
            {"AVSDE",       "for orders in the market After Hours is not allowed to specify the validity date"},
            {"ISOME",       "conditional orders for derivatives of Italy (Stop Order) is not possible to specify the price type parameter \"best\""},
            {"ECSOLE",      "within Eurex and CME markets you can submit conditional orders on derivatives (Stop Order) only with the price type parameter \"best\""},
            {"VSDEDE",      "within Eurex and CME markets you can submit conditional orders on derivatives (Stop Order) only with the price type parameter \"best\""},
            {"VSDTE",       "for orders valid up to date the date the option \"TON\" (fill or kill) is not allowed"},
            {"VSDEE",       "for the Italian market the price option \"EEC\" (execute and cancel) is allowed only for valid until closing orders"},
            {"ECCE",        "with foreign markets the only market phase allowed is CC (continua)"},
            {"EECE",        "with foreign markets is not allowed the price option EC (execute anyway)"},
            {"EVSDE",       "with foreign markets it is permitted only to submit orders valid until closing"},
            {"DCMBECE",     "for purchase orders, the price of the trigger condition must be greater than or equal to the last / bid / ask current"},
            {"DCMSECE",     "for sales orders, the price of the trigger condition must be less than or equal to the last / bid / ask current"},
            {"NQE",         "the amount entered must be greater than zero"},
            {"NPE",         "the submitted price must be greater than zero"},
            {"PNTE",        "the price submitted don’t respect the tick rules"},
            {"PSE",         "the price submitted exceeds the maximum deviation from the expected market"},
            {"PSSE",        "the price inserited exceeds the maximum deviation allowed for sell intraday orders and orders short overnight"},
            {"SLMPBE",      "the price of Stop Loss with purchase orders must be less than the price order (or the last price in the case of orders \"best\")"},
            {"SLMPSE",      "the price of Stop Loss with sell orders must be greater than the order price (or the last price in the case of orders \"best\")"},
            {"TPMPBE",      "the price of Take Profit with purchase orders must be greater than the limit order price (or the last price in the case of orders \"best\")"},
            {"TPMPSE",      "the price of Take Profit with sale orders must be less than the order price (or the last price in the case of orders \"best\")"},
            {"MCTVE",       "the value of the transaction exceeds the maximum value set"},
            {"NTOOTE",      "you can not use the quantity parameter TON (fill or kill) with bonds or government bonds"},
            {"NTEE",        "you can not use the quantity parameter TON (fill or kill) with this title"},
            {"NEEE",        "you can not use the quantity parameter TON (fill or kill) with this title"},
            {"NEIE",        "you can use the parameter EEC (execute and cancel) with derivatives"},
            {"NAIE",        "you can not submit orders during the phase After Hours on derivatives"},
            {"LME",         "the amount entered does not comply with the minimum lot size associated with the financial instrument"},
            {"NANOOTE",     "you can not submit orders during the phase asta/sottoscrizione on securities that are not bonds or government bonds"},
            {"NSNOOTE",     "you can not submit orders during the phase asta/sottoscrizione on securities that are not bonds or government bonds"},
            {"NSTTDOAE",    "you can not submit orders Stop Loss/Take Profit on instruments traded on the OTC market or Akros IS"},
            {"TQOAE",       "you can not submit orders on the OTC market or securities belonging to the AKIS with quantity parameter TON (fill or kill)"},
            {"TPOAE",       "you can not submit orders or securities belonging to the OTC market with AKIS price parameter that is not \"best\" or \"limit\""},
            {"OAME",        "you can not submit intraday orders on OTC and AKIS markets"},
            {"3SYS",        "order refused, generic error"},
            {"3CAS",        "insufficient liquidity to execute the operation"},
            {"3SHA",        "sale not allowed because the amount exceeds the amount available in portfolio long"},
            {"NSHL",        "short sales not permitted because the instrument is already present in portfolio long. To make a short sale is first necessary to provide for the closure of the long portfolio position"},
            {"NSHP",        "short selling is not allowed in the facility were placed purchase orders on the same title. To make a short sale facility will be necessary to withdraw the pending purchase orders"},
            {"NSCP",        "purchase is not allowed because short overnight orders were submitted on the same instrument. To submit this order is necessary to revoke the pending short overnight orders"},
            {"NSCT",        "purchase is not permitted because the submitted quantity exceeds the amount needed to close the short overnight position"},
            {"NSHB",        "short overnight is not allowed on this instrument"},
            {"3SBH",        "submission orders with margin is blocked, refer to the timetable on the \"Manuale operativo\""},
            {"NSHS",        "unable to define Stop Loss / Take Profit as a closing order for short overnight position"},
            {"NSHA",        "user not authorized to short overnight"},
            {"NSHO",        "short overnight is not allowed because the ctv exceeds the maximum allowable (500,000 €)"},
            {"NSHQ",        "short selling not permitted because it exceeds the amount currently available"},
            {"NMB",         "submission of orders with margins is not allowed on this instrument. For a list of titles marginalized see the guide on the site www.bridaro.it or call the Call Center at the phone number 800 060 070"},
            {"3MBH",        "submission of intraday orders is blocked. Inspect the trading hours in the \"Guida alla marginazione intraday\" available on www.bridaro.it within the section \"Analisi, formazione e alert > Tutorial e formazione\""},
            {"NMQ",         "operation is not allowed because the order exceeds the maximum allowed ctv € 500,000"},
            {"EXCLUDED",    "the instrument has been excluded from bargaining. For more information, contact the Call Center of BridaRo"},
            {"EXCLUDED_USER","user not authorized to submit orders on this instrument. For more information, contact the Call Center of BridaRo"},
            {"EXCLUDED_AH", "the user is not allowed to open positions during the After Hours phase. For more information, contact the Call Center of BridaRo"},
            {"CLO",         "submission of orders is not currently permitted"},
            {"NGMD",        "submission orders on derivatives is not currently permitted"},
            {"3PSL",        "purchase is not permitted as the quantity released exceeds the amount available in the short portfolio. To take a position opposite sign you must first ensure the closure of the short position in portfolio"},
            {"3PLS",        "sale is not permitted as the quantity released exceeds the amount available in the long portfolio. To take a position opposite sign you must first ensure the closure of the long position in portfolio"},
            {"3POR",        "submission of order is not allowed because there are pending orders with opposite action on the same financial instrument"},
            {"SHIS",        "short overnight operation not permitted because there are pending orders or positions in the portfolio of options on shares of this title as the underlying"},
            {"ISSH",    "you can not do because there are pending orders or short positions in the portfolio of options on the underlying constituents of the share option"},
            {"3NAP",    "submission of orders by T3 OPEN on the specified deposit has been blocked on server side"},
            {"3DAP",    "submission of orders by T3 OPEN has been blocked on server side"},
            {"3NOP",    "submission of orders has been blocked on server side to all clients"}
        };

        #endregion Codes erorr

        #region API Wrapper

        /// <summary>
        /// Reads the log settings, wires the stop-order control to UnsubscribeRealTime and
        /// PlaceOrder, and computes the CET offset. No connection is made until Connect.
        /// </summary>
        public BridaRoWrapper()
        {
            need_log();
            m_orders_with_stop = new OrdersWithStopControl(UnsubscribeRealTime, PlaceOrder);
            get_timezone_offset();
        }

        /// <summary>
        /// Reads three settings; if none are returned or the first is empty, logging stays off.
        /// Values are compared case-insensitively with "yes". Any exception is traced and leaves
        /// the flags unchanged.
        /// </summary>
        private void need_log()
        {
            try
            {
                string[] log_props = null;
                Utils.ReadSettings(new string[] { Utils.PropName_LogBrokerPrices, Utils.PropName_LogAnswers, "TestQty" }, ref log_props);

                if (log_props == null || string.IsNullOrEmpty(log_props[0])) return; // default OFF

                m_log_prices = log_props[0].ToLower() == "yes";
                m_log_answers = log_props[1].ToLower() == "yes";

                Trace.TraceInformation("Constructor. Initial registry values: {0} = {1}, {2} = {3}",
                                        Utils.PropName_LogBrokerPrices, m_log_prices,
                                        Utils.PropName_LogAnswers, m_log_answers);
            } 
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Stores the TCP and HTTP endpoints and then probes both; the result says which of the two
        /// answered.
        /// </summary>
        public IxteTo.Common.EConnectionStates Connect(string IP, int port, string httpIP, int httpPort)
        {
            apply(IP, port, httpIP, httpPort);

            return connect_impl();
        }

        /// <summary>
        /// Opens a throwaway TCP connection only to test it, disposes it, then queries the HTTP
        /// status service. Both up gives CONNECTED, TCP only gives CONNECTED_API, HTTP only gives
        /// CONNECTED_DATA_FEED, and neither gives DISCONNECTED. restore_connection retries until it
        /// gets CONNECTED.
        /// </summary>
        private IxteTo.Common.EConnectionStates connect_impl()
        {
            Trace.TraceInformation("Connect to {0}:{1}. Http requests to {2}:{3}", m_tcp_host, m_tcp_port, m_http_host, m_http_port);
            TcpSocketConnection conn = new TcpSocketConnection(m_tcp_host, m_tcp_port, null, connection_loss);
            

            EConnectionStates res = EConnectionStates.CONNECTION_STATE_DISCONNECTED;
            try
            {
                bool check_tcp = conn.CheckConnect();
                conn.Dispose();
                bool check_http = CheckConnect();

                res = check_tcp ?
                    check_http ? EConnectionStates.CONNECTION_STATE_CONNECTED :
                                 EConnectionStates.CONNECTION_STATE_CONNECTED_API :
                    check_http ? EConnectionStates.CONNECTION_STATE_CONNECTED_DATA_FEED :
                                 EConnectionStates.CONNECTION_STATE_DISCONNECTED;
            }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
            Trace.TraceInformation("Connection result = {0}", res);
            return res;
        }

        public void TraceInfo(string info)
        {
            Trace.TraceInformation("From service point: {0}", info);
        }

        /// <summary>
        /// Tears down every subscription whatever its count. Each connection, including a
        /// time-and-sales connection where present, is sent its unsubscribe command and disposed.
        /// Clearing m_connectLossDetected also ends a running retry loop at its next check.
        /// </summary>
        public void Disconnect()
        {
            Trace.TraceInformation("Disconnect");
            lock (m_subcribes_lock)
            {
                foreach (KeyValuePair<string, SubscribeValue> subs in m_subscribtions)
                {
                    subs.Value.m_subscribe.connect_loss_inactivate();
                    subs.Value.m_subscribe.Send("function=unsubscribe");
                    subs.Value.m_subscribe.Dispose();
                    if (subs.Value.m_subscribeEx == null) continue;
                    subs.Value.m_subscribeEx.connect_loss_inactivate();
                    subs.Value.m_subscribeEx.Send("function=unsubscribe_time_sales");
                    subs.Value.m_subscribeEx.Dispose();
                }
                m_subscribtions.Clear();
                m_connectLossDetected = false;
            }
        }

        /// <summary>
        /// m_format is static, so setting the separator here applies to every instance.
        /// </summary>
        private void apply(string IP, int port, string httpIP, int httpPort)
        {
            m_tcp_host = IP;
            m_tcp_port = port;
            m_http_host = httpIP;
            m_http_port = httpPort;
            m_format.NumberDecimalSeparator = ".";
        }


        #endregion API Wrapper

        #region Real-Time

        #region Common methods

        /// <summary>
        /// Reference-counted. The first caller for a key opens two TCP connections: one for quotes,
        /// handled by OnRealTime, and one for time and sales, handled by OnRealTimeEx. Later
        /// callers only raise m_count. Example: symbol "ABC", exchange "X" and id "X.Y.1" give the
        /// key "subscribeABCXX.Y.1".
        /// </summary>
        public void SubscribeRealTime(string symbol, string exchange, string id)
        {
            Trace.TraceInformation("Subscribe to {0}-{1}-{2}", symbol, exchange, id);
            lock (m_subcribes_lock)
            {
                string key = subscribe_key(symbol, exchange, id);

                if (check_subscribtions(key)) return;

                SubscribeValue val = new SubscribeValue(new TcpSocketConnection(m_tcp_host, m_tcp_port, OnRealTime, connection_loss),
                                                        new TcpSocketConnection(m_tcp_host, m_tcp_port, OnRealTimeEx, connection_loss), 1);
                m_subscribtions.Add(key, val);

                // During a connection loss the entry is kept, but no request is sent.
                if (m_connectLossDetected == true) return;

                // This field order fixes the index constants above: the item hash plus these nine
                // fields make the 10 fields OnRealTime expects.
                val.m_subscribe.Send("function=subscribe|item=" + id + "|schema=ask;bid;ask_size;bid_size;open_price;day_high;day_low;last_price;trade_volume");
                val.m_subscribeEx.Send("function=subscribe_time_sales|item=" + id);
            }
        }

        /// <summary>
        /// Decrements the key's count and closes both connections only when the count reaches zero.
        /// Quote entries hold both connections because SubscribeRealTime creates them in pairs.
        /// Errors are traced, not thrown.
        /// </summary>
        public void UnsubscribeRealTime(string symbol, string exchange, string id)
        {
            Trace.TraceInformation("UnSubscribe from {0}-{1}-{2}", symbol, exchange, id);
            try
            {
                lock (m_subcribes_lock)
                {
                    string key = subscribe_key(symbol, exchange, id);
                    SubscribeValue val;
                    if (check_subscribtions_ex(key, out val))
                    {
                        val.m_subscribe.connect_loss_inactivate();
                        val.m_subscribe.Send("function=unsubscribe");
                        val.m_subscribe.Dispose();

                        val.m_subscribeEx.connect_loss_inactivate();
                        val.m_subscribeEx.Send("function=unsubscribe_time_sales");
                        val.m_subscribeEx.Dispose();

                        m_subscribtions.Remove(key);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("UnsubscribeRealTime exception: {0}", ex.Message);
            }
        }
        #endregion Common methods

        #region DOM methods

        /// <summary>
        /// Depth is keyed by the caller's id, not by the symbol, so two ids on one symbol get
        /// separate connections. The id is handed to the connection so that OnDOM knows which
        /// snapshot and which callback target a record belongs to.
        /// </summary>
        public void SubscribeDOM(int id, string symbolHash) // subscription on the symbol specified by idTitolo
        {
            lock (m_subcribes_lock)
            {
                Trace.TraceInformation("Subscribe DOM {0}, id = {1}", symbolHash, id);
                string key = subscribe_key("", "DOM", id.ToString());

                if (check_subscribtions(key)) return;

                SubscribeValue val = new SubscribeValue(new TcpSocketConnection(m_tcp_host, m_tcp_port, OnDOM, id, connection_loss), 1);
                m_subscribtions.Add(key, val);

                if (m_connectLossDetected == true) return;

                // The item hash, four fields for each of five levels and the last price make the
                // 22 fields OnDOM requires; level i sits at positions i*4+1 to i*4+4.
                val.m_subscribe.Send(string.Concat(
                    "function=subscribe|item=", symbolHash, "|schema=ask;bid;ask_size;bid_size;"
                                                                + "best_ask2;best_bid2;best_asiz2;best_bsiz2;"
                                                                + "best_ask3;best_bid3;best_asiz3;best_bsiz3;"
                                                                + "best_ask4;best_bid4;best_asiz4;best_bsiz4;"
                                                                + "best_ask5;best_bid5;best_asiz5;best_bsiz5;"
                                                                + "last_price;"));
            }
        }

        /// <summary>
        /// Uses the same count logic as UnsubscribeRealTime, with a single connection to close.
        /// </summary>
        public void UnsubscribeDOM(int id)
        {
            lock (m_subcribes_lock)
            {
                Trace.TraceInformation("Unsubscribe DOM id = {0}", id);
                string key = subscribe_key("", "DOM", id.ToString());
                SubscribeValue val;
                if (check_subscribtions_ex(key, out val))
                {
                    val.m_subscribe.Send("function=unsubscribe");
                    val.m_subscribe.Dispose();
                    m_subscribtions.Remove(key);
                }
            }
        }

        #endregion DOM methods

        #region Balance & Positions & Orders

        /// <summary>
        /// Not reference-counted: a second call for the same account returns without changing the
        /// count. The lambda captures account so that OnBalance knows which account a record
        /// belongs to.
        /// </summary>
        public void SubscribeBalanceUpdates(string account)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "Balance", account);
                if (m_subscribtions.ContainsKey(key)) return;

                SubscribeValue val = new SubscribeValue(new TcpSocketConnection(m_tcp_host, m_tcp_port, data => OnBalance(account, data), connection_loss), 1);
                m_subscribtions.Add(key, val);

                if (m_connectLossDetected == true) return;

                val.m_subscribe.Send("function=subscribe_portfolio_balance|item=" + account);
            }
        }

        /// <summary>
        /// One connection per account feeds OnPositionsData; repeated calls for the same account
        /// are ignored.
        /// </summary>
        public void SubscribePositionUpdates(string account)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "Positions", account);
                if (m_subscribtions.ContainsKey(key)) return;

                SubscribeValue val = new SubscribeValue(new TcpSocketConnection(m_tcp_host, m_tcp_port, OnPositionsData, connection_loss), 1);
                m_subscribtions.Add(key, val);

                if (m_connectLossDetected == true) return;

                val.m_subscribe.Send("function=subscribe_portfolio|item=" + account);
            }
        }

        /// <summary>
        /// One connection per account feeds OnOrderData, which also drives the stop-order
        /// bookkeeping; repeated calls are ignored.
        /// </summary>
        public void SubscribeOrderStates(string account)
        {
            lock (m_subcribes_lock)
            {
                string key = subscribe_key("", "OrdStatus", account);
                if (m_subscribtions.ContainsKey(key)) return;

                SubscribeValue val = new SubscribeValue(new TcpSocketConnection(m_tcp_host, m_tcp_port, OnOrderData, connection_loss), 1);
                m_subscribtions.Add(key, val);

                if (m_connectLossDetected == true) return;

                val.m_subscribe.Send("function=subscribe_orderbook|item=" + account);
            }
        }

        #endregion Balance & Positions & Orders

        #region Common code

        /// <summary>
        /// Adds a subscriber to an existing key and returns true; because the struct is copied, the
        /// incremented value is written back. Returns false for a new key.
        /// </summary>
        private bool check_subscribtions(string key)
        {
            if (m_subscribtions.ContainsKey(key))
            {
                SubscribeValue val;
                m_subscribtions.TryGetValue(key, out val);
                val.m_count++;
                m_subscribtions[key] = val;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes a subscriber. Example: a count of 2 becomes 1, is written back, and false is
        /// returned. A count of 1 becomes 0, and true is returned with the entry, which the caller
        /// then closes and removes. A missing key returns false.
        /// </summary>
        private bool check_subscribtions_ex(string key, out SubscribeValue value)
        {
            if (m_subscribtions.ContainsKey(key))
            {
                m_subscribtions.TryGetValue(key, out value);
                if ((--value.m_count) == 0) return true;
                m_subscribtions[key] = value;
            }
            value = new SubscribeValue();
            return false;
        }

        /// <summary>
        /// Disposes the main connection and drops the key regardless of its count.
        /// </summary>
        private void remove_sub_if_exist(string key)
        {
            if (m_subscribtions.ContainsKey(key))
            {
                m_subscribtions[key].m_subscribe.Dispose();
                m_subscribtions.Remove(key);
            }
        }

        /// <summary>
        /// Keys are plain concatenations behind a "subscribe" prefix. Callers put "DOM", "Balance",
        /// "Positions" or "OrdStatus" in the exchange slot to keep the kinds of subscription apart.
        /// </summary>
        private string subscribe_key(string symbol, string exchange, string id)
        {
            return "subscribe" + symbol + exchange + id;
        }
        #endregion Common

        #region Advise
        /// <summary>
        /// First-wins: a callback that is already set is kept, and a later value is ignored.
        /// </summary>
        public void AdviseRT(OnRealTimeImpl on_rt, OnStatusLineImpl on_sl)
        {
            if (m_on_realtime == null) m_on_realtime = on_rt;
            if (m_on_status_line == null) m_on_status_line = on_sl;
        }

        public void AdviseDOM(OnDomImpl on_dom)
        {
            m_on_dom = on_dom;
        }

        public void AdviseBalanceUpadates(OnBalanceUpdate updates)
        {
            m_balance_updates = updates;
        }

        public void AdvisePositionsUpadates(OnPosition updates)
        {
            m_position_updates = updates;
        }

        /// <summary>
        /// Forwards the same callback to the stop-order control so that its trigger and cancel
        /// messages reach the same channel.
        /// </summary>
        public void AdviseInfoChannel(OnMessage callback)
        {
            m_fromBridaRo_message = callback;
            m_orders_with_stop.AdviseInfoChannel(callback);
        }

        /// <summary>
        /// The stop-order control reports synthetic orders through the same callback that broker
        /// orders use.
        /// </summary>
        public void AdviseOrderStates(OnOrderState order_states)
        {
            m_fire_order_state = order_states;
            m_orders_with_stop.AdviseOrderStates(order_states);
        }

        public void AdviseOpenPLCallback(OnPositionPL callback)
        {
            m_positions.AdvisePositionsPL(callback);
        }
        #endregion Advise
        #region On Data

        /// <summary>
        /// Stores the latest position and, the first time a hash is seen, subscribes to its quotes
        /// so that onRTtick can value it.
        /// </summary>
        void update_position(string ticker, string exch, string hash, string account, int quantity, double avgPrice, string currency)
        {

            if (m_positions.UpdatePosition(hash, account, quantity, avgPrice, currency))
            {
                SubscribeRealTime(ticker, exch, hash);
            }
        }

        /// <summary>
        /// Unsubscribes only when the hash was actually held.
        /// </summary>
        void remove_position(string ticker, string exch, string hash)
        {
            if (m_positions.RemovePosition(hash)) UnsubscribeRealTime(ticker, exch, hash);
        }

        /// <summary>
        /// Handles quote records of exactly 10 fields. Ask and bid are each pushed to the realtime
        /// callback, the position P/L and the stop triggers. When a side fails to parse, the last
        /// stored value is pushed again if it is positive. The day fields then go through the
        /// status-line snapshot.
        /// </summary>
        void OnRealTime(string data)
        {
            if (m_log_answers && m_log_prices) Trace.TraceInformation("fromAPI (TCP): {0}", data);
            try
            {
                // One TCP read can carry several records separated by CRLF.
                string[] red_data = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (string message in red_data)
                {
                    string[] values = message.Split(new char[] { '|' });
                    if (values.Length != 10) continue;

                    double Ask = 0, Bid = 0;
                    string hash = values[0];

                    // Snapshots are created on first sight of a hash and kept after unsubscribing.
                    if (!m_rt_snapshots.ContainsKey(hash)) m_rt_snapshots.Add(hash, new RealTimeSnapshot());

                    RealTimeSnapshot rt = m_rt_snapshots[hash];

                    try
                    {
                        Ask = Double.Parse(values[1], m_format);
                        rt.Ask = Ask;      // for By request
                        #region Status Line
                        if (m_on_realtime != null)
                            m_on_realtime(hash, rt.Ask, 0, (int)ETickType.TICK_TYPE_ASK);
                        #endregion Status Line

                        #region Position Update
                        m_positions.onRTtick(hash, true, rt.Ask);
                        m_orders_with_stop.OnRTtick(hash, true, rt.Ask);
                        #endregion Position Update
                    }
                    catch (Exception)
                    {
                        // An empty or unparsable ask lands here. The previous ask is replayed if
                        // positive, so listeners and stop triggers still see that side.
                        try
                        {
                            if (rt.Ask > 0)
                            {
                                #region Status Line
                                if (m_on_realtime != null)
                                    m_on_realtime(hash, rt.Ask, 0, (int)ETickType.TICK_TYPE_ASK);
                                #endregion Status Line

                                #region Position Update
                                m_positions.onRTtick(hash, true, rt.Ask);
                                m_orders_with_stop.OnRTtick(hash, true, rt.Ask);
                                #endregion Position Update
                            }
                        }
                        catch (Exception) { }
                    }

                    try
                    {
                        Bid = Double.Parse(values[2], m_format);
                        rt.Bid = Bid;     // for By request
                        #region Status Line
                        if (m_on_realtime != null)
                            m_on_realtime(hash, rt.Bid, 0, (int)ETickType.TICK_TYPE_BID);
                        #endregion Status Line

                        #region Position Update
                        m_positions.onRTtick(hash, false, rt.Bid);
                        m_orders_with_stop.OnRTtick(hash, false, rt.Bid);
                        #endregion Position Update
                    }
                    catch (Exception)
                    {
                        try
                        {
                            if (rt.Bid > 0)
                            {
                                #region Status Line
                                if (m_on_realtime != null)
                                    m_on_realtime(hash, rt.Bid, 0, (int)ETickType.TICK_TYPE_BID);
                                #endregion Status Line

                                #region Position Update
                                m_positions.onRTtick(hash, false, rt.Bid);
                                m_orders_with_stop.OnRTtick(hash, false, rt.Bid);
                                #endregion Position Update
                            }
                        }
                        catch (Exception) { }
                    }

                    // STATUS LINE SERIES
                    double DayOpen = 0, DayHigh = 0, DayLow = 0, DayLast = 0;
                    // Day fields that fail to parse stay 0 and are passed to CheckValues as they
                    // are.
                    int DayVolume = 0;

                    if (!m_sl_snapshots.ContainsKey(hash)) m_sl_snapshots.Add(hash, new StatusLineSnapshot());
                    StatusLineSnapshot sl = m_sl_snapshots[hash];

                    try
                    {
                        DayOpen = Double.Parse(values[m_dOpen_idx], m_format);
                    }
                    catch (Exception) { }
                    try
                    {
                        DayHigh = Double.Parse(values[m_dHigh_idx], m_format);
                    }
                    catch (Exception) { }
                    try
                    {
                        DayLow = Double.Parse(values[m_dLow_idx], m_format);

                    }
                    catch (Exception) { }
                    try
                    {
                        DayLast = Double.Parse(values[m_dLast_idx], m_format);

                    }
                    catch (Exception) { }
                    try
                    {
                        DayVolume = int.Parse(values[m_dVolume_idx], m_format);

                    }
                    catch (Exception) { }

                    // The status-line callback runs only when CheckValues returns true. It
                    // receives the snapshot's stored values, not the freshly parsed locals.
                    if (sl.CheckValues(DayOpen,
                                       DayHigh,
                                       DayLow,
                                       DayLast,
                                       DayVolume) == true && m_on_status_line != null)
                    {
                        m_on_status_line(hash, sl.Open, sl.High, sl.Low, sl.Last, sl.Volume);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Handles time-and-sales records of exactly 4 fields and emits a TRADE tick with price and
        /// volume; the trade time field is not read. A record that fails to parse is skipped.
        /// </summary>
        void OnRealTimeEx(string data)
        {
            if (m_log_answers && m_log_prices) Trace.TraceInformation("fromAPI (TCP): {0}", data);

            string[] red_data = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string message in red_data)
            {
                string[] values = message.Split(new char[] { '|' });
                if (values.Length != 4) continue;

                string hash = values[m_symbol_idx];
                if (!m_rt_snapshots.ContainsKey(hash) && !String.IsNullOrEmpty(hash)) m_rt_snapshots.Add(hash, new RealTimeSnapshot());

                try
                {
                    double Trade = Double.Parse(values[m_trade_idx], m_format);
                    int Volume = int.Parse(values[m_trade_vol_idx]);

                    if (m_on_realtime != null)
                    {
                        m_on_realtime(hash, Trade, Volume, (int)ETickType.TICK_TYPE_TRADE);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Handles depth records of at least 22 fields for subscription id. A level's fields become
        /// -1 when missing or invalid, and Last keeps its previous value when its field fails. The
        /// callback receives the snapshot's own level list, the same instance on every update.
        /// </summary>
        void OnDOM(int id, string data)
        {
            if (m_log_answers) Trace.TraceInformation("fromAPI (TCP): {0}", data);

            try
            {
                string[] red_data = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (string message in red_data)
                {
                    string[] values = message.Split(new char[] { '|' });
                    if (values.Length < 22) continue;

                    try
                    {
                        DOMSnapshot snap = null;
                        try
                        {
                            if (!m_DOM_snapshots.ContainsKey(id))
                                m_DOM_snapshots.Add(id, new DOMSnapshot());

                            snap = m_DOM_snapshots[id];
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError("{0} OnDom1: {1}", DateTime.Now.ToString(), ex.Message);
                        }

                        // Example: level i = 1 reads ask, bid, ask size and bid size from
                        // positions 5, 6, 7 and 8.
                        for (int i = 0; i < DOMdepth; ++i)
                        {
                            double ask = -1.0, bid = -1.0;
                            int volA = -1, volB = -1;
                            try
                            {
                                ask = Double.Parse(values[i * 4 + 1], m_format);
                            }
                            catch (Exception) { }
                            try
                            {
                                bid = Double.Parse(values[i * 4 + 2], m_format);
                            }
                            catch (Exception) { }
                            try
                            {
                                volA = int.Parse(values[i * 4 + 3], m_format);
                            }
                            catch (Exception) { }
                            try
                            {
                                volB = int.Parse(values[i * 4 + 4], m_format);
                            }
                            catch (Exception) { }

                            snap.Update(i, ask, bid, volA, volB);
                        }

                        try
                        {
                            snap.Last = Double.Parse(values[21], m_format);
                        }
                        catch (Exception) { }

                        try
                        {
                            if (m_on_dom != null)
                                m_on_dom(id, snap.m_DOMlvls, snap.Last);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation("{0} Exception trying send DOM data by id = {1}: {2}", DateTime.Now.ToString(), id, ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("OnDOM exc 1:" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("OnDOM exc 2:" + ex.Message);
            }
        }

        /// <summary>
        /// Sums liquidity and investment for each record, counting empty fields as 0, and reports
        /// the total for account. Example: "1000.5" and "" give 1000.5, and a later record that
        /// sums to 0 reports 1000.5 again. m_balance_updates must be set.
        /// </summary>
        void OnBalance(string account, string balanceStr)
        {
            if (m_log_answers) Trace.TraceInformation("fromAPI (TCP): {0}", balanceStr);
            try
            {
                string[] red_data = balanceStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                foreach (string rec in red_data)
                {
                    string[] values = rec.Split(new char[] { '|' });
                    if (values.Length < 4) continue;

                    string currency = values[0];
                    double liquid = (values[1] == string.Empty || values[1].Length == 0 ? 0.0 : Double.Parse(values[1], m_format));
                    double investm = (values[2] == string.Empty || values[2].Length == 0 ? 0.0 : Double.Parse(values[2], m_format));
                    double amount = liquid + investm;
                    if (amount != 0.0) last_non_null_balance = amount;
                    m_balance_updates(account, last_non_null_balance);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("OnBalance exception: {0}.\nCallback string = {1}", ex.Message, balanceStr));
            }
        }

        /// <summary>
        /// Handles portfolio records of at least 14 fields. The hash is built from three item
        /// fields as "a.b.c", and its ticker is recorded once. A DELETE record reports quantity 0
        /// and unsubscribes. Any other record reports the parsed quantity and average price (each
        /// -1 if unparsable) and updates the stored position.
        /// </summary>
        void OnPositionsData(string posStr)
        {
            if (m_log_answers) Trace.TraceInformation("fromAPI (TCP): {0}", posStr);
            try
            {
                string[] red_data = posStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                foreach (string pos in red_data)
                {
                    string[] values = pos.Split(new char[] { '|' });
                    if (values.Length < 14) continue;

                    string account = values[(int)EPublishTransactionsSchema.PTF_ACCOUNT];
                    string hash = values[(int)EPublishTransactionsSchema.PTF_STOCK_PAR_BRN] + "." +
                                    values[(int)EPublishTransactionsSchema.PTF_STOCK_PAR_MKT] + "." +
                                    values[(int)EPublishTransactionsSchema.PTF_STOCK_PAR_ID];
                    if (!TickersByHash.ContainsKey(hash)) TickersByHash.Add(hash, values[(int)EPublishTransactionsSchema.PTF_STOCK_PAR_CODE]);

                    double avgPrice = -1.0;
                    try
                    {
                        avgPrice = Double.Parse(values[(int)EPublishTransactionsSchema.PTF_OPEN_PRICE], m_format);
                    }
                    catch (Exception) { }

                    if (values[(int)EPublishTransactionsSchema.PTF_ACTION] == "DELETE")
                    {
                        m_position_updates(account, hash, 0, avgPrice);
                        // The exchange argument is the hash up to the first '.', which matches the
                        // subscribe key that update_position built.
                        remove_position(TickersByHash[hash], hash.Split('.')[0], hash);
                        continue;
                    }
                    else
                    {
                        int quantity = -1;
                        try
                        {
                            quantity = int.Parse(values[(int)EPublishTransactionsSchema.PTF_QUANTITY], m_format);
                        }
                        catch (Exception) { }

                        m_position_updates(account, hash, quantity, avgPrice);
                        update_position(TickersByHash[hash], hash.Split('.')[0], hash, account, quantity, avgPrice, values[(int)EPublishTransactionsSchema.PTF_CURRENCY]);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
        /// <summary>
        /// Handles order-book records of at least 24 fields. Records with an unparsable order
        /// number or total quantity are skipped, and so are DEL actions. Other records store the id
        /// text and entry time for CancelOrder, map the state, drop partial FILLED messages and
        /// report the rest, routing them through the stop-order control first.
        /// </summary>
        void OnOrderData(string ordStr)
        {
            if (m_log_answers) Trace.TraceInformation("fromAPI (TCP): {0}", ordStr);
            try
            {
                string[] red_data = ordStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                foreach (string oData in red_data)
                {
                    string[] values = oData.Split(new char[] { '|' });
                    if (values.Length < 24) continue;

                    string account = values[(int)EPublishBookSchema.POF_RUBRICA];
                    int id = 0;
                    try
                    {
                        id = int.Parse(values[(int)EPublishBookSchema.POF_ORDER_NUMBER], m_format);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // Keyed by the parsed number, but the value is the raw text, which CancelOrder
                    // sends back.
                    StrIDByOrderID[id] = values[(int)EPublishBookSchema.POF_ORDER_NUMBER];

                    string hash = values[(int)EPublishBookSchema.POF_STOCK_PAR_BRN] + "." +
                                    values[(int)EPublishBookSchema.POF_STOCK_PAR_MKT] + "." +
                                    values[(int)EPublishBookSchema.POF_STOCK_PAR_ID];
                    if (!TickersByHash.ContainsKey(hash)) TickersByHash.Add(hash, values[(int)EPublishBookSchema.POF_STOCK_PAR_CODE]);

                    if (values[(int)EPublishBookSchema.POF_ACTION] == "DEL") continue; // not fired, but remains in Asix depth list

                    // 1 is buy and 2 is sell, the same encoding fire_state_impl uses for synthetic
                    // orders.
                    int action = m_OrderBuyActions.Contains( values[(int)EPublishBookSchema.POF_ACTION] ) ? 1 : 2;
            
                    if (ExecTimeByOrderID.ContainsKey(id)) ExecTimeByOrderID[id] = values[(int)EPublishBookSchema.POF_ENTRY_TIME];
                    else ExecTimeByOrderID.Add(id, values[(int)EPublishBookSchema.POF_ENTRY_TIME]);

                    int qTotal = 0;
                    try
                    {
                        qTotal = int.Parse(values[(int)EPublishBookSchema.POF_QTY_IN], m_format);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    int qFilled = 0;
                    try
                    {
                        qFilled = int.Parse(values[(int)EPublishBookSchema.POF_EXECUTED_QTY], m_format);
                    }
                    catch (Exception) { }

                    double priceLimit = 0;
                    try
                    {
                        priceLimit = Double.Parse(values[(int)EPublishBookSchema.POF_LIMIT_PRICE], m_format);
                    }
                    catch (Exception) { }

                    double priceSOpitional = 0;
                    try
                    {
                        priceSOpitional = Double.Parse(values[(int)EPublishBookSchema.POF_ACTIVATION_PRICE], m_format);
                    }
                    catch (Exception) { }
                    // Unknown states map to ORDER_STATUS_UNKNOWN and are still reported.
                    EOrderState state = ToOrderState(values[(int)EPublishBookSchema.POF_STATE]);

                    Trace.TraceInformation("m_fire_order_state({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9})", account, hash, id, 
                        qTotal, qFilled, action, priceLimit, 0, priceSOpitional, state);
                     
                    if (ignore_dublicated_filled_state(state, qTotal, qFilled) == false)
                    {
                        // A true result means the record belonged to a triggered stop order and
                        // was already reported under its synthetic id. Here the stop-price slot is
                        // 0.0, and the activation price goes in the slot that fire_state_impl uses
                        // for the fill price.
                        if (m_orders_with_stop.CheckStopOrderFireStateImpl(id, state, qFilled, priceSOpitional) == false) // not fired yet, fire here
                            m_fire_order_state(account, hash, id, qTotal, qFilled, action, priceLimit, 0.0, priceSOpitional, (int)state);
                    }
                    else Trace.TraceInformation("State ignored! (dublicate fill message)");
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Maps the gateway's state strings; matching is exact and case-sensitive.
        /// </summary>
        EOrderState ToOrderState(string state)
        {
            if (state == "IN_CANCELLAZIONE") return EOrderState.ORDER_STATUS_CANCELLING;
            else if (state == "CANCELLATO") return EOrderState.ORDER_STATUS_CUSTOM_CANCELLED;
            else if (state == "IMMESSO") return EOrderState.ORDER_STATUS_OPEN;
            else if (state == "P_ESEGUITO") return EOrderState.ORDER_STATUS_PARTIALLY_FILLED;
            else if (state == "ESEGUITO") return EOrderState.ORDER_STATUS_FILLED;
            else if (state == "INESEGUITO") return EOrderState.ORDER_STATUS_CUSTOM_REJECTED;

            Trace.TraceError(string.Format("Unknown order state {0}", state));
            return EOrderState.ORDER_STATUS_UNKNOWN;
        }

        /// <summary>
        /// Example: a FILLED message with 60 of 100 filled is dropped, while 100 of 100 passes.
        /// Other states pass whatever the quantities.
        /// </summary>
        bool ignore_dublicated_filled_state(EOrderState state, int qTotal, int qFilled)
        {
            return state == EOrderState.ORDER_STATUS_FILLED && qFilled < qTotal;
        }
        #endregion On Data
        #endregion Real-Time

        #region History & Symbol info
        #region Common

        /// <summary>
        /// Form with no query parameters.
        /// </summary>
        private string[] make_request(string _servise, int timeout)
        {
            return make_request(_servise, timeout, null);
        }

        private string[] make_request(string _servise, int timeout, params KeyValuePair<string, string>[] _params)
        {
            StringBuilder request = new StringBuilder("http://" + m_http_host + ":" + m_http_port + "/T3OPEN/" + _servise);

            if (_params != null && 0 < _params.Length)
            {
                request.Append("?");
                // Empty before the first pair and "&" after it, so no separator leads the query.
                string and = "";
                foreach (KeyValuePair<string, string> param in _params)
                {
                    request.Append(and);
                    request.Append(param.Key);
                    request.Append("=");
                    request.Append(param.Value);
                    and = "&";
                }
            }

            try
            {
                Trace.TraceInformation("toAPI (http): {0}", request);
                WebRequest webRequest = WebRequest.Create(request.ToString());

                webRequest.Timeout = timeout;
                webRequest.Method = "GET";

                WebResponse webResponse = webRequest.GetResponse();
                using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string data = streamReader.ReadToEnd();
                    if (m_log_answers) Trace.TraceInformation("fromAPI (http): {0}", data);
                    // Splitting on both '\r' and '\n' with empty entries removed turns CRLF line
                    // ends into plain lines with no blanks.
                    return data.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
            // Callers read an empty array as no answer. PlaceOrder and CancelOrder index [0]
            // inside try blocks, so an empty answer throws there and takes their failure path.
            return new string[0];
        }

        /// <summary>
        /// The HTTP half of connect_impl: healthy only if the status service answers within 10 s
        /// and its first line contains "outcome=OK".
        /// </summary>
        private bool CheckConnect()
        {
            try
            {
                string[] res = make_request("http_server_status", timeout10);
                if (res.Length == 0) return false;
                return res[0].Contains("outcome=OK");
            }
            catch (Exception) 
            {
                return false;
            }
        }

        #endregion Common
        #region Times & TimeZone

        /// <summary>
        /// Looks up the Windows zone id "Central Europe Standard Time" and sets the offsets from
        /// whether daylight saving applies now. If the zone is missing, the offsets stay 1 and -1
        /// and m_cet stays null.
        /// </summary>
        void get_timezone_offset()
        {
            try
            {
                TimeZoneInfo cet = TimeZoneInfo.FindSystemTimeZoneById("Central Europe Standard Time");
                GMT_2_CET = cet.IsDaylightSavingTime(DateTime.Now) ? 2 : 1;
                CET_2_GMT = -GMT_2_CET;
                m_cet = cet;
            }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
        }

        /// <summary>
        /// Offset for a given CET timestamp, so summer history uses 2 even if the wrapper started
        /// in winter. Without m_cet it falls back to the offset fixed at construction.
        /// </summary>
        private int cet_offset(DateTime cet_time)
        {
            if (m_cet == null) return GMT_2_CET;
            return m_cet.IsDaylightSavingTime(cet_time) ? 2 : 1;
        }
        #endregion Time & TimeZone
        #region Bar & Tick

        /// <summary>
        /// Returns the frequency text the history service takes and, through days_back, a negative
        /// day count for the start date. Examples: 5 minutes gives "5M" and -30, 30 minutes gives
        /// "30M" and -90, hourly gives "60M" and -90, and daily gives "1D" and -3650. Minute sizes
        /// 2, 4 and unlisted sizes leave 0, so data starts today. Other resolutions return the enum
        /// name followed by size.
        /// </summary>
        private string get_resolution(Resolution resolution, int size, out int days_back)
        {
            days_back = 0;
            switch (resolution)
            {
                case Resolution.RESOLUTION_MINUTE:
                    switch (size) {
                        case 1: days_back = -15; break;
                        case 3: days_back = -15; break;
                        case 5: days_back = -30; break;
                        case 15: days_back = -30; break;
                        case 30: days_back = -90; break;
                        case 2: case 4: break;
                    }
                    return size.ToString() + "M";

                case Resolution.RESOLUTION_HOURLY:    days_back = -90; 
                    return "60M";
                case Resolution.RESOLUTION_DAILY:     days_back = -3650; // 10 years
                    return "1D";
            }
            return resolution.ToString() + size.ToString();
        }

        /// <summary>
        /// Request hash for the history caches: symbol, exchange and id concatenated with no
        /// separator.
        /// </summary>
        private string get_hash(string symbol, string exchange, string id)
        {
            return symbol + exchange + id;
        }

        #endregion Bar & Tick
        #region Callbacks setup
        public void AdviseOnHistoryTick(OnTickHistory callback)
        {
            m_on_history_ticks = callback;
        }

        public void AdviseOnHistoryBar(OnBarHistory callback)
        {
            m_on_history_bars = callback;
        }
        #endregion Callbacks
        #region Requests

        /// <summary>
        /// Answers a history request through the tick or bar callback with cached data filtered to
        /// from..to, downloading first only when the cache does not reach to. A per-id lock
        /// serialises requests for the same id.
        /// </summary>
        public void RequestHistory(string symbol, string exchange, string id, int reqId, Resolution res, int size, DateTime from, DateTime to, string sessTZinfo)
        {
            Trace.TraceInformation("BridaRo Request History for {0}-{1}-{2}. Request number = {3}. [{4}-{5}]", symbol, exchange, id, reqId, from, to);
            string hash = get_hash(symbol, exchange, id);

            if (!m_HData_locker.ContainsKey(id)) m_HData_locker.Add(id, new object());
            lock (m_HData_locker[id]) {
                if (Resolution.RESOLUTION_TICK == res)
                {
                    // A request starting today (by UTC date) uses its own "_s" cache and downloads
                    // 1 day; other requests download 14 days.
                    bool need_snapshot = from.Date == DateTime.UtcNow.Date;
                    if (need_snapshot) hash += "_s";

                    if (!m_last_tickRequest_data.ContainsKey(hash)) m_last_tickRequest_data.Add(hash, new List<TickData>());

                    int days_back = (need_snapshot ? 1 : 14);

                    // Downloads when the cache is empty or its last tick is earlier than to;
                    // otherwise the cached ticks are reused.
                    if (m_last_tickRequest_data[hash].Count <= 0 || m_last_tickRequest_data[hash][m_last_tickRequest_data[hash].Count - 1].Time < to)
                    {
                        try
                        {
                            Trace.TraceInformation("Request TBT 2 week data for {0}({1}).", symbol, exchange);

                            // -1 gives history downloads no HTTP timeout.
                            string[] res_data = make_request("get_history", -1, 
                                                                                new KeyValuePair<string, string>("item", id),
                                                                                new KeyValuePair<string, string>("frequency", "TBT"),
                                                                                new KeyValuePair<string, string>("dataDa", DateTime.Now.AddDays(-days_back).ToString("yyyyMMdd"))
                                                                                );
                            if (res_data.Length > 0 && res_data[0].Contains("outcome=KO"))
                            {
                                Trace.TraceError("Data request error answer: {0}", res_data[0]);
                                // A MinValue sentinel is cached on error. It is earlier than any
                                // to, so the next request for this hash downloads again.
                                m_last_tickRequest_data[hash].Add(new TickData(DateTime.MinValue, 0.0, 0));

                                string errDetail = "";
                                string errCode = res_data[0].Substring(res_data[0].LastIndexOf('=') + 1);
                                // Only SVCE gets extra detail; other codes are reported bare.
                                switch (errCode)
                                {
                                    case "SVCE":  // internal service error of the back-end, not caused by the client parameters
                                        errDetail = "(errore interno del servizio per l’inserimento ordini del back-end della Banca, la causa non è imputabile ai parametri passati dal client)";
                                        break;
                                }

                                m_fromBridaRo_message(EMessageCodes.MSG_CODE_ERROR, EMessageAddressee.MSG_ADDRESS_HISTORY_DATA,
                                             string.Format("History data request failed. ID = {0}, Code = {1}{2}", reqId, errCode, errDetail));
                                if (m_on_history_ticks != null) // Error reply
                                {
                                    List<TickData> error_reply = new List<TickData>();
                                    m_on_history_ticks(reqId, error_reply);
                                }
                                // Returns right after the empty reply, so the filter below is
                                // skipped for this request.
                                return;
                            }                                                                                
                            else parse_ticks(hash, res_data);

                            if (m_last_tickRequest_data[hash].Count > 0)
                            {
                                Trace.TraceInformation("Data retrieved for {0}({1}) {2} ticks from {3} to {4}.", symbol, exchange, m_last_tickRequest_data[hash].Count, m_last_tickRequest_data[hash][0].Time, m_last_tickRequest_data[hash][m_last_tickRequest_data[hash].Count - 1].Time);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceWarning("Data request {0} failed. Error: {1}", id, ex.Message);
                        }
                    }
                    // Inclusive on both ends: ticks at exactly from or to are returned.
                    List<TickData> result = m_last_tickRequest_data[hash].FindAll(delegate(TickData elem) { return from <= elem.Time && elem.Time <= to; });

                    Trace.TraceInformation("Request answer Count = {0} ({1}).", result.Count, reqId);
                    if (m_on_history_ticks != null)
                        m_on_history_ticks(reqId, result);
                }
                else
                {
                    int days_back = 0;
                    string bar_res = get_resolution(res, size, out days_back);

                    string key = hash + bar_res;
                    bool need_recv = true;

                    // Bars are reused when the cached series already reaches to. A new key gets an
                    // empty list first, so the lookups below always find it.
                    if (m_last_BarRequest_data.ContainsKey(key))
                    {
                        List<BarData> bars = m_last_BarRequest_data[key];
                        if (bars.Count > 0 && bars[bars.Count - 1].Time >= to)
                            need_recv = false;
                    }
                    else m_last_BarRequest_data.Add(key, new List<BarData>());
                    if (need_recv)
                    {
                         try
                        {
                            string[] res_data = make_request("get_history", -1, 
                                                                                new KeyValuePair<string, string>("item", id),
                                                                                new KeyValuePair<string, string>("frequency", bar_res),
                                                                                new KeyValuePair<string, string>("dataDa", DateTime.Now.AddDays(days_back).ToString("yyyyMMdd"))
                                                                                );
                            // Download errors are swallowed; the callback then receives whatever
                            // the cache holds, possibly nothing.
                            parse_bars(key, res_data);
                        }
                        catch (Exception) { }
                    }
                    Trace.TraceInformation("Request answer Count = {0} ({1}).", m_last_BarRequest_data[key].Count, reqId);
                    List<BarData> result = m_last_BarRequest_data[key].FindAll(delegate(BarData elem) { return from <= elem.Time && elem.Time <= to; });

                    if (m_on_history_bars != null)
                        m_on_history_bars(reqId, result);
                }
            }
            Trace.TraceInformation("End request {0}.", reqId);
        }


        #endregion Requests
        #region Parsers

        /// <summary>
        /// Replaces the tick cache with every "element=" line, parsed as time|price|volume; lines
        /// that throw are skipped. A timestamp that fails to parse leaves the default DateTime
        /// instead of skipping the line.
        /// </summary>
        private void parse_ticks(string hash, string[] data)
        {
            m_last_tickRequest_data[hash].Clear();
            foreach (string rec in data)
            {
                try
                {
                    // Splitting at the first '=' only keeps any later '=' inside the value.
                    string[] msg = rec.Split(new char[] { '=' }, 2);
                    if ("element" == msg[0])
                    {
                        string[] val = msg[1].Split(new char[] { '|' });

                        DateTime date;
                        get_time_yyyyMMddHHmmss(val[0], out date);

                        double value = Double.Parse(val[1], m_format);
                        int volume = int.Parse(val[2]);

                        m_last_tickRequest_data[hash].Add(new TickData(date, value, volume));
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Works like parse_ticks for time|open|high|low|close|volume, except that a bad timestamp
        /// skips the line.
        /// </summary>
        private void parse_bars(string hash, string[] data)
        {
            m_last_BarRequest_data[hash].Clear();
            foreach (string rec in data)
            {
                try
                {
                    string[] msg = rec.Split(new char[] { '=' }, 2);
                    if ("element" == msg[0])
                    {
                        string[] val = msg[1].Split(new char[] { '|' });

                        DateTime date;
                        if (!get_time_yyyyMMddHHmmss(val[0], out date)) continue;

                        double open = Double.Parse(val[1], m_format);
                        double high = Double.Parse(val[2], m_format);
                        double low = Double.Parse(val[3], m_format);
                        double close = Double.Parse(val[4], m_format);
                        int volume = int.Parse(val[5]);

                        m_last_BarRequest_data[hash].Add(new BarData(date, open, high, low, close, volume));
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Parses "yyyyMMdd" or "yyyyMMddHHmmss" as CET and shifts it to GMT. With m_cet set, a
        /// full stamp of 14:30:00 in summer becomes 12:30:00. A date-only stamp gets hour GMT_2_CET
        /// and then CET_2_GMT, ending at 00:00 of the same day. Returns false, with a default time,
        /// when any part fails to parse.
        /// </summary>
        private bool get_time_yyyyMMddHHmmss(string from_str, out DateTime time)
        {
            int year = 0, month = 0, day = 0;
            int hours = 0, min = 0, sec = 0;
            try
            {
                year = int.Parse(from_str.Substring(0, 4));
                month = int.Parse(from_str.Substring(4, 2));
                day = int.Parse(from_str.Substring(6, 2));
                if (from_str.Length > 8)
                {
                    hours = int.Parse(from_str.Substring(8, 2));
                    min = int.Parse(from_str.Substring(10, 2));
                    sec = int.Parse(from_str.Substring(12, 2));
                }
                else hours = GMT_2_CET;
            }
            catch (Exception)
            {
                time = new DateTime();
                return false;
            }
            DateTime cet_time = new DateTime(year, month, day, hours, min, sec);
            time = cet_time.AddHours(from_str.Length > 8 ? -cet_offset(cet_time) : CET_2_GMT);
            return true;
        }
        #endregion Parsers

        #region Symbol search
        
        #region Callback
        public void AdviseOnSearch(OnSymbolSearch callback)
        {
            m_on_symbol = callback;
        }
        #endregion Callback
        #region Search

        /// <summary>
        /// Runs one search of kind "N" with no timeout under m_search_locker. It parses the hits
        /// and passes them to the search callback along with the original pattern. Errors go to
        /// Trace.Assert.
        /// </summary>
        public void SearchSymbols(string pattern)
        {
            try
            {
                lock (m_search_locker)
                {
                    string[] res = make_request("search", -1, new KeyValuePair<string, string>("tipoRicerca", "N"),
                                                                new KeyValuePair<string, string>("pattern", pattern));
                    List<SymbolData> data;
                    parse_symbols(res, out data);
                    m_on_symbol(pattern, data.ToArray());
                }
            }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
        }
        #endregion Search
        #region Give Information
        /// <summary>
        /// Appends "F" to a ticker ending in a digit, so "ABC4" becomes "ABC4F"; other tickers stay
        /// as they are.
        /// </summary>
        void check_ticker(ref string ticker)
        {
            char ch = ticker[ticker.Length - 1];
            if ('0' <= ch && ch <= '9') ticker = ticker + "F";
        }       

        /// <summary>
        /// First registration wins; check_ticker normalises the ticker before it is stored.
        /// </summary>
        public void AddTicker(string hash, string ticker)
        {
            if (!TickersByHash.ContainsKey(hash))
            {
                string tmp = ticker;
                check_ticker(ref tmp);
                TickersByHash.Add(hash, tmp);
            }
        }
#region Impl
        
        /// <summary>
        /// Looks up one instrument from a hash with at least three '.'-separated parts whose ticker
        /// is known. It searches kind "S" on the first two parts with a 30 s timeout and returns
        /// the first hit. Any other case returns a default SymbolData.
        /// </summary>
        public SymbolData SymbolByHash(string symbolHash)
        {
            try
            {
                string[] com = symbolHash.Split('.');
                if (com.Length > 2 && TickersByHash.ContainsKey(symbolHash))
                {
                    string[] res = make_request("search", timeout30, new KeyValuePair<string, string>("tipoRicerca", "S"),
                                                                     new KeyValuePair<string, string>("pattern", TickersByHash[symbolHash]),
                                                                     new KeyValuePair<string, string>("borsa", com[0]),
                                                                     new KeyValuePair<string, string>("mercato", com[1]));
                    List<SymbolData> data;
                    parse_symbols(res, out data);
                    if (data.Count > 0)
                    {
                        return data[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
            return new SymbolData();
        }
        #endregion Give information impl
        #endregion Give Information
        #region Common
        /// <summary>
        /// Builds a SymbolData from each "element=" line with at least five '|' fields. Fields 0 to
        /// 2 form the hash joined by '.', with field 3 after ';'. Field 4 is the name, which
        /// extract_type may trim. Lines that throw are skipped.
        /// </summary>
        private void parse_symbols(string[] data, out List<SymbolData> result)
        {
            result = new List<SymbolData>();
            foreach (string str in data)
            {
                try
                {
                    string[] msg = str.Split(new char[] { '=' }, 2);
                    if ("element" == msg[0])
                    {
                        string[] val = msg[1].Split(new char[] { '|' });
                        string tick = val[4];

                        string ticker = val[0];

                        string hash = ticker + "." + val[1] + "." + val[2] + ";" + val[3];
                        string type = extract_type(ref tick, val[3]);
                        result.Add(new SymbolData(tick, hash, ticker, type));
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Classifies an instrument as Futures when the description contains "FUTURE", or when the
        /// name is longer than two characters and ends in a digit followed by 'F'. Only in the
        /// second case is the trailing 'F' removed. Example: "XYZ4F" with no FUTURE in its
        /// description becomes "XYZ4", Futures.
        /// </summary>
        private string extract_type(ref string name, string description)
        {
            bool is_fut = description.IndexOf("FUTURE") >= 0;
            bool is_futASix = is_fut || (name.Length > 2 && '0' <= name[name.Length - 2] 
                                              && name[name.Length - 2] <= '9'
                                              && name[name.Length - 1] == 'F');

            if (is_futASix && !is_fut) name = name.Substring(0, name.Length - 1);
            return is_futASix ? "Futures" : "Stocks";
        }
        #endregion Symbol search common
        #endregion Symbol search
        #endregion History & Symbol info

        #region Accounts

        /// <summary>
        /// Asks for the account list with a 30 s timeout; an answer such as "outcome=OK|conti=A;B;"
        /// yields ["A", "B"]. Anything other than an OK first line gives an empty array.
        /// </summary>
        public string[] GetAccountNames()
        {
            try
            {
                 string[] res = make_request("get_conti", timeout30);
                 if (res.Length == 0 || res[0].StartsWith("outcome=OK") == false) return new string[0];
                 string[] accounts = res[0].Replace("outcome=OK|conti=", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                return accounts;
            }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
            return new string[0];
        }
        #endregion Accounts

        #region Orders

        #region Impl
        /// <summary>
        /// Sends an order and returns the broker id, or a negative id on failure. A negative
        /// quantity sends the absolute size flagged as simulated, and a size equal to a positive
        /// m_test_qty is sent as 0. A positive stopPrice instead keeps the order locally and
        /// returns its synthetic id, or 0 if that fails.
        /// </summary>
        public int PlaceOrder(string symbolHash, string account, bool isBuy, int quantity, double limitPrice, double stopPrice)
        {
            bool test = false;
            if (quantity < 0)
            {
                quantity = -quantity;
                test = true;
            }
            else if (m_test_qty > 0 && m_test_qty == quantity)
            {
                quantity = 0;
            }
            if (stopPrice > 0)
            {
                return add_order_with_stop(symbolHash, account, isBuy, quantity, limitPrice, stopPrice);
            }

            // Each call consumes a fresh negative id, which is kept if no broker id is parsed.
            int res_ordID = --invalid_id;
            string error = ""; //  no error

            try
            {
                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("item", symbolHash));
                parameters.Add(new KeyValuePair<string, string>("action", isBuy ? "BUY" : "SELL"));
                parameters.Add(new KeyValuePair<string, string>("qr", quantity.ToString()));
                parameters.Add(new KeyValuePair<string, string>("tipoQ", ""));
                // With a limit, the price is sent with type "LIM"; without one, no price is sent
                // and the type is "MEG". The price is formatted with '.' through m_format.
                if(limitPrice > 0) parameters.Add(new KeyValuePair<string, string>("prezzo", limitPrice.ToString(m_format)));
                parameters.Add(new KeyValuePair<string, string>("tipoPrezzo", limitPrice > 0 ? "LIM" : "MEG"));
                if (test == true) parameters.Add(new KeyValuePair<string, string>("simulato", "Y"));
                parameters.Add(new KeyValuePair<string, string>("fase", "CC"));

                string[] result = make_request("generic_order", timeout30, parameters.ToArray());
                if (result[0].StartsWith("outcome=OK"))
                {
                    // The id is read from the second '|' field after its '='; for example,
                    // "outcome=OK|k=12345|..." yields 12345. If that parse fails, the negative id
                    // is kept.
                    string[] ansver = result[0].Split(new char[] { '|' }, 3);
                    try
                    {
                        res_ordID = int.Parse(ansver[1].Split(new char[] { '=' }, 2)[1]);
                    }
                    catch (Exception) { }
                }
                else if (result[0].StartsWith("outcome=KO"))
                {
                    // The text after the first '|' is the error part that try_parse_error looks
                    // up.
                    error = result[0].Split(new char[] { '|' }, 2)[1];
                }
            }
            catch (Exception) { }

            if (res_ordID < 0)
            {
                m_fromBridaRo_message(EMessageCodes.MSG_CODE_ERROR, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                     "BridaRo. Place order error. " + (error.Length > 0 ? String.Format("From BridaRo: {0}", try_parse_error(error)) : ""));
            }
            else m_fromBridaRo_message(EMessageCodes.MSG_CODE_INFO, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                      String.Format("BridaRo. Order have been accepted. Returned id = {0}", res_ordID));
            return res_ordID;
        }

        /// <summary>
        /// A synthetic id not yet sent is cancelled locally and returns true. For one already sent,
        /// CheckStopOrderMovedToMarket replaces ordID with the broker id through ref, and the
        /// broker order is cancelled. The request carries the order number text and entry time from
        /// the order book. An id with no stored entry time throws, which is reported through the
        /// info channel and returns false.
        /// </summary>
        public bool CancelOrder(int ordID)
        {
            try
            {
                if (ordID > StopOrders_FromID)
                {// is stop order
                    if (m_orders_with_stop.CheckStopOrderMovedToMarket(ordID, ref ordID) == false)
                    {
                        m_orders_with_stop.RemoveOrder(ordID);
                        return true;
                    }
                }

                string IDStr = StrIDByOrderID.ContainsKey(ordID) ? StrIDByOrderID[ordID] : ordID.ToString();
                string[] result = make_request("cancel_order", timeout30, new KeyValuePair<string, string>("numOrdine", IDStr),
                                                                          new KeyValuePair<string, string>("di", ExecTimeByOrderID[ordID]));
                if (result[0].StartsWith("outcome=OK"))
                {
                    m_fromBridaRo_message(EMessageCodes.MSG_CODE_INFO, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                         String.Format("BridaRo. Order {0} have been cancelled.", ordID));
                    return true;
                }
                else if (result[0].StartsWith("outcome=KO"))
                {
                        m_fromBridaRo_message(EMessageCodes.MSG_CODE_ERROR, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                             String.Format("BridaRo. Cancel {0} order error. ", ordID) + 
                                             String.Format("From BridaRo: {0}", try_parse_error(result[0].Split(new char[] { '|' }, 2)[1])));
                }
                else
                {
                    m_fromBridaRo_message(EMessageCodes.MSG_CODE_ERROR, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                         String.Format("BridaRo. Cancel {0} order error. There was no answer received for cancel_order http-request.", ordID));
               }
            }
            catch (Exception ex)
            {
                m_fromBridaRo_message(EMessageCodes.MSG_CODE_ERROR, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                     String.Format("BridaRo. Cancel {0} order error. Exception occured: {1}", ordID, ex.Message));
            }
            return false;
        }
        #endregion Impl

        #region Common code for Order Placing
        /// <summary>
        /// Takes the second '='-separated part as a code and appends its ErrorCodes text when the
        /// code is known. Example: "k=NQE" gives "k=NQE = the amount entered must be greater than
        /// zero". Input without '=' or with an unknown code comes back unchanged.
        /// </summary>
        private string try_parse_error(string errCode)
        {
            string[] parts = errCode.Split(new char[] { '=' });
	        string err = "";
	        try{
		        err = parts[1];
	        }catch(Exception ){return errCode;}
	        string result = "";
	        if (ErrorCodes.TryGetValue(err, out result)) return errCode + " = " + result;
	        return errCode;
        }

        #endregion Common code for Order Placing

        #region Stop oders members

        /// <summary>
        /// Registers the stop order and subscribes to quotes for its hash, using the text before
        /// the first '.' as the exchange. It then checks the current snapshot on a pool thread, so
        /// a price that has already crossed triggers without waiting for the next tick. A hash
        /// missing from TickersByHash throws before anything is added; this is reported and 0 is
        /// returned.
        /// </summary>
        private int add_order_with_stop(string hash, string account, bool is_buy, int quantity, double limitPrice, double stopPrice)
        {
            int orderID = 0;
            try
            {
                orderID = m_orders_with_stop.AddOrder(hash, TickersByHash[hash], account, is_buy, quantity, limitPrice, stopPrice);
                SubscribeRealTime(TickersByHash[hash], hash.Split(new char[] { '.' }, 2)[0], hash);
                check_rt check = CheckRealTime;
                check.BeginInvoke(hash, is_buy, null, null);
            }
            catch (Exception ex)
            {
                m_fromBridaRo_message( EMessageCodes.MSG_CODE_INFO, EMessageAddressee.MSG_ADDRESS_ORDERS,
                                      string.Format("add_order_with_stop raises exception: {0}.", ex.Message));
            }
            return orderID;
        }

        delegate void check_rt(string hash, bool is_buy);

        /// <summary>
        /// Buys check the cached ask and sells the cached bid, so is_buy doubles as is_ask for
        /// OnRTtick.
        /// </summary>
        void CheckRealTime(string hash, bool is_buy)
        {
            if (m_rt_snapshots.ContainsKey(hash))
            {
                m_orders_with_stop.OnRTtick(hash, is_buy, is_buy ? m_rt_snapshots[hash].Ask : m_rt_snapshots[hash].Bid);
            }
        }
        #endregion Stop orders members

        #endregion Orders

        #region Try restore connection

#region Internals
        delegate void try_connection_restore();

        /// <summary>
        /// Passed to every TcpSocketConnection. Only the first report while no loss is flagged has
        /// any effect: it sets the flag, stops the services, starts restore_connection on a pool
        /// thread and sends "CL" on the info channel.
        /// </summary>
        void connection_loss()
        {
            lock (m_subcribes_lock)
            {
                if (!m_connectLossDetected)
                {
                    m_connectLossDetected = true;
                    stop_services();
                    try_connection_restore caller = restore_connection;
                    caller.BeginInvoke(null, null);

                    m_fromBridaRo_message(EMessageCodes.MSG_CODE_WARNING, EMessageAddressee.MSG_ADDRESS_CONNECTIONS, "CL"); // message to Observer form System connection state
                }
            }
        }

        /// <summary>
        /// Every 5 s, probes TCP and HTTP until connect_impl returns CONNECTED or Disconnect clears
        /// the flag. Then, under the subscription lock, it clears the flag, sends "CR" and restarts
        /// all remaining subscriptions.
        /// </summary>
        void restore_connection()
        {
            do
            {
                Thread.Sleep(5000); // wait 5 sec

                Trace.TraceInformation("Try restore connection!");

            } while (EConnectionStates.CONNECTION_STATE_CONNECTED != connect_impl() && m_connectLossDetected);

            lock (m_subcribes_lock)
            {
                m_connectLossDetected = false;
                m_fromBridaRo_message(EMessageCodes.MSG_CODE_WARNING, EMessageAddressee.MSG_ADDRESS_CONNECTIONS, "CR"); // message to Observer form 
                restart_services();
            }
        }

        /// <summary>
        /// Calls StopService on each entry's main connection; connection_loss runs it with
        /// m_subcribes_lock held.
        /// </summary>
        void stop_services()
        {
            try
            {
                foreach (KeyValuePair<string, SubscribeValue> subs in m_subscribtions) subs.Value.m_subscribe.StopService();
            }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
        }

        /// <summary>
        /// Restarts each entry's main connection and, where present, its time-and-sales connection;
        /// restore_connection runs it with m_subcribes_lock held.
        /// </summary>
        void restart_services()
        {
            try
            {
                foreach (KeyValuePair<string, SubscribeValue> subs in m_subscribtions)
                {
                    subs.Value.m_subscribe.RestartService();
                    if (subs.Value.m_subscribeEx != null) subs.Value.m_subscribeEx.RestartService();
                }
            }
            catch (Exception ex)
            {
                Trace.Assert(false, ex.Message);
            }
        }
#endregion Internals
        #endregion Try restore connection


    }
}
