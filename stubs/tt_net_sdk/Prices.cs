// Stand-in for the TT .NET SDK's prices: Price, Quantity, PriceSubscription and its FieldsUpdated event with the inside
// market, the last trade, the session's open/high/low/volume and the depth levels of the simulated market's book.
using System;
using System.Collections.Generic;

namespace tt_net_sdk
{
    public struct Price
    {
        readonly double m_value;
        readonly bool m_valid;

        Price(double value) { m_value = value; m_valid = true; }

        public static readonly Price Invalid = new Price();

        public bool IsValid { get { return m_valid; } }

        public double ToDouble() { return m_value; }

        /// <summary>The price rounded to the instrument's tick.</summary>
        public static Price FromDouble(Instrument instrument, double value)
        {
            double tick = (double)instrument.InstrumentDetails.TickSize;
            return new Price(Math.Round(Math.Round(value / tick) * tick, 10));
        }

        public override string ToString() { return m_valid ? m_value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "invalid"; }
    }

    public struct Quantity
    {
        readonly decimal m_value;

        Quantity(decimal value) { m_value = value; }

        public decimal Value { get { return m_value; } }

        public decimal ToDecimal() { return m_value; }

        public static Quantity FromDecimal(Instrument instrument, decimal value) { return new Quantity(value); }
    }

    public enum PriceSubscriptionType { InsideMarket, MarketDepth }

    public class PriceSubscriptionSettings
    {
        public PriceSubscriptionSettings(PriceSubscriptionType type) { SubscriptionType = type; }
        public PriceSubscriptionType SubscriptionType { get; private set; }
    }

    public enum FieldId { BestBidPrice, BestAskPrice, BestBidQuantity, BestAskQuantity, LastTradedPrice, LastTradedQuantity, OpenPrice, HighPrice, LowPrice, TotalTradedQuantity, Depth }

    public class PriceField
    {
        internal PriceField(Price value) { Value = value; }
        public Price Value { get; private set; }
        public bool HasValidValue { get { return Value.IsValid; } }
    }

    public class QuantityField
    {
        internal QuantityField(decimal value) { Value = Quantity.FromDecimal(null, value); }
        public Quantity Value { get; private set; }
        public bool HasValidValue { get { return Value.Value > 0; } }
    }

    /// <summary>A snapshot of an instrument's prices as one update delivered them.</summary>
    public class PriceSubscriptionFields
    {
        internal SimMarket.Book Book;
        internal List<FieldId> Changed;

        public Instrument Instrument { get { return Book.Instrument; } }

        public IList<FieldId> GetChangedFieldIds() { return Changed.AsReadOnly(); }

        public PriceField GetBestBidPriceField() { return GetBestBidPriceField(0); }
        public PriceField GetBestAskPriceField() { return GetBestAskPriceField(0); }
        public QuantityField GetBestBidQuantityField() { return GetBestBidQuantityField(0); }
        public QuantityField GetBestAskQuantityField() { return GetBestAskQuantityField(0); }

        public PriceField GetBestBidPriceField(int level) { return new PriceField(level < Book.Bids.Count ? Book.Bids[level].Price : Price.Invalid); }
        public PriceField GetBestAskPriceField(int level) { return new PriceField(level < Book.Asks.Count ? Book.Asks[level].Price : Price.Invalid); }
        public QuantityField GetBestBidQuantityField(int level) { return new QuantityField(level < Book.Bids.Count ? Book.Bids[level].Quantity : 0); }
        public QuantityField GetBestAskQuantityField(int level) { return new QuantityField(level < Book.Asks.Count ? Book.Asks[level].Quantity : 0); }
        public int GetMaxDepthLevel() { return Math.Min(Book.Bids.Count, Book.Asks.Count); }

        public PriceField GetLastTradedPriceField() { return new PriceField(Book.Last); }
        public QuantityField GetLastTradedQuantityField() { return new QuantityField(Book.LastQuantity); }
        public PriceField GetOpenPriceField() { return new PriceField(Book.Open); }
        public PriceField GetHighPriceField() { return new PriceField(Book.High); }
        public PriceField GetLowPriceField() { return new PriceField(Book.Low); }
        public QuantityField GetTotalTradedQuantityField() { return new QuantityField(Book.Volume); }
    }

    public enum UpdateType { Snapshot, Update }

    public class SubscriptionError
    {
        internal SubscriptionError(string message) { Message = message; }
        public string Message { get; private set; }
    }

    public class FieldsUpdatedEventArgs : EventArgs
    {
        public SubscriptionError Error { get; internal set; }
        public UpdateType UpdateType { get; internal set; }
        public PriceSubscriptionFields Fields { get; internal set; }
    }

    /// <summary>Prices of one instrument, delivered on the dispatcher: a snapshot after Start, then every change.</summary>
    public class PriceSubscription : IDisposable
    {
        internal readonly Instrument Instrument;
        internal readonly Dispatcher Dispatcher;

        public PriceSubscription(Instrument instrument, Dispatcher dispatcher)
        {
            Instrument = instrument;
            Dispatcher = dispatcher;
            Settings = new PriceSubscriptionSettings(PriceSubscriptionType.InsideMarket);
        }

        public PriceSubscriptionSettings Settings { get; set; }

        public event EventHandler<FieldsUpdatedEventArgs> FieldsUpdated;

        public void Start()
        {
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market == null)
            {
                Raise(new FieldsUpdatedEventArgs { Error = new SubscriptionError("TT API is not started") });
                return;
            }
            market.Add(this);
        }

        internal void Raise(FieldsUpdatedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                var handler = FieldsUpdated;
                if (handler != null)
                    handler(this, e);
            });
        }

        public void Dispose()
        {
            FieldsUpdated = null;
            SimMarket market = SimMarket.Of(Dispatcher);
            if (market != null)
                market.Remove(this);
        }
    }
}
