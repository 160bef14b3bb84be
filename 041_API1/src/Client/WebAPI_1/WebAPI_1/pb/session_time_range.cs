/*
 * Message contracts for a request that carries a session info id, an optional time window and a
 * count, and for a report that returns a list of SessionTimeRange entries plus a truncated flag.
 * protobuf-net reads the attributes to serialize each member by its tag number. Each class keeps
 * no logic of its own. Each class holds fields it does not declare in its own extension object, so
 * those fields survive a read and write round trip.
 */
namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionTimeRangeRequest")]
  public class SessionTimeRangeRequest : global::ProtoBuf.IExtensible
  {
    private int _session_info_id;
    /// <summary>
    /// Required, so it is written even when it is 0. ZigZag keeps small negative numbers short on
    /// the wire: 0 becomes 0, -1 becomes 1 and 1 becomes 2, so an id of -1 takes one byte instead
    /// of ten.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"session_info_id", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public int session_info_id
    {
      get { return _session_info_id; }
      set { _session_info_id = value; }
    }
    private long _from_utc_time;
    /// <summary>
    /// Optional with a DefaultValue of 0, so protobuf-net leaves it out when it is 0. A receiver
    /// therefore cannot tell an explicit 0 from a bound that was never set. to_utc_time below
    /// behaves the same way.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"from_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long from_utc_time
    {
      get { return _from_utc_time; }
      set { _from_utc_time = value; }
    }
    private long _to_utc_time;
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"to_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long to_utc_time
    {
      get { return _to_utc_time; }
      set { _to_utc_time = value; }
    }
    private uint _count;
    /// <summary>
    /// Written as a plain varint, so 300 takes two bytes. Like the time bounds, it is left out when
    /// it is 0.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint count
    {
      get { return _count; }
      set { _count = value; }
    }
    /// <summary>
    /// Created lazily by Extensible.GetExtensionObject, and only when createIfMissing is true. It
    /// keeps unknown fields so they are written back out when the message is serialized again.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionTimeRangeReport")]
  public class SessionTimeRangeReport : global::ProtoBuf.IExtensible
  {
    /// <summary>
    /// Readonly and getter-only, so protobuf-net appends decoded entries to this existing list.
    /// Deserializing into a reused instance adds to the entries already there instead of replacing
    /// them.
    /// </summary>
    private readonly global::System.Collections.Generic.List<SessionTimeRange> _session_time_ranges = new global::System.Collections.Generic.List<SessionTimeRange>();
    [global::ProtoBuf.ProtoMember(1, Name=@"session_time_ranges", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<SessionTimeRange> session_time_ranges
    {
      get { return _session_time_ranges; }
    }

    private bool _truncated;
    /// <summary>
    /// false is both the initial value and the DefaultValue, so false is never written. A missing
    /// field and an explicit false decode the same way.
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

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"SessionTimeRange")]
  public class SessionTimeRange : global::ProtoBuf.IExtensible
  {
    private long _pre_open_utc_time;
    /// <summary>
    /// All six members of SessionTimeRange are required, so each is written even when it is 0 or
    /// empty. The five long members use ZigZag, like the request's time bounds.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"pre_open_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long pre_open_utc_time
    {
      get { return _pre_open_utc_time; }
      set { _pre_open_utc_time = value; }
    }
    private long _open_utc_time;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"open_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long open_utc_time
    {
      get { return _open_utc_time; }
      set { _open_utc_time = value; }
    }
    private long _close_utc_time;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"close_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long close_utc_time
    {
      get { return _close_utc_time; }
      set { _close_utc_time = value; }
    }
    private long _post_close_utc_time;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"post_close_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long post_close_utc_time
    {
      get { return _post_close_utc_time; }
      set { _post_close_utc_time = value; }
    }
    private long _trade_date;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"trade_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    public long trade_date
    {
      get { return _trade_date; }
      set { _trade_date = value; }
    }
    private string _session_name;
    /// <summary>
    /// A required string with no initializer, so it starts as null on a new instance.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"session_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string session_name
    {
      get { return _session_name; }
      set { _session_name = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}
