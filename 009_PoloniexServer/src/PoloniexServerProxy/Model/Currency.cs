/*
 * Maps one currency entry from JSON; the delisted, disabled and frozen fields are read as 64-bit
 * integers, not booleans.
 */
using System;

namespace PoloniexServer.Model
{
    public class Currency
    {
        [Newtonsoft.Json.JsonProperty("delisted")]
        public Int64 Delisted { get; set; }
        [Newtonsoft.Json.JsonProperty("depositAddress")]
        public string DepositAddress { get; set; }
        [Newtonsoft.Json.JsonProperty("disabled")]
        public Int64 Disabled { get; set; }
        [Newtonsoft.Json.JsonProperty("frozen")]
        public Int64 Frozen { get; set; }
        [Newtonsoft.Json.JsonProperty("id")]
        public Int64 Id { get; set; }
        [Newtonsoft.Json.JsonProperty("minConf")]
        public Int64 MinConf { get; set; }
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// TxFee is kept as a string, so any arithmetic on it needs an explicit parse first.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("txFee")]
        public string TxFee { get; set; }
    }
}
