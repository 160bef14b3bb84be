using System;
using System.IO;
using ATPluginInterface;
using PlatformHost;
using PoloniexDataFeedProxy.interop;
using Xunit;

public class SinkTests
{
    [Fact]
    public void FeedSinkDecodesTicksBarsStatusLineAndDepth()
    {
        var sink = new FeedSink { Out = new StringWriter() };
        // Tick layout as built here: 28 bytes, time ticks at 0, price double at 8, volume uint at
        // 16.
        var tick = new byte[28];
        BitConverter.GetBytes(new DateTime(2024, 1, 2, 3, 4, 5).Ticks).CopyTo(tick, 0);
        BitConverter.GetBytes(100.25).CopyTo(tick, 8);
        BitConverter.GetBytes(3u).CopyTo(tick, 16);
        // Bar layout: 88 bytes, time at 0, close at 32, volume ulong at 56. Open, high and low
        // stay zero, hence O=0 H=0 L=0.
        var bar = new byte[88];
        BitConverter.GetBytes(new DateTime(2024, 1, 2).Ticks).CopyTo(bar, 0);
        BitConverter.GetBytes(10.5).CopyTo(bar, 32);
        BitConverter.GetBytes(500UL).CopyTo(bar, 56);
        // Flags name only the ask and ask size, so the set bid of 100 must not be printed.
        var row = new SDOMRow { Id = 0, Operation = EDOMOperation.DOMUpdate, Ask = 101, AskSize = 5, Bid = 100, Flags = EDOMDataFlags.DOM_ASK | EDOMDataFlags.DOM_ASKSIZE };

        ((ItsSupplierListener2)sink.Object).OnEvent(7, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3, tick);
        ((ItsSupplierListener2)sink.Object).OnEvent(7, tagSupplierEvent.SE_COMPLETE, null);
        ((ItsSupplierListener2)sink.Object).OnEvent(8, tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V4, bar);
        ((ItsStatusLineListener)sink.Object).StatusLine(9, new object[,] { { 32, 256 }, { 100.5, 100.25 } });
        ((ItsDOMListener)sink.Object).UpdateDOM(10, new[] { row });

        string text = sink.Out.ToString();
        Assert.Contains("OnEvent #7 TS_SUPPLIER_EVENT_DATA_CHANGED_V3 byte[28]", text);
        Assert.Contains("tick 2024-01-02 03:04:05 price=100.25 volume=3", text);
        // The SE_COMPLETE event sent above is printed under this name.
        Assert.Contains("OnEvent #7 TS_SUPPLIER_EVENT_COMPLETE", text);
        Assert.Contains("bar 2024-01-02 00:00:00 O=0 H=0 L=0 C=10.5 volume=500", text);
        // The status line array pairs field codes in row 0 with their values in row 1, column by
        // column.
        Assert.Contains("StatusLine #9 LAST=100.5 FIXED_ASK=100.25", text);
        Assert.Contains("[0] DOMUpdate ask=101 x5", text);
        Assert.DoesNotContain("bid=", text);
    }

    [Fact]
    public void TradingHostKeepsParamsAndReportsOrdersInTheTypeLibrarysSpelling()
    {
        var host = new TradingHost { Out = new StringWriter() };
        ((MTPA_HOST_ITradingPlugin)host.Object).ConnectionParams = "demo";
        // The order uses the type library's enum names. The host prints the other spelling (oaBuy,
        // ocLimit, osRejected).
        var order = new MTPA_SOrder3 { Action = MTPA_OrdrActn.MTPA_BUY_OPEN, Category = MTPA_OrdrCtgry.MTPA_ORCAT_LIMIT, Quantity = 2, LimitPrice = 10.5 };

        ((MTPA_HOST_ITradingPluginEvents3)host.Object).OnOrderState("ES", "A1", 5, order, MTPA_OrdrsStatus.MTPA_OS_REJECTED, 0, 0, 0, "", "no funds");

        Assert.Equal("demo", ((MTPA_HOST_ITradingPlugin)host.Object).ConnectionParams);
        Assert.Contains("Order 5 ES account A1: osRejected filled=0", host.Out.ToString());
        Assert.Contains("{Action=oaBuy Category=ocLimit Type=otRegular Quantity=2 LimitPrice=10.5", host.Out.ToString());
    }
}
