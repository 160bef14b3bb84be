/*
 * Defines a currency enum and helpers that convert between its values, three-letter names and
 * display symbols. ToString and ToCode map each value to text, and ToCurrencyByName and
 * ToCurrencyByCode reverse those maps by scanning every enum value. ToCodeByName works on names
 * directly and also accepts aliases that have no enum member. Every helper throws on input that it
 * does not recognise.
 */
using System;

using System.Windows;
using System.Windows.Controls;




using System.Runtime.CompilerServices;

namespace NorvoTor
{
    public enum EtagTSCURRENCY
    {
        /// <summary>
        /// Enum.GetValues sorts by unsigned value, so -1 is listed after all the other members in
        /// the reverse lookups.
        /// </summary>
        TS_CURRENCY_NONE = -1,
        TS_CURRENCY_USD = 0,
        TS_CURRENCY_EUR = 1,
        TS_CURRENCY_AUD = 2,
        TS_CURRENCY_GBP = 3,
        TS_CURRENCY_NZD = 4,
        TS_CURRENCY_CAD = 5,
        TS_CURRENCY_CHF = 6,
        TS_CURRENCY_HKD = 7,
        TS_CURRENCY_JPY = 8,
        TS_CURRENCY_NOK = 9,
        TS_CURRENCY_SEK = 10,
        TS_CURRENCY_SGD = 11,
        TS_CURRENCY_TRY = 12,
        TS_CURRENCY_ZAR = 13,
        /// <summary>
        /// The currencies stop at 13, so 14 and 15 have no member; if either is cast to the enum,
        /// ToString and ToCode throw.
        /// </summary>
        TS_CURRENCY_COUNT = 16,
    }

    public class EtagTSCURRENCYHelper
    {
        public static string ToString(EtagTSCURRENCY type)
        {
            switch (type)
            {
                case EtagTSCURRENCY.TS_CURRENCY_NONE:
                    return "None";
                case EtagTSCURRENCY.TS_CURRENCY_USD:
                    return "USD";
                case EtagTSCURRENCY.TS_CURRENCY_EUR:
                    return "EUR";
                case EtagTSCURRENCY.TS_CURRENCY_AUD:
                    return "AUD";
                case EtagTSCURRENCY.TS_CURRENCY_GBP:
                    return "GBP";
                case EtagTSCURRENCY.TS_CURRENCY_NZD:
                    return "NZD";
                case EtagTSCURRENCY.TS_CURRENCY_CAD:
                    return "CAD";
                case EtagTSCURRENCY.TS_CURRENCY_CHF:
                    return "CHF";
                case EtagTSCURRENCY.TS_CURRENCY_HKD:
                    return "HKD";
                case EtagTSCURRENCY.TS_CURRENCY_JPY:
                    return "JPY";
                case EtagTSCURRENCY.TS_CURRENCY_NOK:
                    return "NOK";
                case EtagTSCURRENCY.TS_CURRENCY_SEK:
                    return "SEK";
                case EtagTSCURRENCY.TS_CURRENCY_SGD:
                    return "SGD";
                case EtagTSCURRENCY.TS_CURRENCY_TRY:
                    return "TRY";
                case EtagTSCURRENCY.TS_CURRENCY_ZAR:
                    return "ZAR";
                case EtagTSCURRENCY.TS_CURRENCY_COUNT:
                    return "COUNT";
                default:
                    // Reached by any value outside the declared members, for example
                    // (EtagTSCURRENCY)14.
                    throw new Exception("EtagTSCURRENCY Uknown");
            }
        }

        /// <summary>
        /// Several members share a symbol: USD, AUD and NZD all give "$", and NOK and SEK both give
        /// "kr".
        /// </summary>
        public static string ToCode(EtagTSCURRENCY type)
        {
            switch (type)
            {
                case EtagTSCURRENCY.TS_CURRENCY_NONE:
                    return "¤";
                case EtagTSCURRENCY.TS_CURRENCY_USD:
                    return "$";
                case EtagTSCURRENCY.TS_CURRENCY_EUR:
                    return "€";
                case EtagTSCURRENCY.TS_CURRENCY_AUD:
                    return "$";
                case EtagTSCURRENCY.TS_CURRENCY_GBP:
                    return "£";
                case EtagTSCURRENCY.TS_CURRENCY_NZD:
                    return "$";
                case EtagTSCURRENCY.TS_CURRENCY_CAD:
                    return "C$";
                case EtagTSCURRENCY.TS_CURRENCY_CHF:
                    return "Fr.";
                case EtagTSCURRENCY.TS_CURRENCY_HKD:
                    return "HK$";
                case EtagTSCURRENCY.TS_CURRENCY_JPY:
                    return "¥";
                case EtagTSCURRENCY.TS_CURRENCY_NOK:
                    return "kr";
                case EtagTSCURRENCY.TS_CURRENCY_SEK:
                    return "kr";
                case EtagTSCURRENCY.TS_CURRENCY_SGD:
                    return "S$";
                case EtagTSCURRENCY.TS_CURRENCY_TRY:
                    // TRY returns its name instead of a symbol, so ToCurrencyByCode("TRY") maps
                    // back to it.
                    return "TRY";
                case EtagTSCURRENCY.TS_CURRENCY_ZAR:
                    return "R";
                case EtagTSCURRENCY.TS_CURRENCY_COUNT:
                    return "COUNT";
                default:
                    throw new Exception("EtagTSCURRENCY Uknown");
            }
        }

        /// <summary>
        /// Accepts aliases such as YEN, STG, SWF and SFR, and names such as MXN, KRW, DKK and RUB
        /// that have no enum member. A null name falls to the default and throws.
        /// </summary>
        public static string ToCodeByName(string name)
        {
            switch (name)
            {
                case "None":
                    return "¤";
                case "USD":
                    return "$";
                case "EUR":
                    return "€";
                case "JPY":
                    return "¥";
                case "YEN":
                    return "¥";
                case "GBP":
                    return "£";
                case "STG":
                    return "£";
                case "CHF":
                    return "Fr.";
                case "SWF":
                    return "Fr.";
                case "SFR":
                    return "Fr.";
                case "AUD":
                    return "$";
                case "CAD":
                    return "C$";
                case "SEK":
                    return "kr";
                case "HKD":
                    return "HK$";
                case "NOK":
                    return "kr";
                case "NZD":
                    return "$";
                case "MXN":
                    return "Mex$";
                case "SGD":
                    return "S$";
                case "KRW":
                    return "₩";
                case "ZAR":
                    return "R";
                case "DKK":
                    return "kr";
                case "RUB":
                    return "р.";
                case "RUR":
                    return "р.";
                case "TRY":
                    return "TRY";
                case "COUNT":
                    return "COUNT";
                default:
                    throw new Exception("EtagTSCURRENCY Uknown");
            }
        }

        public static EtagTSCURRENCY ToCurrencyByName(string name)
        {
            EtagTSCURRENCY result = EtagTSCURRENCY.TS_CURRENCY_NONE;
            // The found flag is needed because the starting result, NONE, is also a valid match
            // for "None".
            bool found = false;

            foreach (EtagTSCURRENCY each in Enum.GetValues(typeof(EtagTSCURRENCY)))
            {
                // The comparison is exact and case-sensitive, so "usd" throws.
                if (ToString(each) == name)
                {
                    result = each;
                    found = true;
                    break;
                }
            }

            if (!found) throw new Exception("EtagTSCURRENCY Uknown");

            return result;
        }

        public static EtagTSCURRENCY ToCurrencyByCode(string code)
        {
            EtagTSCURRENCY result = EtagTSCURRENCY.TS_CURRENCY_NONE;
            bool found = false;

            foreach (EtagTSCURRENCY each in Enum.GetValues(typeof(EtagTSCURRENCY)))
            {
                // The first match in value order wins: "$" gives USD (0) and not AUD (2), and "kr"
                // gives NOK (9) and not SEK (10).
                if (ToCode(each) == code)
                {
                    result = each;
                    found = true;
                    break;
                }
            }

            if (!found) throw new Exception("EtagTSCURRENCY Uknown");

            return result;
        }

        public static int Max()
        {
            // Starting at 0 means NONE (-1) can never be the maximum. With the current members the
            // result is 16, the value of COUNT, and not 13.
            int max = 0;

            foreach (EtagTSCURRENCY each in Enum.GetValues(typeof(EtagTSCURRENCY)))
            {
                if (max < (int)each) max = (int)each;
            }

            return max;
        }
    }
}
