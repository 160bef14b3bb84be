// Stand-in for the TT platform behind the TT .NET SDK: a small simulated market per app key. It keeps five futures, a
// 10-level book for each whose prices move every 250 ms, trades printed against the book, the session's open/high/low/
// volume, the orders sent (market, limit, stop, stop-limit; fills when the book reaches them), positions with average
// price and P&L, and account balances.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace tt_net_sdk
{
    internal class SimMarket
    {
        internal class Level { public Price Price; public decimal Quantity; }

        internal class Book
        {
            public Instrument Instrument;
            public double Mid;
            public List<Level> Bids = new List<Level>();
            public List<Level> Asks = new List<Level>();
            public Price Last = Price.Invalid, Open = Price.Invalid, High = Price.Invalid, Low = Price.Invalid;
            public decimal LastQuantity, Volume;
            public Book Copy()
            {
                var b = (Book)MemberwiseClone();
                b.Bids = Bids.Select(l => new Level { Price = l.Price, Quantity = l.Quantity }).ToList();
                b.Asks = Asks.Select(l => new Level { Price = l.Price, Quantity = l.Quantity }).ToList();
                return b;
            }
        }

        const int Depth = 10;
        const double StartBalance = 100000;
        static readonly Dictionary<string, SimMarket> s_markets = new Dictionary<string, SimMarket>();

        internal TTAPI Api;
        internal readonly List<Instrument> Instruments = new List<Instrument>();
        readonly Dictionary<ulong, Book> m_books = new Dictionary<ulong, Book>();
        readonly List<PriceSubscription> m_prices = new List<PriceSubscription>();
        readonly List<TradeSubscription> m_trades = new List<TradeSubscription>();
        readonly List<PositionSubscription> m_positionSubs = new List<PositionSubscription>();
        readonly List<AccountBalanceSubscription> m_balanceSubs = new List<AccountBalanceSubscription>();
        readonly Dictionary<string, Order> m_orders = new Dictionary<string, Order>();
        readonly Dictionary<string, Position> m_positions = new Dictionary<string, Position>();
        readonly Dictionary<string, double> m_balances = new Dictionary<string, double>();
        readonly Random m_random;
        readonly object m_lock = new object();
        Timer m_timer;
        int m_nextOrder = 1;

        SimMarket(string key)
        {
            m_random = new Random(key.GetHashCode());
            Add(MarketId.CME, "ES", "ES Dec25", "ESZ5", 0.25m, 50m, new DateTime(2025, 12, 19), 6000);
            Add(MarketId.CME, "NQ", "NQ Dec25", "NQZ5", 0.25m, 20m, new DateTime(2025, 12, 19), 21000);
            Add(MarketId.CME, "6E", "6E Dec25", "6EZ5", 0.00005m, 125000m, new DateTime(2025, 12, 15), 1.16);
            Add(MarketId.NYMEX, "CL", "CL Jan26", "CLF6", 0.01m, 1000m, new DateTime(2025, 12, 19), 62.5);
            Add(MarketId.Eurex, "FGBL", "FGBL Dec25", "FGBLZ5", 0.01m, 1000m, new DateTime(2025, 12, 8), 128.5);
        }

        void Add(MarketId market, string product, string name, string alias, decimal tick, decimal pointValue, DateTime expiry, double price)
        {
            var instrument = new Instrument(new Product(market, ProductType.Future, product), name, new InstrumentDetails
            {
                Id = (ulong)(1000 + Instruments.Count * 111), Alias = alias, TickSize = tick, PointValue = pointValue, ExpirationDate = expiry
            });
            Instruments.Add(instrument);
            var book = new Book { Instrument = instrument, Mid = price };
            Rebuild(book);
            m_books.Add(instrument.InstrumentDetails.Id, book);
        }

        internal static SimMarket For(string key)
        {
            lock (s_markets)
            {
                SimMarket market;
                if (!s_markets.TryGetValue(key, out market))
                    s_markets.Add(key, market = new SimMarket(key));
                return market;
            }
        }

        internal static SimMarket Of(Dispatcher dispatcher)
        {
            TTAPI api = dispatcher == null ? null : dispatcher.Api;
            return api != null && api.Started ? api.Market : null;
        }

        internal void Start()
        {
            lock (m_lock)
                if (m_timer == null)
                    m_timer = new Timer(_ => Step(), null, 250, 250);
        }

        double Tick(Book b) { return (double)b.Instrument.InstrumentDetails.TickSize; }

        void Rebuild(Book b)
        {
            double tick = Tick(b);
            double bestBid = Math.Floor(b.Mid / tick) * tick;
            b.Bids.Clear();
            b.Asks.Clear();
            for (int i = 0; i < Depth; i++)
            {
                b.Bids.Add(new Level { Price = Price.FromDouble(b.Instrument, bestBid - i * tick), Quantity = m_random.Next(1, 40) + i * 5 });
                b.Asks.Add(new Level { Price = Price.FromDouble(b.Instrument, bestBid + (i + 1) * tick), Quantity = m_random.Next(1, 40) + i * 5 });
            }
        }

        void Trade(Book b, Price price, decimal qty)
        {
            b.Last = price;
            b.LastQuantity = qty;
            b.Volume += qty;
            if (!b.Open.IsValid) b.Open = price;
            if (!b.High.IsValid || price.ToDouble() > b.High.ToDouble()) b.High = price;
            if (!b.Low.IsValid || price.ToDouble() < b.Low.ToDouble()) b.Low = price;
        }

        /// <summary>One market step: every book moves by up to two ticks, a trade prints, orders and P&amp;L follow.</summary>
        void Step()
        {
            lock (m_lock)
            {
                try
                {
                    foreach (Book b in m_books.Values)
                    {
                        b.Mid += (m_random.Next(5) - 2) * Tick(b);
                        Rebuild(b);
                        bool atAsk = m_random.Next(2) == 0;
                        Trade(b, atAsk ? b.Asks[0].Price : b.Bids[0].Price, m_random.Next(1, 10));
                        Publish(b, new List<FieldId> { FieldId.BestBidPrice, FieldId.BestAskPrice, FieldId.BestBidQuantity, FieldId.BestAskQuantity,
                            FieldId.LastTradedPrice, FieldId.LastTradedQuantity, FieldId.OpenPrice, FieldId.HighPrice, FieldId.LowPrice, FieldId.TotalTradedQuantity, FieldId.Depth }, UpdateType.Update);
                    }
                    foreach (Order o in m_orders.Values.Where(o => o.OrdStatus == OrdStatus.New || o.OrdStatus == OrdStatus.PartiallyFilled).ToList())
                        TryFill(o);
                    foreach (Position p in m_positions.Values.Where(p => p.NetPosition != 0))
                    {
                        Mark(p);
                        foreach (var s in m_positionSubs.Where(s => s.Account.AccountName == p.Account.AccountName))
                            s.Raise(Copy(p));
                    }
                }
                catch (Exception) { }
            }
        }

        void Publish(Book b, List<FieldId> changed, UpdateType type)
        {
            foreach (PriceSubscription s in m_prices.Where(s => s.Instrument.InstrumentDetails.Id == b.Instrument.InstrumentDetails.Id))
                s.Raise(new FieldsUpdatedEventArgs { UpdateType = type, Fields = new PriceSubscriptionFields { Book = b.Copy(), Changed = changed } });
        }

        internal void Add(PriceSubscription s)
        {
            lock (m_lock)
            {
                m_prices.Add(s);
                Book b;
                if (m_books.TryGetValue(s.Instrument.InstrumentDetails.Id, out b))
                    s.Raise(new FieldsUpdatedEventArgs { UpdateType = UpdateType.Snapshot, Fields = new PriceSubscriptionFields { Book = b.Copy(), Changed = new List<FieldId>() } });
            }
        }

        internal void Remove(PriceSubscription s) { lock (m_lock) m_prices.Remove(s); }
        internal void Add(TradeSubscription s) { lock (m_lock) m_trades.Add(s); }
        internal void Remove(TradeSubscription s) { lock (m_lock) m_trades.Remove(s); }
        internal void Remove(PositionSubscription s) { lock (m_lock) m_positionSubs.Remove(s); }
        internal void Remove(AccountBalanceSubscription s) { lock (m_lock) m_balanceSubs.Remove(s); }

        internal void Add(PositionSubscription s)
        {
            lock (m_lock)
            {
                m_positionSubs.Add(s);
                foreach (Position p in m_positions.Values.Where(p => p.Account.AccountName == s.Account.AccountName))
                    s.Raise(Copy(p));
            }
        }

        internal void Add(AccountBalanceSubscription s)
        {
            lock (m_lock)
            {
                m_balanceSubs.Add(s);
                s.Raise(Balance(s.Account.AccountName));
            }
        }

        double Balance(string account)
        {
            double balance;
            return m_balances.TryGetValue(account, out balance) ? balance : StartBalance;
        }

        internal IReadOnlyDictionary<string, Order> OrdersCopy()
        {
            lock (m_lock)
                return m_orders.ToDictionary(p => p.Key, p => p.Value.Copy());
        }

        internal bool Send(OrderProfile profile)
        {
            lock (m_lock)
            {
                Order order;
                switch (profile.Action)
                {
                    case OrderAction.Add:
                        order = new Order
                        {
                            SiteOrderKey = "SOK" + (m_nextOrder++).ToString("D6"), Instrument = profile.Instrument, Account = profile.Account,
                            BuySell = profile.BuySell, OrderType = profile.OrderType, TimeInForce = profile.TimeInForce, GoodTillDate = profile.GoodTillDate,
                            OrderQuantity = profile.OrderQuantity, FillQuantity = Quantity.FromDecimal(profile.Instrument, 0),
                            LimitPrice = profile.LimitPrice, StopPrice = profile.StopPrice, OrdStatus = OrdStatus.New
                        };
                        profile.SiteOrderKey = order.SiteOrderKey;
                        string error = Check(order);
                        if (error != null)
                        {
                            order.OrdStatus = OrdStatus.Rejected;
                            m_orders.Add(order.SiteOrderKey, order);
                            foreach (var t in m_trades) t.Rejected(order.Copy(), error);
                            return true;
                        }
                        m_orders.Add(order.SiteOrderKey, order);
                        foreach (var t in m_trades) t.Added(order.Copy());
                        TryFill(order);
                        return true;
                    case OrderAction.Change:
                        if (profile.SiteOrderKey == null || !m_orders.TryGetValue(profile.SiteOrderKey, out order) || !Working(order))
                            return false;
                        Order old = order.Copy();
                        order.OrderQuantity = profile.OrderQuantity;
                        order.LimitPrice = profile.LimitPrice;
                        order.StopPrice = profile.StopPrice;
                        order.OrderType = profile.OrderType;
                        if (order.OrderQuantity.Value <= order.FillQuantity.Value || Check(order) != null)
                        {
                            m_orders[order.SiteOrderKey] = old;
                            return false;
                        }
                        foreach (var t in m_trades) t.Updated(order.Copy(), old);
                        TryFill(order);
                        return true;
                    case OrderAction.Delete:
                        if (profile.SiteOrderKey == null || !m_orders.TryGetValue(profile.SiteOrderKey, out order) || !Working(order))
                            return false;
                        order.OrdStatus = OrdStatus.Canceled;
                        foreach (var t in m_trades) t.Deleted(order.Copy());
                        return true;
                }
                return false;
            }
        }

        static bool Working(Order o) { return o.OrdStatus == OrdStatus.New || o.OrdStatus == OrdStatus.PartiallyFilled; }

        string Check(Order o)
        {
            if (o.Account == null || !Api.Accounts.Any(a => a.AccountName == o.Account.AccountName)) return "Unknown account";
            if (o.OrderQuantity.Value <= 0) return "Invalid quantity";
            if ((o.OrderType == OrderType.Limit || o.OrderType == OrderType.StopLimit) && !o.LimitPrice.IsValid) return "Limit price required";
            if ((o.OrderType == OrderType.Stop || o.OrderType == OrderType.StopLimit) && !o.StopPrice.IsValid) return "Stop price required";
            return null;
        }

        /// <summary>Fills what the book allows: market orders at once, limits when the opposite side reaches them, stops once the last trade crosses them.</summary>
        void TryFill(Order o)
        {
            Book b = m_books[o.Instrument.InstrumentDetails.Id];
            bool buy = o.BuySell == BuySell.Buy;
            if ((o.OrderType == OrderType.Stop || o.OrderType == OrderType.StopLimit) && !o.Triggered)
            {
                double last = b.Last.ToDouble(), stop = o.StopPrice.ToDouble();
                if (!b.Last.IsValid || (buy ? last < stop : last > stop))
                    return;
                o.Triggered = true;
            }
            bool market = o.OrderType == OrderType.Market || o.OrderType == OrderType.Stop;
            List<Level> side = buy ? b.Asks : b.Bids;
            decimal left = o.OrderQuantity.Value - o.FillQuantity.Value;
            foreach (Level level in side)
            {
                if (left <= 0) break;
                if (!market && (buy ? level.Price.ToDouble() > o.LimitPrice.ToDouble() : level.Price.ToDouble() < o.LimitPrice.ToDouble())) break;
                decimal q = Math.Min(left, level.Quantity);
                if (q <= 0) continue;
                level.Quantity -= q;
                left -= q;
                double filledBefore = (double)o.FillQuantity.Value;
                o.FillQuantity = Quantity.FromDecimal(o.Instrument, o.FillQuantity.Value + q);
                o.AverageFillPrice = (o.AverageFillPrice * filledBefore + level.Price.ToDouble() * (double)q) / (double)o.FillQuantity.Value;
                o.OrdStatus = left > 0 ? OrdStatus.PartiallyFilled : OrdStatus.Filled;
                Trade(b, level.Price, q);
                var fill = new Fill { SiteOrderKey = o.SiteOrderKey, Instrument = o.Instrument, Account = o.Account, BuySell = o.BuySell,
                    Quantity = Quantity.FromDecimal(o.Instrument, q), MatchPrice = level.Price, TransactTime = DateTime.UtcNow };
                foreach (var t in m_trades) t.Filled(fill, o.Copy());
                BookFill(fill);
            }
            if (left > 0 && (o.TimeInForce == TimeInForce.ImmediateOrCancel || o.TimeInForce == TimeInForce.FillOrKill))
            {
                o.OrdStatus = OrdStatus.Canceled;
                foreach (var t in m_trades) t.Deleted(o.Copy());
            }
        }

        /// <summary>A fill into the account's position: average price of what is open, realized P&amp;L of what it closes.</summary>
        void BookFill(Fill fill)
        {
            string key = fill.Account.AccountName + "|" + fill.Instrument.InstrumentDetails.Id;
            Position p;
            if (!m_positions.TryGetValue(key, out p))
                m_positions.Add(key, p = new Position { Account = fill.Account, Instrument = fill.Instrument });
            int q = (int)fill.Quantity.Value * (fill.BuySell == BuySell.Buy ? 1 : -1);
            double price = fill.MatchPrice.ToDouble(), pointValue = (double)fill.Instrument.InstrumentDetails.PointValue;
            if (p.NetPosition == 0 || Math.Sign(p.NetPosition) == Math.Sign(q))
            {
                p.AverageOpenPrice = (p.AverageOpenPrice * Math.Abs(p.NetPosition) + price * Math.Abs(q)) / (Math.Abs(p.NetPosition) + Math.Abs(q));
                p.NetPosition += q;
            }
            else
            {
                int closed = Math.Min(Math.Abs(q), Math.Abs(p.NetPosition));
                double realized = (price - p.AverageOpenPrice) * closed * Math.Sign(p.NetPosition) * pointValue;
                p.RealizedPnL += realized;
                m_balances[fill.Account.AccountName] = Balance(fill.Account.AccountName) + realized;
                int rest = Math.Abs(q) - closed;
                p.NetPosition += Math.Sign(q) * closed;
                if (rest > 0)
                {
                    p.NetPosition = Math.Sign(q) * rest;
                    p.AverageOpenPrice = price;
                }
                if (p.NetPosition == 0)
                    p.AverageOpenPrice = 0;
                foreach (var s in m_balanceSubs.Where(s => s.Account.AccountName == fill.Account.AccountName))
                    s.Raise(Balance(fill.Account.AccountName));
            }
            Mark(p);
            foreach (var s in m_positionSubs.Where(s => s.Account.AccountName == fill.Account.AccountName))
                s.Raise(Copy(p));
        }

        void Mark(Position p)
        {
            Book b = m_books[p.Instrument.InstrumentDetails.Id];
            p.OpenPnL = p.NetPosition == 0 || !b.Last.IsValid ? 0 : (b.Last.ToDouble() - p.AverageOpenPrice) * p.NetPosition * (double)p.Instrument.InstrumentDetails.PointValue;
        }

        static Position Copy(Position p)
        {
            return new Position { Account = p.Account, Instrument = p.Instrument, NetPosition = p.NetPosition, AverageOpenPrice = p.AverageOpenPrice, RealizedPnL = p.RealizedPnL, OpenPnL = p.OpenPnL };
        }
    }
}
