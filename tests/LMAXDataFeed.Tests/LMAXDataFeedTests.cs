using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IxteTo.DataFeeds;
using LMAX.DataFeed;
using LMAXDataFeedProxy.interop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LMAXDataFeed.Tests
{
    /// <summary>The core's listener given to the feed.</summary>
    sealed class Listener : ItsSupplierListener, ItsSupplierListener2, ItsSymbolListSupplierListener, ItsStatusLineListener, ILogWriter
    {
        public readonly List<string> Calls = new List<string>();
        public readonly List<byte[]> Data = new List<byte[]>();
        public object[,] LastStatusLine;
        public void StatusLine(int Id, object Data) { LastStatusLine = (object[,])Data; }
        /// <summary>
        /// Callbacks can come from other threads, so Calls and Data share this one lock.
        /// </summary>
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
        static LMAXDataFeedTests()
        {
            // This is set in the static constructor, before any feed exists, so each run gets its
            // own server-host folder.
            Environment.SetEnvironmentVariable("SERVERHOST_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LMAXDataFeed.Tests." + Guid.NewGuid()));
        }

        static void WaitFor(Func<bool> condition)
        {
            // Pumps messages while polling for up to 400 × 25 ms = 10 s, then fails on a final
            // check.
            for (int i = 0; i < 400 && !condition(); i++) { Application.DoEvents(); Thread.Sleep(25); }
            Assert.True(condition());
        }

        static LMAX.DataFeed.LMAXDataFeed Configured(Listener sink)
        {
            var feed = new LMAX.DataFeed.LMAXDataFeed();
            feed.Initialize(sink);
            feed.SetProperty(tagSupplierCFGProperties.CFG_USER_NAME, "demo");
            feed.SetProperty(tagSupplierCFGProperties.CFG_PW, "demo");
            feed.SetProperty(tagSupplierCFGProperties.CFG_ACCOUNT_TYPE, true);
            // Properties take effect on Update, and the feed must report itself initialized before
            // Advise.
            feed.Update();
            int initialized;
            feed.IsInitialized(out initialized);
            Assert.Equal(1, initialized);
            feed.Advise(sink);
            return feed;
        }

        [Fact]
        public void ConfiguredFeedListsSymbolsAndLoadsHistory()
        {
            var sink = new Listener();
            var feed = Configured(sink);

            feed.AdviseSymbolList(sink);
            feed.AdviseSymbolListTransaction(1, new[] { "SYMBOL_NAME", "SEC_TYPE" }, new[] { "usd", "CASH" });
            // "usd" cash symbols arrive as one block of three 767-byte records.
            Assert.Equal(3 * 767, sink.Data.Single().Length);
            feed.AdviseSymbolListTransaction(2, new[] { "SYMBOL_NAME", "SEC_TYPE" }, new[] { "usd", "CFD" });
            // The same search among CFDs finds nothing and is reported with status code 0.
            Assert.True(sink.Has("symbols 0 No Symbols"));

            // Dates are passed as whole OLE days and times as seconds from midnight, giving 9:00
            // to 9:10 here.
            var from = new DateTime(2024, 3, 5, 9, 0, 0);
            ((ItsSupplierEx)feed).AdviseHistory(3, 3, 1, 1, "GBP/USD", "", 0, 1, 2, 202, 0, "", (int)from.ToOADate(), 9 * 3600,
                (int)from.ToOADate(), 9 * 3600 + 600, "", "", "");
            WaitFor(() => sink.Has("event " + (int)tagSupplierEvent.SE_COMPLETE));
            // The 600 s range comes back as 10 records of 80 bytes.
            Assert.Equal(10 * 80, sink.Data.Last().Length);
            feed.UnadviseTransaction(3);
            feed.UnadviseSymbolList();
            feed.Unadvise();
        }

        [Fact]
        public void StatusLineFieldsCarryTheirOwnValues()
        {
            var sink = new Listener();
            var feed = Configured(sink);
            feed.AdviseStatusLine(4, 1, 1, "EUR/USD", "", 0, 1, 1, 201, 1, "", "", "");
            WaitFor(() => sink.LastStatusLine != null);
            object[,] line = sink.LastStatusLine;
            // Row 0 holds field ids and row 1 their values; Single requires each field to appear
            // exactly once.
            Func<StatusLineFields, object> value = f => line[1, Enumerable.Range(0, line.GetLength(1)).Single(i => (int)line[0, i] == (int)f)];
            Assert.Equal(0.0001, (double)value(StatusLineFields.SL_BEST_ASK) - (double)value(StatusLineFields.SL_BEST_BID), 6); // the stand-in's 10-tick spread
            // Sizes must come boxed as int, not as double.
            Assert.IsType<int>(value(StatusLineFields.SL_BEST_BID_SIZE));
            Assert.IsType<int>(value(StatusLineFields.SL_BEST_ASK_SIZE));
            Assert.True((double)value(StatusLineFields.SL_DAILY_LIMIT_MAX) >= (double)value(StatusLineFields.SL_DAILY_LIMIT_MIN));
            feed.UnadviseStatusLine(4);
            feed.Unadvise();
        }
    }
}
