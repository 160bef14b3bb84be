using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using RestApi20;
using RestApi20.DataTypes;
using SaxoTests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAXORestAPI.Tests
{
    // The SAXO client's jobs against the OpenAPI stand-in (gateway, streaming authorize, OAuth on one loopback port).
    public class ServerTests
    {
        /// <summary>
        /// Signs in once per run. Initialize goes through the UI thread because the client marshals
        /// its callbacks to the thread that created its control.
        /// </summary>
        static readonly string s_token = SignIn();
        /// <summary>
        /// Errors can arrive from any thread, hence the lock.
        /// </summary>
        static readonly List<string> s_errors = new List<string>();

        static string SignIn()
        {
            string token = SaxoSession.Token();
            SaxoSession.Invoke(() => new Rest20().Initialize(text => { }, (code, text) => { lock (s_errors) s_errors.Add(text); }));
            return token;
        }

        public ServerTests()
        {
            // xUnit builds a new instance for every test, so this restores the token after
            // UnknownToken_IsUnauthorized has replaced it with "expired".
            RestBase.SetAccessToken(s_token, true);
        }

        /// <summary>
        /// Starts the request on the UI thread and gathers its answers until the last one is the
        /// finish marker or carries no "__next" link. After 15 s it returns whatever came, and the
        /// copy is taken under the lock.
        /// </summary>
        static List<string> Collect(Action<Action<string>> start)
        {
            var pages = new List<string>();
            SaxoSession.Invoke(() => { start(page => { lock (pages) pages.Add(page); }); return 0; });
            SaxoSession.WaitFor(() => { lock (pages) return pages.Count > 0 && (pages.Last() == Rest20.GetFinishStatus() || !pages.Last().Contains("__next")); });
            lock (pages) return pages.ToList();
        }

        static Dictionary<string, object> Parse(string json) { return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json); }

        /// <summary>
        /// JavaScriptSerializer hands arrays back as object, hence the cast.
        /// </summary>
        static System.Collections.IList List(object array) { return (System.Collections.IList)array; }

        [Fact]
        public void SessionIdentityAndAccounts()
        {
            // unauth starts true to show that a valid token clears it.
            bool unauth = true;
            Assert.Equal(SaxoOpenApiServer.Server.CLIENT_ID, Rest20.GetUserInfo(ref unauth).ClientId);
            Assert.False(unauth);
            Client_v1 client = Rest20.GetClientInfo();
            Assert.Equal(SaxoOpenApiServer.Server.CLIENT_KEY, client.ClientKey);
            Assert.Equal(new[] { "9001234", "9001234-EUR" }, Rest20.GetAccountList(client.ClientKey).Select(a => a.AccountId));
            Assert.True(Rest20.UpdateAccessToken(true, s_token));
        }

        [Fact]
        public void UnknownToken_IsUnauthorized()
        {
            RestBase.SetAccessToken("expired", true);
            bool unauth = false;
            Assert.Null(Rest20.GetUserInfo(ref unauth));
            Assert.True(unauth);
        }

        [Fact]
        public void InstrumentLookup()
        {
            var status = new InfoRequestStatus();
            Assert.Equal("EURUSD", Rest20.GetInstrumentInfo("FxSpot", "21", "", ref status).Symbol);
            Assert.Equal(new[] { "EURUSD", "USDJPY" }, Rest20.GetInstrumentsByKeywords("USD", "FxSpot").SelectMany(l => l.Data).Select(i => i.Symbol));
            Assert.Null(Rest20.GetInstrumentInfo("FxSpot", "999", "", ref status));
            Assert.True(status.notFounded);
        }

        [Fact]
        public void PagedSnapshot_FollowsNextToTheEnd()
        {
            List<string> pages = Collect(done => Rest20.MakeSequenceHttpRequests(Rest20.GetTradingServerURL() + "ref/v1/exchanges/?$top=2", done));
            Assert.Equal(Rest20.GetFinishStatus(), pages.Last());
            // Three data pages plus the finish marker. With $top=2, five items arrive as 2 + 2 +
            // 1.
            Assert.Equal(3, pages.Count - 1);
            Assert.Equal(5, pages.Take(3).Sum(p => List(Parse(p)["Data"]).Count));
        }

        [Fact]
        public void Subscription_AnswersItsReferenceAndSnapshot()
        {
            string refId = null;
            List<string> answer = Collect(done => refId = Rest20.Subscribe_InfoPricesRT("", "FxSpot", "21,42", done));
            var reply = Parse(answer[0]);
            Assert.Equal(refId, reply["ReferenceId"]);
            Assert.Equal(Rest20.GetContextID(), reply["ContextId"]);
            Assert.Equal(2, List(((Dictionary<string, object>)reply["Snapshot"])["Data"]).Count);
        }

        [Fact]
        public void Orders_PlaceFindAndCancel()
        {
            var order = new PriceOrderEx_v2<OrderDuration> { AccountKey = "Ak1Usd9", Amount = 1000, AssetType = "FxSpot", Uic = 21, BuySell = "Buy", OrderType = "Limit", OrderDuration = new OrderDuration("DayOrder") };
            order.SetPrice1(1.0);
            List<string> placed = Collect(done => Rest20.PostMarketOrder("Ak1Usd9", new JavaScriptSerializer().Serialize(order), done));
            long id = new JavaScriptSerializer().Deserialize<RestApi20.Communications.OrderInfoExResponse_v2>(placed[0]).GetFirstOrderID();
            Assert.Equal(1.0, Rest20.GetOrderInfo(SaxoOpenApiServer.Server.CLIENT_KEY, id.ToString()).OrderPrice());
            Assert.True(Rest20.IsAnyOrderPositionExist(SaxoOpenApiServer.Server.CLIENT_KEY));
            List<string> cancelled = Collect(done => Rest20.CancelOrder("Ak1Usd9", id, done));
            Assert.Contains("\"OrderId\":\"" + id + "\"", cancelled[0]);
            // Appending a digit gives an id no order has, so the lookup returns null.
            Assert.Null(Rest20.GetOrderInfo(SaxoOpenApiServer.Server.CLIENT_KEY, id.ToString() + "0"));
        }

        [Fact]
        public void BarHistory_MinuteBarsUpToTheFinish()
        {
            DateTime finish = DateTime.UtcNow;
            List<string> answer = Collect(done => new Rest20().SubscribeSymbolHT(7, "EURUSD,FXSPOT,21", "1", finish.AddMinutes(-30), finish, "", 0, 0, done));
            var bars = List(Parse(answer[0])["Data"]);
            // Thirty minutes of one-minute bars up to finish give 30 bars.
            Assert.Equal(30, bars.Count);
            var first = (Dictionary<string, object>)bars[0];
            Assert.True(Convert.ToDouble(first["OpenAsk"]) > Convert.ToDouble(first["OpenBid"]));
        }
    }
}
