/*
 * Holds one bid/ask tick for an instrument inside a Price wrapper.
 */
using System;

namespace RestApi20.DataTypes
{
    public class RTTick
    {
        public string instrument { get; set; }
        public double bid { get; set; }
        public double ask { get; set; }
        /// <summary>
        /// time is a public field, while the other members are properties.
        /// </summary>
        public DateTime time;
    }

    public class Price
    {
        public RTTick tick { get; set; }
    }
}
