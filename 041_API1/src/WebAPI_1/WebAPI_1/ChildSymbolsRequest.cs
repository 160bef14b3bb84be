/*
 * Carries one required parent symbol id string as a protobuf-net message.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"ChildSymbolsRequest")]
	public class ChildSymbolsRequest : IExtensible
	{
		private string _parent_symbol_id;
		/// <summary>
		/// Required, so it is always written, and it is read back into this property.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name=@"parent_symbol_id", DataFormat = DataFormat.Default)]
		public string parent_symbol_id
		{
			get { return _parent_symbol_id;}
			set { _parent_symbol_id = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
