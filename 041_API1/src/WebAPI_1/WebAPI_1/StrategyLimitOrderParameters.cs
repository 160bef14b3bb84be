/*
 * Holds the limit-order settings for one strategy node as a protobuf-net message. Apart from the
 * required node index, every scalar is optional with a zero or false default and is left off the
 * wire at that value. Three settings are stored as raw uints whose meanings come from the nested
 * enums PricingMethod, AlignToStrategyLots and OverfillMode. Each enum is numbered from 1, so the
 * default 0 stands for none of their members. Legs are added to a readonly list that starts empty.
 */
using global::System;
using System.Collections.Generic;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"StrategyLimitOrderParameters")]
  public partial class StrategyLimitOrderParameters : global::ProtoBuf.IExtensible
  {
    public StrategyLimitOrderParameters() {}
    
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
    private bool _replenish_on_primary_fill;
    /// <summary>
    /// Optional flag; false is the default and is not written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"replenish_on_primary_fill", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(false)]
    public bool replenish_on_primary_fill
    {
      get { return _replenish_on_primary_fill; }
      set { _replenish_on_primary_fill = value; }
    }
    private uint _overfill_mode;
    /// <summary>
    /// Values come from OverfillMode: 1 is MANUAL, 2 AUTOMATIC_HEDGING and 3 AVOID_OVERFILLS. An
    /// unset 0 is not written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"overfill_mode", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint overfill_mode
    {
      get { return _overfill_mode; }
      set { _overfill_mode = value; }
    }
    private uint _align_to_strategy_lots;
    /// <summary>
    /// Values come from AlignToStrategyLots. NONE is 1, not 0, so an unset field and NONE are
    /// different numbers.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"align_to_strategy_lots", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint align_to_strategy_lots
    {
      get { return _align_to_strategy_lots; }
      set { _align_to_strategy_lots = value; }
    }
    private uint _pricing_method;
    /// <summary>
    /// Values come from PricingMethod, 1 or 2; the uint accepts any other number without a check.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"pricing_method", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint pricing_method
    {
      get { return _pricing_method; }
      set { _pricing_method = value; }
    }
    private WebAPI_1.PriceShifting _price_shifting = null;
    /// <summary>
    /// The same PriceShifting message the aggregation parameters use; null is left out.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"price_shifting", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.PriceShifting price_shifting
    {
      get { return _price_shifting; }
      set { _price_shifting = value; }
    }
    /// <summary>
    /// Repeated field 7. Each LimitOrderLegDescription is written as an embedded message, in list
    /// order, and an empty list writes nothing.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.LimitOrderLegDescription> _leg_description = new global::System.Collections.Generic.List<WebAPI_1.LimitOrderLegDescription>();
    [global::ProtoBuf.ProtoMember(7, Name=@"leg_description", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.LimitOrderLegDescription> leg_description
    {
      get { return _leg_description; }
    }
  
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Keeps fields this class does not declare so they survive re-serialization; allocated on
    /// demand by the method below.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    
    /// <summary>
    /// Its values are stored in pricing_method as a uint rather than as this enum type.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PricingMethod")]
    public enum PricingMethod
    {
      
            [global::ProtoBuf.ProtoEnum(Name=@"INDEPENDENT_LOT_PRICE", Value=1)]
      INDEPENDENT_LOT_PRICE = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"AVERAGE_ORDER_PRICE", Value=2)]
      AVERAGE_ORDER_PRICE = 2
    }
      
    /// <summary>
    /// Its values are stored in align_to_strategy_lots as a uint; NONE is 1, so it is not the zero
    /// default.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AlignToStrategyLots")]
    public enum AlignToStrategyLots
    {
      
            [global::ProtoBuf.ProtoEnum(Name=@"NONE", Value=1)]
      NONE = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"SECONDARY_ONLY", Value=2)]
      SECONDARY_ONLY = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"ALL", Value=3)]
      ALL = 3
    }
      
    /// <summary>
    /// Here AVOID_OVERFILLS is 3, while AggrOverfillMode uses 1 for the same name.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"OverfillMode")]
    public enum OverfillMode
    {
      
            [global::ProtoBuf.ProtoEnum(Name=@"MANUAL", Value=1)]
      MANUAL = 1,
            [global::ProtoBuf.ProtoEnum(Name=@"AUTOMATIC_HEDGING", Value=2)]
      AUTOMATIC_HEDGING = 2,
            [global::ProtoBuf.ProtoEnum(Name=@"AVOID_OVERFILLS", Value=3)]
      AVOID_OVERFILLS = 3
    }
  
  }
  
}
