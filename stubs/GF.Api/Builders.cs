// Stand-in for the GAIN Futures .NET API (GF.Api): the builders of the connection context, order drafts and symbol
// lookup requests, and the factories of subscription durations and descriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using GF.Api.Accounts;
using GF.Api.Contracts;
using GF.Api.Contracts.Lookup.Expression;
using GF.Api.Orders;
using GF.Api.Subscriptions;
using GF.Api.Values.Contracts;
using GF.Api.Values.Contracts.Lookup;
using GF.Api.Values.Orders;
using GF.Api.Values.Subscriptions;

namespace GF.Api.Connection
{
    public class ConnectionContext
    {
        public string Host { get; internal set; }
        public int Port { get; internal set; }
        public string UserName { get; internal set; }
        public string Password { get; internal set; }
        public string UUID { get; internal set; }
        public bool ForceLogin { get; internal set; }
    }

    public class ConnectionContextBuilder
    {
        readonly ConnectionContext m_Context = new ConnectionContext();

        public ConnectionContextBuilder WithHost(string host) { m_Context.Host = host; return this; }
        public ConnectionContextBuilder WithPort(int port) { m_Context.Port = port; return this; }
        public ConnectionContextBuilder WithUserName(string userName) { m_Context.UserName = userName; return this; }
        public ConnectionContextBuilder WithPassword(string password) { m_Context.Password = password; return this; }
        public ConnectionContextBuilder WithUUID(string uuid) { m_Context.UUID = uuid; return this; }
        public ConnectionContextBuilder WithForceLogin(bool forceLogin) { m_Context.ForceLogin = forceLogin; return this; }
        public ConnectionContext Build() { return m_Context; }
    }
}

namespace GF.Api.Orders.Drafts
{
    public class OrderDraft
    {
        public bool IsManual { get; internal set; }
        public AccountID AccountID { get; internal set; }
        public ContractID ContractID { get; internal set; }
        public OrderSide Side { get; internal set; }
        public OrderType Type { get; internal set; }
        public OrderFlags Flags { get; internal set; }
        public int Quantity { get; internal set; }
        public double? Price { get; internal set; }
        public double? Price2 { get; internal set; }
        public string Comments { get; internal set; }
    }

    // Order type and time in force come as the caller's own enums (the platform's, same numbers as OrderType/OrderFlags).
    public class OrderDraftBuilder
    {
        readonly OrderDraft m_Draft = new OrderDraft { Comments = "" };

        public OrderDraftBuilder AsManual() { m_Draft.IsManual = true; return this; }
        public OrderDraftBuilder AsAutomatic() { m_Draft.IsManual = false; return this; }
        public OrderDraftBuilder WithAccountID(AccountID id) { m_Draft.AccountID = id; return this; }
        public OrderDraftBuilder WithContractID(ContractID id) { m_Draft.ContractID = id; return this; }
        public OrderDraftBuilder WithSide(OrderSide side) { m_Draft.Side = side; return this; }
        public OrderDraftBuilder WithOrderType(Enum type) { m_Draft.Type = (OrderType)Convert.ToInt32(type); return this; }
        public OrderDraftBuilder WithFlags(Enum flags) { m_Draft.Flags = (OrderFlags)Convert.ToInt32(flags); return this; }
        public OrderDraftBuilder WithQuantity(int quantity) { m_Draft.Quantity = quantity; return this; }
        public OrderDraftBuilder WithPrice(double price) { m_Draft.Price = price; return this; }
        public OrderDraftBuilder WithPrice2(double price) { m_Draft.Price2 = price; return this; }
        public OrderDraftBuilder WithComments(string comments) { m_Draft.Comments = comments; return this; }
        public OrderDraft Build() { return m_Draft; }
    }

    public class ModifyOrderDraft
    {
        public IOrder Order { get; internal set; }
        public bool IsManual { get; internal set; }
        public OrderType Type { get; internal set; }
        public int Quantity { get; internal set; }
        public double? Price { get; internal set; }
        public double? Price2 { get; internal set; }
    }

    public class ModifyOrderDraftBuilder
    {
        readonly ModifyOrderDraft m_Draft = new ModifyOrderDraft();

        public ModifyOrderDraftBuilder FromOrder(IOrder order)
        {
            m_Draft.Order = order;
            m_Draft.Type = order.Type;
            m_Draft.Quantity = order.Quantity;
            m_Draft.Price = order.Price;
            m_Draft.Price2 = order.Price2;
            return this;
        }
        public ModifyOrderDraftBuilder AsManual() { m_Draft.IsManual = true; return this; }
        public ModifyOrderDraftBuilder AsAutomatic() { m_Draft.IsManual = false; return this; }
        public ModifyOrderDraftBuilder WithOrderType(Enum type) { m_Draft.Type = (OrderType)Convert.ToInt32(type); return this; }
        public ModifyOrderDraftBuilder WithQuantity(int quantity) { m_Draft.Quantity = quantity; return this; }
        public ModifyOrderDraftBuilder WithPrice(double price) { m_Draft.Price = price; return this; }
        public ModifyOrderDraftBuilder WithPrice2(double price) { m_Draft.Price2 = price; return this; }
        public ModifyOrderDraft Build() { return m_Draft; }
    }
}

namespace GF.Api.Contracts.Lookup.Expression
{
    /// <summary>A condition on the contracts a symbol lookup returns.</summary>
    public interface ISymbolLookupExpression
    {
        bool Matches(IContract contract);
    }
}

namespace GF.Api.Contracts.Criteria
{
    public class ContractKindsCriterion : ISymbolLookupExpression
    {
        readonly IReadOnlyCollection<ContractKind> m_Kinds;

        public ContractKindsCriterion(IReadOnlyCollection<ContractKind> kinds) { m_Kinds = kinds; }

        public bool Matches(IContract contract) { return m_Kinds.Contains(contract.BaseContract.ContractKind); }
    }
}

namespace GF.Api.Contracts.Lookup.Request
{
    public class SymbolLookupRequest
    {
        public int ResultCount { get; internal set; }
        public string Symbol { get; internal set; }
        public TextSearchMode Mode { get; internal set; }
        public ISymbolLookupExpression Expression { get; internal set; }
    }

    public class SymbolLookupRequestBuilder
    {
        readonly SymbolLookupRequest m_Request = new SymbolLookupRequest { ResultCount = 100, Symbol = "" };

        public SymbolLookupRequestBuilder WithResultCount(int count) { m_Request.ResultCount = count; return this; }
        public SymbolLookupRequestBuilder WithSymbol(string symbol, TextSearchMode mode) { m_Request.Symbol = symbol ?? ""; m_Request.Mode = mode; return this; }
        public SymbolLookupRequestBuilder WithExpression(ISymbolLookupExpression expression) { m_Request.Expression = expression; return this; }
        public SymbolLookupRequest Build() { return m_Request; }
    }
}

namespace GF.Api.Subscriptions
{
    /// <summary>Subscriptions.Ticks.Duration and Subscriptions.Bars.Duration.</summary>
    public class DurationFactory
    {
        internal DurationFactory() { }

        /// <summary>From start on, continuing with the real-time data.</summary>
        public SubscriptionDuration Create(DateTime start) { return new SubscriptionDuration { Start = start, Continuity = Continuity.Continuous }; }
        public SubscriptionDuration Create(DateTime start, DateTime end) { return Create(start, end, Continuity.None); }
        public SubscriptionDuration Create(DateTime start, DateTime end, Continuity continuity) { return new SubscriptionDuration { Start = start, End = end, Continuity = continuity }; }
        /// <summary>The amount bars that end before start.</summary>
        public SubscriptionDuration Create(int amount, DateTime start, Continuity continuity) { return new SubscriptionDuration { Amount = amount, Start = start, Continuity = continuity }; }
    }

    /// <summary>Subscriptions.Bars.Description.</summary>
    public class BarDescriptionFactory
    {
        internal BarDescriptionFactory() { }

        public SubscriptionDescription CreateTicks(int ticks) { return Create(BarUnit.Ticks, ticks); }
        public SubscriptionDescription CreateMinutes(int minutes) { return Create(BarUnit.Minutes, minutes); }
        public SubscriptionDescription CreateDays(int days) { return Create(BarUnit.Days, days); }

        static SubscriptionDescription Create(BarUnit unit, int interval)
        {
            return new SubscriptionDescription { Unit = unit, Interval = interval, SubDescription = new SubscriptionSubDescription { Type = SubscriptionType.Bars } };
        }
    }
}
