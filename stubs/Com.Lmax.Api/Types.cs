// Stand-in for the LMAX .NET API (Com.Lmax.Api): request, event and instrument types, with the members the LMAX parts use.
using System;
using System.Collections.Generic;

namespace Com.Lmax.Api.Account
{
    [Serializable]
    public class AccountDetails
    {
        public AccountDetails(long accountId, string username, string currency) { AccountId = accountId; Username = username; Currency = currency; }
        public long AccountId { get; private set; }
        public string Username { get; private set; }
        public string Currency { get; private set; }
    }

    [Serializable]
    public class AccountStateEvent
    {
        public AccountStateEvent(long accountId, decimal balance, decimal availableFunds, decimal unrealisedProfitAndLoss, decimal margin)
        {
            AccountId = accountId; Balance = balance; AvailableFunds = availableFunds; UnrealisedProfitAndLoss = unrealisedProfitAndLoss; Margin = margin;
        }
        public long AccountId { get; private set; }
        public decimal Balance { get; private set; }
        public decimal AvailableFunds { get; private set; }
        public decimal UnrealisedProfitAndLoss { get; private set; }
        public decimal Margin { get; private set; }
        public override string ToString() { return string.Format("AccountStateEvent({0} balance {1} available {2} upl {3})", AccountId, Balance, AvailableFunds, UnrealisedProfitAndLoss); }
    }

    public class AccountStateRequest { }
    public class AccountSubscriptionRequest : ISubscriptionRequest { }
}

namespace Com.Lmax.Api.MarketData
{
    public enum Option { Bid, Ask }
    public enum Resolution { MINUTE_1, DAY_1 }
    public enum Format { CSV }

    public interface IHistoricMarketDataRequest
    {
        string InstructionId { get; }
        long InstrumentId { get; }
        DateTime From { get; }
        DateTime To { get; }
    }

    /// <summary>Bid/ask prices and quantities (one CSV line per change).</summary>
    public class TopOfBookHistoricMarketDataRequest : IHistoricMarketDataRequest
    {
        public TopOfBookHistoricMarketDataRequest(string instructionId, long instrumentId, DateTime from, DateTime to, Format format)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; From = from; To = to; Format = format;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public DateTime From { get; private set; }
        public DateTime To { get; private set; }
        public Format Format { get; private set; }
    }

    /// <summary>Bars of one resolution built from the bid or ask price.</summary>
    public class AggregateHistoricMarketDataRequest : IHistoricMarketDataRequest
    {
        public AggregateHistoricMarketDataRequest(string instructionId, long instrumentId, DateTime from, DateTime to, Resolution resolution, Format format, params Option[] options)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; From = from; To = to; Resolution = resolution; Format = format; Options = options;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public DateTime From { get; private set; }
        public DateTime To { get; private set; }
        public Resolution Resolution { get; private set; }
        public Format Format { get; private set; }
        public Option[] Options { get; private set; }
    }

    public class HistoricMarketDataSubscriptionRequest : ISubscriptionRequest { }
}

namespace Com.Lmax.Api.OrderBook
{
    [Serializable]
    public class PricePoint
    {
        public PricePoint(decimal price, decimal quantity) { Price = price; Quantity = quantity; }
        public decimal Price { get; private set; }
        public decimal Quantity { get; private set; }
    }

    [Serializable]
    public class OrderBookEvent
    {
        public long InstrumentId { get; set; }
        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Timestamp { get; set; }
        public List<PricePoint> BidPrices { get; set; }
        public List<PricePoint> AskPrices { get; set; }
        public bool HasLastTradedPrice { get; set; }
        public decimal LastTradedPrice { get; set; }
        public bool HasDailyHighestTradedPrice { get; set; }
        public decimal DailyHighestTradedPrice { get; set; }
        public bool HasDailyLowestTradedPrice { get; set; }
        public decimal DailyLowestTradedPrice { get; set; }
        public bool HasMarketClosePrice { get; set; }
        public decimal MarketClosePrice { get; set; }
    }

    public enum OrderBookStatus { New, Opened, Suspended, Closed, Settled, Withdrawn }

    [Serializable]
    public class OrderBookStatusEvent
    {
        public OrderBookStatusEvent(long instrumentId, OrderBookStatus status) { InstrumentId = instrumentId; Status = status; }
        public long InstrumentId { get; private set; }
        public OrderBookStatus Status { get; private set; }
    }

    public class OrderBookSubscriptionRequest : ISubscriptionRequest
    {
        public OrderBookSubscriptionRequest(long instrumentId) { InstrumentId = instrumentId; }
        public long InstrumentId { get; private set; }
    }

    [Serializable]
    public class UnderlyingInfo
    {
        public UnderlyingInfo(string symbol, string assetClass) { Symbol = symbol; AssetClass = assetClass; }
        public string Symbol { get; private set; }
        public string AssetClass { get; private set; }
    }

    [Serializable]
    public class CalendarInfo
    {
        public CalendarInfo(TimeSpan open, TimeSpan close, List<DayOfWeek> tradingDays) { Open = open; Close = close; TradingDays = tradingDays; }
        public TimeSpan Open { get; private set; }
        public TimeSpan Close { get; private set; }
        public List<DayOfWeek> TradingDays { get; private set; }
    }

    [Serializable]
    public class ContractDetails
    {
        public ContractDetails(string currency, decimal unitPrice, decimal contractSize) { Currency = currency; UnitPrice = unitPrice; ContractSize = contractSize; }
        public string Currency { get; private set; }
        public decimal UnitPrice { get; private set; }
        public decimal ContractSize { get; private set; }
    }

    [Serializable]
    public class OrderBookDetails
    {
        public OrderBookDetails(decimal priceIncrement, decimal quantityIncrement) { PriceIncrement = priceIncrement; QuantityIncrement = quantityIncrement; }
        public decimal PriceIncrement { get; private set; }
        public decimal QuantityIncrement { get; private set; }
    }

    [Serializable]
    public class Instrument
    {
        public Instrument(long id, string name, UnderlyingInfo underlying, CalendarInfo calendar, ContractDetails contract, OrderBookDetails orderBook)
        {
            Id = id; Name = name; Underlying = underlying; Calendar = calendar; Contract = contract; OrderBook = orderBook;
        }
        public long Id { get; private set; }
        public string Name { get; private set; }
        public UnderlyingInfo Underlying { get; private set; }
        public CalendarInfo Calendar { get; private set; }
        public ContractDetails Contract { get; private set; }
        public OrderBookDetails OrderBook { get; private set; }
    }
}

namespace Com.Lmax.Api.Order
{
    public enum OrderType
    {
        MARKET, LIMIT, STOP, CLOSE, MARKET_CHECK_VWAP, LIMIT_CHECK_VWAP, STOP_CHECK_VWAP, CLOSE_CHECK_VWAP,
        IMMEDIATE_AND_CANCEL, IMMEDIATE_AND_CANCEL_CHECK_VWAP, ICEBERG, STOP_LOSS_MARKET_ORDER, STOP_PROFIT_LIMIT_ORDER, UNKNOWN
    }

    [Serializable]
    public class Order
    {
        public string InstructionId { get; set; }
        public string OriginalInstructionId { get; set; }
        public string OrderId { get; set; }
        public long AccountId { get; set; }
        public long InstrumentId { get; set; }
        public decimal? LimitPrice { get; set; }
        public decimal? StopReferencePrice { get; set; }
        public decimal? StopLossOffset { get; set; }
        public decimal? StopProfitOffset { get; set; }
        /// <summary>Signed: negative sells.</summary>
        public decimal Quantity { get; set; }
        public decimal FilledQuantity { get; set; }
        public decimal CancelledQuantity { get; set; }
        public decimal Commission { get; set; }
        public OrderType OrderType { get; set; }
        public TimeInForce TimeInForce { get; set; }

        public Order Clone() { return (Order)MemberwiseClone(); }

        public override string ToString()
        {
            return string.Format("Order({0} {1} {2} qty {3} filled {4} cancelled {5})", InstructionId, OrderId, OrderType, Quantity, FilledQuantity, CancelledQuantity);
        }
    }

    [Serializable]
    public class Execution
    {
        public long ExecutionId { get; set; }
        public decimal Price { get; set; }
        /// <summary>Signed like the order's quantity.</summary>
        public decimal Quantity { get; set; }
        public decimal CancelledQuantity { get; set; }
        public Order Order { get; set; }
    }

    public abstract class OrderSpecification
    {
        protected OrderSpecification(string instructionId, long instrumentId, decimal quantity, TimeInForce timeInForce)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; Quantity = quantity; TimeInForce = timeInForce;
        }
        public string InstructionId { get; set; }
        public long InstrumentId { get; set; }
        public decimal Quantity { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public decimal? StopLossPriceOffset { get; set; }
        public decimal? StopProfitPriceOffset { get; set; }
    }

    public class MarketOrderSpecification : OrderSpecification
    {
        public MarketOrderSpecification(string instructionId, long instrumentId, decimal quantity, TimeInForce timeInForce)
            : base(instructionId, instrumentId, quantity, timeInForce) { }
    }

    public class LimitOrderSpecification : OrderSpecification
    {
        public LimitOrderSpecification(string instructionId, long instrumentId, decimal price, decimal quantity, TimeInForce timeInForce)
            : base(instructionId, instrumentId, quantity, timeInForce) { Price = price; }
        public decimal Price { get; set; }
    }

    public class StopOrderSpecification : OrderSpecification
    {
        public StopOrderSpecification(string instructionId, long instrumentId, decimal stopPrice, decimal quantity, TimeInForce timeInForce)
            : base(instructionId, instrumentId, quantity, timeInForce) { StopPrice = stopPrice; }
        public decimal StopPrice { get; set; }
    }

    public class ClosingOrderSpecification : OrderSpecification
    {
        public ClosingOrderSpecification(string instructionId, long instrumentId, string originalInstructionId, decimal quantity)
            : base(instructionId, instrumentId, quantity, TimeInForce.IMMEDIATE_FILL_OR_KILL) { OriginalInstructionId = originalInstructionId; }
        public string OriginalInstructionId { get; set; }
    }

    public class CancelOrderRequest
    {
        public CancelOrderRequest(string instructionId, long instrumentId, string originalInstructionId)
        {
            InstructionId = instructionId; InstrumentId = instrumentId; OriginalInstructionId = originalInstructionId;
        }
        public string InstructionId { get; private set; }
        public long InstrumentId { get; private set; }
        public string OriginalInstructionId { get; private set; }
    }

    public class AmendStopLossProfitRequest
    {
        public AmendStopLossProfitRequest(long instrumentId, string instructionId, string originalInstructionId, decimal? stopLossOffset, decimal? stopProfitOffset)
        {
            InstrumentId = instrumentId; InstructionId = instructionId; OriginalInstructionId = originalInstructionId;
            StopLossOffset = stopLossOffset; StopProfitOffset = stopProfitOffset;
        }
        public long InstrumentId { get; private set; }
        public string InstructionId { get; private set; }
        public string OriginalInstructionId { get; private set; }
        public decimal? StopLossOffset { get; private set; }
        public decimal? StopProfitOffset { get; private set; }
    }

    public class OrderSubscriptionRequest : ISubscriptionRequest { }
    public class ExecutionSubscriptionRequest : ISubscriptionRequest { }
}

namespace Com.Lmax.Api.Position
{
    [Serializable]
    public class PositionEvent
    {
        public long AccountId { get; set; }
        public long InstrumentId { get; set; }
        /// <summary>Signed open quantity.</summary>
        public decimal OpenQuantity { get; set; }
        /// <summary>Signed cost of the open quantity (price x quantity x unit price).</summary>
        public decimal OpenCost { get; set; }
        public decimal CumulativeCost { get; set; }
        public override string ToString() { return string.Format("PositionEvent({0} qty {1} cost {2})", InstrumentId, OpenQuantity, OpenCost); }
    }
}

namespace Com.Lmax.Api.Reject
{
    [Serializable]
    public class InstructionRejectedEvent
    {
        public InstructionRejectedEvent(string instructionId, long accountId, long instrumentId, string reason)
        {
            InstructionId = instructionId; AccountId = accountId; InstrumentId = instrumentId; Reason = reason;
        }
        public string InstructionId { get; private set; }
        public long AccountId { get; private set; }
        public long InstrumentId { get; private set; }
        public string Reason { get; private set; }
        public override string ToString() { return string.Format("InstructionRejected({0} instrument {1}: {2})", InstructionId, InstrumentId, Reason); }
    }
}
