using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ATPluginInterfaceInterop;
using Com.Lmax.Api;
using DORSANIX.TradingPlugin;
using LMAX.Common;
using LMAX.TradingPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LMAXTradingPlugin.Tests
{
    /// <summary>The core's side given to the plug-in and its settings window.</summary>
    sealed class Host : MTPA_HOST_ITradingPluginEvents3, MTPA_HOST_ITradingPlugin
    {
        /// <summary>
        /// Both lists are filled from plug-in callbacks on other threads; readers lock the same
        /// list.
        /// </summary>
        public readonly List<string> Events = new List<string>();
        public readonly List<Tuple<int, MTPA_OrdrsStatus, MTPA_SOrder3>> Orders = new List<Tuple<int, MTPA_OrdrsStatus, MTPA_SOrder3>>();
        public object ConnectionParams { get; set; }
        public object TraderAdditionalParams { get; set; }

        public void OnRealTime(string s, MTPA_RTPriceType t, double p) { lock (Events) Events.Add("rt " + t); }
        public void OnMessage(MTPA_MessageType t, MTPA_ErrorCodes c, string m) { }
        public void OnMessage(int id, MTPA_MessageType t, MTPA_ErrorCodes c, string m) { }
        public void OnConnectionState(MTPA_ConnectionState s, string m) { lock (Events) Events.Add("connection " + s); }
        /// <summary>
        /// Records the plug-in's order id, the status and the order as reported, in arrival order.
        /// </summary>
        public void OnOrderState(string s, string a, int id, MTPA_SOrder3 o, MTPA_OrdrsStatus st, int f, double avg, double last, string b, string e)
        {
            lock (Orders) Orders.Add(Tuple.Create(id, st, o));
        }
        public void OnAccountUpdates(string a, MTPA_AccountAttribites at, double v) { lock (Events) Events.Add("account " + at); }
        public void OnAccountUpdatesEx(string a, string at, string v) { }
        public void OnAccountListChanged(string[] a) { }
        public void OnPositionUpdates(string s, string a, MTPA_PositionAttribites at, double v) { }
        public void OnPositionUpdates2(string s, string a, MTPA_PositionAttribites at, double v, string c) { }
        /// <summary>
        /// Produces the text "position USD/JPY 2" that the trading test waits for.
        /// </summary>
        public void OnMarketPosition(string s, string a, int p, double avg) { lock (Events) Events.Add("position " + s + " " + p); }
    }

    public class LMAXTradingPluginTests
    {
        static LMAXTradingPluginTests()
        {
            // A fresh host folder per run, so no host file from an earlier run is picked up.
            Environment.SetEnvironmentVariable("SERVERHOST_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LMAXTradingPlugin.Tests." + Guid.NewGuid()));
        }

        /// <summary>
        /// A good-till-cancelled limit order, the shape most tests here need.
        /// </summary>
        static MTPA_SOrder3 Limit(MTPA_OrdrActn action, int qty, double price)
        {
            return new MTPA_SOrder3 { Action = action, Category = MTPA_OrdrCtgry.ocLimit, Quantity = qty, LimitPrice = price, TIFType = MTPA_OrdrTimeInForce.MTPA_TIF_GTC };
        }

        /// <summary>
        /// Same 10 s poll as the other suites: 200 × 50 ms plus a final check.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void ConvertersMapCategoriesAndTimeInForce()
        {
            var market = new MTPA_SOrder3 { Category = MTPA_OrdrCtgry.ocMarket, TIFType = MTPA_OrdrTimeInForce.MTPA_TIF_NONE };
            // A market order with no time-in-force maps to immediate-fill-or-kill; a GTC limit
            // maps to GOOD_TILL_CANCELLATION.
            Assert.Equal(TimeInForce.IMMEDIATE_FILL_OR_KILL, OrderUtils.TIFFromOrder(market));
            Assert.Equal(TimeInForce.GOOD_TILL_CANCELLATION, OrderUtils.TIFFromOrder(Limit(MTPA_OrdrActn.oaBuy, 1, 1)));
            Assert.Equal(MTPA_MCSymbolCategories.MTPA_MCSYMCAT_HardAssets, SymbolUtils.GetCategoryFromAsset("INDEX"));
            Assert.Equal(MTPA_RTPriceType.ptOffer, SymbolUtils.MCTickType(FieldType.Ask));
            var p = OrderUtils.ParamsFromOrder(1001, 4001, Limit(MTPA_OrdrActn.oaSell, 3, 1.25));
            Assert.Equal(OrderCategory.Limit, p.Category);
            // A sell carries a negative signed quantity: sell 3 gives -3.
            Assert.Equal(-3m, p.SignedQuantity);
            Assert.Equal(1.25, p.Price);
            // Stop-limit orders have no mapping and throw.
            Assert.Throws<Exception>(() => OrderUtils.CategoryFromOrder(new MTPA_SOrder3 { Category = MTPA_OrdrCtgry.ocStopLimit }));
        }

        [Fact]
        public void ModifyIsCancelThenPlaceAndRejectRestoresTheOldOrder()
        {
            // ao is the working order, broker id "a". changed asks for price 1.1 and quantity 1.
            var ao = new SActiveOrder(Limit(MTPA_OrdrActn.oaBuy, 2, 1.0), "EUR/USD", "1001", 4001) { MC_ID = 7, BrokerID = "a" };
            var changed = new SActiveOrder(Limit(MTPA_OrdrActn.oaBuy, 1, 1.1), "EUR/USD", "1001", 4001) { MC_ID = 7 };
            // A price change starts with a cancel. A second request while that cancel is pending
            // does nothing.
            Assert.Equal(SActiveOrder.eModeAction.eOMCancel, ao.ModifyOrder(changed, MTPA_ModifiableOrderFields.MOF_PRICE));
            Assert.Equal(SActiveOrder.eModeAction.eOMNone, ao.ModifyOrder(changed, MTPA_ModifiableOrderFields.MOF_PRICE));

            // The report that all 2 of "a" are cancelled.
            var cancelled = new Com.Lmax.Api.Order.Order { InstructionId = "a", Quantity = 2, CancelledQuantity = 2, OrderType = Com.Lmax.Api.Order.OrderType.LIMIT, LimitPrice = 1.0m };
            // Once the cancel lands, the changed order is placed. The price becomes 1.1, but the
            // quantity stays 2 because only MOF_PRICE was requested.
            Assert.Equal(SActiveOrder.eModeAction.eOMPlace, ao.OnOrderState(new Order(cancelled)));
            Assert.Equal(1.1, ao.Order3.LimitPrice);
            Assert.Equal(2, ao.Order3.Quantity);

            // The replacement "b" is rejected, so the order is placed again at the old price of
            // 1.0.
            var placed = new Order(ao.OrderPlaceParams, "b");
            placed.OnReject("INVALID_PRICE");
            Assert.Equal(SActiveOrder.eModeAction.eOMPlace, ao.OnOrderState(placed));
            Assert.Equal(1.0, ao.Order3.LimitPrice);
        }

        [Fact]
        public void SettingsWindowGivesStoredDefaults()
        {
            // Stores the login under "Trading", where the settings window reads its defaults.
            ParamsStorage.Save(new LoginParams("https://web-order.london-demo.lmax.com", "demo", "demo", ProductType.CFD_DEMO), "Trading");
            var host = new Host { ConnectionParams = "" };
            // ConnectionParams starts empty, so the stored login is filled in and true is
            // returned.
            Assert.True(new TradingPluginPropWnd().SetDefaultProperties(host, new MTPA_MCSymbolInfo2()));
            Assert.Equal("demo", ((string)host.ConnectionParams).FromString<LoginParams>().UserName);
            // ConnectionParams is now set, so a second call changes nothing and returns false.
            Assert.False(new TradingPluginPropWnd().SetDefaultProperties(host, new MTPA_MCSymbolInfo2()));
        }

        [Fact]
        public void SettingsWindowShowsTheStoredLoginAndOkSetsIt()
        {
            ParamsStorage.Save(new LoginParams("https://web-order.london-demo.lmax.com", "demo", "demo", ProductType.CFD_DEMO), "Trading");
            var host = new Host();
            // ShowProperties blocks in a modal dialog. This WinForms timer ticks on the same
            // thread's message loop, which the dialog keeps running, and presses OK.
            var ok = new System.Windows.Forms.Timer { Interval = 500 }; // the user presses OK
            ok.Tick += (s, e) =>
            {
                var dialog = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().LastOrDefault();
                // The dialog may not be open yet on the first tick.
                if (dialog == null) return;
                // Stopped before the click, so OK is pressed only once.
                ok.Stop();
                ((System.Windows.Forms.Button)dialog.AcceptButton).PerformClick();
            };
            ok.Start();
            new TradingPluginPropWnd().ShowProperties(0, host, new MTPA_MCSymbolInfo2());
            ok.Dispose();
            // The password survives the AsString/FromString round trip through ConnectionParams.
            Assert.Equal("demo", ((string)host.ConnectionParams).FromString<LoginParams>().Password);
        }

        [Fact]
        public void PluginConnectsTradesModifiesAndReports()
        {
            var host = new Host();
            var plugin = new TradingPlugin();
            plugin.Initialize(host);
            plugin.Connect(new LoginParams("https://web-order.london-demo.lmax.com", "demo", "demo", ProductType.CFD_DEMO).AsString());
            Assert.True(plugin.IsConnected);
            // The demo account list holds only "1001".
            Assert.Equal(new[] { "1001" }, plugin.Accounts);
            Assert.Equal(1.0, plugin.get_MCSymbolInfo("USD/JPY").MinMove);

            // The returned id is the one the host later sees in OnOrderState.
            int buy = plugin.PlaceOrder(1, "USD/JPY", "", null, new MTPA_SOrder3 { Action = MTPA_OrdrActn.oaBuy, Category = MTPA_OrdrCtgry.ocMarket, Quantity = 2 });
            // The test expects this sell limit at 500 to stay working rather than fill.
            int sell = plugin.PlaceOrder(1, "USD/JPY", "", null, Limit(MTPA_OrdrActn.oaSell, 1, 500));
            WaitFor(() => { lock (host.Orders) return host.Orders.Any(o => o.Item1 == buy && o.Item2 == MTPA_OrdrsStatus.MTPAORSTATUS_FILLED)
                                                    && host.Orders.Any(o => o.Item1 == sell && o.Item2 == MTPA_OrdrsStatus.MTPAORSTATUS_WORKING); });
            // The filled buy of 2 must show up as a position of 2.
            WaitFor(() => { lock (host.Events) return host.Events.Contains("position USD/JPY 2"); });

            // Only the price changes, so the same plug-in id must come back as working at 600.
            plugin.ModifyOrder(1, sell, "USD/JPY", "", null, Limit(MTPA_OrdrActn.oaSell, 1, 600), MTPA_ModifiableOrderFields.MOF_PRICE);
            WaitFor(() => { lock (host.Orders) return host.Orders.Any(o => o.Item1 == sell && o.Item2 == MTPA_OrdrsStatus.MTPAORSTATUS_WORKING && o.Item3.LimitPrice == 600); });
            plugin.CancelOrder(1, sell);
            WaitFor(() => { lock (host.Orders) return host.Orders.Any(o => o.Item1 == sell && o.Item2 == MTPA_OrdrsStatus.MTPAORSTATUS_CANCELED); });
            // Exactly one CANCELED for the sell order: the cancel made inside the modify must not
            // be reported as one.
            Assert.Equal(1, host.Orders.Count(o => o.Item1 == sell && o.Item2 == MTPA_OrdrsStatus.MTPAORSTATUS_CANCELED));

            plugin.Disconnect();
            Assert.False(plugin.IsConnected);
            // Disconnect must end with a csDisconnected event.
            Assert.Equal("connection " + MTPA_ConnectionState.csDisconnected, host.Events.Last());
        }
    }
}
