/*
 * Holds the aggregation settings for one strategy node as a protobuf-net message. It has a
 * required node index and overfill mode, optional price shifting, and a repeated list of pattern
 * legs. The list is readonly and starts empty, so callers add AggregationLegDescription items to
 * it, and each is written as its own embedded message under field 4. StrategyTradingParameters
 * keeps a list of these.
 */
using global::System;
using System.Collections.Generic;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"StrategyAggregationParameters")]
  public partial class StrategyAggregationParameters : global::ProtoBuf.IExtensible
  {
    public StrategyAggregationParameters() {}
    
    private uint _node_index;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"node_index", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint node_index
    {
      get { return _node_index; }
      set { _node_index = value; }
    }
    private uint _overfill_mode;
    /// <summary>
    /// Raw uint for AggrOverfillMode values 1 to 3. Because it is required, the default 0 is
    /// written too, and 0 matches no member.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"overfill_mode", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint overfill_mode
    {
      get { return _overfill_mode; }
      set { _overfill_mode = value; }
    }
    private WebAPI_1.PriceShifting _price_shifting = null;
    /// <summary>
    /// Optional PriceShifting message; null leaves field 3 out of the output.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"price_shifting", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.PriceShifting price_shifting
    {
      get { return _price_shifting; }
      set { _price_shifting = value; }
    }
    /// <summary>
    /// Readonly with no setter, so an instance's legs can only be changed by editing this list in
    /// place.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.AggregationLegDescription> _pattern_legs = new global::System.Collections.Generic.List<WebAPI_1.AggregationLegDescription>();
    [global::ProtoBuf.ProtoMember(4, Name=@"pattern_legs", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.AggregationLegDescription> pattern_legs
    {
      get { return _pattern_legs; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Holds unrecognized fields from the wire for round-tripping; protobuf-net creates it through
    /// the method below only when asked.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    
    /// <summary>
    /// These numbers differ from the OverfillMode enum of the limit-order parameters.
    /// AVOID_OVERFILLS is 1 here and 3 there, so values cannot be copied between the two fields
    /// without mapping.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AggrOverfillMode")]
    public enum AggrOverfillMode
    {
      
            [global::ProtoBuf.ProtoEnum(Name=@"AVOID_OVERFILLS", Value=1)]
      AVOID_OVERFILLS = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"ACCEPT_OVERFILL", Value=2)]
      ACCEPT_OVERFILL = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"PRESERVE_QUEUE_POSITION", Value=3)]
      PRESERVE_QUEUE_POSITION = 3
    }
  
  }
  
}
