// Stand-in for the ddfplus API's streaming client: Client (the comma list of Symbols it watches, NewQuote and Error
// events), Quote and its Sessions. While the Connection is open, each symbol of each client gets a first quote and
// then one a second, built from the simulated market's trades (SimulatedMarket.cs): last trade, bid/ask around it,
// the day's ("combined" session) open, high, low, volume and the previous day's close. An unknown symbol gets an Error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ddfplus
{
    public class Session
    {
        public float Last { get; internal set; }
        public uint LastSize { get; internal set; }
        public float Open1 { get; internal set; }
        public float High { get; internal set; }
        public float Low { get; internal set; }
        public float Previous { get; internal set; }
        public uint Volume { get; internal set; }
    }

    public class Quote
    {
        public string Symbol { get; internal set; }
        public char Element { get; internal set; }
        public char Exchange { get; internal set; }
        public float Ask { get; internal set; }
        public uint AskSize { get; internal set; }
        public float Bid { get; internal set; }
        public uint BidSize { get; internal set; }
        public DateTime Timestamp { get; internal set; }
        public Dictionary<string, Session> Sessions { get; internal set; }
    }

    public class Client
    {
        public delegate void NewQuoteEventHandler(object sender, NewQuoteEventArgs e);
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

        public class NewQuoteEventArgs : EventArgs
        {
            public Quote Quote { get; internal set; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public string Error { get; internal set; }
            public override string ToString() { return Error; }
        }

        // belrato declares handlers for these two; nothing here raises them.
        public class NewBookQuoteEventArgs : EventArgs { }
        public class NewTimestampEventArgs : EventArgs { }

        public event NewQuoteEventHandler NewQuote;
        public event ErrorEventHandler Error;

        // A watched symbol: the day's session so far, kept up to date second by second.
        sealed class Watch
        {
            public string Symbol;
            public Instrument Instrument;
            public long Second = -1, DayStart;
            public double Open, High, Low, Previous;
            public uint Volume;
            public bool Reported;
        }

        static readonly List<Client> s_clients = new List<Client>();
        readonly object m_lock = new object();
        List<Watch> m_watches = new List<Watch>();
        string m_symbols = "";

        public Client()
        {
            lock (s_clients)
                s_clients.Add(this);
        }

        public string Symbols
        {
            get { return m_symbols; }
            set
            {
                m_symbols = value ?? "";
                string[] symbols = m_symbols.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Distinct().ToArray();
                lock (m_lock)
                    m_watches = symbols.Select(s => m_watches.FirstOrDefault(w => w.Symbol == s) ?? new Watch { Symbol = s, Instrument = SimulatedMarket.Find(s, false) ?? SimulatedMarket.Find(s, true) }).ToList();
            }
        }

        /// <summary>The quote pump: once a second, while connected, the new trades of every watched symbol.</summary>
        internal static void Pump()
        {
            while (true)
            {
                if (Connection.Status == ddfplus.Net.Status.Connected)
                {
                    Client[] clients;
                    lock (s_clients)
                        clients = s_clients.ToArray();
                    foreach (Client client in clients)
                        client.Deliver(SimulatedMarket.Second(DateTime.Now));
                }
                Thread.Sleep(100);
            }
        }

        void Deliver(long now)
        {
            List<Watch> watches;
            lock (m_lock)
                watches = m_watches;
            foreach (Watch w in watches)
            {
                if (w.Instrument == null)
                {
                    if (!w.Reported && Error != null)
                        Error(this, new ErrorEventArgs { Error = "Symbol not found: " + w.Symbol });
                    w.Reported = true;
                    continue;
                }
                if (w.Second >= now)
                    continue;
                Advance(w, now);
                if (NewQuote != null)
                    NewQuote(this, new NewQuoteEventArgs { Quote = MakeQuote(w) });
            }
        }

        static void Advance(Watch w, long now)
        {
            long dayStart = now - now % 86400;
            if (w.DayStart != dayStart || w.Second < 0)
            {
                // a new day (or the first quote): the session so far, and the last trade before it
                w.DayStart = dayStart;
                w.Previous = SimulatedMarket.Price(w.Instrument, dayStart - 1);
                double close;
                int volume;
                SimulatedMarket.Bar(w.Instrument, dayStart, now + 1, out w.Open, out w.High, out w.Low, out close, out volume);
                w.Volume = (uint)volume;
            }
            else
            {
                for (long s = w.Second + 1; s <= now; s++)
                {
                    double p = SimulatedMarket.Price(w.Instrument, s);
                    w.High = Math.Max(w.High, p);
                    w.Low = Math.Min(w.Low, p);
                    w.Volume += (uint)SimulatedMarket.Size(w.Instrument, s);
                }
            }
            w.Second = now;
        }

        static Quote MakeQuote(Watch w)
        {
            Instrument i = w.Instrument;
            double last = SimulatedMarket.Price(i, w.Second);
            var session = new Session
            {
                Last = (float)last,
                LastSize = (uint)SimulatedMarket.Size(i, w.Second),
                Open1 = (float)w.Open,
                High = (float)w.High,
                Low = (float)w.Low,
                Previous = (float)w.Previous,
                Volume = w.Volume,
            };
            return new Quote
            {
                Symbol = w.Symbol,
                Element = '2',
                Exchange = i.Exchange,
                Bid = (float)(last - i.Tick),
                BidSize = (uint)(5 * SimulatedMarket.Size(i, w.Second + 1)),
                Ask = (float)(last + i.Tick),
                AskSize = (uint)(5 * SimulatedMarket.Size(i, w.Second + 2)),
                Timestamp = SimulatedMarket.Time(w.Second),
                Sessions = new Dictionary<string, Session> { { "combined", session } },
            };
        }
    }
}
