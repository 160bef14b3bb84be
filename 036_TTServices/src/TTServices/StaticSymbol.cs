/*
 * Data-contract description of a tradable instrument: name, description, exchange, type, tick and
 * pricing settings, and expiry. The constructor sets the descriptive strings and derives Root from
 * the name; MinMove, PriceScale, PointValue and ExpiryDate keep their defaults until callers set
 * them through the properties.
 */
using System;
using System.Runtime.Serialization;

namespace TTServiceLib
{
    [DataContract]
    public class Symbol
    {
        [DataMember]
        public string Name { get => m_name; set => m_name = value; }
        [DataMember]
        public string Root { get => m_root; set => m_root = value; }
        [DataMember]
        public string Description { get => m_description; set => m_description = value; }
        [DataMember]
        public string Exchange { get => m_exchange; set => m_exchange = value; }
        [DataMember]
        public string SymbolType { get => m_symbolType; set => m_symbolType = value; }
        [DataMember]
        public int MinMove { get => m_minMove; set => m_minMove = value; }
        [DataMember]
        public double PriceScale { get => m_priceScale; set => m_priceScale = value; }
        [DataMember]
        public double PointValue { get => m_pointValue; set => m_pointValue = value; }
        [DataMember]
        public DateTime ExpiryDate { get => m_expire; set => m_expire = value; }

        public Symbol(string name, string desc, string exch, string type)
        {
            Name = name;
            Description = desc;
            Exchange = exch;
            SymbolType = type;

            // For type "Futures" the last two characters are dropped, e.g. "ABC12" gives "ABC";
            // any other type uses the full name. A futures name shorter than two characters makes
            // Substring throw ArgumentOutOfRangeException.
            Root = type == "Futures" ? Name.Substring(0, Name.Length - 2) : Name;
        }

        private string m_name = "";
        private string m_root = "";
        private string m_description = "";
        private string m_exchange = "";
        private string m_symbolType = "";

        private int m_minMove;
        private double m_priceScale;
        private double m_pointValue;

        private DateTime m_expire = DateTime.MaxValue;
    }
}
