using System;
using System.Linq;
using System.Reflection;
using Almedor.PELRATOR.DigSgn.Concords;
using Concord.API.Future.Client;
using Fenvivia;
using Xunit;

namespace FENBEREL.Concord.Tests
{
    public class ConcordBrokerTests
    {
        static string Roc(DateTime d) { int ymd = Tools.GetDateYYYYMMDD(d) - 19110000; return string.Format("{0}/{1}/{2}", ymd / 10000, ymd / 100 % 100, ymd % 100); }

        static BrokerOrder NewOrder(AccRec acc, string symbol, OrderPType ptype, double price, int qty)
        {
            CreateBrokerOrderResult r;
            return ConcordsOrderCreaters.Creaters.CreateBrokerOrder(null, acc, new BrokerSymbol(symbol), ptype, price, qty, OrderEType.New, out r);
        }

        [Fact]
        public void LoginDiscoversTheAccountsOfBothMarketsWithTheirSigner()
        {
            ConcordsConnection conn = Sim.Connect("A123456789");
            AccRec acc = conn.AccRecs.Single();
            Assert.Equal("F029-1234567-", acc.AccKey);
            Assert.Equal(AccMarket.TwFut | AccMarket.FrFut, acc.AccMarket);
            Assert.IsType<ConcordsDigSgnCreater>(acc.DigSgnCreater);
            Assert.Equal(BrokerConnectionState.LoginSuccessful, conn.ConnectionState);
            Assert.Contains(acc, Sim.Center.AccRecs);

            ConcordsConnection refused = Sim.Connect("A123456789", "wrong");
            Assert.Empty(refused.AccRecs);
            Assert.NotEqual(BrokerConnectionState.LoginSuccessful, refused.ConnectionState);
        }

        [Fact]
        public void CertificateCheckRefusesMissingAndExpiredCertificates()
        {
            ucClient.Broker.Users["C300000003"] = "pw"; // a user without certificate
            ConcordsConnection conn = Sim.Connect("C300000003", "pw");
            Assert.Equal(BrokerConnectionState.LoginError, conn.ConnectionState);
            Assert.Contains("查無憑證", conn.LastStateMessage);

            ucClient.Broker.AddUser("C300000004", "pw", "F029", "7000004");
            ucClient.Broker.Certs["C300000004"].NotAfter = DateTime.Today.AddDays(-1);
            var dsc = new ConcordsDigSgnCreater();
            Assert.False(dsc.CreateSigner(null, "C300000004", null));
            Assert.Contains("憑證逾期", dsc.LastErr);
            Assert.True(dsc.CreateSigner(null, "A123456789", null));
        }

        [Fact]
        public void SignsNewOrdersAndCancelsWithTheExchangeClearText()
        {
            AccRec acc = Sim.Connect("A123456789").AccRecs.Single();
            var dsc = (ConcordsDigSgnCreater)acc.DigSgnCreater;
            BrokerOrder order = NewOrder(acc, "TXF.202403", OrderPType.Limit, 17500, 2);

            Assert.NotNull(dsc.SignNewBrokerOrder(order, order.Symb_, OrderPType.Limit, 'D', ' ', 0));
            Assert.Equal("0,1," + Roc(order.TimeCreated) + ",F029,1234567,TXF,202403,0,0,1,0,0,0,0,2,17500,0,4,0", dsc.ClearText);
            Assert.Equal("A123456789", dsc.IDNO);
            dsc.SignNewBrokerOrder(order, new BrokerSymbol("TXO.202403C17000/TXO.202403P17000"), OrderPType.Limit, 'D', ' ', 0);
            Assert.Contains(",202403,170000,2,0,2,", dsc.ClearText); // the second leg's expiry, strike, put, side and the quantity
            Assert.NotNull(dsc.CertNo);

            order.AmendOrderKey = "K1"; order.OrderNo = "A0001";
            dsc.SignChgBrokerOrder(order, order.Symb_, 0, 0);
            Assert.Equal("30,1," + Roc(order.TimeCreated) + ",K1,A0001,F029,1234567", dsc.ClearText);
            dsc.SignChgBrokerOrder(order, order.Symb_, 1, 0);
            Assert.Equal("20,1," + Roc(order.TimeCreated) + ",K1,A0001,F029,1234567,1", dsc.ClearText);

            var noCert = new ConcordsDigSgnCreater();
            noCert.CreateSigner(null, "NOBODY", null);
            Assert.Null(noCert.SignNewBrokerOrder(order, order.Symb_, OrderPType.Market, 'D', 'I', 0));
            Assert.StartsWith("999", noCert.LastErr);
        }

        [Fact]
        public void OrderCreatersFollowTheAccountMarketsAndRollOverRules()
        {
            AccRec twOnly = AccRec.FetchAccRec("F029-7000009-");
            twOnly.AccMarket = AccMarket.TwFut;
            CreateBrokerOrderResult r;
            var creaters = ConcordsOrderCreaters.Creaters;

            Assert.IsType<ConcordsOrderFut>(creaters.CreateBrokerOrder(null, twOnly, new BrokerSymbol("TXF.202403"), OrderPType.Limit, 1, 1, OrderEType.New, out r));
            Assert.Null(creaters.CreateBrokerOrder(null, twOnly, new BrokerSymbol("CN.202406.SGX"), OrderPType.Limit, 1, 1, OrderEType.New, out r));
            Assert.Equal(CreateBrokerOrderResult.InvalidAccMarket, r);
            AccRec both = Sim.Connect("A123456789").AccRecs.Single();
            Assert.IsType<ConcordsOrderRf>(creaters.CreateBrokerOrder(null, both, new BrokerSymbol("CN.202406.SGX"), OrderPType.Limit, 1, 1, OrderEType.New, out r));
            Assert.IsType<ConcordsOrderRf>(creaters.CreateBrokerOrder(null, both, new BrokerSymbol("NK.202406.SGX"), OrderPType.Limit, 1, 1, OrderEType.New, out r)); // not in the commodity list
            Assert.Null(creaters.CreateBrokerOrder(null, twOnly, new BrokerSymbol("CN.202406.SGX/CN.202409.SGX"), OrderPType.Limit, 1, 1, OrderEType.New, out r));
            Assert.Equal(CreateBrokerOrderResult.NotSupportComplexSymbol, r);

            var tw = new BrokerSymbol("TXF.202403");
            BrokerOrderCreater c = creaters.GetCreater(tw);
            Assert.Null(c.CreateRollOverOrder(null, twOnly, tw, 202404, 3, InventoryRollOverMethod.Abandon, OrderEType.Auto));
            BrokerOrder toNew = c.CreateRollOverOrder(null, twOnly, tw, 202404, 3, InventoryRollOverMethod.MoveToNew, OrderEType.Auto);
            Assert.Contains("TXFC4/D4", toNew.PersistentString);
            Assert.Equal(OrderPType.Market, toNew.OrigPType);
            BrokerOrder cover = c.CreateRollOverOrder(null, twOnly, tw, 202404, 3, InventoryRollOverMethod.MoveByCust, OrderEType.Cover);
            Assert.Equal("S", cover.StrOrigBS);
            Assert.Equal(3, cover.OrigQuantity);
        }

        [Fact]
        public void OrdersComeBackFromTheirPersistentStrings()
        {
            AccRec acc = Sim.Connect("A123456789").AccRecs.Single();
            foreach (BrokerOrder order in new[] { NewOrder(acc, "TXF.202403", OrderPType.Limit, 17500.5, -2), NewOrder(acc, "CN.202406.SGX", OrderPType.Limit, 13200, 1) })
            {
                order.OrigOrderKey = "F00042"; order.OrderNo = "A0042";
                BrokerOrder back = BrokerOrder.Restore(null, order.PersistentString);
                Assert.IsType(order.GetType(), back);
                Assert.Equal(order.PersistentString, back.PersistentString);
                Assert.Equal(order.OrigPrice, back.OrigPrice);
                Assert.Equal(order.StrOrigBS, back.StrOrigBS);
                Assert.Equal("A0042", back.OrderNo);
            }
            Assert.Null(BrokerOrder.Restore(null, "NoSuchBroker\u0002F029-7000009-\u0002TXF.202403"));
        }

        [Fact]
        public void SentOrdersGetTheirResultFillsAndCancelFromTheReports()
        {
            ConcordsConnection conn = Sim.Connect("A123456789");
            AccRec acc = conn.AccRecs.Single();
            string result;

            BrokerOrder filled = NewOrder(acc, "TXF." + Sim.Month, OrderPType.Limit, 18500, 2);
            Assert.True(conn.SendNewOrder(filled, out result));
            Assert.True(Sim.Wait(() => filled.FilledQuantity == 2));
            Assert.StartsWith("F", filled.OrigOrderKey);
            Assert.NotNull(filled.OrderNo);
            Assert.False(filled.IsWorkingOrder);

            BrokerOrder working = NewOrder(acc, "TXF." + Sim.Month, OrderPType.Limit, 100, 1);
            conn.SendNewOrder(working, out result);
            Assert.True(Sim.Wait(() => working.OrderNo != null));
            Assert.True(working.IsWorkingOrder);
            conn.SendCancel(working);
            Assert.True(Sim.Wait(() => working.CanceledQuantity == 1));
            Assert.False(working.IsWorkingOrder);

            BrokerOrder unknown = NewOrder(acc, "TEF." + Sim.Month, OrderPType.Limit, 100, 1);
            conn.SendNewOrder(unknown, out result);
            Assert.True(Sim.Wait(() => unknown.ResultCode != 0));
            Assert.Equal(BrokerResultCode.IssuerReject, unknown.ResultCode);
            Assert.Contains("商品代號錯誤", unknown.LastMessage);
        }

        [Fact]
        public void FuturesOrdersSendTheOffsetFlagOfTheirEntryOrExit()
        {
            ConcordsConnection conn = Sim.Connect("A123456789");
            conn.LogDetailFlag = LogDetailFlags.LogOrderSend; // the sent request is written to the log
            AccRec acc = conn.AccRecs.Single();
            string result;
            CreateBrokerOrderResult r;
            foreach (var sent in new[] { Tuple.Create(OrderEType.New, " "), Tuple.Create(OrderEType.Cover, "1"), Tuple.Create(OrderEType.Auto, "2") })
            {
                var order = (ConcordsOrder)ConcordsOrderCreaters.Creaters.CreateBrokerOrder(null, acc, new BrokerSymbol("TXF." + Sim.Month), OrderPType.Limit, 100, 1, sent.Item1, out r);
                Assert.True(conn.SendNewOrder(order, out result));
                string request = System.IO.File.ReadAllLines(Sim.Center.LogFileName).Last(l => l.Contains("20103=" + order.WorkID + MessageBuilder.Separator));
                Assert.Contains(MessageBuilder.Separator + "77=" + sent.Item2 + MessageBuilder.Separator, request);
            }
        }

        /// <summary>An order report of the domestic futures API (tag, value, tag, value, ...) in the order the test gives.</summary>
        static void Report(ConcordsConnection conn, params string[] tagValues)
        {
            var msg = new MessageBuilder();
            for (int i = 0; i < tagValues.Length; i += 2)
                msg[tagValues[i]] = tagValues[i + 1];
            typeof(ConcordsConnection).GetMethod("OnFOrderReport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(conn, new object[] { "000", msg.ToString() });
        }

        static ConcordsOrder Sending(ConcordsConnection conn, AccRec acc, string workId)
        {
            var order = (ConcordsOrder)NewOrder(acc, "TXF." + Sim.Month, OrderPType.Limit, 18500, 2);
            order.ParseResult("id=" + workId + "|0|121", BrokerResultType.Requested);
            var sending = (BrokerApiSendingOrders<string, ConcordsOrder>)typeof(ConcordsConnection).GetField("SendingOrders_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conn);
            sending.AddBrokerOrder(workId, order);
            return order;
        }

        [Fact]
        public void FillsReportedBeforeTheOrderResultCountOnce()
        {
            ConcordsConnection conn = Sim.Connect("A123456789");
            AccRec acc = conn.AccRecs.Single();
            string today = DateTime.Today.ToString("yyyyMMdd");

            // filled while the order is being sent: kept by the unmapped order until the result maps it
            ConcordsOrder whileSending = Sending(conn, acc, "W1");
            Report(conn, "35", "8", "150", "F", "103", "00", "41", "F00001", "37", "A1", "17", "D1", "32", "1", "31", "18500", "60", today + "-090000");
            Report(conn, "35", "8", "150", "I", "20103", "W1", "11", "F00001", "20102", "");
            Assert.Equal(1, whileSending.FilledQuantity);

            // filled before the order was sent: kept by the connection, replayed by the result, not by later reports
            Report(conn, "35", "8", "150", "F", "103", "00", "41", "F00002", "37", "A2", "17", "D2", "32", "1", "31", "18500", "60", today + "-090001");
            ConcordsOrder beforeSending = Sending(conn, acc, "W2");
            Report(conn, "35", "8", "150", "I", "20103", "W2", "11", "F00002", "20102", "");
            Report(conn, "35", "8", "150", "0", "11", "F00002", "37", "A2", "60", today);
            Assert.Equal(1, beforeSending.FilledQuantity);
        }

        [Fact]
        public void LoginQueriesPositionsAndTodaysOrders()
        {
            if (!ucClient.Broker.Users.ContainsKey("B100000001"))
                ucClient.Broker.AddUser("B100000001", "pw", "F029", "7000001");
            ConcordsConnection first = Sim.Connect("B100000001", "pw");
            AccRec acc = first.AccRecs.Single();
            string result;
            BrokerOrder bought = NewOrder(acc, "TXF." + Sim.Month, OrderPType.Limit, 18500, 3);
            first.SendNewOrder(bought, out result);
            BrokerOrder resting = NewOrder(acc, "TXF." + Sim.Month, OrderPType.Limit, 100, 1);
            first.SendNewOrder(resting, out result);
            Assert.True(Sim.Wait(() => bought.FilledQuantity == 3 && resting.OrderNo != null));
            ucClient.Broker.Orders.Single(o => o.OrderNo == resting.OrderNo).Cancelled = 1; // cancelled at another terminal

            ConcordsConnection again = Sim.Connect("B100000001", "pw");
            Assert.Equal(3, again.Inventory["F029-7000001-,TXF." + Sim.Month]);
            Assert.Equal(1, resting.CanceledQuantity);
        }
    }
}
