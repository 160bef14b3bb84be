/*
 * Data-contract shapes for a depth-of-market snapshot: DOMLevel holds one ask and bid price pair
 * with their sizes, and DOMData carries an array of such levels plus the last price.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TTServiceLib
{
    [DataContract]
    public class DOMLevel
    {
        [DataMember]
        public double Ask;
        [DataMember]
        public double Bid;
        [DataMember]
        public int AskSize;
        [DataMember]
        public int BidSize;

        public DOMLevel(double ask, double bid, int askSize, int bidSize)
        {
            Ask = ask;
            Bid = bid;
            AskSize = askSize;
            BidSize = bidSize;
        }
    }
    [DataContract]
    public class DOMData
    {
        [DataMember]
        public DOMLevel[] Levels;
        [DataMember]
        public double Last;

        public DOMData(List<DOMLevel> levels, double last)
        {
            // Copies the list into a new array, so later edits to the caller's list leave this
            // snapshot unchanged.
            Levels = levels.ToArray();
            Last = last;
        }
    }
}
