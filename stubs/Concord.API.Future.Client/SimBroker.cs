// Part of the Concord futures API stand-in: the simulated broker behind ucClient. It keeps users, accounts, certificates,
// instruments whose prices move on every order, working orders, fills and positions, and builds the API's replies and
// report messages from that state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Concord.API.Future.Client
{
    public class SimBroker
    {
        public class Cert { public string CertNo; public DateTime NotBefore, NotAfter; }
        public class Account { public string User, IDNO, Name, BrkNo, AcNo, AeNo; public bool Foreign; }
        public class Instrument { public string Root, Exchange; public double Price, Tick; public bool Foreign; }
        public class WorkOrder
        {
            public string RequestKey, OrderNo, BrkNo, AcNo, Symbol, Side, PriceType; public double Price; public int Qty, Filled, Cancelled; public bool Foreign;
            public double FillAmount;
            public int Leaves { get { return Qty - Filled - Cancelled; } }
        }

        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public readonly Dictionary<string, Cert> Certs = new Dictionary<string, Cert>();
        public readonly List<Account> AccountList = new List<Account>();
        public readonly Dictionary<string, Instrument> Instruments = new Dictionary<string, Instrument>();
        public readonly List<WorkOrder> Orders = new List<WorkOrder>();
        readonly Random rnd_ = new Random(7);
        int seq_;
        const char SOH = '\x01';

        public SimBroker()
        {
            AddUser("A123456789", "pass", "F029", "1234567");
            Instruments.Add("TXF", new Instrument { Root = "TXF", Exchange = "TXF", Price = 17500, Tick = 1 });
            Instruments.Add("MXF", new Instrument { Root = "MXF", Exchange = "MXF", Price = 17500, Tick = 1 });
            Instruments.Add("CN", new Instrument { Root = "CN", Exchange = "SGX", Price = 13200, Tick = 2.5, Foreign = true });
        }

        /// <summary>A user with a valid certificate, one domestic and one foreign futures account.</summary>
        public void AddUser(string id, string password, string brkNo, string acNo)
        {
            Users[id] = password;
            Certs[id] = new Cert { CertNo = "CA" + Math.Abs(id.GetHashCode() % 100000).ToString("00000"), NotBefore = DateTime.Today.AddYears(-1), NotAfter = DateTime.Today.AddYears(1) };
            AccountList.Add(new Account { User = id, IDNO = id, Name = "示範客戶", BrkNo = brkNo, AcNo = acNo, AeNo = "AE1" });
            AccountList.Add(new Account { User = id, IDNO = id, Name = "示範客戶", BrkNo = brkNo, AcNo = acNo, AeNo = "AE1", Foreign = true });
        }

        public bool CheckUser(string id, string password)
        {
            string p;
            return id != null && Users.TryGetValue(id, out p) && p == password;
        }

        public string Accounts(string user, bool foreign, out string msg)
        {
            lock (this)
            {
                msg = string.Join("\n", AccountList.Where(a => a.User == user && a.Foreign == foreign)
                    .Select(a => string.Join(",", foreign ? "FF" : "F", a.IDNO, a.Name, a.BrkNo, a.AcNo, a.AeNo, "N")));
                return user == null ? "999" : "000";
            }
        }

        public static Dictionary<string, string> Parse(string text)
        {
            var d = new Dictionary<string, string>();
            foreach (string p in (text ?? "").Split(SOH))
            {
                int eq = p.IndexOf('=');
                if (eq > 0) d[p.Substring(0, eq)] = p.Substring(eq + 1);
            }
            return d;
        }

        static string Msg(params string[] kv)
        {
            var sb = new StringBuilder();
            for (int i = 0; i + 1 < kv.Length; i += 2)
            {
                if (sb.Length > 0) sb.Append(SOH);
                sb.Append(kv[i]).Append('=').Append(kv[i + 1]);
            }
            return sb.ToString();
        }

        static string Get(Dictionary<string, string> t, string k) { string v; return t.TryGetValue(k, out v) ? v : ""; }

        Instrument FindInstrument(string symbol)
        {
            foreach (var i in Instruments.Values)
                if (symbol.StartsWith(i.Root)) return i;
            return null;
        }

        void Move(Instrument i)
        {
            i.Price = Math.Max(i.Tick, i.Price + i.Tick * (rnd_.Next(5) - 2));
        }

        string Today { get { return DateTime.Today.ToString("yyyyMMdd"); } }

        public string NewOrder(Dictionary<string, string> t, bool foreign, out string result, out List<string> reports)
        {
            lock (this)
            {
                reports = new List<string>();
                string workId = Get(t, "20103");
                string symbol = Get(t, foreign ? "20011" : "55");
                int qty;
                Instrument ins = FindInstrument(symbol);
                string err = null;
                if (ins == null || ins.Foreign != foreign) err = "商品代號錯誤 " + symbol;
                else if (!int.TryParse(Get(t, "38"), out qty) || qty <= 0) err = "委託數量錯誤";
                else if (string.IsNullOrEmpty(Get(t, "21002"))) err = "缺少電子簽章";
                string requestKey = (foreign ? "FR" : "F") + (++seq_).ToString("00000");
                if (err != null)
                {
                    reports.Add(Msg("35", "8", "150", "I", "20103", workId, "11", requestKey, "20102", err));
                    result = err;
                    return "121";
                }
                Move(ins);
                var o = new WorkOrder
                {
                    RequestKey = requestKey, OrderNo = "A" + seq_.ToString("0000"), BrkNo = Get(t, "50"), AcNo = Get(t, "1"),
                    Symbol = symbol, Side = Get(t, "54"), PriceType = Get(t, "40"), Qty = int.Parse(Get(t, "38")), Foreign = foreign
                };
                double px;
                double.TryParse(Get(t, "44"), NumberStyles.Float, CultureInfo.InvariantCulture, out px);
                o.Price = Get(t, "20004") == "-" ? -px : px;
                Orders.Add(o);
                reports.Add(Msg("35", "8", "150", "I", "20103", workId, "11", requestKey, "20102", ""));
                if (foreign)
                    reports.Add(Msg("35", "8", "150", "0", "41", requestKey, "37", o.OrderNo, "60", Today, "20010", o.Qty.ToString()));
                else
                    reports.Add(Msg("35", "8", "150", "0", "11", requestKey, "37", o.OrderNo, "60", Today));
                bool marketable = o.PriceType != "L" || (o.Side == "B" ? o.Price >= ins.Price : o.Price <= ins.Price);
                if (marketable)
                {
                    double fillPx = o.PriceType == "L" ? (o.Side == "B" ? Math.Min(o.Price, ins.Price) : Math.Max(o.Price, ins.Price)) : ins.Price;
                    o.Filled = o.Qty;
                    o.FillAmount = fillPx * o.Qty;
                    string time = Today + "-" + DateTime.Now.ToString("HHmmss");
                    reports.Add(foreign
                        ? Msg("35", "8", "150", "F", "37", o.OrderNo, "17", "D" + seq_, "32", o.Qty.ToString(), "31", fillPx.ToString(CultureInfo.InvariantCulture), "151", o.Qty.ToString(), "60", time)
                        : Msg("35", "8", "150", "F", "103", "00", "41", requestKey, "37", o.OrderNo, "17", "D" + seq_, "32", o.Qty.ToString(), "31", fillPx.ToString(CultureInfo.InvariantCulture), "60", time));
                }
                result = "委託成功";
                return "121";
            }
        }

        public string Cancel(Dictionary<string, string> t, bool foreign, out string result, out List<string> reports)
        {
            lock (this)
            {
                reports = new List<string>();
                string workId = Get(t, "20103");
                string origKey = Get(t, "41");
                string requestKey = (foreign ? "FR" : "F") + (++seq_).ToString("00000");
                WorkOrder o = Orders.FirstOrDefault(x => x.Foreign == foreign && (x.RequestKey == origKey || x.OrderNo == Get(t, "37")));
                if (o == null || o.Leaves <= 0)
                {
                    string err = o == null ? "查無原委託" : "委託已無剩餘數量";
                    reports.Add(Msg("35", "8", "150", "I", "20103", workId, "11", requestKey, "20102", err));
                    result = err;
                    return "123";
                }
                int cancelled = o.Leaves;
                o.Cancelled += cancelled;
                reports.Add(Msg("35", "8", "150", "I", "20103", workId, "11", requestKey, "20102", ""));
                reports.Add(foreign
                    ? Msg("35", "8", "150", "4", "41", requestKey, "37", o.OrderNo, "60", Today, "20010", "0")
                    : Msg("35", "8", "150", "4", "41", o.RequestKey, "37", o.OrderNo, "38", cancelled.ToString(), "60", Today));
                result = "刪單成功";
                return "123";
            }
        }

        /// <summary>Open positions of an account from its fills (domestic: 22 fields, foreign: 23 fields, as the API lays them out).</summary>
        public string Positions(string brkNo, string acNo, bool foreign, out string msg)
        {
            lock (this)
            {
                var lines = new List<string>();
                foreach (var g in Orders.Where(o => o.Foreign == foreign && o.BrkNo == brkNo && o.AcNo == acNo && o.Filled > 0).GroupBy(o => o.Symbol))
                {
                    int buy = g.Where(o => o.Side == "B").Sum(o => o.Filled), sell = g.Where(o => o.Side != "B").Sum(o => o.Filled);
                    string[] f = new string[foreign ? 23 : 22];
                    for (int i = 0; i < f.Length; i++) f[i] = "";
                    string sym = g.Key;
                    Instrument ins = FindInstrument(sym);
                    string ym = sym.Length >= ins.Root.Length + 6 ? sym.Substring(ins.Root.Length, 6) : DateTime.Today.ToString("yyyyMM");
                    if (foreign)
                    {
                        f[3] = "0"; f[4] = ins.Root; f[5] = ym; f[10] = buy.ToString(); f[11] = sell.ToString();
                    }
                    else
                    {
                        f[0] = Today; f[2] = ins.Root; f[3] = ym; f[13] = buy.ToString(); f[14] = sell.ToString(); f[16] = "1";
                    }
                    lines.Add(string.Join(",", f));
                }
                msg = string.Join("\n", lines);
                return "000";
            }
        }

        /// <summary>Today's orders of an account (44 fields; order key, record type, status, quantities).</summary>
        public string TodayOrders(string brkNo, string acNo, bool foreign, out string msg)
        {
            lock (this)
            {
                var lines = new List<string>();
                foreach (var o in Orders.Where(o => o.Foreign == foreign && o.BrkNo == brkNo && o.AcNo == acNo))
                {
                    string[] f = new string[44];
                    for (int i = 0; i < f.Length; i++) f[i] = "";
                    f[0] = Today; f[1] = o.OrderNo; f[12] = "1";
                    f[43] = o.Filled == o.Qty ? "2" : o.Cancelled > 0 ? "4" : o.Filled > 0 ? "1" : "0";
                    f[19] = o.Filled > 0 ? (o.FillAmount / o.Filled).ToString(CultureInfo.InvariantCulture) : "0";
                    f[21] = o.Leaves.ToString(); f[23] = o.Filled.ToString();
                    f[24] = f[19]; f[28] = o.Leaves.ToString(); f[30] = o.Filled.ToString();
                    lines.Add(string.Join(",", f));
                }
                msg = string.Join("\n", lines);
                return "000";
            }
        }
    }
}
