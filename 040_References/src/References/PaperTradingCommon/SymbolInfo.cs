/*
 * Converts between symbol info and a pipe-separated string of name, category, exchange, currency,
 * big point value and price scale. asString writes all six fields; asStruct needs the first three
 * and fills missing trailing ones with defaults.
 */
using System;
using ATPluginInterfaceInterop;

namespace PaperTrading.Plugin {
    public static class SymbolInfo  {
		public static MTPA_MCSymbolInfo2 asStruct( this string SymbolName) {
			string str = SymbolName;
			string[] strArr = str.Split( new char[] { '|' });
			MTPA_MCSymbolCurrency currency = default(MTPA_MCSymbolCurrency);
			double BigPointValue = 1;
			double PriceScale = 0.0;
			// Fewer than three parts means the name, category or exchange is missing. For example,
			// "ABC|CATEGORY_STOCK|XCH" passes with the default currency, BigPointValue 1 and
			// PriceScale 0.
			if (strArr.Length < 3)
				throw new Exception("Invalid Symbol Hash!!! " + SymbolName);

			if (strArr.Length > 3)
				currency = (MTPA_MCSymbolCurrency)Enum.Parse(typeof(MTPA_MCSymbolCurrency), strArr[3]);
			if (strArr.Length > 4)
				BigPointValue = double.Parse(strArr[4]);
			if (strArr.Length > 5)
				PriceScale = double.Parse(strArr[5]);

			return new MTPA_MCSymbolInfo2 {
				SymbolName = strArr[0],
				SymbolCategory = (MTPA_MCSymbolCategories)Enum.Parse(typeof(MTPA_MCSymbolCategories), strArr[1]),
				SymbolExchange = strArr[2],
				SymbolCurrency = currency,
				BigPointValue = BigPointValue,
				PriceScale = PriceScale,
				UnsupportedFields = (MTPA_SymbolFields)489
			};
		}

		public static string asString( this MTPA_MCSymbolInfo2 SymbolInfo) {
			string str = SymbolInfo.SymbolName;
			str += '|' + SymbolInfo.SymbolCategory.ToString();
			str += '|' + SymbolInfo.SymbolExchange;
			str += '|' + SymbolInfo.SymbolCurrency.ToString();
			str += '|' + SymbolInfo.BigPointValue.ToString();
			str += '|' + SymbolInfo.PriceScale.ToString();
			return str;
		}//asString
    }
}
