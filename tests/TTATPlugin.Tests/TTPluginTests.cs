using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using ATPluginInterfaceInterop;
using TTATPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTATPlugin.Tests
{
    /// <summary>The core's e-mail notification dialog the plug-in creates (CLSID a812e02b).</summary>
    [ComVisible(true)]
    [Guid("a812e02b-99da-4420-9c5c-af0bdb65b1bd")]
    public class EmailDialog : ILocalEmailSettingsDlgShow
    {
        /// <summary>
        /// Empty bodies: the test only needs a COM-visible class under the CLSID the plug-in
        /// creates.
        /// </summary>
        public void Show(int ParentHWND, string Caption, object LocalSettings) { }
        public void SendMail(string Subject, string Text, object Attachments) { }
    }

    /// <summary>The core's event sink given to Initialize.</summary>
    sealed class Host : MTPA_HOST_ITradingPluginEvents3
    {
        readonly List<string> m_calls = new List<string>();
        /// <summary>
        /// Callbacks can arrive on other threads, so every access to the list takes its lock.
        /// </summary>
        void Add(string s) { lock (m_calls) m_calls.Add(s); }
        public void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price) { Add("rt " + BrokerSymbolName + " " + PriceType); }
        public void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { }
        public void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { Add("message " + Message); }
        public void OnConnectionState(MTPA_ConnectionState State, string Message) { Add("connection " + State); }
        public void OnOrderState(string BrokerSymbolName, string Account, int OrderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus Status, int FilledContracts,
            double AvgFillPrice, double LastFillPrice, string BrokerOrderID, string ErrorMessage) { Add(string.Format("order {0} {1} {2} {3} {4}", BrokerSymbolName, Account, OrderID, Status, FilledContracts)); }
        public void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value) { Add("account " + Account + " " + Attribute + " " + Value); }
        public void OnAccountUpdatesEx(string Account, string Attribute, string Value) { }
        public void OnAccountListChanged(string[] Accounts) { }
        public void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, double Value) { }
        public void OnPositionUpdates2(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, double Value, string Currency) { }
        public void OnMarketPosition(string BrokerSymbolName, string Account, int Position, double AvgPrice) { Add("position " + BrokerSymbolName + " " + Account + " " + Position); }

        public void WaitFor(string call)
        {
            // Polls every 25 ms, up to 400 times (about 10 s), then fails and lists the calls seen
            // so far.
            for (int i = 0; i < 400 && !Has(call); i++) Thread.Sleep(25);
            Assert.True(Has(call), call + " not among " + string.Join("; ", m_calls));
        }
        public bool Has(string call) { lock (m_calls) return m_calls.Contains(call); }
    }

    public class TTPluginTests
    {
        const string AppKey = "4b2c3d4e-0000-4000-8000-000000000001:9f8e7d6c-0000-4000-8000-000000000002";

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh port. Port 0 lets the OS
        /// choose a free one, and the listener is stopped at once so the port is free again.
        /// </summary>
        public TTPluginTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable(IxteTo.WCFConfiguration.TcpPortVariable, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            listener.Stop();
        }

        /// <summary>
        /// Returns only after the host has seen csConnected, so every test starts on a live
        /// session.
        /// </summary>
        static TTPluginImpl Connected(Host host)
        {
            var plugin = new TTPluginImpl();
            plugin.Initialize(host);
            plugin.Connect(new SConnectionParams { m_AppKey = AppKey, m_KeyType = 1 });
            host.WaitFor("connection " + MTPA_ConnectionState.csConnected);
            return plugin;
        }

        /// <summary>
        /// The description holds the symbol hash before the ';', which get_BrokerSymbolName returns
        /// as the broker symbol "1000".
        /// </summary>
        static readonly MTPA_MCSymbolInfo2 ES = new MTPA_MCSymbolInfo2 { SymbolName = "ESZ5", SymbolDescription = "1000;ES Dec25", SymbolExchange = "CME", SymbolCategory = MTPA_MCSymbolCategories.mcFutures };

        [Fact]
        public void Orders_fill_and_updates_reach_the_platform()
        {
            var host = new Host();
            TTPluginImpl plugin = Connected(host);
            try
            {
                string account = plugin.Accounts[0];
                plugin.RequestUpdates(MTPA_UpdatableItems.uiAccountSummary);
                plugin.RequestUpdates(MTPA_UpdatableItems.uiPositions);
                plugin.RequestUpdates(MTPA_UpdatableItems.uiOrders);
                // The equity update shows that the account summary request took effect.
                host.WaitFor("account " + account + " " + MTPA_AccountAttribites.aaEquity + " 100000");

                string symbol = plugin.get_BrokerSymbolName(ES);
                Assert.Equal("1000", symbol);
                var order = new MTPA_SOrder3 { Action = MTPA_OrdrActn.oaBuy, Category = MTPA_OrdrCtgry.ocMarket, Type = MTPA_OrdrType.otRegular, Quantity = 2 };
                // A market buy of 2: the filled report and the resulting position must both show
                // all 2 contracts.
                int id = plugin.PlaceOrder(1, symbol, "", new AdditionalParams { Account = account }, order);
                Assert.True(id > 0);
                host.WaitFor(string.Format("order 1000 {0} {1} {2} 2", account, id, MTPA_OrdrsStatus.osFilled));
                host.WaitFor("position 1000 " + account + " 2");

                // An unknown account and an OCO order are both refused with -1.
                Assert.Equal(-1, plugin.PlaceOrder(1, symbol, "", new AdditionalParams { Account = "NOACCOUNT" }, order));
                var oco = new MTPA_SOrder3 { Action = MTPA_OrdrActn.oaBuy, Category = MTPA_OrdrCtgry.ocOCO, Type = MTPA_OrdrType.otRegular, Quantity = 1, LimitPrice = 5000 };
                Assert.Equal(-1, plugin.PlaceOrder(1, symbol, "", new AdditionalParams { Account = account }, oco));
            }
            finally
            {
                // Teardown runs in reverse of Connected: Disconnect first, then Uninitialize.
                plugin.Disconnect();
                plugin.Uninitialize();
            }
        }

        [Fact]
        public void Subscribed_prices_reach_the_platform()
        {
            var host = new Host();
            TTPluginImpl plugin = Connected(host);
            try
            {
                plugin.SubscribeToRT(plugin.get_BrokerSymbolName(ES));
                host.WaitFor("rt 1000 " + MTPA_RTPriceType.ptTrade);
                host.WaitFor("rt 1000 " + MTPA_RTPriceType.ptBid);
                host.WaitFor("rt 1000 " + MTPA_RTPriceType.ptOffer);
                // Unsubscribes with the same broker symbol that SubscribeToRT used.
                plugin.UnsubscribeFromRT("1000");
            }
            finally
            {
                plugin.Disconnect();
                plugin.Uninitialize();
            }
        }

        [Fact]
        public void Settings_and_properties_persist()
        {
            var plugin = new TTPluginImpl();
            // The round trip must keep both key and key type. Concatenated, they equal AppKey +
            // "2".
            var copy = (SConnectionParams)plugin.DeSerializeConnectionParams(plugin.SerializeConnectionParams(new SConnectionParams { m_AppKey = AppKey, m_KeyType = 2 }));
            Assert.Equal(AppKey + "2", copy.m_AppKey + copy.m_KeyType);
            var trader = (AdditionalParams)plugin.DeSerializeTraderAdditionalParams(plugin.SerializeTraderAdditionalParams(new AdditionalParams { Account = "A1", TIF = 3, TIFDateDays = 5 }));
            Assert.Equal("A1 3 5", trader.Account + " " + trader.TIF + " " + trader.TIFDateDays);

            object value = 1;
            // Both calls pass by ref, so the stored 1 reads back boxed as int 1.
            plugin.put_LocalValue("a", ref value);
            object read = null;
            plugin.get_LocalValue("a", ref read);
            Assert.Equal(1, read);

            Assert.Equal("Trading Technologies 2020", plugin.get_Property(MTPA_PluginProperties.plBroker));
            Assert.Equal("{2ccfe909-e8fd-4d18-86ac-a4bbfb078fba}", plugin.PropertyWindowCLSID, StringComparer.OrdinalIgnoreCase);
            // Market orders offer day time-in-force only.
            Assert.Equal(new[] { (int)MTPA_OrdrTimeInForce.otfDay }, plugin.get_SupportedTIFs(MTPA_OrdrCtgry.ocMarket));
        }
    }
}
