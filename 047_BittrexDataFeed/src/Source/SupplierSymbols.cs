/*
 * Keeps a catalogue of exchange symbols that is loaded from the feed's market-data service the
 * first time either dictionary property is read. FillList builds both dictionaries in one pass,
 * one SymbolInfo and one SymbolTradeInfo per instrument name, so the same key works in both. Find
 * filters by the '*' wildcard or a case-insensitive substring, together with category. If loading
 * fails, the dictionaries stay null, the error is logged, and the next property read tries again.
 */
namespace IxteTo.SymbolInfos
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using IxteTo.DataFeeds;
    using System.Linq;

    

    public class SymbolTradeInfo
    {
        private string RegMain = BittrexDataFeed.Properties.Resources.RegMain + @"\VolumeFactor";
        public string m_Symbol;
        public SymbolCategory m_Category;
        public double m_MinTick;
        public double m_BasePrice;
        public double m_minMovement;
        public PriceScaleCodes m_priceScale;

        public override string ToString()
        {
            // Always reports the asset as CURRENCY, whatever m_Category holds.
            return string.Format("Name: {0}, Asset: CURRENCY, MinMove: {1}, PriceScale: {2}",
                   m_Symbol,
                   m_minMovement,
                   PriceScaleCodes2String.ToString(m_priceScale));
        }
    }

    public class SupplierSymbols
    {
        const string SL_EXCHANGE = "BITTREX";
        const string SL_ALLSYMBOLS = "*";

        Dictionary<string, SymbolInfo> _m_Symbols;
        Dictionary<string, SymbolTradeInfo> _m_SymbolTradeInfos;

        BittrexDataFeed.CBittrexDataFeed _datafeed;

        public SupplierSymbols(BittrexDataFeed.CBittrexDataFeed datafeed)
        {
            _datafeed = datafeed;
        }

        public static string GetExchangeName()
        {
            return SL_EXCHANGE;
        }

        public bool IsContainsSymbol(string Symbol)
        {
            // Reading the property may trigger the first load; if loading failed it is null, which
            // gives false rather than an exception.
            if (M_SymbolTradeInfos != null && M_SymbolTradeInfos.ContainsKey(Symbol))
            {
                return true;
            }

            return false;
        }

        public SymbolInfo GetInfo(string Symbol)
        {
            // Indexes directly, so an unknown symbol throws KeyNotFoundException; IsContainsSymbol
            // is the check that does not throw.
            return M_Symbols[Symbol];
        }

        public SymbolTradeInfo GetTradeInfo(string Symbol)
        {
            return M_SymbolTradeInfos[Symbol];
        }

        public SymbolInfo[] Find(string Symbol, string Exchange, SymbolCategory Category)
        {
            // Values come out of the Hashtable in no set order, so the returned array is unsorted.
            Hashtable table = new Hashtable();
            if (M_Symbols != null)
            {
                // Find in Stock data
                foreach (string key in M_Symbols.Keys)
                {
                    SymbolInfo info = GetInfo(key);
                    SymbolTradeInfo tradeInfo = GetTradeInfo(key);

                    // Example: Symbol "eth" matches both "BTC-ETH" and "ETH-USDT", but a key is
                    // kept only if its stored category equals Category. FillList stores every
                    // symbol as CryptoData.
                    if (IsEqName(Symbol, key) && Category == tradeInfo.m_Category)
                    {
                        table[key] = info;
                    }
                }
            }

            // return result
            SymbolInfo[] infoArray = new SymbolInfo[table.Count];
            table.Values.CopyTo(infoArray, 0);
            return infoArray;
        }

        public SymbolTradeInfo[] GetAllSymbols()
        {
            if (M_SymbolTradeInfos != null)
            {
                // Copies the values, so callers get a snapshot array rather than the live
                // dictionary.
                SymbolTradeInfo[] array = new SymbolTradeInfo[M_SymbolTradeInfos.Values.Count];
                M_SymbolTradeInfos.Values.CopyTo(array, 0);
                return array;
            }

            return new SymbolTradeInfo[0];
        }

        private static bool IsEqName(string s, string symbol)
        {
            // "*" matches everything. Otherwise s must occur inside symbol, ignoring case, so an
            // empty s also matches every symbol.
            return ((SL_ALLSYMBOLS == s) ||
                    (symbol.ToUpperInvariant().Contains(s.ToUpperInvariant())));
        }

        // facility for internal storage
        private void AddSymbolInfo(
           string _name,
           SymbolCategory _cat,
           string _root,
           string _description,
           string _exchange,
           DateTime _exp_date,
           string _currency,
           PriceScaleCodes _priceScale,
           double _pointValue,
           double _minMovement,
           double _minTick,
           double _base_price)
        {
            // Assignment overwrites any entry with the same name in both dictionaries, so a
            // duplicate in the instrument list keeps only its last values.
            M_Symbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);

            SymbolTradeInfo tradeInfo = new SymbolTradeInfo();
            tradeInfo.m_Symbol = _name;
            tradeInfo.m_Category = _cat;
            tradeInfo.m_MinTick = _minTick;
            tradeInfo.m_BasePrice = _base_price;
            tradeInfo.m_priceScale = _priceScale;
            tradeInfo.m_minMovement = _minMovement;

            M_SymbolTradeInfos[_name] = tradeInfo;
        }

        /// <summary>
        /// Fill List of symbols
        /// </summary>
        void FillList()
        {
            bool isError = false;
            string errorText = "";

            // On failure or a null list, neither dictionary is touched.
            string[] symbols = _datafeed.Service.MarketData.InstrumentsList(out isError, out errorText);

            if(!isError && symbols != null)
            {
                // Both dictionaries are created and filled together, so they hold the same set of
                // keys.
                _m_Symbols = new Dictionary<string, SymbolInfo>();
                _m_SymbolTradeInfos = new Dictionary<string, SymbolTradeInfo>();

                foreach(string symbol in symbols)
                {
                    // Each instrument gets the same defaults: the name serves as root and
                    // description, the expiry is the load time, the currency is USD with eight
                    // decimal places, minimum movement and base price are 1.0, and the minimum
                    // tick is 10E-9, that is 1e-8.
                    AddSymbolInfo(
                        symbol,
                        SymbolCategory.CryptoData,
                        symbol,
                        symbol,
                        SupplierSymbols.GetExchangeName(),
                        DateTime.Now,
                        "USD",
                        PriceScaleCodes.DecimalFraction8,
                        1,
                        1.0,
                        10E-9,
                        1.0);

                }
            }
            else
            {
                // The message goes to the feed's own log and to the System.Diagnostics trace
                // listeners.
                string msg = string.Format("Error Get Symbols. Message: {0}", errorText);
                _datafeed.LogText(msg);
                System.Diagnostics.Trace.TraceError(msg);
            }
        }

        /// <summary>
        /// The first read calls FillList, which fills this dictionary and the trade dictionary at
        /// once; it still returns null when loading failed.
        /// </summary>
        Dictionary<string, SymbolInfo> M_Symbols
        {
            get
            {
                if (_m_Symbols == null)
                {
                    FillList();
                }
 
                return _m_Symbols;
            }
        }

        /// <summary>
        /// Shares FillList with M_Symbols, so whichever property is read first loads both.
        /// </summary>
        Dictionary<string, SymbolTradeInfo> M_SymbolTradeInfos
        {
            
            get
            {
                if (_m_SymbolTradeInfos == null)
                {
                    FillList();
                }

                return _m_SymbolTradeInfos;
            }
        }
    }
}
