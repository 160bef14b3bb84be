/*
 * Carries two required values, a signed price step and an unsigned filled-quantity delta, as a
 * protobuf-net message used by both the aggregation and the limit-order strategy parameters.
 */
using global::System;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PriceShifting")]
  public partial class PriceShifting : global::ProtoBuf.IExtensible
  {
    public PriceShifting() {}
    
    private int _price_step;
    /// <summary>
    /// Signed int with plain TwosComplement encoding, so a negative step is sign-extended and takes
    /// ten bytes on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"price_step", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public int price_step
    {
      get { return _price_step; }
      set { _price_step = value; }
    }
    private uint _filled_qty_delta;
    /// <summary>
    /// Unsigned and required, so it is written even when 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"filled_qty_delta", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint filled_qty_delta
    {
      get { return _filled_qty_delta; }
      set { _filled_qty_delta = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
