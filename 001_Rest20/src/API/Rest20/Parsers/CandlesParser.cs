/*
 * Plain response shapes whose lowercase property names mirror payload fields: a session id, and
 * candle lists keyed by instrument and granularity, in a trade form and an ask/bid form.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace RestApi20.Communications
{
    class SessionResponse
    {
        public long sessionId { get; set; }
    }

    class CandlesTradeResponse
    {
        public string instrument { get; set; }
        public string granularity { get; set; }
        public List<DataTypes.CandleTrade> candles { get; set; }
    }
    class CandlesAskBidResponse
    {
        public string instrument { get; set; }
        public string granularity { get; set; }
        public List<DataTypes.CandleAskBid> candles { get; set; }
    }
}
