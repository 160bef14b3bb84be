/*
 * Has no declared fields, so its encoded form holds only the unknown fields kept in the extension
 * object.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"LastStatementBalancesRequest")]
	public class LastStatementBalancesRequest : IExtensible
	{
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
