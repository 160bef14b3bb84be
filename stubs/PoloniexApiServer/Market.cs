// Stand-in for the Poloniex exchange: a small simulated market (three pairs, prices that move by trades, an order
// book per pair, trade history of the last days) that the API stand-in answers from.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PoloniexApiServer
{
    public sealed class TradeRecord
    {
        public long Id;
        public DateTime Time;   // UTC
        public int Side;        // 1 buy (at the ask), 0 sell (at the bid)
        public double Rate;
        public double Amount;
    }

    public sealed class Pair
    {
        public readonly string Name;
        public readonly int Id;
        public double Price;
        public readonly SortedDictionary<double, double> Asks = new SortedDictionary<double, double>();
        public readonly SortedDictionary<double, double> Bids = new SortedDictionary<double, double>();
        public readonly List<TradeRecord> Trades = new List<TradeRecord>();   // oldest first
        public readonly Random Random;
        public long Seq;

        public Pair(string name, int id, double price)
        {
            Name = name;
            Id = id;
            Price = price;
            Random = new Random(id);
        }

        public double Step { get { return Math.Round(Price * 0.0005, 8); } }
    }

    public sealed class Market
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        const int Levels = 10;
        long m_tradeId = 1000;

        public readonly List<Pair> Pairs = new List<Pair>
        {
            new Pair("BTC_ETH", 148, 0.05),
            new Pair("BTC_XMR", 114, 0.006),
            new Pair("USDT_BTC", 121, 30000),
        };

        /// <summary>Trades every two minutes over the last days, then a book around the last price.</summary>
        public Market(int historyDays = 10)
        {
            DateTime now = DateTime.UtcNow;
            foreach (var pair in Pairs)
            {
                for (DateTime t = now.AddDays(-historyDays); t < now; t = t.AddMinutes(2))
                    AddTrade(pair, t, pair.Random.Next(2), Math.Round(pair.Price * (1 + (pair.Random.NextDouble() - 0.5) * 0.004), 8), Amount(pair));
                for (int k = 1; k <= Levels; k++)
                {
                    pair.Asks[Math.Round(pair.Price + k * pair.Step, 8)] = Amount(pair);
                    pair.Bids[Math.Round(pair.Price - k * pair.Step, 8)] = Amount(pair);
                }
            }
        }

        static double Amount(Pair pair) { return Math.Round(0.1 + pair.Random.NextDouble() * 5, 4); }

        TradeRecord AddTrade(Pair pair, DateTime time, int side, double rate, double amount)
        {
            var trade = new TradeRecord { Id = ++m_tradeId, Time = time, Side = side, Rate = rate, Amount = amount };
            pair.Trades.Add(trade);
            pair.Price = rate;
            return trade;
        }

        /// <summary>One market event on a pair: a trade that takes from the best level, or a book change. Returns its
        /// stream items: ["o", side, price, amount] (amount 0 = level gone), ["t", id, side, price, amount, unixtime].</summary>
        public List<object[]> Next(Pair pair)
        {
            var items = new List<object[]>();
            if (pair.Random.NextDouble() < 0.5)
            {
                int side = pair.Random.Next(2);
                var book = side == 1 ? pair.Asks : pair.Bids;
                double price = side == 1 ? book.Keys.First() : book.Keys.Last();
                double amount = Math.Min(book[price], Math.Round(0.01 + pair.Random.NextDouble(), 4));
                var trade = AddTrade(pair, DateTime.UtcNow, side, price, amount);
                items.Add(new object[] { "t", trade.Id.ToString(CultureInfo.InvariantCulture), side, Num(price), Num(amount), (long)(trade.Time - Epoch).TotalSeconds });
                double left = Math.Round(book[price] - amount, 4);
                if (left > 0) book[price] = left; else book.Remove(price);
                items.Add(new object[] { "o", side == 1 ? 0 : 1, Num(price), Num(Math.Max(left, 0)) });
                // the other side follows the price; the book stays Levels deep on both sides
                Refill(pair, pair.Asks, 0, items);
                Refill(pair, pair.Bids, 1, items);
            }
            else
            {
                int bookSide = pair.Random.Next(2);   // 0 asks, 1 bids
                var book = bookSide == 0 ? pair.Asks : pair.Bids;
                double price = book.Keys.ElementAt(pair.Random.Next(book.Count));
                book[price] = Amount(pair);
                items.Add(new object[] { "o", bookSide, Num(price), Num(book[price]) });
            }
            return items;
        }

        void Refill(Pair pair, SortedDictionary<double, double> book, int bookSide, List<object[]> items)
        {
            // drop levels on the wrong side of the last price, add levels outward until Levels deep
            foreach (double p in book.Keys.Where(p => bookSide == 0 ? p <= pair.Price - pair.Step / 2 : p >= pair.Price + pair.Step / 2).ToList())
            {
                book.Remove(p);
                items.Add(new object[] { "o", bookSide, Num(p), Num(0) });
            }
            while (book.Count < Levels)
            {
                double edge = book.Count == 0 ? pair.Price : (bookSide == 0 ? book.Keys.Last() : book.Keys.First());
                double p = Math.Round(bookSide == 0 ? edge + pair.Step : edge - pair.Step, 8);
                book[p] = Amount(pair);
                items.Add(new object[] { "o", bookSide, Num(p), Num(book[p]) });
            }
        }

        public static string Num(double value) { return value.ToString("0.########", CultureInfo.InvariantCulture); }

        public Pair Find(string name) { return Pairs.FirstOrDefault(p => p.Name == name); }

        /// <summary>Trades in [start, end] (unix seconds), newest first, at most limit.</summary>
        public List<TradeRecord> TradeHistory(Pair pair, long start, long end, int limit)
        {
            return pair.Trades.Where(t => InRange(t.Time, start, end)).Reverse().Take(limit).ToList();
        }

        /// <summary>OHLC bars of period seconds over [start, end] (unix seconds), from the trades.</summary>
        public List<Dictionary<string, object>> ChartData(Pair pair, long start, long end, int period)
        {
            return pair.Trades.Where(t => InRange(t.Time, start, end))
                .GroupBy(t => (long)(t.Time - Epoch).TotalSeconds / period * period)
                .Select(g => new Dictionary<string, object>
                {
                    { "date", g.Key }, { "high", g.Max(t => t.Rate) }, { "low", g.Min(t => t.Rate) },
                    { "open", g.First().Rate }, { "close", g.Last().Rate },
                    { "volume", Math.Round(g.Sum(t => t.Rate * t.Amount), 8) }, { "quoteVolume", Math.Round(g.Sum(t => t.Amount), 8) },
                    { "weightedAverage", Math.Round(g.Sum(t => t.Rate * t.Amount) / g.Sum(t => t.Amount), 8) },
                }).ToList();
        }

        static bool InRange(DateTime time, long start, long end)
        {
            long t = (long)(time - Epoch).TotalSeconds;
            return t >= start && t <= end;
        }

        /// <summary>returnTicker of a pair: last, best ask/bid and the last 24 hours.</summary>
        public Dictionary<string, object> Ticker(Pair pair)
        {
            var day = pair.Trades.Where(t => t.Time >= DateTime.UtcNow.AddDays(-1)).ToList();
            double open = day.Count > 0 ? day[0].Rate : pair.Price;
            return new Dictionary<string, object>
            {
                { "id", pair.Id }, { "last", Num(pair.Price) },
                { "lowestAsk", Num(pair.Asks.Keys.First()) }, { "highestBid", Num(pair.Bids.Keys.Last()) },
                { "percentChange", Num(Math.Round((pair.Price - open) / open, 8)) },
                { "baseVolume", Num(Math.Round(day.Sum(t => t.Rate * t.Amount), 8)) }, { "quoteVolume", Num(Math.Round(day.Sum(t => t.Amount), 8)) },
                { "isFrozen", "0" },
                { "high24hr", Num(day.Count > 0 ? day.Max(t => t.Rate) : pair.Price) }, { "low24hr", Num(day.Count > 0 ? day.Min(t => t.Rate) : pair.Price) },
            };
        }
    }
}
