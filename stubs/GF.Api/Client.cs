// Stand-in for the GAIN Futures .NET API (GF.Api, GF.Api.Impl): GFApi.CreateClient, the client with its connection,
// contracts, subscriptions, orders, accounts, logging, messaging and users parts, and GFClientRunner. As in the real
// API, calls return at once and the answers come as events on the runner's thread (client.Advise), here from the
// simulated GAIN server (SimServer.cs) a short latency later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GF.Api.Accounts;
using GF.Api.Connection;
using GF.Api.Contracts;
using GF.Api.Contracts.Lookup;
using GF.Api.Contracts.Lookup.Request;
using GF.Api.Impl;
using GF.Api.Logging;
using GF.Api.Messaging;
using GF.Api.Orders;
using GF.Api.Orders.Drafts;
using GF.Api.Positions;
using GF.Api.Subscriptions;
using GF.Api.Subscriptions.Bars;
using GF.Api.Subscriptions.Doms;
using GF.Api.Subscriptions.Prices;
using GF.Api.Subscriptions.Ticks;
using GF.Api.Users;
using GF.Api.Values.Subscriptions;

namespace GF.Api
{
    public interface IGFClient
    {
        ConnectionApi Connection { get; }
        ContractsApi Contracts { get; }
        SubscriptionsApi Subscriptions { get; }
        OrdersApi Orders { get; }
        AccountsApi Accounts { get; }
        LoggingApi Logging { get; }
        MessagingApi Messaging { get; }
        UsersApi Users { get; }
        /// <summary>The user's limits as the server states them (MaxBars, MaxTicks, Quotes, DOMs).</summary>
        IReadOnlyDictionary<string, string> Properties { get; }
    }
}

namespace GF.Api.Impl
{
    public static class GFApi
    {
        public static IGFClient CreateClient() { return new GFClient(); }
    }

    /// <summary>The client: a queue of answers and events that Advise raises on the caller's (the runner's) thread.</summary>
    internal class GFClient : IGFClient
    {
        /// <summary>
        /// Every answer arrives a fixed 80 ms after its call. In the real API the delay depends on
        /// the network and the GAIN servers, so callers must not rely on this timing.
        /// </summary>
        const int Latency = 80;
        readonly List<KeyValuePair<DateTime, Action>> m_Queue = new List<KeyValuePair<DateTime, Action>>();

        public GFClient()
        {
            Connection = new ConnectionApi(this);
            Contracts = new ContractsApi(this);
            Subscriptions = new SubscriptionsApi(this);
            Orders = new OrdersApi(this);
            Accounts = new AccountsApi(this);
            Logging = new LoggingApi();
            Messaging = new MessagingApi();
            Users = new UsersApi();
        }

        public ConnectionApi Connection { get; }
        public ContractsApi Contracts { get; }
        public SubscriptionsApi Subscriptions { get; }
        public OrdersApi Orders { get; }
        public AccountsApi Accounts { get; }
        public LoggingApi Logging { get; }
        public MessagingApi Messaging { get; }
        public UsersApi Users { get; }
        public IReadOnlyDictionary<string, string> Properties { get { return User == null ? new Dictionary<string, string>() : User.Limits; } }

        internal SimServer.SimUser User;
        internal readonly Dictionary<string, SimContract> Known = new Dictionary<string, SimContract>();

        /// <summary>Runs action on the runner's thread after delay milliseconds (the answer's way back from the server).</summary>
        internal void Post(Action action, int delay = Latency)
        {
            lock (m_Queue)
                m_Queue.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow.AddMilliseconds(delay), action));
        }

        internal void Advise()
        {
            List<Action> due;
            lock (m_Queue)
            {
                DateTime now = DateTime.UtcNow;
                due = m_Queue.Where(a => a.Key <= now).Select(a => a.Value).ToList();
                m_Queue.RemoveAll(a => a.Key <= now);
            }
            foreach (Action action in due)
            {
                try { action(); }
                catch (Exception e) { Logging.RaiseError(this, e); }
            }
        }

        internal void Log(LogCategory category, string message)
        {
            Post(() => Logging.RaiseLog(this, category, message), 0);
        }

        internal void Know(SimContract contract)
        {
            lock (Known)
                Known[contract.Symbol] = contract;
        }

        internal SimContract Contract(ContractID id)
        {
            SimContract contract = SimServer.Instance.Contract(id);
            if (contract == null)
                throw new ArgumentException("Unknown contract ID " + id);
            Know(contract);
            return contract;
        }

        /// <summary>The server's news for this client: a market change (with the trade, if one happened), on the runner's thread.</summary>
        internal void MarketChanged(SimContract contract, Tick trade)
        {
            Post(() => Subscriptions.OnMarket(contract, trade), 0);
        }

        internal void Disconnected(Values.Users.DisconnectionReason reason, string message)
        {
            User = null;
            Connection.Aggregate.SetClosed();
            Post(() => Connection.Aggregate.RaiseDisconnected(this, new DisconnectedEventArgs(reason, null, message)), 0);
        }
    }
}

namespace GF.Api.Threading
{
    /// <summary>Runs the client's Advise on its own thread: the thread the client's events come on.</summary>
    public class GFClientRunner
    {
        readonly GFClient m_Client;
        volatile bool m_Stop;

        public GFClientRunner(IGFClient client) { m_Client = (GFClient)client; }

        public void Start()
        {
            m_Stop = false;
            new Thread(() =>
            {
                while (!m_Stop)
                {
                    m_Client.Advise();
                    Thread.Sleep(10);
                }
            }) { IsBackground = true, Name = "GFClientRunner" }.Start();
        }

        public void Stop() { m_Stop = true; }
    }
}

namespace GF.Api.Connection
{
    public class ConnectionApi
    {
        internal ConnectionApi(GFClient client) { Aggregate = new AggregateConnection(client); }

        public AggregateConnection Aggregate { get; }
    }

    /// <summary>The connection to the GAIN servers as a whole: login, logout and its state.</summary>
    public class AggregateConnection
    {
        readonly GFClient m_Client;

        internal AggregateConnection(GFClient client) { m_Client = client; IsClosed = true; }

        public bool IsConnected { get; private set; }
        public bool IsClosed { get; private set; }

        public event GFEventHandler<LoginCompleteEventArgs> LoginCompleted;
        public event GFEventHandler<LoginFailedEventArgs> LoginFailed;
        public event GFEventHandler<DisconnectedEventArgs> Disconnected;

        public void Connect(ConnectionContext context)
        {
            IsClosed = false;
            m_Client.Log(LogCategory.Infrastructure, "Connecting to " + context.Host + ":" + context.Port + " as " + context.UserName);
            // Host and port only reach the log here. Login goes to the in-process
            // SimServer.Instance after a fixed 150 ms, whereas the real API opens a network
            // connection to context.Host and context.Port.
            m_Client.Post(() => SimServer.Instance.Login(m_Client, context, OnLogin), 150);
        }

        void OnLogin(Values.Users.FailReason? failure)
        {
            if (failure.HasValue)
            {
                IsClosed = true;
                m_Client.Log(LogCategory.Application, "Login failed: " + failure.Value);
                LoginFailed?.Invoke(m_Client, new LoginFailedEventArgs(failure.Value));
                return;
            }
            IsConnected = true;
            m_Client.Log(LogCategory.Application, "Login completed for " + m_Client.User.Name);
            LoginCompleted?.Invoke(m_Client, new LoginCompleteEventArgs());
        }

        public void Disconnect()
        {
            SimServer.Instance.Logout(m_Client);
            m_Client.Disconnected(Values.Users.DisconnectionReason.ClientDisconnected, "Disconnected by the client");
        }

        internal void SetClosed()
        {
            IsConnected = false;
            IsClosed = true;
        }

        internal void RaiseDisconnected(IGFClient client, DisconnectedEventArgs e) { Disconnected?.Invoke(client, e); }
    }
}

namespace GF.Api.Contracts
{
    public class ContractsApi
    {
        readonly GFClient m_Client;

        internal ContractsApi(GFClient client) { m_Client = client; Lookup = new LookupApi(client); }

        public LookupApi Lookup { get; }

        public event GFEventHandler<ContractsChangedEventArgs> ContractsChanged;

        /// <summary>A contract this client has loaded (by lookup, position or order), by symbol; else null.</summary>
        public IContract Get(string symbol)
        {
            lock (m_Client.Known)
                return m_Client.Known.TryGetValue(symbol ?? "", out SimContract contract) ? contract : null;
        }

        internal void RaiseContractsChanged(IBaseContract baseContract) { ContractsChanged?.Invoke(m_Client, new ContractsChangedEventArgs(baseContract)); }
    }
}

namespace GF.Api.Contracts.Lookup
{
    public class SymbolLookupRequestID : ID<SymbolLookupRequestID>
    {
        public SymbolLookupRequestID(int value) : base(value) { }
    }

    public class SymbolLookupEventArgs : EventArgs
    {
        public SymbolLookupEventArgs(SymbolLookupRequestID requestID, IReadOnlyList<IContract> contracts) { RequestID = requestID; Contracts = contracts; }

        public SymbolLookupRequestID RequestID { get; }
        public IReadOnlyList<IContract> Contracts { get; }
    }

    public class LookupApi
    {
        static int s_NextID;
        readonly GFClient m_Client;

        internal LookupApi(GFClient client) { m_Client = client; }

        public event GFEventHandler<SymbolLookupEventArgs> SymbolLookupReceived;

        public SymbolLookupRequestID ByCriteria(SymbolLookupRequest request)
        {
            var id = new SymbolLookupRequestID(Interlocked.Increment(ref s_NextID));
            m_Client.Post(() =>
            {
                List<SimContract> found = SimServer.Instance.Lookup(request);
                found.ForEach(m_Client.Know);
                SymbolLookupReceived?.Invoke(m_Client, new SymbolLookupEventArgs(id, found));
            });
            return id;
        }
    }
}

namespace GF.Api.Subscriptions
{
    internal class Subscription : IPriceSubscription, ITickSubscription, IBarSubscription, IDomSubscription
    {
        internal GFClient Client;
        internal SimContract SimContract;

        public SubscriptionID ID { get; internal set; }
        public IContract Contract { get { return SimContract; } }
        public SubscriptionDuration Duration { get; internal set; }
        public SubscriptionDescription Description { get; internal set; }

        public void Unsubscribe() { Client.Subscriptions.Remove(this); }
    }

    public class SubscriptionsApi
    {
        static int s_NextID;
        readonly GFClient m_Client;
        readonly Dictionary<SubscriptionID, Subscription> m_Subscriptions = new Dictionary<SubscriptionID, Subscription>();

        internal SubscriptionsApi(GFClient client)
        {
            m_Client = client;
            Price = new PriceApi(this);
            Ticks = new TicksApi(this);
            Bars = new BarsApi(this);
            Dom = new DomApi(this);
        }

        public PriceApi Price { get; }
        public TicksApi Ticks { get; }
        public BarsApi Bars { get; }
        public DomApi Dom { get; }

        public ISubscription Get(SubscriptionID id)
        {
            lock (m_Subscriptions)
                return m_Subscriptions.TryGetValue(id, out Subscription s) ? s : null;
        }

        public IReadOnlyList<ISubscription> Get()
        {
            lock (m_Subscriptions)
                return m_Subscriptions.Values.ToList();
        }

        internal Subscription Add(ContractID contract, SubscriptionType type, SubscriptionDuration duration, SubscriptionDescription description)
        {
            SimContract simContract = m_Client.Contract(contract);
            if (type == SubscriptionType.Price || type == SubscriptionType.Dom)
            {
                string limit = type == SubscriptionType.Price ? "Quotes" : "DOMs";
                int count;
                lock (m_Subscriptions)
                    count = m_Subscriptions.Values.Count(s => s.Description.SubDescription.Type == type);
                if (m_Client.Properties.TryGetValue(limit, out string max) && count >= int.Parse(max))
                {
                    m_Client.Post(() => m_Client.Logging.RaiseError(m_Client, new InvalidOperationException(type + " subscription limit (" + max + ") reached")), 0);
                    return null;
                }
            }
            var subscription = new Subscription
            {
                Client = m_Client, SimContract = simContract, ID = new SubscriptionID(Interlocked.Increment(ref s_NextID)), Duration = duration,
                Description = description ?? new SubscriptionDescription { SubDescription = new SubscriptionSubDescription { Type = type } },
            };
            lock (m_Subscriptions)
                m_Subscriptions[subscription.ID] = subscription;
            if (duration != null && duration.Continuity == Continuity.None)
                m_Client.Post(() => SendHistory(subscription));
            else if (type == SubscriptionType.Price || type == SubscriptionType.Dom)
                m_Client.Post(() => Raise(subscription, null));
            return subscription;
        }

        internal void Remove(Subscription subscription)
        {
            lock (m_Subscriptions)
                m_Subscriptions.Remove(subscription.ID);
        }

        void SendHistory(Subscription s)
        {
            if (Get(s.ID) == null)
                return;
            if (s.Description.Unit == BarUnit.None)
                Ticks.Raise(s, SimServer.Instance.Ticks(s.SimContract, s.Duration.Start.Value, s.Duration.End.Value));
            else if (s.Description.Unit == BarUnit.Days)
                Bars.RaiseDays(s, SimServer.Instance.Bars(s.SimContract, s.Duration, s.Description));
            else
                Bars.Raise(s, SimServer.Instance.Bars(s.SimContract, s.Duration, s.Description));
        }

        internal void OnMarket(SimContract contract, Tick trade)
        {
            foreach (Subscription s in Get().Cast<Subscription>().Where(s => s.SimContract == contract))
                Raise(s, trade);
        }

        /// <summary>A price or DOM change, or a real-time trade, to a subscription.</summary>
        void Raise(Subscription s, Tick trade)
        {
            switch (s.Description.SubDescription.Type)
            {
                case SubscriptionType.Price:
                    Price.Raise(s, trade != null);
                    break;
                case SubscriptionType.Dom:
                    Dom.Raise(s);
                    break;
                case SubscriptionType.Ticks:
                    if (trade != null && s.Duration.Continuity != Continuity.None)
                        Ticks.Raise(s, new[] { trade });
                    break;
                case SubscriptionType.Bars:
                    if (trade != null && s.Duration.Continuity != Continuity.None)
                    {
                        DateTime now = DateTime.Now;
                        var current = new SubscriptionDuration { Start = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute)), End = now.AddSeconds(1) };
                        IReadOnlyList<Bar> bars = SimServer.Instance.Bars(s.SimContract, current, s.Description);
                        if (bars.Count > 0)
                            Bars.Raise(s, new[] { bars[bars.Count - 1] });
                    }
                    break;
            }
        }
    }
}

namespace GF.Api.Subscriptions.Prices
{
    public class PriceApi
    {
        readonly SubscriptionsApi m_Owner;

        internal PriceApi(SubscriptionsApi owner) { m_Owner = owner; }

        /// <summary>A quote change that came with a trade.</summary>
        public event GFEventHandler<PriceChangedEventArgs> PriceTick;
        /// <summary>A quote change without a trade.</summary>
        public event GFEventHandler<PriceChangedEventArgs> PriceChanged;

        public IPriceSubscription Subscribe(ContractID contract) { return m_Owner.Add(contract, SubscriptionType.Price, null, null); }

        internal void Raise(Subscription s, bool trade)
        {
            var e = new PriceChangedEventArgs(s.SimContract, s.SimContract.CurrentPrice);
            (trade ? PriceTick : PriceChanged)?.Invoke(s.Client, e);
        }
    }
}

namespace GF.Api.Subscriptions.Ticks
{
    public class TicksApi
    {
        readonly SubscriptionsApi m_Owner;

        internal TicksApi(SubscriptionsApi owner) { m_Owner = owner; Duration = new DurationFactory(); }

        public DurationFactory Duration { get; }

        public event GFEventHandler<TicksReceivedEventArgs> TicksReceived;

        public ITickSubscription Subscribe(ContractID contract, SubscriptionDuration duration)
        {
            return m_Owner.Add(contract, SubscriptionType.Ticks, duration, new SubscriptionDescription { SubDescription = new SubscriptionSubDescription { Type = SubscriptionType.Ticks } });
        }

        internal void Raise(Subscription s, IReadOnlyList<Tick> ticks) { TicksReceived?.Invoke(s.Client, new TicksReceivedEventArgs(s, ticks)); }
    }
}

namespace GF.Api.Subscriptions.Bars
{
    public class BarsApi
    {
        readonly SubscriptionsApi m_Owner;

        internal BarsApi(SubscriptionsApi owner) { m_Owner = owner; Duration = new DurationFactory(); Description = new BarDescriptionFactory(); }

        public DurationFactory Duration { get; }
        public BarDescriptionFactory Description { get; }

        public event GFEventHandler<BarsReceivedEventArgs> BarsReceived;
        public event GFEventHandler<DayBarsReceivedEventArgs> DayBarsReceived;

        public IBarSubscription Subscribe(ContractID contract, SubscriptionDuration duration, SubscriptionDescription description)
        {
            return m_Owner.Add(contract, SubscriptionType.Bars, duration, description);
        }

        internal void Raise(Subscription s, IReadOnlyList<Bar> bars) { BarsReceived?.Invoke(s.Client, new BarsReceivedEventArgs(s, bars)); }
        internal void RaiseDays(Subscription s, IReadOnlyList<Bar> bars) { DayBarsReceived?.Invoke(s.Client, new DayBarsReceivedEventArgs(s, bars)); }
    }
}

namespace GF.Api.Subscriptions.Doms
{
    public class DomApi
    {
        readonly SubscriptionsApi m_Owner;

        internal DomApi(SubscriptionsApi owner) { m_Owner = owner; }

        public event GFEventHandler<DomChangedEventArgs> DomChanged;

        public IDomSubscription Subscribe(ContractID contract) { return m_Owner.Add(contract, SubscriptionType.Dom, null, null); }

        internal void Raise(Subscription s) { DomChanged?.Invoke(s.Client, new DomChangedEventArgs(s.SimContract)); }
    }
}

namespace GF.Api.Orders
{
    public class OrdersApi
    {
        readonly GFClient m_Client;

        internal OrdersApi(GFClient client) { m_Client = client; Drafts = new DraftsApi(client); }

        public DraftsApi Drafts { get; }

        public event GFEventHandler<OrderStateChangedEventArgs> OrderStateChanged;
        public event GFEventHandler<OrderFilledEventArgs> OrderFilled;
        public event GFEventHandler<CommandUpdatedEventArgs> CommandUpdated;

        /// <summary>The orders of the user's accounts, this session's and earlier ones.</summary>
        public IReadOnlyList<IOrder> Get() { return SimServer.Instance.Orders(m_Client.User); }

        public IOrder Get(OrderID id) { return Get().FirstOrDefault(o => o.ID == id); }

        public IOrder SendOrder(OrderDraft draft) { return SimServer.Instance.Send(m_Client, new[] { draft })[0]; }

        /// <summary>Two orders, one cancels the other: when one fills, the other is cancelled.</summary>
        public IReadOnlyList<IOrder> SendOCOOrders(OrderDraft draft1, OrderDraft draft2) { return SimServer.Instance.Send(m_Client, new[] { draft1, draft2 }); }

        public IOrder ModifyOrder(ModifyOrderDraft draft) { return SimServer.Instance.Modify(m_Client, draft); }

        public void CancelOrder(OrderID id) { SimServer.Instance.Cancel(m_Client, (SimOrder)Get(id)); }

        internal void RaiseState(IOrder order, Values.Orders.OrderState previous) { OrderStateChanged?.Invoke(m_Client, new OrderStateChangedEventArgs(order, previous)); }
        internal void RaiseFill(Executions.IFill fill) { OrderFilled?.Invoke(m_Client, new OrderFilledEventArgs(fill)); }
        internal void RaiseCommand(IOrder order, Commands.ICommand command) { CommandUpdated?.Invoke(m_Client, new CommandUpdatedEventArgs(order, command)); }
    }
}

namespace GF.Api.Orders.Drafts
{
    public class DraftsApi
    {
        readonly GFClient m_Client;

        internal DraftsApi(GFClient client) { m_Client = client; }

        /// <summary>What is wrong with the draft; empty when it may be sent.</summary>
        public IReadOnlyList<string> Validate(OrderDraft draft) { return SimServer.Instance.Validate(m_Client, draft.AccountID, draft.ContractID, draft.Type, draft.Quantity, draft.Price, draft.Price2, null); }

        public IReadOnlyList<string> Validate(ModifyOrderDraft draft)
        {
            return SimServer.Instance.Validate(m_Client, draft.Order.Account.ID, draft.Order.Contract.ID, draft.Type, draft.Quantity, draft.Price, draft.Price2, draft.Order);
        }
    }
}

namespace GF.Api.Accounts
{
    public class AccountsApi
    {
        readonly GFClient m_Client;

        internal AccountsApi(GFClient client) { m_Client = client; }

        public event GFEventHandler<PositionChangedEventArgs> AvgPositionChanged;
        public event GFEventHandler<BalanceChangedEventArgs> BalanceChanged;

        /// <summary>The logged-in user's accounts (none before login).</summary>
        public IReadOnlyList<IAccount> Get()
        {
            SimServer.SimUser user = m_Client.User;
            return user == null ? new List<IAccount>() : user.Accounts.Cast<IAccount>().ToList();
        }

        internal void RaisePosition(IAccount account, IPosition position) { AvgPositionChanged?.Invoke(m_Client, new PositionChangedEventArgs(account, position)); }
        internal void RaiseBalance(IAccount account) { BalanceChanged?.Invoke(m_Client, new BalanceChangedEventArgs(account, account.TotalBalance.Currency)); }
    }
}

namespace GF.Api.Logging
{
    public class LoggingApi
    {
        LogCategory m_Categories = LogCategory.Application;

        internal LoggingApi() { }

        public event GFEventHandler<NewLogMessageEventArgs> NewMessageLogged;
        public event GFEventHandler<Utils.ErrorEventArgs> ErrorOccurred;

        public void SetCategories(LogCategory categories) { m_Categories = categories; }

        internal void RaiseLog(IGFClient client, LogCategory category, string message)
        {
            if ((m_Categories & category) != 0)
                NewMessageLogged?.Invoke(client, new NewLogMessageEventArgs(category, message));
        }

        internal void RaiseError(IGFClient client, Exception e) { ErrorOccurred?.Invoke(client, new Utils.ErrorEventArgs(e)); }
    }
}

namespace GF.Api.Messaging
{
    public class MessagingApi
    {
        internal MessagingApi() { Notifications = new Notifications.NotificationsApi(); }

        public Notifications.NotificationsApi Notifications { get; }
    }
}

namespace GF.Api.Messaging.Notifications
{
    public class NotificationsApi
    {
        internal NotificationsApi() { }

        public event GFEventHandler<NotificationMessageEventArgs> NotificationMessageReceived;

        internal void Raise(IGFClient client, string message) { NotificationMessageReceived?.Invoke(client, new NotificationMessageEventArgs(new NotificationMessage(message))); }
    }
}

namespace GF.Api.Users
{
    public class UsersApi
    {
        internal UsersApi() { }

        public event GFEventHandler<UserStatusChangedEventArgs> UserStatusChanged;

        internal void Raise(IGFClient client) { UserStatusChanged?.Invoke(client, new UserStatusChangedEventArgs()); }
    }
}
