/*
 * Declares a callback that receives a batch of prices as a list, plus price and heartbeat records
 * that both carry a type string and a time.
 */
using System;
using System.Collections.Generic;

namespace RestApi20.DataTypes
{
    [Serializable]
    public delegate void PriceCallback(List<Price_v2> pr);

    public class Price_v2
    {
        public string type { get; set; }

        public string instrument { get; set; }

        public DateTime time { get; set; }

        public bool tradeable { get; set; }

        /// <summary>
        /// bids and asks are lists of PriceBucket_v2 (price and int liquidity), and they are null
        /// until assigned.
        /// </summary>
        public List<PriceBucket_v2> bids { get; set; }

        public List<PriceBucket_v2> asks { get; set; }

        public double closeoutBid { get; set; }

        public double closeoutAsk { get; set; }
    }

    /// <summary>
    /// A heartbeat carries only a type and a time, with no prices.
    /// </summary>
    public class PricingHeartbeat_v2
    {
        public string type { get; set; }

        public DateTime time { get; set; }
    }
}
