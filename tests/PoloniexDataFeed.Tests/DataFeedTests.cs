using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using PoloniexDataFeed;
using PoloniexDataFeed.ViewModel;
using PoloniexDataFeedProxy.interop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The core's side: the listeners the core hands to a feed.</summary>
public class CoreSink : ItsSupplierListener, ItsSupplierListener2, ItsStatusLineListener, ItsSymbolListSupplierListener, ILogWriter
{
    /// <summary>
    /// Listeners are called from feed threads, so the test polls concurrent queues.
    /// </summary>
    public readonly ConcurrentQueue<Tuple<int, tagSupplierEvent, byte[]>> Events = new ConcurrentQueue<Tuple<int, tagSupplierEvent, byte[]>>();
    public readonly ConcurrentQueue<int> Statuses = new ConcurrentQueue<int>();
    public byte[] Symbols;
    public string SymbolError;
    public void Status(int Id, int Mode, int Date, int Time, int Status) { Statuses.Enqueue(Status); }
    public void Update(int Id) { }
    public void Complete(int Id) { }
    public void DataChanged(int Id, object Data) { Symbols = (byte[])Data; }
    public void StatusLine(int Id, object Data, int ValidFields) { }
    public void OnEvent(int Id, tagSupplierEvent Event, object Data) { Events.Enqueue(Tuple.Create(Id, Event, Data as byte[])); }
    public void StatusLine(int Id, object Data) { }
    public void StatusChanged(int Id, int Code, object Data) { SymbolError = (string)Data; }
    public void Initialize(string Category, string Id) { }
    public void LogText(string s) { }

    public bool WaitFor(Func<bool> condition, int seconds = 20)
    {
        // Polls every 100 ms up to the limit. The final re-check counts a condition met during the
        // last sleep.
        for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
        return condition();
    }
}

/// <summary>The feed as the core drives it: proxy -> ServerHost (started on demand) -> server -> API stand-in.</summary>
public class DataFeedTests
{
    static PoloniexApiServer.ApiServer Api = StartApi();

    static PoloniexApiServer.ApiServer StartApi()
    {
        var api = new PoloniexApiServer.ApiServer(0, 200);
        Environment.SetEnvironmentVariable("POLONIEX_API_URL", api.ApiUrl);
        Environment.SetEnvironmentVariable("POLONIEX_WS_URL", api.StreamUrl);
        Environment.SetEnvironmentVariable("SERVERHOST_DIR", Path.Combine(Path.GetTempPath(), "PoloniexDataFeed.Tests." + Guid.NewGuid()));
        return api;
    }

    static readonly int Today = (int)DateTime.UtcNow.Date.ToOADate();

    [Fact]
    public void SymbolLookupFindsCryptoPairsOfPoloniex()
    {
        // Reading Api forces the static initializer, so the environment variables are set before
        // the feed starts.
        GC.KeepAlive(Api);
        var feed = new CPoloniexDataFeed();
        var sink = new CoreSink();
        feed.AdviseSymbolList(sink);
        feed.AdviseSymbolListTransaction(1, new[] { "SYMBOL_NAME", "EXCHANGE", "SEC_TYPE" }, new[] { "ETH", "EMPTY_VALUE", "CRYPTO" });
        Assert.Null(sink.SymbolError);
        // One record is 767 bytes, so any other length means a different number of matches.
        Assert.Equal(767, sink.Symbols.Length); // one SymbolInfo: ETH_BTC
        Assert.Equal("ETH_BTC", System.Text.Encoding.ASCII.GetString(sink.Symbols, 32 + 80 + 10 + 32 + 32 + 8 + 16 + 32 + 10, 7));

        // The same name as a future matches nothing, and the error arrives through StatusChanged.
        feed.AdviseSymbolListTransaction(2, new[] { "SYMBOL_NAME", "EXCHANGE", "SEC_TYPE" }, new[] { "ETH", "EMPTY_VALUE", "FUTURE" });
        Assert.Equal("No Symbols", sink.SymbolError);
    }

    [Fact]
    public void RealTimeTicksAndHistoryBarsReachTheCore()
    {
        GC.KeepAlive(Api);
        var feed = new CPoloniexDataFeed();
        var sink = new CoreSink();
        feed.Advise(sink);
        feed.AdviseRealtime(1, 1, 1, 1, "ETH_BTC", "", 0, 1, 1, 201, 1, "", Today + 1, 0, "", "", "");
        Assert.True(sink.WaitFor(() => sink.Events.Any(e => e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3)));
        var tick = sink.Events.First(e => e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3).Item3;
        Assert.Equal(28, tick.Length);
        Assert.Equal(42, BitConverter.ToInt32(tick, 20));
        // Status 1 is online and 0 offline.
        Assert.Contains(1, sink.Statuses); // online

        feed.AdviseHistory(2, 2, 1, 1, "ETH_BTC", "", 0, 1, 4, 201, 1, "", Today - 3, 0, Today, 0, "", "", "");
        Assert.True(sink.WaitFor(() => sink.Events.Any(e => e.Item1 == 2 && e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_COMPLETE)));
        // Single: all bars of request 2 come in one blob, here three 88-byte bars.
        var bars = sink.Events.Single(e => e.Item1 == 2 && e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V4).Item3;
        Assert.Equal(3 * 88, bars.Length);
        Assert.Equal(13, BitConverter.ToInt32(bars, 76));

        Api.Dispose(); // the stream drops: the server reconnects, the request goes offline until the API is back
        Assert.True(sink.WaitFor(() => sink.Statuses.Last() == 0));
        // Counts the events so far, so the wait below accepts only ticks after the restart.
        int events = sink.Events.Count;
        Api = new PoloniexApiServer.ApiServer(Api.Port, 200);
        Assert.True(sink.WaitFor(() => sink.Statuses.Last() == 1 && sink.Events.Skip(events).Any(e => e.Item2 == tagSupplierEvent.TS_SUPPLIER_EVENT_DATA_CHANGED_V3)));
        feed.UnadviseTransaction(1);
    }

    [Fact]
    public void SettingsViewModelNotifiesEachSetting()
    {
        var vm = new SettingsVM();
        var changed = new System.Collections.Generic.List<string>();
        ((INotifyPropertyChanged)vm).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
        vm.htMinuteBarOfTicks = true;
        vm.ResetRTOnPassive = true;
        vm.ResetRTOnPassiveSeconds = 30;
        vm.IsShowMessageWarning = false;
        vm.SettingsPairs.Add(new SettingsPair { Pair = "ETH_BTC", VolumeFactor = 100 });
        // Adding to SettingsPairs raises nothing on the view model. Only the four setters appear,
        // in order.
        Assert.Equal(new[] { "htMinuteBarOfTicks", "ResetRTOnPassive", "ResetRTOnPassiveSeconds", "IsShowMessageWarning" }, changed);
        Assert.Equal(100, vm.SettingsPairs.Single().VolumeFactor);
    }
}
