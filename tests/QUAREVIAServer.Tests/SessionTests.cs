using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BRILEREX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUAREVIAServer.Tests
{
    /// <summary>BRILEREXClass against the simulated Web API session (stubs/WebAppClient), events pumped as the host does.</summary>
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test logs on afresh and Dispose
        /// disconnects it.
        /// </summary>
        readonly BRILEREXClass api = new BRILEREXClass();
        readonly List<string> events = new List<string>();
        readonly List<TORLAFENOrderStateEvent> states = new List<TORLAFENOrderStateEvent>();
        readonly List<TORLAFENOrderFilledEvent> fills = new List<TORLAFENOrderFilledEvent>();
        readonly List<TORLAFENAvgPositionChangedEvent> positions = new List<TORLAFENAvgPositionChangedEvent>();
        TORLAFENBarData bars;
        string[] accounts;
        OECRTDataArr prices;

        public SessionTests()
        {
            api.OnConnected += () => events.Add("connected");
            api.OnError += m => events.Add("error " + m);
            api.OnDisconnected += u => events.Add("disconnected");
            api.OnAccountList += (a, n) => accounts = a;
            api.OnContractData += c => events.Add("contract " + c.m_Symbol);
            api.OnContractStatus += (c, f, r) => events.Add("status " + c + " " + r);
            api.OnPriceChanged += p => prices = p;
            api.OnOrderState += s => states.Add(s);
            api.OnOrderFilled += f => fills.Add(f);
            api.OnAvgPositionChanged += p => positions.Add(p);
            api.OnBarsReceived += (i, b) => bars = b;
            api.OnTicksReceived += (i, t) => { };
            api.OnDOMChanged += (c, d) => { };
            api.OnOrderHistoryState += (id, s) => { };
            // The handlers are attached before this call, so events raised while connecting are
            // recorded.
            api.Initialize(new TORLAFENConnectParams { m_Server = "wss://127.0.0.1/sim", m_Login = "demo", m_Password = "demo" });
            // A return of 1 only means the connection started. Logon completes later, when the
            // account list arrives.
            Assert.Equal(1, api.Connect());
            Pump(() => accounts != null);
        }

        public void Dispose()
        {
            api.Disconnect();
        }

        /// <summary>
        /// Events arrive through the message queue. This loop runs DoEvents until the condition
        /// holds or 10 seconds pass, then fails with "timed out" if the condition still does not
        /// hold.
        /// </summary>
        static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "timed out");
        }

        static TORLAFENOrderParams Order(int id, bool buy, string account)
        {
            // This is a market entry for 2 contracts; the account travels in the additional
            // params.
            return new TORLAFENOrderParams { m_IntOrderID = id, m_Type = TORLAFENOrderType.MarketOrder, m_bBuy = buy, m_Quantity = 2, m_bEntry = true, m_AddParams = new TORLAFENOrderAddParams { m_Account = account } };
        }

        [Fact]
        public void Logon_Subscribe_MarketOrder_FillsAndMovesThePosition()
        {
            Assert.Contains("connected", events);
            Assert.Equal(new[] { "DEMO-1", "DEMO-2" }, accounts);

            api.Subscribe(new TORLAFENDataInfo { m_Contract = "EPZ5", m_SubscrType = TORLAFENSubscrType.SubscrType_Status });
            // This waits for both the status event and a first price above 4000, with the first
            // contract ID in the array equal to 1.
            Pump(() => events.Contains("status EPZ5 True") && prices.m_ContractID != null && prices.m_ContractID[0] == 1 && prices.m_Last.Any(p => p > 4000));
            Assert.Contains(prices.m_Last, p => p > 4000);

            Assert.Equal(1, api.PlaceOrder("EPZ5", Order(9001, true, "DEMO-1")));
            Pump(() => fills.Any(f => f.m_BaseData.m_IntOrderID == 9001));
            TORLAFENOrderFilledEvent fill = fills.Single(f => f.m_BaseData.m_IntOrderID == 9001);
            Assert.Equal(2, fill.m_OrderFill.m_Quantity);
            // OrderSent is the first state reported for the order.
            Assert.Equal(TORLAFENOrderState.OrderSent, states.First(s => s.m_BaseData.m_IntOrderID == 9001).m_OrderState);
            Pump(() => positions.Any(p => p.m_Contract == "EPZ5" && p.m_Account == "DEMO-1" && p.m_Size > 0));
        }

        [Fact]
        public void MinuteHistory_ComesAsBarsInTheRequestedRange()
        {
            // The contract status is awaited before any request, as in the other tests.
            api.IsContractReady("EPZ5");
            Pump(() => events.Contains("status EPZ5 True"));
            DateTime to = DateTime.UtcNow;
            api.RequestHistory(new TORLAFENHistoryRequestParams { m_ID = 1, m_Type = TORLAFENHistoryType.MinuteHistory, m_Contract = "EPZ5", m_StartTime = to.AddMinutes(-30), m_FinishTime = to });
            Pump(() => bars.m_Time != null);
            // Thirty minutes of minute bars are requested; the range 29 to 31 allows for partial
            // minutes at either end.
            Assert.InRange(bars.m_Time.Length, 29, 31);
            // Each close must lie within the overall low and high of the returned bars.
            Assert.All(bars.m_Close, c => Assert.InRange(c, bars.m_Low.Min(), bars.m_High.Max()));
        }

        [Fact]
        public void OrderForAnUnknownAccount_IsRejected()
        {
            api.IsContractReady("EPZ5");
            Pump(() => events.Contains("status EPZ5 True"));
            // The rejected state is read without pumping, so it must already have been raised
            // inside PlaceOrder.
            Assert.Equal(0, api.PlaceOrder("EPZ5", Order(9002, false, "NOBODY")));
            TORLAFENOrderStateEvent state = states.Single(s => s.m_BaseData.m_IntOrderID == 9002);
            Assert.Equal(TORLAFENOrderState.OrderRejected, state.m_OrderState);
            Assert.Contains("Account", state.m_Text);
        }

        [Fact]
        public void OcoBatch_ModifyThenCancelOne_CancelsBoth()
        {
            api.IsContractReady("EPZ5");
            Pump(() => events.Contains("status EPZ5 True"));
            TORLAFENOrderParams low = Order(9101, true, "DEMO-1"), high = Order(9102, false, "DEMO-1");
            // The limits of 3000 and 6000 lie on either side of prices above 4000, so neither
            // order should fill.
            low.m_Type = high.m_Type = TORLAFENOrderType.LimitOrder;
            low.m_Price1 = 3000;
            high.m_Price1 = 6000;
            Assert.Equal(1, api.PlaceOrderColl("EPZ5", new TORLAFENOrderCollParams { m_CollType = TORLAFENOrderCollType.OCOBatch, m_Params = new[] { low, high } }));
            // Both orders must report Working with a non-zero OCO ID.
            Pump(() => states.Count(s => s.m_OrderState == TORLAFENOrderState.OrderWorking && s.m_BaseData.m_OCOID != 0) == 2);

            low.m_Price1 = 3100;
            // Placing again with the same internal ID 9101 modifies the order, and the new price
            // 3100 shows in a later state.
            Assert.Equal(1, api.PlaceOrder("EPZ5", low));
            Pump(() => states.Any(s => s.m_BaseData.m_IntOrderID == 9101 && s.m_BaseData.m_Price == 3100));

            // Cancelling one OCO member cancels both, so two Cancelled states are expected.
            Assert.Equal(1, api.CancelOrder(9102));
            Pump(() => states.Count(s => s.m_OrderState == TORLAFENOrderState.OrderCancelled) == 2);
            // No order of this batch (IDs above 9100) may have filled.
            Assert.DoesNotContain(fills, f => f.m_BaseData.m_IntOrderID > 9100);
        }
    }
}
