using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ATPluginInterfaceInterop;
using PlatformHost;
using PrireVio;
using PrireVio.BridaRoServiceRef;
using T3OpenGateway;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaRo_ATPlugin.Tests
{
    public class PluginTests
    {
        [Fact]
        public void RealTime_FieldsReachTheHostAsBidAskLast()
        {
            var host = new TradingHost { Out = new StringWriter() };
            var plugin = new BridaRoPluginImpl();
            plugin.Initialize((MTPA_HOST_ITradingPluginEvents)host.Object);
            plugin.SubscribeToRT("MTA.MTA.123"); // no service: the subscription is kept, the request fails
            // Field 200 becomes ptBid, 202 becomes ptOffer and 201 becomes ptTrade.
            plugin.OnRealTime(new RTTick { SymbolHash = "MTA.MTA.123", Price = 10.4, Field = 200 });
            plugin.OnRealTime(new RTTick { SymbolHash = "MTA.MTA.123", Price = 10.5, Field = 202 });
            plugin.OnRealTime(new RTTick { SymbolHash = "MTA.MTA.123", Price = 10.45, Field = 201 });
            plugin.OnRealTime(new RTTick { SymbolHash = "", Field = -1 }); // the service's idle ping
            string printed = host.Out.ToString();
            Assert.Contains("RealTime MTA.MTA.123 ptBid=10.4", printed);
            Assert.Contains("RealTime MTA.MTA.123 ptOffer=10.5", printed);
            Assert.Contains("RealTime MTA.MTA.123 ptTrade=10.45", printed);
        }

        [Fact]
        public void Balance_ReachesTheHostForItsAccount()
        {
            var host = new TradingHost { Out = new StringWriter() };
            var plugin = new BridaRoPluginImpl();
            plugin.Initialize((MTPA_HOST_ITradingPluginEvents)host.Object);
            plugin.OnBalance("A1", 1234.5);
            Assert.Contains("Account A1 MTPA_AccountBalance=1234.5", host.Out.ToString());
        }

        [Fact]
        public void Modify_ReplacementFillsUnderTheHostsId()
        {
            // A free port for the service is taken from the OS and released before use.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Environment.SetEnvironmentVariable("BRIDARO_SERVICE_TCP_PORT", ((IPEndPoint)l.LocalEndpoint).Port.ToString());
            l.Stop();
            using (var gateway = new Gateway(0, 0, Timeout.Infinite)) // the test moves the market
            {
                var host = new TradingHost { Out = new StringWriter() };
                var plugin = new BridaRoPluginImpl();
                plugin.Initialize((MTPA_HOST_ITradingPluginEvents)host.Object);
                plugin.Connect(new SConnectionParams { m_IP = "127.0.0.1", m_port = (ushort)gateway.TcpPort, m_http_IP = "127.0.0.1", m_http_port = (ushort)gateway.HttpPort });
                plugin.RequestUpdates(MTPA_UpdatableItems.MTPA_UpdOrdersStates);
                var order = new MTPA_SOrder3 { Action = MTPA_OrdrActn.oaSell, Category = MTPA_OrdrCtgry.MTPA_OC_Limit, Quantity = 5, LimitPrice = 99 };
                int id = plugin.PlaceOrder(0, "MTA.MTA.123", "A1", new AdditionalParams(), order);
                // The market only moves on Step here, so the order is acknowledged by this step.
                gateway.Market.Step();
                // Out is read under a lock on itself.
                Func<string, bool> has = text => { lock (host.Out) return host.Out.ToString().Contains(text); };
                // Polls for up to 100 × 50 ms = 5 s.
                Func<string, bool> printed = text => { for (int i = 0; i < 100 && !has(text); i++) Thread.Sleep(50); return has(text); };
                Assert.True(printed("Order " + id + " MTA.MTA.123 account A1: osSubmitted"));
                // Lowering the sell limit to 1 makes the order fill on the next step.
                order.LimitPrice = 1;
                plugin.ModifyOrder(0, id, "MTA.MTA.123", "A1", new AdditionalParams(), order, MTPA_ModifiableOrderFields.MTPA_Modify_Limit);
                gateway.Market.Step();
                Assert.True(printed("Order " + id + " MTA.MTA.123 account A1: osFilled filled=5"));
                // The replacement order must never show up under a new id.
                Assert.False(has("Order " + (id + 1)));
                // The plugin is uninitialized before the gateway is disposed.
                plugin.Uninitialize();
            }
            // Cleared so later tests use the default service port.
            Environment.SetEnvironmentVariable("BRIDARO_SERVICE_TCP_PORT", null);
        }

        [Fact]
        public void PropertiesWindow_DefaultsFromTheStoredSettings()
        {
            // The window reads these stored settings. With SimulatedVisible false, the stored
            // "True" for Simulated must not take effect.
            IxteTo.Utils.WriteSettings(new[] { "TCPAddress", "TCPPort", "HttpAddress", "HttpPort", "Simulated", "SimulatedVisible" },
                                       new[] { "127.0.0.1", "15333", "127.0.0.1", "18333", "True", "false" });
            var host = new TradingHost { Out = new StringWriter() };
            new BridaRoPropertiesWindow().SetDefaultProperties((MTPA_HOST_ITradingPlugin)host.Object, new MTPA_MCSymbolInfo2());
            var p = (SConnectionParams)host.ConnectionParams;
            Assert.Equal(new object[] { "127.0.0.1", (ushort)15333, "127.0.0.1", (ushort)18333 }, new object[] { p.m_IP, p.m_port, p.m_http_IP, p.m_http_port });
            Assert.False(((AdditionalParams)host.TraderAdditionalParams).Simulated); // simulation hidden: off
        }

        [Fact]
        public void PropertiesWindow_ShowsTheStoredSettingsAndOkSetsThem()
        {
            IxteTo.Utils.WriteSettings(new[] { "TCPAddress", "TCPPort", "HttpAddress", "HttpPort", "Simulated", "SimulatedVisible" },
                                       new[] { "127.0.0.1", "15333", "127.0.0.1", "18333", "False", "false" });
            var host = new TradingHost { Out = new StringWriter() };
            // Presses OK on the modal window so that ShowProperties returns true.
            using (FeedProperties.PressOkLater(1))
                Assert.True(new BridaRoPropertiesWindow().ShowProperties(0, (MTPA_HOST_ITradingPlugin)host.Object, new MTPA_MCSymbolInfo2()));
            var p = (SConnectionParams)host.ConnectionParams;
            Assert.Equal(new object[] { "127.0.0.1", (ushort)15333, "127.0.0.1", (ushort)18333 }, new object[] { p.m_IP, p.m_port, p.m_http_IP, p.m_http_port });
        }
    }
}
