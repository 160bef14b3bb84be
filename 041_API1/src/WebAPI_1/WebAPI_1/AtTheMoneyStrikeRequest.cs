/*
 * Carries a single required string id as a protobuf-net message, and unknown fields are kept
 * through the extension object.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"AtTheMoneyStrikeRequest")]
	public class AtTheMoneyStrikeRequest : IExtensible
	{
		private string _option_maturity_symbol_id;
		/// <summary>
		/// Required: the value is always written under tag 1 as a length-delimited UTF-8 string.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name=@"option_maturity_symbol_id", DataFormat = DataFormat.Default)]
		public string option_maturity_symbol_id
		{
			get { return _option_maturity_symbol_id;}
			set { _option_maturity_symbol_id = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
