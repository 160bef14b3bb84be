using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ATPluginInterfaceInterop;
using Com.Lmax.Api;
using LMAX.Common;
using LMAX.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LMAXServer.Tests
{
    public class LMAXServerTests
    {
        /// <summary>
        /// Every test signs in with these parameters against the LMAX demo endpoint.
        /// </summary>
        static readonly LoginParams Demo = new LoginParams("https://web-order.london-demo.lmax.com", "demo", "demo", ProductType.CFD_DEMO);

        /// <summary>
        /// Polls up to 200 times at 50 ms (about 10 s). It then checks once more, so a condition
        /// that turns true on the last poll still passes, and a timeout fails the test instead of
        /// hanging it.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// The caller owns the returned server and disposes it.
        /// </summary>
        static ILMAXServer LoggedIn(CoreAccessor accessor)
        {
            var server = accessor.Server(Demo);
            server.Connection.AccureLogin();
            return server;
        }

        [Fact]
        public void LoginLoadsAllInstrumentPagesAndPoolsCores()
        {
            var accessor = new CoreAccessor();
            // The second server uses the same accessor and the same parameters, so it must share
            // the first one's Connection (asserted below).
            using (var server = LoggedIn(accessor))
            using (var again = accessor.Server(Demo))
            {
                Assert.True(server.Connection.IsLoggedIn);
                Assert.Equal("demo", server.Connection.LoggedInUserName);
                Assert.Equal(5, server.Symbology.Items.Length);
                // Of the 5 instruments, 4 are in the CURRENCY or INDEX asset classes.
                Assert.Equal(4, server.Symbology.GetByAsset(new[] { "CURRENCY", "INDEX" }).Count);
                Assert.Equal(100801, server.SymbolFinder.GetByName("Gold (Spot)").MyID);
                // An unknown name gives the shared Instrument.Empty, compared by reference, not
                // null.
                Assert.Same(Instrument.Empty, server.SymbolFinder.GetByName("nope"));
                Assert.Same(server.Connection, again.Connection);
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // A new accessor, so the bad password cannot reuse a connection pooled by another
            // test.
            using (var server = new CoreAccessor().Server(new LoginParams(Demo.Url, "demo", "bad", ProductType.CFD_DEMO)))
            {
                // A refused login surfaces as LMAXException and leaves IsLoggedIn false.
                var e = Assert.Throws<LMAXException>(() => server.Connection.AccureLogin());
                Assert.Contains("invalid username or password", e.Message);
                Assert.False(server.Connection.IsLoggedIn);
            }
        }

        [Fact]
        public void HistoryBarsComeFromTheGzipFiles()
        {
            using (var server = LoggedIn(new CoreAccessor()))
            {
                var instr = server.SymbolFinder.GetByName("EUR/USD");
                var rq = new HDataRequest(instr, FieldType.Bid, IxteTo.DataFeeds.Resolution.eR_MINUTE,
                    new DateTime(2024, 3, 4, 10, 0, 0), new DateTime(2024, 3, 4, 10, 5, 0), null, 7, true);
                var bars = new List<Bar>();
                bool complete = false;
                // Chunks can arrive on another thread. complete is OR-ed so that a later chunk not
                // marked last cannot clear it.
                TOnHistory sink = (data, last) => { lock (bars) bars.AddRange(Packer.UnPack<Bar>(data)); complete |= last; };
                server.Symbology.History.LoadData(rq, sink);
                WaitFor(() => complete);
                Assert.Equal(5, bars.Count);
                // The 10:00 to 10:05 range yields five bars, and the first is stamped 10:01, not
                // 10:00.
                Assert.Equal(new DateTime(2024, 3, 4, 10, 1, 0), bars[0].TimeStamp);
                Assert.All(bars, b => Assert.InRange(b.Close, 1.05, 1.15));
                // Stopping takes the same request and the same sink that LoadData was given.
                server.Symbology.History.StopLoadData(rq, sink);
            }
        }

        [Fact]
        public void RealTimeDepthAndStatusLine()
        {
            using (var server = LoggedIn(new CoreAccessor()))
            {
                var instr = server.SymbolFinder.GetByName("GBP/USD");
                var ticks = new List<RTTick>();
                DOMData dom = null;
                StatusLine? sl = null;
                // Ticks are appended by the feed while WaitFor reads them, hence the lock on both
                // sides.
                TOnRealTime rt = t => { lock (ticks) ticks.AddRange(t); };
                // Single() expects exactly one book per DOM callback; anything else throws inside
                // the callback.
                TOnDOM onDom = d => dom = Packer.UnPackDOM(d).Single();
                TOnStatusLine onSl = s => sl = s;
                server.Symbology.RT.SubscribeToRT(new RTDataRequest(instr, FieldType.AskBid), rt);
                server.Symbology.RT.SubscribeDOM(new DomRequest(instr), onDom);
                server.Symbology.RT.SubscribeSL(new StatusLineRequest(instr), onSl);
                // AskBid must deliver both sides, plus one DOM and one status line, before the
                // book is checked.
                WaitFor(() => { lock (ticks) return ticks.Any(t => t.Field == FieldType.Bid) && ticks.Any(t => t.Field == FieldType.Ask) && dom != null && sl.HasValue; });
                Assert.Equal(6, dom.Depth);
                Assert.True(dom.Asks[0].Price > dom.Bids[0].Price);
                // The status line's best bid must match the top of the book to 5 decimal places.
                Assert.Equal(sl.Value.BestBid.Price, dom.Bids[0].Price, 5);
                // The request must equal the one subscribed, and the delegate must be the same
                // instance.
                server.Symbology.RT.UnSubscribeFromRT(new RTDataRequest(instr, FieldType.AskBid), rt);
            }
        }

        [Fact]
        public void MarketViewRowsKeepBidAndAsk()
        {
            using (var server = LoggedIn(new CoreAccessor()))
            {
                var view = server.Symbology.MarketView;
                // each batch of the stand-in brings a bid and an ask tick of an instrument
                WaitFor(() => view.Items.Length == 5 && view.Items.All(r => r.Bid > 0 && r.Ask > r.Bid));
            }
        }

        [Fact]
        public void OrdersAreTrackedToFillOrReject()
        {
            using (var server = LoggedIn(new CoreAccessor()))
            {
                var instr = server.SymbolFinder.GetByName("UK 100 (FTSE 100)");
                long account = server.TradingData.Account.AccountId;
                var seen = new List<Order>();
                TItemsChanged<Order> sink = o => { lock (seen) seen.AddRange(o); };
                // One sink on both Added and Changed, so seen holds every state of each order in
                // arrival order.
                server.TradingData.Orders.Added += sink;
                server.TradingData.Orders.Changed += sink;

                // A market sell of 2, immediate-fill-or-kill, is expected to fill at once.
                string filled = server.Trading.PlaceOrder(new OrderPlaceParams(account, instr.MyID, OrderCategory.Market, OrderAction.Sell, 2, TimeInForce.IMMEDIATE_FILL_OR_KILL));
                // A limit buy at price 0 is expected to be rejected with INVALID_PRICE.
                string rejected = server.Trading.PlaceOrder(new OrderPlaceParams(account, instr.MyID, OrderCategory.Limit, OrderAction.Buy, 1, 0, TimeInForce.GOOD_TILL_CANCELLATION));
                WaitFor(() => { lock (seen) return seen.Any(o => o.OrderId == filled && o.State == MTPA_OrdrsStatus.MTPAORSTATUS_FILLED)
                                                && seen.Any(o => o.OrderId == rejected && o.State == MTPA_OrdrsStatus.MTPAORSTATUS_REJECTED); });
                // The last entry for an id is its latest state.
                var fill = seen.Last(o => o.OrderId == filled);
                Assert.Equal(OrderAction.Sell, fill.Action);
                Assert.Equal(2m, fill.FilledQuantity);
                Assert.True(fill.FilledPriceD > 7000);
                Assert.Equal("INVALID_PRICE", seen.Last(o => o.OrderId == rejected).RejectReason);
                // Filled and rejected orders drop out of the tracked list.
                WaitFor(() => !server.TradingData.Orders.Exists(filled) && !server.TradingData.Orders.Exists(rejected));
            }
        }
    }
}
