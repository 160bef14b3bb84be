// Stand-in for the platform's data server as the paper-trading engine (PaperTradingEngine.dll) reaches it: it serves the
// real-time quotes of the data feeds it names (IQFeed by default) on 127.0.0.1. Each instrument's price moves every
// tick in a zig-zag of ten steps up, twenty down, ten up around its start price (bid = price, ask = price + one step);
// a symbol not configured starts at 100 with a step of 0.05. Line protocol: FEEDS -> "FEEDS a,b";
// SUBSCRIBE feed symbol -> "QUOTE symbol bid ask last" now and on every tick (or "ERROR ..." for an unknown feed);
// UNSUBSCRIBE symbol.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PaperTradingDataServer
{
    public class DataServer : IDisposable
    {
        class Instrument
        {
            public double Start, Step;
            public int Tick;
            public double Last { get { int t = Tick % 40; return Math.Round(Start + Step * (t <= 10 ? t : t <= 30 ? 20 - t : t - 40), 8); } }
        }

        class Client
        {
            public StreamWriter Writer;
            public readonly HashSet<string> Symbols = new HashSet<string>();
        }

        readonly TcpListener m_listener;
        readonly string[] m_feeds;
        readonly Dictionary<string, Instrument> m_instruments = new Dictionary<string, Instrument>();
        readonly List<Client> m_clients = new List<Client>();
        readonly Timer m_timer;
        public TextWriter Log;

        public DataServer(int port, string[] feeds, int intervalMs)
        {
            m_feeds = feeds;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            m_timer = new Timer(_ => Tick(), null, intervalMs, intervalMs);
        }

        public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

        public void AddInstrument(string symbol, double start, double step)
        {
            lock (m_instruments)
                m_instruments[symbol] = new Instrument { Start = start, Step = step };
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = m_listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient tcp)
        {
            var stream = tcp.GetStream();
            var client = new Client { Writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" } };
            lock (m_clients) m_clients.Add(client);
            try
            {
                var reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    if (parts[0] == "FEEDS")
                        Send(client, "FEEDS " + string.Join(",", m_feeds));
                    else if (parts[0] == "SUBSCRIBE" && parts.Length == 3)
                    {
                        if (!m_feeds.Contains(parts[1]))
                        {
                            Send(client, "ERROR unknown data feed " + parts[1]);
                            continue;
                        }
                        Instrument instrument;
                        lock (m_instruments)
                        {
                            if (!m_instruments.TryGetValue(parts[2], out instrument))
                                m_instruments[parts[2]] = instrument = new Instrument { Start = 100, Step = 0.05 };
                            lock (client.Symbols) client.Symbols.Add(parts[2]);
                        }
                        if (Log != null) Log.WriteLine("data server: {0} subscribed on {1}", parts[2], parts[1]);
                        Send(client, QuoteLine(parts[2], instrument));
                    }
                    else if (parts[0] == "UNSUBSCRIBE" && parts.Length == 2)
                        lock (client.Symbols) client.Symbols.Remove(parts[1]);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (m_clients) m_clients.Remove(client);
            tcp.Close();
        }

        static string QuoteLine(string symbol, Instrument instrument)
        {
            double last = instrument.Last;
            return string.Format(CultureInfo.InvariantCulture, "QUOTE {0} {1} {2} {3}", symbol, last, Math.Round(last + instrument.Step, 8), last);
        }

        static void Send(Client client, string line)
        {
            lock (client.Writer)
                client.Writer.WriteLine(line);
        }

        void Tick()
        {
            Dictionary<string, string> quotes;
            lock (m_instruments)
            {
                foreach (Instrument instrument in m_instruments.Values)
                    instrument.Tick++;
                quotes = m_instruments.ToDictionary(i => i.Key, i => QuoteLine(i.Key, i.Value));
            }
            Client[] clients;
            lock (m_clients) clients = m_clients.ToArray();
            foreach (Client client in clients)
            {
                string[] symbols;
                lock (client.Symbols) symbols = client.Symbols.ToArray();
                try
                {
                    foreach (string symbol in symbols)
                        Send(client, quotes[symbol]);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        public void Dispose()
        {
            m_timer.Dispose();
            m_listener.Stop();
            Client[] clients;
            lock (m_clients) clients = m_clients.ToArray();
            foreach (Client client in clients)
                try { client.Writer.BaseStream.Close(); } catch (IOException) { }
        }
    }
}
