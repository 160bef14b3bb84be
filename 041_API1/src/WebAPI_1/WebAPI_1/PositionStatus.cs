/*
 * Reports positions for one account and contract as a protobuf-net message. It carries a list of
 * subscription ids, a snapshot flag, the account and contract ids, repeated open positions and
 * purchase-and-sales groups, and optional contract metadata. The three lists are readonly and
 * created with the object, so they are never null. Deserialization and callers add items to them
 * rather than replacing them.
 */
using global::System;
using System.Collections.Generic;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"PositionStatus")]
  public partial class PositionStatus : global::ProtoBuf.IExtensible
  {
    public PositionStatus() {}
    
    /// <summary>
    /// Repeated field 1 with no setter. An empty list writes nothing. Otherwise, each element is
    /// written as its own varint entry under field 1, since the field is not packed.
    /// </summary>
    private readonly global::System.Collections.Generic.List<uint> _subscription_id = new global::System.Collections.Generic.List<uint>();
    [global::ProtoBuf.ProtoMember(1, Name=@"subscription_id", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<uint> subscription_id
    {
      get { return _subscription_id; }
    }
  
    private bool _is_snapshot = default(bool);
    /// <summary>
    /// Optional, false by default and then left off the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"is_snapshot", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
    public bool is_snapshot
    {
      get { return _is_snapshot; }
      set { _is_snapshot = value; }
    }
    private int _account_id;
    /// <summary>
    /// ZigZag-encoded signed id, required and so written even when 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"account_id", DataFormat=global::ProtoBuf.DataFormat.ZigZag)]
    public int account_id
    {
      get { return _account_id; }
      set { _account_id = value; }
    }
    private uint _contract_id;
    /// <summary>
    /// Required unsigned id, written as a plain varint even when 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"contract_id", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint contract_id
    {
      get { return _contract_id; }
      set { _contract_id = value; }
    }
    private bool _is_short_open_position;
    /// <summary>
    /// Obsolete yet required: it is still written on every serialization, while code that touches
    /// it gets a compiler warning.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"is_short_open_position", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.Obsolete]
    public bool is_short_open_position
    {
      get { return _is_short_open_position; }
      set { _is_short_open_position = value; }
    }
    /// <summary>
    /// Each OpenPosition is written as its own embedded message under field 6, in list order.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.OpenPosition> _open_position = new global::System.Collections.Generic.List<WebAPI_1.OpenPosition>();
    [global::ProtoBuf.ProtoMember(6, Name=@"open_position", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.OpenPosition> open_position
    {
      get { return _open_position; }
    }
  
    /// <summary>
    /// Field 7 follows the same readonly-list rules as the open positions above.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.PurchaseAndSalesGroup> _purchase_and_sales_group = new global::System.Collections.Generic.List<WebAPI_1.PurchaseAndSalesGroup>();
    [global::ProtoBuf.ProtoMember(7, Name=@"purchase_and_sales_group", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.PurchaseAndSalesGroup> purchase_and_sales_group
    {
      get { return _purchase_and_sales_group; }
    }
  
    private WebAPI_1.ContractMetadata _contract_metadata = null;
    /// <summary>
    /// Optional; starts null and is written only when assigned.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"contract_metadata", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public WebAPI_1.ContractMetadata contract_metadata
    {
      get { return _contract_metadata; }
      set { _contract_metadata = value; }
    }
    /// <summary>
    /// Keeps wire fields this class does not declare, so a received status can be written out again
    /// without losing them.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
