using System.Collections.Generic;
using System.Linq;

namespace PaperTrading.Engine
{
    /// <summary>Real-time prices of the symbols the platform subscribed to, under the broker symbol names it used.</summary>
    internal class SymbolsProvider : ISymbolsProviderProxy
    {
        private readonly Broker m_broker;
        private readonly Dictionary<string, HashSet<string>> m_subscribed = new Dictionary<string, HashSet<string>>();

        public SymbolsProvider(Broker broker)
        {
            m_broker = broker;
        }

        public event RTTick OnTrade, OnAsk, OnBid;

        public void Subscribe(string symbol)
        {
            string feed_symbol = Broker.FeedSymbol(symbol);
            lock (m_subscribed)
            {
                HashSet<string> names;
                if (!m_subscribed.TryGetValue(feed_symbol, out names))
                    m_subscribed[feed_symbol] = names = new HashSet<string>();
                names.Add(symbol);
            }
            m_broker.SubscribeFeed(feed_symbol);
        }

        public void Unsubscribe(string symbol)
        {
            lock (m_subscribed)
            {
                HashSet<string> names;
                if (m_subscribed.TryGetValue(Broker.FeedSymbol(symbol), out names))
                    names.Remove(symbol);
            }
        }

        public void UnsubscribeAll()
        {
            lock (m_subscribed)
                m_subscribed.Clear();
        }

        public void Raise(Quote quote)
        {
            string[] names;
            lock (m_subscribed)
            {
                HashSet<string> set;
                if (!m_subscribed.TryGetValue(quote.Symbol, out set))
                    return;
                names = set.ToArray();
            }
            foreach (string name in names)
            {
                var bid = OnBid; if (bid != null) bid(name, quote.Bid);
                var ask = OnAsk; if (ask != null) ask(name, quote.Ask);
                var trade = OnTrade; if (trade != null) trade(name, quote.Last);
            }
        }
    }
}
