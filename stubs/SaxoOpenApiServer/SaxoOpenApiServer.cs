// Stand-in for SAXO Bank's OpenAPI on 127.0.0.1 (gateway.saxobank.com/{sim/}openapi REST, streaming.saxobank.com
// streamingws authorize/connect, the logonvalidation.net OAuth sign-in), all on one port: one client with two accounts,
// three instruments whose prices move with time, minute and day bars, orders that fill at the market or when the price
// reaches them, net positions and balances that change with the fills. Subscriptions answer {ContextId, ReferenceId,
// Snapshot}; their data then goes out on the context's WebSocket in SAXO's binary frames (8-byte message id, 2 reserved
// bytes, 1-byte reference id length, reference id, 1-byte payload format, 4-byte payload length, UTF-8 JSON payload),
// with _heartbeat control messages. Access tokens expire after TokenLifetime seconds; a context whose token expires before
// a PUT streamingws/authorize renews it gets the _disconnect control message and is closed.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SaxoOpenApiServer
{
    public class Server : IDisposable
    {
        public const string CLIENT_KEY = "Ck7qZ1x9";
        public const long CLIENT_ID = 9001234;
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        class Instrument
        {
            public long Uic; public string Symbol, AssetType, Description, Currency, ExchangeId; public int Decimals; public double TickSize, Base, Spread;
        }
        class Account { public string Id, Key, Currency, Name; public double Cash; }
        class Order
        {
            public long Id; public Account Account; public Instrument Instr; public bool Buy; public double Amount, Price, StopLimitPrice, Filled, FillPrice;
            public string Type, Duration, Expiry, Status; public DateTime Time;
        }
        class Position { public Account Account; public Instrument Instr; public double Amount, AvgPrice; public DateTime Opened; }
        class Subscription { public string Context, Ref, Kind, AssetType, AccountKey; public long[] Uics; public bool Sent; }

        readonly List<Instrument> m_instruments = new List<Instrument>
        {
            new Instrument { Uic = 21, Symbol = "EURUSD", AssetType = "FxSpot", Description = "Euro/US Dollar", Currency = "USD", ExchangeId = "SBFX", Decimals = 4, TickSize = 0.00005, Base = 1.1, Spread = 0.0002 },
            new Instrument { Uic = 42, Symbol = "USDJPY", AssetType = "FxSpot", Description = "US Dollar/Japanese Yen", Currency = "JPY", ExchangeId = "SBFX", Decimals = 2, TickSize = 0.005, Base = 150, Spread = 0.02 },
            new Instrument { Uic = 211, Symbol = "AAPL:xnas", AssetType = "Stock", Description = "Apple Inc.", Currency = "USD", ExchangeId = "NASDAQ", Decimals = 2, TickSize = 0.01, Base = 190, Spread = 0.04 },
        };
        readonly List<Account> m_accounts = new List<Account>
        {
            new Account { Id = "9001234", Key = "Ak1Usd9", Currency = "USD", Name = "Default USD", Cash = 100000 },
            new Account { Id = "9001234-EUR", Key = "Ak2Eur7", Currency = "EUR", Name = "Margin EUR", Cash = 50000 },
        };
        readonly string[][] m_exchanges = { new[] { "SBFX", "Saxo Bank FX", "DK" }, new[] { "NASDAQ", "NASDAQ", "US" }, new[] { "NYSE", "New York Stock Exchange", "US" },
            new[] { "XETR", "Xetra", "DE" }, new[] { "LSE", "London Stock Exchange", "GB" } };
        readonly List<Order> m_orders = new List<Order>();
        readonly List<Position> m_positions = new List<Position>();
        readonly List<Subscription> m_subscriptions = new List<Subscription>();
        readonly Dictionary<string, Stream> m_streams = new Dictionary<string, Stream>();
        readonly Dictionary<string, string> m_codes = new Dictionary<string, string>();
        readonly Dictionary<string, DateTime> m_tokens = new Dictionary<string, DateTime>();   // access token -> expiry
        readonly Dictionary<string, string> m_refreshTokens = new Dictionary<string, string>();
        readonly object m_lock = new object();
        readonly HttpServer m_http;
        readonly string m_user, m_password;
        string m_netting = "EndOfDay";
        long m_lastOrderId = 49000000, m_messageId;
        int m_closedPositions, m_tick;
        Timer m_timer;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>Seconds an access token lives (expires_in; the setting SAXO_TOKEN_LIFETIME); its refresh token twice that.</summary>
        public int TokenLifetime = int.Parse(Environment.GetEnvironmentVariable("SAXO_TOKEN_LIFETIME") ?? "1200", Inv);

        public Server(int port, string user, string password)
        {
            Port = port;
            m_user = user;
            m_password = password;
            m_http = new HttpServer(IPAddress.Loopback, port);
            foreach (string prefix in new[] { "/sim/openapi/streamingws/connect", "/openapi/streamingws/connect" })
                m_http.AddWebSocketService<Stream>(prefix, s => s.Server = this);
            m_http.OnGet += (s, e) => Handle(e);
            m_http.OnPost += (s, e) => Handle(e);
            m_http.OnPut += (s, e) => Handle(e);
            m_http.OnPatch += (s, e) => Handle(e);
            m_http.OnDelete += (s, e) => Handle(e);
        }

        public void Start()
        {
            m_http.Start();
            m_timer = new Timer(delegate { OnTimer(); }, null, 1000, 1000);
        }

        public void Dispose()
        {
            if (m_timer != null) m_timer.Dispose();
            try { m_http.Stop(); } catch (Exception) { }
        }

        // ---- the market: a mid price that moves with time, bid/ask around it
        static double Wave(Instrument i, double minutes)
        {
            double n = Math.Sin(minutes * 12.9898 + i.Uic) * 43758.5453;
            return i.Base * (1 + 0.002 * Math.Sin(minutes / 37.0 + i.Uic) + 0.0008 * Math.Sin(minutes / 5.3) + 0.0002 * (n - Math.Floor(n) - 0.5));
        }
        double Mid(Instrument i, DateTime utc) { return Math.Round(Wave(i, (utc - new DateTime(2020, 1, 1)).TotalMinutes), i.Decimals + 1); }
        double Mid(Instrument i) { return Mid(i, DateTime.UtcNow); }
        double Ask(Instrument i) { return Math.Round(Mid(i) + i.Spread / 2, i.Decimals + 1); }
        double Bid(Instrument i) { return Math.Round(Mid(i) - i.Spread / 2, i.Decimals + 1); }

        Dictionary<string, object> Bar(Instrument i, DateTime start, int minutes)
        {
            double open = Mid(i, start), close = Mid(i, start.AddMinutes(minutes)), high = Math.Max(open, close), low = Math.Min(open, close);
            for (int k = 1; k < 4; k++)
            {
                double p = Mid(i, start.AddMinutes(minutes * k / 4.0));
                high = Math.Max(high, p);
                low = Math.Min(low, p);
            }
            var bar = new Dictionary<string, object> { { "Time", Date(start) } };
            if (i.AssetType == "Stock")
            {
                bar["Open"] = open; bar["High"] = high; bar["Low"] = low; bar["Close"] = close;
                bar["Volume"] = 1000 + (long)(Math.Abs(close - open) * 1e5 / i.Base) % 5000;
            }
            else
            {
                double h = i.Spread / 2;
                bar["OpenAsk"] = open + h; bar["HighAsk"] = high + h; bar["LowAsk"] = low + h; bar["CloseAsk"] = close + h;
                bar["OpenBid"] = open - h; bar["HighBid"] = high - h; bar["LowBid"] = low - h; bar["CloseBid"] = close - h;
            }
            return bar;
        }

        // Count bars of horizon minutes up to time (Mode=UpTo), oldest first; the last is the bar in progress.
        List<Dictionary<string, object>> Bars(Instrument i, int horizon, int count, DateTime upTo)
        {
            DateTime last = new DateTime(upTo.Ticks - upTo.Ticks % TimeSpan.FromMinutes(horizon).Ticks, DateTimeKind.Utc);
            if (last > DateTime.UtcNow) last = new DateTime(DateTime.UtcNow.Ticks - DateTime.UtcNow.Ticks % TimeSpan.FromMinutes(horizon).Ticks, DateTimeKind.Utc);
            return Enumerable.Range(0, count).Reverse().Select(k => Bar(i, last.AddMinutes(-k * horizon), horizon)).ToList();
        }

        static string Date(DateTime utc) { return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", Inv); }

        Instrument Find(long uic, string assetType)
        {
            return m_instruments.FirstOrDefault(i => i.Uic == uic && (assetType == null || i.AssetType.Equals(assetType, StringComparison.OrdinalIgnoreCase)));
        }

        // ---- HTTP
        class Reply { public int Status = 200; public object Body; public string Location; }

        void Handle(HttpRequestEventArgs e)
        {
            var req = e.Request;
            var res = e.Response;
            Reply reply;
            string body = "";
            if (req.InputStream != null)
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
            NameValueCollection query = HttpUtility.ParseQueryString(req.Url.Query);
            string path = req.Url.AbsolutePath;
            try
            {
                lock (m_lock)
                    reply = Route(req.HttpMethod, path, query, body, req.Headers["Authorization"]);
            }
            catch (Exception ex)
            {
                reply = new Reply { Status = 500, Body = new Dictionary<string, object> { { "ErrorCode", "InternalServerError" }, { "Message", ex.Message } } };
            }
            res.StatusCode = reply.Status;
            if (reply.Location != null)
                res.Headers["Location"] = reply.Location;
            byte[] data = reply.Body == null ? new byte[0] : Encoding.UTF8.GetBytes(reply.Body as string ?? Json.Serialize(reply.Body));
            res.ContentType = reply.Body is string && ((string)reply.Body).StartsWith("<") ? "text/html" : "application/json; charset=utf-8";
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }

        static Reply Error(int status, string code, string message)
        {
            return new Reply { Status = status, Body = new Dictionary<string, object> { { "ErrorCode", code }, { "Message", message } } };
        }

        static Reply OrderError(int status, string code, string message)
        {
            return new Reply { Status = status, Body = new Dictionary<string, object> { { "ErrorInfo", new Dictionary<string, object> { { "ErrorCode", code }, { "Message", message } } } } };
        }

        bool Authorized(string authorization)
        {
            return Token(authorization) != null;
        }

        /// <summary>The bearer token of an Authorization value while it lives, else null.</summary>
        string Token(string authorization)
        {
            if (authorization == null) return null;
            string[] parts = authorization.Split(new[] { ' ' }, 2);
            return parts.Length == 2 && parts[0].Equals("Bearer", StringComparison.OrdinalIgnoreCase) && Live(parts[1].Trim()) ? parts[1].Trim() : null;
        }

        bool Live(string token)
        {
            DateTime expiry;
            return token != null && m_tokens.TryGetValue(token, out expiry) && expiry > DateTime.UtcNow;
        }

        Reply Route(string method, string path, NameValueCollection query, string body, string authorization)
        {
            if (path == "/authorize" || path == "/token")
                return OAuth(method, path, query, body);
            string rest = path.StartsWith("/sim/openapi/") ? path.Substring(13) : path.StartsWith("/openapi/") ? path.Substring(9) : null;
            if (rest == null)
                return Error(404, "NotFound", "No such resource");
            if (!Authorized(authorization))
                return Error(401, "Unauthorized", "Authorization token is missing or not valid");
            string[] seg = rest.TrimEnd('/').Split('/');
            string route = method + " " + string.Join("/", seg.Take(3));
            string baseUrl = Url + path.Substring(0, path.Length - rest.Length);

            if (seg.Length == 6 && seg[3] == "subscriptions" && method == "DELETE")
            {
                m_subscriptions.RemoveAll(s => s.Context == seg[4] && s.Ref == seg[5]);
                return new Reply { Status = 202 };
            }
            if (seg.Length == 4 && seg[3] == "subscriptions" && method == "POST")
                return Subscribe(string.Join("/", seg.Take(3)), body);
            switch (route)
            {
                case "GET root/v1/user":
                    return Ok(new Dictionary<string, object> { { "ClientId", CLIENT_ID }, { "UserId", CLIENT_ID + 1 }, { "UserKey", "Uk" + CLIENT_ID }, { "Name", m_user } });
                case "GET port/v1/clients":
                    return Ok(Client());
                case "PATCH root/v1/sessions":
                    return new Reply { Status = 202 };
                case "PATCH port/v1/clients":
                    var patch = Json.Deserialize<Dictionary<string, object>>(body);
                    if (patch != null && patch.ContainsKey("NewPositionNettingMode")) m_netting = (string)patch["NewPositionNettingMode"];
                    return new Reply { Status = 204 };
                case "GET port/v1/accounts":
                    if (seg.Length == 4)
                    {
                        Account a = m_accounts.FirstOrDefault(x => x.Key == seg[3]);
                        return a == null ? Error(404, "NotFound", "Account not found") : Ok(AccountJson(a));
                    }
                    return Ok(new Dictionary<string, object> { { "Data", m_accounts.Select(AccountJson).ToArray() } });
                case "GET port/v1/orders":
                    if (seg.Length == 5)
                    {
                        var o = m_orders.Where(x => x.Id.ToString(Inv) == seg[4]).Select(OrderJson).ToArray();
                        return Ok(new Dictionary<string, object> { { "Data", o }, { "__count", o.Length } });
                    }
                    return Page(baseUrl + "port/v1/orders/", query, m_orders.Where(o => o.Status == "Working").Select(OrderJson).ToList());
                case "GET port/v1/netpositions":
                    return Page(baseUrl + "port/v1/netpositions/", query, m_positions.Select(PositionJson).ToList());
                case "GET ref/v1/exchanges":
                    return Page(baseUrl + "ref/v1/exchanges/", query, m_exchanges.Select(x => (object)new Dictionary<string, object> {
                        { "ExchangeId", x[0] }, { "Name", x[1] }, { "CountryCode", x[2] }, { "Mic", x[0] }, { "AllDay", x[0] == "SBFX" } }).ToList());
                case "GET ref/v1/instruments":
                    if (seg.Length == 3)
                    {
                        string[] types = (query["AssetTypes"] ?? "").Split(',');
                        string keywords = query["Keywords"];
                        return Page(baseUrl + "ref/v1/instruments/", query, m_instruments
                            .Where(i => types.Contains(i.AssetType) && (keywords == null || (i.Symbol + " " + i.Description).IndexOf(keywords, StringComparison.OrdinalIgnoreCase) >= 0))
                            .Select(i => (object)new Dictionary<string, object> { { "Identifier", i.Uic }, { "Symbol", i.Symbol }, { "Description", i.Description },
                                { "AssetType", i.AssetType }, { "ExchangeId", i.ExchangeId }, { "CurrencyCode", i.Currency } }).ToList());
                    }
                    if (seg[3] == "details" && seg.Length == 6)
                    {
                        Instrument i = Find(long.Parse(seg[4], Inv), seg[5]);
                        return i == null ? Error(404, "IllegalInstrumentId", "Instrument is not found") : Ok(Details(i));
                    }
                    if (seg[3] == "details")
                    {
                        string[] types = (query["AssetTypes"] ?? "").Split(',');
                        var uics = (query["Uics"] ?? "").Split(',').Where(u => u != "").Select(u => long.Parse(u, Inv)).ToList();
                        return Page(baseUrl + "ref/v1/instruments/details/", query, m_instruments
                            .Where(i => uics.Contains(i.Uic) && types.Contains(i.AssetType)).Select(Details).ToList());
                    }
                    break;
                case "GET chart/v1/charts":
                    {
                        Instrument i = Find(long.Parse(query["Uic"] ?? "0", Inv), query["AssetType"]);
                        if (i == null) return Error(404, "IllegalInstrumentId", "Instrument is not found");
                        DateTime time = DateTime.Parse(query["Time"], Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                        int count = Math.Min(1200, int.Parse(query["Count"] ?? "1200", Inv));
                        return Ok(new Dictionary<string, object> { { "Data", Bars(i, int.Parse(query["Horizon"], Inv), count, time) } });
                    }
                case "POST trade/v2/orders":
                    return Place(Json.Deserialize<Dictionary<string, object>>(body));
                case "PATCH trade/v2/orders":
                    return Modify(Json.Deserialize<Dictionary<string, object>>(body));
                case "DELETE trade/v2/orders":
                    return Cancel(seg[3].Split(','), query["AccountKey"]);
                case "PUT streamingws/authorize":
                    Stream stream;
                    if (m_streams.TryGetValue(query["contextid"] ?? "", out stream))
                        stream.Token = Token(authorization);
                    return new Reply { Status = 202 };
            }
            return Error(404, "NotFound", "No such resource: " + method + " " + rest);
        }

        static Reply Ok(object body) { return new Reply { Body = body }; }

        // SAXO paging: $top/$skip, __count and a __next link while more follow.
        static Reply Page(string url, NameValueCollection query, List<object> all)
        {
            int top = int.Parse(query["$top"] ?? "1000", Inv), skip = int.Parse(query["$skip"] ?? "0", Inv);
            var page = new Dictionary<string, object> { { "__count", all.Count }, { "Data", all.Skip(skip).Take(top).ToArray() } };
            if (skip + top < all.Count)
            {
                var next = HttpUtility.ParseQueryString("");
                next.Add(query);
                next["$skip"] = (skip + top).ToString(Inv);
                page["__next"] = url + "?" + next.ToString().Replace("%24", "$");
            }
            return Ok(page);
        }

        Dictionary<string, object> Client()
        {
            return new Dictionary<string, object> { { "ClientId", CLIENT_ID }, { "ClientKey", CLIENT_KEY }, { "DefaultAccountId", m_accounts[0].Id },
                { "DefaultAccountKey", m_accounts[0].Key }, { "DefaultCurrency", "USD" }, { "Name", m_user }, { "PositionNettingMode", m_netting } };
        }

        object AccountJson(Account a)
        {
            return new Dictionary<string, object> { { "AccountId", a.Id }, { "AccountKey", a.Key }, { "AccountType", "Normal" }, { "ClientKey", CLIENT_KEY },
                { "Currency", a.Currency }, { "DisplayName", a.Name } };
        }

        object Details(Instrument i)
        {
            return new Dictionary<string, object> { { "Uic", i.Uic }, { "Symbol", i.Symbol }, { "Description", i.Description }, { "AssetType", i.AssetType },
                { "CurrencyCode", i.Currency }, { "Exchange", new Dictionary<string, object> { { "ExchangeId", i.ExchangeId } } },
                { "Format", new Dictionary<string, object> { { "Decimals", i.Decimals }, { "OrderDecimals", i.Decimals }, { "Format", i.AssetType == "FxSpot" ? "AllowDecimalPips" : "Normal" } } },
                { "TickSize", i.TickSize }, { "SupportedOrderTypes", new[] { "Market", "Limit", "Stop", "StopLimit" } } };
        }

        // ---- OAuth: the login form posts the user's credentials; a known user is redirected with a code, the code buys tokens
        Reply OAuth(string method, string path, NameValueCollection query, string body)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(body ?? "");
            if (path == "/authorize")
            {
                NameValueCollection p = method == "POST" ? form : query;
                string redirect = p["redirect_uri"], state = p["state"];
                if (string.IsNullOrEmpty(redirect) || p["response_type"] != "code")
                    return Error(400, "invalid_request", "response_type=code and redirect_uri are required");
                if (method == "GET")
                    return Ok("<html><body><form method=\"post\" action=\"/authorize\"><input name=\"UserId\"/><input name=\"Password\" type=\"password\"/></form></body></html>");
                string sep = redirect.Contains("?") ? "&" : "?";
                if (p["UserId"] != m_user || p["Password"] != m_password)
                    return new Reply { Status = 302, Location = redirect + sep + "error=access_denied&state=" + HttpUtility.UrlEncode(state) };
                string code = Guid.NewGuid().ToString("N");
                m_codes[code] = redirect;
                return new Reply { Status = 302, Location = redirect + sep + "code=" + code + "&state=" + HttpUtility.UrlEncode(state) };
            }
            if (method != "POST")
                return Error(405, "invalid_request", "POST only");
            string grant = form["grant_type"];
            if (grant == "authorization_code" && form["code"] != null && m_codes.Remove(form["code"]))
                return Ok(NewTokens());
            string refresh = form["refresh_token"];
            if (grant == "refresh_token" && refresh != null && m_refreshTokens.ContainsKey(refresh)
                && m_tokens[m_refreshTokens[refresh]].AddSeconds(TokenLifetime) > DateTime.UtcNow)
            {
                m_refreshTokens.Remove(refresh);
                return Ok(NewTokens());
            }
            return Error(400, "invalid_grant", "The code or refresh token is not valid");
        }

        object NewTokens()
        {
            string access = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('='), refresh = Guid.NewGuid().ToString("N");
            m_tokens[access] = DateTime.UtcNow.AddSeconds(TokenLifetime);
            m_refreshTokens[refresh] = access;
            return new Dictionary<string, object> { { "access_token", access }, { "token_type", "Bearer" }, { "expires_in", TokenLifetime },
                { "refresh_token", refresh }, { "refresh_token_expires_in", TokenLifetime * 2 } };
        }

        // ---- subscriptions
        Reply Subscribe(string resource, string body)
        {
            var request = Json.Deserialize<Dictionary<string, object>>(body);
            var args = request.ContainsKey("Arguments") ? (Dictionary<string, object>)request["Arguments"] : new Dictionary<string, object>();
            var sub = new Subscription { Context = (string)request["ContextId"], Ref = (string)request["ReferenceId"], Kind = resource,
                AssetType = args.ContainsKey("AssetType") ? (string)args["AssetType"] : null, AccountKey = args.ContainsKey("AccountKey") ? (string)args["AccountKey"] : null };
            if (args.ContainsKey("Uic")) sub.Uics = new[] { Convert.ToInt64(args["Uic"], Inv) };
            if (args.ContainsKey("Uics")) sub.Uics = ((string)args["Uics"]).Split(',').Select(u => long.Parse(u, Inv)).ToArray();
            if (sub.AccountKey != null && !m_accounts.Any(a => a.Key == sub.AccountKey))
                return Error(400, "InvalidRequest", "Account key is not valid");
            object snapshot;
            switch (resource)
            {
                case "chart/v1/charts":
                    Instrument i = Find(sub.Uics[0], sub.AssetType);
                    if (i == null) return Error(404, "IllegalInstrumentId", "Instrument is not found");
                    snapshot = new Dictionary<string, object> { { "Data", Bars(i, 1, args.ContainsKey("Count") ? Convert.ToInt32(args["Count"], Inv) : 2, DateTime.UtcNow) } };
                    break;
                case "trade/v1/infoprices":
                    snapshot = new Dictionary<string, object> { { "Data", sub.Uics.Select(u => Find(u, sub.AssetType)).Where(x => x != null).Select(InfoPrice).ToArray() } };
                    break;
                case "ens/v1/activities":
                case "port/v1/closedpositions":
                    snapshot = new Dictionary<string, object> { { "Data", new object[0] } };
                    break;
                case "port/v1/orders":
                    snapshot = new Dictionary<string, object> { { "Data", m_orders.Where(o => o.Status == "Working").Select(OrderJson).ToArray() } };
                    break;
                case "port/v1/balances":
                    snapshot = Balance(m_accounts.First(a => a.Key == sub.AccountKey));
                    break;
                case "port/v1/netpositions":
                    snapshot = new Dictionary<string, object> { { "Data", m_positions.Where(p => sub.AccountKey == null || p.Account.Key == sub.AccountKey).Select(PositionJson).ToArray() } };
                    break;
                default:
                    return Error(404, "NotFound", "No such subscription resource");
            }
            m_subscriptions.RemoveAll(s => s.Context == sub.Context && s.Ref == sub.Ref);
            m_subscriptions.Add(sub);
            return new Reply { Status = 201, Body = new Dictionary<string, object> { { "ContextId", sub.Context }, { "ReferenceId", sub.Ref },
                { "State", "Active" }, { "InactivityTimeout", 30 }, { "RefreshRate", 300 }, { "Snapshot", snapshot } } };
        }

        object InfoPrice(Instrument i)
        {
            double mid = Mid(i), prev = Mid(i, DateTime.UtcNow.Date.AddMinutes(-1));
            return new Dictionary<string, object> { { "Uic", i.Uic }, { "AssetType", i.AssetType }, { "LastUpdated", Date(DateTime.UtcNow) },
                { "Quote", new Dictionary<string, object> { { "Ask", Ask(i) }, { "Bid", Bid(i) }, { "Mid", mid }, { "Amount", 100000 }, { "PriceTypeAsk", "Tradable" }, { "PriceTypeBid", "Tradable" } } },
                { "PriceInfo", new Dictionary<string, object> { { "High", Math.Max(mid, prev) }, { "Low", Math.Min(mid, prev) }, { "NetChange", Math.Round(mid - prev, i.Decimals + 1) },
                    { "PercentChange", Math.Round((mid - prev) / prev * 100, 3) } } },
                { "PriceInfoDetails", new Dictionary<string, object> { { "LastClose", prev }, { "Open", prev }, { "Volume", 1000 + m_tick } } },
                { "DisplayAndFormat", new Dictionary<string, object> { { "Symbol", i.Symbol }, { "Decimals", i.Decimals }, { "Currency", i.Currency } } } };
        }

        // ---- orders, fills, positions, balances
        Reply Place(Dictionary<string, object> o)
        {
            Account a = m_accounts.FirstOrDefault(x => x.Key == Str(o, "AccountKey"));
            if (a == null) return OrderError(400, "InvalidAccountKey", "Account key is not valid");
            Instrument i = Find(Convert.ToInt64(o["Uic"], Inv), Str(o, "AssetType"));
            if (i == null) return OrderError(400, "InstrumentNotFound", "Instrument is not found");
            double amount = Convert.ToDouble(o["Amount"], Inv);
            if (amount <= 0) return OrderError(400, "InvalidAmount", "Amount must be positive");
            var order = new Order { Id = ++m_lastOrderId, Account = a, Instr = i, Buy = Str(o, "BuySell") == "Buy", Amount = amount, Time = DateTime.UtcNow };
            string error = Apply(order, o);
            if (error != null) return OrderError(400, "InvalidPrice", error);
            order.Status = "Working";
            m_orders.Add(order);
            Activity(order, "Placed");
            if (order.Type == "Market") Fill(order, order.Buy ? Ask(i) : Bid(i));
            else CheckFill(order);
            return Ok(new Dictionary<string, object> { { "OrderId", order.Id.ToString(Inv) } });
        }

        // Order type, prices and duration of a request body; an error text when they do not fit.
        static string Apply(Order order, Dictionary<string, object> o)
        {
            order.Type = Str(o, "OrderType") == "StopIfTraded" ? "Stop" : Str(o, "OrderType");
            order.Price = o.ContainsKey("OrderPrice") ? Convert.ToDouble(o["OrderPrice"], Inv) : 0;
            order.StopLimitPrice = o.ContainsKey("StopLimitPrice") ? Convert.ToDouble(o["StopLimitPrice"], Inv) : 0;
            var duration = o.ContainsKey("OrderDuration") ? o["OrderDuration"] as Dictionary<string, object> : null;
            order.Duration = duration != null ? Str(duration, "DurationType") : "DayOrder";
            order.Expiry = duration != null ? Str(duration, "ExpirationDateTime") : null;
            if (order.Type != "Market" && order.Type != "Limit" && order.Type != "Stop" && order.Type != "StopLimit")
                return "Order type " + order.Type + " is not supported";
            if (order.Type != "Market" && order.Price <= 0)
                return "Order price is required";
            if (order.Type == "StopLimit" && order.StopLimitPrice <= 0)
                return "Stop limit price is required";
            return null;
        }

        static string Str(Dictionary<string, object> o, string name) { return o.ContainsKey(name) ? o[name] as string : null; }

        Reply Modify(Dictionary<string, object> o)
        {
            Order order = m_orders.FirstOrDefault(x => x.Id.ToString(Inv) == Str(o, "OrderId") && x.Account.Key == Str(o, "AccountKey"));
            if (order == null || order.Status != "Working") return OrderError(404, "OrderNotFound", "Order is not found or no longer working");
            var changed = new Order();
            string error = Apply(changed, o);
            if (error != null) return OrderError(400, "InvalidPrice", error);
            order.Type = changed.Type; order.Price = changed.Price; order.StopLimitPrice = changed.StopLimitPrice; order.Duration = changed.Duration; order.Expiry = changed.Expiry;
            if (o.ContainsKey("Amount")) order.Amount = Convert.ToDouble(o["Amount"], Inv);
            Activity(order, "Changed");
            if (order.Type == "Market") Fill(order, order.Buy ? Ask(order.Instr) : Bid(order.Instr));
            else CheckFill(order);
            return Ok(new Dictionary<string, object> { { "OrderId", order.Id.ToString(Inv) } });
        }

        Reply Cancel(string[] ids, string accountKey)
        {
            var cancelled = new List<object>();
            foreach (string id in ids)
            {
                Order order = m_orders.FirstOrDefault(x => x.Id.ToString(Inv) == id && x.Account.Key == accountKey && x.Status == "Working");
                if (order == null) continue;
                order.Status = "Cancelled";
                Activity(order, "Cancelled");
                OrderGone(order);
                cancelled.Add(new Dictionary<string, object> { { "OrderId", id } });
            }
            if (cancelled.Count == 0) return OrderError(404, "OrderNotFound", "Order is not found or no longer working");
            return Ok(new Dictionary<string, object> { { "Orders", cancelled } });
        }

        void CheckFill(Order order)
        {
            if (order.Status != "Working") return;
            Instrument i = order.Instr;
            double ask = Ask(i), bid = Bid(i), price = order.Buy ? ask : bid;
            switch (order.Type)
            {
                case "Limit":
                    if (order.Buy ? ask <= order.Price : bid >= order.Price) Fill(order, price);
                    break;
                case "Stop":
                    if (order.Buy ? ask >= order.Price : bid <= order.Price) Fill(order, price);
                    break;
                case "StopLimit":
                    if (order.Buy ? ask >= order.Price && ask <= order.StopLimitPrice : bid <= order.Price && bid >= order.StopLimitPrice) Fill(order, price);
                    break;
            }
        }

        void Fill(Order order, double price)
        {
            double qty = order.Amount - order.Filled;
            order.FillPrice = price;
            order.Filled = order.Amount;
            order.Status = "FinalFill";
            Position p = m_positions.FirstOrDefault(x => x.Account == order.Account && x.Instr == order.Instr);
            if (p == null) m_positions.Add(p = new Position { Account = order.Account, Instr = order.Instr, Opened = DateTime.UtcNow });
            double signed = order.Buy ? qty : -qty;
            if (p.Amount == 0 || Math.Sign(p.Amount) == Math.Sign(signed))
                p.AvgPrice = (p.AvgPrice * Math.Abs(p.Amount) + price * qty) / (Math.Abs(p.Amount) + qty);
            else
            {
                double closed = Math.Min(Math.Abs(p.Amount), qty);
                order.Account.Cash += ToAccount(order.Account, order.Instr, (price - p.AvgPrice) * closed * Math.Sign(p.Amount));
                if (qty > Math.Abs(p.Amount)) p.AvgPrice = price;
            }
            p.Amount += signed;
            Activity(order, "FinalFill", qty, price);
            OrderGone(order);
            if (p.Amount == 0)
            {
                m_positions.Remove(p);
                m_closedPositions++;
                Push("port/v1/netpositions", s => s.AccountKey == null || s.AccountKey == p.Account.Key, new[] { new Dictionary<string, object> {
                    { "NetPositionId", PositionId(p) }, { "__meta_deleted", true } } });
            }
            else
                Push("port/v1/netpositions", s => s.AccountKey == null || s.AccountKey == p.Account.Key, new[] { PositionJson(p) });
            PushBalance(order.Account);
        }

        double ToAccount(Account a, Instrument i, double amount)
        {
            double usd = i.Currency == "JPY" ? amount / Mid(m_instruments.First(x => x.Symbol == "USDJPY")) : amount;
            return a.Currency == "EUR" ? usd / Mid(m_instruments.First(x => x.Symbol == "EURUSD")) : usd;
        }

        double OpenPL(Position p)
        {
            double price = p.Amount > 0 ? Bid(p.Instr) : Ask(p.Instr);
            return ToAccount(p.Account, p.Instr, (price - p.AvgPrice) * p.Amount);
        }

        static string PositionId(Position p) { return p.Instr.Symbol + "__" + p.Instr.AssetType; }

        object PositionJson(Position p)
        {
            double price = p.Amount > 0 ? Bid(p.Instr) : Ask(p.Instr), pl = (price - p.AvgPrice) * p.Amount;
            return new Dictionary<string, object> { { "NetPositionId", PositionId(p) },
                { "NetPositionBase", new Dictionary<string, object> { { "AccountId", p.Account.Id }, { "Amount", p.Amount }, { "AssetType", p.Instr.AssetType },
                    { "CanBeClosed", true }, { "ClientId", CLIENT_ID.ToString(Inv) }, { "IsMarketOpen", true }, { "PositionsAccount", p.Account.Id }, { "Uic", p.Instr.Uic },
                    { "ValueDate", Date(p.Opened.Date.AddDays(2)) }, { "OpeningDirection", p.Amount > 0 ? "Buy" : "Sell" } } },
                { "NetPositionView", new Dictionary<string, object> { { "AverageOpenPrice", p.AvgPrice }, { "CalculationReliability", "Ok" }, { "CurrentPrice", price },
                    { "CurrentPriceType", p.Amount > 0 ? "Bid" : "Ask" }, { "Exposure", p.Amount * price }, { "ExposureCurrency", p.Instr.Currency },
                    { "ExposureInBaseCurrency", ToAccount(p.Account, p.Instr, p.Amount * price) }, { "PositionCount", 1 }, { "PositionsNotClosedCount", 1 },
                    { "ProfitLossOnTrade", Math.Round(pl, 2) }, { "ProfitLossOnTradeInBaseCurrency", Math.Round(ToAccount(p.Account, p.Instr, pl), 2) }, { "Status", "Open" },
                    { "TradeCostsTotal", 0.0 }, { "TradeCostsTotalInBaseCurrency", 0.0 } } } };
        }

        object Balance(Account a)
        {
            double pl = Math.Round(m_positions.Where(p => p.Account == a).Sum(p => OpenPL(p)), 2);
            return new Dictionary<string, object> { { "CalculationReliability", "Ok" }, { "CashBalance", Math.Round(a.Cash, 2) },
                { "CashAvailableForWithdrawal", Math.Round(a.Cash + Math.Min(pl, 0), 2) }, { "Currency", a.Currency }, { "CurrencyDecimals", 2 },
                { "NetEquityForMargin", Math.Round(a.Cash + pl, 2) }, { "TotalValue", Math.Round(a.Cash + pl, 2) }, { "UnrealizedMarginOpenProfitLoss", pl },
                { "UnrealizedMarginProfitLoss", pl }, { "UnrealizedPositionsValue", pl }, { "MarginAvailableForTrading", Math.Round(a.Cash + pl, 2) },
                { "OpenPositionsCount", m_positions.Count(p => p.Account == a) }, { "NetPositionsCount", m_positions.Count(p => p.Account == a) },
                { "ClosedPositionsCount", m_closedPositions }, { "OrdersCount", m_orders.Count(o => o.Account == a && o.Status == "Working") } };
        }

        void PushBalance(Account a)
        {
            Push("port/v1/balances", s => s.AccountKey == a.Key, Balance(a));
        }

        object OrderJson(Order o)
        {
            return new Dictionary<string, object> { { "OrderId", o.Id.ToString(Inv) }, { "AccountId", o.Account.Id }, { "AccountKey", o.Account.Key },
                { "ClientKey", CLIENT_KEY }, { "Amount", o.Amount }, { "AssetType", o.Instr.AssetType }, { "Uic", o.Instr.Uic }, { "BuySell", o.Buy ? "Buy" : "Sell" },
                { "OpenOrderType", o.Type }, { "OrderAmountType", "Quantity" }, { "Price", o.Price.ToString(Inv) },
                { "StopLimitPrice", o.StopLimitPrice.ToString(Inv) }, { "Status", o.Status }, { "OrderTime", Date(o.Time) },
                { "Duration", Duration(o) }, { "CurrentPrice", o.Buy ? Ask(o.Instr) : Bid(o.Instr) }, { "MarketPrice", Mid(o.Instr) }, { "IsMarketOpen", true } };
        }

        static Dictionary<string, object> Duration(Order o)
        {
            var d = new Dictionary<string, object> { { "DurationType", o.Duration } };
            if (o.Expiry != null) d["ExpirationDateTime"] = o.Expiry;
            return d;
        }

        // An order's event on the activity (ens) and open-order streams.
        void Activity(Order o, string status, double fillAmount = 0, double fillPrice = 0)
        {
            var rec = new Dictionary<string, object> { { "ActivityType", "Orders" }, { "ActivityTime", Date(DateTime.UtcNow) }, { "AccountId", o.Account.Id },
                { "ClientId", CLIENT_ID.ToString(Inv) }, { "OrderId", o.Id.ToString(Inv) }, { "Amount", o.Amount }, { "BuySell", o.Buy ? "Buy" : "Sell" },
                { "AssetType", o.Instr.AssetType }, { "Uic", o.Instr.Uic }, { "Symbol", o.Instr.Symbol }, { "OrderType", o.Type }, { "Price", o.Price.ToString(Inv) },
                { "StopLimitPrice", o.StopLimitPrice.ToString(Inv) }, { "Duration", Duration(o) }, { "Status", status }, { "SubStatus", "Confirmed" },
                { "OrderRelation", "StandAlone" }, { "HandledBy", CLIENT_ID.ToString(Inv) }, { "FilledAmount", (long)o.Filled },
                { "DisplayAndFormat", new Dictionary<string, object> { { "Symbol", o.Instr.Symbol }, { "Decimals", o.Instr.Decimals }, { "Currency", o.Instr.Currency } } } };
            if (fillAmount > 0)
            {
                rec["FillAmount"] = (long)fillAmount;
                rec["ExecutionPrice"] = fillPrice;
                rec["AveragePrice"] = fillPrice;
            }
            Push("ens/v1/activities", s => true, new[] { rec });
            if (status == "Placed" || status == "Changed")
                Push("port/v1/orders", s => true, new[] { OrderJson(o) });
        }

        void OrderGone(Order o)
        {
            Push("port/v1/orders", s => true, new[] { new Dictionary<string, object> { { "OrderId", o.Id.ToString(Inv) }, { "__meta_deleted", true } } });
        }

        // ---- streaming
        void Push(string kind, Func<Subscription, bool> which, object payload)
        {
            string json = Json.Serialize(payload);
            foreach (Subscription s in m_subscriptions.Where(s => s.Kind == kind && which(s)).ToList())
                Send(s.Context, s.Ref, json);
            foreach (Subscription s in m_subscriptions.Where(s => s.Kind == kind && which(s)))
                s.Sent = true;
        }

        void Send(string context, string referenceId, string json)
        {
            Stream stream;
            if (!m_streams.TryGetValue(context, out stream))
                return;
            stream.SendFrame(Frame(++m_messageId, referenceId, json));
        }

        /// <summary>One message in SAXO's streaming layout.</summary>
        public static byte[] Frame(long messageId, string referenceId, string json)
        {
            byte[] rid = Encoding.ASCII.GetBytes(referenceId), payload = Encoding.UTF8.GetBytes(json);
            var frame = new MemoryStream();
            frame.Write(BitConverter.GetBytes(messageId), 0, 8);
            frame.Write(new byte[2], 0, 2);
            frame.WriteByte((byte)rid.Length);
            frame.Write(rid, 0, rid.Length);
            frame.WriteByte(0);
            frame.Write(BitConverter.GetBytes(payload.Length), 0, 4);
            frame.Write(payload, 0, payload.Length);
            return frame.ToArray();
        }

        void OnTimer()
        {
            lock (m_lock)
            {
                m_tick++;
                foreach (Stream s in m_streams.Values.Where(s => !Live(s.Token)).ToList())
                    s.Disconnect(Frame(++m_messageId, "_disconnect", "[{\"ReferenceId\":\"_disconnect\"}]"));
                foreach (Order o in m_orders.Where(x => x.Status == "Working").ToList())
                    CheckFill(o);
                foreach (Subscription s in m_subscriptions.ToList())
                {
                    s.Sent = false;
                    if (s.Kind == "chart/v1/charts")
                    {
                        Instrument i = Find(s.Uics[0], s.AssetType);
                        Send(s.Context, s.Ref, Json.Serialize(Bars(i, 1, 1, DateTime.UtcNow)));
                        s.Sent = true;
                    }
                    else if (s.Kind == "trade/v1/infoprices")
                    {
                        Send(s.Context, s.Ref, Json.Serialize(s.Uics.Select(u => Find(u, s.AssetType)).Where(x => x != null).Select(InfoPrice).ToArray()));
                        s.Sent = true;
                    }
                }
                if (m_tick % 2 == 0)
                {
                    foreach (Subscription s in m_subscriptions.Where(x => x.Kind == "port/v1/netpositions").ToList())
                    {
                        var positions = m_positions.Where(p => s.AccountKey == null || p.Account.Key == s.AccountKey).Select(PositionJson).ToArray();
                        if (positions.Length > 0) { Send(s.Context, s.Ref, Json.Serialize(positions)); s.Sent = true; }
                    }
                    foreach (Account a in m_accounts.Where(a => m_positions.Any(p => p.Account == a)))
                        PushBalance(a);
                }
                if (m_tick % 5 == 0)
                    foreach (var context in m_subscriptions.Where(s => !s.Sent).GroupBy(s => s.Context))
                        Send(context.Key, "_heartbeat", Json.Serialize(new[] { new Dictionary<string, object> { { "ReferenceId", "_heartbeat" },
                            { "Heartbeats", context.Select(s => new Dictionary<string, object> { { "OriginatingReferenceId", s.Ref }, { "Reason", "NoNewData" } }).ToArray() } } }));
            }
        }

        /// <summary>The WebSocket of one streaming context (streamingws/connect?contextId=...&amp;authorization=BEARER ...).</summary>
        public class Stream : WebSocketBehavior
        {
            public Server Server;
            /// <summary>The token the context was opened or last authorized (PUT streamingws/authorize) with.</summary>
            public string Token;
            string m_context;

            protected override void OnOpen()
            {
                var query = HttpUtility.ParseQueryString(Context.RequestUri.Query);
                string authorization = query["authorization"] ?? Context.Headers["Authorization"];
                lock (Server.m_lock)
                {
                    if (!Server.Authorized(authorization) || string.IsNullOrEmpty(query["contextId"]))
                    {
                        Sessions.CloseSession(ID, CloseStatusCode.PolicyViolation, "Unauthorized");
                        return;
                    }
                    m_context = query["contextId"];
                    Token = Server.Token(authorization);
                    Server.m_streams[m_context] = this;
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                lock (Server.m_lock)
                {
                    Stream current;
                    if (m_context != null && Server.m_streams.TryGetValue(m_context, out current) && current == this)
                        Server.m_streams.Remove(m_context);
                }
            }

            public void SendFrame(byte[] frame)
            {
                if (State == WebSocketState.Open)
                    SendAsync(frame, null);
            }

            /// <summary>SAXO's _disconnect control message when the context's token has expired, then the close.</summary>
            public void Disconnect(byte[] frame)
            {
                Server.m_streams.Remove(m_context);
                if (State != WebSocketState.Open) return;
                Send(frame);
                Sessions.CloseSession(ID, CloseStatusCode.Normal, "Token expired");
            }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], Inv) : FreePort();
            using (var server = new Server(port, args.Length > 1 ? args[1] : "simuser", args.Length > 2 ? args[2] : "simpass"))
            {
                server.Start();
                Console.WriteLine("SAXO OpenAPI stand-in on " + server.Url + " (set SAXO_OPENAPI_URL=" + server.Url + ", SAXO_USER=" + server.m_user
                    + ", SAXO_PASSWORD=" + server.m_password + "); Enter stops it");
                Console.ReadLine();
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
    }
}
