using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using BittrexDataFeed;
using BittrexDataFeed.ViewModel;
using BittrexDataFeedProxy.interop;
using BittrexServerProxy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The core's side: the listeners the core hands to a feed.</summary>
public class CoreSink : ItsSupplierListener, ItsSupplierListener2, ItsStatusLineListener, ItsSymbolListSupplierListener, ItsDOMListener, ILogWriter
{
    public readonly ConcurrentQueue<Tuple<int, tagSupplierEvent, byte[]>> Events = new ConcurrentQueue<Tuple<int, tagSupplierEvent, byte[]>>();
    public readonly ConcurrentQueue<int> Statuses = new ConcurrentQueue<int>();
    public readonly ConcurrentQueue<object[,]> StatusLines = new ConcurrentQueue<object[,]>();
    public readonly ConcurrentQueue<SDOMRow[]> Doms = new ConcurrentQueue<SDOMRow[]>();
    public readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
    public byte[] Symbols;
    public string SymbolError;
    public void Status(int Id, int Mode, int Date, int Time, int Status) { Statuses.Enqueue(Status); }
    public void Update(int Id) { }
    public void Complete(int Id) { }
    public void DataChanged(int Id, object Data) { Symbols = (byte[])Data; }
    public void StatusLine(int Id, object Data, int ValidFields) { }
    /// <summary>
    /// Payloads that are not byte arrays are stored as null.
    /// </summary>
    public void OnEvent(int Id, tagSupplierEvent Event, object Data) { Events.Enqueue(Tuple.Create(Id, Event, Data as byte[])); }
    public void StatusLine(int Id, object Data) { StatusLines.Enqueue((object[,])Data); }
    public void StatusChanged(int Id, int Code, object Data) { SymbolError = (string)Data; }
    public void UpdateDOM(int TransactionId, SDOMRow[] DOMData) { Doms.Enqueue(DOMData); }
    public void Initialize(string Category, string Id) { }
    public void LogText(string s) { Log.Enqueue(s); }

    public bool WaitFor(Func<bool> condition, int seconds = 20)
    {
        for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
        return condition();
    }
}

/// <summary>The feed as the core drives it: proxy -> ServerHost (started on demand) -> BittrexServer -> Bittrex.Net stand-in.</summary>
public class DataFeedTests
{
    static DataFeedTests()
    {
        // The static constructor runs before any feed starts the server host, so the host gets
        // this run's own directory.
        Environment.SetEnvironmentVariable("SERVERHOST_DIR", Path.Combine(Path.GetTempPath(), "BittrexDataFeed.Tests." + Guid.NewGuid()));
    }

    /// <summary>
    /// Dates go to the feed as OLE Automation day numbers, so Today + 1 is tomorrow.
    /// </summary>
    static readonly int Today = (int)DateTime.UtcNow.Date.ToOADate();
    const int Intraday = 201; // Field.INTRADAYDATA

    [Fact]
    public void DescribesTicksMinutesAndDaysOfHistoryAndTicksInRealTime()
    {
        var feed = new CBittrexDataFeed();
        object answer;
        feed.GetResolutions(1, 0, 0, "", "", 0, 0, "", out answer);
        // Real time offers only resolution 1. History offers 1, 2 and 4, which are the tick,
        // minute and day resolutions used with AdviseHistory below.
        Assert.Equal(new uint[] { 1 }, answer);
        feed.GetResolutions(0, 0, 0, "", "", 0, 0, "", out answer);
        Assert.Equal(new uint[] { 1, 2, 4 }, answer);
        int provides;
        feed.IsProvide(0, 0, 0, 1, 2, Intraday, out provides);
        Assert.Equal(1, provides);
        feed.IsProvide(1, 0, 0, 1, 2, Intraday, out provides); // no real-time minutes
        Assert.Equal(0, provides);
    }

    [Fact]
    public void SymbolLookupFindsBittrexMarkets()
    {
        var feed = new CBittrexDataFeed();
        var sink = new CoreSink();
        feed.AdviseSymbolList(sink);
        feed.AdviseSymbolListTransaction(1, new[] { "SYMBOL_NAME", "EXCHANGE", "SEC_TYPE" }, new[] { "eth", "EMPTY_VALUE", "CRYPTO" });
        Assert.Null(sink.SymbolError);
        // The list holds one fixed-size record of 767 bytes.
        Assert.Equal(767, sink.Symbols.Length); // one SymbolInfo: BTC-ETH
        // The fields before the name add up to 252 bytes, so the 7-byte name starts at offset 252.
        Assert.Equal("BTC-ETH", System.Text.Encoding.ASCII.GetString(sink.Symbols, 32 + 80 + 10 + 32 + 32 + 8 + 16 + 32 + 10, 7));

        feed.AdviseSymbolListTransaction(2, new[] { "SYMBOL_NAME", "EXCHANGE", "SEC_TYPE" }, new[] { "ETH", "EMPTY_VALUE", "FUTURE" });
        // No market matches the FUTURE security type, and the failure comes back through
        // StatusChanged.
        Assert.Equal("No Symbols", sink.SymbolError);
    }

    /// <summary>All streams in one test: a feed hears the server's state only when it changes (first subscription).</summary>
    [Fact]
    public void TicksStatusDepthStatusLineAndHistoryReachTheCore()
    {
        var feed = new CBittrexDataFeed();
        var sink = new CoreSink();
        feed.Advise(sink);
        feed.AdviseRealtime(1, 1, 1, 1, "BTC-ETH", "", 0, 1, 1, Intraday, 1, "", Today + 1, 0, "", "", "");
        Assert.True(sink.WaitFor(() => sink.Events.Any(e => e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3)));
        var tick = sink.Events.First(e => e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3).Item3;
        // A real-time tick is 28 bytes: the volume is a uint at offset 16 and the kind is an int
        // at offset 20.
        Assert.Equal(28, tick.Length);
        Assert.Equal(42, BitConverter.ToInt32(tick, 20)); // real-time trade tick
        Assert.True(BitConverter.ToUInt32(tick, 16) >= 100, "volume scaled by the volume factor 10000");
        // Distinct keeps the order in which values were first seen, so 2 must come before 1.
        Assert.Equal(new[] { 2, 1 }, sink.Statuses.Distinct().ToArray()); // connecting, online
        Assert.Contains(sink.Log, l => l.StartsWith("Process realtime transaction 1"));

        // UnsubscribeDOM would release the sink as a COM object (Marshal.ReleaseComObject), which a managed sink is not
        feed.SubscribeDOM(sink, new SDOMRequest { TransactionId = 5, SymbolName = "USDT-BTC", NumRows = 3 });
        feed.AdviseStatusLine(6, 1, 1, "USDT-BTC", "", 0, 1, 1, Intraday, 1, "", "", "");
        // Length counts both rows of the array, so more than 8 means more than four fields.
        Assert.True(sink.WaitFor(() => sink.Doms.Any() && sink.StatusLines.Any(s => s.Length > 8)));
        var dom = sink.Doms.First();
        Assert.Equal(3, dom.Length);
        Assert.True(dom[0].Ask > dom[0].Bid && dom[1].Ask > dom[0].Ask && dom[1].Bid < dom[0].Bid);
        Assert.Equal(dom[0].Ask, dom[0].BestAsk);
        var line = sink.StatusLines.First(s => s.Length > 8);
        // Row 0 holds the field ids and row 1 holds their values.
        var fields = Enumerable.Range(0, line.GetLength(1)).ToDictionary(i => (int)line[0, i], i => line[1, i]);
        Assert.True((double)fields[(int)Constants.FIELD_LAST] > 0);
        Assert.True((double)fields[(int)Constants.FIELD_ASK] > (double)fields[(int)Constants.FIELD_FIXED_ASK]); // ask over bid
        feed.UnadviseStatusLine(6);
        feed.UnadviseTransaction(1);

        feed.AdviseHistory(2, 2, 1, 1, "BTC-ETH", "", 0, 1, 4, Intraday, 1, "", Today - 3, 0, Today, 0, "", "", "");
        Assert.True(sink.WaitFor(() => sink.Events.Any(e => e.Item1 == 2 && e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE)));
        var bars = sink.Events.Single(e => e.Item1 == 2 && e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V4).Item3;
        // A day bar is 88 bytes, and its first 8 bytes are the stamp in DateTime ticks.
        Assert.Equal(4 * 88, bars.Length); // day candles of 4 days ago .. yesterday, stamped with their close
        // The first bar is the day four days ago, stamped at its close, which is today-3.
        Assert.Equal(DateTime.UtcNow.Date.AddDays(-3).Ticks, BitConverter.ToInt64(bars, 0));

        feed.AdviseHistory(3, 3, 1, 1, "BTC-ETH", "", 0, 1, 1, Intraday, 1, "", Today, 0, Today + 1, 0, "", "", "");
        Assert.True(sink.WaitFor(() => sink.Events.Any(e => e.Item1 == 3 && e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE)));
        var ticks = sink.Events.Single(e => e.Item1 == 3 && e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3).Item3;
        // Each minute gives 4 ticks of 28 bytes, so the byte count is a multiple of 112.
        Assert.Equal(0, ticks.Length % (4 * 28)); // open, high, low, close of each minute
    }

    [Fact]
    public void SettingsRoundTripThroughTheServerAndTheViewModel()
    {
        var feed = new CBittrexDataFeed();
        SettingsDataFeed settings; string error;
        Assert.True(feed.Service.Settings.ShowProperties(out settings, out error), error);
        Assert.Equal(new[] { "BTC-ETH", "BTC-LTC", "USDT-BTC" }, settings.Symbols.Select(s => s.Symbol).ToArray());
        int limit = settings.CountRateLimitPerSeconds;
        settings.CountRateLimitPerSeconds = limit + 1;
        // The rate limit persists in the server, so the earlier value is restored afterwards.
        feed.Service.Settings.SetProperties(settings);
        try
        {
            Assert.True(feed.Service.Settings.ShowProperties(out settings, out error));
            Assert.Equal(limit + 1, settings.CountRateLimitPerSeconds);
        }
        finally
        {
            settings.CountRateLimitPerSeconds = limit;
            feed.Service.Settings.SetProperties(settings);
        }

        // what ShowProperties puts into the dialog's view-model
        var vm = new SettingsVM();
        var changed = new System.Collections.Generic.List<string>();
        ((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        vm.ResetRTOnPassive = settings.ResetRTOnPassive;
        vm.CountRateLimitPerSeconds = settings.CountRateLimitPerSeconds;
        vm.SettingsPairs.Add(new SettingsPair { Pair = "BTC-ETH", VolumeFactor = settings.Symbols[0].VolumeFactor });
        // Adding to SettingsPairs raises no PropertyChanged on the view-model. Only the two
        // setters do.
        Assert.Equal(new[] { "ResetRTOnPassive", "CountRateLimitPerSeconds" }, changed);
        Assert.Equal(settings.Symbols[0].VolumeFactor, vm.SettingsPairs.Single().VolumeFactor);
    }
}
