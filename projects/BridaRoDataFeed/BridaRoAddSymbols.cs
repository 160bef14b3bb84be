using System;
using System.Drawing;
using System.Windows.Forms;
using BridaRoDataFeedInterop;
using IxteTo.DataFeeds;
using CynoDor.BridaRoServiceRef;

namespace CynoDor
{
    /// <summary>
    /// The feed's add-symbols dialog: searches the BridaRo symbols matching a pattern (through the feed, answers come
    /// back in OnSearch) and adds the chosen ones to the core's portfolio. Opening it advises the feed's service
    /// connection, Unadvise releases it.
    /// </summary>
    public class BridaRoAddSymbols : Form
    {
        readonly int m_datafeed;
        readonly IqmAddingSymbol m_portfolio;
        readonly search_symbols m_search;
        readonly action advise;
        readonly action m_unadvise;
        readonly TextBox m_pattern = new TextBox { Location = new Point(12, 12), Width = 300 };
        readonly Button m_find = new Button { Text = "Search", Location = new Point(320, 10) };
        readonly ListView m_list = new ListView { Location = new Point(12, 42), Size = new Size(460, 220), View = View.Details, FullRowSelect = true };
        readonly Button m_add = new Button { Text = "Add", Location = new Point(316, 272) };
        readonly Button m_close = new Button { Text = "Close", Location = new Point(397, 272), DialogResult = DialogResult.Cancel };
        bool m_advised;

        public BridaRoAddSymbols(int datafeed, IqmAddingSymbol portfolio, search_symbols search, action advise, action unadvise)
        {
            m_datafeed = datafeed;
            m_portfolio = portfolio;
            m_search = search;
            m_unadvise = unadvise;
            this.advise = advise;
            Text = "BridaRo: add symbols";
            ClientSize = new Size(484, 306);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            m_list.Columns.Add("Symbol", 80);
            m_list.Columns.Add("Description", 230);
            m_list.Columns.Add("Exchange", 70);
            m_list.Columns.Add("Type", 70);
            Controls.AddRange(new Control[] { m_pattern, m_find, m_list, m_add, m_close });
            AcceptButton = m_find;
            CancelButton = m_close;
            m_find.Click += (s, e) => Search(m_pattern.Text.Trim());
            m_add.Click += (s, e) => AddSelected();
            advise();
            m_advised = true;
        }

        /// <summary>Asks the feed for the symbols matching the pattern.</summary>
        public void Search(string pattern)
        {
            if (pattern.Length == 0) return;
            m_list.Items.Clear();
            m_search(pattern);
        }

        /// <summary>The feed's answer to a search (from its output thread).</summary>
        public void OnSearch(SymbolsData data)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action<SymbolsData>(OnSearch), data);
                return;
            }
            if (data.m_symbols == null) return;
            foreach (Symbol s in data.m_symbols)
                m_list.Items.Add(new ListViewItem(new[] { s.Name, s.Description, s.Exchange, s.SymbolType }) { Tag = s });
        }

        /// <summary>The symbols found so far.</summary>
        public int Found { get { return m_list.Items.Count; } }

        /// <summary>Adds the selected symbols (all when none is selected) to the core's portfolio; returns how many it took.</summary>
        public int AddSelected()
        {
            int added = 0;
            var items = m_list.SelectedItems.Count > 0 ? (System.Collections.IEnumerable)m_list.SelectedItems : m_list.Items;
            foreach (ListViewItem item in items)
            {
                var s = (Symbol)item.Tag;
                SymbolCategory category = s.SymbolType == "Futures" ? SymbolCategory.eSC_FUTURE : SymbolCategory.eSC_STOCK;
                if (m_portfolio.AddSymbol(s.Name, s.Description, s.Exchange, (int)category) == (int)AddSymbolResults.E_AS_SUCCESS)
                    added++;
            }
            return added;
        }

        /// <summary>Releases the feed's service connection the dialog advised.</summary>
        public void Unadvise()
        {
            if (!m_advised) return;
            m_advised = false;
            m_unadvise();
        }
    }
}
