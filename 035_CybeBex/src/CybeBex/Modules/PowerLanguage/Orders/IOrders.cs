/*
 * Order contracts: IOrderCreator builds one order object per kind, each kind's Send overloads take
 * the prices that kind needs, and the SendFromEntry variants add a trailing fromName.
 */
using ATCenterProxy.interop;

namespace PowerLanguage {
	public interface IOrderObject {
		Order Info { get; }
		int ID     { get; }
	}

	/// <summary>
	/// No price: market orders send with an optional lot count and an optional new name.
	/// </summary>
	public interface IOrderMarket: IOrderObject {
		void Send();
		void Send( int numLots );

		void Send( string new_name );
		void Send( string new_name, int numLots );

		void SendFromEntry( string fromName );
		void SendFromEntry( int numLots, string fromName );

		void SendFromEntry( string new_name, string fromName );
		void SendFromEntry( string new_name, int numLots, string fromName );
	}

	/// <summary>
	/// One price, for the Stop and Limit orders made by IOrderCreator.
	/// </summary>
	public interface IOrderPriced: IOrderObject {
		void Send( double price );
		void Send( double price, int numLots );

		void Send( string new_name, double price );
		void Send( string new_name, double price, int numLots );

		void SendFromEntry( double price, string fromName );
		void SendFromEntry( double price, int numLots, string fromName );

		void SendFromEntry( string new_name, double price, string fromName );
		void SendFromEntry( string new_name, double price, int numLots, string fromName );
	}

	public interface IOrderStopLimit: IOrderObject {
		/// <summary>
		/// stopPrice comes before limitPrice and both are double, so swapped arguments still
		/// compile.
		/// </summary>
		void Send( double stopPrice, double limitPrice );
		void Send( double stopPrice, double limitPrice, int numLots );

		void Send( string new_name, double stopPrice, double limitPrice );
		void Send( string new_name, double stopPrice, double limitPrice, int numLots );

		void SendFromEntry( double stopPrice, double limitPrice, string fromName );
		void SendFromEntry( double stopPrice, double limitPrice, int numLots, string fromName );

		void SendFromEntry( string new_name, double stopPrice, double limitPrice, string fromName );
		void SendFromEntry( string new_name, double stopPrice, double limitPrice, int numLots, string fromName );
	}

	public interface IOrderCreator {
		/// <summary>
		/// The return type decides which Send overloads are open: MarketNextBar and MarketThisBar
		/// give no-price orders, Stop and Limit give one price, StopLimit gives two.
		/// </summary>
		IOrderMarket  MarketNextBar( SOrderParameters orderParams );
		IOrderMarket  MarketThisBar( SOrderParameters orderParams );
		IOrderPriced  Stop         ( SOrderParameters orderParams );
		IOrderPriced  Limit        ( SOrderParameters orderParams );
		IOrderStopLimit StopLimit  ( SOrderParameters orderParams );
	}
}
