// A market's order book as the stream's level changes build it (amount 0 removes a level), with its best ask and bid
// and whether the last batch of changes moved them.
using System;
using System.Collections.Generic;
using System.Linq;
using Bittrex.Net.Objects;

namespace BittrexServer.Model
{
    public class OrderBook
    {
        public Dictionary<double, OrderBookItem> Sells = new Dictionary<double, OrderBookItem>();
        public Dictionary<double, OrderBookItem> Buys = new Dictionary<double, OrderBookItem>();

        /// <summary>Best (lowest) sell level; null when there is none.</summary>
        public OrderBookItem Ask { get; private set; }

        /// <summary>Best (highest) buy level; null when there is none.</summary>
        public OrderBookItem Bid { get; private set; }

        public bool IsActualUpdate { get { return IsActualUpdateAsk || IsActualUpdateBid; } }
        public bool IsActualUpdateAsk { get; private set; }
        public bool IsActualUpdateBid { get; private set; }
        public DateTime LastActualTickAsk { get; private set; }
        public DateTime LastActualTickBid { get; private set; }
        public DateTime LastActualTick { get { return LastActualTickAsk > LastActualTickBid ? LastActualTickAsk : LastActualTickBid; } }

        /// <summary>Applies one level change; isNewUpdate starts a new batch.</summary>
        public void Update(OrderBookItem item, bool isNewUpdate)
        {
            if (isNewUpdate)
            {
                IsActualUpdateAsk = false;
                IsActualUpdateBid = false;
            }
            var side = item.Type == OrderType.Sell ? Sells : Buys;
            if (item.Amount > 0)
                side[item.Price] = item;
            else
                side.Remove(item.Price);
        }

        /// <summary>After a batch: takes the best levels and notes which of them changed.</summary>
        public void Correct()
        {
            var ask = Sells.Count > 0 ? Sells[Sells.Keys.Min()] : null;
            var bid = Buys.Count > 0 ? Buys[Buys.Keys.Max()] : null;
            if (!Same(ask, Ask))
            {
                IsActualUpdateAsk = true;
                LastActualTickAsk = DateTime.UtcNow;
            }
            if (!Same(bid, Bid))
            {
                IsActualUpdateBid = true;
                LastActualTickBid = DateTime.UtcNow;
            }
            Ask = ask;
            Bid = bid;
        }

        static bool Same(OrderBookItem a, OrderBookItem b)
        {
            if (a == null || b == null) return a == b;
            return a.Price == b.Price && a.Amount == b.Amount;
        }
    }
}
