/*
 * Carries a required contract_metadata value under tag 1 and an optional deleted flag that is
 * written only when true.
 */
namespace WebAPI_1
{
	using System;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SymbolResolutionReport")]
	public class SymbolResolutionReport : IExtensible
	{
		/// <summary>
		/// Required, so it is always written. The property starts null until it is assigned or
		/// read.
		/// </summary>
		private ContractMetadata _contract_metadata;
		[ProtoMember(1, IsRequired = true, Name=@"contract_metadata", DataFormat = DataFormat.Default)]
		public ContractMetadata contract_metadata
		{
			get { return _contract_metadata;}
			set { _contract_metadata = value;}
		}
		/// <summary>
		/// The false default is not written, and a reader that finds no tag 2 keeps false.
		/// </summary>
		private bool _deleted = (bool)false;
		[global::System.ComponentModel.DefaultValue((bool)false)]
		[ProtoMember(2, IsRequired = false, Name=@"deleted", DataFormat = DataFormat.Default)]
		public bool deleted
		{
			get { return _deleted;}
			set { _deleted = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
