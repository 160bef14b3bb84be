/*
 * Bundles per-node strategy settings into one protobuf-net message made of five repeated fields,
 * one per parameter kind: market, limit, stop, aggregation and leg parameters. Each list is
 * readonly and created empty with the object, so it is never null and has no setter. Callers and
 * the deserializer add items to it. Each item is written as its own embedded message under its
 * field number, in list order, and an empty list writes nothing. The limit, stop and aggregation
 * items each carry a required node_index, and nothing here checks that the indices are unique
 * within or across lists.
 */
using global::System;
using System.Collections.Generic;
using global::ProtoBuf;
using global::System.ComponentModel;

namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"StrategyTradingParameters")]
  public partial class StrategyTradingParameters : global::ProtoBuf.IExtensible
  {
    public StrategyTradingParameters() {}
    
    /// <summary>
    /// Field 1: market-order parameters. There is no setter, so adding to this list is the only way
    /// to include them.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.StrategyMarketOrderParameters> _market_order_parameters = new global::System.Collections.Generic.List<WebAPI_1.StrategyMarketOrderParameters>();
    [global::ProtoBuf.ProtoMember(1, Name=@"market_order_parameters", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.StrategyMarketOrderParameters> market_order_parameters
    {
      get { return _market_order_parameters; }
    }
  
    /// <summary>
    /// Field 2: each item carries its own leg_description list, so limit-order legs nest one level
    /// below these entries.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.StrategyLimitOrderParameters> _limit_order_parameters = new global::System.Collections.Generic.List<WebAPI_1.StrategyLimitOrderParameters>();
    [global::ProtoBuf.ProtoMember(2, Name=@"limit_order_parameters", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.StrategyLimitOrderParameters> limit_order_parameters
    {
      get { return _limit_order_parameters; }
    }
  
    /// <summary>
    /// Field 3: stop settings, each with its own node index and StopSide value.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.StrategyStopOrderParameters> _stop_order_parameters = new global::System.Collections.Generic.List<WebAPI_1.StrategyStopOrderParameters>();
    [global::ProtoBuf.ProtoMember(3, Name=@"stop_order_parameters", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.StrategyStopOrderParameters> stop_order_parameters
    {
      get { return _stop_order_parameters; }
    }
  
    /// <summary>
    /// Field 4: every item carries its own pattern_legs list, so aggregation legs nest one level
    /// below these entries.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.StrategyAggregationParameters> _aggregation_parameters = new global::System.Collections.Generic.List<WebAPI_1.StrategyAggregationParameters>();
    [global::ProtoBuf.ProtoMember(4, Name=@"aggregation_parameters", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.StrategyAggregationParameters> aggregation_parameters
    {
      get { return _aggregation_parameters; }
    }
  
    /// <summary>
    /// Field 5 follows the same rules as the other lists: readonly, starts empty and writes nothing
    /// while empty.
    /// </summary>
    private readonly global::System.Collections.Generic.List<WebAPI_1.StrategyOrderLegParameters> _leg_parameters = new global::System.Collections.Generic.List<WebAPI_1.StrategyOrderLegParameters>();
    [global::ProtoBuf.ProtoMember(5, Name=@"leg_parameters", DataFormat=global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<WebAPI_1.StrategyOrderLegParameters> leg_parameters
    {
      get { return _leg_parameters; }
    }
  
    /// <summary>
    /// Holds fields from the wire that none of the five lists declare, so they are kept when the
    /// message is written again; created through the method below on request.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
}
