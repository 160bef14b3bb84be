/*
 * A protobuf-net contract for one symbol. It has required identifying strings, optional flags and
 * metadata, and a required instrument_group_name at tag 10. Each optional member's DefaultValue
 * matches its initial value, so a member left untouched is not written. Required members are
 * always written. Fields the contract does not declare are kept in the extension object so they
 * round-trip.
 */
namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Symbol")]
  public class Symbol : global::ProtoBuf.IExtensible
  {
    private string _id;
    /// <summary>
    /// id, name, description and instrument_group_name have no initializer and start as null.
    /// cfi_code and maturity_month_year start as the empty string instead.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"id", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string id
    {
      get { return _id; }
      set { _id = value; }
    }
    private string _name;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string name
    {
      get { return _name; }
      set { _name = value; }
    }
    private string _description;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"description", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string description
    {
      get { return _description; }
      set { _description = value; }
    }
    /// <summary>
    /// Starts as the same empty string named in DefaultValue. A fresh instance writes nothing for
    /// this field, and reading a message without it leaves "" rather than null.
    /// </summary>
    private string _cfi_code = "";
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"cfi_code", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string cfi_code
    {
      get { return _cfi_code; }
      set { _cfi_code = value; }
    }
    private bool _has_child_symbols;
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"has_child_symbols", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool has_child_symbols
    {
      get { return _has_child_symbols; }
      set { _has_child_symbols = value; }
    }
    private ContractMetadata _contract_metadata;
    /// <summary>
    /// A nested message. DefaultValue(null) means nothing is written while it is null.
    /// </summary>
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"contract_metadata", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(null)]
    public ContractMetadata contract_metadata
    {
      get { return _contract_metadata; }
      set { _contract_metadata = value; }
    }
    private bool _deleted;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"deleted", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(default(bool))]
    public bool deleted
    {
      get { return _deleted; }
      set { _deleted = value; }
    }
    private long _last_trading_date;
    /// <summary>
    /// A signed long with ZigZag encoding: -1 goes out as 1 and 1 goes out as 2.
    /// </summary>
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"last_trading_date", DataFormat = global::ProtoBuf.DataFormat.ZigZag)]
    [global::System.ComponentModel.DefaultValue(default(long))]
    public long last_trading_date
    {
      get { return _last_trading_date; }
      set { _last_trading_date = value; }
    }
    private string _maturity_month_year = "";
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"maturity_month_year", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string maturity_month_year
    {
      get { return _maturity_month_year; }
      set { _maturity_month_year = value; }
    }
    private string _instrument_group_name;
    /// <summary>
    /// Tag 10 is required even though it comes after the optional tags 4 to 9. protobuf-net orders
    /// members by tag number, not by where they are declared, and always writes required members.
    /// </summary>
    [global::ProtoBuf.ProtoMember(10, IsRequired = true, Name=@"instrument_group_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string instrument_group_name
    {
      get { return _instrument_group_name; }
      set { _instrument_group_name = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}
