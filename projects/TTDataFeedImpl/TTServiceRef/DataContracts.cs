// Client copies of the TT service's data contracts (036 TTServices/*.cs, DOMData.cs; data contract namespace of
// TTServiceLib), as a service reference generates them. Compiled by TTDataFeedImpl and (TTATPLUGIN) TTATPlugin.
using System;
using System.Runtime.Serialization;

#if TTATPLUGIN
namespace TTATPlugin.TTServiceRef
#else
namespace TTDataFeedImpl.TTServiceRef
#endif
{
    internal static class Contract
    {
        public const string Namespace = "http://schemas.datacontract.org/2004/07/TTServiceLib";
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class ConnectionParams
    {
        [DataMember] public string AppKey { get; set; }
        [DataMember] public ushort Type { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Order
    {
        [DataMember] public bool IsBuy { get; set; }
        [DataMember] public int Quantity { get; set; }
        [DataMember] public double PriceLimit { get; set; }
        [DataMember] public double PriceStop { get; set; }
        [DataMember] public int TIFType { get; set; }
        [DataMember] public DateTime TIFDate { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class Symbol
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Root { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Exchange { get; set; }
        [DataMember] public string SymbolType { get; set; }
        [DataMember] public int MinMove { get; set; }
        [DataMember] public double PriceScale { get; set; }
        [DataMember] public double PointValue { get; set; }
        [DataMember] public DateTime ExpiryDate { get; set; }
    }

    [DataContract(Namespace = Contract.Namespace)]
    public struct RTTick
    {
        [DataMember] public string SymbolHash;
        [DataMember] public double Price;
        [DataMember] public int Volume;
        [DataMember] public int Field;
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class SLData
    {
        [DataMember] public string SymbolHash;
        [DataMember] public double Open;
        [DataMember] public double High;
        [DataMember] public double Low;
        [DataMember] public double Last;
        [DataMember] public int Volume;
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class HTick
    {
        [DataMember] public DateTime Time;
        [DataMember] public double Price;
        [DataMember] public int Volume;
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class HBar
    {
        [DataMember] public DateTime Time;
        [DataMember] public double Open;
        [DataMember] public double High;
        [DataMember] public double Low;
        [DataMember] public double Close;
        [DataMember] public int Volume;
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class DOMLevel
    {
        [DataMember] public double Ask;
        [DataMember] public double Bid;
        [DataMember] public int AskSize;
        [DataMember] public int BidSize;
    }

    [DataContract(Namespace = Contract.Namespace)]
    public class DOMData
    {
        [DataMember] public DOMLevel[] Levels;
        [DataMember] public double Last;
    }
}
