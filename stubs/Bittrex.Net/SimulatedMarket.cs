// Stand-in for the Bittrex exchange behind the project-modified Bittrex.Net client: a small simulated market held
// in-process. A few markets ("BTC-ETH"...) each with a price that walks randomly, minute and day candles (two days of
// minute history, thirty days of day history, the last candle of each growing with the trades), and an order book of
// ten levels a side around the price. Every Step (a clock tick) moves each market: one trade (a fill) at the new price
// and a new book; the stream gets the fill and the book levels that changed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bittrex.Net.Objects;
using BittrexDataFeed.Bittrex.Net.Objects;

namespace Bittrex.Net
{
    internal sealed class SimulatedMarket
    {
        const int BookLevels = 10;
        const int MinuteHistory = 2 * 24 * 60;
        const int DayHistory = 30;

        public static readonly SimulatedMarket Instance = new SimulatedMarket(
            new Dictionary<string, double> { { "BTC-ETH", 0.035 }, { "BTC-LTC", 0.0065 }, { "USDT-BTC", 9500.0 } }, 250);

        readonly Dictionary<string, Pair> m_pairs = new Dictionary<string, Pair>();
        readonly Timer m_clock;

        /// <summary>Delta stream: market name and its message.</summary>
        public event Action<string, BittrexStreamOrderBook> Delta;

        internal SimulatedMarket(Dictionary<string, double> markets, int stepMilliseconds)
        {
            int seed = 1;
            foreach (var m in markets)
                m_pairs[m.Key] = new Pair(m.Key, m.Value, seed++, DateTime.UtcNow);
            if (stepMilliseconds > 0)
                m_clock = new Timer(_ => Step(DateTime.UtcNow), null, stepMilliseconds, stepMilliseconds);
        }

        public string[] MarketNames { get { return m_pairs.Keys.ToArray(); } }

        public bool HasMarket(string name) { return m_pairs.ContainsKey(name); }

        public BittrexCandle[] Candles(string market, TickInterval interval)
        {
            var pair = m_pairs[market];
            lock (pair) return pair.Candles(interval).Select(c => c.Copy()).ToArray();
        }

        /// <summary>The full book of a market as a stream message (what a new subscriber gets first).</summary>
        public BittrexStreamOrderBook Snapshot(string market)
        {
            var pair = m_pairs[market];
            lock (pair)
                return new BittrexStreamOrderBook
                {
                    MarketName = market,
                    Fills = new BittrexStreamFill[0],
                    Buys = pair.Bids.Select(l => new BittrexStreamOrderBookEntry { Rate = l.Key, Quantity = l.Value }).ToArray(),
                    Sells = pair.Asks.Select(l => new BittrexStreamOrderBookEntry { Rate = l.Key, Quantity = l.Value }).ToArray()
                };
        }

        public void Step(DateTime now)
        {
            foreach (var pair in m_pairs.Values)
            {
                BittrexStreamOrderBook delta;
                lock (pair) delta = pair.Step(now);
                var handler = Delta;
                if (handler != null) handler(pair.Name, delta);
            }
        }

        sealed class Pair
        {
            public readonly string Name;
            readonly Random m_random;
            readonly double m_tick;
            double m_price;
            readonly List<BittrexCandle> m_minutes = new List<BittrexCandle>();
            readonly List<BittrexCandle> m_days = new List<BittrexCandle>();
            public SortedDictionary<double, decimal> Bids = new SortedDictionary<double, decimal>();
            public SortedDictionary<double, decimal> Asks = new SortedDictionary<double, decimal>();

            public Pair(string name, double price, int seed, DateTime now)
            {
                Name = name;
                m_random = new Random(seed);
                m_tick = price / 10000;
                m_price = price;
                // History up to now: a walk (a trade every 15 s) over the last DayHistory days, kept as day candles and,
                // for the last MinuteHistory minutes, as minute candles.
                var start = now.Date.AddDays(-DayHistory + 1);
                for (var t = start; t <= now; t = t.AddSeconds(15))
                    Trade(t, Walk(), RandomQuantity(), t > now.AddMinutes(-MinuteHistory));
                Bids = Book(-1);
                Asks = Book(+1);
            }

            public IEnumerable<BittrexCandle> Candles(TickInterval interval)
            {
                return interval == TickInterval.OneDay ? m_days : m_minutes;
            }

            double Walk()
            {
                m_price = Math.Max(m_tick, Math.Round(m_price + (m_random.Next(-3, 4)) * m_tick, 8));
                return m_price;
            }

            decimal RandomQuantity()
            {
                return Math.Round((decimal)(m_random.NextDouble() * 2 + 0.01), 8);
            }

            void Trade(DateTime time, double price, decimal quantity, bool keepMinute)
            {
                if (keepMinute) Add(m_minutes, new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, DateTimeKind.Utc), price, quantity);
                Add(m_days, new DateTime(time.Year, time.Month, time.Day, 0, 0, 0, DateTimeKind.Utc), price, quantity);
                if (m_minutes.Count > MinuteHistory) m_minutes.RemoveAt(0);
                if (m_days.Count > DayHistory) m_days.RemoveAt(0);
            }

            static void Add(List<BittrexCandle> candles, DateTime start, double price, decimal quantity)
            {
                decimal p = (decimal)price;
                var last = candles.Count > 0 ? candles[candles.Count - 1] : null;
                if (last == null || last.Timestamp != start)
                {
                    candles.Add(new BittrexCandle { Timestamp = start, Open = p, High = p, Low = p, Close = p, Volume = quantity });
                    return;
                }
                last.High = Math.Max(last.High, p);
                last.Low = Math.Min(last.Low, p);
                last.Close = p;
                last.Volume += quantity;
            }

            SortedDictionary<double, decimal> Book(int side)
            {
                var book = new SortedDictionary<double, decimal>();
                for (int i = 1; i <= BookLevels; i++)
                    book[Math.Round(m_price + side * i * m_tick, 8)] = RandomQuantity();
                return book;
            }

            public BittrexStreamOrderBook Step(DateTime now)
            {
                var fill = new BittrexStreamFill { Rate = Walk(), Quantity = RandomQuantity(), TimeStamp = now };
                Trade(now, fill.Rate, fill.Quantity, true);
                var bids = Book(-1);
                var asks = Book(+1);
                var message = new BittrexStreamOrderBook
                {
                    MarketName = Name,
                    Fills = new[] { fill },
                    Buys = Changes(Bids, bids),
                    Sells = Changes(Asks, asks)
                };
                Bids = bids;
                Asks = asks;
                return message;
            }

            static BittrexStreamOrderBookEntry[] Changes(SortedDictionary<double, decimal> before, SortedDictionary<double, decimal> after)
            {
                var changes = new List<BittrexStreamOrderBookEntry>();
                foreach (var level in before)
                    if (!after.ContainsKey(level.Key))
                        changes.Add(new BittrexStreamOrderBookEntry { Rate = level.Key, Quantity = 0 });
                foreach (var level in after)
                {
                    decimal old;
                    if (!before.TryGetValue(level.Key, out old) || old != level.Value)
                        changes.Add(new BittrexStreamOrderBookEntry { Rate = level.Key, Quantity = level.Value });
                }
                return changes.ToArray();
            }
        }
    }
}
