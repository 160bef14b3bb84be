// Stand-in for the Bitfinex public API on 127.0.0.1: REST GET /v1/symbols, /v2/candles/trade:TF:tSYM/{hist|last},
// /v2/trades/tSYM/hist, and the websocket /ws/2 ({"event":"subscribe","channel":"trades"|"book","symbol":"tSYM"} ->
// "subscribed", snapshot, then "te"/"tu" trades and book levels as the simulated market moves, [chanId,"hb"]
// heartbeats; unsubscribe, ping; info 20051 asks clients to reconnect). Reached through BITFINEX_API_URL / BITFINEX_WS_URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace BitfinexApiServer
{
    public sealed class ApiServer : IDisposable
    {
        static readonly Dictionary<string, long> s_timeFrames = new Dictionary<string, long>
        {
            { "1m", 60000 }, { "5m", 300000 }, { "15m", 900000 }, { "30m", 1800000 }, { "1h", 3600000 }, { "3h", 10800000 },
            { "6h", 21600000 }, { "12h", 43200000 }, { "1D", 86400000 }, { "7D", 604800000 }, { "14D", 1209600000 },
        };

        readonly HttpServer m_http;
        readonly Timer m_timer;
        readonly List<StreamSession> m_sessions = new List<StreamSession>();
        int m_ticks;
        int m_chanId;

        public readonly Market Market;
        public int Port { get; private set; }
        public string ApiUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public string StreamUrl { get { return "ws://127.0.0.1:" + Port + "/ws/2"; } }
        /// <summary>REST requests served so far (by path).</summary>
        public readonly List<string> Requests = new List<string>();

        /// <summary>port 0: a free loopback port. intervalMs: time between market events of each pair.</summary>
        public ApiServer(int port = 0, int intervalMs = 500)
        {
            Market = new Market();
            Port = port != 0 ? port : FreePort();
            m_http = new HttpServer(IPAddress.Loopback, Port);
            m_http.OnGet += OnGet;
            m_http.AddWebSocketService("/ws/2", () => new StreamSession(this));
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
            string path = e.Request.Url.AbsolutePath;
            int status = 200;
            object body;
            lock (Market)
            {
                Requests.Add(path);
                Match m;
                long start = Num(query["start"], 0), end = Num(query["end"], Market.Mts(DateTime.UtcNow));
                int limit = (int)Math.Min(Num(query["limit"], 120), 10000);
                Pair pair;
                if (path == "/v1/symbols")
                    body = Market.Pairs.Select(p => p.Name.ToLowerInvariant()).ToList();
                else if ((m = Regex.Match(path, "^/v2/candles/trade:([0-9]+[mhDM]):t([A-Z]+)/(hist|last)$")).Success
                         && s_timeFrames.ContainsKey(m.Groups[1].Value) && (pair = Market.Find(m.Groups[2].Value)) != null)
                {
                    var candles = Market.Candles(pair, s_timeFrames[m.Groups[1].Value], start, end, limit);
                    body = m.Groups[3].Value == "hist" ? candles : (object)Market.Candles(pair, s_timeFrames[m.Groups[1].Value], 0, long.MaxValue, 1).FirstOrDefault();
                }
                else if ((m = Regex.Match(path, "^/v2/trades/t([A-Z]+)/hist$")).Success && (pair = Market.Find(m.Groups[1].Value)) != null)
                    body = Market.TradeHistory(pair, start, end, limit);
                else
                {
                    status = 500;
                    body = new object[] { "error", 10020, "symbol: invalid" };
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body ?? new object[0]));
            e.Response.StatusCode = status;
            e.Response.KeepAlive = false;
            e.Response.ContentType = "application/json";
            e.Response.ContentEncoding = Encoding.UTF8;
            e.Response.WriteContent(bytes);
        }

        static long Num(string text, long fallback)
        {
            long value;
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        void OnTimer()
        {
            var frames = new List<KeyValuePair<StreamSession, string>>();
            lock (Market)
            {
                bool heartbeat = ++m_ticks % 10 == 0;
                foreach (var pair in Market.Pairs)
                {
                    var ev = Market.Next(pair);
                    foreach (var session in m_sessions)
                        foreach (var channel in session.Channels.Where(c => c.Value.Key == pair))
                        {
                            int id = channel.Key;
                            if (channel.Value.Value == "trades" && ev.Trade != null)
                            {
                                var trade = new object[] { ev.Trade.Id, ev.Trade.Mts, ev.Trade.Amount, ev.Trade.Price };
                                frames.Add(Frame(session, new object[] { id, "te", trade }));
                                frames.Add(Frame(session, new object[] { id, "tu", trade }));
                            }
                            else if (channel.Value.Value == "book")
                                frames.AddRange(ev.Levels.Select(l => Frame(session, new object[] { id, l })));
                            if (heartbeat)
                                frames.Add(Frame(session, new object[] { id, "hb" }));
                        }
                }
            }
            foreach (var frame in frames) frame.Key.Push(frame.Value);
        }

        static KeyValuePair<StreamSession, string> Frame(StreamSession session, object message)
        {
            return new KeyValuePair<StreamSession, string>(session, JsonConvert.SerializeObject(message));
        }

        /// <summary>Info 20051 ("Stopping. Please try to reconnect") to every client, as Bitfinex does before a restart.</summary>
        public void AskToReconnect()
        {
            List<StreamSession> sessions;
            lock (Market) sessions = m_sessions.ToList();
            foreach (var session in sessions)
                session.Push("{\"event\":\"info\",\"code\":20051,\"msg\":\"Stopping. Please try to reconnect\"}");
        }

        internal void Open(StreamSession session)
        {
            lock (Market) m_sessions.Add(session);
            session.Push("{\"event\":\"info\",\"version\":2,\"platform\":{\"status\":1}}");
        }

        internal void Drop(StreamSession session)
        {
            lock (Market) m_sessions.Remove(session);
        }

        internal void OnEvent(StreamSession session, JObject request)
        {
            var replies = new List<object>();
            lock (Market)
            {
                switch ((string)request["event"])
                {
                    case "subscribe":
                        string channel = (string)request["channel"], symbol = (string)request["symbol"] ?? "";
                        var pair = symbol.StartsWith("t") ? Market.Find(symbol.Substring(1)) : null;
                        if (pair == null || (channel != "trades" && channel != "book"))
                        {
                            replies.Add(new { @event = "error", msg = pair == null ? "symbol: invalid" : "channel: unknown", code = 10300, channel, symbol });
                            break;
                        }
                        int id = ++m_chanId;
                        session.Channels[id] = new KeyValuePair<Pair, string>(pair, channel);
                        if (channel == "trades")
                        {
                            replies.Add(new { @event = "subscribed", channel, chanId = id, symbol, pair = pair.Name });
                            replies.Add(new object[] { id, Market.TradeHistory(pair, 0, long.MaxValue, 30) });
                        }
                        else
                        {
                            replies.Add(new { @event = "subscribed", channel, chanId = id, symbol, prec = "P0", freq = "F0", len = "25", pair = pair.Name });
                            replies.Add(new object[] { id, Market.Book(pair) });
                        }
                        break;
                    case "unsubscribe":
                        int chanId = (int?)request["chanId"] ?? 0;
                        replies.Add(session.Channels.Remove(chanId)
                            ? (object)new { @event = "unsubscribed", status = "OK", chanId }
                            : new { @event = "error", msg = "unsubscribe: invalid", code = 10400 });
                        break;
                    case "ping":
                        replies.Add(new { @event = "pong", ts = Market.Mts(DateTime.UtcNow), cid = (long?)request["cid"] ?? 0 });
                        break;
                    default:
                        replies.Add(new { @event = "error", msg = "unknown event", code = 10000 });
                        break;
                }
            }
            foreach (var reply in replies) session.Push(JsonConvert.SerializeObject(reply));
        }
    }

    /// <summary>One client of ws/2 and its channels (chanId -> pair, channel name).</summary>
    sealed class StreamSession : WebSocketBehavior
    {
        readonly ApiServer m_server;
        internal readonly Dictionary<int, KeyValuePair<Pair, string>> Channels = new Dictionary<int, KeyValuePair<Pair, string>>();

        public StreamSession(ApiServer server) { m_server = server; }

        protected override void OnOpen() { m_server.Open(this); }

        protected override void OnMessage(MessageEventArgs e)
        {
            try
            {
                m_server.OnEvent(this, JObject.Parse(e.Data));
            }
            catch (JsonException)
            {
                Push("{\"event\":\"error\",\"msg\":\"invalid message\",\"code\":10000}");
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
