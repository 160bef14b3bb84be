/*
 * Wraps the symbol list returned for a search pattern, keeping the pattern so the results can be
 * matched to their query.
 */
using System.Collections.Generic;
using IxteTo.ComInterop;
using System.Windows.Controls;
using Match = System.Text.RegularExpressions.Match;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media.Effects;
using TTDataFeedInterop;
using System.ServiceModel;

using TTDataFeedImpl.TTServiceRef;

namespace TTDataFeedImpl
{
    public class SymbolsData
    {
        public string m_pattern;
        public List<Symbol> m_symbols;
        public SymbolsData(string pattern, Symbol[] data)
        {
            m_pattern = pattern;
            // A null array stays null rather than becoming an empty list, so readers must check
            // for null. Otherwise the list is a separate copy of the array.
            m_symbols = data == null ? null : new List<Symbol>(data);
        }
    }
}
