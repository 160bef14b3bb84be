/*
 * Read-only description of an instrument: names, feeds, exchange, price scaling, resolution,
 * expiration, session, option data, margin and currency.
 */
namespace PowerLanguage {
	public interface IInstrumentSettings {
		string Name         { get; }
		string RTSymbolName { get; }
		string RTDataFeed   { get; }
		string DataFeed     { get; }
		string Description  { get; }

		ESymbolCategory Category { get; }

		string Exchange   { get; }
		string RTExchange { get; }

		double PriceScale    { get; }
		double PointValue    { get; }
		double BigPointValue { get; }
		double MinMove       { get; }

		Resolution Resolution { get; }

		double DailyLimit { get; }

		/// <summary>
		/// ATCenterProxy.interop types are written out in full because this file has no using
		/// directive for that namespace.
		/// </summary>
		ATCenterProxy.interop.MTPA_MCSymbolInfo2 ASymbolInfo2 { get; }

		System.DateTime Expiration           { get; }
		System.DateTime ExpirationFromVendor { get; }

		RequestTimeZone   TimeZone   { get; }
		RequestQuoteField QuoteField { get; }

		string SessionName { get; }
		double StrikePrice { get; }
		OptionType OptionType { get; }

		DataRequest Request { get; }
		BuildVolumeOn BVO { get; }
		double Margin { get; }

		ATCenterProxy.interop.MTPA_MCSymbolCurrency CurrencyCode { get; }
	}
}
