using RestApi20.DataTypes;
using SAXO_API;
using Xunit;

namespace SAXO_API.Tests
{
    public class RealTimeTests
    {
        [Fact]
        public void InfoPrices_MakeAQuoteWithPreviousClose()
        {
            var rec = new InfoPricesRec_v1 { Quote = new QuoteRT { Ask = 1.2, Bid = 1.0, Mid = 1.1 }, PriceInfo = new PriceInfo_v1 { NetChange = 0.1 } };
            // The previous close is derived from the quote: Mid 1.1 minus NetChange 0.1 gives 1.0.
            // It is compared to 10 decimals to absorb floating-point rounding.
            var quotes = new RealTimeCalcManager20().UpdateOnInfoPrices("EURUSD,FXSPOT,21", "acc", "FxSpot", new OECRTData(), rec);
            var q = Assert.Single(quotes);
            Assert.Equal(1.2, q.m_Ask);
            Assert.Equal(1.0, q.m_Bid);
            Assert.Equal(1.1, q.m_Last);
            Assert.Equal(1.0, q.m_Prev, 10);
            // A quote built from info prices is reported as a tick subscription.
            Assert.Equal(TORLAFENSubscrType.SubscrType_Tick, q.m_SubscrType);
        }
    }
}
