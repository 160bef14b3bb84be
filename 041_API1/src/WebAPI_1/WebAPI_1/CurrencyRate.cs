/*
 * Pairs a currency string with a double rate. Both are required, and they use tags 2 and 3.
 */
namespace WebAPI_1
{
	using System;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"CurrencyRate")]
	public class CurrencyRate : IExtensible
	{
		private string _currency;
		/// <summary>
		/// The tag numbers, not the property names, identify fields on the wire. Renumbering tag 2
		/// or 3 would stop this message matching data written with the current tags.
		/// </summary>
		[ProtoMember(2, IsRequired = true, Name=@"currency", DataFormat = DataFormat.Default)]
		public string currency
		{
			get { return _currency;}
			set { _currency = value;}
		}
		private double _rate;
		[ProtoMember(3, IsRequired = true, Name=@"rate", DataFormat = DataFormat.FixedSize)]
		public double rate
		{
			get { return _rate;}
			set { _rate = value;}
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
	
}
