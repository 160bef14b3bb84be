// Stand-in for the Bitfinex exchange: a small simulated market (three pairs, prices that move by trades, an order book
// of price levels per pair, trade history of the last days) that the API stand-in answers from.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BitfinexApiServer
{
    public sealed class TradeRecord
    {
        public long Id;
        public long Mts;        // unix milliseconds
        public double Amount;   // > 0 buy (at the ask), < 0 sell (at the bid)
        public double Price;
    }

    public sealed class Level
    {
        public int Count;
        public double Amount;
    }

    public sealed class Pair
    {
        public readonly string Name;
        public double Price;
        public readonly SortedDictionary<double, Level> Asks = new SortedDictionary<double, Level>();
        public readonly SortedDictionary<double, Level> Bids = new SortedDictionary<double, Level>();
        public readonly List<TradeRecord> Trades = new List<TradeRecord>();   // oldest first
        public readonly Random Random;

        public Pair(string name, double price, int seed)
        {
            Name = name;
            Price = price;
            Random = new Random(seed);
        }

        public double Step { get { return Math.Round(Price * 0.0005, 8); } }
    }

    /// <summary>A change of the market: a trade and/or book levels ([price, count, amount]; count 0 = level gone).</summary>
    public sealed class MarketEvent
    {
        public TradeRecord Trade;
        public readonly List<object[]> Levels = new List<object[]>();
    }

    public sealed class Market
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        const int Depth = 10;
        long m_tradeId = 1000;

        public readonly List<Pair> Pairs = new List<Pair>
        {
            new Pair("BTCUSD", 30000, 1),
            new Pair("ETHUSD", 2000, 2),
            new Pair("ETHBTC", 0.065, 3),
        };

        public static long Mts(DateTime utc) { return (long)(utc - Epoch).TotalMilliseconds; }

        /// <summary>A trade every two minutes over the last days, then a book around the last price.</summary>
        public Market(int historyDays = 10)
        {
            DateTime now = DateTime.UtcNow;
            foreach (var pair in Pairs)
            {
                for (DateTime t = now.AddDays(-historyDays); t < now; t = t.AddMinutes(2))
                    AddTrade(pair, Mts(t), Amount(pair) * (pair.Random.Next(2) == 0 ? -1 : 1), Math.Round(pair.Price * (1 + (pair.Random.NextDouble() - 0.5) * 0.004), 8));
                for (int k = 1; k <= Depth; k++)
                {
                    pair.Asks[Math.Round(pair.Price + k * pair.Step, 8)] = NewLevel(pair);
                    pair.Bids[Math.Round(pair.Price - k * pair.Step, 8)] = NewLevel(pair);
                }
            }
        }

        static double Amount(Pair pair) { return Math.Round(0.01 + pair.Random.NextDouble() * 2, 4); }

        static Level NewLevel(Pair pair) { return new Level { Count = 1 + pair.Random.Next(5), Amount = Amount(pair) }; }

        TradeRecord AddTrade(Pair pair, long mts, double amount, double price)
        {
            var trade = new TradeRecord { Id = ++m_tradeId, Mts = mts, Amount = amount, Price = price };
            pair.Trades.Add(trade);
            pair.Price = price;
            return trade;
        }

        public Pair Find(string name) { return Pairs.FirstOrDefault(p => p.Name == name); }

        /// <summary>One market event on a pair: a trade that takes from the best level, or a change of a level.</summary>
        public MarketEvent Next(Pair pair)
        {
            var ev = new MarketEvent();
            if (pair.Random.NextDouble() < 0.5)
            {
                bool buy = pair.Random.Next(2) == 1;
                var book = buy ? pair.Asks : pair.Bids;
                double price = buy ? book.Keys.First() : book.Keys.Last();
                var level = book[price];
                double amount = Math.Min(level.Amount, Amount(pair) / 4);
                ev.Trade = AddTrade(pair, Mts(DateTime.UtcNow), buy ? amount : -amount, price);
                level.Amount = Math.Round(level.Amount - amount, 4);
                if (level.Amount > 0) ev.Levels.Add(Row(price, level, !buy));
                else { book.Remove(price); ev.Levels.Add(new object[] { price, 0, buy ? -1 : 1 }); }
                Refill(pair, pair.Asks, false, ev);
                Refill(pair, pair.Bids, true, ev);
            }
            else
            {
                bool bid = pair.Random.Next(2) == 1;
                var book = bid ? pair.Bids : pair.Asks;
                double price = book.Keys.ElementAt(pair.Random.Next(book.Count));
                book[price] = NewLevel(pair);
                ev.Levels.Add(Row(price, book[price], bid));
            }
            return ev;
        }

        /// <summary>The level as ws/2 sends it: [PRICE, COUNT, AMOUNT], the amount negative for asks.</summary>
        public static object[] Row(double price, Level level, bool bid)
        {
            return new object[] { price, level.Count, bid ? level.Amount : -level.Amount };
        }

        void Refill(Pair pair, SortedDictionary<double, Level> book, bool bids, MarketEvent ev)
        {
            // drop levels on the wrong side of the last price, add levels outward until Depth deep
            foreach (double p in book.Keys.Where(p => bids ? p >= pair.Price + pair.Step / 2 : p <= pair.Price - pair.Step / 2).ToList())
            {
                book.Remove(p);
                ev.Levels.Add(new object[] { p, 0, bids ? 1 : -1 });
            }
            while (book.Count < Depth)
            {
                double edge = book.Count == 0 ? pair.Price : (bids ? book.Keys.First() : book.Keys.Last());
                double p = Math.Round(bids ? edge - pair.Step : edge + pair.Step, 8);
                book[p] = NewLevel(pair);
                ev.Levels.Add(Row(p, book[p], bids));
            }
        }

        /// <summary>The book snapshot of ws/2: bids best first, then asks best first.</summary>
        public List<object[]> Book(Pair pair)
        {
            return pair.Bids.Reverse().Select(l => Row(l.Key, l.Value, true))
                .Concat(pair.Asks.Select(l => Row(l.Key, l.Value, false))).ToList();
        }

        /// <summary>v2 trades in [start, end] (unix ms), newest first, at most limit: [ID, MTS, AMOUNT, PRICE].</summary>
        public List<object[]> TradeHistory(Pair pair, long start, long end, int limit)
        {
            return pair.Trades.Where(t => t.Mts >= start && t.Mts <= end).Reverse().Take(limit)
                .Select(t => new object[] { t.Id, t.Mts, t.Amount, t.Price }).ToList();
        }

        /// <summary>v2 candles of period ms in [start, end] (unix ms) from the trades, newest first, at most limit:
        /// [MTS, OPEN, CLOSE, HIGH, LOW, VOLUME].</summary>
        public List<object[]> Candles(Pair pair, long period, long start, long end, int limit)
        {
            return pair.Trades.GroupBy(t => t.Mts / period * period)
                .Where(g => g.Key >= start && g.Key <= end)
                .Select(g => new object[] { g.Key, g.First().Price, g.Last().Price, g.Max(t => t.Price), g.Min(t => t.Price), Math.Round(g.Sum(t => Math.Abs(t.Amount)), 8) })
                .Reverse().Take(limit).ToList();
        }
    }
}
