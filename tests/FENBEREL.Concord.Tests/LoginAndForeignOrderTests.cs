using System;
using System.Linq;
using Fenvivia;
using Xunit;

namespace FENBEREL.Concord.Tests
{
    public class LoginAndForeignOrderTests
    {
        [Fact]
        public void SecondLicenceCheckInOneProcessEndsWithTheRefusalToo()
        {
            using (var server = new LicenceServer.LicenceServer())
            {
                Environment.SetEnvironmentVariable(LicenceUrl.SETTING, server.BaseUrl);
                try
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var boxes = Sim.ClosingMessageBoxes(() =>
                        {
                            string mcName, mcPwd;
                            using (var login = new ConcordBrokerLogin())
                                Assert.False(login.CheckLogin(0, "a123456789", "pass", out mcName, out mcPwd));
                        });
                        Assert.Contains(boxes, b => b.Contains("授權未開通"));
                    }
                }
                finally { Environment.SetEnvironmentVariable(LicenceUrl.SETTING, null); }
            }
        }

        /// <summary>A market order of one lot (the creaters are first touched here, after the trading center set up the markets).</summary>
        static BrokerOrder NewOrder(AccRec acc, string symbol)
        {
            CreateBrokerOrderResult r;
            return ConcordsOrderCreaters.Creaters.CreateBrokerOrder(null, acc, new BrokerSymbol(symbol), OrderPType.Market, 0, 1, OrderEType.New, out r);
        }

        [Fact]
        public void ForeignMarketOrderIsFilled()
        {
            ConcordsConnection conn = Sim.Connect("A123456789");
            BrokerOrder order = NewOrder(conn.AccRecs.Single(), "CN." + Sim.Month + ".SGX");
            string result;
            Assert.True(conn.SendNewOrder(order, out result), result);
            Assert.True(Sim.Wait(() => order.FilledQuantity == 1), order.LastMessage);
        }
    }
}
