using System.IO;
using ATPluginInterfaceInterop;
using PlatformHost;
using PrireVio;
using PrireVio.BridaRoServiceRef;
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
        public void PropertiesWindow_DefaultsFromTheStoredSettings()
        {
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
            using (FeedProperties.PressOkLater(1))
                Assert.True(new BridaRoPropertiesWindow().ShowProperties(0, (MTPA_HOST_ITradingPlugin)host.Object, new MTPA_MCSymbolInfo2()));
            var p = (SConnectionParams)host.ConnectionParams;
            Assert.Equal(new object[] { "127.0.0.1", (ushort)15333, "127.0.0.1", (ushort)18333 }, new object[] { p.m_IP, p.m_port, p.m_http_IP, p.m_http_port });
        }
    }
}
