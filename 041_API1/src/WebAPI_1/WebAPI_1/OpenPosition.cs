/*
 * Describes one open position as a protobuf-net message: an id, quantity, price, trade and
 * statement dates, several flags and a speculation type. Field numbers are not in declaration
 * order. trade_utc_timestamp uses 8 and is declared before is_aggregated at 7; only the numbers
 * decide what each field means on the wire. The trade time exists twice: as an obsolete long at
 * field 6 and as a Timestamp message at field 8. PositionStatus carries a list of these.
 */
using global::System;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"OpenPosition")]
  public partial class OpenPosition : global::ProtoBuf.IExtensible
  {
    public OpenPosition() {}
    
    private int _id;
    /// <summary>
    /// ZigZag encoding keeps small negative ids short: -1 encodes as 1 and 1 as 2, each in a single
    /// byte.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat=global::ProtoBuf.DataFormat.ZigZag)]
    public int id
    {
      get { return _id; }
      set { _id = value; }
    }
    private uint _qty;
    /// <summary>
    /// Unsigned and required, so it is written even when 0 and can never be negative.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"qty", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint qty
    {
      get { return _qty; }
      set { _qty = value; }
    }
    private double _price_correct;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"price_correct", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public double price_correct
    {
      get { return _price_correct; }
      set { _price_correct = value; }
    }
    private long _trade_date;
    /// <summary>
    /// Both date fields are required ZigZag longs, written even when 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"trade_date", DataFormat=global::ProtoBuf.DataFormat.ZigZag)]
    public long trade_date
    {
      get { return _trade_date; }
      set { _trade_date = value; }
    }
    private long _statement_date;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"statement_date", DataFormat=global::ProtoBuf.DataFormat.ZigZag)]
    public long statement_date
    {
      get { return _statement_date; }
      set { _statement_date = value; }
    }
    private long _trade_utc_time = default(long);
    /// <summary>
    /// Marked Obsolete, so any code that reads or writes it gets a compiler warning; it stays at
    /// field 6 and is omitted when 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"trade_utc_time", DataFormat=global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValueAttribute(default(long))]
    [global::System.Obsolete]
    public long trade_utc_time
    {
      get { return _trade_utc_time; }
      set { _trade_utc_time = value; }
    }
    private google.protobuf.Timestamp _trade_utc_timestamp = null;
    /// <summary>
    /// Optional Timestamp message at field 8; it starts null and is written only once assigned.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"trade_utc_timestamp", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(null)]
    public google.protobuf.Timestamp trade_utc_timestamp
    {
      get { return _trade_utc_timestamp; }
      set { _trade_utc_timestamp = value; }
    }
    private bool _is_aggregated;
    /// <summary>
    /// Required flag, written even when false.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"is_aggregated", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public bool is_aggregated
    {
      get { return _is_aggregated; }
      set { _is_aggregated = value; }
    }
    private bool _is_short;
    /// <summary>
    /// Required like is_aggregated, although its field number, 9, comes after the optional
    /// timestamp at 8.
    /// </summary>
    [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name=@"is_short", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public bool is_short
    {
      get { return _is_short; }
      set { _is_short = value; }
    }
    private bool _is_yesterday = default(bool);
    /// <summary>
    /// Optional, unlike the two flags above; false is the default and is not written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"is_yesterday", DataFormat=global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValueAttribute(default(bool))]
    public bool is_yesterday
    {
      get { return _is_yesterday; }
      set { _is_yesterday = value; }
    }
    private uint _speculation_type = default(uint);
    /// <summary>
    /// Optional uint with default 0, which is left off the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"speculation_type", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint speculation_type
    {
      get { return _speculation_type; }
      set { _speculation_type = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
