/*
 * Value type for one real-time market update keyed by a symbol hash string, carrying price, volume
 * and an int Field code; as a struct it is copied on each assignment.
 */
using System.Runtime.Serialization;

namespace TTServiceLib
{
    [DataContract]
    public struct RTTick
    {
        [DataMember]
        public string SymbolHash;
        [DataMember]
        public double Price;
        [DataMember]
        public int Volume;
        [DataMember]
        public int Field;

        public RTTick(string symbol_hash, double price, int vol, int field)
        {
            SymbolHash = symbol_hash;
            Price = price;
            Volume = vol;
            Field = field;
        }
    }
}
