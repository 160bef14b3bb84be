using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using BridaRoAPI;
using BridaRoServiceLib;
using IxteTo.Common;
using T3OpenGateway;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaRoServiceLib.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void BarData2HBar_KeepsEveryValueInPlace()
        {
            // The arguments after the date are open, high, low, close and volume. The test catches
            // any two being swapped.
            HBar bar = new BridaRoUtils().BarData2HBar(new BarData(new DateTime(2020, 1, 2), 1, 3, 0.5, 2, 100));
            Assert.Equal(new[] { 1, 3, 0.5, 2, 100 }, new[] { bar.Open, bar.High, bar.Low, bar.Close, bar.Volume });
        }

        /// <summary>A client of the service as the plug-ins are: it records what the service calls back.</summary>
        class Client : IBridaRoCallbacks
        {
            public readonly List<string> Calls = new List<string>();
            void Add(string call) { lock (Calls) Calls.Add(call); }
            public bool Has(string prefix) { lock (Calls) return Calls.Exists(c => c.StartsWith(prefix)); }
            public void BridaRoInfo(int code, int addressee, string info) { Add("info " + info); }
            public void OnConnectionState(int state) { Add("state " + (EConnectionStates)state); }
            public void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action, double l, double s, double e, int state) { Add("order " + id + " " + state); }
            public void OnRealTime(RTTick tick) { Add("rt " + tick.SymbolHash + " " + tick.Field); }
            public void OnStatusLine(SLData tick) { Add("sl " + tick.SymbolHash); }
            public void OnHistoryTicks(int reqID, HTick[] ticks) { Add("ticks " + reqID + " " + ticks.Length); }
            public void OnHistoryBars(int reqID, HBar[] bars) { Add("bars " + reqID + " " + bars.Length); }
            public void OnSymbolSearch(string pattern, Symbol[] symbols) { Add("symbols " + symbols.Length); }
            public void OnDOM(int id, DOMData data) { Add("dom " + data.Levels.Length); }
            public void OnBalance(string account, double balance) { Add("balance " + account); }
            public void OnPosition(string account, string symbol_hash, int quantity, double avg_price) { Add("position " + quantity); }
            public void OnPositionPL(string account, string symbol_hash, double openPL, string currency) { Add("pl " + currency); }
        }

        /// <summary>
        /// Asks the OS for a free port, then releases it for the service to bind.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Polls for up to 200 × 50 ms = 10 s, then asserts.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        [Fact]
        public void ServerHost_ServesTheRelayToRegisteredClients()
        {
            int port = FreePort();
            // The port must be set before the host is built so the service listens on it.
            Environment.SetEnvironmentVariable(ServiceAddress.TcpPortVariable, port.ToString());
            var host = new BridaRoServerHost();
            // Advise returns the holder count. The Unadvise in finally must bring it back to 0.
            Assert.Equal(1, host.Advise());
            var client = new Client();
            try
            {
                using (var gateway = new Gateway(0, 0, 100))
                {
                    // The binding is TCP, so the pipe address has to come back from Get as a TCP
                    // address on the chosen port.
                    var factory = new DuplexChannelFactory<IBridaRoService>(new InstanceContext(client), new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, SendTimeout = TimeSpan.FromSeconds(15) },
                        new EndpointAddress(ServiceAddress.Get("net.pipe://localhost/BridaRoServiceLib/BridaRoService")));
                    IBridaRoService service = factory.CreateChannel();
                    // The client registers before connecting, so the state change reaches it.
                    service.Register("DataFeed1");
                    Assert.True(service.Connect(new ConnectionParams("127.0.0.1", (ushort)gateway.TcpPort, "127.0.0.1", (ushort)gateway.HttpPort)));
                    WaitFor(() => client.Has("state esConnected"));

                    var symbol = new Symbol("ENI", "MTA.MTA.123;ENI SPA", "MTA", "Stocks");
                    // Request id 5 comes back as "bars 5".
                    service.HistorySubscribe(symbol, 5, 3, 1, DateTime.UtcNow.AddDays(-2), DateTime.UtcNow, "");
                    WaitFor(() => client.Has("bars 5"));
                    service.SearchSymbols("MIB");
                    WaitFor(() => client.Has("symbols 1"));
                    service.DataSubscribe(symbol);
                    WaitFor(() => client.Has("rt MTA.MTA.123 202") && client.Has("sl MTA.MTA.123"));

                    string account = service.AccountsList()[0];
                    service.BalanceUpdatesSubscribe(account);
                    WaitFor(() => client.Has("balance A1"));
                    service.OrderUpdatesSubscribe(account);
                    service.MarketPositionUpdatesSubscribe(account);
                    int id = service.PlaceOrder("MTA.MTA.123", account, new Order { IsBuy = true, Quantity = 3, PriceLimit = -1, PriceStop = -1 });
                    // The fill, the new position and a fresh balance must all reach the client.
                    WaitFor(() => client.Has("order " + id + " " + (int)IxteTo.Broker.EOrderState.Filled) && client.Has("position 3") && client.Has("balance A1"));
                    service.UnRegister("DataFeed1");
                    ((IClientChannel)service).Abort();
                }
            }
            finally
            {
                // Runs even after a failure, so the host is always released and the port variable
                // cleared.
                Assert.Equal(0, host.Unadvise());
                Environment.SetEnvironmentVariable(ServiceAddress.TcpPortVariable, null);
            }
        }
    }
}
