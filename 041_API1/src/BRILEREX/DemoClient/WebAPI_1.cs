/*
 * Defines protobuf-net message contracts for requesting and reporting time bars, volume profiles
 * and historical orders. Each class pairs public properties carrying ProtoMember tags with private
 * backing fields, and the serializer reads or writes them by tag number, not by property name.
 * Report classes nest their item types through repeated fields: a TimeBarReport carries TimeBar
 * entries and a VolumeProfileReport carries VolumeProfileItem entries. Status, result and
 * request-type properties are plain uint values, with nested enums listing the numbers each side
 * expects. Every class keeps an extension slot so that fields it does not recognise survive a read
 * followed by a write.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using ProtoBuf;


namespace WebAPI_1
{
  /// <summary>
  /// One bar of price and volume data. ZigZag encoding is used for the signed fields so that small
  /// negative values stay short on the wire: -1 encodes as 1 and 3 as 6, and each of these is a
  /// one-byte varint.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"TimeBar")]
  public class TimeBar : ProtoBuf.IExtensible
  {
    /// <summary>
    /// Required, so it is written even when zero. Tag numbers like this 1 are the field's identity
    /// on the wire, and renumbering one breaks reading data written with the old number.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name = @"bar_utc_time", DataFormat = DataFormat.ZigZag)]
    public long bar_utc_time
    {
      get { return _bar_utc_time;}
      set { _bar_utc_time = value; }
    }

    /// <summary>
    /// With IsRequired false, protobuf-net omits a value equal to its DefaultValue. An open price
    /// of 0 is therefore not sent, and it reads back as 0 from the backing field's initial value.
    /// </summary>
    [DefaultValue(default(int))]
    [ProtoMember(2, IsRequired = false, Name = @"open_price", DataFormat = DataFormat.ZigZag)]
    public int open_price
    {
      get { return _open_price;}
      set { _open_price = value; }
    }

    [DefaultValue(default(int))]
    [ProtoMember(3, IsRequired = false, Name = @"high_price", DataFormat = DataFormat.ZigZag)]
    public int high_price
    {
      get { return _high_price;}
      set { _high_price = value; }
    }

    [DefaultValue(default(int))]
    [ProtoMember(4, IsRequired = false, Name = @"low_price", DataFormat = DataFormat.ZigZag)]
    public int low_price
    {
      get { return _low_price;}
      set { _low_price = value; }
    }

    [DefaultValue(default(int))]
    [ProtoMember(5, IsRequired = false, Name = @"close_price", DataFormat = DataFormat.ZigZag)]
    public int close_price
    {
      get { return _close_price;}
      set { _close_price = value; }
    }

    /// <summary>
    /// Unsigned counts use plain varints, where any value up to 127 fits in one byte.
    /// </summary>
    [DefaultValue(default(ulong))]
    [ProtoMember(6, IsRequired = false, Name = @"volume", DataFormat = DataFormat.TwosComplement)]
    public ulong volume
    {
      get { return _volume;}
      set { _volume = value; }
    }

    /// <summary>
    /// Writer and reader must agree on ZigZag here, because the same number produces different
    /// bytes under TwosComplement.
    /// </summary>
    [DefaultValue(default(long))]
    [ProtoMember(7, IsRequired = false, Name = @"trade_date", DataFormat = DataFormat.ZigZag)]
    public long trade_date
    {
      get { return _trade_date;}
      set { _trade_date = value; }
    }

    [DefaultValue(default(ulong))]
    [ProtoMember(8, IsRequired = false, Name = @"commodity_volume", DataFormat = DataFormat.TwosComplement)]
    public ulong commodity_volume
    {
      get { return _commodity_volume;}
      set { _commodity_volume = value; }
    }

    [DefaultValue(default(uint))]
    [ProtoMember(9, IsRequired = false, Name = @"open_interest", DataFormat = DataFormat.TwosComplement)]
    public uint open_interest
    {
      get { return _open_interest;}
      set { _open_interest = value; }
    }

    [DefaultValue(default(uint))]
    [ProtoMember(10, IsRequired = false, Name = @"commodity_open_interest", DataFormat = DataFormat.TwosComplement)]
    public uint commodity_open_interest
    {
      get { return _commodity_open_interest;}
      set { _commodity_open_interest = value; }
    }

    [DefaultValue(default(int))]
    [ProtoMember(11, IsRequired = false, Name = @"settlement_price", DataFormat = DataFormat.ZigZag)]
    public int settlement_price
    {
      get { return _settlement_price;}
      set { _settlement_price = value; }
    }

    [DefaultValue(default(ulong))]
    [ProtoMember(12, IsRequired = false, Name = @"tick_volume", DataFormat = DataFormat.TwosComplement)]
    public ulong tick_volume
    {
      get { return _tick_volume;}
      set { _tick_volume = value; }
    }

    [DefaultValue(default(ulong))]
    [ProtoMember(13, IsRequired = false, Name = @"commodity_tick_volume", DataFormat = DataFormat.TwosComplement)]
    public ulong commodity_tick_volume
    {
      get { return _commodity_tick_volume;}
      set { _commodity_tick_volume = value; }
    }
    /// <summary>
    /// Holds data for tags this class does not declare. It is created lazily by the method below
    /// and written out again on reserialization, so unknown fields are not dropped.
    /// </summary>
    IExtension extensionObject;
    /// <summary>
    /// Explicit interface implementation, so it is reachable only through IExtensible. Passing true
    /// creates the extension store on first use.
    /// </summary>
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    /// <summary>
    /// Backing fields start at zero, which matches every DefaultValue above, so a property absent
    /// from the input reads back as its default.
    /// </summary>
    long _bar_utc_time;
    int _open_price;
    int _high_price;
    int _low_price;
    int _close_price;
    ulong _volume;
    long _trade_date;
    ulong _commodity_volume;
    uint _open_interest;
    uint _commodity_open_interest;
    int _settlement_price;
    ulong _tick_volume;
    ulong _commodity_tick_volume;
  }

  /// <summary>
  /// Response to a bar request. status_code carries a StatusCode number and time_bar carries the
  /// bars, while the remaining fields report completeness, truncation and an optional message.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"TimeBarReport")]
  public class TimeBarReport : ProtoBuf.IExtensible
  {
    /// <summary>
    /// Only the numbers travel on the wire, not the names. Compare status_code against casts such
    /// as (uint)StatusCode.FAILURE, which is 101.
    /// </summary>
    [ProtoContract(Name = @"StatusCode")]
    public enum StatusCode
    {
      [ProtoEnum(Name = @"SUCCESS", Value = 0)]
      SUCCESS = 0,
      [ProtoEnum(Name = @"SUBSCRIBED", Value = 1)]
      SUBSCRIBED = 1,
      [ProtoEnum(Name = @"DROPPED", Value = 2)]
      DROPPED = 2,
      [ProtoEnum(Name = @"UPDATE", Value = 3)]
      UPDATE = 3,
      [ProtoEnum(Name = @"DISCONNECTED", Value = 4)]
      DISCONNECTED = 4,
      [ProtoEnum(Name = @"FAILURE", Value = 101)]
      FAILURE = 101,
      [ProtoEnum(Name = @"ACCESS_DENIED", Value = 103)]
      ACCESS_DENIED = 103,
      [ProtoEnum(Name = @"NOT_FOUND", Value = 104)]
      NOT_FOUND = 104,
      [ProtoEnum(Name = @"OUTSIDE_ALLOWED_RANGE", Value = 105)]
      OUTSIDE_ALLOWED_RANGE = 105,
      [ProtoEnum(Name = @"INVALID_PARAMS", Value = 106)]
      INVALID_PARAMS = 106,
      [ProtoEnum(Name = @"REQUEST_LIMIT_VIOLATION", Value = 107)]
      REQUEST_LIMIT_VIOLATION = 107
    }

    /// <summary>
    /// Required, so it is written even when 0.
    /// </summary>
    [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
    public uint request_id
    {
      get { return _request_id;}
      set { _request_id = value; }
    }

    /// <summary>
    /// Stored as uint, so a number with no StatusCode member still reads without error; cast to the
    /// enum to compare.
    /// </summary>
    [ProtoMember(2, IsRequired = true, Name = @"status_code", DataFormat = DataFormat.TwosComplement)]
    public uint status_code
    {
      get { return _status_code;}
      set { _status_code = value; }
    }

    /// <summary>
    /// Getter-only list: the deserializer adds incoming bars to the existing instance, and callers
    /// fill it with Add because it cannot be assigned. An empty list writes nothing for tag 3.
    /// </summary>
    [ProtoMember(3, Name = @"time_bar", DataFormat = DataFormat.Default)]
    public List<TimeBar> time_bar
    {
      get { return _time_bar; }
    }

    /// <summary>
    /// Plain TwosComplement varint, unlike the ZigZag times in TimeBar, so a negative value here
    /// costs ten bytes.
    /// </summary>
    [DefaultValue(default(long))]
    [ProtoMember(4, IsRequired = false, Name = @"up_to_utc_time", DataFormat = DataFormat.TwosComplement)]
    public long up_to_utc_time
    {
      get { return _up_to_utc_time;}
      set { _up_to_utc_time = value; }
    }

    /// <summary>
    /// Defaults to true, and the backing field below is also initialised to true. Both must change
    /// together; otherwise an omitted field would read back as a value different from the one the
    /// writer skipped.
    /// </summary>
    [DefaultValue(true)]
    [ProtoMember(5, IsRequired = false, Name = @"is_report_complete", DataFormat = DataFormat.Default)]
    public bool is_report_complete
    {
      get { return _is_report_complete;}
      set { _is_report_complete = value; }
    }

    /// <summary>
    /// A message equal to the default is not written, and an absent one reads back as the
    /// initialised string rather than null.
    /// </summary>
    [DefaultValue("")]
    [ProtoMember(6, IsRequired = false, Name = @"text_message", DataFormat = DataFormat.Default)]
    public string text_message
    {
      get { return _text_message;}
      set { _text_message = value; }
    }

    [DefaultValue(default(bool))]
    [ProtoMember(7, IsRequired = false, Name = @"truncated", DataFormat = DataFormat.Default)]
    public bool truncated
    {
      get { return _truncated;}
      set { _truncated = value; }
    }
    IExtension extensionObject;
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    uint _request_id;
    uint _status_code;
    /// <summary>
    /// Readonly and created here, so time_bar never returns null and the deserializer always has a
    /// list to fill.
    /// </summary>
    readonly List<TimeBar> _time_bar = new List<TimeBar>();
    long _up_to_utc_time;
    /// <summary>
    /// Must stay equal to the DefaultValue(true) on is_report_complete.
    /// </summary>
    bool _is_report_complete = true;
    string _text_message = "";
    bool _truncated = default(bool);
  }

  /// <summary>
  /// Asks for a volume profile: request_type selects GET or DROP as a uint, and the parameters give
  /// the contract and time window.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"VolumeProfileRequest")]
  public class VolumeProfileRequest : ProtoBuf.IExtensible
  {
    [ProtoContract(Name = @"RequestType")]
    public enum RequestType
    {
      [ProtoEnum(Name = @"GET", Value = 1)]
      GET = 1,
      [ProtoEnum(Name = @"DROP", Value = 3)]
      DROP = 3
    }

    [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
    public uint request_id
    {
      get { return _request_id;}
      set { _request_id = value; }
    }

    /// <summary>
    /// Nested message. Null is the default and leaves tag 2 out, so a request without parameters
    /// sends only the id and the type.
    /// </summary>
    [DefaultValue(null)]
    [ProtoMember(2, IsRequired = false, Name = @"volume_profile_parameters", DataFormat = DataFormat.Default)]
    public VolumeProfileParameters volume_profile_parameters
    {
      get { return _volume_profile_parameters;}
      set { _volume_profile_parameters = value; }
    }

    /// <summary>
    /// Holds a RequestType number, 1 for GET or 3 for DROP. 0 is the default and is not written.
    /// </summary>
    [DefaultValue(default(uint))]
    [ProtoMember(3, IsRequired = false, Name = @"request_type", DataFormat = DataFormat.TwosComplement)]
    public uint request_type
    {
      get { return _request_type;}
      set { _request_type = value; }
    }
    IExtension extensionObject;
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    uint _request_id;
    VolumeProfileParameters _volume_profile_parameters;
    uint _request_type;
  }

  /// <summary>
  /// A required contract id plus start and end times.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"VolumeProfileParameters")]
  public class VolumeProfileParameters : ProtoBuf.IExtensible
  {
    [ProtoMember(1, IsRequired = true, Name = @"contract_id", DataFormat = DataFormat.TwosComplement)]
    public uint contract_id
    {
      get { return _contract_id;}
      set { _contract_id = value; }
    }

    /// <summary>
    /// ZigZag signed times. Both are 0 by default and are then left out of the message.
    /// </summary>
    [DefaultValue(default(long))]
    [ProtoMember(2, IsRequired = false, Name = @"start_utc_time", DataFormat = DataFormat.ZigZag)]
    public long start_utc_time
    {
      get { return _start_utc_time;}
      set { _start_utc_time = value; }
    }

    [DefaultValue(default(long))]
    [ProtoMember(3, IsRequired = false, Name = @"end_utc_time", DataFormat = DataFormat.ZigZag)]
    public long end_utc_time
    {
      get { return _end_utc_time;}
      set { _end_utc_time = value; }
    }
    IExtension extensionObject;
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    uint _contract_id;
    long _start_utc_time;
    long _end_utc_time;
  }

  /// <summary>
  /// Reply to VolumeProfileRequest, built like TimeBarReport but carrying result_code and
  /// price-volume items instead of bars, and with no completeness flag.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"VolumeProfileReport")]
  public class VolumeProfileReport : ProtoBuf.IExtensible
  {
    /// <summary>
    /// These codes differ from TimeBarReport.StatusCode: there is no SUBSCRIBED, UPDATE or
    /// INVALID_PARAMS, and REQUEST_LIMIT_VIOLATION is 106 here rather than 107, so the two enums
    /// must not be mixed.
    /// </summary>
    [ProtoContract(Name = @"ResultCode")]
    public enum ResultCode
    {
      [ProtoEnum(Name = @"SUCCESS", Value = 0)]
      SUCCESS = 0,
      [ProtoEnum(Name = @"DROPPED", Value = 2)]
      DROPPED = 2,
      [ProtoEnum(Name = @"DISCONNECTED", Value = 4)]
      DISCONNECTED = 4,
      [ProtoEnum(Name = @"FAILURE", Value = 101)]
      FAILURE = 101,
      [ProtoEnum(Name = @"ACCESS_DENIED", Value = 103)]
      ACCESS_DENIED = 103,
      [ProtoEnum(Name = @"NOT_FOUND", Value = 104)]
      NOT_FOUND = 104,
      [ProtoEnum(Name = @"OUTSIDE_ALLOWED_RANGE", Value = 105)]
      OUTSIDE_ALLOWED_RANGE = 105,
      [ProtoEnum(Name = @"REQUEST_LIMIT_VIOLATION", Value = 106)]
      REQUEST_LIMIT_VIOLATION = 106
    }

    [ProtoMember(1, IsRequired = true, Name = @"request_id", DataFormat = DataFormat.TwosComplement)]
    public uint request_id
    {
      get { return _request_id;}
      set { _request_id = value; }
    }

    /// <summary>
    /// Required uint; compare it against (uint)ResultCode values. SUCCESS is 0, and it is still
    /// written because the field is required.
    /// </summary>
    [ProtoMember(2, IsRequired = true, Name = @"result_code", DataFormat = DataFormat.TwosComplement)]
    public uint result_code
    {
      get { return _result_code;}
      set { _result_code = value; }
    }

    /// <summary>
    /// Filled in place by the deserializer through the getter, in the same way as time_bar.
    /// </summary>
    [ProtoMember(3, Name = @"volume_profile_items", DataFormat = DataFormat.Default)]
    public List<VolumeProfileItem> volume_profile_items
    {
      get { return _volume_profile_items; }
    }

    /// <summary>
    /// TwosComplement like the other report's up_to_utc_time, so it is encoded differently from the
    /// ZigZag times in the request parameters.
    /// </summary>
    [DefaultValue(default(long))]
    [ProtoMember(4, IsRequired = false, Name = @"up_to_utc_time", DataFormat = DataFormat.TwosComplement)]
    public long up_to_utc_time
    {
      get { return _up_to_utc_time;}
      set { _up_to_utc_time = value; }
    }

    [DefaultValue("")]
    [ProtoMember(5, IsRequired = false, Name = @"text_message", DataFormat = DataFormat.Default)]
    public string text_message
    {
      get { return _text_message;}
      set { _text_message = value; }
    }

    [DefaultValue(default(bool))]
    [ProtoMember(6, IsRequired = false, Name = @"truncated", DataFormat = DataFormat.Default)]
    public bool truncated
    {
      get { return _truncated;}
      set { _truncated = value; }
    }
    IExtension extensionObject;
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    uint _request_id;
    uint _result_code;
    /// <summary>
    /// Created here so the getter never returns null.
    /// </summary>
    readonly List<VolumeProfileItem> _volume_profile_items = new List<VolumeProfileItem>();
    long _up_to_utc_time;
    string _text_message = "";
    bool _truncated = default(bool);
  }

  /// <summary>
  /// One price level of a profile. Both fields are required, so a level with zero volume is still
  /// written in full.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"VolumeProfileItem")]
  public class VolumeProfileItem : ProtoBuf.IExtensible
  {
    [ProtoMember(1, IsRequired = true, Name = @"price", DataFormat = DataFormat.ZigZag)]
    public int price
    {
      get { return _price;}
      set { _price = value; }
    }

    [ProtoMember(2, IsRequired = true, Name = @"volume", DataFormat = DataFormat.TwosComplement)]
    public ulong volume
    {
      get { return _volume;}
      set { _volume = value; }
    }
    IExtension extensionObject;
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    int _price;
    ulong _volume;
  }

  /// <summary>
  /// Query for historical orders: a required start date, an end date that is left out when 0, and a
  /// list of account ids.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"HistoricalOrdersRequest")]
  public class HistoricalOrdersRequest : ProtoBuf.IExtensible
  {
    [ProtoMember(1, IsRequired = true, Name = @"from_date", DataFormat = DataFormat.ZigZag)]
    public long from_date
    {
      get { return _from_date;}
      set { _from_date = value; }
    }

    [DefaultValue(default(long))]
    [ProtoMember(2, IsRequired = false, Name = @"to_date", DataFormat = DataFormat.ZigZag)]
    public long to_date
    {
      get { return _to_date;}
      set { _to_date = value; }
    }

    /// <summary>
    /// Repeated ZigZag ints with no packing option set, so each id is written as its own tagged
    /// varint. An empty list writes nothing.
    /// </summary>
    [ProtoMember(3, Name = @"account_id", DataFormat = DataFormat.ZigZag)]
    public List<int> account_id
    {
      get { return _account_id; }
    }
    IExtension extensionObject;
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    long _from_date;
    long _to_date;
    readonly List<int> _account_id = new List<int>();
  }

  /// <summary>
  /// Reply holding only a repeated list of OrderStatus messages. It has no request id field, so
  /// nothing in the message itself ties it to a particular request.
  /// </summary>
  [SerializableAttribute()]
  [ProtoContractAttribute(Name = @"HistoricalOrdersReport")]
  public class HistoricalOrdersReport : ProtoBuf.IExtensible
  {
    [ProtoMember(1, Name = @"order_status", DataFormat = DataFormat.Default)]
    public List<OrderStatus> order_status
    {
      get { return _order_status; }
    }
    IExtension extensionObject;
    IExtension ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    { return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }

    /// <summary>
    /// Created here so the getter is never null and incoming entries are appended to it.
    /// </summary>
    readonly List<OrderStatus> _order_status = new List<OrderStatus>();
  }
}
