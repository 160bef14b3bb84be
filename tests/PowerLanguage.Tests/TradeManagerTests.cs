using System;
using System.ComponentModel;
using ATCenterProxy.interop;
using PowerLanguage.TradeManager;
using Xunit;

public class TradeManagerTests
{
    /// <summary>The core's order item as the trade center hands it out.</summary>
    class CoreOrder : ITC_OrderItem, ITC_StrategyInfo, ITC_StrategyOrder
    {
        /// <summary>
        /// The ticket holds 7 in the upper 32 bits and 3 in the lower, giving 30064771075. The
        /// row's OrderID is the upper part, 7.
        /// </summary>
        public long OrderTicket { get { return (7L << 32) | 3; } }
        public string OrderTicketEx { get { return "MC-7"; } }
        public object BrokerOrderID { get { return 9001; } }
        public string OCOGroupID { get { return "G1"; } }
        public object Birthday { get { return new DateTime(2025, 6, 2, 10, 0, 0); } }
        /// <summary>
        /// With a null Deathday, the row reports IsDead as false.
        /// </summary>
        public object Deathday { get { return null; } }
        public ETM_OrderState State { get; set; }
        public ETM_OrderAction Action { get { return ETM_OrderAction.ETM_OrderSell; } }
        public ETM_OrderCategory Category { get { return ETM_OrderCategory.ETM_OrderStopLimit; } }
        public int QuantityTotal { get { return 5; } }
        /// <summary>
        /// Quantities are 5 total and 2 filled, so LeftContracts is 3.
        /// </summary>
        public object QuantityFilled { get { return 2; } }
        public object StopPrice { get { return 101.5; } }
        public object LimitPrice { get { return 101.25; } }
        /// <summary>
        /// 101.3125 appears as "101.313", so the fill price is rounded for display.
        /// </summary>
        public object AvgFillPrice { get { return 101.3125; } }
        public ETM_OrderTIF TIF { get { return ETM_OrderTIF.ETM_TIF_GTD; } }
        public object TIFDate { get { return new DateTime(2025, 6, 30); } }
        public string BrokerName { get { return "Sim"; } }
        public string Account { get { return "A1"; } }
        public string Symbol { get { return "ESZ5"; } }
        public string BrokerSymbol { get { return "ES 12-25"; } }
        public string Resolution { get { return "5 min"; } }
        public string StrategyName { get { return "Breakout"; } }
        public string Workspace { get { return "ws1"; } }
        public bool IsManual { get; set; }
        public double PriceScale { get { return 100; } }
        public string OrderName { get { return "LE"; } }
    }

    class CoreAccount : ITC_AccountItem
    {
        public string Profile { get { return "Sim"; } }
        public string AccountName { get { return "A1"; } }
        public object Balance { get { return 1000.5; } }
        public object Equity { get { return 0.25; } }
        public object OpenPL { get { return null; } }
        public bool BalanceInPrcnt { get { return false; } }
        public bool EquityInPrcnt { get { return true; } }
        public object Margin { get { return null; } }
        public object MarginAsPrcnt { get { return null; } }
        public object AvailableToTrade { get { return 900.0; } }
        public object ExtAttributes { get { return new[,] { { "Leverage", "1:50" }, { "Type", "Demo" } }; } }
        public string Currency { get { return "USD"; } }
        public object LastUpdate { get { return DateTime.Now; } }
    }

    [Fact]
    public void Order_RowFromCoreItem()
    {
        var item = new CoreOrder { State = ETM_OrderState.ETM_OrderPartiallyFilled };
        var order = new Order(item);

        Assert.Equal(7, order.OrderID);
        Assert.Equal("9001", order.BrokerSpecificID);
        // The symbol and broker symbol are combined as "Symbol (BrokerSymbol)".
        Assert.Equal("ESZ5 (ES 12-25)", order.SymbolStr);
        Assert.Equal("Sell", order.ActionStr);
        Assert.Equal("Partially Filled", order.StateStr);
        Assert.Equal("StopLimit", order.CategoryStr);
        // The date inside depends on formatting, so only the prefix is fixed.
        Assert.StartsWith("GTD(", order.TIFStr);
        Assert.Equal(3, order.LeftContracts);
        Assert.Equal("101.25", order.LimitPriceStr);
        Assert.Equal("101.313", order.ExecPriceStr);
        Assert.False(order.IsDead);
        Assert.Equal("Breakout", order.StrategyName);
        // Manual orders show "Manual Trading" in place of a strategy name.
        Assert.Equal("Manual Trading", new Order(new CoreOrder { IsManual = true }).StrategyName);
        Assert.Same(item, order.Object);

        var captions = TypeDescriptor.GetProperties(typeof(Order));
        Assert.Equal("Qty Filled", captions["FilledContracts"].DisplayName);
        // The core item is kept on the row but hidden from property grids.
        Assert.False(captions["Object"].IsBrowsable);
    }

    [Fact]
    public void Account_RowFormatsMoneyAndPercent()
    {
        var account = new Account(new CoreAccount());
        // The ID joins the account name and the profile: "A1" + "Sim".
        Assert.Equal("A1Sim", account.ID);
        // The expected texts use the current culture's N and P formats, so the test holds under
        // any locale. Equity is shown as a percent because EquityInPrcnt is true.
        Assert.Equal("$" + 1000.5.ToString("N"), account.BalanceStr);
        Assert.Equal(0.25.ToString("P"), account.EquityStr);
        // A null OpenPL is shown as N/A.
        Assert.Equal("N/A", account.OpenPLStr);
        // The two-column ExtAttributes array becomes a name-to-value lookup.
        Assert.Equal("1:50", account.ExtAttributes["Leverage"]);
        Assert.Equal("€", CurrencyUtils.SignByAbbr("EUR"));
        // An unknown code falls back to the code followed by a space.
        Assert.Equal("XYZ ", CurrencyUtils.SignByAbbr("XYZ"));
    }
}
