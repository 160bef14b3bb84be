// One price level of a market's order book.
using System;
using Bittrex.Net.Objects;

namespace BittrexServer.Model
{
    public class OrderBookItem
    {
        public OrderType Type;
        public double Price;
        public decimal Amount;
        public DateTime TimeTick;
    }
}
