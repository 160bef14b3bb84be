using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PRILEDEX;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRILEDEX.Tests
{
    // The plug-in as the core drives it, on a UI thread with a message loop (the plug-in marshals the GF client's
    // events to the thread that connected it), logged in to the GF.Api stand-in's simulated GAIN server.
    public class PluginTests
    {
        /// <summary>
        /// Static fields initialise in order, and StartUI blocks until the control exists, so s_ui
        /// is ready before any Invoke.
        /// </summary>
        static readonly Control s_ui = StartUI();
        static readonly List<object> s_events = new List<object>();
        /// <summary>
        /// Each run gets a unique folder, so the log check sees only this run's files.
        /// </summary>
        static readonly string s_logDir = Path.Combine(Path.GetTempPath(), "priledex-logs-" + Guid.NewGuid().ToString("N"));
        static readonly object s_lock = new object();
        static PRILEDEXClass s_api;

        // Connected at the first use, not in the static initializer: the UI thread must not wait for it.
        static PRILEDEXClass Api()
        {
            // The first call must come from the test thread and not from inside Invoke. Connect
            // holds s_lock while it waits on the UI thread, so a UI-thread call to Api() during
            // that wait would block both threads.
            lock (s_lock)
                return s_api ?? (s_api = Connect("api.openecry.com", "secret", s_events, s_logDir));
        }

        static Control StartUI()
        {
            var ready = new ManualResetEvent(false);
            Control ui = null;
            // The control is created on the STA thread so its handle belongs there.
            // Application.Run then pumps the messages that carry Invoke calls and the plug-in's
            // marshalled events. As a background thread it does not keep the process alive.
            var thread = new Thread(() => { ui = new Control(); ui.CreateControl(); ready.Set(); Application.Run(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Invoke needs a created handle, so the method waits until the thread has made one.
            ready.WaitOne();
            return ui;
        }

        /// <summary>
        /// This runs the call synchronously on the UI thread and hands back its result.
        /// </summary>
        static T Invoke<T>(Func<T> call) { return (T)s_ui.Invoke(call); }

        // Logs go to the BugSlayer log directory of the registry: a temporary one while the plug-in opens its log.
        static PRILEDEXClass Connect(string server, string password, List<object> events, string logDir)
        {
            return Invoke(() => ConnectOnUI(server, password, events, logDir));
        }

        static PRILEDEXClass ConnectOnUI(string server, string password, List<object> events, string logDir)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\IxteTo\\BugSlayer");
            object old = key.GetValue("BugSlayer\\Log Directory");
            // The directory has to be set before the plug-in is created and connected. Afterwards
            // the earlier value is put back, or deleted when there was none.
            key.SetValue("BugSlayer\\Log Directory", logDir);
            var api = new PRILEDEXClass();
            // Handlers run on the UI thread while WaitFor reads from the test thread, so every
            // access to the list takes its lock.
            Action<object> add = e => { lock (events) events.Add(e); };
            api.OnConnected += () => add("connected");
            api.OnConnectFailed += reason => add("failed: " + reason);
            // Account names arrive as string[], which is what the WaitFor<string[]> calls below
            // match.
            api.OnAccountList += (ids, names) => add(names);
            api.OnAvgPositionChanged += e => add(e);
            api.OnContractData += e => add(e);
            api.OnContractStatus += (c, name, ready) => add(Tuple.Create(c, ready));
            api.OnPriceChanged += e => add(e);
            api.OnDOMChanged += (c, rows) => add(rows);
            api.OnBarsReceived += (i, d) => add(Tuple.Create(i, d));
            api.OnTicksReceived += (i, d) => add(Tuple.Create(i, d));
            api.OnOrderState += e => add(e);
            api.OnOrderFilled += e => add(e);
            api.OnError += e => add(e);
            api.Initialize(new TORLAFENConnectParams { m_Server = server, m_numPort = 9200, m_Login = "trader", m_Password = password });
            api.Connect();
            if (old == null) key.DeleteValue("BugSlayer\\Log Directory"); else key.SetValue("BugSlayer\\Log Directory", old);
            return api;
        }

        /// <summary>
        /// Events are never removed from s_events, so a match can come from an earlier test. Order
        /// IDs and contracts keep these apart. The newest event is searched first, polling every 50
        /// ms for up to 20 seconds.
        /// </summary>
        static T WaitFor<T>(Func<T, bool> match, List<object> events = null)
        {
            events = events ?? s_events;
            DateTime end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end)
            {
                lock (events)
                    foreach (T e in events.OfType<T>().Reverse())
                        if (match(e)) return e;
                Thread.Sleep(50);
            }
            throw new TimeoutException("no " + typeof(T).Name);
        }

        /// <summary>
        /// This returns -1 when the contract is not in this update.
        /// </summary>
        static int Row(OECRTDataArr d, string contract) { return Array.FindIndex(d.m_ContractID, c => c == contract); }

        static TORLAFENOrderParams Order(int id, TORLAFENOrderType type, bool buy, double price, int qty)
        {
            // Every order is an entry, manual, DAY order on account TRD1001.
            return new TORLAFENOrderParams { m_IntOrderID = id, m_Type = type, m_bBuy = buy, m_Price1 = price, m_Quantity = qty, m_bEntry = true, m_bManualTrading = true,
                m_AddParams = new TORLAFENOrderAddParams { m_Account = "TRD1001", m_Flags = TORLAFENOrderTIF.OrderDAY } };
        }

        static double Ask(string contract)
        {
            Invoke(() => Api().Subscribe(new TORLAFENDataInfo { m_Contract = contract, m_SubscrType = TORLAFENSubscrType.SubscrType_Status }));
            // Only updates that contain the contract count, and the newest one gives the ask.
            OECRTDataArr rt = WaitFor<OECRTDataArr>(d => Row(d, contract) >= 0);
            return rt.m_Ask[Row(rt, contract)];
        }

        static void Ready(string contract)
        {
            Api();
            // A received account list means the login is complete, and only then is the contract
            // asked for.
            WaitFor<string[]>(n => true);
            Invoke(() => Api().IsContractReady(contract));
            WaitFor<Tuple<string, bool>>(s => s.Item1 == contract && s.Item2);
        }

        [Fact]
        public void Connect_LogsInThroughTheRenamedServer_AndListsTheAccounts()
        {
            Api();
            Assert.Equal(new[] { "TRD1001", "TRD1002" }, WaitFor<string[]>(n => true));
            // A position event with an empty contract carries the account's balance.
            Assert.Equal(25000, WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Account == "TRD1002" && e.m_Contract == "").m_AccountCash);
            // Logs may sit in subfolders of the log directory, so all directories are searched.
            Assert.Contains(Directory.GetFiles(s_logDir, "oecserverproxy_*.log0", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("CONNECT START"));
        }

        [Fact]
        public void Connect_WithAWrongPassword_ReportsBadCredentials()
        {
            var events = new List<object>();
            // An own event list keeps this connection's failure out of the shared one.
            PRILEDEXClass failed = Connect("api.gainfutures.com", "wrong", events, s_logDir);
            Assert.Equal("failed: BadCreditionals", WaitFor<string>(e => e.StartsWith("failed"), events));
            Assert.DoesNotContain("connected", events.OfType<string>().ToList());
            Invoke(() => failed.Disconnect() + failed.UnInitialize()); // its timer would serve the order lists it shares with the other
        }

        [Fact]
        public void AccountList_SendsBalances()
        {
            Api();
            WaitFor<string[]>(n => true);
            Assert.Equal(1, Invoke(() => Api().RequestAccountList()));
            TORLAFENAvgPositionChangedEvent balance = WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Account == "TRD1001" && e.m_Contract == "");
            Assert.Equal("USD", balance.m_AccountCurrency);
            // Net liquidation value must equal cash plus open P&L.
            Assert.Equal(balance.m_AccountCash + balance.m_AccountOpenPL, balance.m_AccountNetLiq);
        }

        [Fact]
        public void IsContractReady_LooksTheContractUp()
        {
            Api();
            WaitFor<string[]>(n => true);
            // The first call reports 0 because the contract is not loaded yet. Once the status
            // event arrives, the same call returns 1.
            Assert.Equal(0, Invoke(() => Api().IsContractReady("NQH7")));
            WaitFor<Tuple<string, bool>>(s => s.Item1 == "NQH7" && s.Item2);
            TORLAFENContractData data = WaitFor<TORLAFENContractData>(c => c.m_Symbol == "NQH7");
            Assert.Equal(0.25, data.m_TickSize);
            Assert.Equal("CME", data.m_Exchange);
            Assert.Equal(1, Invoke(() => Api().IsContractReady("NQH7")));
        }

        [Fact]
        public void Subscribe_SendsQuotesAndDepth()
        {
            Ready("ESH7");
            double ask = Ask("ESH7");
            Assert.True(ask > 6000);
            Assert.Equal(1, Invoke(() => Api().Subscribe(new TORLAFENDataInfo { m_Contract = "ESH7", m_SubscrType = TORLAFENSubscrType.SubscrType_DOM })));
            OECDOMRowArr dom = WaitFor<OECDOMRowArr>(d => true);
            // With the 0.25 tick, ask levels sit one tick apart and the spread is a single tick.
            Assert.Equal(0.25, dom.Ask[1] - dom.Ask[0]);
            Assert.Equal(dom.Bid[0] + 0.25, dom.Ask[0]);
            // Only the four SET flags inside the mask are compared, and other bits are ignored.
            Assert.Equal((int)(E_DOMRow.SET_ASK | E_DOMRow.SET_ASKSIZE | E_DOMRow.SET_BID | E_DOMRow.SET_BIDSIZE), dom.Flags[0] & 0x1b);
        }

        [Fact]
        public void Subscribe_AfterDisconnectAndConnect_SendsQuotesAgain()
        {
            var events = new List<object>();
            PRILEDEXClass api = Connect("api.gainfutures.com", "secret", events, s_logDir);
            var quotes = new TORLAFENDataInfo { m_Contract = "ESH7", m_SubscrType = TORLAFENSubscrType.SubscrType_Status };
            // The second round runs after reconnecting on the same object. Clearing the list after
            // each disconnect makes the second round wait for new events only.
            for (int round = 0; round < 2; round++)
            {
                WaitFor<string[]>(n => true, events);
                Invoke(() => api.IsContractReady("ESH7"));
                WaitFor<Tuple<string, bool>>(s => s.Item1 == "ESH7" && s.Item2, events);
                Assert.Equal(1, Invoke(() => api.Subscribe(quotes)));
                WaitFor<OECRTDataArr>(d => Row(d, "ESH7") >= 0, events);
                Invoke(() => api.Disconnect());
                lock (events) events.Clear();
                if (round == 0) Invoke(() => api.Connect());
            }
            Invoke(() => api.UnInitialize());
        }

        [Fact]
        public void RequestHistory_SendsMinuteBarsAndTicks_ButNoBidMinutes()
        {
            Ready("ESH7");
            DateTime now = DateTime.Now;
            // Now is captured once, so the requested ranges and the tick time check use the same
            // moment.
            Func<int, TORLAFENHistoryType, int, int> request = (id, type, minutes) => Invoke(() => Api().RequestHistory(new TORLAFENHistoryRequestParams
                { m_ID = id, m_Type = type, m_Contract = "ESH7", m_StartTime = now.AddMinutes(-minutes), m_FinishTime = now }));
            Assert.Equal(1, request(11, TORLAFENHistoryType.MinuteHistory, 30));
            TORLAFENBarData bars = WaitFor<Tuple<TORLAFENDataInfo, TORLAFENBarData>>(b => b.Item1.m_ID == 11).Item2;
            Assert.InRange(bars.m_Close.Length, 30, 31);
            Assert.True(bars.m_High.Zip(bars.m_Low, (h, l) => h >= l).All(x => x));
            Assert.Equal(1, request(12, TORLAFENHistoryType.TickHistory, 2));
            TORLAFENTickData ticks = WaitFor<Tuple<TORLAFENDataInfo, TORLAFENTickData>>(t => t.Item1.m_ID == 12).Item2;
            Assert.True(ticks.m_Time.Length >= 8 && ticks.m_Time.All(t => t >= now.AddMinutes(-2)));
            // Bid minute history is refused with 0.
            Assert.Equal(0, request(13, TORLAFENHistoryType.BidMinuteHistory, 30));
        }

        [Fact]
        public void MarketOrder_FillsAndOpensAPosition()
        {
            Ready("ESH7");
            Assert.Equal(1, Invoke(() => Api().PlaceOrder("ESH7", Order(301, TORLAFENOrderType.MarketOrder, true, 0, 2))));
            TORLAFENOrderFilledEvent fill = WaitFor<TORLAFENOrderFilledEvent>(e => e.m_BaseData.m_IntOrderID == 301);
            Assert.Equal(2, fill.m_OrderFill.m_Quantity);
            // m_Size >= 2 also accepts a position grown by earlier fills of this shared
            // connection.
            Assert.Equal(fill.m_OrderFill.m_Price, WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Contract == "ESH7" && e.m_Size >= 2).m_AvgOpenFillPrice);
        }

        [Fact]
        public void LimitOrder_ModifiedThenCancelled()
        {
            Ready("ESH7");
            Invoke(() => Api().PlaceOrder("ESH7", Order(302, TORLAFENOrderType.LimitOrder, false, 9000, 1)));
            WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 302 && e.m_OrderState == TORLAFENOrderState.OrderWorking);
            TORLAFENOrderParams modified = Order(302, TORLAFENOrderType.LimitOrder, false, 8990, 3);
            // With m_bModify set and the same ID, the order is changed in place rather than placed
            // as a new one.
            modified.m_bModify = true;
            Assert.Equal(1, Invoke(() => Api().PlaceOrder("ESH7", modified)));
            WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 302 && e.m_BaseData.m_Price == 8990 && e.m_BaseData.m_TotalQuantity == 3);
            Assert.Equal(1, Invoke(() => Api().CancelOrder(302)));
            WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 302 && e.m_OrderState == TORLAFENOrderState.OrderCancelled);
            // 9000.1 is not a multiple of the 0.25 tick, so the order is refused with 0.
            Assert.Equal(0, Invoke(() => Api().PlaceOrder("ESH7", Order(303, TORLAFENOrderType.LimitOrder, false, 9000.1, 1)))); // off the tick grid
        }

        [Fact]
        public void OCOBatch_TheFilledOrderCancelsTheOther()
        {
            Ready("ESH7");
            double ask = Ask("ESH7");
            var oco = new TORLAFENOrderCollParams { m_CollType = TORLAFENOrderCollType.OCOBatch,
                m_Params = new[] { Order(304, TORLAFENOrderType.LimitOrder, true, ask + 10, 1), Order(305, TORLAFENOrderType.LimitOrder, false, ask + 50, 1) } };
            Assert.Equal(1, Invoke(() => Api().PlaceOrderColl("ESH7", oco)));
            WaitFor<TORLAFENOrderFilledEvent>(e => e.m_BaseData.m_IntOrderID == 304);
            WaitFor<TORLAFENOrderStateEvent>(e => e.m_BaseData.m_IntOrderID == 305 && e.m_OrderState == TORLAFENOrderState.OrderCancelled);
        }

        [Fact]
        public void RequestPositionInfo_SendsEachAccountsPosition()
        {
            Api();
            WaitFor<string[]>(n => true);
            Assert.Equal(1, Invoke(() => Api().RequestPositionInfo("ZBH7")));
            Assert.Equal(116, WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Contract == "ZBH7" && e.m_Account == "TRD1001" && e.m_Size == 1).m_AvgOpenFillPrice);
            // An account without a position in the contract is still reported, with size 0.
            WaitFor<TORLAFENAvgPositionChangedEvent>(e => e.m_Contract == "ZBH7" && e.m_Account == "TRD1002" && e.m_Size == 0);
        }

        [Fact]
        public void PriceTrendInfo_ClassifiesTrades()
        {
            var trend = new PriceTrendInfo(100);
            Assert.Equal(0x10800, trend.Update(101, 100, 101));   // at the ask, up
            Assert.Equal(0x21000, trend.Update(101, 100, 100));   // at the bid, down
            // The arguments read as ask, bid and trade price: 100.2 lies 1.2 above the bid 99 and
            // 1.8 below the ask 102, so it is nearer the bid.
            Assert.Equal(0x28000, trend.Update(102, 99, 100.2f)); // between, nearer the bid, still down
        }
    }
}
