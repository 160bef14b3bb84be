using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LMAX.DataFeed;
using LMAXDataFeedProxy.interop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LMAXDataFeed.Tests
{
    /// <summary>The core's listener given to the feed.</summary>
    sealed class Listener : ItsSupplierListener, ItsSupplierListener2, ItsSymbolListSupplierListener, ILogWriter
    {
        public readonly List<string> Calls = new List<string>();
        public readonly List<byte[]> Data = new List<byte[]>();
        void Add(string s) { lock (Calls) Calls.Add(s); }
        public void Status(int Id, int Mode, int Date, int Time, int Status) { Add("status " + Status); }
        public void Update(int Id) { }
        public void Complete(int Id) { }
        public void DataChanged(int Id, object Data) { lock (Calls) this.Data.Add((byte[])Data); Add("symbols"); }
        public void StatusLine(int Id, object Data, int ValidFields) { }
        public void OnEvent(int Id, tagSupplierEvent Event, object Data) { if (Data != null) lock (Calls) this.Data.Add((byte[])Data); Add("event " + (int)Event); }
        public void StatusChanged(int Id, int Code, object Data) { Add("symbols " + Code + " " + Data); }
        public void Initialize(string Category, string Id) { }
        public void LogText(string s) { Add("log " + s); }
        public bool Has(string s) { lock (Calls) return Calls.Contains(s); }
    }

    public class LMAXDataFeedTests
    {
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 400 && !condition(); i++) { Application.DoEvents(); Thread.Sleep(25); }
            Assert.True(condition());
        }

        [Fact]
        public void ConfiguredFeedListsSymbolsAndLoadsHistory()
        {
            var feed = new LMAX.DataFeed.LMAXDataFeed();
            var sink = new Listener();
            feed.Initialize(sink);
            feed.SetProperty(tagSupplierCFGProperties.CFG_USER_NAME, "demo");
            feed.SetProperty(tagSupplierCFGProperties.CFG_PW, "demo");
            feed.SetProperty(tagSupplierCFGProperties.CFG_ACCOUNT_TYPE, true);
            feed.Update();
            int initialized;
            feed.IsInitialized(out initialized);
            Assert.Equal(1, initialized);
            feed.Advise(sink);

            feed.AdviseSymbolList(sink);
            feed.AdviseSymbolListTransaction(1, new[] { "SYMBOL_NAME", "SEC_TYPE" }, new[] { "usd", "CASH" });
            Assert.Equal(3 * 767, sink.Data.Single().Length);
            feed.AdviseSymbolListTransaction(2, new[] { "SYMBOL_NAME", "SEC_TYPE" }, new[] { "usd", "CFD" });
            Assert.True(sink.Has("symbols 0 No Symbols"));

            var from = new DateTime(2024, 3, 5, 9, 0, 0);
            ((ItsSupplierEx)feed).AdviseHistory(3, 3, 1, 1, "GBP/USD", "", 0, 1, 2, 202, 0, "", (int)from.ToOADate(), 9 * 3600,
                (int)from.ToOADate(), 9 * 3600 + 600, "", "", "");
            WaitFor(() => sink.Has("event " + (int)tagSupplierEvent.SE_COMPLETE));
            Assert.Equal(10 * 80, sink.Data.Last().Length);
            feed.UnadviseTransaction(3);
            feed.UnadviseSymbolList();
            feed.Unadvise();
        }
    }
}
