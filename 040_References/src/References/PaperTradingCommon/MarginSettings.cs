/*
 * Holds one margin rate per symbol class (stocks, forex, futures) and picks the rate for a symbol
 * from its category. Also turns the settings to and from XML text, passing null through unchanged.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using ATPluginInterfaceInterop;

namespace PaperTrading {
    [Serializable]
    public class MarginSettings {
        /// <summary>
        /// Kept as decimal; MarginFor converts each rate to double on return, so very fine decimal
        /// fractions may round.
        /// </summary>
        public decimal StockMargin { get; set; }
        public decimal ForexMargin { get; set; }
        public decimal FuturesMargin { get; set; }

        public double MarginFor(MTPA_MCSymbolInfo2 info2) {
            // Cash, CFD and forex symbols share ForexMargin. For example, a CATEGORY_CFD symbol
            // with ForexMargin 0.05 gets 0.05.
            switch (info2.SymbolCategory) {
                case MTPA_MCSymbolCategories.CATEGORY_FUTURE:
                    return (double)FuturesMargin;
                case MTPA_MCSymbolCategories.CATEGORY_STOCK:
                    return (double)StockMargin;
                case MTPA_MCSymbolCategories.CATEGORY_CASH:
                case MTPA_MCSymbolCategories.CATEGORY_CFD:
                case MTPA_MCSymbolCategories.CATEGORY_FOREX:
                    return (double)ForexMargin;
                default:
                    // Every other category gets a fixed 1 that ignores all stored rates, so
                    // editing the settings never changes it.
                    return 1; // Indices, Future index and etc
            }
        }
    }

    public class MarginSettingsSerializer {
        public static string Serialize(MarginSettings Data) {
            if (Data == null)
                return null;
            // Index 0 is the serializer for the single type passed to FromTypes.
            var serializer = XmlSerializer.FromTypes(new Type[] { typeof(MarginSettings) })[0];
            using (var sw = new StringWriter()) {
                serializer.Serialize(sw, Data);
                return sw.ToString();
            }
        }

        public static MarginSettings Deserialize(string Data) {
            if (Data == null)
                return null;
            var serializer = XmlSerializer.FromTypes(new Type[] { typeof(MarginSettings) })[0];
            using (var sr = new StringReader(Data))
                return serializer.Deserialize(sr) as MarginSettings;
        }
    }
}
