/*
 * Request and report message contracts around a strategy definition. The request wraps a
 * StrategyDefinition and the report wraps a ContractMetadata. In each, the wrapped object is
 * required field 1 and protobuf-net writes it as a nested message.
 */
namespace WebAPI_1
{
  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"StrategyDefinitionRequest")]
  public class StrategyDefinitionRequest : global::ProtoBuf.IExtensible
  {
    private StrategyDefinition _strategy_definition;
    /// <summary>
    /// Required, so protobuf-net always writes it. The field has no initializer and starts as null.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"strategy_definition", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public StrategyDefinition strategy_definition
    {
      get { return _strategy_definition; }
      set { _strategy_definition = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

  [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"StrategyDefinitionReport")]
  public class StrategyDefinitionReport : global::ProtoBuf.IExtensible
  {
    private ContractMetadata _contract_metadata;
    /// <summary>
    /// A nested message at required tag 1, serialized through ContractMetadata's own contract.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"contract_metadata", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public ContractMetadata contract_metadata
    {
      get { return _contract_metadata; }
      set { _contract_metadata = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// Stores undeclared fields the same way as the other contracts, creating the store only when
    /// createIfMissing is true.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}
