// Stand-in for the BridaRo "T3 OPEN" gateway: the small simulated market behind it (instruments, moving prices, a
// five-level book, time and sales, orders with fills, one portfolio per account and its balance).
using System;
using System.Collections.Generic;
using System.Linq;

namespace T3OpenGateway
{
    public class Instrument
    {
        public string Borsa, Mercato, Id, Description, Code;
        public double Tick, Mid, Open, High, Low, Last;
        public int Volume, LastSize;
        public DateTime LastTime;
        public string Hash { get { return Borsa + "." + Mercato + "." + Id; } }
        public double Ask(int level) { return Math.Round(Mid + Tick / 2 + level * Tick, 4); }
        public double Bid(int level) { return Math.Round(Mid - Tick / 2 - level * Tick, 4); }
        public int Size(int level, bool ask) { return 100 * (level + 1) + (ask ? 50 : 0) + (int)(Mid * 10) % 40; }
    }

    public class Order
    {
        public int Number;
        public string Account, Action, EntryTime, State = "IMMESSO";
        public Instrument Instrument;
        public int Quantity, Filled;
        public double Limit, FillPrice;
        public bool Simulated;
        public bool Open { get { return State == "IMMESSO" || State == "P_ESEGUITO"; } }
    }

    public class Position
    {
        public int Quantity;
        public double AvgPrice;
    }

    public class Account
    {
        public string Name;
        /// <summary>
        /// Every account starts with a fixed 100000 liquid, whatever a real account would hold.
        /// </summary>
        public double Liquid = 100000, Invested;
        public Dictionary<string, Position> Positions = new Dictionary<string, Position>();
    }

    /// <summary>The market: prices move on each Step; orders are filled against the best bid/ask.</summary>
    public class Market
    {
        public readonly object Lock = new object();
        public readonly List<Instrument> Instruments = new List<Instrument>();
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<Order> Orders = new List<Order>();
        /// <summary>
        /// The fixed seed moves prices the same way on every run, which a live market never does.
        /// </summary>
        readonly Random m_random = new Random(7);
        int m_next_order = 41;
        readonly List<Order> m_placed = new List<Order>(); // answered with their number, they reach the market at its next step

        /// <summary>Raised (under Lock) after a price step, an order change, a position change.</summary>
        public event Action<Instrument> PriceChanged;
        public event Action<Instrument, double, int> Trade;
        public event Action<Order> OrderChanged;
        public event Action<Account, string> PositionChanged;
        public event Action<Account> BalanceChanged;

        public Market()
        {
            Add("MTA", "MTA", "123", "ENI SPA", "ENI", 0.01, 14.50);
            Add("MTA", "MTA", "456", "INTESA SANPAOLO", "ISP", 0.005, 3.20);
            Add("IDEM", "IDEM", "789", "FTSE MIB FUTURE", "FIB5F", 5, 34000);
            Accounts.Add(new Account { Name = "A1" });
            Accounts.Add(new Account { Name = "A2" });
        }

        void Add(string borsa, string mercato, string id, string desc, string code, double tick, double price)
        {
            Instruments.Add(new Instrument
            {
                Borsa = borsa, Mercato = mercato, Id = id, Description = desc, Code = code, Tick = tick,
                Mid = price, Open = price, High = price, Low = price, Last = price, LastTime = DateTime.UtcNow
            });
        }

        public Instrument Find(string hash)
        {
            return Instruments.FirstOrDefault(i => i.Hash == hash);
        }

        /// <summary>The history price of an instrument at a time (a smooth, repeatable path around its start price).</summary>
        public static double PathPrice(Instrument ins, DateTime t)
        {
            double x = (t - new DateTime(2000, 1, 1)).TotalMinutes;
            double p = ins.Open * (1 + 0.02 * Math.Sin(x / 97.0) + 0.01 * Math.Sin(x / 13.0) + 0.03 * Math.Sin(x / 5003.0));
            return Math.Round(p / ins.Tick) * ins.Tick;
        }

        /// <summary>New orders reach the market (states, fills); then one move of every price: the mid moves a tick up, down or stays; sometimes a trade prints.</summary>
        public void Step()
        {
            lock (Lock)
            {
                foreach (Order o in m_placed)
                {
                    Orders.Add(o);
                    if (OrderChanged != null) OrderChanged(o);
                    TryFill(o);
                }
                m_placed.Clear();
                foreach (Instrument ins in Instruments)
                {
                    ins.Mid = Math.Round(ins.Mid + ins.Tick * (m_random.Next(3) - 1), 4);
                    if (m_random.Next(2) == 0)
                    {
                        double price = m_random.Next(2) == 0 ? ins.Ask(0) : ins.Bid(0);
                        int size = 10 * (1 + m_random.Next(20));
                        Print(ins, price, size);
                    }
                    if (PriceChanged != null) PriceChanged(ins);
                    foreach (Order o in Orders.Where(o => o.Open && o.Instrument == ins && o.Limit > 0).ToList())
                        TryFill(o);
                }
            }
        }

        void Print(Instrument ins, double price, int size)
        {
            ins.Last = price;
            ins.LastSize = size;
            ins.LastTime = DateTime.UtcNow;
            ins.Volume += size;
            ins.High = Math.Max(ins.High, price);
            ins.Low = Math.Min(ins.Low, price);
            if (Trade != null) Trade(ins, price, size);
        }

        /// <summary>A new order (outcome=OK|numOrdine=N) or the error code of the gateway (MITE, TITE, TAE, QTE, PNE, ...).</summary>
        public string Place(string item, string action, string qr, string tipoPrezzo, string prezzo, bool simulated)
        {
            lock (Lock)
            {
                if (string.IsNullOrEmpty(item) || item.Split('.').Length != 3) return "outcome=KO|errore=MITE";
                Instrument ins = Find(item);
                if (ins == null) return "outcome=KO|errore=TITE";
                if (string.IsNullOrEmpty(action)) return "outcome=KO|errore=ANE";
                if (action != "BUY" && action != "SELL") return "outcome=KO|errore=TAE";
                int qty;
                if (string.IsNullOrEmpty(qr)) return "outcome=KO|errore=QNE";
                if (!int.TryParse(qr, out qty) || qty <= 0) return "outcome=KO|errore=QTE";
                if (string.IsNullOrEmpty(tipoPrezzo)) return "outcome=KO|errore=TPNE";
                if (tipoPrezzo != "LIM" && tipoPrezzo != "MEG") return "outcome=KO|errore=TPE";
                double limit = 0;
                if (tipoPrezzo == "LIM")
                {
                    if (string.IsNullOrEmpty(prezzo)) return "outcome=KO|errore=PNE";
                    if (!double.TryParse(prezzo, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out limit)) return "outcome=KO|errore=PRE";
                }
                var order = new Order
                {
                    Number = ++m_next_order, Account = Accounts[0].Name, Action = action, Instrument = ins, Quantity = qty,
                    Limit = limit, Simulated = simulated, EntryTime = DateTime.UtcNow.AddHours(1).ToString("yyyyMMddHHmmss")
                };
                m_placed.Add(order);
                return "outcome=OK|numOrdine=" + order.Number;
            }
        }

        public string Cancel(string number)
        {
            lock (Lock)
            {
                Order o = Orders.FirstOrDefault(x => x.Number.ToString() == number);
                if (o == null || !o.Open) return "outcome=KO|errore=GENE";
                o.State = "CANCELLATO";
                if (OrderChanged != null) OrderChanged(o);
                return "outcome=OK";
            }
        }

        /// <summary>Market orders fill at once at the best price; limit orders when the best price reaches the limit.</summary>
        void TryFill(Order o)
        {
            bool buy = o.Action == "BUY";
            double price = buy ? o.Instrument.Ask(0) : o.Instrument.Bid(0);
            if (o.Limit > 0 && (buy ? price > o.Limit : price < o.Limit)) return;
            o.Filled = o.Quantity;
            o.FillPrice = price;
            o.State = "ESEGUITO";
            if (OrderChanged != null) OrderChanged(o);
            if (o.Simulated) return; // a simulated order is executed on paper only
            Print(o.Instrument, price, o.Quantity);
            Account acc = Accounts.First(a => a.Name == o.Account);
            Position pos;
            if (!acc.Positions.TryGetValue(o.Instrument.Hash, out pos)) acc.Positions[o.Instrument.Hash] = pos = new Position();
            int signed = buy ? o.Quantity : -o.Quantity;
            int after = pos.Quantity + signed;
            if (after == 0) pos.AvgPrice = 0;
            else if (Math.Sign(after) != Math.Sign(pos.Quantity) || Math.Abs(after) > Math.Abs(pos.Quantity))
                pos.AvgPrice = Math.Sign(after) != Math.Sign(pos.Quantity) ? price : (pos.AvgPrice * pos.Quantity + price * signed) / after;
            pos.Quantity = after;
            acc.Liquid -= signed * price;
            acc.Invested = acc.Positions.Sum(p => p.Value.Quantity * Find(p.Key).Last);
            if (PositionChanged != null) PositionChanged(acc, o.Instrument.Hash);
            if (after == 0) acc.Positions.Remove(o.Instrument.Hash);
            if (BalanceChanged != null) BalanceChanged(acc);
        }
    }
}
