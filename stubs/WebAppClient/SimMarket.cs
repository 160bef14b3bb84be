// Stand-in for the broker's Web API server side: a small simulated market (contracts whose prices move, a five-level
// book, minute history) and trading accounts (orders that work and fill against the moving prices, positions,
// balances). The SessionManager answers every request from this state.
using System;
using System.Collections.Generic;
using System.Linq;
using WebAPI_1;

namespace WebAppClient
{
    internal class SimContract
    {
        public ContractMetadata Meta;
        public int Tick;             // price increment in price units (price * correct_price_scale = real price)
        public int Last, Bid, Ask;
        public uint TotalVolume;
        public int Open, High, Low, YesterdayClose;
        public readonly List<TimeBar> Minutes = new List<TimeBar>();   // ascending, bar_utc_time = minute start (ms from base)
        public readonly List<Quote> Trades = new List<Quote>();        // today's trades
    }

    internal class SimOrder
    {
        public OrderStatus Status;
        public Order Order { get { return Status.order; } }
        public string CompoundId;
        public bool Triggered;
    }

    internal class SimAccount
    {
        public Account Account;
        public double Balance;
        public string Currency = "USD";
        public readonly Dictionary<uint, List<OpenPosition>> Open = new Dictionary<uint, List<OpenPosition>>();
        public readonly Dictionary<uint, List<PurchaseAndSalesGroup>> Groups = new Dictionary<uint, List<PurchaseAndSalesGroup>>();
    }

    internal class SimMarket
    {
        public readonly DateTime BaseTime;
        public readonly Dictionary<uint, SimContract> Contracts = new Dictionary<uint, SimContract>();
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public readonly Dictionary<string, List<SimAccount>> AccountsByUser = new Dictionary<string, List<SimAccount>>();
        public readonly Dictionary<string, SimOrder> Orders = new Dictionary<string, SimOrder>();  // by order_id
        public readonly Dictionary<string, double> UsdRates = new Dictionary<string, double> { { "USD", 1.0 }, { "EUR", 1.08 } };
        private readonly Random m_Random = new Random(7);
        private int m_NextOrderId = 1000;
        private int m_NextPositionId = 1;
        private long m_NextGroupId = 1;
        private ulong m_NextTransId = 1;

        public SimMarket()
        {
            BaseTime = DateTime.UtcNow.Date.AddDays(-30);
            AddContract(1, "F.US.EPZ5", "E-mini S&P 500, Dec 2025", "USD", 450000, 25, 12.5, true);
            AddContract(2, "F.US.CLEZ5", "Crude Light, Dec 2025", "USD", 7500, 1, 10.0, true);
            AddContract(3, "F.EU.DDZ5", "DAX Future, Dec 2025", "EUR", 2400000, 50, 12.5, false);
            Users["demo"] = "demo";
            Users["trader"] = "secret";
            int accountId = 101;
            foreach (string user in Users.Keys)
            {
                var list = new List<SimAccount>();
                for (int i = 0; i < 2; i++, accountId++)
                {
                    var account = new Account { account_id = accountId, brokerage_account_id = "B" + accountId, name = user.ToUpperInvariant() + "-" + (i + 1) };
                    list.Add(new SimAccount { Account = account, Balance = 100000 + 50000 * i });
                }
                AccountsByUser[user] = list;
            }
        }

        public long Now { get { return (long)(DateTime.UtcNow - BaseTime).TotalMilliseconds; } }

        private void AddContract(uint id, string symbol, string description, string currency, int price, int tick, double tickValue, bool mostActive)
        {
            var meta = new ContractMetadata
            {
                contract_id = id, contract_symbol = symbol, correct_price_scale = 0.01, display_price_scale = 2,
                description = description, title = symbol, tick_size = tick * 0.01, tick_value = tickValue, currency = currency,
                cfi_code = "FXXXXX", is_most_active = mostActive, instrument_group_name = symbol.Substring(0, symbol.Length - 2),
                position_tracking = 1, country_code = symbol.Substring(2, 2)
            };
            var c = new SimContract { Meta = meta, Tick = tick };
            // ten days of minute history from a random walk, ending at the start price
            var rnd = new Random((int)id);
            long now = Now / 60000 * 60000;
            int p = price;
            for (long t = now - 10L * 24 * 60 * 60000; t < now; t += 60000)
            {
                int o = p, h = p, l = p;
                for (int k = 0; k < 4; k++) { p += (rnd.Next(3) - 1) * tick; h = Math.Max(h, p); l = Math.Min(l, p); }
                c.Minutes.Add(new TimeBar { bar_utc_time = t, open_price = o, high_price = h, low_price = l, close_price = p, volume = (ulong)rnd.Next(1, 50) });
            }
            c.Last = p; c.Bid = p - tick; c.Ask = p + tick;
            long today = (long)(DateTime.UtcNow.Date - BaseTime).TotalMilliseconds;
            var todays = c.Minutes.Where(b => b.bar_utc_time >= today).ToList();
            var before = c.Minutes.LastOrDefault(b => b.bar_utc_time < today);
            c.YesterdayClose = before != null ? before.close_price : p;
            c.Open = todays.Count > 0 ? todays[0].open_price : p;
            c.High = todays.Count > 0 ? todays.Max(b => b.high_price) : p;
            c.Low = todays.Count > 0 ? todays.Min(b => b.low_price) : p;
            c.TotalVolume = (uint)todays.Sum(b => (long)b.volume);
            Contracts[id] = c;
        }

        public SimContract Find(string symbol)
        {
            foreach (SimContract c in Contracts.Values)
            {
                string s = c.Meta.contract_symbol;
                if (s == symbol || s.Substring(5) == symbol || s.Substring(5) == symbol.TrimStart('@') || (symbol.Length > 0 && s.Substring(5, s.Length - 7) == symbol))
                    return c;
            }
            return null;
        }

        /// <summary>One market step: each price moves by at most a tick and may trade; returns the new trades.</summary>
        public Dictionary<uint, Quote> Step()
        {
            var trades = new Dictionary<uint, Quote>();
            long now = Now;
            foreach (SimContract c in Contracts.Values)
            {
                int move = (m_Random.Next(3) - 1) * c.Tick;
                c.Last += move;
                c.Bid = c.Last - c.Tick * m_Random.Next(0, 2);
                c.Ask = c.Bid + c.Tick;
                if (m_Random.Next(3) == 0)
                    continue;
                var q = new Quote { type = (uint)Quote.Type.TRADE, price = c.Last, volume = (ulong)m_Random.Next(1, 6), quote_utc_time = now };
                AddTrade(c, q);
                trades[c.Meta.contract_id] = q;
            }
            return trades;
        }

        private void AddTrade(SimContract c, Quote q)
        {
            c.Trades.Add(q);
            c.TotalVolume += (uint)q.volume;
            c.High = Math.Max(c.High, q.price);
            c.Low = Math.Min(c.Low, q.price);
            long minute = q.quote_utc_time / 60000 * 60000;
            TimeBar bar = c.Minutes.Count > 0 ? c.Minutes[c.Minutes.Count - 1] : null;
            if (bar == null || bar.bar_utc_time != minute)
            {
                bar = new TimeBar { bar_utc_time = minute, open_price = q.price, high_price = q.price, low_price = q.price };
                c.Minutes.Add(bar);
            }
            bar.high_price = Math.Max(bar.high_price, q.price);
            bar.low_price = Math.Min(bar.low_price, q.price);
            bar.close_price = q.price;
            bar.volume += q.volume;
        }

        public RealTimeMarketData Snapshot(SimContract c, bool dom)
        {
            var data = new RealTimeMarketData { contract_id = c.Meta.contract_id, is_snapshot = true };
            data.market_values.Add(new MarketValues { open_price = c.Open, high_price = c.High, low_price = c.Low, close_price = c.Last, yesterday_close = c.YesterdayClose, yesterday_settlement = c.YesterdayClose, total_volume = c.TotalVolume });
            AddQuotes(data, c, dom, null);
            return data;
        }

        public RealTimeMarketData Update(SimContract c, bool dom, Quote trade)
        {
            var data = new RealTimeMarketData { contract_id = c.Meta.contract_id };
            AddQuotes(data, c, dom, trade);
            return data;
        }

        private void AddQuotes(RealTimeMarketData data, SimContract c, bool dom, Quote trade)
        {
            long now = Now;
            if (trade != null)
                data.quote.Add(trade);
            data.quote.Add(new Quote { type = (uint)Quote.Type.BESTBID, price = c.Bid, volume = (ulong)(10 + c.Bid % 7), quote_utc_time = now });
            data.quote.Add(new Quote { type = (uint)Quote.Type.BESTASK, price = c.Ask, volume = (ulong)(10 + c.Ask % 5), quote_utc_time = now });
            if (dom)
            {
                for (int i = 0; i < 5; i++)
                {
                    data.quote.Add(new Quote { type = (uint)Quote.Type.BID, price = c.Bid - i * c.Tick, volume = (ulong)(10 + 5 * i), quote_utc_time = now });
                    data.quote.Add(new Quote { type = (uint)Quote.Type.ASK, price = c.Ask + i * c.Tick, volume = (ulong)(12 + 5 * i), quote_utc_time = now });
                }
            }
        }

        public SimAccount FindAccount(string user, int accountId)
        {
            List<SimAccount> list;
            return user != null && AccountsByUser.TryGetValue(user, out list) ? list.FirstOrDefault(a => a.Account.account_id == accountId) : null;
        }

        public SimAccount Accounts(int accountId)
        {
            return AccountsByUser.Values.SelectMany(l => l).First(a => a.Account.account_id == accountId);
        }

        public string NewOrderId() { return (m_NextOrderId++).ToString(); }
        public ulong NewTransId() { return m_NextTransId++; }

        /// <summary>Price at which a working order fills now, or null.</summary>
        public int? FillPrice(SimOrder o)
        {
            SimContract c = Contracts[o.Order.contract_id];
            bool buy = o.Order.side == (uint)Order.Side.BUY;
            int stop = (int)o.Order.stop_price, limit = (int)o.Order.limit_price;
            switch ((Order.OrderType)o.Order.order_type)
            {
                case Order.OrderType.MKT: return buy ? c.Ask : c.Bid;
                case Order.OrderType.LMT:
                    if (buy ? c.Ask <= limit : c.Bid >= limit) return buy ? Math.Min(c.Ask, limit) : Math.Max(c.Bid, limit);
                    return null;
                case Order.OrderType.STP:
                    if (buy ? c.Last >= stop : c.Last <= stop) return buy ? c.Ask : c.Bid;
                    return null;
                case Order.OrderType.STL:
                    if (!o.Triggered && (buy ? c.Last >= stop : c.Last <= stop)) o.Triggered = true;
                    if (o.Triggered && (buy ? c.Ask <= limit : c.Bid >= limit)) return buy ? Math.Min(c.Ask, limit) : Math.Max(c.Bid, limit);
                    return null;
            }
            return null;
        }

        /// <summary>Books a fill into the account's positions (FIFO matching); returns the changed open positions and the new group, if any.</summary>
        public PositionStatus Book(SimAccount acc, SimContract c, bool buy, uint qty, int price)
        {
            uint id = c.Meta.contract_id;
            if (!acc.Open.ContainsKey(id)) acc.Open[id] = new List<OpenPosition>();
            if (!acc.Groups.ContainsKey(id)) acc.Groups[id] = new List<PurchaseAndSalesGroup>();
            var ps = new PositionStatus { account_id = acc.Account.account_id, contract_id = id, contract_metadata = c.Meta };
            double realPrice = price * c.Meta.correct_price_scale;
            long now = Now;
            PurchaseAndSalesGroup group = null;
            foreach (OpenPosition op in acc.Open[id].ToList())
            {
                if (qty == 0 || op.is_short != buy) break;
                uint matched = Math.Min(qty, op.qty);
                if (group == null)
                    group = new PurchaseAndSalesGroup { id = m_NextGroupId++ };
                double pnl = (op.is_short ? op.price_correct - realPrice : realPrice - op.price_correct) * matched * c.Meta.tick_value / c.Meta.tick_size;
                group.realized_profit_loss += pnl;
                group.matched_trade.Add(new MatchedTrade { qty = matched, price = op.price_correct, is_short = op.is_short, trade_utc_time = op.trade_utc_time });
                group.matched_trade.Add(new MatchedTrade { qty = matched, price = realPrice, is_short = !op.is_short, trade_utc_time = now });
                op.qty -= matched;
                qty -= matched;
                ps.open_position.Add(new OpenPosition { id = op.id, qty = op.qty, price_correct = op.price_correct, is_short = op.is_short, trade_utc_time = op.trade_utc_time });
                if (op.qty == 0) acc.Open[id].Remove(op);
            }
            if (group != null)
            {
                acc.Groups[id].Add(group);
                ps.purchase_and_sales_group.Add(group);
            }
            if (qty > 0)
            {
                var op = new OpenPosition { id = m_NextPositionId++, qty = qty, price_correct = realPrice, is_short = !buy, trade_utc_time = now };
                acc.Open[id].Add(op);
                ps.open_position.Add(new OpenPosition { id = op.id, qty = op.qty, price_correct = op.price_correct, is_short = op.is_short, trade_utc_time = now });
            }
            ps.is_short_open_position = acc.Open[id].Count > 0 && acc.Open[id][0].is_short;
            return ps;
        }
    }
}
