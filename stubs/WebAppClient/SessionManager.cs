// Stand-in for the broker Web API sample client's SessionManager: the session (logon, logoff, ping), the requests the
// application sends and the answers it gets through its consumer interfaces. Instead of a WebSocket to the broker it
// works on a small simulated market and accounts (SimMarket.cs); answers come asynchronously on the client's worker
// thread, as the real client's socket thread delivers them, and prices move every 200 ms.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SampleWebApp;
using WebAPI_1;

namespace WebAppClient
{
    public class SessionManager
    {
        public const string BASE_TIME_PATTERN = "yyyy'-'MM'-'dd'T'HH':'mm':'ss";

        private static SessionManager s_Manager;
        private static readonly object s_Lock = new object();

        private IConnectionProvider m_Connection;
        private IMarketDataListenerInterface m_MarketData;
        private ITradingConsumerInterface m_Trading;
        private ISessionInfoConsumerInterface m_SessionInfo;
        private IHistoricalDataConsumerInterface m_Historical;

        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private Thread m_Thread;
        private SimMarket m_Market;
        private string m_User;
        private string m_Token;
        private int m_NextRequestId;
        private readonly Dictionary<uint, uint> m_MDSubscriptions = new Dictionary<uint, uint>();      // contract -> level
        private readonly Dictionary<uint, uint> m_BarSubscriptions = new Dictionary<uint, uint>();     // request -> contract
        private uint m_TradeSubscription;

        public static SessionManager GetManager()
        {
            lock (s_Lock)
            {
                if (s_Manager == null)
                    s_Manager = new SessionManager();
                return s_Manager;
            }
        }

        public bool IsReady { get; private set; }

        public void RegisterConnectionProvider(IConnectionProvider provider) { m_Connection = provider; }
        public void RegisterMarketDataListener(IMarketDataListenerInterface listener) { m_MarketData = listener; }
        public void RegisterTradingConsumer(ITradingConsumerInterface consumer) { m_Trading = consumer; }
        public void RegisterSessionInfoConsumer(ISessionInfoConsumerInterface consumer) { m_SessionInfo = consumer; }
        public void RegisterHistoricalDataConsumer(IHistoricalDataConsumerInterface consumer) { m_Historical = consumer; }

        private uint NextId() { return (uint)Interlocked.Increment(ref m_NextRequestId); }

        private void Post(Action action)
        {
            if (m_Thread == null)
                throw new InvalidOperationException("Sending error: the session is not started");
            m_Queue.Add(action);
        }

        private void Run()
        {
            DateTime nextStep = DateTime.UtcNow;
            while (true)
            {
                Action action;
                int wait = Math.Max(0, (int)(nextStep - DateTime.UtcNow).TotalMilliseconds);
                if (m_Queue.TryTake(out action, wait))
                {
                    if (action == null)
                        return;
                    action();
                    continue;
                }
                nextStep = DateTime.UtcNow.AddMilliseconds(200);
                if (IsReady)
                    MarketStep();
            }
        }

        // ---- session ----

        public void LogOn(string user, string password, string server, string clientAppId)
        {
            if (string.IsNullOrEmpty(server))
                throw new ArgumentException("No such host is known: empty server URL");
            if (m_Thread == null)
            {
                m_Market = m_Market ?? new SimMarket();
                m_Thread = new Thread(Run) { IsBackground = true, Name = "WebAppClient" };
                m_Thread.Start();
            }
            Post(() =>
            {
                string known;
                // Logon is checked against the simulated market's user table; no broker server is
                // contacted.
                if (user == null || !m_Market.Users.TryGetValue(user, out known) || known != password)
                {
                    m_Connection.CPSessionError("Logon failed: incorrect username or password");
                    return;
                }
                if (string.IsNullOrEmpty(clientAppId))
                {
                    m_Connection.CPSessionError("Logon failed: client application is not allowed");
                    return;
                }
                m_User = user;
                m_Token = Guid.NewGuid().ToString("N");
                IsReady = true;
                m_Connection.CPSessionStarted(new LogonResult
                {
                    result_code = (uint)LogonResult.ResultCode.SUCCESS, base_time = m_Market.BaseTime.ToString(BASE_TIME_PATTERN),
                    session_token = m_Token, protocol_version_major = 2, protocol_version_minor = 0, user_id = user.GetHashCode() & 0xffff
                });
            });
        }

        public void Logoff()
        {
            Post(() =>
            {
                IsReady = false;
                m_MDSubscriptions.Clear();
                m_BarSubscriptions.Clear();
                m_TradeSubscription = 0;
                m_User = null;
                m_Connection.CPSessionStoped(new LoggedOff { logoff_reason = 1, text_message = "Logged off by request" });
            });
        }

        public void DoPing(string token)
        {
            Post(() =>
            {
                if (IsReady && token == m_Token)
                    m_Connection.CPPong();
                else
                    m_Connection.CPSessionError("Ping: invalid session token");
            });
        }

        // ---- accounts ----

        private List<SimAccount> Accounts { get { return m_User != null ? m_Market.AccountsByUser[m_User] : new List<SimAccount>(); } }

        public void RequestAccounts()
        {
            Post(() =>
            {
                var report = new AccountsReport();
                var brokerage = new Brokerage { id = 1, name = "Simulated Brokerage" };
                var series = new SalesSeries { number = "S1", name = "Sim" };
                foreach (SimAccount a in Accounts)
                    series.account.Add(a.Account);
                brokerage.sales_series.Add(series);
                report.brokerage.Add(brokerage);
                m_Trading.TCAccountsReceived(report);
            });
        }

        public void RequestCurrencyRates()
        {
            Post(() =>
            {
                var rates = new BrokerageCurrencyRates { brokerage_id = 1, master_currency = "USD", statement_date = m_Market.Now / 86400000 };
                foreach (KeyValuePair<string, double> r in m_Market.UsdRates)
                    rates.currency_rate.Add(new CurrencyRate { currency = r.Key, rate = r.Value });
                var report = new CurrencyRatesReport();
                report.brokerage_currency_rates.Add(rates);
                m_Trading.TCCurrencyRatesRequestResolved(report);
            });
        }

        public void RequestStatementBalances()
        {
            Post(() =>
            {
                var report = new LastStatementBalancesReport();
                int n = 1;
                foreach (SimAccount a in Accounts)
                    report.balance.Add(new Balance { id = n++, account_id = a.Account.account_id, currency = a.Currency, balance = a.Balance, total_value = a.Balance });
                m_Trading.TCLastStatementBalancesResolved(report);
            });
        }

        public uint RequestTradingSubscription()
        {
            uint id = NextId();
            Post(() =>
            {
                if (!IsReady)
                {
                    m_Trading.TCTradingSubscriptionStatus(new TradeSubscriptionStatus { id = id, status_code = (uint)TradeSubscriptionStatus.StatusCode.FAILURE, text_message = "Not logged on" });
                    return;
                }
                m_TradeSubscription = id;
                m_Trading.TCTradingSubscriptionStatus(new TradeSubscriptionStatus { id = id, status_code = (uint)TradeSubscriptionStatus.StatusCode.SUCCESS });
                foreach (SimOrder o in m_Market.Orders.Values.Where(o => Accounts.Any(a => a.Account.account_id == o.Status.account_id)).ToList())
                    m_Trading.TCOrderStatusChange(Copy(o, true));
                foreach (SimAccount a in Accounts)
                    foreach (uint contractId in a.Open.Keys)
                    {
                        var ps = new PositionStatus { is_snapshot = true, account_id = a.Account.account_id, contract_id = contractId, contract_metadata = m_Market.Contracts[contractId].Meta };
                        foreach (OpenPosition op in a.Open[contractId])
                            ps.open_position.Add(new OpenPosition { id = op.id, qty = op.qty, price_correct = op.price_correct, is_short = op.is_short, trade_utc_time = op.trade_utc_time });
                        foreach (PurchaseAndSalesGroup g in a.Groups[contractId])
                            ps.purchase_and_sales_group.Add(g);
                        ps.subscription_id.Add(id);
                        m_Trading.TCPositionStatusChange(ps);
                    }
                var done = new TradeSnapshotCompletion { subscription_id = id };
                done.subscription_scope.AddRange(new uint[] { 1, 2, 3 });
                m_Trading.TCTradingSnapshotCompletion(done);
            });
            return id;
        }

        // ---- market data ----

        public void RequestInstrumentSubscription(string symbol, MarketDataSubscription.Level level)
        {
            Post(() =>
            {
                SimContract c = m_Market.Find(symbol);
                if (c == null)
                {
                    m_MarketData.MDNotFoundSymbol(symbol);
                    return;
                }
                m_MarketData.MDInstrumentStaticInfo(symbol, new SymbolResolutionReport { contract_metadata = c.Meta });
                m_MarketData.MDResolvedSymbol(symbol);
                m_MDSubscriptions[c.Meta.contract_id] = (uint)level;
                m_MarketData.MDInstrumentSubscribed(new MarketDataSubscriptionStatus { contract_id = c.Meta.contract_id, level = (uint)level, status_code = 0, text_message = "Subscribed" });
                m_MarketData.MDInstrumentUpdate(m_Market.Snapshot(c, level == MarketDataSubscription.Level.TRADES_BBA_DOM));
            });
        }

        public void RequestInstrumentUnSubscription(string symbol)
        {
            Post(() =>
            {
                SimContract c = m_Market.Find(symbol);
                if (c != null)
                    m_MDSubscriptions.Remove(c.Meta.contract_id);
            });
        }

        private void MarketStep()
        {
            Dictionary<uint, Quote> trades = m_Market.Step();
            foreach (KeyValuePair<uint, uint> s in m_MDSubscriptions.ToList())
            {
                SimContract c = m_Market.Contracts[s.Key];
                Quote trade;
                trades.TryGetValue(s.Key, out trade);
                m_MarketData.MDInstrumentUpdate(m_Market.Update(c, s.Value == (uint)MarketDataSubscription.Level.TRADES_BBA_DOM, trade));
            }
            foreach (KeyValuePair<uint, uint> b in m_BarSubscriptions.ToList())
            {
                SimContract c = m_Market.Contracts[b.Value];
                var report = new TimeBarReport { request_id = b.Key, status_code = (uint)TimeBarReport.StatusCode.UPDATE, is_report_complete = true };
                report.time_bar.Add(c.Minutes[c.Minutes.Count - 1]);
                m_MarketData.MDTimeBarReportReceived(report);
            }
            WorkOrders();
        }

        // ---- history ----

        public uint RequestTimeBars(TimeBarParameters p, TimeBarRequest.RequestType type, uint requestId)
        {
            uint id = requestId != 0 ? requestId : NextId();
            Post(() =>
            {
                if (type == TimeBarRequest.RequestType.DROP)
                {
                    m_BarSubscriptions.Remove(id);
                    return;
                }
                SimContract c;
                var report = new TimeBarReport { request_id = id, is_report_complete = true };
                if (!m_Market.Contracts.TryGetValue(p.contract_id, out c))
                {
                    report.status_code = (uint)TimeBarReport.StatusCode.NOT_FOUND;
                    report.text_message = "Unknown contract " + p.contract_id;
                }
                else if (p.bar_unit != 8 && p.bar_unit != 7 && p.bar_unit != 6)
                {
                    report.status_code = (uint)TimeBarReport.StatusCode.INVALID_PARAMS;
                    report.text_message = "Unsupported bar unit " + p.bar_unit;
                }
                else
                {
                    long to = p.to_utc_time != 0 ? p.to_utc_time : m_Market.Now;
                    report.time_bar.AddRange(Aggregate(c, p.bar_unit, Math.Max(1u, p.units_number), p.from_utc_time, to));
                    report.up_to_utc_time = to;
                    if (type == TimeBarRequest.RequestType.SUBSCRIBE)
                    {
                        report.status_code = (uint)TimeBarReport.StatusCode.SUBSCRIBED;
                        m_BarSubscriptions[id] = c.Meta.contract_id;
                        m_MarketData.MDTimeBarReportReceived(report);
                        return;
                    }
                }
                m_Historical.HDTimeBarReportReceived(report);
            });
            return id;
        }

        private List<TimeBar> Aggregate(SimContract c, uint unit, uint number, long from, long to)
        {
            long span = unit == 8 ? 60000L * number : unit == 7 ? 3600000L * number : 0;
            var bars = new List<TimeBar>();
            TimeBar cur = null;
            foreach (TimeBar m in c.Minutes)
            {
                if (m.bar_utc_time < from || m.bar_utc_time >= to)
                    continue;
                long start = span > 0 ? m.bar_utc_time / span * span
                    : (long)(m_Market.BaseTime.AddMilliseconds(m.bar_utc_time).Date - m_Market.BaseTime).TotalMilliseconds;
                if (cur == null || cur.bar_utc_time != start)
                {
                    cur = new TimeBar { bar_utc_time = start, open_price = m.open_price, high_price = m.high_price, low_price = m.low_price };
                    bars.Add(cur);
                }
                cur.high_price = Math.Max(cur.high_price, m.high_price);
                cur.low_price = Math.Min(cur.low_price, m.low_price);
                cur.close_price = m.close_price;
                cur.volume += m.volume;
            }
            return bars;
        }

        public uint RequestTimeAndSales(TimeAndSalesParameters p, TimeAndSalesRequest.RequestType type, uint requestId)
        {
            uint id = requestId != 0 ? requestId : NextId();
            Post(() =>
            {
                if (type == TimeAndSalesRequest.RequestType.DROP)
                    return;
                SimContract c;
                var report = new TimeAndSalesReport { request_id = id };
                if (!m_Market.Contracts.TryGetValue(p.contract_id, out c))
                {
                    report.result_code = 104;
                }
                else
                {
                    long to = p.to_utc_time != 0 ? p.to_utc_time : m_Market.Now;
                    // trades of today as they happened; before them the minute history's prices (open, high, low, close)
                    long firstTrade = c.Trades.Count > 0 ? c.Trades[0].quote_utc_time : long.MaxValue;
                    foreach (TimeBar m in c.Minutes.Where(b => b.bar_utc_time >= p.from_utc_time && b.bar_utc_time < to && b.bar_utc_time < firstTrade / 60000 * 60000))
                    {
                        int[] prices = { m.open_price, m.high_price, m.low_price, m.close_price };
                        for (int i = 0; i < 4; i++)
                            report.quote.Add(new Quote { type = (uint)Quote.Type.TRADE, price = prices[i], volume = Math.Max(1, m.volume / 4), quote_utc_time = m.bar_utc_time + i * 15000 });
                    }
                    report.quote.AddRange(c.Trades.Where(q => q.quote_utc_time >= p.from_utc_time && q.quote_utc_time < to));
                }
                m_Historical.HDTimeAndSalesReportReceived(report);
            });
            return id;
        }

        // ---- orders ----

        private OrderStatus Copy(SimOrder o, bool snapshot)
        {
            OrderStatus s = o.Status;
            var copy = new OrderStatus
            {
                is_snapshot = snapshot, status = s.status, order_id = s.order_id, chain_order_id = s.chain_order_id, status_utc_time = m_Market.Now,
                fill_qty = s.fill_qty, avg_fill_price = s.avg_fill_price, remaining_qty = s.remaining_qty, account_id = s.account_id,
                submission_utc_time = s.submission_utc_time, order = s.order, compound_order_structure = s.compound_order_structure
            };
            copy.transaction_status.AddRange(s.transaction_status);
            copy.contract_metadata.Add(m_Market.Contracts[s.order.contract_id].Meta);
            if (m_TradeSubscription != 0)
                copy.subscription_id.Add(m_TradeSubscription);
            return copy;
        }

        private string Validate(Order order)
        {
            if (!IsReady) return "Not logged on";
            if (m_Market.FindAccount(m_User, order.account_id) == null) return "Unknown account " + order.account_id;
            if (!m_Market.Contracts.ContainsKey(order.contract_id)) return "Unknown contract " + order.contract_id;
            if (order.qty == 0) return "Order quantity must be positive";
            if ((order.order_type == (uint)Order.OrderType.LMT || order.order_type == (uint)Order.OrderType.STL) && order.limit_price <= 0) return "Limit price is required";
            if ((order.order_type == (uint)Order.OrderType.STP || order.order_type == (uint)Order.OrderType.STL) && order.stop_price <= 0) return "Stop price is required";
            return null;
        }

        private SimOrder Accept(Order order, string compoundId)
        {
            string id = m_Market.NewOrderId();
            var status = new OrderStatus { status = (uint)shared_1.OrderStatus.Status.WORKING, order_id = id, chain_order_id = id, account_id = order.account_id, remaining_qty = order.qty, submission_utc_time = m_Market.Now, order = order };
            status.transaction_status.Add(new TransactionStatus { status = status.status, trans_id = m_Market.NewTransId(), trans_utc_time = m_Market.Now, cl_order_id = order.cl_order_id, orig_cl_order_id = order.cl_order_id, order_qty = order.qty, limit_price = order.limit_price, stop_price = order.stop_price });
            if (compoundId != null)
                status.compound_order_structure = new CompoundOrderStructure { type = (uint)CompoundOrder.Type.OCO, cl_compound_id = compoundId };
            var o = new SimOrder { Status = status, CompoundId = compoundId };
            m_Market.Orders[id] = o;
            return o;
        }

        public uint RequestPlaceOrder(Order order, OrderAlgoParams algoParams)
        {
            uint id = NextId();
            Post(() =>
            {
                string error = Validate(order);
                if (error != null)
                {
                    m_Trading.TCOrderRequestRejection(new OrderRequestReject { request_id = id, reject_code = 1, text_message = error });
                    return;
                }
                m_Trading.TCOrderStatusChange(Copy(Accept(order, null), false));
                WorkOrders();
            });
            return id;
        }

        public uint RequestNewCompoundOrder(Dictionary<string, Order> orders, string compoundId, OrderAlgoParams algoParams)
        {
            uint id = NextId();
            Post(() =>
            {
                string error = orders.Count == 0 ? "Empty compound order" : orders.Values.Select(Validate).FirstOrDefault(e => e != null);
                if (error != null)
                {
                    m_Trading.TCOrderRequestRejection(new OrderRequestReject { request_id = id, reject_code = 1, text_message = error });
                    return;
                }
                foreach (Order order in orders.Values)
                    m_Trading.TCOrderStatusChange(Copy(Accept(order, compoundId), false));
                WorkOrders();
            });
            return id;
        }

        public uint RequestModifyOrder(ModifyOrder modify, OrderAlgoParams algoParams)
        {
            uint id = NextId();
            Post(() =>
            {
                SimOrder o;
                if (!m_Market.Orders.TryGetValue(modify.order_id ?? "", out o) || o.Status.status != (uint)shared_1.OrderStatus.Status.WORKING)
                {
                    m_Trading.TCOrderRequestRejection(new OrderRequestReject { request_id = id, reject_code = 2, text_message = "Order " + modify.order_id + " is not working" });
                    return;
                }
                Order order = o.Order;
                var changed = new Order
                {
                    account_id = order.account_id, contract_id = order.contract_id, cl_order_id = modify.cl_order_id, order_type = order.order_type, side = order.side,
                    duration = modify.duration != 0 ? modify.duration : order.duration, good_thru_date = modify.good_thru_date, is_manual = order.is_manual,
                    qty = modify.qty != 0 ? modify.qty : order.qty, limit_price = modify.limit_price != 0 ? modify.limit_price : order.limit_price,
                    stop_price = modify.stop_price != 0 ? modify.stop_price : order.stop_price, when_utc_time = modify.when_utc_time
                };
                o.Status.order = changed;
                o.Status.remaining_qty = changed.qty - o.Status.fill_qty;
                o.Status.transaction_status.Add(new TransactionStatus { status = (uint)shared_1.OrderStatus.Status.WORKING, trans_id = m_Market.NewTransId(), trans_utc_time = m_Market.Now, cl_order_id = modify.cl_order_id, orig_cl_order_id = modify.orig_cl_order_id, order_qty = changed.qty, limit_price = changed.limit_price, stop_price = changed.stop_price });
                m_Trading.TCOrderStatusChange(Copy(o, false));
                WorkOrders();
            });
            return id;
        }

        public uint RequestCancelOrder(CancelOrder cancel)
        {
            uint id = NextId();
            Post(() =>
            {
                SimOrder o;
                if (!m_Market.Orders.TryGetValue(cancel.order_id ?? "", out o) || o.Status.status != (uint)shared_1.OrderStatus.Status.WORKING)
                {
                    m_Trading.TCOrderRequestRejection(new OrderRequestReject { request_id = id, reject_code = 3, text_message = "Order " + cancel.order_id + " is not working" });
                    return;
                }
                Finish(o, shared_1.OrderStatus.Status.CANCELLED, cancel.cl_order_id, cancel.orig_cl_order_id);
            });
            return id;
        }

        private void Finish(SimOrder o, shared_1.OrderStatus.Status status, string clOrderId, string origClOrderId)
        {
            Order order = o.Order;
            o.Status.status = (uint)status;
            o.Status.order = new Order
            {
                account_id = order.account_id, contract_id = order.contract_id, cl_order_id = clOrderId, order_type = order.order_type, side = order.side, duration = order.duration,
                qty = order.qty, limit_price = order.limit_price, stop_price = order.stop_price, is_manual = order.is_manual, good_thru_date = order.good_thru_date
            };
            o.Status.transaction_status.Add(new TransactionStatus { status = (uint)status, trans_id = m_Market.NewTransId(), trans_utc_time = m_Market.Now, cl_order_id = clOrderId, orig_cl_order_id = origClOrderId, text_message = status.ToString() });
            m_Trading.TCOrderStatusChange(Copy(o, false));
        }

        private void WorkOrders()
        {
            foreach (SimOrder o in m_Market.Orders.Values.Where(x => x.Status.status == (uint)shared_1.OrderStatus.Status.WORKING).ToList())
            {
                if (o.Status.status != (uint)shared_1.OrderStatus.Status.WORKING)
                    continue;   // cancelled by an OCO sibling's fill in this pass
                int? price = m_Market.FillPrice(o);
                if (price == null)
                    continue;
                SimAccount acc = m_Market.Accounts(o.Status.account_id);
                SimContract c = m_Market.Contracts[o.Order.contract_id];
                uint qty = o.Order.qty - o.Status.fill_qty;
                o.Status.fill_qty += qty;
                o.Status.remaining_qty = 0;
                o.Status.avg_fill_price = price.Value;
                o.Status.status = (uint)shared_1.OrderStatus.Status.FILLED;
                o.Status.transaction_status.Add(new TransactionStatus { status = o.Status.status, trans_id = m_Market.NewTransId(), trans_utc_time = m_Market.Now, cl_order_id = o.Order.cl_order_id, orig_cl_order_id = o.Order.cl_order_id, fill_qty = qty, fill_price = price.Value });
                m_Trading.TCOrderStatusChange(Copy(o, false));
                PositionStatus ps = m_Market.Book(acc, c, o.Order.side == (uint)Order.Side.BUY, qty, price.Value);
                if (m_TradeSubscription != 0)
                    ps.subscription_id.Add(m_TradeSubscription);
                m_Trading.TCPositionStatusChange(ps);
                if (o.CompoundId != null)
                    foreach (SimOrder sibling in m_Market.Orders.Values.Where(x => x.CompoundId == o.CompoundId && x != o && x.Status.status == (uint)shared_1.OrderStatus.Status.WORKING).ToList())
                        Finish(sibling, shared_1.OrderStatus.Status.CANCELLED, sibling.Order.cl_order_id, sibling.Order.cl_order_id);
            }
        }

        public uint RequestHistoricalOrders(int accountId, long fromUtcTime, long toUtcTime)
        {
            uint id = NextId();
            Post(() =>
            {
                var report = new HistoricalOrdersReport();
                foreach (SimOrder o in m_Market.Orders.Values)
                {
                    bool mine = Accounts.Any(a => a.Account.account_id == o.Status.account_id) && (accountId == 0 || accountId == o.Status.account_id);
                    if (mine && o.Status.submission_utc_time >= fromUtcTime && o.Status.submission_utc_time <= toUtcTime)
                        report.order_status.Add(Copy(o, false));
                }
                m_Trading.TCHistoricalOrdersRequestResolved(report);
            });
            return id;
        }
    }
}
