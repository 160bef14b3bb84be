/*
 * Holds the symbol-list lookup state: the listener sink, the search view model, the current
 * transaction id, and their shared lock.
 */
using IxteTo.Common;
using IxteTo.DataFeeds;

namespace TTDataFeedImpl {
	partial class TTDataFeed {

        #region Private members

        object m_add_symbols_dlg; // AddSymbol

        TTDataFeedInterop.ItsSymbolListSupplierListener m_sym_list_sink;

        AddSymbolVM m_addSymbolImplementator;

        int m_symbolTransID = 0;

        object m_addSymbolLocker = new object();

        #endregion
    }
}
