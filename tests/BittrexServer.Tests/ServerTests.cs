using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using BittrexServer;
using BittrexServer.Model;
using BittrexServerProxy;
using IxteTo;
using IxteTo.DataFeeds;
using MessageCenterNet.Interface;
using MessageCenterNet.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServerTests
{
    [Fact]
    public void AccessorKeepsOneCorePerLoginUntilItsLastRelease()
    {
        // One core is kept per login. Both calls share it, and it is only replaced after every
        // holder has disposed it.
        var accessor = new BittrexServerCore();
        var first = accessor.Server(new LoginParams("user", "pw"));
        var second = accessor.Server(new LoginParams("user", "pw"));
        Assert.Same(first, second);
        // The second holder still has the core, so this release must leave it serving market data.
        first.Dispose();
        bool error; string message;
        Assert.Equal(new[] { "BTC-ETH", "BTC-LTC", "USDT-BTC" }, second.MarketData.InstrumentsList(out error, out message));
        second.Dispose();
        // That was the last release, so the same login now gets a newly built core.
        Assert.NotSame(second, accessor.Server(new LoginParams("user", "pw")));
        Assert.NotNull(accessor.DefaultServer.MarketData);
    }

    [Fact]
    public void MinuteBarVolumesEqualTheSumOfTheirTicks()
    {
        var market = new BittrexServerCore().DefaultServer.MarketData;
        DateTime to = DateTime.UtcNow.AddMinutes(-2), from = to.AddMinutes(-5);
        var data = new byte[2][];
        // Both requests run at once. Each callback signals once, so the wait ends only when both
        // replies are in.
        var done = new CountdownEvent(2);
        market.LoadData(new HDataRequest("BTC-ETH", FieldType.Trade, Resolution.Minute, from, to, 1), (d, id) => { data[0] = d; done.Signal(); });
        market.LoadData(new HDataRequest("BTC-ETH", FieldType.Trade, Resolution.Tick, from, to, 2), (d, id) => { data[1] = d; done.Signal(); });
        Assert.True(done.Wait(20000));
        var bars = Packer.ProtoUnPack<HBar>(data[0]);
        var ticks = Packer.ProtoUnPack<RTTick>(data[1]);
        Assert.NotEmpty(bars);
        Assert.Equal(4 * bars.Length, ticks.Length); // each minute candle gives four ticks
        // Ticks are matched to a bar by equal timestamp, and their volumes must add up to the
        // bar's total to 6 decimal places.
        foreach (var bar in bars)
            Assert.Equal(ticks.Where(t => t.TimeStamp == bar.TimeStamp).Sum(t => t.Data.PPoint.Volume), bar.TotalVolume, 6);
    }

    /// <summary>Makes the first candle request of a market fail, as a dropped connection would (the client logs each request before it is sent).</summary>
    sealed class FirstCandleRequestFails : System.Diagnostics.TraceListener
    {
        readonly string m_market;
        int m_failed;
        public FirstCandleRequestFails(string market) { m_market = market; }
        public override void TraceEvent(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, string format, params object[] args)
        {
            // The exchange lets exactly one matching call throw, even across threads, so the retry
            // that follows goes through.
            if (format.StartsWith("Bittrex.Net: GetCandles") && m_market.Equals(args[0]) && Interlocked.Exchange(ref m_failed, 1) == 0)
                throw new WebException("The underlying connection was closed");
        }
        public override void Write(string message) { }
        public override void WriteLine(string message) { }
    }

    [Fact]
    public void MinuteBarsArriveOnceWhenAFailedCandleRequestIsRetried()
    {
        var market = new BittrexServerCore().DefaultServer.MarketData;
        DateTime to = DateTime.UtcNow.AddMinutes(-2), from = to.AddMinutes(-5);
        var failure = new FirstCandleRequestFails("BTC-LTC");
        // The trace listener list is process-wide, which is one reason tests here must not run in
        // parallel. It is removed in finally so later tests are not affected.
        System.Diagnostics.Trace.Listeners.Add(failure);
        try
        {
            byte[] data = null;
            var done = new ManualResetEvent(false);
            market.LoadData(new HDataRequest("BTC-LTC", FieldType.Trade, Resolution.Minute, from, to, 3), (d, id) => { data = d; done.Set(); });
            Assert.True(done.WaitOne(20000), "history answered after the retry");
            var bars = Packer.ProtoUnPack<HBar>(data);
            Assert.NotEmpty(bars);
            // If the retry delivered a minute twice, two bars would share a timestamp and this
            // count would fall short.
            Assert.Equal(bars.Length, bars.Select(b => b.TimeStamp).Distinct().Count());
        }
        finally
        {
            System.Diagnostics.Trace.Listeners.Remove(failure);
        }
    }

    [Fact]
    public void OutOfRangeVolumeIsCutAndReportedOncePerResolution()
    {
        // Binding to port 0 gets a free port from the OS. The listener is stopped at once so the
        // service host can take that port.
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
            var symbol = new SymbolHelper("TEST-VOLUME", true); // volume factor: default 10000
            Assert.Equal(uint.MaxValue, symbol.VerifyVolumeMultiplierWarning(Resolution.Tick, 1000000m)); // ticks: cut, not reported
            // 0.00001 × 10000 = 0.1, which is below 1 and is reported. The same call repeated next
            // must not add a second message.
            Assert.Equal(0.1m, symbol.VerifyVolumeMultiplierWarning(Resolution.Day, 0.00001m));
            Assert.Equal(0.1m, symbol.VerifyVolumeMultiplierWarning(Resolution.Day, 0.00001m));
            // 1e16 × 10000 = 1e20, which is above ulong.MaxValue (about 1.8e19), so the value is
            // cut to the maximum and reported.
            Assert.Equal(ulong.MaxValue, symbol.VerifyVolumeMultiplierWarning(Resolution.Day, 1e16m));

            // Messages arrive asynchronously. This polls for up to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && Messages.Instance.AllMessages.Count(m => m.Description.Contains("TEST-VOLUME")) < 2; i++) Thread.Sleep(100);
            var sent = Messages.Instance.AllMessages.Where(m => m.Description.Contains("TEST-VOLUME")).Select(m => m.Description).ToArray();
            // The tick cut sends nothing and the repeated low volume sends once, which leaves
            // exactly two messages.
            Assert.Equal(2, sent.Length);
            Assert.Contains(sent, d => d.Contains("exceeds"));
            Assert.Contains(sent, d => d.Contains("below 1"));
        }
        finally
        {
            host.Abort();
            // The port variable is cleared so later tests fall back to the default address.
            Environment.SetEnvironmentVariable(MessageCenterClient.TcpPortVariable, null);
        }
    }
}
