// Stand-in for the Poloniex public API (legacy): GET /public?command=returnTicker|returnChartData|returnTradeHistory
// and the push stream on the same port (ws://, {"command":"subscribe","channel":PAIR} -> [pairId, seq, [["i",...]]],
// then "o"/"t" items as the simulated market moves, [1010] heartbeats). Reached through POLONIEX_API_URL / POLONIEX_WS_URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace PoloniexApiServer
{
    public sealed class ApiServer : IDisposable
    {
        readonly HttpServer m_http;
        readonly Timer m_timer;
        readonly Dictionary<string, HashSet<StreamSession>> m_subscribers = new Dictionary<string, HashSet<StreamSession>>();
        int m_ticks;

        public readonly Market Market;
        public int Port { get; private set; }
        public string ApiUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string StreamUrl { get { return "ws://127.0.0.1:" + Port; } }

        /// <summary>port 0: a free loopback port. intervalMs: time between market events of each pair.</summary>
        public ApiServer(int port = 0, int intervalMs = 500)
        {
            Market = new Market();
            Port = port != 0 ? port : FreePort();
            m_http = new HttpServer(IPAddress.Loopback, Port);
            m_http.OnGet += OnGet;
            m_http.AddWebSocketService("/", () => new StreamSession(this));
            m_http.Start();
            m_timer = new Timer(_ => OnTimer(), null, intervalMs, intervalMs);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            m_timer.Dispose();
            m_http.Stop();
        }

        void OnGet(object sender, HttpRequestEventArgs e)
        {
            var query = e.Request.QueryString;
            string body;
            int status = 200;
            lock (Market)
            {
                var pair = Market.Find(query["currencyPair"]);
                long start = (long)Num(query["start"], 0), end = (long)Num(query["end"], 9999999999);
                switch (e.Request.Url.AbsolutePath == "/public" ? query["command"] : null)
                {
                    case "returnTicker":
                        body = JsonConvert.SerializeObject(Market.Pairs.ToDictionary(p => p.Name, p => Market.Ticker(p)));
                        break;
                    case "returnChartData":
                        int period = (int)Num(query["period"], 0);
                        body = pair == null || !new[] { 300, 900, 1800, 7200, 14400, 86400 }.Contains(period)
                            ? "{\"error\":\"Invalid currency pair or period.\"}"
                            : JsonConvert.SerializeObject(Market.ChartData(pair, start, end, period));
                        break;
                    case "returnTradeHistory":
                        body = pair == null ? "{\"error\":\"Invalid currency pair.\"}"
                            : JsonConvert.SerializeObject(Market.TradeHistory(pair, start, end, 1000).Select(t => new Dictionary<string, object>
                            {
                                { "globalTradeID", t.Id }, { "tradeID", t.Id },
                                { "date", t.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) },
                                { "type", t.Side == 1 ? "buy" : "sell" }, { "rate", Market.Num(t.Rate) }, { "amount", Market.Num(t.Amount) },
                                { "total", Market.Num(Math.Round(t.Rate * t.Amount, 8)) },
                            }));
                        break;
                    default:
                        status = 400;
                        body = "{\"error\":\"Invalid command.\"}";
                        break;
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            e.Response.StatusCode = status;
            e.Response.KeepAlive = false;
            e.Response.ContentType = "application/json";
            e.Response.ContentEncoding = Encoding.UTF8;
            e.Response.WriteContent(bytes);
        }

        static double Num(string text, double fallback)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        void OnTimer()
        {
            var frames = new List<KeyValuePair<StreamSession, string>>();
            lock (Market)
            {
                foreach (var pair in Market.Pairs)
                {
                    var items = Market.Next(pair);
                    HashSet<StreamSession> sessions;
                    if (m_subscribers.TryGetValue(pair.Name, out sessions) && sessions.Count > 0)
                    {
                        string frame = JsonConvert.SerializeObject(new object[] { pair.Id, ++pair.Seq, items });
                        frames.AddRange(sessions.Select(s => new KeyValuePair<StreamSession, string>(s, frame)));
                    }
                }
                if (++m_ticks % 2 == 0)
                    foreach (var session in m_subscribers.Values.SelectMany(s => s).Distinct())
                        frames.Add(new KeyValuePair<StreamSession, string>(session, "[1010]"));
            }
            foreach (var frame in frames) frame.Key.Push(frame.Value);
        }

        internal void Subscribe(StreamSession session, string channel, bool subscribe)
        {
            string reply;
            lock (Market)
            {
                var pair = Market.Find(channel);
                if (pair == null)
                {
                    reply = "{\"error\":\"Invalid channel.\"}";
                }
                else if (subscribe)
                {
                    HashSet<StreamSession> sessions;
                    if (!m_subscribers.TryGetValue(pair.Name, out sessions)) m_subscribers[pair.Name] = sessions = new HashSet<StreamSession>();
                    sessions.Add(session);
                    var book = new Dictionary<string, object>
                    {
                        { "currencyPair", pair.Name },
                        { "orderBook", new[] { pair.Asks.ToDictionary(l => Market.Num(l.Key), l => Market.Num(l.Value)),
                                               pair.Bids.Reverse().ToDictionary(l => Market.Num(l.Key), l => Market.Num(l.Value)) } },
                    };
                    reply = JsonConvert.SerializeObject(new object[] { pair.Id, ++pair.Seq, new[] { new object[] { "i", book } } });
                }
                else
                {
                    HashSet<StreamSession> sessions;
                    if (m_subscribers.TryGetValue(pair.Name, out sessions)) sessions.Remove(session);
                    reply = JsonConvert.SerializeObject(new object[] { pair.Id, 0 });
                }
            }
            session.Push(reply);
        }

        internal void Drop(StreamSession session)
        {
            lock (Market)
                foreach (var sessions in m_subscribers.Values) sessions.Remove(session);
        }
    }

    /// <summary>One client of the push stream.</summary>
    sealed class StreamSession : WebSocketBehavior
    {
        readonly ApiServer m_server;

        public StreamSession(ApiServer server) { m_server = server; }

        protected override void OnMessage(MessageEventArgs e)
        {
            try
            {
                var request = JObject.Parse(e.Data);
                string command = (string)request["command"];
                if (command == "subscribe" || command == "unsubscribe")
                    m_server.Subscribe(this, (string)request["channel"], command == "subscribe");
            }
            catch (JsonException)
            {
                Send("{\"error\":\"Invalid command.\"}");
            }
        }

        protected override void OnClose(CloseEventArgs e) { m_server.Drop(this); }

        internal void Push(string frame)
        {
            try { if (State == WebSocketState.Open) Send(frame); }
            catch (Exception) { m_server.Drop(this); }
        }
    }
}
