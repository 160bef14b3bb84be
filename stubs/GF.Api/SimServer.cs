// Stand-in for the GAIN Futures trading servers behind the GF.Api client: a small simulated market (three futures whose
// quotes, trades and depth move every half second, two days of tick history and older day bars), the users and their
// accounts, orders that are accepted, matched against the moving market and filled, positions with open and realized
// P&L, and balances. One per process, as the real servers outlive a client session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GF.Api.Accounts;
using GF.Api.Connection;
using GF.Api.Contracts;
using GF.Api.Contracts.Lookup.Request;
using GF.Api.Currencies;
using GF.Api.Orders;
using GF.Api.Orders.Commands;
using GF.Api.Orders.Drafts;
using GF.Api.Orders.Executions;
using GF.Api.Orders.States;
using GF.Api.Positions;
using GF.Api.Subscriptions;
using GF.Api.Subscriptions.Bars;
using GF.Api.Subscriptions.Prices;
using GF.Api.Subscriptions.Ticks;
using GF.Api.Values.Contracts;
using GF.Api.Values.Orders;
using GF.Api.Values.Users;

namespace GF.Api.Impl
{
    internal class SimServer
    {
        public static readonly SimServer Instance = new SimServer();

        internal class SimUser
        {
            public string Name, Password;
            public List<SimAccount> Accounts = new List<SimAccount>();
            public Dictionary<string, string> Limits = new Dictionary<string, string> { { "MaxBars", "10000" }, { "MaxTicks", "50000" }, { "Quotes", "20" }, { "DOMs", "5" } };
        }

        const string Domain = "gainfutures.com";
        const int StepMs = 500;
        const double CommissionPerContract = 2.5;

        readonly object m_Sync = new object();
        readonly Random m_Random = new Random(25);
        readonly List<SimContract> m_Contracts = new List<SimContract>();
        readonly List<SimUser> m_Users = new List<SimUser>();
        readonly List<GFClient> m_Clients = new List<GFClient>();
        readonly List<SimOrder> m_Orders = new List<SimOrder>();
        readonly Timer m_Timer;
        int m_NextOrderID = 7001, m_NextCommandID = 1, m_Steps;

        SimServer()
        {
            var usd = new Currency("USD");
            m_Contracts.Add(new SimContract(101, "ESH7", "ES", "E-mini S&P 500 Mar 2027", "CME", 0.25, 50, 2, 6850, 15000, new DateTime(2027, 3, 19), usd));
            m_Contracts.Add(new SimContract(102, "NQH7", "NQ", "E-mini Nasdaq-100 Mar 2027", "CME", 0.25, 20, 2, 25400, 22000, new DateTime(2027, 3, 19), usd));
            m_Contracts.Add(new SimContract(103, "ZBH7", "ZB", "30-Year T-Bond Mar 2027", "CBOT", 0.03125, 1000, 5, 116.5, 5000, new DateTime(2027, 3, 22), usd));
            foreach (SimContract c in m_Contracts)
                c.BuildHistory(new Random(c.ID.Value));

            var trader = new SimUser { Name = "trader", Password = "secret" };
            trader.Accounts.Add(new SimAccount(1001, "TRD1001", 100000, usd, trader));
            trader.Accounts.Add(new SimAccount(1002, "TRD1002", 25000, usd, trader));
            SimContract bond = m_Contracts[2];
            trader.Accounts[0].Apply(bond, 1, bond.Px(bond.Bid - 16), 0); // carried over from an earlier session
            m_Users.Add(trader);

            m_Timer = new Timer(_ => Step(), null, StepMs, StepMs);
        }

        // ---- session ----

        public void Login(GFClient client, ConnectionContext context, Action<FailReason?> done)
        {
            if (string.IsNullOrEmpty(context.Host) || !context.Host.EndsWith(Domain, StringComparison.OrdinalIgnoreCase))
            {
                client.Disconnected(DisconnectionReason.SocketError, "No GAIN server at " + context.Host + ":" + context.Port);
                return;
            }
            SimUser user;
            lock (m_Sync)
                user = m_Users.FirstOrDefault(u => u.Name == context.UserName && u.Password == context.Password);
            if (user == null || string.IsNullOrEmpty(context.UUID))
            {
                done(user == null ? FailReason.BadCreditionals : FailReason.INVALID_PROTOCOL);
                return;
            }
            client.User = user;
            List<SimContract> held;
            lock (m_Sync)
            {
                m_Clients.Add(client);
                held = user.Accounts.SelectMany(a => a.Positions.Keys).Concat(m_Orders.Where(o => o.SimAccount.User == user).Select(o => o.SimContract)).Distinct().ToList();
            }
            // each event on its own, as it comes from the server: the loaded contracts, the login, the greeting
            foreach (SimContract c in held)
            {
                client.Know(c);
                client.Post(() => client.Contracts.RaiseContractsChanged(c.BaseContract), 0);
            }
            client.Post(() => done(null), 0);
            client.Post(() => client.Messaging.Notifications.Raise(client, "Welcome to the GAIN simulated trading server, " + user.Name), 0);
            client.Post(() => client.Users.Raise(client), 0);
        }

        public void Logout(GFClient client)
        {
            lock (m_Sync)
                m_Clients.Remove(client);
        }

        // ---- contracts and market data ----

        public SimContract Contract(ContractID id)
        {
            return id == null ? null : m_Contracts.FirstOrDefault(c => c.ID == id);
        }

        public List<SimContract> Lookup(SymbolLookupRequest request)
        {
            return m_Contracts.Where(c => (c.Symbol.StartsWith(request.Symbol, StringComparison.OrdinalIgnoreCase) || c.BaseSymbol.Equals(request.Symbol, StringComparison.OrdinalIgnoreCase))
                && (request.Expression == null || request.Expression.Matches(c))).Take(request.ResultCount).ToList();
        }

        public IReadOnlyList<Tick> Ticks(SimContract c, DateTime start, DateTime end)
        {
            lock (m_Sync)
                return c.History.Where(t => t.Timestamp >= start && t.Timestamp < end).ToList();
        }

        /// <summary>Bars of interval ticks, minutes or days in the duration, or the duration's Amount bars that close before its start.</summary>
        public IReadOnlyList<Bar> Bars(SimContract c, SubscriptionDuration duration, SubscriptionDescription description)
        {
            int interval = Math.Max(1, description.Interval);
            DateTime start = duration.Start ?? DateTime.MinValue, end = duration.End ?? DateTime.MaxValue;
            List<Bar> bars;
            lock (m_Sync)
            {
                if (description.Unit == BarUnit.Ticks)
                {
                    List<Tick> ticks = c.History.Where(t => duration.Amount.HasValue ? t.Timestamp < start : t.Timestamp >= start && t.Timestamp < end).ToList();
                    if (duration.Amount.HasValue)
                        ticks = ticks.Skip(Math.Max(0, ticks.Count - duration.Amount.Value * interval)).ToList();
                    bars = ticks.Select((t, i) => new { t, i }).GroupBy(x => x.i / interval, x => x.t)
                        .Select(g => MakeBar(g.ToList(), g.First().Timestamp, g.Last().Timestamp)).ToList();
                }
                else if (description.Unit == BarUnit.Minutes)
                {
                    long span = TimeSpan.TicksPerMinute * interval;
                    bars = c.History.Where(t => duration.Amount.HasValue || (t.Timestamp >= start && t.Timestamp < end))
                        .GroupBy(t => t.Timestamp.Ticks - t.Timestamp.Ticks % span)
                        .Select(g => MakeBar(g.ToList(), new DateTime(g.Key), new DateTime(g.Key + span))).ToList();
                }
                else
                {
                    bars = c.OldDays.Concat(c.History.GroupBy(t => t.Timestamp.Date).Select(g => MakeBar(g.ToList(), g.Key, g.Key))).ToList();
                    if (!duration.Amount.HasValue)
                        bars = bars.Where(b => b.OpenTimestamp >= start.Date && b.OpenTimestamp <= end).ToList();
                }
            }
            if (duration.Amount.HasValue && description.Unit != BarUnit.Ticks)
            {
                bars = bars.Where(b => b.CloseTimestamp <= start).ToList();
                bars = bars.Skip(Math.Max(0, bars.Count - duration.Amount.Value)).ToList();
            }
            return bars;
        }

        static Bar MakeBar(List<Tick> ticks, DateTime open, DateTime close)
        {
            var bar = new Bar { OpenTimestamp = open, CloseTimestamp = close, Open = ticks[0].Price, Close = ticks[ticks.Count - 1].Price, High = ticks.Max(t => t.Price), Low = ticks.Min(t => t.Price), Ticks = ticks.Count };
            foreach (Tick t in ticks)
            {
                bar.Volume += t.Volume;
                if (t.Price >= t.AskPrice) { bar.UpVolume += t.Volume; bar.UpTicks++; }
                else { bar.DownVolume += t.Volume; bar.DownTicks++; }
            }
            return bar;
        }

        /// <summary>One market step: quotes move, trades print, depth changes, working orders are matched.</summary>
        void Step()
        {
            var news = new List<KeyValuePair<SimContract, Tick>>();
            var events = new List<KeyValuePair<SimUser, Action<GFClient>>>();
            List<GFClient> clients;
            lock (m_Sync)
            {
                m_Steps++;
                DateTime now = DateTime.Now;
                foreach (SimContract c in m_Contracts)
                {
                    int r = m_Random.Next(4);
                    if (r < 2)
                        c.Bid += r == 0 ? 1 : -1;
                    Tick trade = null;
                    if (m_Random.Next(2) == 0)
                    {
                        bool buy = m_Random.Next(2) == 0;
                        trade = new Tick { Timestamp = now, Price = c.Px(buy ? c.Bid + 1 : c.Bid), AskPrice = c.Px(c.Bid + 1), BidPrice = c.Px(c.Bid), Volume = 1 + m_Random.Next(10) };
                        c.Trade(trade);
                    }
                    c.MoveDepth(m_Random);
                    c.Refresh(now);
                    news.Add(new KeyValuePair<SimContract, Tick>(c, trade));
                    foreach (SimOrder o in m_Orders.Where(o => o.SimContract == c && !o.IsFinalState && o.CurrentState == OrderState.Working).ToList())
                        Match(o, events);
                }
                if (m_Steps % 10 == 0) // open positions revalued every 5 seconds
                    foreach (SimAccount a in m_Users.SelectMany(u => u.Accounts))
                        foreach (SimPosition p in a.Positions.Values.Where(p => p.Volume != 0))
                            events.Add(new KeyValuePair<SimUser, Action<GFClient>>(a.User, cl => cl.Accounts.RaisePosition(a, p)));
                clients = m_Clients.ToList();
            }
            foreach (GFClient client in clients)
            {
                foreach (KeyValuePair<SimContract, Tick> n in news)
                    client.MarketChanged(n.Key, n.Value);
                Deliver(client, events);
            }
        }

        static void Deliver(GFClient client, List<KeyValuePair<SimUser, Action<GFClient>>> events)
        {
            List<Action<GFClient>> mine = events.Where(e => e.Key == client.User).Select(e => e.Value).ToList();
            if (mine.Count > 0)
                client.Post(() => mine.ForEach(e => e(client)), 0);
        }

        void Notify(List<KeyValuePair<SimUser, Action<GFClient>>> events)
        {
            List<GFClient> clients;
            lock (m_Sync)
                clients = m_Clients.ToList();
            foreach (GFClient client in clients)
                Deliver(client, events);
        }

        // ---- orders ----

        public IReadOnlyList<IOrder> Orders(SimUser user)
        {
            lock (m_Sync)
                return m_Orders.Where(o => o.SimAccount.User == user).Cast<IOrder>().ToList();
        }

        public IReadOnlyList<string> Validate(GFClient client, AccountID account, ContractID contract, OrderType type, int quantity, double? price, double? price2, IOrder existing)
        {
            var errors = new List<string>();
            SimContract c = Contract(contract);
            if (client.User == null)
                errors.Add("Not logged in");
            else if (account == null || !client.User.Accounts.Any(a => a.ID == account))
                errors.Add("Unknown account");
            if (c == null)
                errors.Add("Unknown contract");
            if (quantity <= 0)
                errors.Add("Quantity must be positive");
            foreach (double? p in type == OrderType.Market ? new double?[0] : type == OrderType.StopLimit ? new[] { price, price2 } : new[] { price })
                if (!p.HasValue || p <= 0)
                    errors.Add("Price is required");
                else if (c != null && Math.Abs(p.Value / c.TickSize - Math.Round(p.Value / c.TickSize)) > 1e-6)
                    errors.Add("Price " + p + " is not a multiple of the tick size " + c.TickSize);
            if (existing != null && existing.IsFinalState)
                errors.Add("Order " + existing.ID + " is " + existing.CurrentState);
            return errors;
        }

        public IReadOnlyList<IOrder> Send(GFClient client, OrderDraft[] drafts)
        {
            var orders = new List<SimOrder>();
            lock (m_Sync)
            {
                foreach (OrderDraft d in drafts)
                {
                    if (Validate(client, d.AccountID, d.ContractID, d.Type, d.Quantity, d.Price, d.Price2, null).Count > 0)
                        throw new ArgumentException("Invalid order draft");
                    var order = new SimOrder
                    {
                        ID = new OrderID(m_NextOrderID++), SimAccount = client.User.Accounts.First(a => a.ID == d.AccountID), SimContract = Contract(d.ContractID),
                        Side = d.Side, Type = d.Type, Flags = d.Flags, Quantity = d.Quantity, Price = d.Price, Price2 = d.Price2, Comments = d.Comments ?? "",
                    };
                    order.AddState(OrderState.Sent, "");
                    orders.Add(order);
                    m_Orders.Add(order);
                    client.Know(order.SimContract);
                }
                if (orders.Count == 2)
                {
                    orders[0].Oco = orders[1];
                    orders[1].Oco = orders[0];
                }
            }
            client.Post(() =>
            {
                var events = new List<KeyValuePair<SimUser, Action<GFClient>>>();
                lock (m_Sync)
                    foreach (SimOrder o in orders)
                    {
                        var command = NewCommand(CommandType.BarkerOrder, CommandState.Executing, "");
                        events.Add(Event(o, cl => cl.Orders.RaiseCommand(o, command)));
                        if (o.IsFinalState) // the other of an OCO pair filled first
                            continue;
                        o.AddState(OrderState.Working, "");
                        events.Add(Event(o, cl => cl.Orders.RaiseState(o, OrderState.Sent)));
                        var executed = NewCommand(CommandType.BarkerOrder, CommandState.Executed, "");
                        events.Add(Event(o, cl => cl.Orders.RaiseCommand(o, executed)));
                    }
                Notify(events);
            });
            return orders;
        }

        public IOrder Modify(GFClient client, ModifyOrderDraft draft)
        {
            var o = (SimOrder)draft.Order;
            client.Post(() =>
            {
                var events = new List<KeyValuePair<SimUser, Action<GFClient>>>();
                lock (m_Sync)
                {
                    if (o.IsFinalState)
                    {
                        var error = NewCommand(CommandType.ModifyOrder, CommandState.Error, "Order " + o.ID + " is " + o.CurrentState);
                        events.Add(Event(o, cl => cl.Orders.RaiseCommand(o, error)));
                    }
                    else
                    {
                        o.Type = draft.Type;
                        o.Quantity = draft.Quantity;
                        o.Price = draft.Price;
                        o.Price2 = draft.Price2;
                        o.Triggered = false;
                        o.AddState(OrderState.Working, "Modified");
                        var command = NewCommand(CommandType.ModifyOrder, CommandState.Executed, "");
                        events.Add(Event(o, cl => cl.Orders.RaiseCommand(o, command)));
                        events.Add(Event(o, cl => cl.Orders.RaiseState(o, OrderState.Working)));
                    }
                }
                Notify(events);
            });
            return o;
        }

        public void Cancel(GFClient client, SimOrder o)
        {
            if (o == null)
                throw new ArgumentException("Unknown order");
            client.Post(() =>
            {
                var events = new List<KeyValuePair<SimUser, Action<GFClient>>>();
                lock (m_Sync)
                {
                    if (o.IsFinalState)
                    {
                        var error = NewCommand(CommandType.CancelOrder, CommandState.Error, "Order " + o.ID + " is " + o.CurrentState);
                        events.Add(Event(o, cl => cl.Orders.RaiseCommand(o, error)));
                    }
                    else
                    {
                        var command = NewCommand(CommandType.CancelOrder, CommandState.Executed, "");
                        events.Add(Event(o, cl => cl.Orders.RaiseCommand(o, command)));
                        CancelLocked(o, "Cancelled by user", events);
                    }
                }
                Notify(events);
            });
        }

        void CancelLocked(SimOrder o, string comments, List<KeyValuePair<SimUser, Action<GFClient>>> events)
        {
            OrderState previous = o.CurrentState;
            o.AddState(OrderState.IncompleteOrCanceled, comments);
            events.Add(Event(o, cl => cl.Orders.RaiseState(o, previous)));
        }

        /// <summary>Fills a working order whose price the market has reached (each market step): market orders at once, limit at the limit or better, stops once triggered by the last trade.</summary>
        void Match(SimOrder o, List<KeyValuePair<SimUser, Action<GFClient>>> events)
        {
            SimContract c = o.SimContract;
            bool buy = o.Side != OrderSide.Sell;
            double ask = c.Px(c.Bid + 1), bid = c.Px(c.Bid), last = c.Last;
            if ((o.Type == OrderType.Stop || o.Type == OrderType.StopLimit) && !o.Triggered)
                o.Triggered = buy ? last >= o.Price || ask >= o.Price : last <= o.Price || bid <= o.Price;
            double? fill = null;
            switch (o.Type)
            {
                case OrderType.Market: fill = buy ? ask : bid; break;
                case OrderType.Stop: if (o.Triggered) fill = buy ? ask : bid; break;
                case OrderType.Limit: if (buy ? ask <= o.Price : bid >= o.Price) fill = buy ? ask : bid; break;
                case OrderType.StopLimit: if (o.Triggered && (buy ? ask <= o.Price2 : bid >= o.Price2)) fill = buy ? ask : bid; break;
            }
            if (!fill.HasValue)
                return;
            int quantity = o.Quantity - o.FillList.Sum(f => f.Quantity);
            var rec = new FillRec { Order = o, Price = fill.Value, Quantity = quantity, Commission = CommissionPerContract * quantity, Timestamp = DateTime.Now, IsActive = true, Comments = "" };
            o.FillList.Add(rec);
            OrderState previous = o.CurrentState;
            o.AddState(OrderState.Complete, "Filled " + quantity + " @ " + fill.Value);
            SimAccount a = o.SimAccount;
            SimPosition p = a.Apply(c, buy ? quantity : -quantity, fill.Value, rec.Commission);
            events.Add(Event(o, cl => cl.Orders.RaiseFill(rec)));
            events.Add(Event(o, cl => cl.Orders.RaiseState(o, previous)));
            events.Add(Event(o, cl => cl.Accounts.RaisePosition(a, p)));
            events.Add(Event(o, cl => cl.Accounts.RaiseBalance(a)));
            if (o.Oco != null && !o.Oco.IsFinalState)
                CancelLocked(o.Oco, "OCO: " + o.ID + " filled", events);
        }

        Command NewCommand(CommandType type, CommandState state, string result)
        {
            return new Command { ID = m_NextCommandID++, Type = type, State = state, ResultComments = result };
        }

        static KeyValuePair<SimUser, Action<GFClient>> Event(SimOrder o, Action<GFClient> raise)
        {
            return new KeyValuePair<SimUser, Action<GFClient>>(o.SimAccount.User, raise);
        }
    }

    internal class Currency : ICurrency
    {
        public Currency(string name) { Name = name; }

        public string Name { get; }
    }

    internal class SimBaseContract : IBaseContract
    {
        public ContractKind ContractKind { get; set; }
        public IReadOnlyList<IContract> Contracts { get; set; }
    }

    internal class PriceSnapshot : IPrice
    {
        public double LastPrice { get; set; }
        public double LastVol { get; set; }
        public DateTime LastDateTime { get; set; }
        public double AskPrice { get; set; }
        public double AskVol { get; set; }
        public double BidPrice { get; set; }
        public double BidVol { get; set; }
        public double OpenPrice { get; set; }
        public double HighPrice { get; set; }
        public double LowPrice { get; set; }
        public double Change { get; set; }
        public double ChangePercent { get; set; }
        public double TotalVol { get; set; }
        public double OpenInterest { get; set; }
    }

    internal class DomSnapshot : IDom
    {
        public IReadOnlyList<double> AskLevels { get; set; }
        public IReadOnlyList<int> AskSizes { get; set; }
        public IReadOnlyList<double> BidLevels { get; set; }
        public IReadOnlyList<int> BidSizes { get; set; }
        public DateTime LastUpdate { get; set; }
    }

    /// <summary>A futures contract and its market: the bid in ticks (the ask one tick above), trades, depth, history.</summary>
    internal class SimContract : IContract
    {
        const int Levels = 10;
        readonly int[] m_AskSizes = new int[Levels], m_BidSizes = new int[Levels];
        readonly double m_DayRange;
        double m_Prev, m_Open, m_High, m_Low;
        int m_LastVol, m_TotalVol;

        public SimContract(int id, string symbol, string baseSymbol, string description, string exchange, double tickSize, double contractSize,
            int priceFormat, double price, double margin, DateTime expiration, ICurrency currency)
        {
            ID = new ContractID(id, false);
            Symbol = symbol;
            BaseSymbol = baseSymbol;
            Description = description;
            Exchange = exchange;
            TickSize = tickSize;
            ContractSize = contractSize;
            PriceFormat = priceFormat;
            Margin = margin;
            ExpirationDate = expiration;
            Currency = currency;
            Bid = (int)Math.Round(price / tickSize);
            m_DayRange = price * 0.012;
            BaseContract = new SimBaseContract { ContractKind = ContractKind.Future, Contracts = new IContract[] { this } };
            for (int i = 0; i < Levels; i++)
                m_AskSizes[i] = m_BidSizes[i] = 10 + 15 * i;
        }

        public ContractID ID { get; }
        public string Symbol { get; }
        public string BaseSymbol { get; }
        public string Description { get; }
        public DateTime ExpirationDate { get; }
        public string Exchange { get; }
        public int PriceFormat { get; }
        public double TickSize { get; }
        public double ContractSize { get; }
        public double PriceMultiplier { get { return 1; } }
        public double Strike { get { return 0; } }
        public bool IsPut { get { return false; } }
        public bool IsFuture { get { return true; } }
        public bool IsOption { get { return false; } }
        public bool IsContinuous { get { return false; } }
        public IBaseContract BaseContract { get; }
        public ICurrency Currency { get; }
        public IPrice CurrentPrice { get; private set; }
        public IDom DOM { get; private set; }

        public readonly double Margin;
        public int Bid;
        public double Last;
        /// <summary>Trades, oldest first: two days made at start, then the live ones.</summary>
        public readonly List<Tick> History = new List<Tick>();
        /// <summary>Day bars before the tick history.</summary>
        public readonly List<Bar> OldDays = new List<Bar>();

        public float Px(int ticks) { return (float)(ticks * TickSize); }

        /// <summary>Two days of trades every 15 seconds, a random walk that ends at the current bid, and 60 older day bars.</summary>
        public void BuildHistory(Random random)
        {
            DateTime now = DateTime.Now;
            DateTime t = new DateTime(now.Ticks - now.Ticks % (TimeSpan.TicksPerSecond * 15));
            int bid = Bid;
            for (int i = 0; i < 2 * 24 * 60 * 4; i++, t = t.AddSeconds(-15))
            {
                History.Add(new Tick { Timestamp = t, Price = Px(random.Next(2) == 0 ? bid + 1 : bid), AskPrice = Px(bid + 1), BidPrice = Px(bid), Volume = 1 + random.Next(20) });
                bid -= random.Next(3) - 1;
            }
            History.Reverse();
            double close = History[0].Price;
            for (DateTime day = History[0].Timestamp.Date.AddDays(-1); OldDays.Count < 60; day = day.AddDays(-1))
            {
                if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                    continue;
                double open = Round(close + (random.NextDouble() - 0.5) * m_DayRange);
                double high = Round(Math.Max(open, close) + random.NextDouble() * m_DayRange / 2), low = Round(Math.Min(open, close) - random.NextDouble() * m_DayRange / 2);
                int volume = 200000 + random.Next(100000);
                OldDays.Add(new Bar { OpenTimestamp = day, CloseTimestamp = day, Open = open, High = high, Low = low, Close = close, Volume = volume,
                    UpVolume = volume / 2, DownVolume = volume - volume / 2, Ticks = volume / 8, UpTicks = volume / 16, DownTicks = volume / 8 - volume / 16 });
                close = open;
            }
            OldDays.Reverse();
            List<Tick> today = History.Where(x => x.Timestamp >= now.Date).ToList();
            Tick before = History.LastOrDefault(x => x.Timestamp < now.Date) ?? History[0];
            m_Prev = before.Price;
            m_Open = today.Count > 0 ? today[0].Price : m_Prev;
            m_High = today.Count > 0 ? today.Max(x => x.Price) : m_Prev;
            m_Low = today.Count > 0 ? today.Min(x => x.Price) : m_Prev;
            m_TotalVol = today.Sum(x => x.Volume);
            Last = History[History.Count - 1].Price;
            m_LastVol = History[History.Count - 1].Volume;
            Refresh(now);
        }

        double Round(double price) { return Math.Round(price / TickSize) * TickSize; }

        public void Trade(Tick trade)
        {
            History.Add(trade);
            Last = trade.Price;
            m_LastVol = trade.Volume;
            m_TotalVol += trade.Volume;
            m_High = Math.Max(m_High, Last);
            m_Low = Math.Min(m_Low, Last);
        }

        public void MoveDepth(Random random)
        {
            for (int i = 0; i < Levels; i++)
            {
                m_AskSizes[i] = Math.Max(1, m_AskSizes[i] + random.Next(11) - 5);
                m_BidSizes[i] = Math.Max(1, m_BidSizes[i] + random.Next(11) - 5);
            }
        }

        public void Refresh(DateTime now)
        {
            CurrentPrice = new PriceSnapshot
            {
                LastPrice = Last, LastVol = m_LastVol, LastDateTime = History[History.Count - 1].Timestamp, AskPrice = Px(Bid + 1), AskVol = m_AskSizes[0],
                BidPrice = Px(Bid), BidVol = m_BidSizes[0], OpenPrice = m_Open, HighPrice = m_High, LowPrice = m_Low, Change = Last - m_Prev,
                ChangePercent = Math.Round((Last - m_Prev) / m_Prev * 100, 3), TotalVol = m_TotalVol, OpenInterest = 1500000 + m_TotalVol / 10,
            };
            DOM = new DomSnapshot
            {
                AskLevels = Enumerable.Range(1, Levels).Select(i => (double)Px(Bid + i)).ToList(), AskSizes = m_AskSizes.ToList(),
                BidLevels = Enumerable.Range(0, Levels).Select(i => (double)Px(Bid - i)).ToList(), BidSizes = m_BidSizes.ToList(), LastUpdate = now,
            };
        }
    }

    internal class Balance : IBalance
    {
        readonly SimAccount m_Account;

        public Balance(SimAccount account) { m_Account = account; }

        public ICurrency Currency { get { return m_Account.BaseCurrency; } }
        public double OpenPnL { get { lock (m_Account.Positions) return m_Account.Positions.Values.Sum(p => p.OTE); } }
        public double SettlePnL { get { return OpenPnL; } }
        /// <summary>Cash (deposit, realized P&L, commissions) plus the open P&L.</summary>
        public double NetLiquidatingValue { get { return m_Account.Cash + OpenPnL; } }
    }

    internal class SimAccount : IAccount
    {
        public SimAccount(int id, string spec, double cash, ICurrency currency, SimServer.SimUser user)
        {
            ID = new AccountID(id);
            Spec = spec;
            Cash = cash;
            BaseCurrency = currency;
            User = user;
            TotalBalance = new Balance(this);
        }

        public AccountID ID { get; }
        public string Spec { get; }
        public ICurrency BaseCurrency { get; }
        public IBalance TotalBalance { get; }
        public IReadOnlyDictionary<IContract, IPosition> AvgPositions
        {
            get { lock (Positions) return Positions.ToDictionary(p => (IContract)p.Key, p => (IPosition)p.Value); }
        }

        public readonly SimServer.SimUser User;
        public readonly Dictionary<SimContract, SimPosition> Positions = new Dictionary<SimContract, SimPosition>();
        public double Cash;

        /// <summary>Books a fill of quantity (negative: sold) at price: average price, realized P&L, commission.</summary>
        public SimPosition Apply(SimContract contract, int quantity, double price, double commission)
        {
            SimPosition p;
            lock (Positions)
                if (!Positions.TryGetValue(contract, out p))
                    Positions[contract] = p = new SimPosition(contract);
            int old = p.Volume;
            if (old == 0 || Math.Sign(old) == Math.Sign(quantity))
                p.AvgPrice = (p.AvgPrice * Math.Abs(old) + price * Math.Abs(quantity)) / (Math.Abs(old) + Math.Abs(quantity));
            else
            {
                int closed = Math.Min(Math.Abs(old), Math.Abs(quantity));
                double realized = (price - p.AvgPrice) * closed * Math.Sign(old) * contract.ContractSize;
                p.Realized += realized;
                Cash += realized;
                if (Math.Abs(quantity) > Math.Abs(old))
                    p.AvgPrice = price;
            }
            p.Volume = old + quantity;
            if (p.Volume == 0)
                p.AvgPrice = 0;
            Cash -= commission;
            return p;
        }
    }

    internal class SimPosition : IPosition, INetPosition
    {
        readonly SimContract m_Contract;

        public SimPosition(SimContract contract) { m_Contract = contract; }

        public int Volume { get; set; }
        public double AvgPrice;
        public double Realized;

        public IContract Contract { get { return m_Contract; } }
        public INetPosition Net { get { return this; } }
        double INetPosition.Price { get { return AvgPrice; } }
        public double MarketPrice { get { return m_Contract.Last; } }
        public double OTE { get { return Volume == 0 ? 0 : (m_Contract.Last - AvgPrice) * Volume * m_Contract.ContractSize; } }
        public double Gain { get { return Realized + OTE; } }
        public double CurrencyOTE { get { return OTE; } }
        public double CurrencyGain { get { return Gain; } }
        public double InitialMargin { get { return Math.Abs(Volume) * m_Contract.Margin; } }
        public double MaintenanceMargin { get { return InitialMargin * 0.9; } }
        public double CurrencyInitialMargin { get { return InitialMargin; } }
        public double CurrencyMaintenanceMargin { get { return MaintenanceMargin; } }
        public double MarketValue { get { return OTE; } }
        public double CurrencyMarketValue { get { return OTE; } }
        public double SettlePnL { get { return OTE; } }
        public double CurrencySettlePnL { get { return OTE; } }
    }

    internal class OrderStateRec : IOrderState
    {
        public OrderState OrderState { get; set; }
        public DateTime Timestamp { get; set; }
        public string Comments { get; set; }
    }

    internal class OrderStates : List<IOrderState>, IOrderStates
    {
        public IOrderState Current { get { return Count > 0 ? this[Count - 1] : null; } }
    }

    internal class FillRec : IFill
    {
        public IOrder Order { get; set; }
        public double Price { get; set; }
        public int Quantity { get; set; }
        public double Commission { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsActive { get; set; }
        public string Comments { get; set; }
    }

    internal class Fills : List<IFill>, IFills
    {
        public int TotalQuantity { get { return this.Sum(f => f.Quantity); } }
        public double AvgPrice { get { return TotalQuantity == 0 ? 0 : this.Sum(f => f.Price * f.Quantity) / TotalQuantity; } }
    }

    internal class Command : ICommand
    {
        public int ID { get; set; }
        public CommandType Type { get; set; }
        public CommandState State { get; set; }
        public string ResultComments { get; set; }
    }

    internal class SimOrder : IOrder
    {
        public OrderID ID { get; set; }
        public SimAccount SimAccount;
        public SimContract SimContract;
        public IAccount Account { get { return SimAccount; } }
        public IContract Contract { get { return SimContract; } }
        public OrderSide Side { get; set; }
        public OrderType Type { get; set; }
        public OrderFlags Flags { get; set; }
        public int Quantity { get; set; }
        public double? Price { get; set; }
        public double? Price2 { get; set; }
        public string Comments { get; set; }
        public readonly OrderStates StateList = new OrderStates();
        public readonly Fills FillList = new Fills();
        public IOrderStates States { get { return StateList; } }
        public IFills Fills { get { return FillList; } }
        public OrderState CurrentState { get { return StateList.Current.OrderState; } }
        public bool IsFinalState { get { return CurrentState == OrderState.Complete || CurrentState == OrderState.IncompleteOrCanceled || CurrentState == OrderState.Rejected; } }
        public bool Triggered;
        public SimOrder Oco;

        public void AddState(OrderState state, string comments)
        {
            StateList.Add(new OrderStateRec { OrderState = state, Timestamp = DateTime.Now, Comments = comments });
        }

        public override string ToString()
        {
            return "#" + ID + " " + Side + " " + Quantity + " " + SimContract.Symbol + " " + Type + (Price.HasValue ? " @" + Price : "") + (Price2.HasValue ? "/" + Price2 : "") + " " + SimAccount.Spec;
        }
    }
}
