using System;
using RestApi20;
using RestApi20.Communications;
using RestApi20.DataTypes;
using Xunit;

namespace SAXORestAPI.Tests
{
    // The SAXO client's pure helpers: contract names, bar prices by field, order bodies and answers.
    public class DtoTests
    {
        [Fact]
        public void ParseSymbolName_SplitsThePlatformContract()
        {
            // fwd starts as "x" to show that a contract without a forward date clears it.
            string asset = "", uic = "", fwd = "x";
            Assert.True(Rest20.ParseSymbolName("EURUSD,FXSPOT,21", ref asset, ref uic, ref fwd));
            // The asset type comes back as "FxSpot" although the contract name holds "FXSPOT".
            Assert.Equal("FxSpot", asset);
            Assert.Equal("21", uic);
            Assert.Equal("", fwd);
            Assert.True(Rest20.ParseSymbolName("EURUSD,FXFORWARDS,21,2025-01-17", ref asset, ref uic, ref fwd));
            Assert.Equal("2025-01-17", fwd);
            // An empty uic, or a name with no fields after the symbol, gives false.
            Assert.False(Rest20.ParseSymbolName("EURUSD,FXSPOT,", ref asset, ref uic, ref fwd));
            Assert.False(Rest20.ParseSymbolName("EURUSD", ref asset, ref uic, ref fwd));
        }

        [Fact]
        public void ChartRec_PicksBidAskOrTheirMid()
        {
            var bar = new ChartRec_v1 { OpenAsk = 1.2, OpenBid = 1.0 };
            // TRADE_FIELD gives the mid of ask and bid: (1.2 + 1.0) / 2 = 1.1. Compared to 10
            // decimals because of floating point.
            Assert.Equal(1.1, bar._Open(ChartRec_v1.TRADE_FIELD), 10);
            Assert.Equal(1.2, bar._Open(ChartRec_v1.ASK_FIELD), 10);
            Assert.Equal(1.0, bar._Open(ChartRec_v1.BID_FIELD), 10);
        }

        [Fact]
        public void Instrument_NamesAndOrderAnswers()
        {
            var instr = new Instrument_v1 { Symbol = "EURUSD", AssetType = "FxSpot", Uic = 21 };
            Assert.Equal("EURUSD,FXSPOT,21", instr.GetContractFullName());
            string asset = "", uic = "", fwd = "";
            Assert.True(Rest20.ParseSymbolName(instr.GetContractFullName(), ref asset, ref uic, ref fwd));
            Assert.Equal(instr.AssetType, asset);
            Assert.Equal(1.0, instr.GetPriceToContractFactor());
            var forward = new Instrument_v1 { Symbol = "EURUSD", AssetType = "FxForwards", Uic = 21, FxForwardMaxForwardDate = new DateTime(2025, 1, 17) };
            Assert.Equal("EURUSD,FXFORWARDS,21,2025-01-17", forward.GetContractFullName());

            var ser = new System.Web.Script.Serialization.JavaScriptSerializer();
            var order = new StopLimitEx_v2<ExpiredOrderDuration> { OrderDuration = new ExpiredOrderDuration("GoodTillDate", new DateTime(2025, 1, 17, 16, 30, 0)) };
            order.SetPrice1(1.25);
            order.SetPrice2(1.26);
            string body = ser.Serialize(order);
            Assert.Contains("\"OrderPrice\":1.25", body);
            Assert.Contains("\"StopLimitPrice\":1.26", body);
            // The expiration is written to the minute, with no seconds and no offset.
            Assert.Contains("\"ExpirationDateTime\":\"2025-01-17T16:30\"", body);

            // The order id arrives as a JSON string and is parsed to a number.
            Assert.Equal(76543, ser.Deserialize<OrderInfoExResponse_v2>("{\"OrderId\":\"76543\"}").GetFirstOrderID());
            // Only the presence of ErrorInfo makes IsRejectError true.
            Assert.True(ser.Deserialize<OrderErrorResponse_v2>("{\"ErrorInfo\":{\"ErrorCode\":\"InsufficientFunds\",\"Message\":\"no\"}}").IsRejectError());
            Assert.False(ser.Deserialize<OrderErrorResponse_v2>("{\"OrderId\":\"1\"}").IsRejectError());
        }
    }
}
