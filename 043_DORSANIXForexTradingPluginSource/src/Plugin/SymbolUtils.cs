/*
 * Converts instrument and market-data values into the MTPA symbol and price-type structures.
 * MTPA_MCSymbolInfo2FromInstrument copies the instrument's fields and maps its asset string
 * through GetCategoryFromAsset. DefaultMCSymbol builds a symbol from just a name, using unit
 * values. MCTickType maps a bid, offer or last-trade field to the matching real-time price type.
 */
using System;
using System.Linq;
using ATPluginInterfaceInterop;
using LMAX.Common;

namespace LMAX.TradingPlugin
{
    public struct SymbolUtils
    {
        public static MTPA_MCSymbolCategories GetCategoryFromAsset(string Asset)
        {
            // The string match is case-sensitive, so "currency" in lower case throws. COMMODITY
            // and RATE both map to Commodities; INDEX maps to HardAssets and CURRENCY to
            // Unspecified.
            switch (Asset)
            {
                case "COMMODITY":
                case "RATE":
                    return MTPA_MCSymbolCategories.MTPA_MCSYMCAT_Commodities;
                case "INDEX":
                    return MTPA_MCSymbolCategories.MTPA_MCSYMCAT_HardAssets; 
                case "CURRENCY":
                    return MTPA_MCSymbolCategories.MTPA_MCSYMCAT_Unspecified;
            }
            throw new Exception("Unsupported Symbol Category");
        }

        public static MTPA_MCSymbolInfo2 MTPA_MCSymbolInfo2FromInstrument(Instrument instr)
        {
            // Option fields (PutOrCall, StrikePrice) are zeroed and SymbolExpiry is a default
            // DateTime. An unknown Asset string throws here through GetCategoryFromAsset.
            return new MTPA_MCSymbolInfo2()
            {
                SymbolName = instr.Name,
                SymbolRoot = instr.Root,
                BigPointValue = (double)Utils.MiniLotsQty(instr.Name, instr.BigPointValue, instr.LotSize),
                MinMove = instr.MinMove,
                PriceScale = (double)instr.PriceScale,
                PutOrCall = 0,
                StrikePrice = 0,
                SymbolCategory = GetCategoryFromAsset(instr.Asset),
                SymbolDescription = instr.Description,
                SymbolExchange = instr.Exchange,
                SymbolExpiry = new DateTime(),
                UnsupportedFields = unchecked((MTPA_SymbolFields)(-1))
            };
        }

        public static MTPA_RTPriceType MCTickType(LMAX.Common.FieldType type)
        {
            // Only Bid, Offer and LastTradedPrice are mapped; any other field type throws
            // ArgumentOutOfRangeException.
            switch (type)
            {
                case FieldType.Bid:
                    return MTPA_RTPriceType.MTPA_RT_BID;
                case FieldType.Offer:
                    return MTPA_RTPriceType.MTPA_RT_ASK;
                case FieldType.LastTradedPrice:
                    return MTPA_RTPriceType.MTPA_RT_LAST_SALE;
            }

            throw new ArgumentOutOfRangeException("type");
        }

        /// <summary>
        /// Build a default MC symbol from the given name
        /// </summary>
        public static MTPA_MCSymbolInfo2 DefaultMCSymbol(String name)
        {
            // The name fills SymbolName, SymbolRoot and SymbolDescription. BigPointValue, MinMove
            // and PriceScale are all 1, and the exchange is empty.
            return new MTPA_MCSymbolInfo2()
            {
                SymbolName = name,
                SymbolRoot = name,
                BigPointValue = 1,
                MinMove = 1,
                PriceScale = 1,
                PutOrCall = 0,
                StrikePrice = 0,
                SymbolCategory = MTPA_MCSymbolCategories.MTPA_MCSYMCAT_Unspecified,
                SymbolDescription = name,
                SymbolExchange = "",
                SymbolExpiry = new DateTime(),
                UnsupportedFields = unchecked((MTPA_SymbolFields)(-1))
            };
        }
    }
}
