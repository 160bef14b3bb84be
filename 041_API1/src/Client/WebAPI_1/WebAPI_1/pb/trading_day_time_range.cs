/*
 * Message contracts for a trading-day query. TradingDayTimeRangeRequest sends a session info id
 * with an optional holiday flag, time bounds and count. TradingDayTimeRangeReport returns a list
 * of TradingDayTimeRange entries plus a truncated flag. The request has the same shape as
 * SessionTimeRangeRequest, except that include_holidays sits at tag 2, which moves the bounds and
 * count to tags 3 to 5. Each class keeps undeclared fields in its extension object so they survive
 * re-serialization.
 */
namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TradingDayTimeRangeRequest")]
  public class TradingDayTimeRangeRequest : global::ProtoBuf.IExtensible
  {
    private int _session_info_id;
    /// <summary>
    /// Required and ZigZag-encoded, so -5 goes out as 9 and 5 goes out as 10.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"session_info_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int session_info_id
    {
      get { return _session_info_id; }
      set { _session_info_id = value; }
    }
    private bool _include_holidays;
    /// <summary>
    /// false is the default and is not written, so an absent flag reads back as false.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"include_holidays", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool include_holidays
    {
      get { return _include_holidays; }
      set { _include_holidays = value; }
    }
    private long _from_utc_time;
    /// <summary>
    /// Left out when 0, like to_utc_time. An explicit 0 bound and an unset bound look identical on
    /// the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"from_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long from_utc_time
    {
      get { return _from_utc_time; }
      set { _from_utc_time = value; }
    }
    private long _to_utc_time;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"to_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long to_utc_time
    {
      get { return _to_utc_time; }
      set { _to_utc_time = value; }
    }
    private uint _count;
    /// <summary>
    /// A plain varint, written only when non-zero.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint count
    {
      get { return _count; }
      set { _count = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TradingDayTimeRangeReport")]
  public class TradingDayTimeRangeReport : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Getter-only, so protobuf-net appends the decoded entries to this list instead of replacing
    /// it.
    /// </summary>
    private readonly global::System.Collections.Generic.List<TradingDayTimeRange> _trading_day_time_ranges = new global::System.Collections.Generic.List<TradingDayTimeRange>();
    [global::ProtoBuf.ProtoMember(1, Name=@"trading_day_time_ranges", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TradingDayTimeRange> trading_day_time_ranges
    {
      get { return _trading_day_time_ranges; }
    }

    private bool _truncated;
    /// <summary>
    /// Written only when true. A missing field decodes as false.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"truncated", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool truncated
    {
      get { return _truncated; }
      set { _truncated = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TradingDayTimeRange")]
  public class TradingDayTimeRange : global::ProtoBuf.IExtensible
  {
    private long _trade_date;
    /// <summary>
    /// Only trade_date is required. start_utc_time and end_utc_time are optional with default 0, so
    /// an entry whose times are 0 carries just its trade date on the wire and reads back with both
    /// times at 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"trade_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long trade_date
    {
      get { return _trade_date; }
      set { _trade_date = value; }
    }
    private long _start_utc_time;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"start_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long start_utc_time
    {
      get { return _start_utc_time; }
      set { _start_utc_time = value; }
    }
    private long _end_utc_time;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"end_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long end_utc_time
    {
      get { return _end_utc_time; }
      set { _end_utc_time = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Holds unknown fields, created only when createIfMissing is true, so they are written back
    /// out on the next serialization.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}
