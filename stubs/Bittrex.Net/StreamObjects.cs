// Stand-in for the project-modified Bittrex.Net client library: the market delta stream's message (the project's
// own namespace BittrexDataFeed.Bittrex.Net.Objects): fills since the last message and changed order-book levels
// (Quantity 0 = the level is gone).
using System;

namespace BittrexDataFeed.Bittrex.Net.Objects
{
    public class BittrexStreamFill
    {
        public double Rate { get; set; }
        public decimal Quantity { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public class BittrexStreamOrderBookEntry
    {
        public double Rate { get; set; }
        public decimal Quantity { get; set; }
    }

    public class BittrexStreamOrderBook
    {
        public string MarketName { get; set; }
        public BittrexStreamFill[] Fills { get; set; }
        public BittrexStreamOrderBookEntry[] Buys { get; set; }
        public BittrexStreamOrderBookEntry[] Sells { get; set; }
    }
}
