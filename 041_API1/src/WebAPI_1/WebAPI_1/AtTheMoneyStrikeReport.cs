/*
 * Holds an optional strike integer as a protobuf-net message. An unset or zero strike is not
 * written, and a reader that finds the field missing gets zero.
 */
namespace WebAPI_1
{
	using System;
	using System.ComponentModel;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"AtTheMoneyStrikeReport")]
	public class AtTheMoneyStrikeReport : IExtensible
	{
		/// <summary>
		/// This initializer and the DefaultValue of zero must agree, or a value read back after it
		/// was omitted would differ from the value sent.
		/// </summary>
		private int _strike = default(int);
		[ProtoMember(1, IsRequired = false, Name=@"strike", DataFormat = DataFormat.ZigZag)]
		[global::System.ComponentModel.DefaultValue(default(int))]
		public int strike
		{
			get { return _strike;}
			set { _strike = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
