// Stand-in for the TT .NET SDK's trading: OrderProfile, Order, Fill, TradeSubscription (orders sent to and filled by the
// simulated market), PositionSubscription and AccountBalanceSubscription (positions, P&L and balances it keeps).
using System;
using System.Collections.Generic;

namespace tt_net_sdk
{
    public enum BuySell { Buy, Sell }
    public enum OrderType { Market, Limit, Stop, StopLimit }
    public enum TimeInForce { Day, GoodTillCancel, GoodTillDate, ImmediateOrCancel, FillOrKill, AtTheOpening }
    public enum OrderAction { Add, Change, Delete }
    public enum OrdStatus { New, PartiallyFilled, Filled, Canceled, Rejected }

    public class OrderProfile
    {
        public OrderProfile(Instrument instrument)
        {
            Instrument = instrument;
            Action = OrderAction.Add;
            LimitPrice = Price.Invalid;
            StopPrice = Price.Invalid;
        }

        public Instrument Instrument { get; private set; }
        public Account Account { get; set; }
        public BuySell BuySell { get; set; }
        public OrderType OrderType { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public DateTime GoodTillDate { get; set; }
        public Quantity OrderQuantity { get; set; }
        public Price LimitPrice { get; set; }
        public Price StopPrice { get; set; }
        public OrderAction Action { get; set; }
        /// <summary>Set by SendOrder for a new order; names the order to change or delete.</summary>
        public string SiteOrderKey { get; set; }
    }

    public class Order
    {
        public string SiteOrderKey { get; internal set; }
        public Instrument Instrument { get; internal set; }
        public Account Account { get; internal set; }
        public BuySell BuySell { get; internal set; }
        public OrderType OrderType { get; internal set; }
        public TimeInForce TimeInForce { get; internal set; }
        public DateTime GoodTillDate { get; internal set; }
        public Quantity OrderQuantity { get; internal set; }
        public Quantity FillQuantity { get; internal set; }
        public Price LimitPrice { get; internal set; }
        public Price StopPrice { get; internal set; }
        public double AverageFillPrice { get; internal set; }
        public OrdStatus OrdStatus { get; internal set; }
        internal bool Triggered;

        public OrderProfile GetOrderProfile()
        {
            return new OrderProfile(Instrument)
            {
                Account = Account, BuySell = BuySell, OrderType = OrderType, TimeInForce = TimeInForce, GoodTillDate = GoodTillDate,
                OrderQuantity = OrderQuantity, LimitPrice = LimitPrice, StopPrice = StopPrice, SiteOrderKey = SiteOrderKey, Action = OrderAction.Change
            };
        }

        internal Order Copy() { return (Order)MemberwiseClone(); }
    }

    public class Fill
    {
        public string SiteOrderKey { get; internal set; }
        public Instrument Instrument { get; internal set; }
        public Account Account { get; internal set; }
        public BuySell BuySell { get; internal set; }
        public Quantity Quantity { get; internal set; }
        public Price MatchPrice { get; internal set; }
        public DateTime TransactTime { get; internal set; }
    }

    public class OrderAddedEventArgs : EventArgs { public Order Order { get; internal set; } }
    public class OrderUpdatedEventArgs : EventArgs { public Order NewOrder { get; internal set; } public Order OldOrder { get; internal set; } }
    public class OrderFilledEventArgs : EventArgs { public Fill Fill { get; internal set; } public Order NewOrder { get; internal set; } }
    public class OrderDeletedEventArgs : EventArgs { public Order DeletedUpdate { get; internal set; } }
    public class OrderRejectedEventArgs : EventArgs { public Order Order { get; internal set; } public string Message { get; internal set; } }

    /// <summary>The session's orders: sends orders and reports what becomes of them.</summary>
    public class TradeSubscription : IDisposable
    {
        internal readonly Dispatcher Dispatcher;

        public TradeSubscription(Dispatcher dispatcher) { Dispatcher = dispatcher; }

        public event EventHandler<OrderAddedEventArgs> OrderAdded;
        public event EventHandler<OrderUpdatedEventArgs> OrderUpdated;
        public event EventHandler<OrderFilledEventArgs> OrderFilled;
        public event EventHandler<OrderDeletedEventArgs> OrderDeleted;
        public event EventHandler<OrderRejectedEventArgs> OrderRejected;

        public void Start()
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market != null)
                market.Add(this);
        }

        /// <summary>Adds, changes or deletes an order; false if the market refuses the request outright.</summary>
        public bool SendOrder(OrderProfile profile)
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            return market != null && market.Send(profile);
        }

        public IReadOnlyDictionary<string, Order> Orders
        {
            get { SimMarket market = SimMarket.Of(Dispatcher); return market == null ? new Dictionary<string, Order>() : market.OrdersCopy(); }
        }

        internal void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
                Dispatcher.BeginInvoke(() => handler(this, e));
        }

        internal void Added(Order o) { Raise(OrderAdded, new OrderAddedEventArgs { Order = o }); }
        internal void Updated(Order o, Order old) { Raise(OrderUpdated, new OrderUpdatedEventArgs { NewOrder = o, OldOrder = old }); }
        internal void Filled(Fill f, Order o) { Raise(OrderFilled, new OrderFilledEventArgs { Fill = f, NewOrder = o }); }
        internal void Deleted(Order o) { Raise(OrderDeleted, new OrderDeletedEventArgs { DeletedUpdate = o }); }
        internal void Rejected(Order o, string message) { Raise(OrderRejected, new OrderRejectedEventArgs { Order = o, Message = message }); }

        public void Dispose()
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market != null)
                market.Remove(this);
        }
    }

    public class Position
    {
        public Account Account { get; internal set; }
        public Instrument Instrument { get; internal set; }
        public int NetPosition { get; internal set; }
        public double AverageOpenPrice { get; internal set; }
        public double RealizedPnL { get; internal set; }
        public double OpenPnL { get; internal set; }
        /// <summary>
        /// Always USD in this stub, whatever the instrument. The SDK reports the position's own
        /// currency.
        /// </summary>
        public string Currency { get { return "USD"; } }
    }

    public class PositionUpdatedEventArgs : EventArgs { public Position Position { get; internal set; } }

    /// <summary>Positions and P&amp;L of one account: every position after Start, then each change.</summary>
    public class PositionSubscription : IDisposable
    {
        internal readonly Dispatcher Dispatcher;
        internal readonly Account Account;

        public PositionSubscription(Account account, Dispatcher dispatcher) { Account = account; Dispatcher = dispatcher; }

        public event EventHandler<PositionUpdatedEventArgs> PositionUpdated;

        public void Start()
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market != null)
                market.Add(this);
        }

        internal void Raise(Position p)
        {
            var handler = PositionUpdated;
            if (handler != null)
                Dispatcher.BeginInvoke(() => handler(this, new PositionUpdatedEventArgs { Position = p }));
        }

        public void Dispose()
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market != null)
                market.Remove(this);
        }
    }

    public class AccountBalanceUpdatedEventArgs : EventArgs
    {
        public Account Account { get; internal set; }
        public double Balance { get; internal set; }
        /// <summary>
        /// Always USD in this stub, whatever the account. The SDK reports the balance's own
        /// currency.
        /// </summary>
        public string Currency { get { return "USD"; } }
    }

    /// <summary>The cash balance of one account (start balance plus realized P&amp;L).</summary>
    public class AccountBalanceSubscription : IDisposable
    {
        internal readonly Dispatcher Dispatcher;
        internal readonly Account Account;

        public AccountBalanceSubscription(Account account, Dispatcher dispatcher) { Account = account; Dispatcher = dispatcher; }

        public event EventHandler<AccountBalanceUpdatedEventArgs> BalanceUpdated;

        public void Start()
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market != null)
                market.Add(this);
        }

        internal void Raise(double balance)
        {
            var handler = BalanceUpdated;
            if (handler != null)
                Dispatcher.BeginInvoke(() => handler(this, new AccountBalanceUpdatedEventArgs { Account = Account, Balance = balance }));
        }

        public void Dispose()
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market != null)
                market.Remove(this);
        }
    }
}
