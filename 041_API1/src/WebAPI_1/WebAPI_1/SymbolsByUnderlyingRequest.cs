/*
 * Carries one required unsigned contract id, written as a fixed four-byte value.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SymbolsByUnderlyingRequest")]
	public class SymbolsByUnderlyingRequest : IExtensible
	{
		private uint _underlying_contract_id;
		/// <summary>
		/// FixedSize writes fixed32, so every id takes four bytes plus its key, even a small one
		/// such as 5.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name=@"underlying_contract_id", DataFormat = DataFormat.FixedSize)]
		public uint underlying_contract_id
		{
			get { return _underlying_contract_id;}
			set { _underlying_contract_id = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
