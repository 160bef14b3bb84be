// Stand-in for Barchart's instrument lookup (http://extras.ddfplus.com/instruments/) on 127.0.0.1: a small list of
// instruments (futures of CME Globex and NYMEX/COMEX, NASDAQ and NYSE stocks, a crypto pair) answered as XML to
// /instruments/?lookup=<start of the symbol or of a word of the description>, ?exchange=<channel> or ?exchangemic=<MIC>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace DdfInstrumentsServer
{
    public class Server : IDisposable
    {
        sealed class Instrument
        {
            public string Guid, Symbol, Description, Channel, Mic, BaseCode, PointValue, TickIncrement, UnitCode, Expire, ExpireMonth;
        }

        /// <summary>
        /// A fixed list of nine instruments, so any other symbol looks up empty here, while
        /// Barchart's lookup answers from its full instrument list.
        /// </summary>
        static readonly Instrument[] Instruments =
        {
            Future("ESZ6", "E-Mini S&P 500 Dec '26", "GBLX", "XCME", "50", "25", "A", "12/18/2026", "Z"),
            Future("ESH7", "E-Mini S&P 500 Mar '27", "GBLX", "XCME", "50", "25", "A", "03/19/2027", "H"),
            Future("NQZ6", "E-Mini Nasdaq 100 Dec '26", "GBLX", "XCME", "20", "25", "A", "12/18/2026", "Z"),
            Future("CLF7", "Crude Oil WTI Jan '27", "NYMEX", "XNYM", "1000", "1", "2", "12/21/2026", "F"),
            Future("GCG7", "Gold Feb '27", "COMEX", "XCEC", "100", "10", "A", "02/24/2027", "G"),
            Stock("AAPL", "Apple Inc", "NASDAQ", "XNAS"),
            Stock("MSFT", "Microsoft Corp", "NASDAQ", "XNAS"),
            Stock("IBM", "International Business Machines Corp", "NYSE", "XNYS"),
            new Instrument { Symbol = "^BTCUSD", Description = "Bitcoin / US Dollar", Channel = "CRYPTO", Mic = "CRYPTO", BaseCode = "8", PointValue = "1", TickIncrement = "1", UnitCode = "2" },
        };

        static Instrument Future(string symbol, string description, string channel, string mic, string pointValue, string tick, string baseCode, string expire, string month)
        {
            return new Instrument { Symbol = symbol, Description = description, Channel = channel, Mic = mic, BaseCode = baseCode, PointValue = pointValue, TickIncrement = tick, UnitCode = "2", Expire = expire, ExpireMonth = month };
        }

        static Instrument Stock(string symbol, string description, string channel, string mic)
        {
            return new Instrument { Symbol = symbol, Description = description, Channel = channel, Mic = mic, BaseCode = "A", PointValue = "1", TickIncrement = "1", UnitCode = "2" };
        }

        static Server()
        {
            // Guids come from list position, not from Barchart's own records: the first is
            // 00000001-0ddf-0000-0000-000000000000.
            for (int i = 0; i < Instruments.Length; i++)
                Instruments[i].Guid = new Guid(i + 1, 0xddf, 0, new byte[8]).ToString();
        }

        readonly HttpListener m_listener = new HttpListener();
        volatile bool m_stopped;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/instruments/"; } }

        public Server(int port)
        {
            Port = port;
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/instruments/");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_stopped = true;
            try { m_listener.Stop(); } catch (Exception) { }
        }

        void Accept()
        {
            while (!m_stopped)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                string lookup = context.Request.QueryString["lookup"];
                string exchange = context.Request.QueryString["exchange"];
                string mic = context.Request.QueryString["exchangemic"];
                byte[] body = Encoding.UTF8.GetBytes(Xml(Find(lookup, exchange, mic)));
                context.Response.ContentType = "text/xml";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        static IEnumerable<Instrument> Find(string lookup, string exchange, string mic)
        {
            return Instruments.Where(i =>
                (string.IsNullOrEmpty(lookup) || i.Symbol.StartsWith(lookup, StringComparison.OrdinalIgnoreCase)
                    || i.Description.Split(' ').Any(w => w.StartsWith(lookup, StringComparison.OrdinalIgnoreCase)))
                && (string.IsNullOrEmpty(exchange) || string.Equals(i.Channel, exchange, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(mic) || string.Equals(i.Mic, mic, StringComparison.OrdinalIgnoreCase))
                && !(string.IsNullOrEmpty(lookup) && string.IsNullOrEmpty(exchange) && string.IsNullOrEmpty(mic)));
        }

        static string Xml(IEnumerable<Instrument> instruments)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<instruments>\n");
            foreach (Instrument i in instruments)
            {
                xml.Append("<instrument");
                Attr(xml, "guid", i.Guid);
                Attr(xml, "symbol_ddf", i.Symbol);
                Attr(xml, "symbol_description", i.Description);
                Attr(xml, "exchange_channel", i.Channel);
                Attr(xml, "exchange", i.Mic);
                Attr(xml, "base_code", i.BaseCode);
                Attr(xml, "unit_code", i.UnitCode);
                Attr(xml, "point_value", i.PointValue);
                Attr(xml, "tick_increment", i.TickIncrement);
                if (i.Expire != null)
                {
                    Attr(xml, "symbol_expire", i.Expire);
                    Attr(xml, "symbol_ddf_expire_month", i.ExpireMonth);
                }
                xml.Append(" />\n");
            }
            return xml.Append("</instruments>\n").ToString();
        }

        static void Attr(StringBuilder xml, string name, string value)
        {
            xml.Append(" " + name + "=\"" + SecurityElement.Escape(value) + "\"");
        }

        public static void Main(string[] args)
        {
            using (var server = new Server(args.Length > 0 ? int.Parse(args[0]) : FreePort()))
            {
                server.Start();
                Console.WriteLine("Barchart instrument lookup stand-in on " + server.Url + " (set DDF_INSTRUMENTS_URL=" + server.Url + "); Enter stops it");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite); // no console input (started in the background): runs until killed
            }
        }
    }
}
