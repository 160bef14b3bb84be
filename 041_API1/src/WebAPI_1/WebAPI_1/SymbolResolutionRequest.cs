/*
 * Carries one required symbol string as a protobuf-net message, written under tag 1.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SymbolResolutionRequest")]
	public class SymbolResolutionRequest : IExtensible
	{
		/// <summary>
		/// Starts null until it is assigned or filled from the wire.
		/// </summary>
		private string _symbol;
		[ProtoMember(1, IsRequired = true, Name=@"symbol", DataFormat = DataFormat.Default)]
		public string symbol
		{
			get { return _symbol;}
			set { _symbol = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
