/*
 * Converts trading-symbol records to and from a pipe-separated identifier string, and builds
 * quote-feed symbol codes from broker symbols. MakeMCSymbolID writes category, exchange, name,
 * expiry, BigPointValue and root in that order. The two parse methods read that layout back, and
 * MakeMCSymbolInfo2 also accepts a longer layout with more than six fields. StringConvert2MCSymbol
 * puts a static cache in front of MakeMCSymbolInfo2. ParseWashSymbol picks an overseas or Taiwan
 * format by exchange and hands the TAIFEX case to GetTwFutSymbolID.
 */
namespace FENBEREL
{
    using System;
    using System.Collections.Generic;
   
    using ATPluginInterface;
    public class FENBERELTools
    {
        /// <summary>
        /// Cache for StringConvert2MCSymbol, keyed by the exact input string and shared by every
        /// caller; nothing in this class ever removes an entry.
        /// </summary>
        private static SortedDictionary<string, MTPA_MCSymbolInfo2> MCSymbolInfo2List = new SortedDictionary<string, MTPA_MCSymbolInfo2>();

        //月份對照表
        public enum RFSymbolMonth
        {
            /// <summary>
            /// Month letters in calendar order, so F is 1 and Z is 12; ParseWashSymbol looks up the
            /// letter with Enum.GetName on the month number.
            /// </summary>
            F = 1,
            G,
            H,
            J,
            K,
            M,
            N,
            Q,
            U,
            V,
            X,
            Z
        }

        /// <summary>
        /// 將商品(FENBEREL_MCSymbolInfo)，轉換成唯一字串
        /// </summary>
        /// <param name="MCSymbolInfo">商品</param>
        /// <returns>唯一識別字串</returns>
        public static string MakeMCSymbolID(ref MTPA_MCSymbolInfo MCSymbolInfo)
        {
            // A null or empty name yields an empty ID before any conversion is done.
            if (string.IsNullOrEmpty(MCSymbolInfo.SymbolName))
                return string.Empty;

            // Widening to the second record type sets BigPointValue to 1.0, so IDs built through
            // this overload carry "1" in the fifth field.
            MTPA_MCSymbolInfo2 MCSymbolInfo2 = _MCSymbolInfo1Convert2(MCSymbolInfo);
            return MakeMCSymbolID(ref MCSymbolInfo2);
        }

        public static string MakeMCSymbolID(ref MTPA_MCSymbolInfo2 MCSymbolInfo2)
        {
            if (string.IsNullOrEmpty(MCSymbolInfo2.SymbolName))
                return string.Empty;

            // The fields are joined as category number|exchange|name|expiry as
            // yyyy/MM/dd|BigPointValue|root; the '/' in the date pattern is replaced by the
            // current culture's date separator.
            return string.Format("{0}|{1}|{2}|{3:yyyy/MM/dd}|{4}|{5}",
                (int)MCSymbolInfo2.SymbolCategory,
                MCSymbolInfo2.SymbolExchange,
                MCSymbolInfo2.SymbolName,
                MCSymbolInfo2.SymbolExpiry,
                MCSymbolInfo2.BigPointValue,
                MCSymbolInfo2.SymbolRoot);
        }


        /// <summary>
        /// 將唯一字串，轉換成商品
        /// </summary>
        /// <param name="MCSymbolInfo">商品</param>
        /// <param name="value">唯一識別字串</param>
        /// <returns></returns>
        public static bool MakeMCSymbolInfo(ref MTPA_MCSymbolInfo MCSymbolInfo, string value)
        {
            // The while loop serves as a breakable block: each failed check breaks to the shared
            // failure path, and a complete pass returns true.
            while (!string.IsNullOrEmpty(value))
            {
                string[] rStrings = value.Split('|');
                // At least category, exchange, name and expiry are required; the fifth field,
                // BigPointValue, is not read into this record type.
                if (rStrings.Length < 4)
                    break;

                int _value;
                if (!int.TryParse(rStrings[0], out _value))
                    break;

                MCSymbolInfo.SymbolCategory = (MTPA_MCSymbolCategories)_value;
                MCSymbolInfo.SymbolExchange = rStrings[1];
                MCSymbolInfo.SymbolName = rStrings[2];
                if (!DateTime.TryParse(rStrings[3], out MCSymbolInfo.SymbolExpiry))
                    break;

                // Root is optional and is taken only when a sixth field exists.
                if (rStrings.Length >= 6)
                    MCSymbolInfo.SymbolRoot = rStrings[5];

                return true;
            }

            // Failure is signalled by an empty SymbolName; fields assigned before the failing
            // check keep their new values.
            MCSymbolInfo.SymbolName = string.Empty;
            return false;
        }

        public static bool MakeMCSymbolInfo2(ref MTPA_MCSymbolInfo2 MCSymbolInfo2, string value)
        {
            while (!string.IsNullOrEmpty(value))
            {
                string[] rStrings = value.Split('|');
                if (rStrings.Length < 4)
                    break;

                int _value;
                if (!int.TryParse(rStrings[0], out _value))
                    break;

                MCSymbolInfo2.SymbolCategory = (MTPA_MCSymbolCategories)_value;
                MCSymbolInfo2.SymbolExchange = rStrings[1];

                //新版
                if (rStrings.Length > 6)
                {
                    // More than six fields selects the longer layout, where name, expiry and
                    // BigPointValue sit at indexes 4, 6 and 8, and no root is read.
                    try
                    {
                        MCSymbolInfo2.SymbolName = rStrings[4];
                        // double.TryParse writes 0 when it fails, so an unreadable value leaves
                        // BigPointValue at 0 rather than failing the parse.
                        double.TryParse(rStrings[8], out MCSymbolInfo2.BigPointValue);
                        if (!DateTime.TryParse(rStrings[6], out MCSymbolInfo2.SymbolExpiry))
                            break;
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown in this block is only logged; control then reaches
                        // return true with whatever fields were already set.
                        BaseImplFENBEREL.Writelog("ToolsFENBEREL.MakeMCSymbolInfo2 Erro:" + value + ",Exception:" + ex.Message);
                    }
                }
                else
                {
                    // Six or fewer fields follow the MakeMCSymbolID layout, so IDs produced there
                    // are read back through this branch.
                    MCSymbolInfo2.SymbolName = rStrings[2];
                    double.TryParse(rStrings[4], out MCSymbolInfo2.BigPointValue);
                    if (!DateTime.TryParse(rStrings[3], out MCSymbolInfo2.SymbolExpiry))
                        break;

                    if (rStrings.Length >= 6)
                        MCSymbolInfo2.SymbolRoot = rStrings[5];
                }
                

                return true;
            }

            MCSymbolInfo2.SymbolName = string.Empty;
            return false;
        }

        /// <summary>
        /// Copies the fields both record types share and fills the rest with fixed defaults:
        /// BigPointValue 1, MinMove 1, PriceScale 0.01, PutOrCall 0 and strike 0.
        /// </summary>
        private static MTPA_MCSymbolInfo2 _MCSymbolInfo1Convert2(MTPA_MCSymbolInfo _1)
        {
            MTPA_MCSymbolInfo2 _2 = new MTPA_MCSymbolInfo2();
            _2.SymbolName = _1.SymbolName;
            _2.SymbolCategory = _1.SymbolCategory;
            _2.SymbolDescription = _1.SymbolDescription;
            _2.SymbolExchange = _1.SymbolExchange;
            _2.SymbolExpiry = _1.SymbolExpiry;
            _2.SymbolRoot = _1.SymbolRoot;
            _2.BigPointValue = 1.0d;
            _2.MinMove = 1;
            _2.PriceScale = 0.01;
            _2.PutOrCall = 0;
            _2.StrikePrice = 0.0;
            return _2;

        }
        /// <summary>
        /// 判斷是否為股票類商品
        /// </summary>
        /// <param name="categories">商品類別</param>
        /// <returns></returns>
        public static bool IsStockCategory(MTPA_MCSymbolCategories categories)
        {

            // Stock, stock option and ETF count as stock-type; every other category returns false.
            switch (categories)
            {
                case MTPA_MCSymbolCategories.MTPA_SCTYPE_STOCK:
                case MTPA_MCSymbolCategories.MTPA_SCTYPE_STOCK_OPTION:
                case MTPA_MCSymbolCategories.MTPA_SCTYPE_ETF:
                    return true;
                default:
                    return false;
            }
        }

        public static MTPA_MCSymbolInfo2 StringConvert2MCSymbol(string symbolname)
        {
            MTPA_MCSymbolInfo2 MCSymbolInfo2 = new MTPA_MCSymbolInfo2();
            // A hit returns the cached record without parsing again.
            if (MCSymbolInfo2List.TryGetValue(symbolname, out MCSymbolInfo2))
            {
                return MCSymbolInfo2;
            }
            else
            {
                MCSymbolInfo2 = new MTPA_MCSymbolInfo2();
                // The parse result is not checked, so a string that fails to parse is cached as
                // well, as a record with an empty SymbolName, and later calls with that string
                // return it.
                MakeMCSymbolInfo2(ref MCSymbolInfo2, symbolname);
                MCSymbolInfo2List.Add(symbolname, MCSymbolInfo2);
                return MCSymbolInfo2;
            }
        }

        /// <summary>
        /// 清洗遠程報價商品碼
        /// </summary>
        /// <param name="symbol">原報價設定商品</param>
        /// <param name="exchange">商品交易所</param>
        /// <returns></returns>
        public static string ParseWashSymbol(string symbol, string exchange)
        {
            string outSymbol = string.Empty;
            // The SymbolID, Kind1, DeliveryYYYYMM1 and StrikePrice1 values used below come from
            // this BrokerSymbol built from the setting string.
            Fenvivia.BrokerSymbol bs = new Fenvivia.BrokerSymbol(symbol);
            //海外商品
            if (exchange != "TAIFEX" && exchange != "TAISE")
            {
                // Any exchange other than TAIFEX and TAISE gets root + month letter + two-digit
                // year: delivery 202503 gives year 25 and month 3 (H), so SymbolID CL becomes
                // CLH25; a month outside 1–12 has no enum name and is formatted as empty.
                int year = (bs.DeliveryYYYYMM1 / 100) % 100;
                int month = bs.DeliveryYYYYMM1 % 100;
                return string.Format("{0}{1}{2:D2}", bs.SymbolID, Enum.GetName(typeof(RFSymbolMonth), month), year);
                
            }
            else if (exchange == "TAIFEX")
            {
                // TAIFEX uses the Taiwan format with the strike truncated to an integer; TAISE
                // falls through and keeps the original string.
                return GetTwFutSymbolID(bs.SymbolID,bs.Kind1, bs.DeliveryYYYYMM1, (int)bs.StrikePrice1);

            }
            return symbol;
        }

        //構造查詢期货行情时候的查询代码
        public static string GetTwFutSymbolID(string symbid, Fenvivia.BrokerSymbolKind kind, int deliveryYYYYMM, int intStrikePrice)
        {
            
            int month = deliveryYYYYMM % 100;
            // A month outside 1–12 returns the root unchanged.
            if (month <= 0 || month > 12)
                return symbid;

            // Only the last digit of the year is kept: 202503 gives 5.
            int year = (deliveryYYYYMM / 100) % 10;

            switch (kind)
            {
                case Fenvivia.BrokerSymbolKind.Future:
                    // Month letters count from 'A' for January, so a March TXF future becomes
                    // TXFC5.
                    return string.Format("{0}{1}{2}", symbid, (char)(month + 65 - 1), year);
                case Fenvivia.BrokerSymbolKind.CallOption:
                    // Calls put the strike, zero-padded to at least five digits, before the same
                    // A–L month letter: strike 18000 in March on root TXO gives TXO18000C5.
                    return string.Format("{0}{1:D5}{2}{3}", symbid, intStrikePrice, (char)(month + 65 - 1), year);
                case Fenvivia.BrokerSymbolKind.PutOption:
                    // Puts shift the month letters to start at 'M', so a March put uses 'O' and
                    // gives TXO18000O5.
                    return string.Format("{0}{1:D5}{2}{3}", symbid, intStrikePrice, (char)(month + 77 - 1), year);
                default:
                    return symbid;

            }
        }
    }
}
