/*
 * Holds one chart candle read by Newtonsoft.Json, with each property bound to a lowercase JSON
 * key; Clear zeroes the values so an instance can be reused.
 */
using Newtonsoft.Json;

namespace PoloniexServer.Model
{
    public class ChartData
    {
        [JsonProperty("close")]
        public double Close { get; set; }

        /// <summary>
        /// Date stays the raw long from the JSON; nothing here converts it to a DateTime.
        /// </summary>
        [JsonProperty("date")]
        public long Date { get; set; }

        [JsonProperty("high")]
        public double High { get; set; }

        [JsonProperty("low")]
        public double Low { get; set; }

        [JsonProperty("open")]
        public double Open { get; set; }

        [JsonProperty("quoteVolume")]
        public double QuoteVolume { get; set; }

        [JsonProperty("volume")]
        public double Volume { get; set; }

        [JsonProperty("weightedAverage")]
        public double WeightedAverage { get; set; }

        /// <summary>
        /// All eight properties, Date included, are reset to zero, which matches a freshly
        /// constructed instance.
        /// </summary>
        public void Clear()
        {
            Close = 0;
            Date = 0;
            High = 0;
            Low = 0;
            Open = 0;
            QuoteVolume = 0;
            Volume = 0;
            WeightedAverage = 0;
        }
    }
}
