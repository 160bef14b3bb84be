/*
 * Defines symbol categories and a fixed-layout record of symbol details for passing to or from
 * native code. The enum numbers the kinds of instrument, and the struct holds text fields as
 * fixed-length byte buffers plus numeric price settings.
 */
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    public enum SymbolCategory
    {
        eSC_FUTURE = 0,
        eSC_FUTUREOPTION,
        eSC_STOCK,
        eSC_STOCKOPTION,
        eSC_INDEX,
        eSC_CURROPTION,
        eSC_MUTUALFUND,
        eSC_MONEYMKTFUND,
        eSC_INDEXOPTION,
        eSC_CASH,
        eSC_BOND,
        eSC_SPREAD,
        eSC_FOREX,
        /// <summary>
        /// The numbering skips 13 and jumps from 14 to 18, so these values are set explicitly
        /// rather than continuing from eSC_FOREX (12).
        /// </summary>
        eSC_COMPOSITE = 14,
        eSC_CUSTOM_FUTURES = 18,

        /// <summary>
        /// These aliases share values with the eSC_ names, so Futures equals eSC_FUTURE (0) and
        /// Equities equals eSC_STOCK (2).
        /// </summary>
        Futures = eSC_FUTURE, Equities = eSC_STOCK,
    }

    /// <summary>
    /// Pack = 1 places every field straight after the previous one with no padding, so double
    /// fields such as strike can sit at unaligned offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public unsafe struct SymbolInfo
    {
        public fixed sbyte root[32];
        public fixed sbyte description[80];
        public fixed sbyte secType[10];
        public fixed sbyte expiry[32];
        public fixed sbyte interval[32];
        public double strike;
        public fixed sbyte option_type[16];
        public fixed sbyte exchange[32];
        public fixed sbyte currency[10];
        public fixed sbyte symbol_name[32];
        public fixed sbyte market_name[32];
        /// <summary>
        /// Held as raw bytes with no text or structure applied here.
        /// </summary>
        public fixed byte __sessions[396];
        public int priceScale;
        public double pointValue;
        public double minMovement;
        public int dailyLimit;
        public fixed sbyte scusip[15];
        public fixed sbyte country[16];
    }
}
