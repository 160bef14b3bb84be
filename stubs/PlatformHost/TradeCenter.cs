// Stand-in for the platform core's trade center (the ATCenterProxy server): it keeps the orders, positions, accounts
// and log of a simulated broker profile as the core's ITC_* items, raises the list-changed notifications, and plays
// the trade manager's grid, which turns each item into the 035 row models (PowerLanguage.TradeManager) and prints
// them with their localized column captions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ATCenterProxy.interop;
using PowerLanguage.TradeManager;

namespace PlatformHost
{
    public static class TradeCenter
    {
        /// <summary>trade-manager [buy|sell qty limit]... : places limit orders in a simulated market, lets the price move until they fill, prints the trade manager's rows.</summary>
        public static int Run(string[] args)
        {
            if (args.Length == 0)
                args = new[] { "buy", "2", "4511.75", "sell", "1", "4513.50" };
            if (args.Length % 3 != 0)
            {
                Console.WriteLine("Usage: trade-manager [buy|sell <qty> <limit price>]...");
                return 2;
            }
            var center = new Center("Sim", "DEMO-1", "ESZ5", "ES 12-25", 100, 4512.25, 50);
            var grid = new Grid();
            center.Changed += grid.OnDataChanged;
            for (int i = 0; i < args.Length; i += 3)
                center.Place(args[i] == "sell" ? ETM_OrderAction.ETM_OrderSell : ETM_OrderAction.ETM_OrderBuy,
                    int.Parse(args[i + 1]), double.Parse(args[i + 2], CultureInfo.InvariantCulture));
            for (int step = 0; step < 12 && center.Orders.Any(o => o.Deathday == null); step++)
                center.Tick(step % 6 < 3 ? -0.25 : 0.5);
            Console.WriteLine("== Orders");
            grid.Print(center.Orders.Select(o => (object)new Order(o)));
            Console.WriteLine("== Positions");
            grid.Print(new[] { (object)new Position(center.PositionItem) });
            Console.WriteLine("== Accounts");
            grid.Print(new[] { (object)new Account(center.AccountItem) });
            Console.WriteLine("== Log");
            grid.Print(center.Log.Select(l => (object)new Log(l)));
            return 0;
        }

        /// <summary>The trade manager's grid: subscribed to the lists' changes, shows rows by their browsable, captioned columns.</summary>
        sealed class Grid : ITC_ListItemsChanged
        {
            public void OnDataChanged(ETM_ChangeTypeOfEvent kind, int from, int to)
            {
                Console.WriteLine("list changed: {0} [{1}..{2}]", kind, from, to);
            }

            public void Print(IEnumerable<object> rows)
            {
                foreach (var row in rows)
                {
                    var cells = TypeDescriptor.GetProperties(row).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable)
                        .Select(p => p.DisplayName + "=" + p.GetValue(row));
                    Console.WriteLine("  " + string.Join("; ", cells));
                }
            }
        }

        sealed class Center
        {
            public readonly List<CoreOrder> Orders = new List<CoreOrder>();
            public readonly List<CoreLog> Log = new List<CoreLog>();
            public readonly CorePosition PositionItem;
            public readonly CoreAccount AccountItem;
            public event Action<ETM_ChangeTypeOfEvent, int, int> Changed;
            readonly string m_profile, m_account, m_symbol, m_broker_symbol;
            readonly double m_price_scale, m_big_point_value;
            double m_price;
            DateTime m_time = new DateTime(2025, 6, 2, 14, 30, 0);

            public Center(string profile, string account, string symbol, string brokerSymbol, double priceScale, double price, double bigPointValue)
            {
                m_profile = profile; m_account = account; m_symbol = symbol; m_broker_symbol = brokerSymbol;
                m_price_scale = priceScale; m_price = price; m_big_point_value = bigPointValue;
                PositionItem = new CorePosition(this);
                AccountItem = new CoreAccount(this);
            }

            public void Place(ETM_OrderAction action, int qty, double limit)
            {
                var order = new CoreOrder(this, Orders.Count + 1, action, qty, limit, m_time);
                Orders.Add(order);
                Write(ETM_MessageCategory.ETM_Information, string.Format(CultureInfo.InvariantCulture, "Order #{0} {1} {2} @ {3} submitted", order.Number, action, qty, limit));
                Fire(ETM_ChangeTypeOfEvent.ETM_ItemsAdded, Orders.Count - 1, Orders.Count - 1);
            }

            public void Tick(double change)
            {
                m_price += change;
                m_time = m_time.AddSeconds(30);
                foreach (var order in Orders.Where(o => o.Deathday == null).ToList())
                {
                    bool buy = order.Action == ETM_OrderAction.ETM_OrderBuy;
                    if (buy ? m_price > order.Limit : m_price < order.Limit)
                        continue;
                    order.Fill(m_time);
                    int signed = buy ? order.QuantityTotal : -order.QuantityTotal;
                    int old = PositionItem.BrokerMP, newQty = old + signed;
                    if (old != 0 && Math.Sign(signed) != Math.Sign(old))          // closing: realize the P/L
                        AccountItem.Cash += (order.Limit - PositionItem.AvgFillPrice) * Math.Min(Math.Abs(signed), Math.Abs(old)) * Math.Sign(old) * m_big_point_value;
                    if (newQty == 0)
                        PositionItem.AvgFillPrice = 0;
                    else if (old == 0 || Math.Sign(newQty) != Math.Sign(old))     // opened or reversed
                        PositionItem.AvgFillPrice = order.Limit;
                    else if (Math.Sign(signed) == Math.Sign(old))                 // added
                        PositionItem.AvgFillPrice = (old * PositionItem.AvgFillPrice + signed * order.Limit) / newQty;
                    PositionItem.BrokerMP = newQty;
                    Write(ETM_MessageCategory.ETM_Information, string.Format(CultureInfo.InvariantCulture, "Order #{0} filled @ {1}", order.Number, order.Limit));
                    Fire(ETM_ChangeTypeOfEvent.ETM_ItemsChanged, order.Number - 1, order.Number - 1);
                }
                PositionItem.BrokerOpenProfit = PositionItem.BrokerMP * (m_price - PositionItem.AvgFillPrice) * m_big_point_value;
            }

            void Write(ETM_MessageCategory category, string text)
            {
                Log.Add(new CoreLog(Log.Count + 1, m_time, category, text, m_symbol, m_profile));
            }

            void Fire(ETM_ChangeTypeOfEvent kind, int from, int to)
            {
                var handler = Changed;
                if (handler != null)
                    handler(kind, from, to);
            }

            public string Profile { get { return m_profile; } }
            public string AccountName { get { return m_account; } }
            public string Symbol { get { return m_symbol; } }
            public string BrokerSymbol { get { return m_broker_symbol; } }
            public double PriceScale { get { return m_price_scale; } }
        }

        class StrategyInfo : ITC_StrategyInfo
        {
            protected readonly Center m_center;
            public StrategyInfo(Center center) { m_center = center; }
            public string BrokerName { get { return m_center.Profile; } }
            public string Account { get { return m_center.AccountName; } }
            public string Symbol { get { return m_center.Symbol; } }
            public string BrokerSymbol { get { return m_center.BrokerSymbol; } }
            public string Resolution { get { return "1 min"; } }
            public string StrategyName { get { return ""; } }
            public string Workspace { get { return "Workspace 1"; } }
            public bool IsManual { get { return true; } }
            public double PriceScale { get { return m_center.PriceScale; } }
        }

        sealed class CoreOrder : StrategyInfo, ITC_OrderItem, ITC_StrategyOrder
        {
            public readonly int Number;
            public readonly double Limit;
            DateTime? m_filled;
            readonly DateTime m_born;

            public CoreOrder(Center center, int number, ETM_OrderAction action, int qty, double limit, DateTime born) : base(center)
            {
                Number = number; Action = action; QuantityTotal = qty; Limit = limit; m_born = born;
                State = ETM_OrderState.ETM_OrderSubmitted;
            }

            public void Fill(DateTime when) { m_filled = when; State = ETM_OrderState.ETM_OrderFilled; }

            public long OrderTicket { get { return (long)Number << 32; } }
            public string OrderTicketEx { get { return "MC" + Number; } }
            public object BrokerOrderID { get { return 70000 + Number; } }
            public string OCOGroupID { get { return ""; } }
            public object Birthday { get { return m_born; } }
            public object Deathday { get { return m_filled; } }
            public ETM_OrderState State { get; private set; }
            public ETM_OrderAction Action { get; private set; }
            public ETM_OrderCategory Category { get { return ETM_OrderCategory.ETM_OrderLimit; } }
            public int QuantityTotal { get; private set; }
            public object QuantityFilled { get { return m_filled.HasValue ? QuantityTotal : 0; } }
            public object StopPrice { get { return null; } }
            public object LimitPrice { get { return Limit; } }
            public object AvgFillPrice { get { return m_filled.HasValue ? (object)Limit : null; } }
            public ETM_OrderTIF TIF { get { return ETM_OrderTIF.ETM_TIF_DAY; } }
            public object TIFDate { get { return null; } }
            public string OrderName { get { return "Manual #" + Number; } }
        }

        sealed class CorePosition : StrategyInfo, ITC_PositionItem
        {
            public CorePosition(Center center) : base(center) { }
            public int BrokerMP { get; set; }
            public double AvgFillPrice { get; set; }
            public double BrokerOpenProfit { get; set; }
            public string CurrencyCode { get { return "USD"; } }
        }

        sealed class CoreAccount : ITC_AccountItem
        {
            readonly Center m_center;
            public double Cash = 100000;
            public CoreAccount(Center center) { m_center = center; }
            public string Profile { get { return m_center.Profile; } }
            public string AccountName { get { return m_center.AccountName; } }
            public object Balance { get { return Cash; } }
            public object Equity { get { return Cash + m_center.PositionItem.BrokerOpenProfit; } }
            public object OpenPL { get { return m_center.PositionItem.BrokerOpenProfit; } }
            public bool BalanceInPrcnt { get { return false; } }
            public bool EquityInPrcnt { get { return false; } }
            public object Margin { get { return Math.Abs(m_center.PositionItem.BrokerMP) * 12000.0; } }
            public object MarginAsPrcnt { get { return null; } }
            public object AvailableToTrade { get { return Cash - Math.Abs(m_center.PositionItem.BrokerMP) * 12000.0; } }
            public object ExtAttributes { get { return new[,] { { "Type", "Demo" } }; } }
            public string Currency { get { return "USD"; } }
            public object LastUpdate { get { return DateTime.Now; } }
        }

        sealed class CoreLog : ITC_LogItem
        {
            public CoreLog(long id, DateTime time, ETM_MessageCategory category, string message, string symbol, string broker)
            {
                ID = id; Time = time; Category = category; Message = message; Symbol = symbol; Broker = broker;
            }
            public long ID { get; private set; }
            public object Time { get; private set; }
            public string Symbol { get; private set; }
            public string Broker { get; private set; }
            public string Message { get; private set; }
            public ETM_MessageCategory Category { get; private set; }
            public string Source { get { return "Manual Trading"; } }
        }
    }
}
