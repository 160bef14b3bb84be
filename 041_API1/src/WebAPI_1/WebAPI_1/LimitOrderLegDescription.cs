/*
 * Carries the settings for one leg of a limit-order strategy as a protobuf-net message, keyed by a
 * required node index. It has six optional nested messages for primary and secondary order
 * handling. Each starts null and is written only when non-null. Nothing in the class stops more
 * than one of them from being set at once. Two double fields and a uint threshold follow, all
 * optional with zero defaults. StrategyLimitOrderParameters keeps a list of these in its
 * leg_description field.
 */
using global::System;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"LimitOrderLegDescription")]
  public partial class LimitOrderLegDescription : global::ProtoBuf.IExtensible
  {
    public LimitOrderLegDescription() {}
    
    private uint _node_index;
    /// <summary>
    /// Required, so it is written even when 0 and a reader always sees which node the leg belongs
    /// to.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"node_index", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint node_index
    {
      get { return _node_index; }
      set { _node_index = value; }
    }
    private WebAPI_1.PrimaryOrdersLimit _primary_order_limit = null;
    /// <summary>
    /// Fields 2 and 3 hold the two primary order variants; a null value is left out of the output
    /// entirely.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"primary_order_limit", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.PrimaryOrdersLimit primary_order_limit
    {
      get { return _primary_order_limit; }
      set { _primary_order_limit = value; }
    }
    private WebAPI_1.PrimaryOrdersSniper _primary_order_sniper = null;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"primary_order_sniper", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.PrimaryOrdersSniper primary_order_sniper
    {
      get { return _primary_order_sniper; }
      set { _primary_order_sniper = value; }
    }
    private WebAPI_1.SecondaryOrdersLimit _secondary_orders_limit = null;
    /// <summary>
    /// Fields 4 to 7 hold the secondary order variants, each a separate optional message with the
    /// same rule that null means absent.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"secondary_orders_limit", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.SecondaryOrdersLimit secondary_orders_limit
    {
      get { return _secondary_orders_limit; }
      set { _secondary_orders_limit = value; }
    }
    private WebAPI_1.SecondaryOrdersMarket _secondary_orders_market = null;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"secondary_orders_market", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.SecondaryOrdersMarket secondary_orders_market
    {
      get { return _secondary_orders_market; }
      set { _secondary_orders_market = value; }
    }
    private WebAPI_1.SecondaryOrdersPayUp _secondary_orders_payup = null;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"secondary_orders_payup", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.SecondaryOrdersPayUp secondary_orders_payup
    {
      get { return _secondary_orders_payup; }
      set { _secondary_orders_payup = value; }
    }
    private WebAPI_1.SecondaryOrdersTrailing _secondary_orders_trailing = null;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"secondary_orders_trailing", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.SecondaryOrdersTrailing secondary_orders_trailing
    {
      get { return _secondary_orders_trailing; }
      set { _secondary_orders_trailing = value; }
    }
    private double _proportional_execution_ratio;
    /// <summary>
    /// Optional double whose declared default is 0.0. At that value it is not written, so a reader
    /// cannot tell an explicit 0.0 from an unset field.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"proportional_execution_ratio", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(double))]
    public double proportional_execution_ratio
    {
      get { return _proportional_execution_ratio; }
      set { _proportional_execution_ratio = value; }
    }
    private double _volume_multiplier;
    /// <summary>
    /// Follows the same omission rule as the ratio above: leaving it at 0.0 keeps it off the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"volume_multiplier", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(double))]
    public double volume_multiplier
    {
      get { return _volume_multiplier; }
      set { _volume_multiplier = value; }
    }
    private uint _work_threshold;
    /// <summary>
    /// Optional threshold; 0 is the default and is not written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"work_threshold", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint work_threshold
    {
      get { return _work_threshold; }
      set { _work_threshold = value; }
    }
    /// <summary>
    /// Keeps wire fields that match none of the members above, so re-serializing a received message
    /// does not drop them; created on demand by the method below.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
