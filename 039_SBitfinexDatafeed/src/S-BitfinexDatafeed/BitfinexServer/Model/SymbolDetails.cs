/*
 * Data record for one trading pair's details, filled by Newtonsoft.Json from fields whose JSON
 * names match the property names.
 */
using Newtonsoft.Json;

namespace BitfinexServer.Model
{
    public class SymbolDetails
    {
        [JsonProperty("pair")]
        public string pair { get; set; }
        [JsonProperty("price_precision")]
        public int price_precision { get; set; }
        /// <summary>
        /// Margins and order sizes are decimal, so the parsed numbers are not subject to binary
        /// floating-point rounding.
        /// </summary>
        [JsonProperty("initial_margin")]
        public decimal initial_margin { get; set; }
        [JsonProperty("minimum_margin")]
        public decimal minimum_margin { get; set; }
        [JsonProperty("maximum_order_size")]
        public decimal maximum_order_size { get; set; }
        [JsonProperty("minimum_order_size")]
        public decimal minimum_order_size { get; set; }
        [JsonProperty("expiration")]
        public string expiration { get; set; }
        [JsonProperty("margin")]
        public bool margin { get; set; }
    }
}
