using System;
using System.Collections;

namespace TTDataFeedImpl
{
    /// <summary>
    /// The symbol lookup behind the host's symbol list and the AddSymbol window: the pattern, category and exchange asked
    /// for, the search sent to the feed, and the connection state the window shows.
    /// </summary>
    public class AddSymbolVM : IDisposable
    {
        readonly int m_mode;
        readonly object m_owner;
        readonly search_symbols m_search;
        readonly action m_advise;
        readonly action m_unadvise;
        readonly action m_unadviseAsync;
        bool m_advised;

        /// <summary>mode 0: the host's symbol list on an advised feed; otherwise the AddSymbol window, which advises the feed itself.</summary>
        public AddSymbolVM(int mode, object owner, search_symbols search, action advise, action unadvise, action unadviseAsync)
        {
            m_mode = mode;
            m_owner = owner;
            m_search = search;
            m_advise = advise;
            m_unadvise = unadvise;
            m_unadviseAsync = unadviseAsync;
            WaitLabel = "";
        }

        public string Pattern { get; set; }
        public string Category { get; private set; }
        public string Exchange { get; private set; }
        public bool IsConnected { get; private set; }
        public string WaitLabel { get; private set; }
        public IList TableSymbolsSelected { get; set; }

        public void SelectCategory(string category)
        {
            Category = category;
        }

        /// <summary>The host sends EMPTY_VALUE for "any exchange".</summary>
        public void SelectExch(string exchange)
        {
            Exchange = exchange == "EMPTY_VALUE" ? "" : exchange;
        }

        public void SearchImpl()
        {
            if (string.IsNullOrEmpty(Pattern))
                throw new ArgumentException("No pattern");
            if (m_mode != 0 && !m_advised)
            {
                m_advise();
                m_advised = true;
            }
            WaitLabel = Resource.AddSymbolVM__waitLblStr_Waiting___;
            m_search(Pattern);
        }

        public void OnConnectionState(bool connected)
        {
            IsConnected = connected;
            if (!connected)
                WaitLabel = Resource.ConnectionFailed;
        }

        public void OnComplete(int found)
        {
            WaitLabel = found == 0 ? Resource.AddSymbolVM_OnComplete_No_matches_were_found : "";
        }

        public void Dispose()
        {
            if (m_advised)
            {
                m_advised = false;
                m_unadviseAsync();
            }
        }
    }
}
