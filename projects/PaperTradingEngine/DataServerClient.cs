using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace PaperTrading.Engine
{
    /// <summary>A quote from the data feed.</summary>
    internal class Quote
    {
        public string Symbol;
        public double Bid, Ask, Last;
    }

    /// <summary>
    /// The engine's connection to the platform's data server, which serves the real-time quotes of the data feed the
    /// paper trader is set to (line protocol on 127.0.0.1: FEEDS; SUBSCRIBE feed symbol; UNSUBSCRIBE symbol;
    /// answers FEEDS a,b; QUOTE symbol bid ask last; ERROR text). Port: PAPERTRADING_DATASERVER_PORT, default 47650.
    /// </summary>
    internal class DataServerClient : IDisposable
    {
        public const int DEFAULT_PORT = 47650;

        private readonly TcpClient m_client;
        private readonly StreamWriter m_writer;
        private readonly string m_feed;
        private readonly Action<Quote> m_onQuote;
        private readonly Action<string> m_onLost;
        private volatile bool m_closing;

        public static int Port
        {
            get
            {
                string port = Environment.GetEnvironmentVariable("PAPERTRADING_DATASERVER_PORT");
                return string.IsNullOrEmpty(port) ? DEFAULT_PORT : int.Parse(port, CultureInfo.InvariantCulture);
            }
        }

        public DataServerClient(string feed, Action<Quote> onQuote, Action<string> onLost)
        {
            m_feed = feed;
            m_onQuote = onQuote;
            m_onLost = onLost;
            m_client = new TcpClient("127.0.0.1", Port);
            var stream = m_client.GetStream();
            m_writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream);
            new Thread(() => Read(reader)) { IsBackground = true, Name = "PaperTrading data feed" }.Start();
        }

        public static string[] QueryFeeds()
        {
            using (var client = new TcpClient("127.0.0.1", Port))
            {
                var stream = client.GetStream();
                new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" }.WriteLine("FEEDS");
                string line = new StreamReader(stream).ReadLine() ?? "";
                return line.StartsWith("FEEDS ") ? line.Substring(6).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            }
        }

        public void Subscribe(string symbol)
        {
            Send("SUBSCRIBE " + m_feed + " " + symbol);
        }

        private void Send(string line)
        {
            lock (m_writer)
                m_writer.WriteLine(line);
        }

        private void Read(StreamReader reader)
        {
            string error = "connection closed";
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    if (parts[0] == "QUOTE" && parts.Length == 5)
                        m_onQuote(new Quote
                        {
                            Symbol = parts[1],
                            Bid = double.Parse(parts[2], CultureInfo.InvariantCulture),
                            Ask = double.Parse(parts[3], CultureInfo.InvariantCulture),
                            Last = double.Parse(parts[4], CultureInfo.InvariantCulture)
                        });
                    else if (parts[0] == "ERROR")
                        m_onLost(line.Substring(6));
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            if (!m_closing)
                m_onLost("Data feed " + m_feed + ": " + error);
        }

        public void Dispose()
        {
            m_closing = true;
            m_client.Close();
        }
    }
}
