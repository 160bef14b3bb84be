/*
 * Data-contract record of one symbol's open, high, low and last prices and volume, keyed by a
 * symbol hash string and filled through its constructor; the fields stay public and writable
 * afterwards.
 */
using System.Runtime.Serialization;

namespace TTServiceLib
{
    [DataContract]
    public class SLData
    {
        [DataMember]
        public string SymbolHash;
        [DataMember]
        public double Open;
        [DataMember]
        public double High;
        [DataMember]
        public double Low;
        [DataMember]
        public double Last;
        [DataMember]
        public int Volume;

        public SLData(string hash, double open, double high, double low, double last, int volume)
        {
            SymbolHash = hash;
            Open = open;
            High = high;
            Low = low;
            Last = last;
            Volume = volume;

        }
    }
}
