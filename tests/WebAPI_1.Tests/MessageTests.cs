using System.IO;
using ProtoBuf;
using WebAPI_1;
using Xunit;

namespace WebAPI_1.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// The stream is rewound before reading. Without that, Deserialize starts at the end and
        /// yields a message with every field at its default.
        /// </summary>
        static T RoundTrip<T>(T message)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, message);
                stream.Position = 0;
                return Serializer.Deserialize<T>(stream);
            }
        }

        [Fact]
        public void Account_RoundTrips()
        {
            // Every value differs from its default, so a field that is dropped in transit fails
            // its assert instead of matching.
            var a = RoundTrip(new Account { account_id = 1, brokerage_account_id = "B", name = "n", last_statement_date = 20251210, is_view_only = true });
            Assert.Equal(1, a.account_id);
            Assert.Equal("B", a.brokerage_account_id);
            Assert.Equal("n", a.name);
            Assert.Equal(20251210, a.last_statement_date);
            Assert.True(a.is_view_only);
        }

        [Fact]
        public void OrderAndRealTimeData_RoundTripWithNestedMessages()
        {
            // The negative account_id and limit_price check that signed fields keep their sign
            // through the varint encoding.
            var order = new Order { account_id = -5, contract_id = 7, cl_order_id = "c1", order_type = (uint)Order.OrderType.STL, duration = 1, side = (uint)Order.Side.SELL, qty = 3, limit_price = -450025, stop_price = 450050 };
            order.user_attribute.Add(new UserAttribute { name = "k", value = "v" });
            var o = RoundTrip(order);
            Assert.Equal(-5, o.account_id);
            Assert.Equal(-450025, o.limit_price);
            Assert.Equal(450050, o.stop_price);
            Assert.Equal("v", Assert.Single(o.user_attribute).value);

            var data = new RealTimeMarketData { contract_id = 2, is_snapshot = true };
            var quote = new Quote { type = (uint)Quote.Type.TRADE, price = -10, volume = 4, quote_utc_time = 123456789 };
            quote.indicator.Add(1);
            data.quote.Add(quote);
            data.market_values.Add(new MarketValues { open_price = 100, yesterday_close = 99, total_volume = 1000 });
            var d = RoundTrip(data);
            Assert.True(d.is_snapshot);
            Assert.Equal(-10, d.quote[0].price);
            // A repeated field inside a repeated nested message must survive both levels.
            Assert.Equal(new uint[] { 1 }, d.quote[0].indicator);
            Assert.Equal(99, d.market_values[0].yesterday_close);

            // A small nanos value inside the nested Timestamp checks that the nested message is
            // written and read, not left at its default.
            var pos = new OpenPosition { id = 1, qty = 2, price_correct = 1.5, trade_utc_timestamp = new google.protobuf.Timestamp { seconds = 1700000000, nanos = 5 } };
            Assert.Equal(5, RoundTrip(pos).trade_utc_timestamp.nanos);
        }

        /// <summary>
        /// A mismatched wire type must throw, not be skipped or read as zero.
        /// </summary>
        [Fact]
        public void WrongWireType_IsRefused()
        {
            // field 1 (account_id, a varint) sent as a length-delimited value
            using (var stream = new MemoryStream(new byte[] { 0x0A, 0x01, 0x41 }))
                Assert.Throws<ProtoException>(() => Serializer.Deserialize<Account>(stream));
        }
    }
}
