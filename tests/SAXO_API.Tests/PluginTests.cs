using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SAXO_API;
using SaxoTests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAXO_API.Tests
{
    // The plug-in as the core drives it (on the core's UI thread), against the SAXO OpenAPI stand-in; the core's sink records the events.
    public class PluginTests
    {
        const string EURUSD = "EURUSD,FXSPOT,21";
        static readonly List<object> s_events = new List<object>();
        /// <summary>
        /// Built and connected on the UI thread, where the plug-in raises its events. Being static,
        /// one connection serves every test, and events are recorded from the first one on.
        /// </summary>
        static readonly SAXO20_APIClass s_api = SaxoSession.Invoke(() =>
        {
            var api = new SAXO20_APIClass();
            api.OnConnected += () => Add("connected");
            // Account names are recorded as string[], which is what WaitFor<string[]> picks out.
            api.OnAccountList += (ids, names) => Add(names);
            api.OnAvgPositionChanged += e => Add(e);
            api.OnContractData += e => Add(e);
            api.OnOrderState += e => Add(e);
            api.OnBarsReceived += (i, d) => Add(d);
            api.OnTicksReceived += (i, d) => Add(d);
            api.OnPriceChanged += d => Add(d);
            api.Initialize(new TORLAFENConnectParams { m_Server = "1" });
            api.Connect();
            return api;
        });

        /// <summary>
        /// Events come in on the UI thread while tests read from their own thread, hence the lock.
        /// </summary>
        static void Add(object e) { lock (s_events) s_events.Add(e); }

        /// <summary>
        /// Events are never cleared, so matches from earlier tests count too. Tests therefore match
        /// on their own order ids (701, 702). Returns the last match and fails the test with "no
        /// &lt;type&gt;" on timeout.
        /// </summary>
        static T WaitFor<T>(Func<T, bool> match)
        {
            T found = default(T);
            // found and Any are taken under the same lock so that they agree.
            Assert.True(SaxoSession.WaitFor(() => { lock (s_events) { found = s_events.OfType<T>().LastOrDefault(match); return s_events.OfType<T>().Any(match); } }), "no " + typeof(T).Name);
            return found;
        }

        static TORLAFENOrderParams Order(long id, TORLAFENOrderType type, double price, int qty)
        {
            return new TORLAFENOrderParams { m_IntOrderID = id, m_Type = type, m_bBuy = true, m_Price1 = price, m_Quantity = qty, m_bEntry = true,
                m_AddParams = new TORLAFENOrderAddParams { m_Account = "Default USD", m_Flags = TORLAFENOrderTIF.OrderDAY } };
        }

        [Fact]
        public void Connect_ListsAccountsAndBalances()
        {
            Assert.Equal(new[] { "Default USD", "Margin EUR" }, WaitFor<string[]>(n => true));
            // Replay is asked for only after the account list has come in.
            SaxoSession.Invoke(() => s_api.StartReplay(TORLAFENReplayType.ReplayType_All));
            Assert.Equal("EUR", WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Account == "Margin EUR").m_AccountCurrency);
            Assert.Equal(50000, WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Account == "Margin EUR").m_AccountNetLiq);
        }

        [Fact]
        public void SymbolLookup_FindsTheKeyword()
        {
            WaitFor<string>(e => e == "connected");
            SaxoSession.Invoke(() => s_api.RequestContractList(new TORLAFENContractData { m_Symbol = "JPY", m_Type = TORLAFENContractType.ForexContract, m_ID = -1 }));
            Assert.Equal("SBFX", WaitFor<TORLAFENContractData>(c => c.m_BaseSymbol == "USDJPY").m_Exchange);
        }

        [Fact]
        public void Quotes_ComeForTheSubscribedContract()
        {
            WaitFor<string>(e => e == "connected");
            Assert.Equal(1, SaxoSession.Invoke(() => s_api.Subscribe(new TORLAFENDataInfo { m_Contract = EURUSD, m_SubscrType = TORLAFENSubscrType.SubscrType_Status })));
            // A batch can hold slots for other contracts or with no quote yet, so it is searched
            // for EURUSD with an ask above 0.
            OECRTDataArr rt = WaitFor<OECRTDataArr>(d => Enumerable.Range(0, d.m_ContractID.Length).Any(i => d.m_ContractID[i] == EURUSD && d.m_Ask[i] > 0));
            int k = Enumerable.Range(0, rt.m_ContractID.Length).First(i => rt.m_ContractID[i] == EURUSD && rt.m_Ask[i] > 0);
            Assert.True(rt.m_Ask[k] > rt.m_Bid[k] && rt.m_Bid[k] > 1.0);
        }

        [Fact]
        public void TickHistory_IsMadeFromMinuteBars()
        {
            WaitFor<string>(e => e == "connected");
            DateTime now = DateTime.Now;
            SaxoSession.Invoke(() => s_api.RequestHistory(new TORLAFENHistoryRequestParams { m_ID = 5, m_Type = TORLAFENHistoryType.TickHistory, m_Contract = EURUSD, m_StartTime = now.AddMinutes(-3), m_FinishTime = now }));
            TORLAFENTickData ticks = WaitFor<TORLAFENTickData>(t => t.m_Price.Length > 0);
            Assert.True(ticks.m_Price.Length >= 4 && ticks.m_Price.Length <= 16);   // 2 to 4 ticks per 1-minute bar
            Assert.Equal(ticks.m_Price.Length, ticks.m_Time.Length);
        }

        [Fact]
        public void MarketOrder_FillsAndOpensAPosition()
        {
            WaitFor<string[]>(n => true);
            SaxoSession.Invoke(() => s_api.StartReplay(TORLAFENReplayType.ReplayType_PnL));
            WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Account == "Default USD");
            // PlaceOrder returns 1 when the order is sent.
            Assert.Equal(1, SaxoSession.Invoke(() => s_api.PlaceOrder(EURUSD, Order(701, TORLAFENOrderType.MarketOrder, 0, 3000))));
            Assert.Equal(3000, WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 701 && e.m_OrderState == TORLAFENOrderState.OrderCompleted).m_BaseData.m_FilledQuantity);
            Assert.Equal("Default USD", WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Size == 3000).m_Account);
        }

        [Fact]
        public void AccessToken_IsRefreshedHalfwayThroughItsLife()
        {
            WaitFor<string>(e => e == "connected");
            string first = RestBase.GetAccessToken();
            // the token came half its life (expires_in 1200 s) ago: the plug-in's timer refreshes it within 5 s
            FieldInfo received = typeof(SAXO20_APIClass).GetField("AccessTokenUpdateTime", BindingFlags.NonPublic | BindingFlags.Static);
            // The static field is written on the UI thread, where the plug-in's timer reads it.
            // 601 s rather than 600 puts it strictly past half of the 1200 s life.
            SaxoSession.Invoke(() => { received.SetValue(null, DateTime.UtcNow.AddSeconds(-601)); return 0; });
            Assert.True(SaxoSession.WaitFor(() => RestBase.GetAccessToken() != first), "not refreshed");
        }

        [Fact]
        public void LimitOrder_ModifiedThenCancelled()
        {
            WaitFor<string[]>(n => true);
            SaxoSession.Invoke(() => s_api.PlaceOrder(EURUSD, Order(702, TORLAFENOrderType.LimitOrder, 1.0, 1000)));
            WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 702 && e.m_OrderState == TORLAFENOrderState.OrderAccepted);
            TORLAFENOrderParams modified = Order(702, TORLAFENOrderType.LimitOrder, 1.01, 2000);
            // With m_bModify, placing the known id 702 again modifies that order.
            modified.m_bModify = true;
            SaxoSession.Invoke(() => s_api.PlaceOrder(EURUSD, modified));
            // The modify is recognised by its new price and quantity rather than by an order
            // state.
            WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 702 && e.m_BaseData.m_Price == 1.01 && e.m_BaseData.m_TotalQuantity == 2000);
            SaxoSession.Invoke(() => s_api.CancelOrder(702));
            WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 702 && e.m_OrderState == TORLAFENOrderState.OrderCancelled);
        }
    }
}
