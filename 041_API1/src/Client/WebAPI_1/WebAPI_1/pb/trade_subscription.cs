/*
 * Messages for subscribing to trade data and for replies. TradeSubscription describes the request.
 * TradeSubscriptionStatus returns a numeric status for an id. TradeSnapshotCompletion names a
 * subscription id and a list of scope numbers. Enum-like fields such as scope, publication type
 * and matching algorithm travel as raw uints. Nested enums list the numbers in use, but the field
 * types do not restrict values to them. protobuf-net serializes by the attributes, and each class
 * keeps unknown fields in its own extension object.
 */
namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TradeSubscription")]
  public class TradeSubscription : global::ProtoBuf.IExtensible
  {
    private uint _id;
    /// <summary>
    /// Required and written as a plain varint, so 1 takes one byte and 300 takes two.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint id
    {
      get { return _id; }
      set { _id = value; }
    }
    private readonly global::System.Collections.Generic.List<uint> _subscription_scope = new global::System.Collections.Generic.List<uint>();
    /// <summary>
    /// A repeated uint with no packing option, so each entry is written with its own tag. The list
    /// accepts any uint, while the nested SubscriptionScope enum lists 1 to 3. The property is
    /// getter-only, so callers add to the list rather than assign a new one.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, Name=@"subscription_scope", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<uint> subscription_scope
    {
      get { return _subscription_scope; }
    }

    private uint _publication_type;
    /// <summary>
    /// Stored as a uint. The nested PublicationType enum lists 1 to 4. The initial value and
    /// DefaultValue are both 0, so an unset value is not written, and 0 matches none of the enum's
    /// members.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"publication_type", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint publication_type
    {
      get { return _publication_type; }
      set { _publication_type = value; }
    }
    private uint _account_id;
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"account_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint account_id
    {
      get { return _account_id; }
      set { _account_id = value; }
    }
    private string _sales_series_number = "";
    /// <summary>
    /// Starts as the empty string that matches DefaultValue, so it is written only once it is set
    /// to non-empty text.
    /// </summary>
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"sales_series_number", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string sales_series_number
    {
      get { return _sales_series_number; }
      set { _sales_series_number = value; }
    }
    private uint _brokerage_id;
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"brokerage_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint brokerage_id
    {
      get { return _brokerage_id; }
      set { _brokerage_id = value; }
    }
    private bool _subscribe;
    /// <summary>
    /// Required, so both true and false are always written. The optional flags in this class omit
    /// false.
    /// </summary>
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"subscribe", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public bool subscribe
    {
      get { return _subscribe; }
      set { _subscribe = value; }
    }
    private long _last_order_update_utc_time;
    /// <summary>
    /// Marked Obsolete, so the compiler warns at each use. It is still serialized at tag 8 whenever
    /// it is non-zero.
    /// </summary>
    [global::System.Obsolete]
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"last_order_update_utc_time", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long last_order_update_utc_time
    {
      get { return _last_order_update_utc_time; }
      set { _last_order_update_utc_time = value; }
    }
    private global::google.protobuf.Timestamp _last_order_update_utc_timestamp;
    /// <summary>
    /// Declared between tags 8 and 9 but numbered 14, so protobuf-net writes it after every other
    /// member. While it is null, nothing is written.
    /// </summary>
    [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name=@"last_order_update_utc_timestamp", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public global::google.protobuf.Timestamp last_order_update_utc_timestamp
    {
      get { return _last_order_update_utc_timestamp; }
      set { _last_order_update_utc_timestamp = value; }
    }
    private bool _skip_orders_snapshot;
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"skip_orders_snapshot", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool skip_orders_snapshot
    {
      get { return _skip_orders_snapshot; }
      set { _skip_orders_snapshot = value; }
    }
    private bool _confirmed_positions_only;
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"confirmed_positions_only", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool confirmed_positions_only
    {
      get { return _confirmed_positions_only; }
      set { _confirmed_positions_only = value; }
    }
    private uint _matching_algorithm;
    /// <summary>
    /// The nested MatchingAlgorithm enum lists 1 to 3, but the field accepts any uint. 0 is the
    /// default and is not written. historical_matching_algorithm at tag 13 follows the same
    /// pattern.
    /// </summary>
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"matching_algorithm", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint matching_algorithm
    {
      get { return _matching_algorithm; }
      set { _matching_algorithm = value; }
    }
    private bool _match_intraday_first;
    [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name=@"match_intraday_first", DataFormat = global::ProtoBuf.DataFormat.Default, Options = global::ProtoBuf.MemberSerializationOptions.Required), global::System.ComponentModel.DefaultValue(default(bool))]
    public bool match_intraday_first
    {
      get { return _match_intraday_first; }
      set { _match_intraday_first = value; }
    }
    private uint _historical_matching_algorithm;
    [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name=@"historical_matching_algorithm", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(uint))]
    public uint historical_matching_algorithm
    {
      get { return _historical_matching_algorithm; }
      set { _historical_matching_algorithm = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    /// <summary>
    /// ProtoEnum pins each name to its wire number. Renaming a member leaves the encoding
    /// unchanged, but changing a Value changes what goes on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"SubscriptionScope")]
    public enum SubscriptionScope
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"ORDERS", Value=1)]
      ORDERS = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"POSITIONS", Value=2)]
      POSITIONS = 2,
      
      [global::ProtoBuf.ProtoEnum(Name=@"COLLATERAL", Value=3)]
      COLLATERAL = 3
    }
  
    [global::ProtoBuf.ProtoContract(Name=@"PublicationType")]
    public enum PublicationType
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"ACCOUNT", Value=1)]
      ACCOUNT = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"SALES_SERIES", Value=2)]
      SALES_SERIES = 2,
      
      [global::ProtoBuf.ProtoEnum(Name=@"BROKERAGE", Value=3)]
      BROKERAGE = 3,
      
      [global::ProtoBuf.ProtoEnum(Name=@"ALL_AUTHORIZED", Value=4)]
      ALL_AUTHORIZED = 4
    }
  
    [global::ProtoBuf.ProtoContract(Name=@"MatchingAlgorithm")]
    public enum MatchingAlgorithm
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"FIFO", Value=1)]
      FIFO = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"HBHS", Value=2)]
      HBHS = 2,
      
      [global::ProtoBuf.ProtoEnum(Name=@"LIFO", Value=3)]
      LIFO = 3
    }
  
  }

  /// <summary>
  /// A reply carrying a required id and status_code. status_code is a uint, so it must be compared
  /// with StatusCode values by casting: (uint)TradeSubscriptionStatus.StatusCode.FAILURE gives 101.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TradeSubscriptionStatus")]
  public class TradeSubscriptionStatus : global::ProtoBuf.IExtensible
  {
    private uint _id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint id
    {
      get { return _id; }
      set { _id = value; }
    }
    private uint _status_code;
    /// <summary>
    /// Required, so SUCCESS, which is 0, is still written. The enum default-skipping of the
    /// optional fields does not apply here.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"status_code", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint status_code
    {
      get { return _status_code; }
      set { _status_code = value; }
    }
    private string _text_message = "";
    /// <summary>
    /// Starts empty, matching DefaultValue, and is left out while it stays empty.
    /// </summary>
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"text_message", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string text_message
    {
      get { return _text_message; }
      set { _text_message = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    /// <summary>
    /// The values jump from 1 to 101. A range test such as status_code &gt;= 101 catches FAILURE,
    /// REQUEST_LIMIT_VIOLATION and INVALID_PUBLICATION_ID, but not DISCONNECTED.
    /// </summary>
    [global::ProtoBuf.ProtoContract(Name=@"StatusCode")]
    public enum StatusCode
    {
      
      [global::ProtoBuf.ProtoEnum(Name=@"SUCCESS", Value=0)]
      SUCCESS = 0,
      
      [global::ProtoBuf.ProtoEnum(Name=@"DISCONNECTED", Value=1)]
      DISCONNECTED = 1,
      
      [global::ProtoBuf.ProtoEnum(Name=@"FAILURE", Value=101)]
      FAILURE = 101,
      
      [global::ProtoBuf.ProtoEnum(Name=@"REQUEST_LIMIT_VIOLATION", Value=102)]
      REQUEST_LIMIT_VIOLATION = 102,
      
      [global::ProtoBuf.ProtoEnum(Name=@"INVALID_PUBLICATION_ID", Value=103)]
      INVALID_PUBLICATION_ID = 103
    }
  
  }

  /// <summary>
  /// Carries a required subscription_id plus a repeated uint scope list, encoded the same way as
  /// TradeSubscription.subscription_scope.
  /// </summary>
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TradeSnapshotCompletion")]
  public class TradeSnapshotCompletion : global::ProtoBuf.IExtensible
  {
    private uint _subscription_id;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"subscription_id", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public uint subscription_id
    {
      get { return _subscription_id; }
      set { _subscription_id = value; }
    }
    /// <summary>
    /// Getter-only and readonly, so decoded scope numbers are appended to the existing list.
    /// Reusing an instance accumulates entries.
    /// </summary>
    private readonly global::System.Collections.Generic.List<uint> _subscription_scope = new global::System.Collections.Generic.List<uint>();
    [global::ProtoBuf.ProtoMember(2, Name=@"subscription_scope", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public global::System.Collections.Generic.List<uint> subscription_scope
    {
      get { return _subscription_scope; }
    }

    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}
