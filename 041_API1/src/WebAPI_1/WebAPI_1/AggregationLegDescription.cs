/*
 * Describes one leg of an aggregation pattern as a protobuf-net message. It carries a required
 * node index, an optional working threshold, and two required nested messages: one for
 * market-taking settings and one for market-making settings. protobuf-net maps each property to
 * the field number in its ProtoMember attribute, and StrategyAggregationParameters keeps a list of
 * these legs.
 */
using global::System;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"AggregationLegDescription")]
  public partial class AggregationLegDescription : global::ProtoBuf.IExtensible
  {
    public AggregationLegDescription() {}
    
    private uint _node_index;
    /// <summary>
    /// Required, so protobuf-net writes it even when it is 0, and a reader always finds a node
    /// index in the output.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"node_index", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    public uint node_index
    {
      get { return _node_index; }
      set { _node_index = value; }
    }
    private uint _working_threshold;
    /// <summary>
    /// Optional; a value of 0, the declared default, is treated as absent and left off the wire.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"working_threshold", DataFormat=global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValueAttribute(default(uint))]
    public uint working_threshold
    {
      get { return _working_threshold; }
      set { _working_threshold = value; }
    }
    /// <summary>
    /// Required nested message that starts null, so a new instance carries no market-taking
    /// settings until one is assigned.
    /// </summary>
    private WebAPI_1.MarketTakingParameters _market_taking_parameters = null;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"market_taking_parameters", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public WebAPI_1.MarketTakingParameters market_taking_parameters
    {
      get { return _market_taking_parameters; }
      set { _market_taking_parameters = value; }
    }
    /// <summary>
    /// Same as the field above: starts null and must be given a MarketMakingParameters instance by
    /// the caller.
    /// </summary>
    private WebAPI_1.MarketMakingParameters _market_making_parameters = null;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"market_making_parameters", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public WebAPI_1.MarketMakingParameters market_making_parameters
    {
      get { return _market_making_parameters; }
      set { _market_making_parameters = value; }
    }
    /// <summary>
    /// Holds fields read from the wire that match no member here, so they survive a read-then-write
    /// round trip; the call below creates it lazily when createIfMissing is true.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
