// Stand-in for the GAIN Futures .NET API (GF.Api): identifiers, enums, the object interfaces (contracts, prices,
// accounts, positions, orders, subscriptions) and the event arguments, with the members PRILEDEX uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using GF.Api.Accounts;
using GF.Api.Contracts;
using GF.Api.Currencies;
using GF.Api.Orders;
using GF.Api.Orders.Commands;
using GF.Api.Orders.Executions;
using GF.Api.Orders.States;
using GF.Api.Positions;
using GF.Api.Subscriptions;
using GF.Api.Subscriptions.Bars;
using GF.Api.Subscriptions.Prices;
using GF.Api.Subscriptions.Ticks;
using GF.Api.Values.Contracts;
using GF.Api.Values.Orders;
using GF.Api.Values.Subscriptions;

namespace GF.Api
{
    /// <summary>A numeric identifier of the API's objects; equal when the numbers are.</summary>
    public abstract class ID<T> : IEquatable<ID<T>> where T : ID<T>
    {
        protected ID(int value) { Value = value; }

        public int Value { get; }

        public bool Equals(ID<T> other) { return !ReferenceEquals(other, null) && other.Value == Value; }
        public override bool Equals(object obj) { return Equals(obj as ID<T>); }
        public override int GetHashCode() { return Value; }
        public override string ToString() { return Value.ToString(CultureInfo.InvariantCulture); }

        public static bool operator ==(ID<T> a, ID<T> b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
        public static bool operator !=(ID<T> a, ID<T> b) { return !(a == b); }
    }

    /// <summary>The signature of every API event: the client that raises it and the event's arguments.</summary>
    public delegate void GFEventHandler<in TEventArgs>(IGFClient client, TEventArgs e);
}

namespace GF.Api.Values.Users
{
    public enum FailReason
    {
        BadCreditionals, SystemFailure, Timeout, UserBlocked, UserAlreadyLoggedIn, UserAlreadyLoggedInWithHigherUuid,
        UserAlreadyLoggedInWithLowerUuid, UnknownProtocolError, ILLEGAL_CREDENTIALS, UNASSIGN_ACCOUNT, INVALID_PROTOCOL
    }

    public enum DisconnectionReason { ClientDisconnected, RemoteHostClosed, SocketError, UnknownError }
}

namespace GF.Api.Values.Contracts
{
    public enum ContractKind { Future, Option, Spot }
}

namespace GF.Api.Values.Contracts.Lookup
{
    public enum TextSearchMode { Match }
}

namespace GF.Api.Values.Subscriptions
{
    public enum Continuity { None, Continuous }

    public enum DataField { Close }

    public enum SubscriptionType { Price, Ticks, Bars, Dom }
}

namespace GF.Api.Values.Orders
{
    public enum OrderSide { Buy, Sell, Cover }

    // Same numbers as the platform's order types and order states: the plug-in casts between them.
    public enum OrderType { Market = 0, Limit = 1, Stop = 2, StopLimit = 3 }

    public enum OrderFlags { DAY = 0, GTC = 1, FOK = 2, IOC = 3, AON = 4, GTD = 5 }

    public enum OrderState { None = 0, Sent = 1, Accepted = 2, Held = 3, Working = 4, Complete = 5, IncompleteOrCanceled = 6, Canceled = 6, Rejected = 7, Unknown = 8 }
}

namespace GF.Api.Currencies
{
    public interface ICurrency
    {
        string Name { get; }
    }
}

namespace GF.Api.Contracts
{
    public class ContractID : ID<ContractID>
    {
        public ContractID(int value, bool isExpired) : base(value) { }
    }

    public interface IContract
    {
        ContractID ID { get; }
        string Symbol { get; }
        string BaseSymbol { get; }
        string Description { get; }
        DateTime ExpirationDate { get; }
        string Exchange { get; }
        int PriceFormat { get; }
        double TickSize { get; }
        double ContractSize { get; }
        double PriceMultiplier { get; }
        double Strike { get; }
        bool IsPut { get; }
        bool IsFuture { get; }
        bool IsOption { get; }
        bool IsContinuous { get; }
        IBaseContract BaseContract { get; }
        ICurrency Currency { get; }
        IPrice CurrentPrice { get; }
        IDom DOM { get; }
    }

    public interface IBaseContract
    {
        ContractKind ContractKind { get; }
        IReadOnlyList<IContract> Contracts { get; }
    }

    /// <summary>The depth of market: price levels from the best outwards and their sizes.</summary>
    public interface IDom
    {
        IReadOnlyList<double> AskLevels { get; }
        IReadOnlyList<int> AskSizes { get; }
        IReadOnlyList<double> BidLevels { get; }
        IReadOnlyList<int> BidSizes { get; }
        DateTime LastUpdate { get; }
    }

    public class ContractsChangedEventArgs : EventArgs
    {
        public ContractsChangedEventArgs(IBaseContract baseContract) { BaseContract = baseContract; }

        public IBaseContract BaseContract { get; }
    }
}

namespace GF.Api.Subscriptions.Prices
{
    public interface IPrice
    {
        double LastPrice { get; }
        double LastVol { get; }
        DateTime LastDateTime { get; }
        double AskPrice { get; }
        double AskVol { get; }
        double BidPrice { get; }
        double BidVol { get; }
        double OpenPrice { get; }
        double HighPrice { get; }
        double LowPrice { get; }
        double Change { get; }
        double ChangePercent { get; }
        double TotalVol { get; }
        double OpenInterest { get; }
    }

    public interface IPriceSubscription : ISubscription { }

    public class PriceChangedEventArgs : EventArgs
    {
        public PriceChangedEventArgs(IContract contract, IPrice price) { Contract = contract; Price = price; }

        public IContract Contract { get; }
        public IPrice Price { get; }
    }
}

namespace GF.Api.Subscriptions
{
    public class SubscriptionID : ID<SubscriptionID>
    {
        public SubscriptionID(int value) : base(value) { }
    }

    public interface ISubscription
    {
        SubscriptionID ID { get; }
        IContract Contract { get; }
        /// <summary>The time range of a tick or bar subscription (null for prices and DOM).</summary>
        SubscriptionDuration Duration { get; }
        SubscriptionDescription Description { get; }
        void Unsubscribe();
    }

    /// <summary>From Start to End (history), the Amount items before Start, or from Start on (Continuity.Continuous).</summary>
    public class SubscriptionDuration
    {
        public DateTime? Start { get; internal set; }
        public DateTime? End { get; internal set; }
        public int? Amount { get; internal set; }
        public Continuity Continuity { get; internal set; }
    }

    public class SubscriptionDescription
    {
        public SubscriptionSubDescription SubDescription { get; internal set; }
        /// <summary>Bar length in Unit (ticks, minutes or days).</summary>
        public int Interval { get; internal set; }
        internal BarUnit Unit { get; set; }
    }

    public class SubscriptionSubDescription
    {
        public SubscriptionType Type { get; internal set; }
    }

    internal enum BarUnit { None, Ticks, Minutes, Days }
}

namespace GF.Api.Subscriptions.Ticks
{
    public interface ITickSubscription : ISubscription { }

    /// <summary>A trade with the best ask and bid at its time.</summary>
    public class Tick
    {
        public DateTime Timestamp { get; internal set; }
        public float Price { get; internal set; }
        public float AskPrice { get; internal set; }
        public float BidPrice { get; internal set; }
        public int Volume { get; internal set; }
    }

    public class TicksReceivedEventArgs : EventArgs
    {
        public TicksReceivedEventArgs(ITickSubscription subscription, IReadOnlyList<Tick> ticks) { Subscription = subscription; Ticks = ticks; }

        public ITickSubscription Subscription { get; }
        public IReadOnlyList<Tick> Ticks { get; }
    }
}

namespace GF.Api.Subscriptions.Bars
{
    public interface IBarSubscription : ISubscription { }

    public class Bar
    {
        internal DateTime OpenTimestamp { get; set; }
        public DateTime CloseTimestamp { get; internal set; }
        public double Open { get; internal set; }
        public double High { get; internal set; }
        public double Low { get; internal set; }
        public double Close { get; internal set; }
        public double Volume { get; internal set; }
        public double UpVolume { get; internal set; }
        public double DownVolume { get; internal set; }
        public int Ticks { get; internal set; }
        public int UpTicks { get; internal set; }
        public int DownTicks { get; internal set; }
    }

    public class BarsReceivedEventArgs : EventArgs
    {
        public BarsReceivedEventArgs(IBarSubscription subscription, IReadOnlyList<Bar> bars) { Subscription = subscription; Bars = bars; }

        public IBarSubscription Subscription { get; }
        public IReadOnlyList<Bar> Bars { get; }
    }

    public class DayBarsReceivedEventArgs : BarsReceivedEventArgs
    {
        public DayBarsReceivedEventArgs(IBarSubscription subscription, IReadOnlyList<Bar> bars) : base(subscription, bars) { }
    }
}

namespace GF.Api.Subscriptions.Doms
{
    public interface IDomSubscription : ISubscription { }

    public class DomChangedEventArgs : EventArgs
    {
        public DomChangedEventArgs(IContract contract) { Contract = contract; }

        public IContract Contract { get; }
    }
}

namespace GF.Api.Accounts
{
    public class AccountID : ID<AccountID>
    {
        public AccountID(int value) : base(value) { }
    }

    public interface IAccount
    {
        AccountID ID { get; }
        /// <summary>The account's name as the user knows it.</summary>
        string Spec { get; }
        ICurrency BaseCurrency { get; }
        IBalance TotalBalance { get; }
        IReadOnlyDictionary<IContract, IPosition> AvgPositions { get; }
    }

    public interface IBalance
    {
        ICurrency Currency { get; }
        double NetLiquidatingValue { get; }
        double OpenPnL { get; }
        double SettlePnL { get; }
    }

    public class BalanceChangedEventArgs : EventArgs
    {
        public BalanceChangedEventArgs(IAccount account, ICurrency currency) { Account = account; Currency = currency; }

        public IAccount Account { get; }
        public ICurrency Currency { get; }
    }
}

namespace GF.Api.Positions
{
    public interface IPosition
    {
        IContract Contract { get; }
        INetPosition Net { get; }
        double OTE { get; }
        double Gain { get; }
        double CurrencyOTE { get; }
        double CurrencyGain { get; }
        double InitialMargin { get; }
        double MaintenanceMargin { get; }
        double CurrencyInitialMargin { get; }
        double CurrencyMaintenanceMargin { get; }
        double MarketPrice { get; }
        double MarketValue { get; }
        double CurrencyMarketValue { get; }
        double SettlePnL { get; }
        double CurrencySettlePnL { get; }
    }

    public interface INetPosition
    {
        /// <summary>Signed: long above zero, short below.</summary>
        int Volume { get; }
        double Price { get; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(IAccount account, IPosition contractPosition) { Account = account; ContractPosition = contractPosition; }

        public IAccount Account { get; }
        public IPosition ContractPosition { get; }
    }
}

namespace GF.Api.Orders
{
    public class OrderID : ID<OrderID>
    {
        public OrderID(int value) : base(value) { }
    }

    public interface IOrder
    {
        OrderID ID { get; }
        IAccount Account { get; }
        IContract Contract { get; }
        OrderSide Side { get; }
        OrderType Type { get; }
        OrderFlags Flags { get; }
        int Quantity { get; }
        double? Price { get; }
        double? Price2 { get; }
        string Comments { get; }
        OrderState CurrentState { get; }
        bool IsFinalState { get; }
        IOrderStates States { get; }
        IFills Fills { get; }
    }

    public class OrderStateChangedEventArgs : EventArgs
    {
        public OrderStateChangedEventArgs(IOrder order, OrderState previousOrderState) { Order = order; PreviousOrderState = previousOrderState; }

        public IOrder Order { get; }
        public OrderState PreviousOrderState { get; }
    }

    public class OrderFilledEventArgs : EventArgs
    {
        public OrderFilledEventArgs(IFill fill) { Fill = fill; }

        public IFill Fill { get; }
    }

    public class CommandUpdatedEventArgs : EventArgs
    {
        public CommandUpdatedEventArgs(IOrder order, ICommand command) { Order = order; Command = command; }

        public IOrder Order { get; }
        public ICommand Command { get; }
    }
}

namespace GF.Api.Orders.States
{
    public interface IOrderState
    {
        OrderState OrderState { get; }
        DateTime Timestamp { get; }
        string Comments { get; }
    }

    public interface IOrderStates : IReadOnlyList<IOrderState>
    {
        IOrderState Current { get; }
    }
}

namespace GF.Api.Orders.Executions
{
    public interface IFill
    {
        IOrder Order { get; }
        double Price { get; }
        int Quantity { get; }
        double Commission { get; }
        DateTime Timestamp { get; }
        bool IsActive { get; }
        string Comments { get; }
    }

    public interface IFills : IReadOnlyList<IFill>
    {
        int TotalQuantity { get; }
        double AvgPrice { get; }
    }
}

namespace GF.Api.Orders.Versions
{
    /// <summary>One version of an order (each modification makes one).</summary>
    public interface IVersion
    {
        double? Price { get; }
        double? Price2 { get; }
    }
}

namespace GF.Api.Orders.Commands
{
    // BarkerOrder: the command that sends a new order.
    public enum CommandType { BarkerOrder, ModifyOrder, CancelOrder }

    public enum CommandState { Executing, Executed, Error }

    public interface ICommand
    {
        int ID { get; }
        CommandType Type { get; }
        CommandState State { get; }
        string ResultComments { get; }
    }
}

namespace GF.Api.Connection
{
    public class LoginCompleteEventArgs : EventArgs { }

    public class LoginFailedEventArgs : EventArgs
    {
        public LoginFailedEventArgs(Values.Users.FailReason failReason) { FailReason = failReason; }

        public Values.Users.FailReason FailReason { get; }
    }

    public class DisconnectedEventArgs : EventArgs
    {
        public DisconnectedEventArgs(Values.Users.DisconnectionReason reason, Exception exception, string message)
        {
            Reason = reason;
            Exception = exception;
            Message = message;
        }

        public Values.Users.DisconnectionReason Reason { get; }
        public Exception Exception { get; }
        public string Message { get; }
    }
}

namespace GF.Api.Utils
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; }
    }
}

namespace GF.Api.Logging
{
    [Flags]
    public enum LogCategory { None = 0, Hosting = 1, Infrastructure = 2, Application = 4 }

    public class NewLogMessageEventArgs : EventArgs
    {
        public NewLogMessageEventArgs(LogCategory category, string message) { Category = category; Message = message; }

        public LogCategory Category { get; }
        public string Message { get; }
    }
}

namespace GF.Api.Messaging.Notifications
{
    public class NotificationMessage
    {
        public NotificationMessage(string message) { Message = message; }

        public string Message { get; }
    }

    public class NotificationMessageEventArgs : EventArgs
    {
        public NotificationMessageEventArgs(NotificationMessage message) { NotificationMessage = message; }

        public NotificationMessage NotificationMessage { get; }
    }
}

namespace GF.Api.Users
{
    public class UserStatusChangedEventArgs : EventArgs { }
}
