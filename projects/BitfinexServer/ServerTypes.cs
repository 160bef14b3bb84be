// The server's own small types that 039 names in namespace BitfinexServer (their twins stand in 009
// PoloniexServerCore.cs): JSON settings, trade side, candle periods, websocket channels, REST request kinds, the
// serialized-action event.
using System;

namespace BitfinexServer
{
    public class Converter
    {
        public static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            MetadataPropertyHandling = Newtonsoft.Json.MetadataPropertyHandling.Ignore,
            DateParseHandling = Newtonsoft.Json.DateParseHandling.None
        };
    }

    /// <summary>Side of an order book level (Bitfinex: amount &gt; 0 bid, &lt; 0 ask).</summary>
    public enum OperationType
    {
        Buy,
        Sell
    }

    /// <summary>Candle time frames of v2/candles (see GetRequestFormatChartDataPeriods).</summary>
    public enum ChartDataPeriods
    {
        Month_1,
        Minutes_1,
        Minutes_5,
        Minutes_15,
        Minutes_30,
        Hours_1,
        Hours_3,
        Hours_6,
        Hours_12,
        Days_1,
        Days_7,
        Days_14
    }

    /// <summary>Websocket channels; the names are the "channel" values of ws/2.</summary>
    public enum ChanelStreamType
    {
        None,
        ticker,
        trades,
        book
    }

    /// <summary>Bitfinex REST calls with a per-minute limit (Model/RequestLimit.cs).</summary>
    public enum RequestType
    {
        V1_Ticker,
        V1_Stats,
        V1_Fundingbook,
        V1_Orderbook,
        V1_Trades,
        V1_Lends,
        V1_Symbols,
        V1_SymbolsDetails,
        V2_Tickers,
        V2_Ticker,
        V2_Trades,
        V2_Books,
        V2_Stats,
        V2_Candles
    }

    public delegate void SyncCheckInvocation(Action command);
}
