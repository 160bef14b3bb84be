/*
 * Symbol lookup and registration: GetSymbols filters by data feed and optionally by name, category
 * and exchange, AddSymbol stores one symbol with a settings type, and change notices go to
 * subscribed callbacks.
 */
namespace PowerLanguage {
	public interface ISymbolsStorage: System.IDisposable {
		/// <summary>
		/// data_feed is always the first argument, and the other filters come in varying order.
		/// </summary>
		ATCenterProxy.interop.MTPA_MCSymbolInfo2[] GetSymbols( string data_feed );
		ATCenterProxy.interop.MTPA_MCSymbolInfo2[] GetSymbols( string data_feed, string name );
		ATCenterProxy.interop.MTPA_MCSymbolInfo2[] GetSymbols( string data_feed, string name, ESymbolCategory _cat );
		ATCenterProxy.interop.MTPA_MCSymbolInfo2[] GetSymbols( string data_feed, ESymbolCategory _cat );
		ATCenterProxy.interop.MTPA_MCSymbolInfo2[] GetSymbols( string data_feed, ESymbolCategory _cat, string Exchange );
		ATCenterProxy.interop.MTPA_MCSymbolInfo2[] GetSymbols( string data_feed, string name, ESymbolCategory _cat, string Exchange );

		int AddSymbol( ATCenterProxy.interop.MTPA_MCSymbolInfo2 symbol_info, string data_feed, ESymbolSettingsType settings_type );

		string[] GetDataFeeds();
	}

	public interface ISymbolsStorageEvents {
		void Subscribe( ISymbolsStorageCallback cb );
	}

	public interface ISymbolsStorageCallback {
		void OnDataChanged();
	}

	public enum ESymbolSettingsType {
		/// <summary>
		/// Custom is 0, so default(ESymbolSettingsType) is Custom.
		/// </summary>
		Custom     = 0,
		Exchange   = 1,
		Dictionary = 2,
	}
}
