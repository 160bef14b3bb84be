/*
 * Data contract that serializes a single letter together with a colour held as a byte array.
 */
using System.Runtime.Serialization;
using BeldeRia.TPO.CAS.EnumTypes;

namespace BeldeRia.TPO.CAS.Model
{
    [DataContract]
    public class CASItemjson
    {
        [DataMember]
        public char Letter { get; set; }

        [DataMember]
        public byte[] Color { get; set; }
    }
}
