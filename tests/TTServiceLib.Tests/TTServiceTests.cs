using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using IxteTo;
using TTServiceLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTServiceLib.Tests
{
    /// <summary>A client of the TT service (what the data feed and the trading plug-in are): records the callbacks.</summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Client : ITTCallbacks
    {
        /// <summary>
        /// A concurrent collection is needed because callbacks run with ConcurrencyMode.Multiple
        /// and no synchronization context.
        /// </summary>
        public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();
        public void TTInfo(int code, int addressee, string info) { }
        public void OnConnectionState(int state) { Calls.Add("state " + state); }
        public void OnOrderState(string account, string symbol, int id, int q, int qFilled, int action, double limitPrice, double stopPrice, double executionPrice,
            int state, string brokerID, int TIFType, DateTime TIFDate) { Calls.Add(string.Format("order {0} {1} {2}/{3} state {4}", account, id, qFilled, q, state)); }
        public void OnRealTime(RTTick tick) { Calls.Add("tick " + tick.SymbolHash + " " + tick.Field); }
        public void OnStatusLine(SLData tick) { }
        public void OnHistoryTicks(int reqID, HTick[] ticks) { }
        public void OnHistoryBars(int reqID, HBar[] bars) { }
        public void OnSymbolSearch(string pattern, Symbol[] symbols) { Calls.Add("search " + pattern + " " + (symbols == null ? 0 : symbols.Length)); }
        public void OnDOM(int id, DOMData data) { Calls.Add("dom " + id + " " + data.Levels.Length); }
        public void OnBalance(string account, double balance) { }
        public void OnPosition(string account, string symbol_hash, int quantity, double avg_price, double pl, string currency) { }
        public void OnPositionPL(string account, string symbol_hash, double openPL, string currency) { }

        /// <summary>
        /// Calls not matching the prefix are taken and dropped. Returns null when nothing arrives
        /// within timeoutMs.
        /// </summary>
        public string Next(string prefix, int timeoutMs = 10000)
        {
            string call;
            while (Calls.TryTake(out call, timeoutMs))
                if (call.StartsWith(prefix))
                    return call;
            return null;
        }
    }

    public class TTServiceTests : IDisposable
    {
        const string AppKey = "1b2c3d4e-0000-4000-8000-000000000001:9f8e7d6c-0000-4000-8000-000000000002";
        /// <summary>
        /// The session id is the key followed by the key type used in Connect.
        /// </summary>
        const string CID = AppKey + "1";
        readonly WeServiceHost m_host;

        public TTServiceTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable(WCFConfiguration.TcpPortVariable, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            listener.Stop();
            // Created after the port variable is set, so the host sees this test's port.
            m_host = new WeServiceHost();
        }

        public void Dispose()
        {
            // xUnit disposes the class after each test, so no host outlives its test.
            m_host.Destroy();
        }

        static ITTService Open(Client client)
        {
            // The pipe path ends in the product name without spaces or dots, e.g. "My App 1.0"
            // becomes "MyApp10".
            var address = new EndpointAddress(WCFConfiguration.ServiceUri(new Uri("net.pipe://localhost/TTServiceLib/TTService/" +
                ProductPathInfo.ProductPathInfo.ProductName.Replace(" ", "").Replace(".", ""))));
            return new DuplexChannelFactory<ITTService>(new InstanceContext(client), WCFConfiguration.BindingFor(address, null), address).CreateChannel();
        }

        static readonly Symbol ES = new Symbol("ESZ5", "1000;ES Dec25", "CME", "Futures");

        [Fact]
        public void Market_data_reaches_the_data_feeds_of_the_session()
        {
            var feed = new Client();
            ITTService service = Open(feed);
            // The client kind and session id are joined by the delimiter. Registering alone
            // creates the session, before any Connect.
            service.Register("DataFeed1" + Utils.TTParamsDelimeterStr + CID);
            Assert.NotNull(TTAPIWrap.TTCoreImpl.GetImpl(CID));
            Assert.True(service.Connect(new ConnectionParams(AppKey, 1)));
            Assert.Equal("state 5", feed.Next("state 5"));

            service.DataSubscribe(CID, ES);
            // The tick arrives under the hash taken from the description before ';'.
            Assert.StartsWith("tick 1000 20", feed.Next("tick"));
            service.DOMSubscribe(CID, 3, ES);
            Assert.Equal("dom 3 10", feed.Next("dom"));
            service.SearchSymbols(CID, "NQ");
            Assert.Equal("search NQ 1", feed.Next("search"));
            // A search answers twice: first the matches for NQ, then a closing call whose pattern
            // is TTSearchCompleteString with no symbols.
            Assert.Equal("search " + Utils.TTSearchCompleteString + " 0", feed.Next("search"));

            service.UnRegister("DataFeed1" + Utils.TTParamsDelimeterStr + CID);
            // Unregistering the only client of the session removes it.
            Assert.Null(TTAPIWrap.TTCoreImpl.GetImpl(CID));
        }

        [Fact]
        public void Orders_reach_the_broker_profiles_only()
        {
            // A key of its own gives this test a session id apart from the other test's.
            const string AppKey = "2b2c3d4e-0000-4000-8000-000000000001:9f8e7d6c-0000-4000-8000-000000000002", CID = AppKey + "1";
            var broker = new Client();
            var feed = new Client();
            ITTService brokerService = Open(broker), feedService = Open(feed);
            brokerService.Register("BrokerProfile1" + Utils.TTParamsDelimeterStr + CID);
            feedService.Register("DataFeed1" + Utils.TTParamsDelimeterStr + CID);
            Assert.True(brokerService.Connect(new ConnectionParams(AppKey, 1)));

            string account = brokerService.AccountsList(CID)[0];
            brokerService.OrderUpdatesSubscribe(CID, account);
            int id = brokerService.PlaceOrder(CID, "1000", account, new Order { IsBuy = true, Quantity = 2, PriceLimit = -1, PriceStop = -1, TIFType = 1 });
            Assert.True(id > 0);
            Assert.Equal(string.Format("order {0} {1} 2/2 state 3", account, id), broker.Next("order " + account + " " + id + " 2/2"));
            // The data feed of the same session must get no order callback within 1 s.
            Assert.Null(feed.Next("order", 1000));
            // An unknown session id makes PlaceOrder return -1.
            Assert.Equal(-1, brokerService.PlaceOrder("unknown session", "1000", account, new Order()));

            feedService.UnRegister("DataFeed1" + Utils.TTParamsDelimeterStr + CID);
            brokerService.UnRegister("BrokerProfile1" + Utils.TTParamsDelimeterStr + CID);
        }

        [Fact]
        public void Converters_and_wire_contracts_carry_the_symbol()
        {
            var utils = new TTUtils();
            // The root comes from the name (ESZ5 gives ES), not from the description.
            Symbol symbol = utils.SymbolData2Symbol(new TTAPIWrap.SymbolData("ESZ5", "h;x", "CME", "Futures") { PriceScale = 0.25 });
            Assert.Equal("ES", symbol.Root);
            Assert.Equal(0.25, symbol.PriceScale);
            // After the leading 0, DOMlvl takes ask, bid, ask size and bid size in that order.
            DOMLevel level = utils.NativeLevel2DOMLevel(new TTAPIWrap.DOMlvl(0, 1.5, 1.4, 10, 20));
            Assert.Equal(new[] { 1.5, 1.4, 10, 20 }, new[] { level.Ask, level.Bid, level.AskSize, level.BidSize });

            var serializer = new DataContractSerializer(typeof(Symbol));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, ES);
            // Rewind first, or ReadObject would start at the end of the stream.
            stream.Position = 0;
            var copy = (Symbol)serializer.ReadObject(stream);
            Assert.Equal(new[] { "ESZ5", "ES", "1000;ES Dec25", "CME", "Futures" }, new[] { copy.Name, copy.Root, copy.Description, copy.Exchange, copy.SymbolType });
        }
    }
}
