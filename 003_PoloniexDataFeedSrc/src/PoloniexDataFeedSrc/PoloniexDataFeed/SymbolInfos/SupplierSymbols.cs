/*
 * Builds and serves the symbol catalogue for the POLONIEX exchange on demand. The first read of
 * either private dictionary property runs FillList. FillList asks the datafeed's market-data
 * service for the instrument names and adds each one with fixed defaults to two dictionaries keyed
 * by name: SymbolInfo objects built by SymbolInfoPack and SymbolTradeInfo records. The lookup,
 * search and listing methods all read through these properties. If the service reports an error,
 * the dictionaries stay null, the message is logged, and the next read tries the fetch again.
 */
using IxteTo.DataFeeds;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using PoloniexDataFeed;

namespace IxteTo.SymbolInfos
{
    /// <summary>
    /// Trade parameters for one symbol, filled in by AddSymbolInfo. ToString formats the name, the
    /// minimum movement and the price-scale text for display.
    /// </summary>
    public class SymbolTradeInfo
    {
        public string m_Symbol;
        public SymbolCategory m_Category;
        // min tick
        public double m_MinTick;
        // base price
        public double m_BasePrice;
        public double m_minMovement;
        // price scale
        public PriceScaleCodes m_priceScale;
        public override string ToString()
        {
            return string.Format("Name: {0}, Asset: CURRENCY, MinMove: {1}, PriceScale: {2}"
                , m_Symbol, m_minMovement, PriceScaleCodes2String.ToString(m_priceScale));
        }
        private string RegMain = PoloniexDataFeed.Properties.Resources.RegMain + "\\VolumeFactor";
    }

    public class SupplierSymbols
    {
        private PoloniexDataFeed.CPoloniexDataFeed _datafeed;

        private const string SL_EXCHANGE = "POLONIEX";

        private const string SL_ALLSYMBOLS = "*";

        private Dictionary<string, SymbolInfo> _m_Symbols;
        private Dictionary<string, SymbolTradeInfo> _m_SymbolTradeInfos;

        public SupplierSymbols(PoloniexDataFeed.CPoloniexDataFeed datafeed)
        {
            _datafeed = datafeed;
        }

        public static string GetExchangeName()
        {
            return SL_EXCHANGE;
        }

        /// <summary>
        /// Reading the property can trigger the fetch. The result is false while the list cannot be
        /// loaded.
        /// </summary>
        public bool IsContainsSymbol(string Symbol)
        {
            return (M_SymbolTradeInfos != null) && (M_SymbolTradeInfos.ContainsKey(Symbol));
        }

        public SymbolInfo GetInfo(string Symbol)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name, so callers
            // should check IsContainsSymbol first.
            return (M_Symbols[Symbol]);
        }

        public SymbolTradeInfo GetTradeInfo(string Symbol)
        {
            return ((SymbolTradeInfo)M_SymbolTradeInfos[Symbol]);
        }

        private Dictionary<string, SymbolInfo> M_Symbols
        {
            get
            {
                // FillList creates both dictionaries together, so reading either property loads
                // both of them.
                if (null == _m_Symbols)
                {
                    FillList();
                }

                return (_m_Symbols);
            }
        }

        private Dictionary<string, SymbolTradeInfo> M_SymbolTradeInfos
        {
            get
            {
                if (null == _m_SymbolTradeInfos)
                {
                    FillList();
                }

                return (_m_SymbolTradeInfos);
            }
        }

        public SymbolInfo[] Find(string Symbol, string Exchange, SymbolCategory Category)
        {
            // Matches are keyed by symbol name, so each symbol appears at most once. The result
            // follows Hashtable order and is not sorted.
            System.Collections.Hashtable MatchingSymbols = new System.Collections.Hashtable();

            if (M_Symbols != null)
            {
                foreach (string Key in M_Symbols.Keys)
                {
                    SymbolInfo CurrSI = GetInfo(Key);
                    SymbolTradeInfo CurrTSI = GetTradeInfo(Key);
                    // A symbol is returned only when its name matches and its trade-info category
                    // equals Category exactly.
                    if ((IsEqName(Symbol, Key)) &&
                        (Category == CurrTSI.m_Category)
                        )
                    {
                        MatchingSymbols[Key] = CurrSI;
                    }
                }
            }

            SymbolInfo[] Res = new SymbolInfo[MatchingSymbols.Count];
            MatchingSymbols.Values.CopyTo(Res, 0);

            return Res;
        }

        public SymbolTradeInfo[] GetAllSymbols()
        {
            if (null != M_SymbolTradeInfos)
            {
                // The values are copied into a new array, so callers cannot change the stored
                // dictionary through it.
                SymbolTradeInfo[] Res = new SymbolTradeInfo[M_SymbolTradeInfos.Values.Count];
                M_SymbolTradeInfos.Values.CopyTo(Res, 0);
                return (Res);
            }
            else
            {
                // This branch is taken when the instrument list could not be loaded.
                return new SymbolTradeInfo[0];
            }
        }

        static private bool IsEqName(string s, string symbol)
        {
            // "*" matches everything. Otherwise the test is a case-insensitive substring match, so
            // "btc" matches both "USDT_BTC" and "BTC_ETH".
            return ((SL_ALLSYMBOLS == s) || (symbol.ToUpperInvariant().Contains(s.ToUpperInvariant())));
        }

        /// <summary>
        /// Writes both dictionaries under the same name, which keeps their key sets equal. A
        /// repeated name overwrites the earlier entries, so the last values win. FillList creates
        /// the dictionaries before it calls this method.
        /// </summary>
        private void AddSymbolInfo(
            string _name,
            SymbolCategory _cat,
            string _root,
            string _description,
            string _exchange,
            System.DateTime _exp_date,
            string _currency,
            PriceScaleCodes _priceScale,
            double _pointValue,
            double _minMovement,
            double _minTick,
            double _base_price)
        {
            M_Symbols[_name] = SymbolInfoPack.CreateSymbolInfo(
                _name,
                _cat,
                _root,
                _description,
                _exchange,
                _exp_date,
                _currency,
                _priceScale,
                _pointValue,
                _minMovement);

            SymbolTradeInfo STI = new SymbolTradeInfo();
            STI.m_Symbol = _name;
            STI.m_Category = _cat;
            STI.m_MinTick = _minTick;
            STI.m_BasePrice = _base_price;
            STI.m_priceScale = _priceScale;
            STI.m_minMovement = _minMovement;

            // save SymbolTradeInfo structure
            M_SymbolTradeInfos[_name] = STI;
        }

        private void FillList()
        {
            bool _bError = false;
            string _msg = "";

            string[] _pairs = _datafeed.Service.MarketData.InstrumentsList(out _bError, out _msg);

            // Both a false error flag and a non-null array are needed. An empty array still
            // creates two empty dictionaries, so no later fetch happens.
            if (!_bError && null != _pairs)
            {
                _m_Symbols = new Dictionary<string, SymbolInfo>();
                _m_SymbolTradeInfos = new Dictionary<string, SymbolTradeInfo>();

                foreach (var _pair in _pairs)
                {
                    // The pair string serves as name, root and description. Every pair gets the
                    // same values: USD currency, real8 tick scale, a minimum tick of 1e-8 and the
                    // current time as expiration.
                    AddSymbolInfo(_pair,
                        SymbolCategory.SC_CRYPTOCCY,
                        _pair,
                        _pair,
                        GetExchangeName(),
                        System.DateTime.Now,
                        "USD",
                        PriceScaleCodes.PSC_TICK_REAL8,
                        1.0,
                        1.0,
                        0.00000001,
                        1.0);
                }
            }
            else
            {
                string strMsg = string.Format("Error Get Symbols. Message: {0}", _msg);

                // The failure goes both to the datafeed's log and to the trace listeners.
                _datafeed.LogText(strMsg);

                Trace.TraceError(strMsg);
            }
        }
    }
}
