using System.IO;
using Fenvivia;
using SorApi;
using Xunit;

namespace FrmValriviaDigsgn.Tests
{
    public class SorQueryTests
    {
        // The SOR broker's trading center and connection are not in the repository (the framework host loads the add-in):
        // these two hold the framework's own behaviour and refuse to send orders.
        class SorCenter : BrokerConnectionsTradingCenter
        {
            /// <summary>
            /// Settings go to a test registry key and a temporary folder; the trailing slash lets
            /// file names be appended.
            /// </summary>
            public SorCenter() : base(@"Software\IxteTo\FrmValriviaDigsgn.Tests", Path.Combine(Path.GetTempPath(), "FrmValriviaDigsgn.Tests") + "/", "sor", null, "SOR", false) { }
        }

        class SorConnection : BrokerConnection
        {
            public SorConnection() : base(new BrokerConnectionParam(true, "SOR", "u", "p", "127.0.0.1", "", "", ""), new SorCenter()) { }
            /// <summary>
            /// Returns false so nothing is ever sent; only the inventory that the agent fills is
            /// checked.
            /// </summary>
            protected override bool SendNewBrokerOrder(BrokerOrder order, out string sendResult) { sendResult = "not this test's job"; return false; }
            protected override void SendCancelOrder(BrokerOrder order) { }
        }

        [Fact]
        public void InventoryQueryOfTheRegisteredAgentNetsBuyAndSellPerSymbol()
        {
            // The agent is loaded by its registered type and assembly name.
            var agent = BrokerAddIns.CreateInstance<SorApiQryAgent>("QueryAgent, FrmValriviaDigsgn");
            Assert.NotNull(agent);
            var server = new SimSorServer();
            // Fills net per account and symbol: 3 − 1 = 2 for TXFF6 and for CD, and −2 for the ES
            // option.
            server.FillTwf("9A95", "0012345", "TXFF6", 3);
            server.FillTwf("9A95", "0012345", "TXFF6", -1);
            server.FillFrf("9A95", "0012345", "CD", "202406", "CME", "", "", 3);
            server.FillFrf("9A95", "0012345", "CD", "202406", "CME", "", "", -1);
            server.FillFrf("9A95", "0012345", "ES", "202409", "CME", "C", "5000", -2);
            var conn = new SorConnection();
            var client = new SorClient(server);
            // Results are parsed as they arrive, so the inventory is already filled when
            // QueryInventory returns.
            client.TaskResult += (s, r) => Assert.True(agent.ParseQueryResult(conn, r));

            AccRec acc = AccRec.FetchAccRec("9A95-0012345-");
            acc.AccMarket = AccMarket.TwFut | AccMarket.FrFut;
            Assert.Equal(2, agent.QueryInventory(acc, client));
            Assert.Equal(2, conn.Inventory["9A95-0012345-,TXFF6"]);
            Assert.Equal(2, conn.Inventory["9A95-0012345-,CD.202406.CME"]);
            // The key is "account,symbol". A foreign option's symbol joins month, call/put and
            // strike before the exchange.
            Assert.Equal(-2, conn.Inventory["9A95-0012345-,ES.202409C5000.CME"]);

            AccRec stock = AccRec.FetchAccRec("9A95-0099999-");
            stock.AccMarket = AccMarket.TwStk;
            // An account with only the stock market gets −1.
            Assert.Equal(-1, agent.QueryInventory(stock, client));
            // A result for another kind of query is not parsed.
            Assert.False(agent.ParseQueryResult(conn, new SorTaskResult("other:9A95-0012345-")));
        }
    }
}
