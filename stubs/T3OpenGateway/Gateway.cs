// Stand-in for the BridaRo "T3 OPEN" gateway that runs on the user's PC: HTTP requests under /T3OPEN/ and a TCP port
// that takes "function=...|item=...[|schema=...]" commands (one subscription per connection) and pushes
// pipe-delimited records ending with "\r\n". Answers come from the simulated Market. Listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace T3OpenGateway
{
    public class Gateway : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public readonly Market Market = new Market();
        readonly TcpListener m_tcp;
        readonly HttpListener m_http = new HttpListener();
        readonly List<Subscriber> m_subscribers = new List<Subscriber>();
        readonly Timer m_timer;
        volatile bool m_stopped;

        public int TcpPort { get; private set; }
        public int HttpPort { get; private set; }

        /// <summary>Starts both listeners (port 0: a free one) and the market clock (a price step every stepMs).</summary>
        public Gateway(int tcpPort, int httpPort, int stepMs = 500)
        {
            m_tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            m_tcp.Start();
            TcpPort = ((IPEndPoint)m_tcp.LocalEndpoint).Port;
            if (httpPort == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                httpPort = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            HttpPort = httpPort;
            m_http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/T3OPEN/");
            m_http.Prefixes.Add("http://localhost:" + httpPort + "/T3OPEN/");
            m_http.Start();
            Market.PriceChanged += ins => Push("subscribe", ins.Hash, s => Quote(ins, s.Schema));
            Market.Trade += (ins, price, size) => Push("subscribe_time_sales", ins.Hash,
                s => string.Join("|", ins.Hash, F(price), size.ToString(Inv), DateTime.UtcNow.AddHours(1).ToString("HHmmss")));
            Market.OrderChanged += o => Push("subscribe_orderbook", o.Account, s => OrderRecord(o));
            Market.PositionChanged += (acc, hash) => Push("subscribe_portfolio", acc.Name, s => PositionRecord(acc, hash));
            Market.BalanceChanged += acc => Push("subscribe_portfolio_balance", acc.Name, s => BalanceRecord(acc));
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            new Thread(HttpLoop) { IsBackground = true }.Start();
            m_timer = new Timer(_ => { if (!m_stopped) Market.Step(); }, null, stepMs, stepMs);
        }

        public void Dispose()
        {
            m_stopped = true;
            m_timer.Dispose();
            try { m_tcp.Stop(); } catch (Exception) { }
            try { m_http.Close(); } catch (Exception) { }
            lock (m_subscribers)
                foreach (Subscriber s in m_subscribers) s.Client.Close();
        }

        static string F(double v) { return v.ToString("0.####", Inv); }

        #region TCP pushes

        class Subscriber
        {
            public TcpClient Client;
            public string Function, Item;
            public string[] Schema;
        }

        void AcceptLoop()
        {
            while (!m_stopped)
            {
                TcpClient client;
                try { client = m_tcp.AcceptTcpClient(); }
                catch (Exception) { return; }
                var s = new Subscriber { Client = client };
                lock (m_subscribers) m_subscribers.Add(s);
                new Thread(() => ReadLoop(s)) { IsBackground = true }.Start();
            }
        }

        void ReadLoop(Subscriber s)
        {
            try
            {
                var reader = new StreamReader(s.Client.GetStream(), Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var args = line.Split('|').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
                    string function;
                    if (!args.TryGetValue("function", out function)) continue;
                    if (function.StartsWith("unsubscribe"))
                    {
                        s.Function = null;
                        continue;
                    }
                    string item, schema;
                    args.TryGetValue("item", out item);
                    args.TryGetValue("schema", out schema);
                    s.Schema = (schema ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    s.Item = item;
                    s.Function = function;
                    Snapshot(s);
                }
            }
            catch (Exception) { }
            lock (m_subscribers) m_subscribers.Remove(s);
            s.Client.Close();
        }

        /// <summary>What a new subscription gets at once: the quote, or the account's orders, positions, balance.</summary>
        void Snapshot(Subscriber s)
        {
            var records = new List<string>();
            lock (Market.Lock)
            {
                Instrument ins = Market.Find(s.Item);
                Account acc = Market.Accounts.FirstOrDefault(a => a.Name == s.Item);
                if (s.Function == "subscribe" && ins != null) records.Add(Quote(ins, s.Schema));
                if (s.Function == "subscribe_orderbook") records.AddRange(Market.Orders.Where(o => o.Account == s.Item).Select(OrderRecord));
                if (s.Function == "subscribe_portfolio" && acc != null) records.AddRange(acc.Positions.Keys.Select(h => PositionRecord(acc, h)));
                if (s.Function == "subscribe_portfolio_balance" && acc != null) records.Add(BalanceRecord(acc));
            }
            foreach (string r in records) Write(s, r);
        }

        void Push(string function, string item, Func<Subscriber, string> record)
        {
            Subscriber[] targets;
            lock (m_subscribers) targets = m_subscribers.Where(s => s.Function == function && s.Item == item).ToArray();
            foreach (Subscriber s in targets) Write(s, record(s));
        }

        static void Write(Subscriber s, string record)
        {
            try
            {
                byte[] bytes = Encoding.ASCII.GetBytes(record + "\r\n");
                s.Client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception) { }
        }

        /// <summary>item|value of each schema field, in the schema's order.</summary>
        static string Quote(Instrument ins, string[] schema)
        {
            return ins.Hash + "|" + string.Join("|", schema.Select(f => QuoteField(ins, f)));
        }

        static string QuoteField(Instrument ins, string field)
        {
            switch (field)
            {
                case "ask": return F(ins.Ask(0));
                case "bid": return F(ins.Bid(0));
                case "ask_size": return ins.Size(0, true).ToString(Inv);
                case "bid_size": return ins.Size(0, false).ToString(Inv);
                case "open_price": return F(ins.Open);
                case "day_high": return F(ins.High);
                case "day_low": return F(ins.Low);
                case "last_price": return F(ins.Last);
                case "trade_volume": return ins.Volume.ToString(Inv);
            }
            int level;
            if (field.Length > 8 && int.TryParse(field.Substring(field.Length - 1), out level))
            {
                switch (field.Substring(0, field.Length - 1))
                {
                    case "best_ask": return F(ins.Ask(level - 1));
                    case "best_bid": return F(ins.Bid(level - 1));
                    case "best_asiz": return ins.Size(level - 1, true).ToString(Inv);
                    case "best_bsiz": return ins.Size(level - 1, false).ToString(Inv);
                }
            }
            return "";
        }

        /// <summary>rubrica|numOrdine|borsa|mercato|id|code|action|entry time|qty|executed|limit|price|state|... (24 fields).</summary>
        static string OrderRecord(Order o)
        {
            var f = new List<string> { o.Account, o.Number.ToString(Inv), o.Instrument.Borsa, o.Instrument.Mercato, o.Instrument.Id, o.Instrument.Code,
                o.Action, o.EntryTime, o.Quantity.ToString(Inv), o.Filled.ToString(Inv), o.Limit > 0 ? F(o.Limit) : "", o.Filled > 0 ? F(o.FillPrice) : "", o.State };
            while (f.Count < 24) f.Add("");
            return string.Join("|", f);
        }

        /// <summary>account|borsa|mercato|id|code|open price|action|qty|currency|... (14 fields); action DELETE when closed.</summary>
        string PositionRecord(Account acc, string hash)
        {
            Instrument ins = Market.Find(hash);
            Position pos = acc.Positions[hash];
            var f = new List<string> { acc.Name, ins.Borsa, ins.Mercato, ins.Id, ins.Code, F(pos.AvgPrice), pos.Quantity == 0 ? "DELETE" : "UPDATE",
                pos.Quantity.ToString(Inv), "EUR" };
            while (f.Count < 14) f.Add("");
            return string.Join("|", f);
        }

        /// <summary>currency|liquid|invested|total.</summary>
        static string BalanceRecord(Account acc)
        {
            return string.Join("|", "EUR", F(acc.Liquid), F(acc.Invested), F(acc.Liquid + acc.Invested));
        }

        #endregion

        #region HTTP

        void HttpLoop()
        {
            while (!m_stopped)
            {
                HttpListenerContext ctx;
                try { ctx = m_http.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => { lock (Market.Lock) Answer(ctx); }); // no market step before the answer is out
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string body;
            try { body = Handle(ctx.Request.Url.AbsolutePath.Split('/').Last(), ctx.Request.QueryString); }
            catch (Exception ex) { body = "outcome=KO|errore=GENE\r\n" + ex.Message; }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "text/plain";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        public string Handle(string service, System.Collections.Specialized.NameValueCollection q)
        {
            switch (service)
            {
                case "http_server_status":
                    return "outcome=OK\r\n";
                case "get_conti":
                    lock (Market.Lock) return "outcome=OK|conti=" + string.Join(";", Market.Accounts.Select(a => a.Name)) + "\r\n";
                case "search":
                    return Search(q["tipoRicerca"], q["pattern"] ?? "", q["borsa"], q["mercato"]);
                case "get_history":
                    return History(q["item"], q["frequency"], q["dataDa"]);
                case "generic_order":
                    return Market.Place(q["item"], q["action"], q["qr"], q["tipoPrezzo"], q["prezzo"], q["simulato"] == "Y") + "\r\n";
                case "cancel_order":
                    return Market.Cancel(q["numOrdine"]) + "\r\n";
            }
            return "outcome=KO|errore=GENE\r\n";
        }

        /// <summary>tipoRicerca=N: code or description contains the pattern; S: the code on borsa/mercato. element=borsa|mercato|id|description|code.</summary>
        string Search(string kind, string pattern, string borsa, string mercato)
        {
            var found = Market.Instruments.Where(i => kind == "S"
                ? i.Code.Equals(pattern, StringComparison.OrdinalIgnoreCase) && (string.IsNullOrEmpty(borsa) || i.Borsa == borsa) && (string.IsNullOrEmpty(mercato) || i.Mercato == mercato)
                : i.Code.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0 || i.Description.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0);
            var text = new StringBuilder("outcome=OK\r\n");
            foreach (Instrument i in found)
                text.AppendFormat("element={0}|{1}|{2}|{3}|{4}\r\n", i.Borsa, i.Mercato, i.Id, i.Description, i.Code);
            return text.ToString();
        }

        /// <summary>
        /// From dataDa (yyyyMMdd) up to now, in CET (UTC+1): TBT one tick every 30 s (element=yyyyMMddHHmmss|price|vol),
        /// nM / 60M bars (element=yyyyMMddHHmmss|o|h|l|c|v, the bar's start), 1D daily bars (element=yyyyMMdd|o|h|l|c|v).
        /// </summary>
        string History(string item, string frequency, string dataDa)
        {
            Instrument ins = Market.Find(item ?? "");
            if (ins == null) return "outcome=KO|errore=TITE\r\n";
            DateTime from;
            if (!DateTime.TryParseExact(dataDa ?? "", "yyyyMMdd", Inv, DateTimeStyles.None, out from)) return "outcome=KO|errore=SRVE\r\n";
            DateTime nowCet = DateTime.UtcNow.AddHours(1);
            var text = new StringBuilder("outcome=OK\r\n");
            if (frequency == "TBT")
            {
                for (DateTime t = from; t <= nowCet; t = t.AddSeconds(30))
                    text.AppendFormat("element={0}|{1}|{2}\r\n", t.ToString("yyyyMMddHHmmss"), F(Market.PathPrice(ins, t.AddHours(-1))), 10 + t.Minute);
                return text.ToString();
            }
            TimeSpan size;
            if (frequency == "1D") size = TimeSpan.FromDays(1);
            else if (frequency != null && frequency.EndsWith("M") && int.TryParse(frequency.TrimEnd('M'), out int minutes) && minutes > 0) size = TimeSpan.FromMinutes(minutes);
            else return "outcome=KO|errore=SRVE\r\n";
            TimeSpan step = size.TotalMinutes >= 1440 ? TimeSpan.FromHours(1) : TimeSpan.FromMinutes(1);
            for (DateTime t = from; t + size <= nowCet; t += size)
            {
                var prices = new List<double>();
                for (DateTime s = t; s <= t + size; s += step) prices.Add(Market.PathPrice(ins, s.AddHours(-1)));
                text.AppendFormat("element={0}|{1}|{2}|{3}|{4}|{5}\r\n", t.ToString(size.TotalDays >= 1 ? "yyyyMMdd" : "yyyyMMddHHmmss"),
                    F(prices.First()), F(prices.Max()), F(prices.Min()), F(prices.Last()), 100 * prices.Count);
            }
            return text.ToString();
        }

        #endregion
    }
}
