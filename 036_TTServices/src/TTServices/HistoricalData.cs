/*
 * Data-contract records for historical market data: HTick is one timestamped price with its
 * volume, and HBar is one open/high/low/close bar with a time and volume.
 */
using System;
using System.Runtime.Serialization;

namespace TTServiceLib
{
    [DataContract]
    public class HTick
    {
        [DataMember]
        public DateTime Time;
        [DataMember]
        public double Price;
        [DataMember]
        public int Volume;

        public HTick(DateTime time, double price, int volume)
        {
            Time = time;
            Price = price;
            Volume = volume;
        }
    }

    [DataContract]
    public class HBar
    {
        [DataMember]
        public DateTime Time;
        [DataMember]
        public double Open;
        [DataMember]
        public double High;
        [DataMember]
        public double Low;
        [DataMember]
        public double Close;
        [DataMember]
        public int Volume;

        /// <summary>
        /// Stores the values as given; nothing here checks that High is at least Open, Close and
        /// Low, or that Low is at most them.
        /// </summary>
        public HBar(DateTime time, double open, double high, double low, double close, int volume)
        {
            Time = time;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
        }
    }
}
