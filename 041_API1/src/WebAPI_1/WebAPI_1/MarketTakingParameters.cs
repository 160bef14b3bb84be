/*
 * Holds the market-taking settings of an aggregation leg as a protobuf-net message with three
 * required fields, each written even when 0. The order type is kept as a raw uint rather than as
 * the nested enum, so callers cast between the two.
 */
using global::System;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MarketTakingParameters")]
  public partial class MarketTakingParameters : global::ProtoBuf.IExtensible
  {
    public MarketTakingParameters() {}
    
    private double _allocation_percent;
    /// <summary>
    /// Required double; nothing here limits it to any percentage range.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"allocation_percent", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public double allocation_percent
    {
      get { return _allocation_percent; }
      set { _allocation_percent = value; }
    }
    private uint _working_timeout;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"working_timeout", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint working_timeout
    {
      get { return _working_timeout; }
      set { _working_timeout = value; }
    }
    private uint _order_type;
    /// <summary>
    /// MarketTakingLimitOrderType uses 1 for LMT and 2 for MKT. The default 0 matches neither, and
    /// the uint accepts any number without a check.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"order_type", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint order_type
    {
      get { return _order_type; }
      set { _order_type = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Keeps unrecognized wire fields so they survive a round trip; created lazily by the method
    /// below.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    
    /// <summary>
    /// Numbered from 1, so no member corresponds to the zero value a new instance holds in
    /// order_type.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MarketTakingLimitOrderType")]
    public enum MarketTakingLimitOrderType
    {
      
            [global::ProtoBuf.ProtoEnum(Name=@"LMT", Value=1)]
      LMT = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"MKT", Value=2)]
      MKT = 2
    }
  
  }
  
}
