using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ATPluginInterfaceInterop;

namespace PaperTrading.Engine
{
    /// <summary>
    /// The paper-trading broker: keeps the accounts of a profile, takes orders, fills them against the data feed's
    /// quotes (buy at the ask, sell at the bid) once the communication delay of the execution settings has passed,
    /// and keeps positions, P/L, margin and balances.
    /// </summary>
    internal class Broker : IBroker
    {
        /// <summary>
        /// Guards all broker state. Quotes and order timers call in from other threads, and every
        /// entry point takes this lock.
        /// </summary>
        private readonly object m_sync = new object();
        private readonly IDataFeedProvider m_provider;
        private readonly Accounts m_accounts = new Accounts();
        private readonly Orders m_orders = new Orders();
        private readonly Positions m_positions = new Positions();
        private readonly SymbolsProvider m_symbols;
        private readonly Dictionary<string, Quote> m_quotes = new Dictionary<string, Quote>();
        private readonly HashSet<string> m_feedSymbols = new HashSet<string>();
        private readonly HashSet<int> m_active = new HashSet<int>();     // orders past their communication delay
        private readonly HashSet<int> m_triggered = new HashSet<int>();  // stop-limit orders whose stop was touched
        private readonly Random m_random = new Random();
        private PersistentData m_data;
        private string m_dataID;
        private DataServerClient m_feed;
        /// <summary>
        /// Reset to the highest loaded order ID, so new orders never reuse an ID from the profile.
        /// </summary>
        private int m_lastOrderID;

        public Broker(IDataFeedProvider provider)
        {
            m_provider = provider;
            m_symbols = new SymbolsProvider(this);
        }

        public IAccounts Accounts { get { return m_accounts; } }
        public IPositions Positions { get { return m_positions; } }
        public IOrders Orders { get { return m_orders; } }
        public ISymbolsProviderProxy SymbolDataProvider { get { return m_symbols; } }
        /// <summary>
        /// Flushes first so the returned data holds the live accounts, orders and positions.
        /// </summary>
        public IPersistentData PersistentData { get { Flush(); return m_data; } }

        /// <summary>The data feed's name of a symbol: the broker symbol name's first field.</summary>
        public static string FeedSymbol(string broker_symbol)
        {
            return broker_symbol.Split(Utils.DELIMETER)[0];
        }

        public void Connect(string dataID)
        {
            Connect(dataID, false, false);
        }

        /// <summary>Opens the profile dataID; bNative: for the platform's settings only, without the data feed.</summary>
        public void Connect(string dataID, bool bNative, bool real)
        {
            lock (m_sync)
            {
                bool opened = dataID != m_dataID;
                if (opened)
                    Open(dataID);
                // Without a feed, a native connect stops here, after loading settings only. With a
                // feed already running, re-connecting the same profile has nothing left to do.
                if (m_feed == null ? bNative : !opened)
                    return;
                if (m_feed == null)
                {
                    m_feed = new DataServerClient(m_provider.DataFeed, OnQuote, OnFeedLost);
                    // Symbols recorded while there was no feed are subscribed now.
                    foreach (string symbol in m_feedSymbols)
                        m_feed.Subscribe(symbol);
                }
                foreach (Position position in m_positions.Items)
                    SubscribeFeed(position.Symbol.Info.SymbolName);
                foreach (Order order in m_orders.Items.Where(o => !o.IsFinalState))
                {
                    SubscribeFeed(order.Symbol.Info.SymbolName);
                    // Working orders loaded from the profile were already sent, so they become
                    // active at once, with no communication delay.
                    m_active.Add(order.OrderID);
                }
            }
        }

        private void Open(string dataID)
        {
            // Saves the previous profile under its own id before its state is replaced.
            if (m_dataID != null)
                Flush();
            m_data = Engine.PersistentData.Load(dataID);
            m_dataID = dataID;
            m_accounts.ClearAll();
            m_orders.ClearAll();
            m_positions.ClearAll();
            m_active.Clear();
            m_triggered.Clear();
            foreach (Account account in m_data.Accounts) m_accounts.Put(account);
            foreach (Order order in m_data.Orders) m_orders.Put(order);
            foreach (Position position in m_data.Positions) m_positions.Put(position);
            // DefaultIfEmpty makes an empty profile start order IDs at 1.
            m_lastOrderID = m_data.Orders.Select(o => o.OrderID).DefaultIfEmpty(0).Max();
        }

        public void Disconnect()
        {
            lock (m_sync)
            {
                if (m_feed != null)
                    m_feed.Dispose();
                m_feed = null;
                // Working orders stay working but cannot fill until Connect makes them active
                // again.
                m_active.Clear();
                Flush();
            }
        }

        public void SubscribeFeed(string feed_symbol)
        {
            lock (m_sync)
            {
                // Subscribes a new symbol, or asks again for a known one that has no quote yet.
                // Without a feed the symbol is only recorded, for Connect.
                if (m_feedSymbols.Add(feed_symbol) || m_feed != null && !m_quotes.ContainsKey(feed_symbol))
                    if (m_feed != null)
                        m_feed.Subscribe(feed_symbol);
            }
        }

        private void OnFeedLost(string message)
        {
            m_orders.Message(0, message, MTPA_ErrorCodes.ecTwsLostConnection);
        }

        private void OnQuote(Quote quote)
        {
            lock (m_sync)
            {
                m_quotes[quote.Symbol] = quote;
                m_symbols.Raise(quote);
                // Orders still inside their communication delay are not active and wait for their
                // timer.
                foreach (Order order in m_orders.Items.Where(o => !o.IsFinalState && m_active.Contains(o.OrderID) && o.Symbol.Info.SymbolName == quote.Symbol))
                    TryFill(order);
                var changed = new HashSet<string>();
                foreach (Position position in m_positions.Items.Where(p => !p.IsFlat && p.Symbol.Info.SymbolName == quote.Symbol))
                {
                    double open_pl = OpenPL(position, quote);
                    // Only a changed open P/L raises position and account updates.
                    if (open_pl.Equals(position.OpenPL))
                        continue;
                    position.OpenPL = open_pl;
                    m_positions.State(position);
                    changed.Add(position.AccountName);
                }
                foreach (string account in changed)
                    UpdateAccount(account);
            }
        }

        public int PlaceOrder(Instrument Symbol, string Account, MTPA_SOrder3 _order)
        {
            return PlaceOrder(Symbol, Account, _order, false);
        }

        public int PlaceOrder(Instrument Symbol, string Account, MTPA_SOrder3 _order, bool bNative)
        {
            lock (m_sync)
            {
                // The ID is used and the order stored even if it is rejected below, so a rejection
                // appears in the order list under its ID.
                var order = new Order(Symbol, _order, ++m_lastOrderID, Account);
                m_orders.Put(order);
                string error = null;
                if (!m_accounts.Contain(Account))
                    error = "Unknown account '" + Account + "'";
                else if (_order.Quantity <= 0)
                    error = "Invalid quantity " + _order.Quantity;
                else if (m_feed == null)
                    error = "Not connected";
                else if (!order.IsMarket && order.Price <= 0)
                    error = "Invalid price";
                if (error != null)
                {
                    order.Status = MTPA_OrdrsStatus.MTPA_OrdrStatusRejected;
                    order.ErrMsg = error;
                    m_orders.State(order);
                    m_orders.Message(0, "Order " + order.OrderID + " rejected: " + error, MTPA_ErrorCodes.ecUnknownError);
                    return order.OrderID;
                }
                m_orders.State(order);
                SubscribeFeed(Symbol.Info.SymbolName);
                UpdateAccount(Account);

                ExecutionSettings settings = m_data.Settings;
                // Random.Next excludes its upper bound, hence the +1. Min 100 and Max 300 give
                // 100..300 ms. A Max below Min collapses to Min.
                int delay = m_random.Next(settings.MinCommunicationDelay, Math.Max(settings.MinCommunicationDelay, settings.MaxCommunicationDelay) + 1);
                Timer timer = null;
                // Created stopped and started below, so timer is assigned before the callback can
                // run and dispose it.
                timer = new Timer(_ =>
                {
                    timer.Dispose();
                    lock (m_sync)
                    {
                        // The order is dropped if the feed went away, the order reached a final
                        // state, or its ID now holds another order because a profile was reopened.
                        if (m_feed == null || order.IsFinalState || m_orders.Get(order.ID) != order)
                            return;
                        m_active.Add(order.OrderID);
                        TryFill(order);
                    }
                }, null, Timeout.Infinite, Timeout.Infinite);
                timer.Change(delay, Timeout.Infinite);
                return order.OrderID;
            }
        }

        public void ModifyOrder(int id, MTPA_SOrder3 _order, MTPA_ModifiableOrderFields fFields)
        {
            lock (m_sync)
            {
                Order order = m_orders.Get(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (order == null || order.IsFinalState)
                {
                    m_orders.Message(0, "Order " + id + " cannot be modified: it is not working", MTPA_ErrorCodes.ecUnknownError);
                    return;
                }
                order.Update(_order, fFields);
                m_orders.State(order);
                UpdateAccount(order.AccountName);
                // An active order is tried against the last quote at once with its new fields. One
                // still in its delay waits for the timer.
                if (m_active.Contains(order.OrderID))
                    TryFill(order);
            }
        }

        public void CancelOrder(int id)
        {
            lock (m_sync)
            {
                Order order = m_orders.Get(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (order == null || order.IsFinalState)
                {
                    m_orders.Message(0, "Order " + id + " cannot be cancelled: it is not working", MTPA_ErrorCodes.ecUnknownError);
                    return;
                }
                order.Status = MTPA_OrdrsStatus.MTPA_OrdrStatusCancled;
                m_orders.State(order);
                UpdateAccount(order.AccountName);
            }
        }

        /// <summary>Fills the order if the current quote reaches it: market at once, limit at its price or better,
        /// stop at the market once the stop is touched, stop-limit as a limit once its stop is touched.</summary>
        private void TryFill(Order order)
        {
            Quote quote;
            if (!m_quotes.TryGetValue(order.Symbol.Info.SymbolName, out quote))
                return;
            double market = order.IsBuy ? quote.Ask : quote.Bid;
            // A buy stop-limit triggers when the ask reaches the stop, a sell when the bid falls
            // to it. The trigger is remembered, so a later retreat of the quote does not undo it.
            if (order.IsStopLimit && !m_triggered.Contains(order.OrderID))
            {
                if (order.IsBuy ? market < order.Info.StopPrice : market > order.Info.StopPrice)
                    return;
                m_triggered.Add(order.OrderID);
            }
            double price = market;
            int direction = order.FillDirection;
            // A positive direction waits until the market is at least Price, a negative one until
            // it is at most Price. Zero never holds the order back.
            if (direction > 0 && market < order.Price || direction < 0 && market > order.Price)
                return;
            if (order.IsLimit || order.IsStopLimit)
                price = order.IsBuy ? Math.Min(order.Price, market) : Math.Max(order.Price, market);

            // The whole remaining quantity fills at once; there are no partial fills.
            int quantity = order.RemainQty;
            if (!CheckMargin(order, quantity, price))
                return;
            order.SetFilled(order.FilledContracts + quantity,
                (order.AvgFillPrice * order.FilledContracts + price * quantity) / (order.FilledContracts + quantity), quantity, price);
            m_active.Remove(order.OrderID);
            m_triggered.Remove(order.OrderID);
            m_orders.State(order);
            Fill(order, quantity, price, quote);
        }

        /// <summary>An order that opens or adds to a position needs its margin free in the account.</summary>
        private bool CheckMargin(Order order, int quantity, double price)
        {
            Position position = m_positions.Get(Position.MakeID(order.AccountName, order.Symbol.ID));
            int mp = position == null ? 0 : position.MP;
            // The part that closes an opposite position needs no margin. Long 5 and selling 8
            // closes 5, so margin is asked for 3.
            int closing = mp != 0 && (mp > 0) != order.IsBuy ? Math.Min(Math.Abs(mp), quantity) : 0;
            double required = Margin(order.Symbol, quantity - closing, price);
            Account account = m_accounts.Get(order.AccountName);
            // The order's own reserved margin is taken out of VestedCapital so it is not counted
            // against itself.
            double free = account.Equity - account.FreezeCapital - (account.VestedCapital - Vested(order));
            // Zero required margin, for a pure close, always passes.
            if (required <= 0 || required <= free)
                return true;
            order.Status = MTPA_OrdrsStatus.MTPA_OrdrStatusRejected;
            order.ErrMsg = "Not enough margin: " + required.ToString("0.##") + " required, " + free.ToString("0.##") + " free";
            m_active.Remove(order.OrderID);
            m_orders.State(order);
            UpdateAccount(order.AccountName);
            return false;
        }

        private double Margin(Instrument symbol, int contracts, double price)
        {
            // Contracts × price × big point value × margin %: 2 × 100 × 50 × 10 / 100 = 1000.
            return Math.Abs(contracts) * price * symbol.Info.BigPointValue * m_data.Margin.MarginFor(symbol.Info) / 100.0;
        }

        /// <summary>Margin reserved for a working order.</summary>
        private double Vested(Order order)
        {
            if (order.IsFinalState)
                return 0;
            Quote quote;
            // Market orders and orders without a price reserve at the last trade. With no quote
            // they reserve 0.
            double price = order.IsMarket || order.Price <= 0
                ? (m_quotes.TryGetValue(order.Symbol.Info.SymbolName, out quote) ? quote.Last : 0)
                : order.Price;
            return Margin(order.Symbol, order.RemainQty, price);
        }

        private void Fill(Order order, int quantity, double price, Quote quote)
        {
            string id = Position.MakeID(order.AccountName, order.Symbol.ID);
            Position position = m_positions.Get(id) ?? new Position(order.Symbol, order.AccountName);
            int signed = order.IsBuy ? quantity : -quantity;
            double bpv = order.Symbol.Info.BigPointValue;
            // Opening or adding keeps a weighted average price. Long 2 at 100 buying 2 at 104
            // gives an average of 102.
            if (position.MP == 0 || Math.Sign(position.MP) == Math.Sign(signed))
            {
                position.AvgPrice = (position.AvgPrice * position.Contracts + price * quantity) / (position.Contracts + quantity);
            }
            else
            {
                int closed = Math.Min(position.Contracts, quantity);
                // Long 3 at 100, selling 5 at 104 with big point value 10, realizes 4 × 3 × 10 =
                // 120. The remaining 2 open a short at 104.
                double profit = (price - position.AvgPrice) * closed * Math.Sign(position.MP) * bpv;
                position.RealizedPL += profit;
                m_accounts.Get(order.AccountName).Balance += profit;
                m_positions.Trade(profit, order.CurrencyCode, order.AccountName);
                if (quantity > closed)
                    position.AvgPrice = price;
                else if (quantity == position.Contracts)
                    position.AvgPrice = 0;
            }
            position.MP += signed;
            position.OnFilledOrder(order.OrderID);
            position.OpenPL = OpenPL(position, quote);
            // Frozen margin is valued at the position's average price. A flat position has 0
            // contracts and freezes nothing.
            position.FreezeCapital = Margin(position.Symbol, position.Contracts, position.AvgPrice);
            position.LastCalcPrice = quote.Last;
            m_positions.Put(position);
            m_positions.State(position);
            UpdateAccount(order.AccountName);
        }

        /// <summary>Open P/L at the price the position would close at (the bid for a long, the ask for a short).</summary>
        private static double OpenPL(Position position, Quote quote)
        {
            if (position.IsFlat)
                return 0;
            // A long would close at the bid, a short at the ask.
            double close = position.IsLong ? quote.Bid : quote.Ask;
            return (close - position.AvgPrice) * position.MP * position.Symbol.Info.BigPointValue;
        }

        private void UpdateAccount(string name)
        {
            Account account = m_accounts.Get(name);
            if (account == null)
                return;
            Position[] positions = m_positions.Items.Where(p => p.AccountName == name).ToArray();
            account.OpenPL = positions.Sum(p => p.OpenPL);
            account.FreezeCapital = positions.Sum(p => p.FreezeCapital);
            // Final-state orders reserve nothing, so only working orders count.
            account.VestedCapital = m_orders.Items.Where(o => o.AccountName == name).Sum(o => Vested(o));
            account.Equity = account.Balance + account.OpenPL;
            m_accounts.Raise(account);
        }

        public string AccountInfo
        {
            get
            {
                return AccountsInfoSerializer.Serialize(m_accounts.Items
                    .Select(a => new AccountInfo { Name = a.Name, Currency = a.Currency, Balance = a.Balance }).ToArray());
            }
            set
            {
                lock (m_sync)
                {
                    AccountInfo[] infos = AccountsInfoSerializer.Deserialize(value) ?? new AccountInfo[0];
                    // Accounts missing from the new list lose their orders and positions. They are
                    // cleared before removal so their emptied state is still raised.
                    foreach (Account gone in m_accounts.Items.Where(a => infos.All(i => i.Name != a.Name)))
                    {
                        Clear(gone.Name);
                        m_accounts.Remove(gone);
                    }
                    foreach (AccountInfo info in infos)
                    {
                        Account account = m_accounts.Get(info.Name) ?? new Account { Name = info.Name };
                        account.Currency = info.Currency;
                        account.CurrencyCode = Utils.CurrencyCodeFromString(info.Currency);
                        // Existing accounts keep their orders and positions; only currency and
                        // balance are replaced.
                        account.Balance = info.Balance;
                        m_accounts.Put(account);
                        UpdateAccount(account.Name);
                    }
                }
            }
        }

        public string ExecutionSettings
        {
            get { return ExecutionSettingsSerializer.Serialize(m_data.Settings); }
            set { m_data.Settings = ExecutionSettingsSerializer.Deserialize(value); }
        }

        public string MarginSettings
        {
            get { return MarginSettingsSerializer.Serialize(m_data.Margin); }
            set { m_data.Margin = MarginSettingsSerializer.Deserialize(value); }
        }

        /// <summary>Cancels the account's working orders and closes its positions at the market.</summary>
        public void StopOut(Account account)
        {
            lock (m_sync)
            {
                m_orders.Message(0, "Stop out of account " + account.Name + ": free margin " + account.FreeMargin.ToString("0.##"), MTPA_ErrorCodes.MTPA_NoError);
                // Working market orders are left to fill. Only positions without close orders
                // already placed get a new one.
                foreach (Order order in m_orders.Items.Where(o => o.AccountName == account.Name && !o.IsFinalState && !o.IsMarket))
                    CancelOrder(order.OrderID);
                foreach (Position position in m_positions.Items.Where(p => p.AccountName == account.Name && !p.IsFlat && !p.ContainCPOrders()))
                    position.AddClosePosition(PlaceOrder(position.Symbol, account.Name, position.ClosePositionOrder));
            }
        }

        public void Flush()
        {
            lock (m_sync)
            {
                if (m_dataID == null)
                    return;
                m_data.Accounts = m_accounts.Items;
                m_data.Positions = m_positions.Items;
                m_data.Orders = m_orders.Items;
                m_data.Save(m_dataID);
            }
        }

        /// <summary>Removes the account's orders and positions.</summary>
        public void Clear(string account_name)
        {
            lock (m_sync)
            {
                m_orders.Clear(account_name);
                m_positions.Clear(account_name);
                UpdateAccount(account_name);
            }
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
