using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using IxteTo;
using IxteTo.DataFeeds;
using MessageCenterNet.Interface;
using MessageCenterNet.Model;
using PoloniexServer;
using PoloniexServer.Model;
using PoloniexServerProxy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The server core against the Poloniex API stand-in (one per test run: the server reads its URLs once).</summary>
public class ServerTests
{
    /// <summary>
    /// Started once per run. The variables must be set before any server core reads its URLs.
    /// </summary>
    static readonly PoloniexApiServer.ApiServer Api = StartApi();

    static PoloniexApiServer.ApiServer StartApi()
    {
        var api = new PoloniexApiServer.ApiServer(0, 200);
        Environment.SetEnvironmentVariable("POLONIEX_API_URL", api.ApiUrl);
        Environment.SetEnvironmentVariable("POLONIEX_WS_URL", api.StreamUrl);
        return api;
    }

    static IPoloniexServer Server() { return new PoloniexServerCore().DefaultServer; }

    [Fact]
    public void InstrumentListInvertsThePairs()
    {
        bool error; string message;
        var list = Server().MarketData.InstrumentsList(out error, out message);
        Assert.False(error, message);
        Assert.Contains("ETH_BTC", list);
        Assert.Contains("BTC_USDT", list);
    }

    [Fact]
    public void RealTimeStreamGivesTradesAndConnectionStates()
    {
        var server = Server();
        var states = new System.Collections.Concurrent.ConcurrentQueue<ConnectionState>();
        var ticks = new System.Collections.Concurrent.ConcurrentQueue<RTTick>();
        TConnectionStateChanged onState = (o, n, m) => states.Enqueue(n);
        TOnRealTime onTick = data => { foreach (var t in Packer.ProtoUnPack<RTTick>(data)) ticks.Enqueue(t); };
        server.Connection.ConnectionStateChanged += onState;
        var request = new RTSymbolRequest("ETH_BTC", FieldType.Trade);
        server.MarketData.SubscribeToRT(request, onTick);
        try
        {
            // Waits up to 15 s for a trade tick.
            for (int i = 0; i < 150 && !ticks.Any(t => t.Data.Field == FieldType.Trade); i++) Thread.Sleep(100);
        }
        finally
        {
            // Unsubscribes in finally so the stream does not run into later tests.
            server.MarketData.UnSubscribeFromRT(request, onTick);
            server.Connection.ConnectionStateChanged -= onState;
        }
        Assert.Contains(ConnectionState.Connected, states);
        var trade = ticks.First(t => t.Data.Field == FieldType.Trade);
        Assert.Equal("ETH_BTC", trade.Symbol);
        double price = Api.Market.Find("BTC_ETH").Trades.Where(t => t.Time > DateTime.UtcNow.AddMinutes(-1)).Select(t => t.Rate).FirstOrDefault(r => Math.Abs(r - trade.Data.PPoint.Price) < 1e-12);
        Assert.NotEqual(0, price);
        Assert.True(trade.Data.PPoint.Volume >= 1, "volume is scaled by the volume factor (10000)");
    }

    [Fact]
    public void StatusLineDailyLowFollowsTheTradesBeforeAnyCorrection()
    {
        var symbol = new SymbolHelper("BTC_LOWTEST", 3, false);
        var lines = new System.Collections.Concurrent.ConcurrentQueue<StatusLine>();
        TOnStatusLine onLine = data => { foreach (var l in Packer.ProtoUnPack<StatusLine>(data)) lines.Enqueue(l); };
        symbol.AddRef(new SymbolRequest("BTC_LOWTEST"), onLine);
        symbol.UpdateTrade(new Trade { Price = 0.05, Size = 1 });
        symbol.UpdateTrade(new Trade { Price = 0.04, Size = 1 });
        symbol.UpdateTrade(new Trade { Price = 0.06, Size = 1 });
        var last = lines.Last();
        Assert.Equal(0.06, last.DailyHigh);
        // Trades 0.05, 0.04, 0.06 must give low 0.04 and high 0.06: the extremes, not the last
        // trade.
        Assert.Equal(0.04, last.DailyLow);
    }

    static HBar[] LoadBars(IPoloniexServer server, Resolution resolution, DateTime from, DateTime to, int id)
    {
        byte[] result = null;
        var done = new ManualResetEvent(false);
        server.MarketData.LoadData(new HDataRequest("ETH_BTC", FieldType.Trade, resolution, from, to, id), (data, rid) => { result = data; done.Set(); });
        Assert.True(done.WaitOne(20000), "history answered");
        // Null data means no bars; it becomes an empty array.
        return Packer.ProtoUnPack<HBar>(result) ?? new HBar[0];
    }

    [Fact]
    public void HistoryGivesDailyAndFiveMinuteBarsAndMinuteOfTicksSettingEmptiesMinutes()
    {
        var server = Server();
        DateTime today = DateTime.UtcNow.Date;
        var days = LoadBars(server, Resolution.eR_DAY, today.AddDays(-5), today, 1);
        Assert.Equal(5, days.Length);
        Assert.True(days.All(b => b.TimeStamp.TimeOfDay == TimeSpan.Zero && b.High >= b.Low && b.TotalVolume > 0));

        DateTime hour = DateTime.UtcNow.AddHours(-2);
        // Rounds down to the hour two hours back, so the 30-minute window lies wholly in the past.
        hour = hour.Date.AddHours(hour.Hour);
        var minutes = LoadBars(server, Resolution.eR_MINUTE, hour, hour.AddMinutes(30), 2);
        // Minute requests come back as five-minute bars: 30 minutes gives 6.
        Assert.Equal(6, minutes.Length);
        Assert.Equal(TimeSpan.FromMinutes(5), minutes[1].TimeStamp - minutes[0].TimeStamp);

        SettingsDataFeed settings; string error;
        Assert.True(server.Settings.ShowProperties(out settings, out error), error);
        // With minute bars built from ticks, a minute history request returns no bars.
        settings.HTMinuteBarOfTicks = true;
        server.Settings.SetProperties(settings);
        try
        {
            Assert.True(server.Settings.ShowProperties(out settings, out error) && settings.HTMinuteBarOfTicks);
            Assert.Empty(LoadBars(server, Resolution.eR_MINUTE, hour, hour.AddMinutes(30), 3));
        }
        finally
        {
            // Restores the setting, since server settings outlive this test.
            settings.HTMinuteBarOfTicks = false;
            server.Settings.SetProperties(settings);
        }
    }

    [Fact]
    public void OutOfRangeVolumeIsCutAndReportedOncePerResolution()
    {
        // Binds port 0 only to learn a free port, then frees it for the message center host.
        // Another process could take it in between.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable(MessageCenterClient.TcpPortVariable, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        listener.Stop();
        Uri address = MessageCenterClient.GetServiceAddress();
        var host = new ServiceHost(typeof(MessageCenterService), address);
        host.AddServiceEndpoint(typeof(IMessageService), MessageCenterClient.GetServiceBinding(address), address);
        host.Open();
        try
        {
            var symbol = new SymbolHelper("BTC_VOLTEST", 1, true); // volume factor: default 10000
            // Tick volume out of range is cut to uint.MaxValue and sends no message.
            Assert.Equal(uint.MaxValue, symbol.VerifyVolumeMultiplierWarning(Resolution.Tick, 1000000m)); // ticks: cut, not reported
            // 0.00001 x 10000 = 0.1, below 1: returned as is and reported. The repeat on the next
            // line is not reported again.
            Assert.Equal(0.1m, symbol.VerifyVolumeMultiplierWarning(Resolution.Day, 0.00001m));
            Assert.Equal(0.1m, symbol.VerifyVolumeMultiplierWarning(Resolution.Day, 0.00001m));
            // 1e16 x 10000 = 1e20 exceeds ulong.MaxValue (about 1.8e19): cut and reported.
            Assert.Equal(ulong.MaxValue, symbol.VerifyVolumeMultiplierWarning(Resolution.Day, 1e16m));

            // Messages arrive asynchronously. The test waits up to 5 s for the two expected.
            for (int i = 0; i < 50 && Messages.Instance.AllMessages.Count(m => m.Description.Contains("VOLTEST")) < 2; i++) Thread.Sleep(100);
            var sent = Messages.Instance.AllMessages.Where(m => m.Description.Contains("VOLTEST")).Select(m => m.Description).ToArray();
            Assert.Equal(2, sent.Length);
            Assert.Contains(sent, d => d.Contains("exceeds"));
            Assert.Contains(sent, d => d.Contains("below 1"));
        }
        finally
        {
            host.Abort();
            // Clears the variable so later tests do not reach the closed host.
            Environment.SetEnvironmentVariable(MessageCenterClient.TcpPortVariable, null);
        }
    }
}
