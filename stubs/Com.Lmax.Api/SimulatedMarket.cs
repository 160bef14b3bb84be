// Stand-in for the LMAX exchange behind the .NET API: a small simulated venue held in this process. It keeps the
// accounts a login is checked against, five instruments whose prices move with time, a three-level order book around
// each price, working limit and stop orders that fill when the price reaches them, positions and account balances,
// and writes historic data as gzip CSV files (one per day, LMAX's columns) that the session hands out as URIs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.OrderBook;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;

namespace Com.Lmax.Api
{
    public sealed class SimulatedMarket
    {
        public static readonly SimulatedMarket Instance = new SimulatedMarket();

        public sealed class Account
        {
            public long Id;
            public string Username, Password, Currency;
            public ProductType Product;
            public decimal Balance;
            public readonly Dictionary<long, PositionEvent> Positions = new Dictionary<long, PositionEvent>();
            public readonly List<Order.Order> Working = new List<Order.Order>();
        }

        sealed class Listed
        {
            public Instrument Instrument;
            public double BasePrice;
        }

        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        readonly object m_lock = new object();
        readonly List<Account> m_accounts = new List<Account>();
        readonly List<Listed> m_instruments = new List<Listed>();
        readonly List<SimulatedSession> m_sessions = new List<SimulatedSession>();
        Timer m_timer;
        long m_next_order_id = 1000, m_next_execution_id = 5000;

        SimulatedMarket()
        {
            // The venue's accounts (the demo venue's test logins).
            AddAccount(1001, "demo", "demo", ProductType.CFD_DEMO, "USD", 10000m);
            AddAccount(2001, "live", "live", ProductType.CFD_LIVE, "USD", 10000m);

            var fx = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
            List(4001, "EUR/USD", "EURUSD", "CURRENCY", 1.1000, 0.00001m, 10000m, "USD", new TimeSpan(22, 5, 0), new TimeSpan(22, 0, 0), fx);
            List(4002, "GBP/USD", "GBPUSD", "CURRENCY", 1.2700, 0.00001m, 10000m, "USD", new TimeSpan(22, 5, 0), new TimeSpan(22, 0, 0), fx);
            List(4004, "USD/JPY", "USDJPY", "CURRENCY", 150.00, 0.001m, 10000m, "JPY", new TimeSpan(22, 5, 0), new TimeSpan(22, 0, 0), fx);
            List(100101, "UK 100 (FTSE 100)", "FTSE", "INDEX", 7500.0, 0.1m, 1m, "GBP", new TimeSpan(0, 0, 0), new TimeSpan(21, 0, 0), fx);
            List(100801, "Gold (Spot)", "XAU", "COMMODITY", 2000.00, 0.01m, 100m, "USD", new TimeSpan(23, 0, 0), new TimeSpan(22, 0, 0), fx);
        }

        void AddAccount(long id, string user, string password, ProductType product, string currency, decimal balance)
        {
            m_accounts.Add(new Account { Id = id, Username = user, Password = password, Product = product, Currency = currency, Balance = balance });
        }

        void List(long id, string name, string symbol, string asset, double price, decimal increment, decimal size, string currency, TimeSpan open, TimeSpan close, List<DayOfWeek> days)
        {
            m_instruments.Add(new Listed
            {
                BasePrice = price,
                Instrument = new Instrument(id, name, new UnderlyingInfo(symbol, asset), new CalendarInfo(open, close, days),
                    new ContractDetails(currency, size, size), new OrderBookDetails(increment, increment < 0.01m ? 0.1m : 1m)),
            });
        }

        // ---- login and sessions ----

        internal string Authenticate(string url, LoginRequest request, out Account account)
        {
            account = null;
            Uri uri;
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out uri))
                return "Invalid venue URL: " + url;
            lock (m_lock)
                account = m_accounts.FirstOrDefault(a => a.Username == request.Username && a.Password == request.Password);
            if (account == null)
                return "Login failed: invalid username or password";
            if (account.Product != request.ProductType)
                return "Login failed: the account is not a " + request.ProductType + " account";
            return null;
        }

        internal void Attach(SimulatedSession session)
        {
            lock (m_lock)
            {
                m_sessions.Add(session);
                if (m_timer == null)
                    m_timer = new Timer(_ => OnTimer(), null, 250, 250);
            }
        }

        internal void Detach(SimulatedSession session)
        {
            lock (m_lock)
                m_sessions.Remove(session);
        }

        SimulatedSession[] SessionsOf(Account account)
        {
            lock (m_lock)
                return m_sessions.Where(s => s.Account == account).ToArray();
        }

        // ---- instruments and prices ----

        internal List<Instrument> Search(string query, long offsetId, out bool hasMore)
        {
            const int page = 3;
            var found = m_instruments.Select(l => l.Instrument)
                .Where(i => string.IsNullOrEmpty(query) || i.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(i => i.Id > offsetId).OrderBy(i => i.Id).ToList();
            hasMore = found.Count > page;
            return found.Take(page).ToList();
        }

        Listed Find(long instrumentId)
        {
            return m_instruments.FirstOrDefault(l => l.Instrument.Id == instrumentId);
        }

        internal bool Exists(long instrumentId) { return Find(instrumentId) != null; }

        /// <summary>The instrument's mid price at a time: slow and fast waves plus a per-second jitter.</summary>
        static double Mid(Listed l, DateTime utc)
        {
            double s = (utc - Epoch).TotalSeconds;
            long id = l.Instrument.Id;
            long second = (long)Math.Floor(s);
            double jitter = ((Hash(id, second) % 2001) - 1000) / 1000.0;
            double move = 0.003 * Math.Sin(2 * Math.PI * s / 21600 + id) + 0.001 * Math.Sin(2 * Math.PI * s / 2700 + id * 0.7)
                + 0.0003 * Math.Sin(2 * Math.PI * s / 97 + id * 1.3) + 0.00005 * jitter;
            return Round(l, l.BasePrice * (1 + move));
        }

        static long Hash(long a, long b)
        {
            unchecked
            {
                ulong x = (ulong)(a * 1000003L) ^ (ulong)b * 0x9E3779B97F4A7C15UL;
                x ^= x >> 31; x *= 0xBF58476D1CE4E5B9UL; x ^= x >> 29;
                return (long)(x & 0x7FFFFFFF);
            }
        }

        static double Round(Listed l, double price)
        {
            double inc = (double)l.Instrument.OrderBook.PriceIncrement;
            return Math.Round(Math.Round(price / inc) * inc, 6);
        }

        static void Book(Listed l, DateTime utc, out double bid, out double ask)
        {
            double mid = Mid(l, utc);
            double inc = (double)l.Instrument.OrderBook.PriceIncrement;
            bid = Math.Round(mid - 5 * inc, 6);
            ask = Math.Round(mid + 5 * inc, 6);
        }

        OrderBookEvent BookEvent(Listed l, DateTime utc)
        {
            double bid, ask;
            Book(l, utc, out bid, out ask);
            double inc = (double)l.Instrument.OrderBook.PriceIncrement;
            var ev = new OrderBookEvent
            {
                InstrumentId = l.Instrument.Id,
                Timestamp = (long)(utc - Epoch).TotalMilliseconds,
                BidPrices = Enumerable.Range(0, 3).Select(i => new PricePoint((decimal)Math.Round(bid - i * 2 * inc, 6), 10m * (i + 1) + utc.Second % 5)).ToList(),
                AskPrices = Enumerable.Range(0, 3).Select(i => new PricePoint((decimal)Math.Round(ask + i * 2 * inc, 6), 12m * (i + 1) + utc.Second % 3)).ToList(),
                HasLastTradedPrice = true,
                LastTradedPrice = (decimal)Mid(l, utc.AddSeconds(-1)),
            };
            DateTime day = utc.Date;
            var samples = Enumerable.Range(0, (int)((utc - day).TotalMinutes / 10) + 1).Select(i => Mid(l, day.AddMinutes(10 * i))).ToList();
            ev.HasDailyHighestTradedPrice = ev.HasDailyLowestTradedPrice = ev.HasMarketClosePrice = true;
            ev.DailyHighestTradedPrice = (decimal)samples.Max();
            ev.DailyLowestTradedPrice = (decimal)samples.Min();
            ev.MarketClosePrice = (decimal)Mid(l, day.AddSeconds(-1));
            return ev;
        }

        void OnTimer()
        {
            DateTime now = DateTime.UtcNow;
            SimulatedSession[] sessions;
            lock (m_lock) sessions = m_sessions.ToArray();
            foreach (var s in sessions)
                foreach (long id in s.BookSubscriptions)
                {
                    var l = Find(id);
                    if (l != null) s.Post(() => s.RaiseMarketData(BookEvent(l, now)));
                }
            foreach (var account in m_accounts)
            {
                Order.Order[] working;
                lock (m_lock) working = account.Working.ToArray();
                foreach (var order in working)
                    TryFill(account, order, now);
            }
        }

        // ---- orders ----

        internal void Place(Account account, OrderSpecification spec, OrderType type, decimal? limit, decimal? stop)
        {
            var l = Find(spec.InstrumentId);
            string reject = l == null ? "INSTRUMENT_DOES_NOT_EXIST" : spec.Quantity == 0 ? "INVALID_QUANTITY"
                : (type == OrderType.LIMIT && !(limit > 0)) || (type == OrderType.STOP && !(stop > 0)) ? "INVALID_PRICE" : null;
            if (reject != null)
            {
                foreach (var s in SessionsOf(account))
                    s.Post(() => s.RaiseRejected(new InstructionRejectedEvent(spec.InstructionId, account.Id, spec.InstrumentId, reject)));
                return;
            }
            var order = new Order.Order
            {
                InstructionId = spec.InstructionId,
                OriginalInstructionId = spec.InstructionId,
                OrderId = Interlocked.Increment(ref m_next_order_id).ToString(CultureInfo.InvariantCulture),
                AccountId = account.Id,
                InstrumentId = spec.InstrumentId,
                Quantity = spec.Quantity,
                LimitPrice = limit,
                StopReferencePrice = stop,
                OrderType = type,
                TimeInForce = spec.TimeInForce,
            };
            lock (m_lock) account.Working.Add(order);
            Notify(account, order.Clone(), null);
            if (!TryFill(account, order, DateTime.UtcNow) && type != OrderType.STOP
                && (spec.TimeInForce == TimeInForce.IMMEDIATE_FILL_OR_KILL || spec.TimeInForce == TimeInForce.FILL_OR_KILL || type == OrderType.MARKET))
                Cancel(account, order);
        }

        internal void CancelOrder(Account account, CancelOrderRequest request)
        {
            Order.Order order;
            lock (m_lock)
                order = account.Working.FirstOrDefault(o => o.InstructionId == request.OriginalInstructionId && o.InstrumentId == request.InstrumentId);
            if (order == null)
            {
                foreach (var s in SessionsOf(account))
                    s.Post(() => s.RaiseRejected(new InstructionRejectedEvent(request.InstructionId, account.Id, request.InstrumentId, "ORDER_NOT_FOUND")));
                return;
            }
            Cancel(account, order);
        }

        void Cancel(Account account, Order.Order order)
        {
            lock (m_lock)
            {
                if (!account.Working.Remove(order)) return;
                order.CancelledQuantity = order.Quantity - order.FilledQuantity;
            }
            var execution = new Execution
            {
                ExecutionId = Interlocked.Increment(ref m_next_execution_id),
                CancelledQuantity = order.CancelledQuantity,
                Order = order.Clone(),
            };
            Notify(account, execution.Order, execution);
        }

        /// <summary>Fills a working order in full when the book reaches its price: market at once, limit at or better, stop once touched.</summary>
        bool TryFill(Account account, Order.Order order, DateTime utc)
        {
            var l = Find(order.InstrumentId);
            double bid, ask;
            Book(l, utc, out bid, out ask);
            bool buy = order.Quantity > 0;
            double price = buy ? ask : bid;
            bool fill;
            switch (order.OrderType)
            {
                case OrderType.LIMIT: fill = buy ? ask <= (double)order.LimitPrice : bid >= (double)order.LimitPrice; break;
                case OrderType.STOP: fill = buy ? ask >= (double)order.StopReferencePrice : bid <= (double)order.StopReferencePrice; break;
                default: fill = true; break;
            }
            if (!fill) return false;
            decimal quantity, fillPrice = (decimal)price;
            lock (m_lock)
            {
                if (!account.Working.Remove(order)) return false;
                quantity = order.Quantity - order.FilledQuantity;
                order.FilledQuantity = order.Quantity;
                PositionEvent position;
                if (!account.Positions.TryGetValue(order.InstrumentId, out position))
                    account.Positions[order.InstrumentId] = position = new PositionEvent { AccountId = account.Id, InstrumentId = order.InstrumentId };
                decimal size = l.Instrument.Contract.ContractSize;
                decimal cost = quantity * fillPrice * size;
                if (position.OpenQuantity == 0 || Math.Sign(position.OpenQuantity) == Math.Sign(quantity) || Math.Abs(quantity) <= Math.Abs(position.OpenQuantity))
                {
                    if (position.OpenQuantity != 0 && Math.Sign(position.OpenQuantity) != Math.Sign(quantity))
                    {
                        // Closing: realise the profit of the closed part at its average cost.
                        decimal closedCost = position.OpenCost * (-quantity / position.OpenQuantity);
                        account.Balance += -cost - closedCost;
                        position.OpenCost -= closedCost;
                    }
                    else
                        position.OpenCost += cost;
                    position.OpenQuantity += quantity;
                }
                else
                {
                    // Reversing: close all, open the rest.
                    account.Balance += -(position.OpenQuantity * fillPrice * size) - position.OpenCost;
                    position.OpenQuantity += quantity;
                    position.OpenCost = position.OpenQuantity * fillPrice * size;
                }
                position.CumulativeCost += cost;
            }
            var execution = new Execution
            {
                ExecutionId = Interlocked.Increment(ref m_next_execution_id),
                Price = fillPrice,
                Quantity = quantity,
                Order = order.Clone(),
            };
            Notify(account, execution.Order, execution);
            return true;
        }

        void Notify(Account account, Order.Order order, Execution execution)
        {
            PositionEvent position = null;
            lock (m_lock)
                if (execution != null && execution.Quantity != 0)
                {
                    var p = account.Positions[order.InstrumentId];
                    position = new PositionEvent { AccountId = p.AccountId, InstrumentId = p.InstrumentId, OpenQuantity = p.OpenQuantity, OpenCost = p.OpenCost, CumulativeCost = p.CumulativeCost };
                }
            AccountStateEvent state = execution != null ? AccountState(account) : null;
            foreach (var s in SessionsOf(account))
            {
                if (execution != null) s.Post(() => s.RaiseExecution(execution));
                s.Post(() => s.RaiseOrder(order));
                if (position != null) s.Post(() => s.RaisePosition(position));
                if (state != null) s.Post(() => s.RaiseAccountState(state));
            }
        }

        internal AccountStateEvent AccountState(Account account)
        {
            DateTime now = DateTime.UtcNow;
            lock (m_lock)
            {
                decimal upl = 0, margin = 0;
                foreach (var p in account.Positions.Values)
                {
                    var l = Find(p.InstrumentId);
                    decimal value = p.OpenQuantity * (decimal)Mid(l, now) * l.Instrument.Contract.ContractSize;
                    upl += value - p.OpenCost;
                    margin += Math.Abs(value) * 0.05m;
                }
                return new AccountStateEvent(account.Id, account.Balance, account.Balance + upl - margin, upl, margin);
            }
        }

        internal PositionEvent[] PositionsOf(Account account)
        {
            lock (m_lock) return account.Positions.Values.ToArray();
        }

        // ---- historic data ----

        static DateTime Utc(DateTime t) { return t.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(t, DateTimeKind.Utc) : t.ToUniversalTime(); }

        /// <summary>Writes the request's data as gzip CSV files, one per UTC day, and returns their URIs.</summary>
        internal List<Uri> History(IHistoricMarketDataRequest request)
        {
            var l = Find(request.InstrumentId);
            if (l == null) throw new ArgumentException("Unknown instrument " + request.InstrumentId);
            DateTime from = Utc(request.From), to = Utc(request.To);
            if (to > DateTime.UtcNow) to = DateTime.UtcNow;
            var aggregate = request as AggregateHistoricMarketDataRequest;
            bool daily = aggregate != null && aggregate.Resolution == Resolution.DAY_1;
            bool ask = aggregate != null && aggregate.Options.Contains(Option.Ask);
            string folder = Path.Combine(Path.GetTempPath(), "lmax-standin-history", request.InstrumentId.ToString(CultureInfo.InvariantCulture));
            Directory.CreateDirectory(folder);
            var uris = new List<Uri>();
            for (DateTime day = daily ? new DateTime(from.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc) : from.Date; day <= to && uris.Count < 400; day = daily ? day.AddYears(1) : day.AddDays(1))
            {
                DateTime end = daily ? day.AddYears(1) : day.AddDays(1);
                if (end <= from) continue;
                string kind = aggregate == null ? "tob" : (daily ? "day" : "min") + (ask ? "-ask" : "-bid");
                string file = Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, "{0}-{1:yyyy-MM-dd}-{2}.csv.gz", kind, day, (long)(to - Epoch).TotalMinutes));
                if (!File.Exists(file))
                    WriteCsv(file, aggregate == null ? TopOfBook(l, Max(day, from), Min(end, to)) : Bars(l, day, Min(end, to), daily, ask));
                uris.Add(new Uri(file));
            }
            return uris;
        }

        static DateTime Max(DateTime a, DateTime b) { return a > b ? a : b; }
        static DateTime Min(DateTime a, DateTime b) { return a < b ? a : b; }

        static void WriteCsv(string file, IEnumerable<string> lines)
        {
            string tmp = file + "." + Guid.NewGuid().ToString("N");
            using (var gz = new GZipStream(File.Create(tmp), CompressionMode.Compress))
            using (var w = new StreamWriter(gz, new UTF8Encoding(false)))
                foreach (string line in lines)
                    w.Write(line + "\n");
            try { File.Move(tmp, file); } catch (IOException) { File.Delete(tmp); }
        }

        static string F(double v) { return v.ToString("0.######", CultureInfo.InvariantCulture); }

        /// <summary>timestamp,bid price,bid quantity,ask price,ask quantity every 10 seconds.</summary>
        static IEnumerable<string> TopOfBook(Listed l, DateTime from, DateTime to)
        {
            yield return "TIMESTAMP,BID_PRICE_1,BID_QUANTITY_1,ASK_PRICE_1,ASK_QUANTITY_1";
            for (DateTime t = new DateTime(from.Ticks - from.Ticks % (10 * TimeSpan.TicksPerSecond), DateTimeKind.Utc); t < to; t = t.AddSeconds(10))
            {
                if (t < from) continue;
                double bid, ask;
                Book(l, t, out bid, out ask);
                yield return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", (long)(t - Epoch).TotalMilliseconds, F(bid), 10 + t.Second % 5, F(ask), 12 + t.Second % 3);
            }
        }

        /// <summary>timestamp,open,high,low,close,up volume,down volume,unchanged volume,up ticks,down ticks,unchanged ticks
        /// per minute (sampled every 5 s) or per day (sampled every 15 min), built from the bid or ask.</summary>
        static IEnumerable<string> Bars(Listed l, DateTime from, DateTime to, bool daily, bool ask)
        {
            yield return "TIMESTAMP,OPEN,HIGH,LOW,CLOSE,UP_VOLUME,DOWN_VOLUME,UNCHANGED_VOLUME,UP_TICKS,DOWN_TICKS,UNCHANGED_TICKS";
            TimeSpan bar = daily ? TimeSpan.FromDays(1) : TimeSpan.FromMinutes(1), step = daily ? TimeSpan.FromMinutes(15) : TimeSpan.FromSeconds(5);
            for (DateTime t = from; t + bar <= to; t += bar)
            {
                if (!l.Instrument.Calendar.TradingDays.Contains(t.DayOfWeek)) continue;
                var prices = new List<double>();
                for (DateTime s = t; s < t + bar; s += step)
                {
                    double b, a;
                    Book(l, s, out b, out a);
                    prices.Add(ask ? a : b);
                }
                int up = 0, down = 0, same = 0;
                for (int i = 1; i < prices.Count; i++)
                {
                    if (prices[i] > prices[i - 1]) up++; else if (prices[i] < prices[i - 1]) down++; else same++;
                }
                yield return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}", (long)(t - Epoch).TotalMilliseconds,
                    F(prices[0]), F(prices.Max()), F(prices.Min()), F(prices[prices.Count - 1]), up * 10, down * 10, same * 10, up, down, same);
            }
        }
    }
}
