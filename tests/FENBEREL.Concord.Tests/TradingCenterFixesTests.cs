using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ATPluginInterface;
using Concord.API.Future.Client;
using Fenvivia;
using Xunit;

namespace FENBEREL.Concord.Tests
{
    /// <summary>The jobs behind the licence check: the core's calls through the plug-in's MTPA interfaces, the
    /// Concord broker behind the ucClient stand-in, and what the core's host is told.</summary>
    public class TradingCenterFixesTests
    {
        const int TraderId = 23;
        const string Account = "F029-1234567-";

        /// <summary>The core's broker symbol name of a TAIFEX symbol (category|exchange|name|expiry|big point value|root).</summary>
        static string Symbol(string name) { return string.Format("0|TAIFEX|{0}|{1:yyyy/MM/dd}|200|{2}", name, DateTime.Today.AddDays(20), name.Substring(0, 3)); }

        static int Place(string symbol, MTPA_OrdrCtgry category, double limit)
        {
            var order = new MTPA_SOrder3 { Action = MTPA_OrdrActn.oaBuy, Category = category, Type = MTPA_OrdrType.MTPA_ENTRY, Quantity = 1, LimitPrice = limit };
            return ((MTPA_ITradingPlugin3)Sim.Center).PlaceOrder(TraderId, Symbol(symbol), Account, new TraderAdditionalParams(), order);
        }

        /// <summary>Lets the plug-in's UI-thread work run until done (or 5 s).</summary>
        static bool Until(Func<bool> done)
        {
            for (int i = 0; i < 250 && !done(); i++) { Application.DoEvents(); Thread.Sleep(20); }
            return done();
        }

        /// <summary>The order states the core's host was told of an order.</summary>
        static bool Told(int orderId, string state) { return Sim.HostOut.ToString().Split('\n').Any(l => l.Contains(" Order " + orderId + " ") && l.Contains(state)); }

        [Fact]
        public void RestingOrderIsCancelledAtTheBroker()
        {
            Sim.Connect("A123456789");
            int id = Place("TXF." + Sim.Month, MTPA_OrdrCtgry.ocLimit, 100);
            Assert.True(Until(() => Told(id, "osSubmitted")));
            ((MTPA_ITradingPlugin)Sim.Center).CancelOrder(TraderId, id);
            Assert.True(Until(() => Told(id, "osCanceled")));
            Assert.Equal(1, ucClient.Broker.Orders.Last().Cancelled);
        }

        [Fact]
        public void BrokerRejectionReachesTheCoreWithItsText()
        {
            Sim.Connect("A123456789");
            int id = Place("TEF." + Sim.Month, MTPA_OrdrCtgry.ocLimit, 100);
            Assert.True(Until(() => Told(id, "osRejected")));
            Assert.True(Told(id, "商品代號錯誤"));
        }

        [Fact]
        public void RefusedLoginEndsDisconnectedWithTheRefusal()
        {
            int before = Sim.HostOut.ToString().Length;
            Sim.Connect("A123456789", "");
            Assert.Contains("Connection csDisconnected \"帳號認證失敗\"", Sim.HostOut.ToString().Substring(before));

            ConcordsConnection conn = Sim.Connect("A123456789");
            before = Sim.HostOut.ToString().Length;
            typeof(ConcordsConnection).GetMethod("OnFGeneralReport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(conn, new object[] { "998", "登入錯誤" });
            Assert.Contains("Connection csDisconnected \"登入錯誤\"", Sim.HostOut.ToString().Substring(before));
        }

        [Fact]
        public void MarketOrderOnTaiwanFuturesIsFilled()
        {
            Sim.Connect("A123456789");
            int id = Place("TXF." + Sim.Month, MTPA_OrdrCtgry.ocMarket, 0);
            Assert.True(Until(() => Told(id, "osFilled")));
            Assert.Equal("M", ucClient.Broker.Orders.Last().PriceType);
        }

        [Fact]
        public void TriggeredStopLimitIsSentAsLimitOrder()
        {
            ConcordTradingPlugin center = Sim.Center;
            Sim.Connect("A123456789");
            string msg = null;
            APTrader trader = center.CreateTrader(502, new TraderAdditionalParams { BranchID = "F029", AcNo = "1234567" }, "TXF." + Sim.Month, ref msg);
            var wm = new WashMachine(center);
            var order = new SNewOrder { PType_ = OrderPType.StopLimit, Side_ = OrderSide.OS_BUY, Price_ = 17510, StopLimitPrice_ = 17515, Quantity_ = 1, EType_ = OrderEType.New };
            center.changAPOrderID(9101, 9101, 9101, false);
            wm.AddOrders(new WashOrder(1, 502, 9101, 9101, order, "TXF1", Account));
            wm.ChkAddCancelList();

            var feed = new Thread(() => wm.setCorrentPrice("TXF1", 17520, DateTime.Now));
            feed.Start();
            Func<APOrder> sent = () => trader.APOrders.FirstOrDefault(o => o.OrigPType == OrderPType.Limit);
            Assert.True(Until(() => !feed.IsAlive && sent() != null && sent().BrokerOrder != null && sent().BrokerOrder.OrderNo != null));
            Assert.Equal(17515, sent().BrokerOrder.OrigPrice);
        }

        [Fact]
        public void PositionsStayTheBrokersAfterReLogin()
        {
            if (!ucClient.Broker.Users.ContainsKey("B200000002"))
                ucClient.Broker.AddUser("B200000002", "pw", "F029", "7000002");
            lock (ucClient.Broker)
            {
                ucClient.Broker.Orders.Add(new SimBroker.WorkOrder { BrkNo = "F029", AcNo = "7000002", Symbol = "TXF" + Sim.Month, Side = "B", PriceType = "L", Qty = 2, Filled = 2 });
                ucClient.Broker.Orders.Add(new SimBroker.WorkOrder { BrkNo = "F029", AcNo = "7000002", Symbol = "MXF" + Sim.Month, Side = "S", PriceType = "L", Qty = 1, Filled = 1 });
            }
            var positions = (OutsideOrdPosInfo)typeof(BaseImplFENBEREL).GetField("OutsideOrderPos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sim.Center);
            Func<string, int> position = key => positions.GetPositionByBrokerSymbolName(key).Single(p => positions.GetAccKey(p) == "F029-7000002-").Position;

            for (int login = 0; login < 2; login++)
                Sim.Connect("B200000002", "pw");
            positions.SetBrokerSymbolName("TXF." + Sim.Month, "TXF");
            positions.SetBrokerSymbolName("MXF." + Sim.Month, "MXF");
            Assert.Equal(2, position("TXF"));
            Assert.Equal(-1, position("MXF"));
        }

        [Fact]
        public void QuotesArriveForPriceTriggeringOnceTheQuoteServiceLoggedOn()
        {
            ConcordTradingPlugin center = Sim.Center;
            center.CommonSettings.IsOnlyTradeT = false; // else TAIFEX quotes are dropped by the hour of the clock
            ((MTPA_ITradingPluginSymbology)center).SubscribeToRT("1|TWSE|2330|2099/12/31|1|2330");
            ((MTPA_ITradingPluginSymbology)center).SubscribeToRT(Symbol("TXF1"));
            Assert.True(Until(() => center.getSymbolMarketPrice("TWSE", "2330") > 0));
            Assert.True(Until(() => center.getSymbolMarketPrice("TAIFEX", "TXF1") > 0));
        }
    }
}
