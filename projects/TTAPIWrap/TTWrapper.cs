using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using IxteTo;
using IxteTo.Common;
using tt_net_sdk;

namespace TTAPIWrap
{
    /// <summary>
    /// One TT session (one app key and key type) over the TT .NET SDK: connection, instruments, prices, depth, symbol
    /// search, orders, positions and balances, reported through the callbacks the TT service advises. TTCoreImpl runs
    /// one per key in its own AppDomain; the callbacks get the session key as CID.
    /// </summary>
    public class TTWrapper : MarshalByRefObject
    {
        /// <summary>
        /// This is used both as the SDK timeout and for every wait on an asynchronous lookup. Each
        /// wait blocks the calling thread for up to 10 seconds.
        /// </summary>
        const int TimeoutMs = 10000;
        /// <summary>
        /// Every DOM update always carries this many rows, with zeros beyond the depth TT supplies.
        /// </summary>
        const int DomDepth = 10;

        readonly string m_CID;
        readonly object m_lock = new object();
        Dispatcher m_dispatcher;
        TTAPI m_api;
        EConnectionStates m_state = EConnectionStates.Disconnected;

        OnConnectionState m_onConnectionState;
        OnInfo m_onInfo;
        OnRealTimeImpl m_onRealTime;
        OnStatusLineImpl m_onStatusLine;
        OnDomImpl m_onDom;
        OnPositionPL m_onPositionPL;
        readonly Dictionary<int, OnSymbolSearch> m_onSearch = new Dictionary<int, OnSymbolSearch>();
        readonly Dictionary<string, OnPosition> m_onPosition = new Dictionary<string, OnPosition>();
        readonly Dictionary<string, OnOrderState> m_onOrderState = new Dictionary<string, OnOrderState>();
        readonly Dictionary<string, OnBalanceUpdate> m_onBalance = new Dictionary<string, OnBalanceUpdate>();

        /// <summary>
        /// There is one TT price subscription per hash, shared by real-time subscribers and any
        /// number of DOM ids. It is disposed only when both have none left.
        /// </summary>
        class PriceFeed
        {
            public string Hash;
            public PriceSubscription Subscription;
            public int RealTimeCount;
            public readonly Dictionary<int, List<DOMlvl>> Doms = new Dictionary<int, List<DOMlvl>>();
            public readonly StatusLineSnapshot StatusLine = new StatusLineSnapshot();
            public readonly RealTimeSnapshot Inside = new RealTimeSnapshot();
        }

        /// <summary>
        /// Maps TT's SiteOrderKey to the plug-in's int id. Order stays null until the first event
        /// for it arrives.
        /// </summary>
        class OrderInfo
        {
            public int Id;
            public string Hash;
            public int TIFType;
            public DateTime TIFDate;
            public Order Order;
        }

        readonly Dictionary<string, Instrument> m_instruments = new Dictionary<string, Instrument>();
        readonly Dictionary<string, string> m_tickers = new Dictionary<string, string>();
        readonly Dictionary<string, PriceFeed> m_feeds = new Dictionary<string, PriceFeed>();
        readonly Dictionary<int, PriceFeed> m_domFeeds = new Dictionary<int, PriceFeed>();
        readonly Dictionary<string, OrderInfo> m_orders = new Dictionary<string, OrderInfo>();
        readonly HashSet<string> m_orderAccounts = new HashSet<string>();
        readonly List<IDisposable> m_accountSubscriptions = new List<IDisposable>();
        TradeSubscription m_trades;
        /// <summary>
        /// Ids start at 1, so -1 always means a refused order.
        /// </summary>
        int m_nextOrderId = 1;

        public TTWrapper(string CID)
        {
            m_CID = CID;
        }

        #region connection

        /// <summary>Starts the TT session for the key (once); Registered when it is ready, else Error.</summary>
        public EConnectionStates Connect(string appKey, int type)
        {
            lock (m_lock)
            {
                // An existing connection is reported again and no second session is started.
                if (m_api != null && m_state == EConnectionStates.Connected)
                {
                    connection_state(EConnectionStates.Connected);
                    return EConnectionStates.Registered;
                }

                // A session that is not connected is torn down first, together with its
                // dispatcher, before a new one is created.
                if (m_api != null)
                {
                    Disconnect();
                    m_dispatcher.Shutdown();
                }
                connection_state(EConnectionStates.Connecting);
                m_dispatcher = Dispatcher.AttachWorkerDispatcher();
                var ready = new ManualResetEvent(false);
                string error = null;
                // The callback runs on the dispatcher. The wait below ends on an error, on the
                // first ready status, or on timeout.
                TTAPI.CreateTTAPI(m_dispatcher, new TTAPIOptions((ServiceEnvironment)type, appKey, TimeoutMs), (api, ex) =>
                {
                    if (ex != null)
                    {
                        error = ex.Message;
                        ready.Set();
                        return;
                    }
                    m_api = api;
                    m_api.TTAPIStatusUpdate += (sender, e) =>
                    {
                        // Only a drop after Connected is reported as lost. A down status before
                        // that leaves the wait to time out.
                        if (e.IsReady)
                            ready.Set();
                        else if (e.IsDown && m_state == EConnectionStates.Connected)
                        {
                            info(EMessageCodes.Warning, EMessageAddressee.All, "CL");
                            connection_state(EConnectionStates.ConnectionLost);
                        }
                    };
                    m_api.Start();
                });

                // Any of timeout, creation error or missing API counts as a failed start.
                if (!ready.WaitOne(TimeoutMs) || error != null || m_api == null)
                {
                    error = error ?? "TT API did not start in time";
                    Trace.TraceError("TTWrapper.Connect: " + error);
                    info(EMessageCodes.Error, EMessageAddressee.All, error);
                    m_api = null;
                    m_dispatcher.Shutdown();
                    connection_state(EConnectionStates.Error);
                    return EConnectionStates.Error;
                }

                // The trade subscription exists only after the API is ready. A fill passes its
                // match price, and other events pass -1 so the average fill price is reported.
                m_trades = new TradeSubscription(m_dispatcher);
                m_trades.OrderAdded += (s, e) => order_event(e.Order, -1);
                m_trades.OrderUpdated += (s, e) => order_event(e.NewOrder, -1);
                m_trades.OrderFilled += (s, e) => order_event(e.NewOrder, e.Fill.MatchPrice.ToDouble());
                m_trades.OrderDeleted += (s, e) => order_event(e.DeletedUpdate, -1);
                m_trades.OrderRejected += (s, e) =>
                {
                    info(EMessageCodes.Error, EMessageAddressee.Broker, "Order rejected: " + e.Message);
                    order_event(e.Order, -1);
                };
                m_trades.Start();

                connection_state(EConnectionStates.Connected);
                return EConnectionStates.Registered;
            }
        }

        public void Disconnect()
        {
            lock (m_lock)
            {
                if (m_api == null)
                    return;
                // Every price feed, DOM id and account subscription is dropped, so callers must
                // subscribe again after reconnecting. Known orders in m_orders are kept.
                foreach (PriceFeed feed in m_feeds.Values)
                    feed.Subscription.Dispose();
                m_feeds.Clear();
                m_domFeeds.Clear();
                foreach (IDisposable s in m_accountSubscriptions)
                    s.Dispose();
                m_accountSubscriptions.Clear();
                m_trades.Dispose();
                m_api.Shutdown();
                m_api = null;
                // The state is set directly, so no connection-state callback fires here.
                m_state = EConnectionStates.Disconnected;
            }
        }

        /// <summary>Answers the service's idle ping with an empty info message.</summary>
        public void PingMe()
        {
            info(EMessageCodes.Info, EMessageAddressee.All, "");
        }

        public void AdviseConnectionStateCallback(OnConnectionState onState, OnInfo onInfo)
        {
            m_onConnectionState = onState;
            m_onInfo = onInfo;
        }

        /// <summary>
        /// The state is stored at once. The callback runs on the thread pool, so it never executes
        /// while Connect holds m_lock, and its exceptions are only traced.
        /// </summary>
        void connection_state(EConnectionStates state)
        {
            m_state = state;
            var callback = m_onConnectionState;
            if (callback != null)
                ThreadPool.QueueUserWorkItem(_ => { try { callback(m_CID, state); } catch (Exception ex) { Trace.TraceError(ex.Message); } });
        }

        /// <summary>
        /// Unlike connection_state, this calls back synchronously on the caller's thread.
        /// </summary>
        void info(EMessageCodes code, EMessageAddressee addressee, string message)
        {
            var callback = m_onInfo;
            if (callback != null)
            {
                try { callback(m_CID, code, addressee, message); }
                catch (Exception ex) { Trace.TraceError(ex.Message); }
            }
        }

        #endregion

        #region instruments

        /// <summary>The instrument of a hash (TT instrument id), or of a ticker/alias on an exchange.</summary>
        Instrument get_instrument(string symbol, string exchange, string id)
        {
            // Only the cache check is under the lock. The SDK lookup can block, so two threads may
            // look up one id and the later store wins.
            lock (m_instruments)
            {
                Instrument cached;
                if (!string.IsNullOrEmpty(id) && m_instruments.TryGetValue(id, out cached))
                    return cached;
            }
            if (m_api == null)
                throw new InvalidOperationException("TT session is not connected");

            ulong instrumentId;
            InstrumentLookup lookup;
            // A numeric id is a TT instrument id. Anything else is looked up as a future by ticker
            // on the market named by exchange.
            if (ulong.TryParse(id, out instrumentId))
                lookup = new InstrumentLookup(m_dispatcher, instrumentId);
            else
            {
                string ticker = symbol;
                if (string.IsNullOrEmpty(ticker) && id != null)
                    lock (m_tickers) m_tickers.TryGetValue(id, out ticker);
                MarketId market;
                if (string.IsNullOrEmpty(ticker) || !Enum.TryParse(exchange ?? "", true, out market))
                    return find_by_alias(ticker, id);
                // The product is the ticker less its last two characters, so "ABCD" looks for
                // product "AB". Tickers of two characters or fewer are used whole.
                lookup = new InstrumentLookup(m_dispatcher, market, ProductType.Future, ticker.Length > 2 ? ticker.Substring(0, ticker.Length - 2) : ticker, ticker);
            }

            var done = new ManualResetEvent(false);
            lookup.OnData += (s, e) => done.Set();
            lookup.GetAsync();
            // The wait result is not checked. On timeout the instrument is whatever the lookup
            // holds, and the alias search may follow.
            done.WaitOne(TimeoutMs);
            Instrument instrument = lookup.Instrument;
            lookup.Dispose();
            // The alias fallback is for non-numeric ids only, so a numeric id that TT does not
            // know gives null.
            if (instrument == null && !ulong.TryParse(id, out instrumentId))
                instrument = find_by_alias(symbol, id);
            // Only hits are cached, so a miss is looked up again on every call.
            if (instrument != null && !string.IsNullOrEmpty(id))
                lock (m_instruments) m_instruments[id] = instrument;
            return instrument;
        }

        /// <summary>An instrument by exchange symbol over all markets (for hashes known only by their ticker).</summary>
        Instrument find_by_alias(string symbol, string id)
        {
            string ticker = symbol;
            if (string.IsNullOrEmpty(ticker) && id != null)
                lock (m_tickers) m_tickers.TryGetValue(id, out ticker);
            if (string.IsNullOrEmpty(ticker))
                return null;
            // The catalog matches by prefix, and this keeps the first exact alias or name match.
            return catalog(ticker).FirstOrDefault(i => i.InstrumentDetails.Alias == ticker || i.Name == ticker);
        }

        /// <summary>Instruments whose product, exchange symbol or name starts with the pattern, over every market.</summary>
        List<Instrument> catalog(string pattern)
        {
            var result = new List<Instrument>();
            // This walks every market and every product, fetching whole lists and filtering them
            // locally. Each fetch may wait up to TimeoutMs, so one search can take a long time.
            foreach (MarketId market in Enum.GetValues(typeof(MarketId)))
            {
                var products = new ProductCatalog(market, m_dispatcher);
                var done = new ManualResetEvent(false);
                products.OnData += (s, e) => done.Set();
                products.GetAsync();
                done.WaitOne(TimeoutMs);
                foreach (Product product in products.Products ?? new List<Product>())
                {
                    var instruments = new InstrumentCatalog(market, product.Type, product.Name, m_dispatcher);
                    var got = new ManualResetEvent(false);
                    instruments.OnData += (s, e) => got.Set();
                    instruments.GetAsync();
                    got.WaitOne(TimeoutMs);
                    // A match on the product name takes every instrument of that product.
                    result.AddRange((instruments.Instruments ?? new List<Instrument>()).Where(i =>
                        product.Name.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)
                        || i.InstrumentDetails.Alias.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)
                        || i.Name.StartsWith(pattern, StringComparison.OrdinalIgnoreCase)));
                    instruments.Dispose();
                }
                products.Dispose();
            }
            return result;
        }

        static SymbolData to_symbol_data(Instrument instrument)
        {
            decimal tick = instrument.InstrumentDetails.TickSize;
            decimal scale = tick;
            int minMove = 1;
            // inverse is nonzero only for ticks below 1 with a whole reciprocal. Power-of-two
            // fractions keep the tick as scale with MinMove 1, so 0.25 gives scale 0.25, move 1.
            // Tick 0.05 (inverse 20) gives scale 0.01, move 5, and tick 1 gives scale 1, move 1.
            int inverse = tick < 1 && 1 / tick == Math.Floor(1 / tick) ? (int)(1 / tick) : 0;
            if (inverse == 0 || (inverse & (inverse - 1)) != 0)
            {
                // decimal ticks (0.01, 0.00005): the scale is the last decimal place, the move a number of them
                string text = tick.ToString("0.##########", CultureInfo.InvariantCulture);
                int decimals = text.Contains(".") ? text.Length - text.IndexOf('.') - 1 : 0;
                scale = 1m / (decimal)Math.Pow(10, decimals);
                minMove = (int)(tick / scale);
            }
            // The description field is "Id;Name", the TT instrument id first.
            var data = new SymbolData(instrument.InstrumentDetails.Alias, instrument.InstrumentDetails.Id + ";" + instrument.Name,
                instrument.Product.Market.Name, instrument.Product.Type == ProductType.Future ? "Futures" : "Stocks")
            {
                PriceScale = (double)scale,
                MinMove = minMove,
                PointValue = (double)instrument.InstrumentDetails.PointValue,
                Expiry = instrument.InstrumentDetails.ExpirationDate
            };
            return data;
        }

        public void AdviseOnSearch(OnSymbolSearch onSearch, int code)
        {
            lock (m_onSearch)
                m_onSearch[code] = onSearch;
        }

        /// <summary>Answers the search with the matching instruments, then with the completion pattern.</summary>
        public void SearchSymbols(string CID, string pattern, int code)
        {
            OnSymbolSearch callback;
            lock (m_onSearch)
            {
                // Each code is answered once. It is removed before searching, so a repeated
                // request with the same code does nothing until it is advised again.
                if (!m_onSearch.TryGetValue(code, out callback))
                    return;
                m_onSearch.Remove(code);
            }
            try
            {
                if (m_api != null && !string.IsNullOrEmpty(pattern))
                {
                    SymbolData[] found = catalog(pattern.Trim()).Select(to_symbol_data).ToArray();
                    callback(m_CID, pattern, found);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("TTWrapper.SearchSymbols: " + ex.Message);
            }
            // The completion string is always sent, even when disconnected, given an empty
            // pattern, or after a failed search.
            callback(m_CID, Utils.TTSearchCompleteString, null);
        }

        public SymbolData SymbolByHash(string hash)
        {
            Instrument instrument = get_instrument(null, null, hash);
            // An unknown hash gives an empty SymbolData rather than null.
            return instrument == null ? new SymbolData() : to_symbol_data(instrument);
        }

        /// <summary>Remembers the ticker (exchange symbol) a hash stands for.</summary>
        public void AddTicker(string hash, string ticker)
        {
            lock (m_tickers)
                m_tickers[hash] = ticker;
        }

        #endregion

        #region prices

        public void AdviseRT(OnRealTimeImpl onRealTime, OnStatusLineImpl onStatusLine)
        {
            m_onRealTime = onRealTime;
            m_onStatusLine = onStatusLine;
        }

        public void AdviseDOM(OnDomImpl onDom)
        {
            m_onDom = onDom;
        }

        /// <summary>
        /// The instrument lookup runs outside m_lock because it can block. The second check under
        /// the lock keeps one feed per hash if another thread created it meanwhile.
        /// </summary>
        PriceFeed feed_for(string name, string exchange, string hash)
        {
            PriceFeed feed;
            lock (m_lock)
            {
                if (m_feeds.TryGetValue(hash, out feed))
                    return feed;
            }
            Instrument instrument = get_instrument(name, exchange, hash);
            if (instrument == null)
                throw new ArgumentException("Unknown instrument " + hash);
            lock (m_lock)
            {
                if (m_feeds.TryGetValue(hash, out feed))
                    return feed;
                feed = new PriceFeed { Hash = hash, Subscription = new PriceSubscription(instrument, m_dispatcher) };
                // Market-depth settings let one subscription serve both inside quotes and DOM
                // rows.
                feed.Subscription.Settings = new PriceSubscriptionSettings(PriceSubscriptionType.MarketDepth);
                PriceFeed f = feed;
                feed.Subscription.FieldsUpdated += (s, e) => on_prices(f, e);
                m_feeds.Add(hash, feed);
                feed.Subscription.Start();
                return feed;
            }
        }

        void release(PriceFeed feed)
        {
            lock (m_lock)
            {
                // The feed stays while any real-time or DOM subscriber remains.
                if (feed.RealTimeCount > 0 || feed.Doms.Count > 0)
                    return;
                feed.Subscription.Dispose();
                m_feeds.Remove(feed.Hash);
            }
        }

        public void SubscribeRealTime(string CID, string name, string exchange, string hash)
        {
            PriceFeed feed = feed_for(name, exchange, hash);
            lock (m_lock)
                feed.RealTimeCount++;
        }

        public void UnsubscribeRealTime(string CID, string name, string exchange, string hash)
        {
            PriceFeed feed;
            lock (m_lock)
            {
                if (!m_feeds.TryGetValue(hash, out feed))
                    return;
                // An unmatched unsubscribe never drives the count below zero.
                if (feed.RealTimeCount > 0)
                    feed.RealTimeCount--;
            }
            release(feed);
        }

        public void SubscribeDOM(string CID, int id, string hash)
        {
            PriceFeed feed = feed_for(null, null, hash);
            lock (m_lock)
            {
                // Subscribing an id again starts its rows empty.
                feed.Doms[id] = new List<DOMlvl>();
                m_domFeeds[id] = feed;
            }
        }

        public void UnsubscribeDOM(string CID, int id)
        {
            PriceFeed feed;
            lock (m_lock)
            {
                if (!m_domFeeds.TryGetValue(id, out feed))
                    return;
                m_domFeeds.Remove(id);
                feed.Doms.Remove(id);
            }
            release(feed);
        }

        /// <summary>One price update: bid/ask/trade ticks, the status line when its values change, the depth rows.</summary>
        void on_prices(PriceFeed feed, FieldsUpdatedEventArgs e)
        {
            // An error update is reported to the data feed and carries no prices.
            if (e.Error != null)
            {
                info(EMessageCodes.Error, EMessageAddressee.DataFeed, "Price subscription error: " + e.Error.Message);
                return;
            }
            PriceSubscriptionFields f = e.Fields;
            IList<FieldId> changed = f.GetChangedFieldIds();
            bool snapshot = e.UpdateType == UpdateType.Snapshot;
            var onRealTime = m_onRealTime;
            if (feed.RealTimeCount > 0 && onRealTime != null)
            {
                double bid = f.GetBestBidPriceField().Value.ToDouble(), ask = f.GetBestAskPriceField().Value.ToDouble();
                // A side is sent on a snapshot, on a price change against the last sent price, or
                // on a quantity change alone.
                if (f.GetBestBidPriceField().HasValidValue && (snapshot || bid != feed.Inside.Bid || changed.Contains(FieldId.BestBidQuantity)))
                {
                    feed.Inside.Bid = bid;
                    onRealTime(m_CID, feed.Hash, bid, (int)f.GetBestBidQuantityField().Value.ToDecimal(), (int)IxteTo.DataFeeds.Field.eF_BID);
                }
                if (f.GetBestAskPriceField().HasValidValue && (snapshot || ask != feed.Inside.Ask || changed.Contains(FieldId.BestAskQuantity)))
                {
                    feed.Inside.Ask = ask;
                    onRealTime(m_CID, feed.Hash, ask, (int)f.GetBestAskQuantityField().Value.ToDecimal(), (int)IxteTo.DataFeeds.Field.eF_ASK);
                }
                if (f.GetLastTradedPriceField().HasValidValue && (snapshot || changed.Contains(FieldId.LastTradedPrice)))
                    onRealTime(m_CID, feed.Hash, f.GetLastTradedPriceField().Value.ToDouble(), (int)f.GetLastTradedQuantityField().Value.ToDecimal(), (int)IxteTo.DataFeeds.Field.eF_TRADE);

                var onStatusLine = m_onStatusLine;
                if (onStatusLine != null && feed.StatusLine.CheckValues(f.GetOpenPriceField().Value.ToDouble(), f.GetHighPriceField().Value.ToDouble(),
                    f.GetLowPriceField().Value.ToDouble(), f.GetLastTradedPriceField().Value.ToDouble(), (int)f.GetTotalTradedQuantityField().Value.ToDecimal()))
                {
                    StatusLineSnapshot sl = feed.StatusLine;
                    onStatusLine(m_CID, feed.Hash, sl.Open, sl.High, sl.Low, sl.Last, sl.Volume);
                }
            }

            var onDom = m_onDom;
            List<KeyValuePair<int, List<DOMlvl>>> doms;
            // This is a copy, so subscribing or unsubscribing while callbacks run does not disturb
            // the loop. The row lists themselves are updated outside the lock.
            lock (m_lock)
                doms = feed.Doms.ToList();
            if (onDom == null || doms.Count == 0)
                return;
            // With five levels available, rows 5 to 9 get zero prices and volumes.
            int depth = Math.Min(DomDepth, f.GetMaxDepthLevel());
            // With no valid trade, last is 0.
            double last = f.GetLastTradedPriceField().HasValidValue ? f.GetLastTradedPriceField().Value.ToDouble() : 0;
            foreach (var dom in doms)
            {
                List<DOMlvl> levels = dom.Value;
                for (int i = 0; i < DomDepth; i++)
                {
                    double a = i < depth ? f.GetBestAskPriceField(i).Value.ToDouble() : 0, b = i < depth ? f.GetBestBidPriceField(i).Value.ToDouble() : 0;
                    int aV = i < depth ? (int)f.GetBestAskQuantityField(i).Value.ToDecimal() : 0, bV = i < depth ? (int)f.GetBestBidQuantityField(i).Value.ToDecimal() : 0;
                    // Rows are updated in place, so each callback receives the same list and
                    // DOMlvl objects as before.
                    if (levels.Count <= i)
                        levels.Add(new DOMlvl(i, a, b, aV, bV));
                    else
                        levels[i].Update(a, b, aV, bV);
                }
                onDom(m_CID, dom.Key, levels, last);
            }
        }

        #endregion

        #region trading

        public string[] GetAccountNames(string CID)
        {
            // When not connected, this returns an empty array.
            TTAPI api = m_api;
            return api == null ? new string[0] : api.Accounts.Select(a => a.AccountName).ToArray();
        }

        Account account_by_name(string name)
        {
            TTAPI api = m_api;
            return api == null ? null : api.Accounts.FirstOrDefault(a => a.AccountName == name);
        }

        /// <summary>
        /// Codes 6 and 7 both map to FillOrKill. Any other unlisted code gives Day.
        /// </summary>
        static TimeInForce to_tif(int tif)
        {
            switch (tif)
            {
                case 2: return TimeInForce.GoodTillCancel;
                case 3: return TimeInForce.AtTheOpening;
                case 4: return TimeInForce.GoodTillDate;
                case 5: return TimeInForce.ImmediateOrCancel;
                case 6:
                case 7: return TimeInForce.FillOrKill;
                default: return TimeInForce.Day;
            }
        }

        static OrderType to_type(double limit, double stop)
        {
            // Only a positive price counts as set. Both prices give StopLimit, and neither gives
            // Market.
            return limit > 0 ? (stop > 0 ? OrderType.StopLimit : OrderType.Limit) : (stop > 0 ? OrderType.Stop : OrderType.Market);
        }

        /// <summary>
        /// Sends an order; the plug-in's id of it, -1 if refused. A negative quantity changes the working order whose id
        /// stands in symbol (the plug-in's ModifyOrder) to that quantity and these prices.
        /// </summary>
        public int PlaceOrder(string CID, string symbol, string account, bool isBuy, int quantity, double limit, double stop, int TIFType, DateTime TIFDate)
        {
            if (m_api == null)
                return -1;
            // In this case symbol holds the order's id as text. int.Parse throws on anything else.
            if (quantity < 0)
                return modify_order(int.Parse(symbol, CultureInfo.InvariantCulture), -quantity, limit, stop);

            Instrument instrument = get_instrument(null, null, symbol);
            Account acct = account_by_name(account);
            if (instrument == null || acct == null)
            {
                info(EMessageCodes.Error, EMessageAddressee.Broker, instrument == null ? "Unknown instrument " + symbol : "Unknown account " + account);
                return -1;
            }

            var profile = new OrderProfile(instrument)
            {
                Account = acct,
                BuySell = isBuy ? BuySell.Buy : BuySell.Sell,
                OrderType = to_type(limit, stop),
                TimeInForce = to_tif(TIFType),
                GoodTillDate = TIFDate,
                OrderQuantity = Quantity.FromDecimal(instrument, quantity),
                LimitPrice = limit > 0 ? Price.FromDouble(instrument, limit) : Price.Invalid,
                StopPrice = stop > 0 ? Price.FromDouble(instrument, stop) : Price.Invalid
            };
            lock (m_orders)
            {
                // the order's events come on the dispatcher; they wait here until the id is known
                if (!m_trades.SendOrder(profile))
                    return -1;
                // The id is assigned only after SendOrder accepts the profile, so refused orders
                // use no id. Without the entry, order_event would drop the order's first events.
                var order_info = new OrderInfo { Id = m_nextOrderId++, Hash = symbol, TIFType = TIFType, TIFDate = TIFDate };
                m_orders[profile.SiteOrderKey] = order_info;
                return order_info.Id;
            }
        }

        int modify_order(int id, int quantity, double limit, double stop)
        {
            OrderInfo order_info;
            lock (m_orders)
                order_info = m_orders.Values.FirstOrDefault(o => o.Id == id);
            // An order can be changed or cancelled only after at least one event has stored its
            // Order, because the profile is taken from it.
            if (order_info == null || order_info.Order == null)
                return -1;
            OrderProfile profile = order_info.Order.GetOrderProfile();
            Instrument instrument = order_info.Order.Instrument;
            // The current profile keeps instrument, account, side and time in force. Only
            // quantity, type and prices change.
            profile.Action = OrderAction.Change;
            profile.OrderQuantity = Quantity.FromDecimal(instrument, quantity);
            profile.OrderType = to_type(limit, stop);
            profile.LimitPrice = limit > 0 ? Price.FromDouble(instrument, limit) : Price.Invalid;
            profile.StopPrice = stop > 0 ? Price.FromDouble(instrument, stop) : Price.Invalid;
            return m_trades.SendOrder(profile) ? id : -1;
        }

        public bool CancelOrder(string CID, int id)
        {
            OrderInfo order_info;
            lock (m_orders)
                order_info = m_orders.Values.FirstOrDefault(o => o.Id == id);
            if (order_info == null || order_info.Order == null || m_trades == null)
                return false;
            OrderProfile profile = order_info.Order.GetOrderProfile();
            profile.Action = OrderAction.Delete;
            return m_trades.SendOrder(profile);
        }

        static int to_state(OrdStatus status)
        {
            switch (status)
            {
                case OrdStatus.PartiallyFilled: return 7; // osPartFilled
                case OrdStatus.Filled: return 3;          // osFilled
                case OrdStatus.Canceled: return 2;        // osCanceled
                case OrdStatus.Rejected: return 4;        // osRejected
                default: return 1;                        // osSubmitted
            }
        }

        void order_event(Order order, double fillPrice)
        {
            OrderInfo order_info;
            lock (m_orders)
            {
                // Events for orders not placed through PlaceOrder are ignored.
                if (!m_orders.TryGetValue(order.SiteOrderKey, out order_info))
                    return;
                order_info.Order = order;
            }
            report_order(order_info, fillPrice);
        }

        void report_order(OrderInfo o, double fillPrice)
        {
            Order order = o.Order;
            // Orders are reported only for accounts named in SubscribeOrderStates.
            if (!m_orderAccounts.Contains(order.Account.AccountName))
                return;
            foreach (OnOrderState callback in m_onOrderState.Values.ToList())
            {
                try
                {
                    // Side is sent as 1 for buy and 2 for sell. The price is the event's fill
                    // price when positive, else the average fill price.
                    callback(m_CID, order.Account.AccountName, o.Hash, o.Id, (int)order.OrderQuantity.ToDecimal(), (int)order.FillQuantity.ToDecimal(),
                        order.BuySell == BuySell.Buy ? 1 : 2, order.LimitPrice.IsValid ? order.LimitPrice.ToDouble() : 0, order.StopPrice.IsValid ? order.StopPrice.ToDouble() : 0,
                        fillPrice > 0 ? fillPrice : order.AverageFillPrice, to_state(order.OrdStatus), order.SiteOrderKey, o.TIFType, o.TIFDate);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("TTWrapper order state: " + ex.Message);
                }
            }
        }

        public void AdviseOrderStates(string CID, OnOrderState onOrderState)
        {
            // There is one callback per CID, and advising again replaces it.
            m_onOrderState[CID] = onOrderState;
        }

        /// <summary>Reports the account's orders from now on, starting with the ones it has.</summary>
        public void SubscribeOrderStates(string CID, string account)
        {
            // The account is added before the replay, so events arriving from now on are reported
            // too.
            m_orderAccounts.Add(account);
            List<OrderInfo> known;
            lock (m_orders)
                known = m_orders.Values.Where(o => o.Order != null && o.Order.Account.AccountName == account).ToList();
            foreach (OrderInfo o in known)
                report_order(o, -1);
        }

        public void AdviseOpenPLCallback(OnPositionPL onPositionPL)
        {
            m_onPositionPL = onPositionPL;
        }

        public void AdvisePositionsUpadates(string CID, OnPosition onPosition)
        {
            m_onPosition[CID] = onPosition;
        }

        public void SubscribePositionUpdates(string CID, string account)
        {
            Account acct = account_by_name(account);
            if (acct == null)
                return;
            // Each call starts another subscription, kept until Disconnect. Subscribing the same
            // account twice reports each update twice.
            var subscription = new PositionSubscription(acct, m_dispatcher);
            subscription.PositionUpdated += (s, e) =>
            {
                Position p = e.Position;
                // The hash is the TT instrument id as invariant text, the numeric form
                // get_instrument looks up directly.
                string hash = p.Instrument.InstrumentDetails.Id.ToString(CultureInfo.InvariantCulture);
                // The callbacks are read at event time, so a callback advised after subscribing
                // still receives updates.
                foreach (OnPosition callback in m_onPosition.Values.ToList())
                    callback(m_CID, account, hash, p.NetPosition, p.AverageOpenPrice, p.RealizedPnL, p.Currency);
                var onPL = m_onPositionPL;
                if (onPL != null)
                    onPL(m_CID, account, hash, p.OpenPnL, p.Currency);
            };
            lock (m_lock)
                m_accountSubscriptions.Add(subscription);
            subscription.Start();
        }

        public void AdviseBalanceUpadates(string CID, OnBalanceUpdate onBalance)
        {
            m_onBalance[CID] = onBalance;
        }

        public void SubscribeBalanceUpdates(string account)
        {
            Account acct = account_by_name(account);
            if (acct == null)
                return;
            var subscription = new AccountBalanceSubscription(acct, m_dispatcher);
            subscription.BalanceUpdated += (s, e) =>
            {
                foreach (OnBalanceUpdate callback in m_onBalance.Values.ToList())
                    callback(m_CID, account, e.Balance);
            };
            lock (m_lock)
                m_accountSubscriptions.Add(subscription);
            subscription.Start();
        }

        #endregion
    }
}
