/*
 * Maps one JSON ticker object onto a class by the Newtonsoft.Json property names. Every field
 * except the numeric id is declared as a string, so prices, volumes, percent change and the frozen
 * flag have to be parsed by whatever reads them.
 */
using Newtonsoft.Json;

namespace PoloniexServer.Model
{
    public class Ticker
    {
        [JsonProperty("baseVolume")]
        public string BaseVolume { get; set; }

        [JsonProperty("high24hr")]
        public string High24hr { get; set; }

        [JsonProperty("highestBid")]
        public string HighestBid { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("isFrozen")]
        public string IsFrozen { get; set; }

        [JsonProperty("last")]
        public string Last { get; set; }

        [JsonProperty("low24hr")]
        public string Low24hr { get; set; }

        [JsonProperty("lowestAsk")]
        public string LowestAsk { get; set; }

        [JsonProperty("percentChange")]
        public string PercentChange { get; set; }

        [JsonProperty("quoteVolume")]
        public string QuoteVolume { get; set; }
    }
}
