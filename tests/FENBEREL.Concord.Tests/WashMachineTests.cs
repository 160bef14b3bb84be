using System;
using System.Linq;
using Fenvivia;
using Xunit;

namespace FENBEREL.Concord.Tests
{
    public class WashMachineTests
    {
        static WashOrder Stop(int mcOrderID, double price)
        {
            var order = new SNewOrder { PType_ = OrderPType.Stop, Side_ = OrderSide.OS_BUY, Price_ = price, Quantity_ = 1, EType_ = OrderEType.New };
            return new WashOrder(1, 501, mcOrderID, mcOrderID, order, "TXF1", "F029-1234567-");
        }

        [Fact]
        public void StopOrderKeptLocallyIsPlacedAsMarketOrderOnceThePriceCrossesIt()
        {
            ConcordTradingPlugin center = Sim.Center;
            Sim.Connect("A123456789");
            string msg = null;
            APTrader trader = center.CreateTrader(501, new TraderAdditionalParams { BranchID = "F029", AcNo = "1234567" }, "TXF." + Sim.Month, ref msg);
            Assert.NotNull(trader);
            var wm = new WashMachine(center);
            WashOrder mapped = Stop(9001, 17510), unmapped = Stop(9002, 17510);
            center.changAPOrderID(9001, 9001, 9001, false); // the MC -> AP order mapping the plug-in's PlaceOrder keeps
            wm.AddOrders(mapped);
            wm.AddOrders(unmapped);
            wm.ChkAddCancelList();

            wm.setCorrentPrice("TXF1", 17505, DateTime.Now); // below the stop
            wm.setCorrentPrice("TXF1", 19000, DateTime.Now); // beyond the wash price range
            Assert.Equal(9001, mapped.APOrderID);
            Assert.Equal(2, wm.WashOrderList.Count);

            // the quotes arrive on the data-feed thread; the wash machine sends on its own (UI) thread
            var feed = new System.Threading.Thread(() => wm.setCorrentPrice("TXF1", 17520, DateTime.Now));
            feed.Start();
            Func<APOrder> sent = () => trader.APOrders.FirstOrDefault(o => o.OrigPType == OrderPType.Market);
            for (int i = 0; i < 100 && (feed.IsAlive || sent() == null || sent().BrokerOrder == null || sent().BrokerOrder.FilledQuantity == 0); i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            Assert.NotNull(sent().BrokerOrder);
            // a TAIFEX market order goes to the Concord module as AllLimit (price type M) and is filled
            Assert.Equal(1, sent().BrokerOrder.FilledQuantity);
            Assert.Equal(9002, unmapped.APOrderID); // an order the plug-in does not know is not sent
        }
    }
}
