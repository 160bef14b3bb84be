/*
 * Holds the stop-order settings for one strategy node as a protobuf-net message: a required node
 * index, a required stop side stored as a raw uint, and an optional replenish flag.
 */
using global::System;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"StrategyStopOrderParameters")]
  public partial class StrategyStopOrderParameters : global::ProtoBuf.IExtensible
  {
    public StrategyStopOrderParameters() {}
    
    private uint _node_index;
    /// <summary>
    /// Required, so it is written even when 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"node_index", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint node_index
    {
      get { return _node_index; }
      set { _node_index = value; }
    }
    private uint _stop_side;
    /// <summary>
    /// Raw uint holding a StopSide value, 1 for BID or 2 for ASK. Because it is required, even the
    /// default 0 is written, and 0 matches neither member.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"stop_side", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint stop_side
    {
      get { return _stop_side; }
      set { _stop_side = value; }
    }
    private bool _replenish_on_primary_fill;
    /// <summary>
    /// Optional and false by default, so false is left off the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"replenish_on_primary_fill", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool replenish_on_primary_fill
    {
      get { return _replenish_on_primary_fill; }
      set { _replenish_on_primary_fill = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Keeps unrecognized wire fields for a faithful round trip; created lazily by the method
    /// below.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    
    /// <summary>
    /// Numbered from 1, so a new instance's stop_side of 0 matches no member until one is assigned.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"StopSide")]
    public enum StopSide
    {
      
            [global::ProtoBuf.ProtoEnum(Name=@"BID", Value=1)]
      BID = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"ASK", Value=2)]
      ASK = 2
    }
  
  }
  
}
