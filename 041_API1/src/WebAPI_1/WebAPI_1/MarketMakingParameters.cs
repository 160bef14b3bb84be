/*
 * Holds the market-making settings of an aggregation leg as a protobuf-net message: an allocation
 * percentage and three visible-quantity values. Every field is optional with a zero default. A
 * freshly constructed instance therefore serializes to an empty message and decodes back to all
 * zeros.
 */
using global::System;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"MarketMakingParameters")]
  public partial class MarketMakingParameters : global::ProtoBuf.IExtensible
  {
    public MarketMakingParameters() {}
    
    private double _allocation_percent;
    /// <summary>
    /// Stored as a double with no range check here, so any bounds on the percentage are left to the
    /// code that reads it.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"allocation_percent", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(double))]
    public double allocation_percent
    {
      get { return _allocation_percent; }
      set { _allocation_percent = value; }
    }
    private uint _visible_qty;
    /// <summary>
    /// Unsigned, so a negative quantity cannot be represented; 0 is the default and is omitted on
    /// write.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"visible_qty", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint visible_qty
    {
      get { return _visible_qty; }
      set { _visible_qty = value; }
    }
    private uint _min_visible_qty;
    /// <summary>
    /// Nothing here ties this value to visible_qty; both are set and written independently.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"min_visible_qty", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint min_visible_qty
    {
      get { return _min_visible_qty; }
      set { _min_visible_qty = value; }
    }
    private uint _native_visible_qty;
    /// <summary>
    /// Optional like the others; a value of 0 leaves this field out of the message.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"native_visible_qty", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint native_visible_qty
    {
      get { return _native_visible_qty; }
      set { _native_visible_qty = value; }
    }
    /// <summary>
    /// Stores unknown wire fields for round-tripping; the explicit interface method below hands it
    /// to protobuf-net, which allocates it only on request.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
