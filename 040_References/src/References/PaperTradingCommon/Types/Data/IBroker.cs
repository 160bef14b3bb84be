/*
 * Broker contract that connects to a data source and exposes account, position and order
 * collections plus persistent storage. It places orders, then modifies or cancels them by the
 * integer ID PlaceOrder returns.
 */
using System;
using ATPluginInterfaceInterop;

namespace PaperTrading {
    public interface IBroker : IDisposable {
        void Connect(string dataID);
		void Connect(string dataID, bool bNative, bool real);
        void Disconnect();

        IAccounts Accounts { get; }
        IPositions Positions { get; }
        IOrders Orders { get; }
        ISymbolsProviderProxy SymbolDataProvider { get; }

        IPersistentData PersistentData { get; }

		int PlaceOrder( Instrument Symbol, string Account, MTPA_SOrder3 _order);
		int PlaceOrder( Instrument Symbol, string Account, MTPA_SOrder3 _order, bool bNative);
        /// <summary>
        /// fFields selects which parts of _order the modification applies to.
        /// </summary>
        void ModifyOrder(int id, MTPA_SOrder3 _order, MTPA_ModifiableOrderFields fFields);
        void CancelOrder(int id);

        string AccountInfo { get; set; }
        string ExecutionSettings { get; set; }
        string MarginSettings { get; set;}

        void StopOut(Account account);

		void Flush();

		void Clear( string account_name );
    }
}
