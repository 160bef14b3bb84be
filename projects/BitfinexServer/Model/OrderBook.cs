// The order book of a symbol as the ws/2 "book" channel builds it: levels by price per side, the best ask/bid, and
// what the last portion of updates (one stream message) changed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BitfinexServer.Model
{
    public class OrderBook
    {
        public readonly Dictionary<double, OrderBookItem> Sells = new Dictionary<double, OrderBookItem>();
        public readonly Dictionary<double, OrderBookItem> Buys = new Dictionary<double, OrderBookItem>();

        public OrderBookItem Ask { get; private set; }
        public OrderBookItem Bid { get; private set; }

        /// <summary>The last portion changed the book / the best ask / the best bid.</summary>
        public bool IsActualUpdate { get; private set; }
        public bool IsActualUpdateAsk { get; private set; }
        public bool IsActualUpdateBid { get; private set; }

        public DateTime LastActualTick { get; private set; }
        public DateTime LastActualTickAsk { get; private set; }
        public DateTime LastActualTickBid { get; private set; }

        /// <summary>Applies a level; isFirst starts a new portion (one stream message: a snapshot or an update).</summary>
        public void Update(OrderBookItem item, bool isFirst)
        {
            if (isFirst)
                IsActualUpdate = IsActualUpdateAsk = IsActualUpdateBid = false;
            if (item == null)
                return;

            var side = item.Type == OperationType.Sell ? Sells : Buys;
            if (item.Amount > 0)
                side[item.Price] = item;
            else if (!side.Remove(item.Price))
                return;
            IsActualUpdate = true;
            LastActualTick = item.TimeTick;
        }

        /// <summary>Finds the best levels after a portion and notes which of them changed.</summary>
        public void Correct()
        {
            var ask = Sells.Count > 0 ? Sells[Sells.Keys.Min()] : null;
            var bid = Buys.Count > 0 ? Buys[Buys.Keys.Max()] : null;
            if (!Same(ask, Ask))
            {
                IsActualUpdateAsk = true;
                LastActualTickAsk = LastActualTick;
            }
            if (!Same(bid, Bid))
            {
                IsActualUpdateBid = true;
                LastActualTickBid = LastActualTick;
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
