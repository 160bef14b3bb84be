/*
 * Groups a list of CurrencyRate entries under one brokerage id, a master currency string and a
 * statement date value. All three scalar fields are required. The rates are a repeated field that
 * protobuf-net fills on read.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"BrokerageCurrencyRates")]
	public class BrokerageCurrencyRates : IExtensible
	{
		private uint _brokerage_id;
		/// <summary>
		/// FixedSize on a uint writes four raw bytes (fixed32) rather than a varint, so every id
		/// costs the same size.
		/// </summary>
		[ProtoMember(1, IsRequired = true, Name=@"brokerage_id", DataFormat = DataFormat.FixedSize)]
		public uint brokerage_id
		{
			get { return _brokerage_id;}
			set { _brokerage_id = value;}
		}
		private string _master_currency;
		[ProtoMember(2, IsRequired = true, Name=@"master_currency", DataFormat = DataFormat.Default)]
		public string master_currency
		{
			get { return _master_currency;}
			set { _master_currency = value;}
		}
		private long _statement_date;
		[ProtoMember(3, IsRequired = true, Name=@"statement_date", DataFormat = DataFormat.ZigZag)]
		public long statement_date
		{
			get { return _statement_date;}
			set { _statement_date = value;}
		}
		
		/// <summary>
		/// The list is readonly and has only a getter: protobuf-net adds decoded items to this
		/// existing list. An empty list writes nothing under tag 4.
		/// </summary>
		private readonly List<CurrencyRate> _currency_rate = new List<CurrencyRate>();
		[ProtoMember(4, Name=@"currency_rate", DataFormat = DataFormat.Default)]
		public List<CurrencyRate> currency_rate
		{
			get { return _currency_rate; }
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
