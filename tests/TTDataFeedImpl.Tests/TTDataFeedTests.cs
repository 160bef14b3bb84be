using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxteTo;
using TTDataFeedImpl;
using TTDataFeedInterop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTDataFeedImpl.Tests
{
    /// <summary>The core's listeners given to the feed.</summary>
    sealed class Sink : ItsSupplierListener, ItsConnectionsListener, ItsDOMListener, ItsSymbolListSupplierListener
    {
        public readonly List<string> Calls = new List<string>();
        public readonly List<byte[]> Data = new List<byte[]>();
        public SDOMRow[] Dom;
        void Add(string s) { lock (Calls) Calls.Add(s); }
        public void Status(int Id, int Mode, int Date, int Time, uint Status) { }
        public void Update(int Id) { }
        public void Complete(int Id) { }
        /// <summary>
        /// Bytes are stored before the "data" entry is added, so a test that sees the entry can
        /// already read the bytes.
        /// </summary>
        public void DataChanged(int Id, object Data) { lock (Calls) this.Data.Add((byte[])Data); Add("data " + Id); }
        public void StatusLine(int Id, object Data, int ValidFields) { }
        public void Status(int Date, int Time, int Index, int Status) { Add("connection " + Status); }
        /// <summary>
        /// Dom is set before the "dom" entry is added, so after the wait it holds the rows.
        /// </summary>
        public void UpdateDOM(int TransactionId, SDOMRow[] DOMData) { Dom = DOMData; Add("dom " + TransactionId + " " + DOMData.Length); }
        public void StatusChanged(int Id, int Code, object Data) { Add("symbols " + Id + " " + Code); }
        public bool Has(string s) { lock (Calls) return Calls.Contains(s); }
    }

    public class TTDataFeedTests
    {
        const string AppKey = "3b2c3d4e-0000-4000-8000-000000000001:9f8e7d6c-0000-4000-8000-000000000002";

        public TTDataFeedTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable(WCFConfiguration.TcpPortVariable, ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            listener.Stop();
        }

        /// <summary>
        /// Polls every 25 ms, up to 400 times (about 10 s), before failing.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 400 && !condition(); i++) Thread.Sleep(25);
            Assert.True(condition());
        }

        static TTDataFeed Advised(Sink sink)
        {
            // Written before the feed is created, so the settings already hold this test's key and
            // key type 1.
            Utils.WriteSettings(new[] { Utils.PropName_AppKey, Utils.PropName_KeyType }, new[] { AppKey, "1" });
            var feed = new TTDataFeed();
            feed.AdviseConnectionsStatus(0, sink);
            feed.Advise(sink);
            return feed;
        }

        static void Unadvise(TTDataFeed feed)
        {
            try { feed.Unadvise(); }
            catch (ArgumentException) { } // it releases the core's COM sinks, .NET objects here
        }

        [Fact]
        public void Ticks_and_depth_come_from_the_TT_service()
        {
            var sink = new Sink();
            TTDataFeed feed = Advised(sink);
            try
            {
                DateTime now = DateTime.Now;
                // Dates go in as whole OLE Automation day numbers: today truncated as the start,
                // and today + 1 as the end.
                feed.AdviseTransaction(1, 0, 1, "ESZ5", "1000;ES Dec25", 0, 1, 1, 201, 0, "CME", (int)now.ToOADate(), 0, (int)now.ToOADate() + 1, 0, "", "", "");
                WaitFor(() => sink.Has("data 1"));
                Assert.True(sink.Has("connection " + (int)IxteTo.DataFeeds.ConnectionStatus.Connected));
                byte[] tick = sink.Data.First();
                // The payload is a run of 24-byte records. The first record's double at offset 8
                // and int at offset 20 are checked.
                Assert.Equal(0, tick.Length % 24);
                Assert.InRange(BitConverter.ToDouble(tick, 8), 5000, 7000);
                Assert.Equal(11, BitConverter.ToInt32(tick, 20));

                feed.SubscribeDOM(sink, new SDOMRequest { TransactionId = 3, SymbolName = "ESZ5", Description = "1000;ES Dec25", ExchangeName = "CME", NumRows = 10 });
                WaitFor(() => sink.Has("dom 3 10"));
                Assert.Equal(0x80 | 0x100, sink.Dom[0].Flags & (0x80 | 0x100));
                Assert.True(sink.Dom[0].Ask > sink.Dom[0].Bid);
                feed.UnsubscribeDOM(3);
                feed.UnadviseTransaction(1);
            }
            finally
            {
                Unadvise(feed);
            }
        }

        [Fact]
        public void Symbol_lookup_answers_the_core_symbol_list()
        {
            var sink = new Sink();
            TTDataFeed feed = Advised(sink);
            try
            {
                feed.AdviseSymbolList(sink);
                feed.AdviseSymbolListTransaction(7, new[] { "SYMBOL_NAME", "SEC_TYPE", "EXCHANGE" }, new[] { "NQ", "Futures", "EMPTY_VALUE" });
                // The NQ lookup must deliver exactly one data block, holding NQZ5, before the
                // complete state.
                WaitFor(() => sink.Has("symbols 7 " + (int)ESymbolListState.slComplete));
                Assert.Single(sink.Data);
                Assert.Contains("NQZ5", System.Text.Encoding.ASCII.GetString(sink.Data[0]));
                feed.UnadviseSymbolList();
            }
            finally
            {
                Unadvise(feed);
            }
        }

        [Fact]
        public void Capabilities_are_real_time_ticks_only()
        {
            var feed = new TTDataFeed();
            object fields, resolutions;
            int tick, minute;
            feed.GetFields(1, 0, 1, "", "", 0, 1, 1, 0, "", out fields);
            Assert.Equal(new uint[] { 202, 200, 201 }, fields);
            feed.GetResolutions(1, 0, 1, "", "", 0, 0, "", out resolutions);
            Assert.Equal(new[] { (uint)IxteTo.DataFeeds.Resolution.Tick }, resolutions);
            // Only tick resolution is provided, so the minute query reports 0.
            feed.IsProvide(1, 1, 0, 1, (int)IxteTo.DataFeeds.Resolution.Tick, 201, out tick);
            feed.IsProvide(0, 1, 0, 1, (int)IxteTo.DataFeeds.Resolution.Minute, 201, out minute);
            Assert.Equal(new[] { 1, 0 }, new[] { tick, minute });
            Assert.Equal("Trading Technologies 2020", feed.Name);
            Assert.Equal("TT connection 0", feed.get_ConnectionName(0));
        }

        [Fact]
        public void Settings_model_saves_only_a_full_app_key()
        {
            // A partial key like "public-only" leaves CanSave false and makes Save throw
            // ArgumentException.
            var vm = new SettingsVM(true, "TT") { AppKey = "public-only", KeyType = 2, LogPrices = true };
            Assert.False(vm.CanSave);
            Assert.Throws<ArgumentException>(() => vm.Save());
            vm.AppKey = AppKey;
            vm.Save();
            // A new model reads back what Save stored. KeyType comes back as ushort, hence the
            // cast in the expected array.
            var read = new SettingsVM(true, "TT");
            Assert.Equal(new object[] { AppKey, (ushort)2, true }, new object[] { read.AppKey, read.KeyType, read.LogPrices });
        }
    }
}
