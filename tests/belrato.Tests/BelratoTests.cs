using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The ddfplus connection is process-wide and the lookup URL an environment setting.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace belrato.Tests
{
    // BELRATOClass as the core's Barchart feed drives it, against the ddfplus stand-in and the instrument lookup stand-in;
    // the core's sink records the events.
    public class BelratoTests
    {
        /// <summary>
        /// The static initializer runs before the instance field initializers. The lookup URL is
        /// therefore in the environment before any BELRATOClass is created.
        /// </summary>
        static readonly DdfInstrumentsServer.Server s_lookup = StartLookup();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh feed and event
        /// list.
        /// </summary>
        readonly List<object[]> m_events = new List<object[]>();
        readonly BELRATOClass m_feed = new BELRATOClass();

        static DdfInstrumentsServer.Server StartLookup()
        {
            var server = new DdfInstrumentsServer.Server(DdfInstrumentsServer.Server.FreePort());
            server.Start();
            Environment.SetEnvironmentVariable("DDF_INSTRUMENTS_URL", server.Url);
            return server;
        }

        public BelratoTests()
        {
            m_feed.OnConnectionReady += () => Add("ready");
            m_feed.OnConnectionError += () => Add("error");
            m_feed.OnError += s => Add("OnError", s);
            m_feed.OnPriceChanged += d => Add("price", d);
            m_feed.OnSymbolList += (s, x, c) => Add("symbols", s, x, c);
            m_feed.OnTicksReceived += (id, s, t, p, v) => Add("ticks", id, s, t, p, v);
            m_feed.OnMinutesReceived += (id, s, t, o, h, l, c, v) => Add("minutes", id, s, t, o, h, l, c, v);
            m_feed.OnDaysReceived += (id, s, t, o, h, l, c, v, oi) => Add("days", id, s, t, o, h, l, c, v, oi);
            m_feed.OnHistoryRequestCompleted += (id, s) => Add("completed", id, s);
        }

        /// <summary>
        /// Events are raised on the feed's own threads, so every access to the list holds the lock.
        /// </summary>
        void Add(params object[] e) { lock (m_events) m_events.Add(e); }

        object[] WaitFor(string kind, Func<object[], bool> match = null)
        {
            // 200 tries at 50 ms each is about 10 seconds. The sleep runs after each check,
            // outside the lock.
            for (int i = 0; i < 200; i++, Thread.Sleep(50))
                lock (m_events)
                {
                    // Earlier events stay in the list, so this can match one recorded before the
                    // latest request.
                    object[] found = m_events.FirstOrDefault(e => (string)e[0] == kind && (match == null || match(e)));
                    if (found != null)
                        return found;
                }
            throw new Xunit.Sdk.XunitException("no " + kind);
        }

        void Connect()
        {
            // Connect returning 1 only means the attempt started. Readiness arrives later as an
            // event.
            Assert.Equal(1, m_feed.Connect("", 0, "demo", "secret"));
            WaitFor("ready");
        }

        [Fact]
        public void Connect_ReportsReady()
        {
            Connect();
        }

        [Fact]
        public void Reconnect_ReportsEachStatusOnceAndLooksUpAgain()
        {
            Connect();
            m_feed.Disconnect();
            // Even with a refused password, Connect still returns 1, and the failure comes as an
            // error event.
            Assert.Equal(1, m_feed.Connect("", 0, "demo", "wrong")); // again, with a password the server refuses
            WaitFor("error");
            // The symbol lookup still answers after a failed connection, and the single error must
            // not be repeated.
            m_feed.RequestSymbolList("IBM", "");
            WaitFor("symbols");
            lock (m_events) Assert.Single(m_events, e => (string)e[0] == "error");
        }

        [Fact]
        public void Subscribe_BatchesQuotesOfEachSymbol()
        {
            Connect();
            m_feed.Subscribe("ESZ6");
            m_feed.Subscribe("@NQ");
            m_feed.SendRTRequests();
            // The "@NQ" subscription reports its quotes under the symbol "NQ".
            BCRTData nq = ((BCRTData[])WaitFor("price", e => ((BCRTData[])e[1]).Any(d => d.m_Symbol == "NQ"))[1]).First(d => d.m_Symbol == "NQ");
            Assert.True(nq.m_Bid < nq.m_Last && nq.m_Last < nq.m_Ask && nq.m_Low <= nq.m_Last && nq.m_Last <= nq.m_High);
            WaitFor("price", e => ((BCRTData[])e[1]).Any(d => d.m_Symbol == "ESZ6"));
            m_feed.Disconnect();
            // No price batch may carry an entry without a symbol, including batches sent around
            // Disconnect.
            lock (m_events)
                Assert.All(m_events.Where(e => (string)e[0] == "price"), e => Assert.DoesNotContain((BCRTData[])e[1], d => d.m_Symbol == null));
        }

        [Fact]
        public void History_TicksNearbyMinutesAndDailyNearest()
        {
            Connect();
            DateTime now = DateTime.Now;
            m_feed.RequestTicks(1, "ESZ6", "GLOBEX", now.AddMinutes(-2), now);
            // The start is cut to a whole minute and set 30 minutes back, so exactly 30 minute
            // bars are expected.
            m_feed.RequestMinutes(2, "@ES", "GLOBEX", now.Date.AddMinutes(Math.Floor(now.TimeOfDay.TotalMinutes) - 30), now);
            // Five days back through today gives 6 daily bars.
            m_feed.RequestDays(3, "@GC", "COMEX", now.Date.AddDays(-5), now);
            var ticks = (DateTime[])WaitFor("ticks")[3];
            Assert.Equal(TimeSpan.FromSeconds(1), ticks[1] - ticks[0]);
            object[] minutes = WaitFor("minutes");
            Assert.Equal("@ES", minutes[2]);
            Assert.Equal(30, ((DateTime[])minutes[3]).Length);
            object[] days = WaitFor("days");
            Assert.Equal(6, ((DateTime[])days[3]).Length);
            // Index 9 is the open interest argument of the days event.
            Assert.All((int[])days[9], oi => Assert.True(oi > 0));
            foreach (long id in new long[] { 1, 2, 3 })
                WaitFor("completed", e => (long)e[1] == id);
        }

        [Fact]
        public void History_UnknownSymbolReportsErrorAndCompletes()
        {
            Connect();
            m_feed.RequestMinutes(9, "XYZ9", "", DateTime.Now.AddMinutes(-5), DateTime.Now);
            // The error text names the unknown symbol, and the request still completes under its
            // id.
            Assert.Contains("XYZ9", (string)WaitFor("OnError")[1]);
            WaitFor("completed", e => (long)e[1] == 9);
        }

        [Fact]
        public void SymbolList_ByNameAndByExchange()
        {
            Connect();
            m_feed.RequestSymbolList("ES", "");
            var es = (BCContractData[])WaitFor("symbols", e => (string)e[1] == "ES")[3];
            Assert.Equal(new[] { "ESZ6", "ESH7" }, es.Select(c => c.m_Symbol));
            Assert.All(es, c => Assert.Equal("GLOBEX", c.m_ExchangeCode));
            Assert.Equal('Z', es[0].m_ExpMonth);
            m_feed.RequestSymbolList("*", "NASDAQ");
            var nasdaq = (BCContractData[])WaitFor("symbols", e => (string)e[2] == "NASDAQ")[3];
            Assert.Equal(new[] { "AAPL", "MSFT" }, nasdaq.Select(c => c.m_Symbol));
            // An empty array marks the end of the list.
            WaitFor("symbols", e => (string)e[2] == "NASDAQ" && ((BCContractData[])e[3]).Length == 0); // end of the list
        }

        [Fact]
        public void Log_RecordsTheRequests()
        {
            Connect();
            m_feed.RequestSymbolList("MSFT", "");
            WaitFor("symbols");
            FileVersionInfo info = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            // A missing version field becomes "" because Path.Combine throws on null.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                info.CompanyName ?? "", info.ProductName ?? "", info.ProductVersion ?? "", "Logs", "BELRATO");
            Assert.Contains(Directory.GetFiles(folder, "belrato.log*"), f => ReadShared(f).Contains("RequestSymbolList Symbol= MSFT"));
        }

        static string ReadShared(string file)
        {
            // The log file is read with FileShare.ReadWrite because the logger still holds it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
