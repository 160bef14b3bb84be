/*
 * Wraps a repeated list of BrokerageCurrencyRates messages under tag 1. Each element is a nested
 * message with its own currency rate list.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"CurrencyRatesReport")]
	public class CurrencyRatesReport : IExtensible
	{
		
		/// <summary>
		/// Getter-only and never null. Items read from the wire are added to this list, which
		/// starts empty.
		/// </summary>
		private readonly List<BrokerageCurrencyRates> _brokerage_currency_rates = new List<BrokerageCurrencyRates>();
		[ProtoMember(1, Name=@"brokerage_currency_rates", DataFormat = DataFormat.Default)]
		public List<BrokerageCurrencyRates> brokerage_currency_rates
		{
			get { return _brokerage_currency_rates; }
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
