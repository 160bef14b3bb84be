using System;
using System.IO;
using BittrexServerProxy;
using IxteTo;
using IxteTo.DataFeeds;
using Xunit;

public class ProxyTests
{
    [Fact]
    public void ServiceReachesTheServerInTheServerHost()
    {
        // A fresh directory per run keeps the server host from picking up state left by earlier
        // runs.
        Environment.SetEnvironmentVariable("SERVERHOST_DIR", Path.Combine(Path.GetTempPath(), "BittrexServerProxy.Tests." + Guid.NewGuid()));
        using (var proxy = new ServerProxy(null))
        {
            bool error; string message;
            var markets = proxy.Service.MarketData.InstrumentsList(out error, out message);
            Assert.False(error, message);
            Assert.Contains("USDT-BTC", markets);
            Assert.Equal(ConnectionState.Disconnected, proxy.Service.Connection.State); // nothing subscribed
        }
    }

    [Fact]
    public void RequestsKeyBySymbolInUpperCaseAndBarsTravelPacked()
    {
        // Requests compare by symbol only: case is ignored and so is the request type.
        Assert.Equal(new SymbolRequest("btc-eth"), new RTSymbolRequest("BTC-ETH", FieldType.Ask));
        Assert.Equal("BTC-ETH", new DOMSymbolRequest("btc-eth", 5).Clone().Symbol);

        var time = new DateTime(2024, 3, 1, 10, 0, 0);
        var bar = Packer.ProtoUnPack<HBar>(Packer.ProtoPack(new HBar(time, 1.5, 2, 1, 1.75, 120)))[0];
        SBarEx4 host = bar.AsSBarEx4();
        // The host bar carries its time as the raw DateTime tick count.
        Assert.Equal(time.Ticks, host.Ticks);
        Assert.Equal(1.75, host.Close);
        Assert.Equal(120UL, host.TotalVolume);
        Assert.Equal(13, host.Status);

        var tick = Packer.ProtoUnPack<RTTick>(Packer.ProtoPack(new RTTick(FieldType.Trade, 0.5, 7, time, "BTC-ETH")))[0];
        STick2 hostTick = tick.AsSTick(true);
        Assert.Equal(7u, hostTick.Volume);
        Assert.Equal(42, hostTick.Status);
        Assert.Equal(Field.eF_TRADE, Utils.FromFieldType(tick.Data.Field));
    }
}
