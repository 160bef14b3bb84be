// Stand-in for the Barchart ddfplus market behind the API: a small simulated market held in this process. Its
// instruments (futures, reachable also by their root for the nearest contract, stocks, one crypto pair) trade once a
// second; the trade price follows a path fixed by the symbol and the time, so the live quotes and the history the
// historical requests download agree with each other.
using System;
using System.Collections.Generic;

namespace ddfplus
{
    internal sealed class Instrument
    {
        public string Symbol, Root;
        public char Exchange;
        public double Base, Tick;
        public int Seed;
        public bool Future;
    }

    internal static class SimulatedMarket
    {
        static readonly DateTime Epoch = new DateTime(2000, 1, 1);
        static readonly Dictionary<string, Instrument> s_bySymbol = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Instrument> s_byRoot = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);

        static SimulatedMarket()
        {
            // symbol, root of the nearest contract (or null), ddfplus exchange code (M CME, E NYMEX, J COMEX: futures), base price, tick
            List("ESZ6", "ES", 'M', 6000.00, 0.25);
            List("ESH7", null, 'M', 6040.00, 0.25);
            List("NQZ6", "NQ", 'M', 21000.00, 0.25);
            List("CLF7", "CL", 'E', 70.00, 0.01);
            List("GCG7", "GC", 'J', 2400.0, 0.1);
            List("AAPL", null, 'Q', 230.00, 0.01);
            List("MSFT", null, 'Q', 420.00, 0.01);
            List("IBM", null, 'N', 250.00, 0.01);
            List("^BTCUSD", null, 'y', 95000.00, 0.01);
        }

        static void List(string symbol, string root, char exchange, double price, double tick)
        {
            int seed = 17;
            foreach (char c in symbol)
                seed = seed * 31 + c;
            var instrument = new Instrument { Symbol = symbol, Root = root, Exchange = exchange, Base = price, Tick = tick, Seed = seed, Future = "MEJ".IndexOf(exchange) >= 0 };
            s_bySymbol[symbol] = instrument;
            if (root != null)
                s_byRoot[root] = instrument;
        }

        /// <summary>The instrument of a symbol, or of the nearest contract of a root (nearby), or null.</summary>
        public static Instrument Find(string symbol, bool nearby)
        {
            Instrument instrument;
            if (symbol == null)
                return null;
            if ((nearby ? s_byRoot : s_bySymbol).TryGetValue(symbol, out instrument))
                return instrument;
            return null;
        }

        public static long Second(DateTime time)
        {
            return (long)(time - Epoch).TotalSeconds;
        }

        public static DateTime Time(long second)
        {
            return Epoch.AddSeconds(second);
        }

        static double Noise(int seed, long second)
        {
            unchecked
            {
                ulong h = (ulong)second * 0x9E3779B97F4A7C15UL ^ (ulong)(uint)seed * 0xC2B2AE3D27D4EB4FUL;
                h ^= h >> 31; h *= 0xBF58476D1CE4E5B9UL; h ^= h >> 29;
                return (h % 20001) / 10000.0 - 1.0;
            }
        }

        /// <summary>The price of the trade in the given second.</summary>
        public static double Price(Instrument i, long second)
        {
            double x = second, ph = i.Seed % 1000;
            double move = 0.015 * Math.Sin(2 * Math.PI * x / (4 * 86400) + ph)
                        + 0.004 * Math.Sin(2 * Math.PI * x / 7200 + ph * 2)
                        + 0.0008 * Math.Sin(2 * Math.PI * x / 300 + ph * 3)
                        + 0.0002 * Noise(i.Seed, second);
            return Math.Round(i.Base * (1 + move) / i.Tick) * i.Tick;
        }

        /// <summary>The size of the trade in the given second.</summary>
        public static int Size(Instrument i, long second)
        {
            return 1 + (int)((Noise(i.Seed + 1, second) + 1) * 2);
        }

        /// <summary>Open, high, low, close and volume of the trades in [from, to) seconds.</summary>
        public static void Bar(Instrument i, long from, long to, out double open, out double high, out double low, out double close, out int volume)
        {
            open = high = low = close = 0;
            volume = 0;
            for (long s = from; s < to; s++)
            {
                double p = Price(i, s);
                if (s == from)
                    open = high = low = p;
                high = Math.Max(high, p);
                low = Math.Min(low, p);
                close = p;
                volume += Size(i, s);
            }
        }

        /// <summary>The open interest at the end of a day (futures).</summary>
        public static int OpenInterest(Instrument i, DateTime day)
        {
            return !i.Future ? 0 : 250000 + (int)(Noise(i.Seed + 2, Second(day) / 86400) * 20000);
        }
    }
}
