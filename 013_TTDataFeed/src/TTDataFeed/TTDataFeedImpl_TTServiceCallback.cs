using IxteTo.Common;
using IxteTo.DataFeeds;

namespace TTDataFeedImpl {
	partial class TTDataFeed {

        #region Private members

        AddSymbol m_add_symbols_dlg;

        TTDataFeedInterop.ItsSymbolListSupplierListener m_sym_list_sink;

        AddSymbolVM m_addSymbolImplementator;

        int m_symbolTransID = 0;

        object m_addSymbolLocker = new object();

        #endregion
    }
}
