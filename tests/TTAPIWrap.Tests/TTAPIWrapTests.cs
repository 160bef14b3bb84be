using System;
using System.Collections.Concurrent;
using System.Runtime.Remoting;
using System.Threading;
using IxteTo.Common;
using TTAPIWrap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TTAPIWrap.Tests
{
    /// <summary>
    /// Tests run serially because TTCoreImpl keeps its sessions in static state shared by every
    /// test.
    /// </summary>
    public class TTAPIWrapTests
    {
        const string AppKey = "1b2c3d4e-0000-4000-8000-000000000001:9f8e7d6c-0000-4000-8000-000000000002";

        [Fact]
        public void Sessions_are_shared_per_key_in_their_own_domain_until_the_last_client_leaves()
        {
            // A data feed and a broker profile register under the same key K0 and share one
            // session.
            TTCoreImpl.Construct("K0", "DataFeed1|K0");
            TTCoreImpl.Construct("K0", "BrokerProfile1|K0");
            // The session lives in its own application domain, so GetImpl hands back a remoting
            // proxy rather than the object.
            Assert.True(RemotingServices.IsTransparentProxy(TTCoreImpl.GetImpl("K0")));

            // Sessions are counted per key. The first Destroy leaves the session for the remaining
            // client, and only the second removes it.
            TTCoreImpl.Destroy("K0");
            Assert.NotNull(TTCoreImpl.GetImpl("K0"));
            TTCoreImpl.Destroy("K0");
            Assert.Null(TTCoreImpl.GetImpl("K0"));
        }

        [Fact]
        public void Snapshots_keep_only_positive_values()
        {
            var sl = new StatusLineSnapshot();
            // A positive value is stored and reported as a change. An all-zero call changes
            // nothing and returns false.
            Assert.True(sl.CheckValues(0, 5, 0, 0, 0));
            Assert.Equal(5, sl.High);
            Assert.False(sl.CheckValues(0, 0, 0, 0, 0));

            var level = new DOMlvl(0, 1, 1, 1, 1);
            // Non-positive arguments keep the old value: Ask stays 1 against -1 and AskVolume
            // stays 1 against 0. Bid 2 and BidVolume 7 replace theirs.
            level.Update(-1, 2, 0, 7);
            Assert.Equal(1, level.Ask);
            Assert.Equal(2, level.Bid);
            Assert.Equal(1, level.AskVolume);
            Assert.Equal(7, level.BidVolume);
        }

        [Fact]
        public void Connect_with_a_malformed_key_fails()
        {
            var wrapper = new TTWrapper("bad1");
            var states = new BlockingCollection<EConnectionStates>();
            wrapper.AdviseConnectionStateCallback((cid, state) => states.Add(state), (cid, code, to, message) => { });
            // A malformed key is refused by Connect itself, which returns Error.
            Assert.Equal(EConnectionStates.Error, wrapper.Connect("no-key", 1));
        }

        [Fact]
        public void Session_streams_prices_and_fills_orders_from_the_market()
        {
            // The wrapper's id is the key plus the key type, matching the Connect call with type 1
            // below.
            var wrapper = new TTWrapper(AppKey + "1");
            var ticks = new BlockingCollection<Tuple<string, double, int>>();
            var orders = new BlockingCollection<Tuple<int, int, int>>();
            wrapper.AdviseConnectionStateCallback((cid, state) => { }, (cid, code, to, message) => { });
            Assert.Equal(EConnectionStates.Registered, wrapper.Connect(AppKey, 1));
            try
            {
                wrapper.AdviseRT((cid, hash, price, volume, field) => ticks.Add(Tuple.Create(hash, price, field)), (cid, hash, o, h, l, last, v) => { });
                wrapper.SubscribeRealTime(AppKey + "1", "ESZ5", "CME", "1000");
                Tuple<string, double, int> tick;
                // Waits up to 5 s. The hash passed to SubscribeRealTime comes back as the tick's
                // symbol key.
                Assert.True(ticks.TryTake(out tick, 5000));
                Assert.Equal("1000", tick.Item1);
                Assert.InRange(tick.Item2, 5000, 7000);

                string account = wrapper.GetAccountNames(AppKey + "1")[0];
                wrapper.AdviseOrderStates(AppKey + "1", (cid, acct, hash, id, q, qFilled, action, l, s, fill, state, brokerId, tif, tifDate) => orders.Add(Tuple.Create(id, qFilled, state)));
                wrapper.SubscribeOrderStates(AppKey + "1", account);
                int orderId = wrapper.PlaceOrder(AppKey + "1", "1000", account, true, 2, -1, -1, 1, DateTime.MaxValue);
                Assert.True(orderId > 0);
                Tuple<int, int, int> update;
                // Updates may arrive in several states. Keep taking until state 3, failing if any
                // single wait exceeds 5 s.
                do Assert.True(orders.TryTake(out update, 5000)); while (update.Item3 != 3);
                Assert.Equal(Tuple.Create(orderId, 2, 3), update);

                // An unknown account makes PlaceOrder return -1 instead of an order id.
                Assert.Equal(-1, wrapper.PlaceOrder(AppKey + "1", "1000", "NOACCOUNT", true, 1, -1, -1, 1, DateTime.MaxValue));
            }
            finally
            {
                // Disconnect runs in finally so a failed assertion does not leave the session
                // connected for the next test.
                wrapper.Disconnect();
            }
        }
    }
}
