/*
 * Serializable plain holders for symbol metadata and for one depth-of-market level; a DOMlvl can
 * also be changed in place from partial quotes.
 */
using System;

namespace TTAPIWrap
{
    [Serializable]
    public class SymbolData
    {
        public string Name = "";
        public string Desc = "";
        public string Exch = "";
        public string Type = "";

        public double PriceScale;
        public int MinMove;
        public double PointValue;
        /// <summary>
        /// Defaults to DateTime.MaxValue until a caller assigns an expiry.
        /// </summary>
        public DateTime Expiry = DateTime.MaxValue;

        public SymbolData() { }

        public SymbolData(string name, string desc, string exch, string type)
        {
            Name = name;
            Desc = desc;
            Exch = exch;
            Type = type;
        }
    }


    [Serializable]
    public class DOMlvl
    {
        public double Ask;
        public int AskVolume;

        public double Bid;
        public int BidVolume;

        public DOMlvl(int id, double a, double b, int aV, int bV)
        {
            Ask = a;
            Bid = b;

            AskVolume = aV;
            BidVolume = bV;
        }

        /// <summary>
        /// Only positive inputs are applied, so a zero or negative argument keeps the old value;
        /// e.g. Update(101.5, 0, 0, 7) changes Ask and BidVolume and leaves Bid and AskVolume as
        /// they were.
        /// </summary>
        public void Update(double a, double b, int aV, int bV)
        {
            if (a > 0) Ask = a;
            if (b > 0) Bid = b;

            if (aV > 0) AskVolume = aV;
            if (bV >0) BidVolume = bV;
        }
    }
}
