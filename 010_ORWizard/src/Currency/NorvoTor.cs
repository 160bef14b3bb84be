/*
 * Numbers the known currencies, with NONE as 0 and fourteen currencies from USD at 1 to ZAR at 14;
 * COUNT is 15, and the uninitialized-import marker reuses that value.
 */
namespace NorvoTor
{
    public enum EtagTSCURRENCY
    {
        TS_CURRENCY_NONE = 0,
        TS_CURRENCY_USD = 1,
        TS_CURRENCY_EUR = 2,
        TS_CURRENCY_AUD = 3,
        TS_CURRENCY_GBP = 4,
        TS_CURRENCY_NZD = 5,
        TS_CURRENCY_CAD = 6,
        TS_CURRENCY_CHF = 7,
        TS_CURRENCY_HKD = 8,
        TS_CURRENCY_JPY = 9,
        TS_CURRENCY_NOK = 10,
        TS_CURRENCY_SEK = 11,
        TS_CURRENCY_SGD = 12,
        TS_CURRENCY_TRY = 13,
        TS_CURRENCY_ZAR = 14,
        TS_CURRENCY_COUNT = 15,
        TS_CURRENCY_QM_IMPORT_UNINITIALIZED = TS_CURRENCY_COUNT
    };
}
