// Stand-in for OANDA's v20 REST API and its streams (api-/stream-fxpractice.oanda.com) on 127.0.0.1: one account,
// two instruments whose prices move, pending orders that fill when the price reaches them, positions that change with
// the fills, the account's transactions; chunked NDJSON price and transaction streams with heartbeats.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace OandaV20Server
{
    public class Server : IDisposable
    {
        public const string ACCOUNT = "101-001-1000001-001";
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        readonly HttpListener m_listener = new HttpListener();
        readonly object m_lock = new object();
        readonly Random m_random = new Random(11);
        readonly Dictionary<string, double> m_mid = new Dictionary<string, double> { { "EUR_USD", 1.1000 }, { "USD_JPY", 150.00 } };
        readonly List<Dictionary<string, object>> m_orders = new List<Dictionary<string, object>>();
        readonly Dictionary<string, double[]> m_positions = new Dictionary<string, double[]>();   // units, average price, realized PL
        readonly List<Dictionary<string, object>> m_transactions = new List<Dictionary<string, object>>();
        double m_balance = 100000;
        long m_lastId = 1;
        Timer m_timer;
        volatile bool m_stopped;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        System.Net.Sockets.TcpListener m_front;
        readonly int m_innerPort = FreePort();

        public Server(int port)
        {
            Port = port;
            m_listener.Prefixes.Add("http://127.0.0.1:" + m_innerPort + "/");
        }

        public void Start()
        {
            m_listener.Start();
            m_front = new System.Net.Sockets.TcpListener(IPAddress.Loopback, Port);
            m_front.Start();
            new Thread(Front) { IsBackground = true }.Start();
            m_timer = new Timer(delegate { Move(); }, null, 200, 200);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_stopped = true;
            if (m_timer != null) m_timer.Dispose();
            try { m_listener.Stop(); } catch (Exception) { }
            try { m_front.Stop(); } catch (Exception) { }
        }

        // OANDA takes "PUT .../cancel" without a body; Mono's HttpListener answers such a request (no Content-Length)
        // with 411. The front door passes every connection to the listener, adding "Content-Length: 0" where missing.
        void Front()
        {
            while (!m_stopped)
            {
                System.Net.Sockets.TcpClient client;
                try { client = m_front.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(delegate () { Relay(client); }) { IsBackground = true }.Start();
            }
        }

        void Relay(System.Net.Sockets.TcpClient client)
        {
            using (client)
            using (var inner = new System.Net.Sockets.TcpClient("127.0.0.1", m_innerPort))
            {
                Stream from = client.GetStream(), to = inner.GetStream();
                new Thread(delegate () { try { to.CopyTo(from); } catch (Exception) { } try { client.Close(); } catch (Exception) { } }) { IsBackground = true }.Start();
                try
                {
                    while (true)
                    {
                        var head = new StringBuilder();
                        int b;
                        while (!head.ToString().EndsWith("\r\n\r\n") && (b = from.ReadByte()) >= 0)
                            head.Append((char)b);
                        if (head.Length == 0 || !head.ToString().EndsWith("\r\n\r\n"))
                            return;
                        string text = head.ToString();
                        long length = 0;
                        foreach (string line in text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                length = long.Parse(line.Substring(15).Trim());
                        if (length == 0 && text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase) < 0)
                            text = text.Substring(0, text.Length - 2) + "Content-Length: 0\r\n\r\n";
                        byte[] data = Encoding.ASCII.GetBytes(text);
                        to.Write(data, 0, data.Length);
                        var buffer = new byte[8192];
                        for (long left = length; left > 0;)
                        {
                            int n = from.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                            if (n <= 0) return;
                            to.Write(buffer, 0, n);
                            left -= n;
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        public static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string Time(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture); }
        static string Price(double p) { return p.ToString("0.00000", CultureInfo.InvariantCulture); }
        double Bid(string i) { return Math.Round(m_mid[i] * 0.99995, 5); }
        double Ask(string i) { return Math.Round(m_mid[i] * 1.00005, 5); }

        void Move()
        {
            lock (m_lock)
            {
                foreach (string i in m_mid.Keys.ToList())
                    m_mid[i] = Math.Round(m_mid[i] * (1 + (m_random.NextDouble() - 0.5) * 0.0004), 5);
                foreach (var o in m_orders.ToList())
                {
                    string i = (string)o["instrument"];
                    int units = (int)o["units"];
                    double price = (double)o["price"];
                    double market = units > 0 ? Ask(i) : Bid(i);
                    bool limit = (string)o["type"] == "LIMIT";
                    bool reached = limit ? (units > 0 ? market <= price : market >= price) : (units > 0 ? market >= price : market <= price);
                    if (reached)
                    {
                        m_orders.Remove(o);
                        Fill(o, market);
                    }
                }
            }
        }

        Dictionary<string, object> AddTransaction(string type, Dictionary<string, object> t)
        {
            t["id"] = ++m_lastId;
            t["type"] = type;
            t["accountID"] = ACCOUNT;
            t["time"] = Time(DateTime.UtcNow);
            m_transactions.Add(t);
            return t;
        }

        Dictionary<string, object> Fill(Dictionary<string, object> order, double price)
        {
            string i = (string)order["instrument"];
            int units = (int)order["units"];
            double[] pos;
            if (!m_positions.TryGetValue(i, out pos))
                m_positions[i] = pos = new double[3];
            double pl = 0;
            if (pos[0] != 0 && Math.Sign(pos[0]) != Math.Sign(units))
            {
                double closed = Math.Min(Math.Abs(pos[0]), Math.Abs(units));
                pl = closed * (price - pos[1]) * Math.Sign(pos[0]);
                pos[2] += pl;
                m_balance += pl;
            }
            double newUnits = pos[0] + units;
            if (newUnits != 0 && Math.Sign(newUnits) != Math.Sign(pos[0]) || pos[0] == 0)
                pos[1] = price;
            else if (Math.Sign(units) == Math.Sign(pos[0]))
                pos[1] = (pos[1] * pos[0] + price * units) / newUnits;
            pos[0] = newUnits;
            var ext = order["clientExtensions"];
            var fill = new Dictionary<string, object> { { "orderID", order["id"] }, { "instrument", i }, { "units", units }, { "price", price },
                { "pl", pl }, { "accountBalance", m_balance }, { "reason", "ORDER_FILL" },
                { "tradeOpened", new Dictionary<string, object> { { "tradeID", m_lastId + 1 }, { "units", units } } } };
            if (ext != null)
                fill["clientOrderID"] = ((Dictionary<string, object>)ext)["id"];
            return AddTransaction("ORDER_FILL", fill);
        }

        void Accept()
        {
            while (!m_stopped)
            {
                HttpListenerContext ctx;
                try { ctx = m_listener.GetContext(); }
                catch (Exception) { return; }
                new Thread(delegate () { Handle(ctx); }) { IsBackground = true }.Start();
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                string auth = ctx.Request.Headers["Authorization"];
                // Any non-empty bearer token is accepted here, unlike OANDA, which answers 401 to
                // a token it does not know.
                if (auth == null || !auth.StartsWith("Bearer ") || auth.Length <= 7)
                {
                    Answer(ctx, 401, new { errorMessage = "Insufficient authorization to perform request." });
                    return;
                }
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                string[] p = path.Split('/');   // "", v3, accounts|instruments, ...
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                if (p.Length == 3 && p[2] == "accounts")
                    Answer(ctx, 200, new { accounts = new[] { new { id = ACCOUNT, tags = new string[0] } } });
                else if (p.Length >= 5 && p[2] == "instruments" && p[4] == "candles")
                    Candles(ctx, p[3]);
                else if (p.Length >= 4 && p[2] == "accounts" && p[3] != ACCOUNT)
                    Answer(ctx, 404, new { errorMessage = "The Account specified does not exist." });
                else if (p.Length == 4)
                    lock (m_lock) Answer(ctx, 200, new { account = Account(), lastTransactionID = m_lastId });
                else if (p[4] == "instruments")
                    lock (m_lock) Answer(ctx, 200, new { instruments = m_mid.Keys.Select(i => new { name = i, type = "CURRENCY", displayName = i.Replace('_', '/'), pipLocation = i.EndsWith("JPY") ? -2 : -4, displayPrecision = i.EndsWith("JPY") ? 3 : 5 }), lastTransactionID = m_lastId });
                else if (p[4] == "pendingOrders")
                    lock (m_lock) Answer(ctx, 200, new { orders = m_orders.Select(Order).ToList(), lastTransactionID = m_lastId });
                else if (p[4] == "openPositions" || p[4] == "positions")
                    lock (m_lock) Answer(ctx, 200, new { positions = Positions(p[4] == "openPositions"), lastTransactionID = m_lastId });
                else if (p[4] == "pricing" && p.Length > 5 && p[5] == "stream")
                    PriceStream(ctx, (ctx.Request.QueryString["instruments"] ?? "").Split(','));
                else if (p[4] == "transactions" && p.Length > 5 && p[5] == "stream")
                    TransactionStream(ctx);
                else if (p[4] == "transactions" && p.Length > 5 && p[5] == "sinceid")
                {
                    long since = long.Parse(ctx.Request.QueryString["id"] ?? "0");
                    lock (m_lock) Answer(ctx, 200, new { transactions = m_transactions.Where(t => (long)t["id"] > since).ToList(), lastTransactionID = m_lastId });
                }
                else if (p[4] == "orders" && p.Length == 5 && ctx.Request.HttpMethod == "POST")
                    PlaceOrder(ctx, body, null);
                else if (p[4] == "orders" && p.Length == 6 && ctx.Request.HttpMethod == "PUT")
                    PlaceOrder(ctx, body, p[5]);
                else if (p[4] == "orders" && p.Length == 6)
                    lock (m_lock)
                    {
                        var o = m_orders.FirstOrDefault(x => x["id"].ToString() == p[5]);
                        if (o == null) Answer(ctx, 404, new { errorMessage = "The Order specified does not exist" });
                        else Answer(ctx, 200, new { order = Order(o), lastTransactionID = m_lastId });
                    }
                else if (p[4] == "orders" && p.Length == 7 && p[6] == "cancel")
                    lock (m_lock)
                    {
                        var o = m_orders.FirstOrDefault(x => x["id"].ToString() == p[5]);
                        if (o == null)
                        {
                            var reject = AddTransaction("ORDER_CANCEL_REJECT", new Dictionary<string, object> { { "orderID", p[5] }, { "rejectReason", "ORDER_DOESNT_EXIST" } });
                            Answer(ctx, 404, new { orderCancelRejectTransaction = reject, errorMessage = "The Order specified does not exist", lastTransactionID = m_lastId });
                        }
                        else
                        {
                            m_orders.Remove(o);
                            Answer(ctx, 200, new { orderCancelTransaction = Cancel(o, "CLIENT_REQUEST"), lastTransactionID = m_lastId });
                        }
                    }
                else
                    Answer(ctx, 404, new { errorMessage = "No such endpoint " + path });
            }
            catch (Exception ex)
            {
                try { Answer(ctx, 500, new { errorMessage = ex.Message }); } catch (Exception) { }
            }
        }

        Dictionary<string, object> Cancel(Dictionary<string, object> o, string reason)
        {
            var t = new Dictionary<string, object> { { "orderID", o["id"] }, { "reason", reason } };
            if (o["clientExtensions"] != null)
                t["clientOrderID"] = ((Dictionary<string, object>)o["clientExtensions"])["id"];
            return AddTransaction("ORDER_CANCEL", t);
        }

        object Account()
        {
            double unrealized = m_positions.Sum(kv => kv.Value[0] * ((kv.Value[0] > 0 ? Bid(kv.Key) : Ask(kv.Key)) - kv.Value[1]));
            return new { id = ACCOUNT, alias = "Primary", currency = "USD", balance = m_balance, NAV = m_balance + unrealized, unrealizedPL = unrealized,
                pl = m_positions.Sum(kv => kv.Value[2]), openPositionCount = m_positions.Count(kv => kv.Value[0] != 0), pendingOrderCount = m_orders.Count, lastTransactionID = m_lastId };
        }

        object Order(Dictionary<string, object> o)
        {
            return new { id = o["id"], type = o["type"], state = "PENDING", instrument = o["instrument"], units = o["units"], price = o["price"],
                timeInForce = "GTC", createTime = o["createTime"], clientExtensions = o["clientExtensions"] };
        }

        List<object> Positions(bool openOnly)
        {
            var list = new List<object>();
            foreach (var kv in m_positions)
            {
                if (openOnly && kv.Value[0] == 0) continue;
                double u = kv.Value[0];
                double unrealized = u * ((u > 0 ? Bid(kv.Key) : Ask(kv.Key)) - kv.Value[1]);
                // Each side reports pl as 0, whereas OANDA gives the realized profit per side;
                // realized profit appears here only on the position as a whole.
                var side = new Func<bool, object>(isLong => new { units = (isLong ? Math.Max(u, 0) : Math.Min(u, 0)), averagePrice = (isLong == (u > 0)) ? kv.Value[1] : 0, pl = 0, unrealizedPL = (isLong == (u > 0)) ? unrealized : 0 });
                list.Add(new Dictionary<string, object> { { "instrument", kv.Key }, { "pl", kv.Value[2] }, { "unrealizedPL", unrealized }, { "long", side(true) }, { "short", side(false) } });
            }
            return list;
        }

        void PlaceOrder(HttpListenerContext ctx, string body, string replaces)
        {
            var req = (Dictionary<string, object>)((Dictionary<string, object>)Json.DeserializeObject(body))["order"];
            string type = (string)req["type"];
            string instrument = (string)req["instrument"];
            lock (m_lock)
            {
                if (!m_mid.ContainsKey(instrument))
                {
                    var reject = AddTransaction(type + "_ORDER_REJECT", new Dictionary<string, object> { { "instrument", instrument }, { "units", Convert.ToInt32(req["units"], CultureInfo.InvariantCulture) }, { "rejectReason", "INSTRUMENT_UNKNOWN" }, { "clientExtensions", req.ContainsKey("clientExtensions") ? req["clientExtensions"] : null } });
                    Answer(ctx, 400, new Dictionary<string, object> { { "orderRejectTransaction", reject }, { "errorCode", "INSTRUMENT_UNKNOWN" }, { "errorMessage", "Unknown instrument" }, { "lastTransactionID", m_lastId } });
                    return;
                }
                var result = new Dictionary<string, object>();
                if (replaces != null)
                {
                    var old = m_orders.FirstOrDefault(x => x["id"].ToString() == replaces);
                    if (old == null)
                    {
                        Answer(ctx, 404, new { errorMessage = "The Order specified does not exist" });
                        return;
                    }
                    m_orders.Remove(old);
                    result["orderCancelTransaction"] = Cancel(old, "CLIENT_REQUEST_REPLACED");
                }
                // The requested timeInForce is dropped: limit and stop orders always rest and
                // report as GTC, whereas OANDA honours the request's timeInForce and GTD expiry.
                var order = new Dictionary<string, object> { { "instrument", instrument }, { "units", Convert.ToInt32(req["units"], CultureInfo.InvariantCulture) }, { "timeInForce", type == "MARKET" ? "FOK" : "GTC" },
                    { "clientExtensions", req.ContainsKey("clientExtensions") ? req["clientExtensions"] : null } };
                if (type != "MARKET")
                    order["price"] = Convert.ToDouble(req["price"], CultureInfo.InvariantCulture);
                if (replaces != null)
                    order["replacesOrderID"] = long.Parse(replaces);
                var created = AddTransaction(type + "_ORDER", new Dictionary<string, object>(order));
                result["orderCreateTransaction"] = created;
                var book = new Dictionary<string, object>(order) { { "id", created["id"] }, { "type", type }, { "createTime", created["time"] } };
                if (type == "MARKET")
                    result["orderFillTransaction"] = Fill(book, (int)order["units"] > 0 ? Ask(instrument) : Bid(instrument));
                else
                    m_orders.Add(book);
                result["lastTransactionID"] = m_lastId;
                Answer(ctx, 201, result);
            }
        }

        void Candles(HttpListenerContext ctx, string instrument)
        {
            if (!m_mid.ContainsKey(instrument))
            {
                Answer(ctx, 400, new { errorMessage = "Invalid value specified for 'instrument'" });
                return;
            }
            string granularity = ctx.Request.QueryString["granularity"] ?? "M1";
            string fmt = ctx.Request.QueryString["price"] ?? "M";
            int count = int.Parse(ctx.Request.QueryString["count"] ?? "500");
            DateTime to = DateTime.Parse(ctx.Request.QueryString["to"] ?? DateTime.UtcNow.ToString("o"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            // Only D and H1 get their own span; every other granularity, such as M5 or H4, is
            // served as one-minute candles, unlike OANDA.
            TimeSpan step = granularity == "D" ? TimeSpan.FromDays(1) : granularity == "H1" ? TimeSpan.FromHours(1) : TimeSpan.FromMinutes(1);
            // At most 50 candles come back however large count is, while OANDA returns up to count
            // (at most 5000); a from parameter is ignored.
            long start = (to.Ticks / step.Ticks - Math.Min(count, 50)) * step.Ticks;
            var rnd = new Random((int)(start / step.Ticks) ^ instrument.GetHashCode());
            double price;
            lock (m_lock) price = m_mid[instrument];
            var candles = new List<object>();
            for (long t = start; t < to.Ticks; t += step.Ticks)
            {
                double o = price, c = Math.Round(price * (1 + (rnd.NextDouble() - 0.5) * 0.002), 5);
                double h = Math.Max(o, c) * 1.0003, l = Math.Min(o, c) * 0.9997;
                Func<double, object> ohlc = k => new { o = Price(o * k), h = Price(h * k), l = Price(l * k), c = Price(c * k) };
                // Every candle is marked complete, including the latest, which OANDA reports as
                // incomplete while it is still forming.
                var candle = new Dictionary<string, object> { { "time", Time(new DateTime(t, DateTimeKind.Utc)) }, { "volume", 10 + rnd.Next(90) }, { "complete", true } };
                if (fmt.Contains("M")) candle["mid"] = ohlc(1);
                if (fmt.Contains("A")) candle["ask"] = ohlc(1.00005);
                if (fmt.Contains("B")) candle["bid"] = ohlc(0.99995);
                candles.Add(candle);
                price = c;
            }
            Answer(ctx, 200, new { instrument, granularity, candles });
        }

        void PriceStream(HttpListenerContext ctx, string[] instruments)
        {
            Stream(ctx, n =>
            {
                var lines = new List<object>();
                lock (m_lock)
                    foreach (string i in instruments.Where(m_mid.ContainsKey))
                        lines.Add(new { type = "PRICE", instrument = i, time = Time(DateTime.UtcNow), tradeable = true,
                            bids = new[] { new { price = Bid(i), liquidity = 1000000 } }, asks = new[] { new { price = Ask(i), liquidity = 1000000 } },
                            closeoutBid = Bid(i), closeoutAsk = Ask(i) });
                // A heartbeat goes out on every fifth 200 ms tick, about once a second, where
                // OANDA's streams send one every five seconds.
                if (n % 5 == 0)
                    lines.Add(new { type = "HEARTBEAT", time = Time(DateTime.UtcNow) });
                return lines;
            });
        }

        void TransactionStream(HttpListenerContext ctx)
        {
            long sent;
            lock (m_lock) sent = m_lastId;
            Stream(ctx, n =>
            {
                var lines = new List<object>();
                lock (m_lock)
                {
                    lines.AddRange(m_transactions.Where(t => (long)t["id"] > sent));
                    sent = m_lastId;
                    // As in the price stream, a heartbeat goes out about once a second rather than
                    // OANDA's every five seconds.
                    if (n % 5 == 0)
                        lines.Add(new { type = "HEARTBEAT", lastTransactionID = m_lastId, time = Time(DateTime.UtcNow) });
                }
                return lines;
            });
        }

        void Stream(HttpListenerContext ctx, Func<int, List<object>> next)
        {
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = "application/octet-stream";
            ctx.Response.SendChunked = true;
            try
            {
                for (int n = 0; !m_stopped; n++)
                {
                    var text = new StringBuilder();
                    foreach (object line in next(n))
                        text.Append(Json.Serialize(line)).Append('\n');
                    if (text.Length > 0)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(text.ToString());
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                        ctx.Response.OutputStream.Flush();
                    }
                    Thread.Sleep(200);
                }
            }
            catch (Exception) { }
            try { ctx.Response.Close(); } catch (Exception) { }
        }

        static void Answer(HttpListenerContext ctx, int status, object body)
        {
            byte[] data = Encoding.UTF8.GetBytes(Json.Serialize(body));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>OandaV20Server [PORT]: serves until Enter.</summary>
        public static void Main(string[] args)
        {
            using (var server = new Server(args.Length > 0 ? int.Parse(args[0]) : FreePort()))
            {
                server.Start();
                Console.WriteLine("OANDA v20 stand-in on " + server.Url + " (set OANDA_V20_URL=" + server.Url + "); Enter stops it");
                Console.ReadLine();
            }
        }
    }
}
