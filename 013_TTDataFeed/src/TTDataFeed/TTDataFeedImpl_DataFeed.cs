/*
 * Provides the feed's symbol-lookup side and converts depth-of-market levels into interop rows.
 * Advising a symbol list stores the listener sink and builds an AddSymbolVM wired to the search,
 * advise and unadvise callbacks. Each list transaction then sets the pattern, category and
 * exchange on that object under a shared lock and starts a search, which queues a SearchRequest on
 * the input queue. Category checks compare against a fixed list, and a negative answer is
 * signalled by throwing a COMException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using IxteTo;
using IxteTo.Common;
using IxteTo.DataFeeds;
using IxteTo.Resolvers;
using IxteTo.WPFExtensions;

namespace TTDataFeedImpl {
    partial class TTDataFeed {

        #region Construction

        static TTDataFeed() {
            AssemblyResolver.Resolve();
        }

        #endregion Construction

        #region Private helpers

        private static int TTDOMDepth = 10;

        /// <summary>
        /// Built with SymbolCategory2String so the entries match the strings that
        /// IsSymbolCategorySupported looks up with exact, case-sensitive IndexOf.
        /// </summary>
        private static readonly List<string> supported_categories = new List<string>(new string[]{
                    SymbolCategory2String.ToString(SymbolCategory.Equities),
                    SymbolCategory2String.ToString(SymbolCategory.Futures)});

        private delegate void async_task();


        /// <summary>
        /// Fills one row as an update at level idx. Bits 0x01 and 0x08 flag a present ask and bid
        /// price, and bits 0x02 and 0x10 a present ask and bid size. At idx 0, bits 0x80 and 0x100
        /// are also set and the price is copied into BestAsk or BestBid. A zero or negative value
        /// leaves its bit and field untouched. Example: ask 101.5 with size 0 at idx 0 gives Flags
        /// 0x81.
        /// </summary>
        private void DOMLevel_2_SDOMRow(ref TTDataFeedInterop.SDOMRow row, TTServiceRef.DOMLevel dom_lvl, int idx) {
            row.Id = idx;
            row.MarketMaker = "";
            row.Operation = TTDataFeedInterop.EDOMOperation.doUpdate;
            row.bDepthL2 = 0;
            row.Flags = 0;
            if (dom_lvl.Ask > 0) {
                row.Flags |= 0x01;
                row.Ask = dom_lvl.Ask;
                if (idx == 0) {
                    row.Flags |= 0x80;
                    row.BestAsk = dom_lvl.Ask;
                }
            }
            if (dom_lvl.Bid > 0) {
                row.Flags |= 0x08;
                row.Bid = dom_lvl.Bid;
                if (idx == 0) {
                    row.Flags |= 0x100;
                    row.BestBid = dom_lvl.Bid;
                }
            }
            if (dom_lvl.AskSize > 0) {
                row.Flags |= 0x02;
                row.AskSize = (int)dom_lvl.AskSize;
            }
            if (dom_lvl.BidSize > 0) {
                row.Flags |= 0x10;
                row.BidSize = (int)dom_lvl.BidSize;
            }
        }

        #endregion Private helpers

        #region ItsSupplierListSupplier

        public void IsProvideAddingSymbols(out int pVal) {
            pVal = 1;
        }

        public void DoAddingSymbols(int Datafeed, object Portfolio) {
            Trace.TraceInformation("Do adding symbols. obsolete...");
        }

        public void AdviseSymbolList(object pSink) {
            Trace.TraceInformation("AdviseSymbolList.");

            // Uses the same lock as AdviseSymbolListTransaction, so the sink and implementator
            // cannot be swapped while a search is being set up.
            lock (m_addSymbolLocker) {
                Utils.ReleaseComRef(ref this.m_sym_list_sink);
                // A sink that does not implement the listener interface becomes null through the
                // as cast.
                this.m_sym_list_sink = pSink as TTDataFeedInterop.ItsSymbolListSupplierListener;
                this.m_addSymbolImplementator = new AddSymbolVM(0, null, search_symbols, advise_sync, unadvise_sync, unadvise_async);
            }
        }

        public void UnadviseSymbolList() {
            Trace.TraceInformation("UnadviseSymbolList.");

            lock (m_addSymbolLocker) {
                this.m_addSymbolImplementator.Dispose();
                Utils.ReleaseComRef(ref this.m_sym_list_sink);
            }
        }

        /// <summary>
        /// Fields and FieldValues are parallel string arrays: the index of a name in Fields picks
        /// its value in FieldValues. A missing name gives index -1, so GetValue throws. The catch
        /// then reports slAborted with "No Symbols" to the sink, and a failing cast or search ends
        /// the same way.
        /// </summary>
        public void AdviseSymbolListTransaction(int Id, object Fields, object FieldValues) {
            string[] fieldsAsStringArray = (string[])Fields;
            string[] fieldValsAsStringArray = (string[])FieldValues;

            try {
                lock (m_addSymbolLocker) {
                    m_addSymbolImplementator.Pattern = (string)fieldValsAsStringArray.GetValue(Array.IndexOf(fieldsAsStringArray, SL_SYMBOL));
                    m_addSymbolImplementator.SelectCategory((string)fieldValsAsStringArray.GetValue(Array.IndexOf(fieldsAsStringArray, SL_CATEGORY)));
                    m_addSymbolImplementator.SelectExch((string)fieldValsAsStringArray.GetValue(Array.IndexOf(fieldsAsStringArray, SL_EXCH)));

                    // The id is recorded before SearchImpl runs, so it is already in place while
                    // the search proceeds.
                    m_symbolTransID = Id;

                    m_addSymbolImplementator.SearchImpl();
                }
            } catch (Exception) {
                m_sym_list_sink.StatusChanged(Id, (int)ESymbolListState.slAborted, "No Symbols");
            }
        }

        /// <summary>
        /// These empty bodies return normally; in this class a negative answer comes only from a
        /// thrown COMException, as in the two members below.
        /// </summary>
        void TTDataFeedInterop.ItsSymbolListSupplier.UnadviseSymbolListTransaction(int Id) { }

        void TTDataFeedInterop.ItsSymbolListSupplier.IsAllSymbolsLookupSupported(string Category) { }

        void TTDataFeedInterop.ItsSymbolListSupplier.IsFilterFieldSupported(string Category, string Field) { }

        void TTDataFeedInterop.ItsSymbolListSupplier.IsFilterSupported(string Category, object Fields) { }

        void TTDataFeedInterop.ItsSymbolListSupplier.IsMaskLookupSupported(string Category) { }

        void TTDataFeedInterop.ItsSymbolListSupplier.IsShortSymbolNames(string _Category) {
            throw new COMException("", 1);
        }

        void TTDataFeedInterop.ItsSymbolListSupplier.IsSymbolCategorySupported(string _Category) {
            if (-1 == supported_categories.IndexOf(_Category)) {
                throw new COMException("", 1);
            }
        }

        /// <summary>
        /// Matches the scale exactly by decimal equality. Any value not listed, such as 0.2, falls
        /// through to ps_Whole, the same code that 1 maps to.
        /// </summary>
        PriceScaleCodes _2PS_(decimal priceScale) {
            if (10000 == priceScale) return PriceScaleCodes.ps0;
            if (1000 == priceScale) return PriceScaleCodes.ps_Thousands;
            if (100 == priceScale) return PriceScaleCodes.ps_C;
            if (10 == priceScale) return PriceScaleCodes.ps_Dec;
            if (1 == priceScale) return PriceScaleCodes.ps_Whole;
            if (0.5M == priceScale) return PriceScaleCodes.ps_Half;
            if (0.25M == priceScale) return PriceScaleCodes.ps_Quarter;
            if (0.125M == priceScale) return PriceScaleCodes.ps_Eighth;
            if (0.1M == priceScale) return PriceScaleCodes.ps_Tenth;
            if (0.0625M == priceScale) return PriceScaleCodes.ps_Sixteenth;
            if (0.03125M == priceScale) return PriceScaleCodes.ps_ThirtySecond;
            if (0.015625M == priceScale) return PriceScaleCodes.ps_SixtyFourth;
            if (0.01M == priceScale) return PriceScaleCodes.ps_Price_0_01;
            if (0.001M == priceScale) return PriceScaleCodes.ps_Price_0_001;
            if (0.0001M == priceScale) return PriceScaleCodes.ps_Price_0_0001;
            if (0.00001M == priceScale) return PriceScaleCodes.ps_Price_0_00001;
            if (0.000001M == priceScale) return PriceScaleCodes.ps_Price_0_000001;
            if (0.0078125M == priceScale) return PriceScaleCodes.ps_Price_16_ths_of_32nds;
            if (0.003773584905660377358490566M == priceScale) return PriceScaleCodes.ps_Price_OANDA_Style;
            return PriceScaleCodes.ps_Whole;
        }

        /// <summary>
        /// Makes sure a connection is started, then queues the pattern on the same input queue that
        /// carries DOM requests.
        /// </summary>
        private void search_symbols(string pattern) {
            NeedStartConnect();
            m_inputQueue.Enqueue(new SearchRequest(pattern));
        }

        private void advise_sync() {
            advise_impl();
        }

        private void unadvise_sync() {
            unadvise_impl();
        }

        /// <summary>
        /// Runs unadvise_impl through delegate BeginInvoke on a thread-pool thread and returns to
        /// the caller at once.
        /// </summary>
        private void unadvise_async() {
            async_task task = new async_task(unadvise_impl);
            task.BeginInvoke(null, null);
        }

        #endregion ItsSupplierListenerSupplier
    }
}
