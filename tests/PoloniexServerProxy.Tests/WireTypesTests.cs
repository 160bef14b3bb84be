using System;
using IxteTo;
using IxteTo.DataFeeds;
using PoloniexServerProxy;
using Xunit;

public class WireTypesTests
{
    [Fact]
    public void RTTickAndHBarSurviveProtobufPacking()
    {
        var tick = new RTTick(FieldType.Trade, 0.0123, 5, new DateTime(2024, 1, 2, 3, 4, 5), "ETH_BTC");
        var bar = new HBar(new DateTime(2024, 1, 2), 1, 2, 0.5, 1.5, 100);
        // ProtoUnPack returns an array. One packed record comes back as its only element, and it
        // must still equal the original.
        Assert.Equal(tick, Packer.ProtoUnPack<RTTick>(Packer.ProtoPack(tick))[0]);
        Assert.Equal(bar, Packer.ProtoUnPack<HBar>(Packer.ProtoPack(bar))[0]);
    }

    [Fact]
    public void ConversionsGiveTheHostRecords()
    {
        var tick = new RTTick(FieldType.Ask, 0.0123, 5, new DateTime(2024, 1, 2), "ETH_BTC");
        // Only the boolean argument differs between these calls, so the test checks that it alone
        // changes the host status.
        Assert.Equal(42, tick.AsSTick(true).Status);
        Assert.Equal(44, tick.AsSTick(false).Status);
        SBarEx4 bar = new HBar(new DateTime(2024, 1, 2), 1, 2, 0.5, 1.5, 100).AsSBarEx4();
        Assert.Equal(100UL, bar.TotalVolume);
        Assert.Equal(13, bar.Status);
        Assert.Equal(88, BarsPack.Bars2Bytes(new[] { bar }).Length);
        Assert.Equal(Field.eF_ASK, Utils.FromFieldType(tick.Data.Field));
        Assert.Equal(FieldType.Bid, Utils.FromField(Field.eF_BID));
    }
}
