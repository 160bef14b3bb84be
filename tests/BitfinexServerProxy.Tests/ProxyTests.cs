using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using BitfinexServerProxy;
using IxteTo;
using IxteTo.DataFeeds;
using Xunit;

/// <summary>The proxy reaches the Bitfinex server in the ServerHost process (started for the CLSID, as COM would),
/// which reaches the API stand-in run here (the host inherits the URL settings).</summary>
public class ProxyTests
{
    /// <summary>The data feed's sink: called back from the server host over remoting.</summary>
    sealed class Sink : MarshalByRefObject
    {
        public readonly ConcurrentQueue<RTTick> Ticks = new ConcurrentQueue<RTTick>();
        public readonly ConcurrentQueue<StatusLine> Lines = new ConcurrentQueue<StatusLine>();
        public byte[] History;
        public readonly ManualResetEvent HistoryDone = new ManualResetEvent(false);

        public void OnRealTime(byte[] data) { foreach (var t in Packer.ProtoUnPack<RTTick>(data)) Ticks.Enqueue(t); }
        public void OnStatusLine(byte[] data) { foreach (var l in Packer.ProtoUnPack<StatusLine>(data)) Lines.Enqueue(l); }
        public void OnHistory(byte[] data, int id) { History = data; HistoryDone.Set(); }
    }

    [Fact]
    public void ServiceListsStreamsAndLoadsHistoryFromTheServerInTheServerHost()
    {
        using (var api = new BitfinexApiServer.ApiServer(0, 100))
        {
            // The variables are set before ServerProxy starts the host process, so the host
            // inherits them.
            Environment.SetEnvironmentVariable("BITFINEX_API_URL", api.ApiUrl);
            Environment.SetEnvironmentVariable("BITFINEX_WS_URL", api.StreamUrl);
            // A new directory per run keeps this host apart from any host started earlier.
            Environment.SetEnvironmentVariable("SERVERHOST_DIR", Path.Combine(Path.GetTempPath(), "BitfinexServerProxy.Tests." + Guid.NewGuid()));
            using (var proxy = new ServerProxy())
            {
                var service = proxy.Service;
                bool error; string message;
                var symbols = service.MarketData.InstrumentsList(out error, out message);
                Assert.False(error, message);
                Assert.Equal(new[] { "BTCUSD", "ETHUSD", "ETHBTC" }, symbols);

                var sink = new Sink();
                var request = new RTSymbolRequest("ETHUSD", FieldType.Trade);
                var line = new SymbolRequest("ETHUSD");
                service.MarketData.SubscribeToRT(request, sink.OnRealTime);
                service.MarketData.SubscribeSL(line, sink.OnStatusLine);
                // Waits up to 30 s for a tick and for a status line that already has a best ask.
                for (int i = 0; i < 300 && (sink.Ticks.IsEmpty || !sink.Lines.Any(l => l.BestAsk.Price > 0)); i++) Thread.Sleep(100);
                Assert.Equal(ConnectionState.Connected, service.Connection.State);
                service.MarketData.UnSubscribeFromRT(request, sink.OnRealTime);
                service.MarketData.UnSubscribeSL(line, sink.OnStatusLine);
                Assert.Equal("ETHUSD", sink.Ticks.First().Symbol);
                // Earlier status lines may have no ask yet, so the first one with a price is used.
                var status = sink.Lines.First(l => l.BestAsk.Price > 0);
                Assert.True(status.BestAsk.Price > status.BestBid.Price && status.BestBid.Price > 0);

                DateTime today = DateTime.UtcNow.Date;
                service.MarketData.LoadData(new HDataRequest("ETHUSD", FieldType.Trade, Resolution.Day, today.AddDays(-3), today, 7), sink.OnHistory);
                Assert.True(sink.HistoryDone.WaitOne(30000));
                // Requesting today-3 to today gives four day bars, stamped at their close.
                Assert.Equal(4, Packer.ProtoUnPack<HBar>(sink.History).Length);
            }
        }
    }
}
