using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RestApi20;
using RestApi20.Communications;
using RestApi20.DataTypes;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestApi20.Tests
{
    // The OANDA client's jobs against the v20 stand-in on 127.0.0.1 (OANDA_V20_URL points the client at it).
    public class Rest20Tests
    {
        /// <summary>
        /// The server starts from a static initializer, so it runs once per test process and all
        /// tests share it, together with its orders and positions.
        /// </summary>
        static readonly OandaV20Server.Server Server = StartServer();
        const string ACC = OandaV20Server.Server.ACCOUNT;
        readonly ITestOutputHelper m_out;

        static OandaV20Server.Server StartServer()
        {
            var server = new OandaV20Server.Server(OandaV20Server.Server.FreePort());
            server.Start();
            // The client learns the server address only through this variable. It is set after
            // Start so that the URL carries the port that was actually bound.
            Environment.SetEnvironmentVariable("OANDA_V20_URL", server.Url);
            RestBase.SetAccessToken("token-1", true);
            return server;
        }

        public Rest20Tests(ITestOutputHelper output) { m_out = output; }

        /// <summary>
        /// Polls every 50 ms until get returns non-null or ms runs out. On timeout it returns null,
        /// so the caller's Assert.NotNull reports it. The default of 8000 ms allows about 160
        /// polls.
        /// </summary>
        static T Wait<T>(Func<T> get, int ms = 8000) where T : class
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(50))
            {
                T v = get();
                if (v != null) return v;
            }
            return null;
        }

        static string MarketOrder(string instrument, int units, string clientId)
        {
            // Built by plain concatenation with no escaping, so instrument and clientId must not
            // contain quotes. Units go out as a string: -10 becomes "units":"-10", a sell.
            return "{\"order\":{\"type\":\"MARKET\",\"instrument\":\"" + instrument + "\",\"units\":\"" + units + "\",\"clientExtensions\":{\"id\":\"" + clientId + "\"}}}";
        }

        [Fact]
        public void Queries_AccountsInstrumentsOrdersPositions()
        {
            // Reading Server first forces the static initializer, so the server is up and the URL
            // set before the client is used. ACC is a const and does not trigger it.
            Assert.NotNull(Server);
            var accounts = Rest20.GetAllAccounts();
            Assert.Equal(ACC, accounts.Single().id);
            var details = Rest20.GetAccountList().Single();
            Assert.Equal("USD", details.currency);
            Assert.Equal(new[] { "EUR_USD", "USD_JPY" }, Rest20.GetInstruments(ACC).Select(i => i.name).ToArray());
            // a limit order far from the market stays pending; GetOrderList/GetOrderInfo parse it by type
            var limit = Rest20.PostMarketOrder<LimitOrderModifyRequestResponse_v2>(ACC, "{\"order\":{\"type\":\"LIMIT\",\"instrument\":\"EUR_USD\",\"units\":\"5\",\"price\":\"0.5\",\"clientExtensions\":{\"id\":\"31\"}}}");
            var order = Rest20.GetOrderList(ACC).Single(o => o.id == limit.GetID());
            Assert.Equal("LIMIT", order.limit_order.type);
            Assert.Equal(5, Rest20.GetOrderInfo(ACC, limit.GetID()).order.limit_order.units);
            Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(ACC, MarketOrder("USD_JPY", -3, "32"));
            var position = Rest20.GetPositions(ACC).Single(p => p.instrument == "USD_JPY");
            // Checked with <= rather than ==: the server lives for the whole run, so other shorts
            // on USD_JPY can add to this position.
            Assert.True(position.shortP.units <= -3);   // "short" renamed to shortP
            // CancelOrder returns 1 when the cancel succeeds and 0 when it fails (see the replaced
            // order below).
            Assert.Equal(1, Rest20.CancelOrder(ACC, limit.GetID()));
        }

        [Fact]
        public void OrderEntry_MarketModifyCancel_AndErrors()
        {
            Assert.NotNull(Server);
            // Units -10 make a sell. Qty() gives the size without its sign, 10, and GetIntID()
            // parses the client id "7".
            IOrderProperties sell = Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(ACC, MarketOrder("EUR_USD", -10, "7"));
            Assert.False(sell.IsBuy());
            Assert.Equal(10, sell.Qty());
            Assert.Equal(7, sell.GetIntID());
            Assert.Equal(10, sell.FilledQty());
            // (AvgPrice()/Price() stay 0 under Mono: its JavaScriptSerializer takes the method Price() for the member
            // "price" and skips it; .NET's sets the property.)

            IOrderProperties stop = Rest20.PostMarketOrder<StopOrderModifyRequestResponse_v2>(ACC, "{\"order\":{\"type\":\"STOP\",\"instrument\":\"EUR_USD\",\"units\":\"4\",\"price\":\"9\",\"clientExtensions\":{\"id\":\"8\"}}}");
            IOrderProperties moved = Rest20.ModifyOrder<StopOrderModifyRequestResponse_v2>(ACC, stop.GetID(), "{\"order\":{\"type\":\"STOP\",\"instrument\":\"EUR_USD\",\"units\":\"6\",\"price\":\"8\",\"clientExtensions\":{\"id\":\"8\"}}}");
            Assert.Equal(6, moved.Qty());
            Assert.Equal(1, Rest20.CancelOrder(ACC, moved.GetID()));

            var errors = new List<string>();
            // Errors are collected only from here on, so they come from the failing calls below.
            new Rest20().SubscribeErrors((code, text) => errors.Add(text));
            Assert.Equal(0, Rest20.CancelOrder(ACC, stop.GetID()));     // replaced: no such order any more
            Assert.Contains(errors, e => e.Contains("does not exist"));
            // An unknown instrument makes PostMarketOrder return null rather than throw.
            Assert.Null(Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(ACC, MarketOrder("XAU_XAG", 1, "9")));
        }

        [Fact]
        public void PriceStream_PricesAndHeartbeats()
        {
            Assert.NotNull(Server);
            var api = new Rest20();
            List<Price_v2> prices = null;
            Heartbeat beat = null;
            // "?? p" keeps the first batch and heartbeat, so later callbacks cannot swap the
            // objects being asserted on.
            api.SubscribeSymbolRT(ACC, "EUR_USD,USD_JPY", p => prices = prices ?? p, h => beat = beat ?? h);
            Assert.NotNull(Wait(() => prices));
            Assert.NotNull(Wait(() => beat));
            // Unsubscribed before the asserts, so the stream stops even if one of them fails.
            api.UnsubscribeSymbolRT(ACC, "EUR_USD,USD_JPY");
            Assert.Contains(prices, p => p.instrument == "EUR_USD" && p.closeoutAsk > p.closeoutBid);
            Assert.False(beat.need_reconnect);
            m_out.WriteLine("price " + prices[0].instrument + " " + prices[0].closeoutBid + "/" + prices[0].closeoutAsk + ", heartbeat " + beat.heartbeat.time.ToString("o"));
        }

        [Fact]
        public void TransactionStream_OrderEventsAndHeartbeats()
        {
            Assert.NotNull(Server);
            var api = new Rest20();
            var received = new List<Transaction_v2>();
            Heartbeat beat = null;
            // Callbacks run on another thread, so the list is locked both here and when it is
            // read.
            api.SubscribeOrders(ACC, t => { lock (received) received.AddRange(t); }, h => beat = beat ?? h);
            // The heartbeat shows the stream is open; the order is posted only then, so its fill
            // is not missed.
            Assert.NotNull(Wait(() => beat));
            Assert.True(api.IsOrdersSubscribed(ACC));
            Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(ACC, MarketOrder("EUR_USD", 2, "21"));
            var fill = Wait(() => { lock (received) return received.FirstOrDefault(t => t.order_fill_trans != null); });
            api.UnsubscribeOrders();
            Assert.NotNull(fill);
            Assert.Equal(21, fill.GetOrder().GetIntID());
            // Compared through GetAccountIDByName rather than to ACC directly.
            Assert.Equal(Account_v2.GetAccountIDByName(ACC), beat.heartbeat.account);
            Assert.Contains(received, t => t.market_order_trans != null && t.market_order_trans.Qty() == 2);
        }

        [Fact]
        public void CandleHistory_MinuteBarsEndAtTheirClose()
        {
            Assert.NotNull(Server);
            var api = new Rest20();
            List<CandleTrade> mid = null;
            List<CandleAskBid> askBid = null;
            DateTime to = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            // askBid is assigned before mid because Wait polls mid: once mid is set, askBid is
            // already there.
            api.SubscribeSymbolHT(5, "EUR_USD", ACC, "M1", to.AddMinutes(-10), to, "MAB", 0, 0, (id, t, ab, status) =>
            {
                if (status == EHistoryRequestStatus.Complete) { askBid = ab; mid = t; }
            });
            Assert.NotNull(Wait(() => mid));
            Assert.Equal(to, mid.Last().time.ToUniversalTime());         // the bar of 09:59 closes at 10:00
            Assert.True(askBid.Last().closeAsk > askBid.Last().closeBid);
            m_out.WriteLine(mid.Count + " bars, last " + mid.Last().time.ToUniversalTime().ToString("o") + " close " + mid.Last().closeMid);
        }

        [Fact]
        public void AccountRefresh_DetailsPositionsTransactions()
        {
            Assert.NotNull(Server);
            // Starting the transaction range at this order's id minus 1 keeps this order in the
            // refresh.
            var fill = Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(ACC, MarketOrder("EUR_USD", 1, "41"));
            Rest20.PostMarketOrder<MarketOrderModifyRequestResponse_v2>(ACC, MarketOrder("EUR_USD", 1, "web-42"));   // an id another client set
            var api = new Rest20();
            AccountResponse_v2 details = null;
            PositionsResponse_v2 positions = null;
            TransactionsResponse_v2 transactions = null;
            var cb = new AccountCallbacks
            {
                account_details_callback = (id, d) => details = d,
                account_positions_callback = (id, p) => positions = p,
                account_transactions_callback = (id, t) => transactions = t,
            };
            api.UpdateAccount(ACC, fill.GetID() - 1, cb);
            Assert.NotNull(Wait(() => details));
            Assert.NotNull(Wait(() => positions));
            Assert.NotNull(Wait(() => transactions));
            Assert.Contains(positions.positions, p => p.instrument == "EUR_USD");
            Assert.Contains(transactions.transactions, t => t.market_order_trans != null && t.market_order_trans.GetIntID() == 41);
            // A non-numeric client id still pairs up: the fill's own GetIntID equals its orderID.
            Assert.Contains(transactions.transactions, t => t.order_fill_trans != null && t.order_fill_trans.clientOrderID == "web-42" && t.GetIntID() == t.order_fill_trans.orderID);
            Assert.Equal(ACC, details.account.id);
        }
    }
}
