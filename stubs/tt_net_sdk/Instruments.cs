// Stand-in for the TT .NET SDK's instrument model and lookups (Instrument, InstrumentLookup, ProductCatalog,
// InstrumentCatalog), answering from the instruments of the simulated market (SimMarket.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace tt_net_sdk
{
    public enum MarketId { CME, NYMEX, Eurex }

    public enum ProductType { Future, Stock }

    public enum ProductDataEvent { Found, NotFound, Error }

    public class Market
    {
        internal Market(MarketId id) { MarketId = id; }
        public MarketId MarketId { get; private set; }
        public string Name { get { return MarketId.ToString(); } }
    }

    public class Product
    {
        internal Product(MarketId market, ProductType type, string name)
        {
            Market = new Market(market);
            Type = type;
            Name = name;
        }

        public Market Market { get; private set; }
        public ProductType Type { get; private set; }
        public string Name { get; private set; }
    }

    public class InstrumentDetails
    {
        public ulong Id { get; internal set; }
        /// <summary>Exchange symbol, e.g. ESZ5.</summary>
        public string Alias { get; internal set; }
        public decimal TickSize { get; internal set; }
        public decimal PointValue { get; internal set; }
        public DateTime ExpirationDate { get; internal set; }
    }

    public class Instrument
    {
        internal Instrument(Product product, string name, InstrumentDetails details)
        {
            Product = product;
            Name = name;
            InstrumentDetails = details;
        }

        /// <summary>TT instrument name, e.g. "ES Dec25".</summary>
        public string Name { get; private set; }
        public Product Product { get; private set; }
        public InstrumentDetails InstrumentDetails { get; private set; }
        public override string ToString() { return Name; }
    }

    public class InstrumentLookupEventArgs : EventArgs
    {
        public ProductDataEvent Event { get; internal set; }
        public string Message { get; internal set; }
        public InstrumentLookup InstrumentLookup { get; internal set; }
    }

    /// <summary>Finds one instrument by its id or by market, product and alias.</summary>
    public class InstrumentLookup : IDisposable
    {
        readonly Dispatcher m_dispatcher;
        readonly Func<Instrument, bool> m_match;

        public InstrumentLookup(Dispatcher dispatcher, ulong instrumentId)
        {
            m_dispatcher = dispatcher;
            m_match = i => i.InstrumentDetails.Id == instrumentId;
        }

        public InstrumentLookup(Dispatcher dispatcher, MarketId market, ProductType type, string productName, string alias)
        {
            m_dispatcher = dispatcher;
            m_match = i => i.Product.Market.MarketId == market && i.Product.Type == type && i.Product.Name == productName
                && (i.InstrumentDetails.Alias == alias || i.Name == alias);
        }

        public event EventHandler<InstrumentLookupEventArgs> OnData;

        public Instrument Instrument { get; private set; }

        public void GetAsync()
        {
            m_dispatcher.BeginInvoke(() =>
            {
                SimMarket market = SimMarket.Of(m_dispatcher);
                Instrument = market == null ? null : market.Instruments.FirstOrDefault(m_match);
                var handler = OnData;
                if (handler != null)
                    handler(this, new InstrumentLookupEventArgs
                    {
                        Event = market == null ? ProductDataEvent.Error : Instrument != null ? ProductDataEvent.Found : ProductDataEvent.NotFound,
                        Message = market == null ? "TT API is not started" : Instrument != null ? "" : "Instrument not found",
                        InstrumentLookup = this
                    });
            });
        }

        public void Dispose() { OnData = null; }
    }

    public class ProductCatalogEventArgs : EventArgs
    {
        public ProductDataEvent Event { get; internal set; }
    }

    /// <summary>The products of one market.</summary>
    public class ProductCatalog : IDisposable
    {
        readonly Dispatcher m_dispatcher;
        readonly MarketId m_market;

        public ProductCatalog(MarketId market, Dispatcher dispatcher)
        {
            m_market = market;
            m_dispatcher = dispatcher;
        }

        public event EventHandler<ProductCatalogEventArgs> OnData;

        public IReadOnlyCollection<Product> Products { get; private set; }

        public void GetAsync()
        {
            m_dispatcher.BeginInvoke(() =>
            {
                SimMarket market = SimMarket.Of(m_dispatcher);
                var products = market == null ? new List<Product>() : market.Instruments.Where(i => i.Product.Market.MarketId == m_market)
                    .GroupBy(i => i.Product.Name).Select(g => g.First().Product).ToList();
                Products = products.AsReadOnly();
                var handler = OnData;
                if (handler != null)
                    handler(this, new ProductCatalogEventArgs { Event = market == null ? ProductDataEvent.Error : products.Count > 0 ? ProductDataEvent.Found : ProductDataEvent.NotFound });
            });
        }

        public void Dispose() { OnData = null; }
    }

    public class InstrumentCatalogEventArgs : EventArgs
    {
        public ProductDataEvent Event { get; internal set; }
    }

    /// <summary>The tradable instruments of one product.</summary>
    public class InstrumentCatalog : IDisposable
    {
        readonly Dispatcher m_dispatcher;
        readonly MarketId m_market;
        readonly ProductType m_type;
        readonly string m_product;

        public InstrumentCatalog(MarketId market, ProductType type, string productName, Dispatcher dispatcher)
        {
            m_market = market;
            m_type = type;
            m_product = productName;
            m_dispatcher = dispatcher;
        }

        public event EventHandler<InstrumentCatalogEventArgs> OnData;

        public IReadOnlyCollection<Instrument> Instruments { get; private set; }

        public void GetAsync()
        {
            m_dispatcher.BeginInvoke(() =>
            {
                SimMarket market = SimMarket.Of(m_dispatcher);
                var list = market == null ? new List<Instrument>() : market.Instruments
                    .Where(i => i.Product.Market.MarketId == m_market && i.Product.Type == m_type && i.Product.Name == m_product).ToList();
                Instruments = list.AsReadOnly();
                var handler = OnData;
                if (handler != null)
                    handler(this, new InstrumentCatalogEventArgs { Event = market == null ? ProductDataEvent.Error : list.Count > 0 ? ProductDataEvent.Found : ProductDataEvent.NotFound });
            });
        }

        public void Dispose() { OnData = null; }
    }
}
