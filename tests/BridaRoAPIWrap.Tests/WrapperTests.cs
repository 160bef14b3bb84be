using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BridaRoAPI;
using IxteTo.Common;
using IxteTo.DataFeeds;
using T3OpenGateway;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaRoAPIWrap.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own gateway and wrapper.
    /// </summary>
    public class WrapperTests : IDisposable
    {
        /// <summary>
        /// Ports 0 let the gateway pick free ports, which are read back from TcpPort and HttpPort.
        /// The third argument sets the market's step rhythm.
        /// </summary>
        readonly Gateway m_gateway = new Gateway(0, 0, 100);
        readonly BridaRoWrapper m_wrapper = new BridaRoWrapper();
        readonly List<string> m_info = new List<string>();

        public WrapperTests()
        {
            // Info arrives on wrapper threads, so m_info is only touched under its lock.
            m_wrapper.AdviseInfoChannel((code, addressee, message) => { lock (m_info) m_info.Add(code + " " + message); });
        }

        public void Dispose()
        {
            // The wrapper is disconnected before the gateway stops.
            m_wrapper.Disconnect();
            m_gateway.Dispose();
        }

        EConnectionStates Connect()
        {
            return m_wrapper.Connect("127.0.0.1", m_gateway.TcpPort, "127.0.0.1", m_gateway.HttpPort);
        }

        /// <summary>
        /// Polls for up to 100 × 50 ms = 5 s. The final check lets a success that comes on the last
        /// pass still count.
        /// </summary>
        static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        [Fact]
        public void Connect_ReportsBothChannelsOrNone()
        {
            Assert.Equal(EConnectionStates.CONNECTION_STATE_CONNECTED, Connect());
            // Port 1 has no HTTP listener, so only the API channel comes up.
            Assert.Equal(EConnectionStates.CONNECTION_STATE_CONNECTED_API, m_wrapper.Connect("127.0.0.1", m_gateway.TcpPort, "127.0.0.1", 1));
            Assert.Equal(EConnectionStates.CONNECTION_STATE_DISCONNECTED, m_wrapper.Connect("127.0.0.1", 1, "127.0.0.1", 1));
        }

        [Fact]
        public void RealTime_GivesAskBidTradeAndStatusLine()
        {
            Connect();
            var fields = new HashSet<int>();
            double[] line = null;
            m_wrapper.AdviseRT((hash, price, vol, field) => { lock (fields) fields.Add(field); },
                               (hash, o, h, l, last, vol) => line = new[] { o, h, l, last, vol });
            m_wrapper.SubscribeRealTime("ENI", "MTA", "MTA.MTA.123");
            // Three distinct fields plus one status line must arrive before the values are
            // checked.
            Assert.True(WaitFor(() => { lock (fields) return fields.Count == 3 && line != null; }));
            Assert.Equal(new[] { 200, 201, 202 }, fields.OrderBy(f => f));
            // Line order is open, high, low, last, volume. High must be at least low and open, and
            // volume must be positive.
            Assert.True(line[1] >= line[2] && line[1] >= line[0] && line[4] > 0);
        }

        [Fact]
        public void Disconnect_EndsTimeAndSales()
        {
            Connect();
            int trades = 0;
            m_wrapper.AdviseRT((hash, price, vol, field) => { if (field == (int)ETickType.TICK_TYPE_TRADE) Interlocked.Increment(ref trades); }, (hash, o, h, l, last, vol) => { });
            m_wrapper.SubscribeRealTime("ENI", "MTA", "MTA.MTA.123");
            Assert.True(WaitFor(() => trades > 0));
            m_wrapper.Disconnect();
            // In-flight trades are allowed to land before the counter is reset.
            Thread.Sleep(100);
            trades = 0;
            m_gateway.Market.Place("MTA.MTA.123", "BUY", "1", "MEG", null, false); // its fill prints a trade at the next step
            Assert.True(WaitFor(() => { lock (m_gateway.Market.Lock) return m_gateway.Market.Orders.Any(o => o.Filled == 1); }));
            // Gives a trade printed by the fill time to arrive. Any such trade would break the
            // test.
            Thread.Sleep(200);
            Assert.Equal(0, trades);
        }

        [Fact]
        public void Dom_GivesFiveLevelsOutwards()
        {
            Connect();
            List<DOMlvl> levels = null;
            m_wrapper.AdviseDOM((id, l, last) => levels = l);
            m_wrapper.SubscribeDOM(7, "MTA.MTA.123");
            Assert.True(WaitFor(() => levels != null));
            Assert.Equal(5, levels.Count);
            for (int i = 1; i < 5; i++)
                Assert.True(levels[i].Ask > levels[i - 1].Ask && levels[i].Bid < levels[i - 1].Bid);
        }

        [Fact]
        public void HourBars_KeepOpenHighLowInPlace()
        {
            Connect();
            List<BarData> bars = null;
            m_wrapper.AdviseOnHistoryBar((req, data) => bars = data);
            DateTime to = DateTime.UtcNow.Date, from = to.AddDays(-2);
            m_wrapper.RequestHistory("ENI", "MTA", "MTA.MTA.123", 1, Resolution.RESOLUTION_HOURLY, 1, from, to, "");
            // The reply is checked right after the call, so the callback must have run before
            // RequestHistory returned.
            Assert.NotEmpty(bars);
            // Price is the bar's close. High and low must bound both open and close.
            Assert.All(bars, b => Assert.True(b.High >= Math.Max(b.Open, b.Price) && b.Low <= Math.Min(b.Open, b.Price) && b.Low < b.High));
            Assert.All(bars, b => Assert.InRange(b.Time, from, to));
        }

        [Fact]
        public void History_UnknownItemGivesEmptyReplyAndError()
        {
            Connect();
            List<TickData> ticks = null;
            m_wrapper.AdviseOnHistoryTick((req, data) => ticks = data);
            m_wrapper.RequestHistory("X", "MTA", "MTA.MTA.999", 2, Resolution.RESOLUTION_TICK, 1, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow, "");
            Assert.Empty(ticks);
            Assert.Contains(m_info, m => m.Contains("TITE"));
        }

        [Fact]
        public void SearchAndAccounts()
        {
            Connect();
            SymbolData[] found = null;
            m_wrapper.AdviseOnSearch((pattern, data) => found = data);
            m_wrapper.SearchSymbols("eni");
            Assert.Equal("ENI", found.Single().Name);
            Assert.Equal("Stocks", found[0].Type);
            // Desc holds the hash and the full name, separated by ';'.
            Assert.Equal("MTA.MTA.123;ENI SPA", found[0].Desc);
            Assert.Equal(new[] { "A1", "A2" }, m_wrapper.GetAccountNames());
            m_wrapper.AddTicker("IDEM.IDEM.789", "FIB5");
            Assert.Equal("Futures", m_wrapper.SymbolByHash("IDEM.IDEM.789").Type);
        }

        [Fact]
        public void Orders_FillReachesStatesPositionAndBalanceOfTheAccount()
        {
            Connect();
            var states = new List<int>();
            string balanceAccount = null;
            int position = 0;
            m_wrapper.AdviseOrderStates((acc, hash, id, q, qf, action, pl, ps, pf, state) => { lock (states) states.Add(state); });
            m_wrapper.AdviseBalanceUpadates((acc, balance) => balanceAccount = acc);
            m_wrapper.AdvisePositionsUpadates((acc, hash, qty, avg) => position = qty);
            m_wrapper.AdviseOpenPLCallback((acc, hash, pl, cur) => { });
            m_wrapper.SubscribeOrderStates("A1");
            m_wrapper.SubscribeBalanceUpdates("A1");
            m_wrapper.SubscribePositionUpdates("A1");
            Assert.True(WaitFor(() => balanceAccount != null));
            Assert.Equal("A1", balanceAccount);

            // A limit and stop of -1 make this order fill at once.
            Assert.True(m_wrapper.PlaceOrder("MTA.MTA.123", "A1", true, 10, -1, -1) > 0);
            Assert.True(WaitFor(() => position == 10));
            Assert.True(WaitFor(() => { lock (states) return states.Contains((int)IxteTo.Broker.EOrderState.ORDER_STATUS_FILLED); }));

            // Selling at a limit of 999 leaves the order open, so it can then be cancelled.
            int limit = m_wrapper.PlaceOrder("MTA.MTA.123", "A1", false, 5, 999, -1);
            Assert.True(WaitFor(() => { lock (states) return states.Count >= 3; }));
            Assert.True(m_wrapper.CancelOrder(limit));
            Assert.True(WaitFor(() => { lock (states) return states.Last() == (int)IxteTo.Broker.EOrderState.ORDER_STATUS_CUSTOM_CANCELLED; }));
        }

        [Fact]
        public void StopOrder_FillIsReportedOnceUnderItsOwnId()
        {
            Connect();
            var states = new List<string>();
            m_wrapper.AdviseOrderStates((acc, hash, id, q, qf, action, pl, ps, pf, state) => { lock (states) states.Add(id + " " + (IxteTo.Broker.EOrderState)state); });
            m_wrapper.SubscribeOrderStates("A1");
            m_wrapper.AddTicker("MTA.MTA.123", "ENI");
            int stop = m_wrapper.PlaceOrder("MTA.MTA.123", "A1", true, 10, -1, 1); // the first quote triggers it
            Assert.True(WaitFor(() => { lock (states) return states.Contains(stop + " " + IxteTo.Broker.EOrderState.ORDER_STATUS_FILLED); }));
            Thread.Sleep(300);
            // After the stop fires, every state is still reported under the stop's own id.
            lock (states) Assert.All(states, s => Assert.StartsWith(stop + " ", s));
            lock (m_info) Assert.Single(m_info, m => m.Contains("have been changed to BridaRo ID"));
        }

        [Fact]
        public void Orders_RejectedByGatewayGiveNegativeIdAndReason()
        {
            Connect();
            // An unknown instrument gets a negative id.
            Assert.True(m_wrapper.PlaceOrder("MTA.MTA.999", "A1", true, 1, 10, -1) < 0);
            Assert.Contains(m_info, m => m.Contains("TITE = the financial instrument"));
        }

        [Fact]
        public void LostGateway_IsReportedAndRecovered()
        {
            Connect();
            m_wrapper.SubscribeRealTime("ENI", "MTA", "MTA.MTA.123");
            int tcp = m_gateway.TcpPort, http = m_gateway.HttpPort;
            m_gateway.Dispose();
            Assert.True(WaitFor(() => { lock (m_info) return m_info.Any(m => m.EndsWith(" CL")); }));
            // The same ports are reused so the wrapper can reconnect to the address it knew.
            using (new Gateway(tcp, http, 100))
            {
                // Recovery is given up to 200 × 50 ms = 10 s, twice as long as WaitFor.
                for (int i = 0; i < 200 && !m_info.Any(m => m.EndsWith(" CR")); i++) Thread.Sleep(50);
                Assert.Contains(m_info, m => m.EndsWith(" CR"));
            }
        }
    }
}
