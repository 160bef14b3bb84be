using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using BitfinexServer;
using BitfinexServer.Model;
using BitfinexServerProxy;
using IxteTo;
using IxteTo.DataFeeds;
using MessageCenterNet.Interface;
using MessageCenterNet.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The server core against the Bitfinex API stand-in (one per test run: the server reads its URLs once).</summary>
public class ServerTests
{
    /// <summary>
    /// One API server serves the whole run. Its URLs are placed in the environment before any
    /// server core exists, because the core reads them only once.
    /// </summary>
    static readonly BitfinexApiServer.ApiServer Api = StartApi();

    static BitfinexApiServer.ApiServer StartApi()
    {
        var api = new BitfinexApiServer.ApiServer(0, 100);
        Environment.SetEnvironmentVariable("BITFINEX_API_URL", api.ApiUrl);
        Environment.SetEnvironmentVariable("BITFINEX_WS_URL", api.StreamUrl);
        return api;
    }

    [Fact]
    public void AccessorKeepsOneCorePerLoginAndListsTheSymbolsInUpperCase()
    {
        var accessor = new BitfinexServerCore();
        var first = accessor.Server(new LoginParams("user", "pw"));
        var second = accessor.Server(new LoginParams("user", "pw"));
        // The same login returns the same core.
        Assert.Same(first, second);
        // The shared core stays usable after one Dispose. Only after the second Dispose does the
        // accessor build a new core.
        first.Dispose();
        bool error; string message;
        var symbols = second.MarketData.InstrumentsList(out error, out message);
        Assert.False(error, message);
        Assert.Equal(new[] { "BTCUSD", "ETHUSD", "ETHBTC" }, symbols);
        second.Dispose();
        Assert.NotSame(second, accessor.Server(new LoginParams("user", "pw")));
    }

    [Fact]
    public void StreamGivesTradesBestAskAndBookAndReconnectsWhenAsked()
    {
        var server = new BitfinexServerCore().DefaultServer;
        var states = new ConcurrentQueue<ConnectionState>();
        var ticks = new ConcurrentQueue<RTTick>();
        var books = new ConcurrentQueue<DOMData>();
        TConnectionStateChanged onState = (o, n, m) => states.Enqueue(n);
        // Trades and asks share this handler and are told apart by Data.Field.
        TOnRealTime onTick = data => { foreach (var t in Packer.ProtoUnPack<RTTick>(data)) ticks.Enqueue(t); };
        TOnDOM onDom = data => books.Enqueue(Packer.ProtoUnPack<DOMData>(data)[0]);
        var trades = new RTSymbolRequest("BTCUSD", FieldType.Trade);
        var asks = new RTSymbolRequest("BTCUSD", FieldType.Ask);
        var dom = new DOMSymbolRequest("BTCUSD", 5);
        server.Connection.ConnectionStateChanged += onState;
        server.MarketData.SubscribeToRT(trades, onTick);
        server.MarketData.SubscribeToRT(asks, onTick);
        server.MarketData.SubscribeDOM(dom, onDom);
        try
        {
            Wait(() => ticks.Any(t => t.Data.Field == FieldType.Trade) && ticks.Any(t => t.Data.Field == FieldType.Ask) && books.Any());
            var trade = ticks.First(t => t.Data.Field == FieldType.Trade);
            // The API server may add trades from its own thread while the list is read here.
            lock (Api.Market)
                Assert.Contains(Api.Market.Find("BTCUSD").Trades, t => t.Price == trade.Data.PPoint.Price && Math.Abs(t.Amount) * 10000 == trade.Data.PPoint.Volume);
            var book = books.Last();
            Assert.Equal(5, book.Asks.Length);
            // Asks rise and bids fall away from the spread, and the best bid stays below the best
            // ask.
            Assert.True(book.Asks[0].Price < book.Asks[1].Price && book.Bids[0].Price > book.Bids[1].Price && book.Bids[0].Price < book.Asks[0].Price);

            Api.AskToReconnect();
            Wait(() => states.Contains(ConnectionState.Reconnecting) && states.Last() == ConnectionState.Connected);
            int count = ticks.Count;
            // After reconnecting, the stream must resume, which is shown by more than two new
            // ticks.
            Wait(() => ticks.Count > count + 2);
        }
        finally
        {
            server.MarketData.UnSubscribeFromRT(trades, onTick);
            server.MarketData.UnSubscribeFromRT(asks, onTick);
            server.MarketData.UnSubscribeDOM(dom, onDom);
        }
        // Dropping the last subscription makes the connection go to Disconnected.
        Wait(() => states.Last() == ConnectionState.Disconnected);
        server.Connection.ConnectionStateChanged -= onState;
        Assert.Equal(new[] { ConnectionState.Connecting, ConnectionState.Connected }, states.Take(2).ToArray());
    }

    static void Wait(Func<bool> condition)
    {
        // Waits up to 300 × 100 ms = 30 s, then checks once more so a late success still passes.
        for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
        Assert.True(condition(), "in time");
    }

    static T[] Load<T>(IBitfinexServer server, Resolution resolution, DateTime from, DateTime to, int id)
    {
        byte[] result = null;
        var done = new ManualResetEvent(false);
        server.MarketData.LoadData(new HDataRequest("ETHBTC", FieldType.Trade, resolution, from, to, id), (data, rid) => { result = data; done.Set(); });
        Assert.True(done.WaitOne(30000), "history answered");
        // An empty reply becomes an empty array rather than null.
        return Packer.ProtoUnPack<T>(result) ?? new T[0];
    }

    [Fact]
    public void HistoryGivesBarsAndTicksOfMinuteBarsOrOfTradesAsSet()
    {
        var server = new BitfinexServerCore().DefaultServer;
        DateTime today = DateTime.UtcNow.Date;
        var days = Load<HBar>(server, Resolution.Day, today.AddDays(-5), today, 1);
        // daily bars are stamped at their close: the days from..to-1 give the stamps from+1..to
        Assert.Equal(Enumerable.Range(0, 6).Select(i => today.AddDays(-5 + i)).ToArray(), days.Select(b => b.TimeStamp).ToArray());
        Assert.True(days.All(b => b.High >= b.Low && b.TotalVolume > 0));

        DateTime hour = DateTime.UtcNow.AddHours(-3);
        // The window is cut to a whole hour so the 30 minutes start on a minute boundary.
        hour = hour.Date.AddHours(hour.Hour);
        var minutes = Load<HBar>(server, Resolution.Minute, hour, hour.AddMinutes(30), 2);
        Assert.InRange(minutes.Length, 15, 16); // one trade every two minutes; candles of [from-1m, to-1m], stamped at their close
        Assert.Equal(TimeSpan.FromMinutes(2), minutes[1].TimeStamp - minutes[0].TimeStamp);

        SettingsDataFeed settings; string error;
        Assert.True(server.Settings.ShowProperties(out settings, out error), error);
        Assert.True(settings.HTTicksBarOfMinute); // default
        var ticks = Load<RTTick>(server, Resolution.Tick, hour, hour.AddMinutes(30), 3);
        // With HTTicksBarOfMinute on, each minute bar becomes four ticks: open, high, low, close.
        // For example, 15 bars give 60 ticks.
        Assert.Equal(4 * minutes.Length, ticks.Length);
        Assert.Equal(new[] { minutes[0].Open, minutes[0].High, minutes[0].Low, minutes[0].Close }, ticks.Take(4).Select(t => t.Data.PPoint.Price));

        settings.HTTicksBarOfMinute = false;
        server.Settings.SetProperties(settings);
        try
        {
            ticks = Load<RTTick>(server, Resolution.Tick, hour, hour.AddMinutes(30), 4);
            // With the setting off, the raw trades come back: one every two minutes over 30
            // minutes gives 15.
            Assert.Equal(15, ticks.Length);
            Assert.True(ticks[0].TimeStamp < ticks[14].TimeStamp);
            Assert.Contains(ticks, t => t.Data.Field == FieldType.Ask); // buys
            Assert.Contains(ticks, t => t.Data.Field == FieldType.Bid); // sells
        }
        finally
        {
            // The setting lives in the server shared by all tests, so it is restored whatever
            // happens.
            settings.HTTicksBarOfMinute = true;
            server.Settings.SetProperties(settings);
        }
    }

    [Fact]
    public void RequestsAreLimitedPerMinuteAndALimitErrorBlocksTheMinute()
    {
        var limit = new RequestLimit(RequestType.V1_Symbols);
        // V1_Symbols allows five calls a minute. The sixth and seventh are refused.
        Assert.Equal(new[] { true, true, true, true, true, false, false }, Enumerable.Range(0, 7).Select(_ => limit.IsCallRequest()));

        var candles = new RequestLimit(RequestType.V2_Candles);
        Assert.True(candles.IsCallRequest());
        int count;
        // A limit error blocks the rest of the minute, even after only one call.
        candles.CallLimitError(out count);
        Assert.False(candles.IsCallRequest());
    }

    [Fact]
    public void OutOfRangeVolumeIsCutAndReportedOncePerResolution()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable(MessageCenterClient.TcpPortVariable, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        // The listener only finds a free port. It is stopped so the message-center host can bind
        // that port.
        listener.Stop();
        Uri address = MessageCenterClient.GetServiceAddress();
        var host = new ServiceHost(typeof(MessageCenterService), address);
        host.AddServiceEndpoint(typeof(IMessageService), MessageCenterClient.GetServiceBinding(address), address);
        host.Open();
        try
        {
            var symbol = new SymbolHelper("TESTVOL", true); // volume factor: default 10000
            // 1000000 × 10000 = 10^10 is beyond uint, so it is cut to uint.MaxValue.
            Assert.Equal(uint.MaxValue, symbol.VerifyVolumeMultiplierWarning(Resolution.Tick, 1000000m));
            Assert.Equal(uint.MaxValue, symbol.VerifyVolumeMultiplierWarning(Resolution.Tick, 2000000m));
            // 0.00001 × 10000 = 0.1, which is returned as is but reported as below 1.
            Assert.Equal(0.1m, symbol.VerifyVolumeMultiplierWarning(Resolution.Minute, 0.00001m));
            Assert.Equal(5m, symbol.VerifyVolumeMultiplierWarning(Resolution.Day, 5m)); // days are not scaled

            // Messages arrive asynchronously. Four scaled calls give only two reports, one per
            // resolution, and days give none.
            for (int i = 0; i < 50 && Messages.Instance.AllMessages.Count(m => m.Description.Contains("TESTVOL")) < 2; i++) Thread.Sleep(100);
            var sent = Messages.Instance.AllMessages.Where(m => m.Description.Contains("TESTVOL")).Select(m => m.Description).ToArray();
            Assert.Equal(2, sent.Length);
            Assert.Contains(sent, d => d.StartsWith("Tick") && d.Contains("exceeds"));
            Assert.Contains(sent, d => d.StartsWith("Minute") && d.Contains("below 1"));
        }
        finally
        {
            host.Abort();
            Environment.SetEnvironmentVariable(MessageCenterClient.TcpPortVariable, null);
        }
    }
}
