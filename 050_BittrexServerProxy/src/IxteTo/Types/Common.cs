/*
 * Shared data-feed vocabulary: enums for price-scale codes, request modes, bar status bits,
 * connection states, DOM and status-line field masks, symbol categories and chart resolutions,
 * plus fixed-layout records for status lines, symbol info, ticks and bars. Every struct uses
 * sequential layout with Pack = 1, so fields sit back to back with no padding and the byte size is
 * the plain sum of the field sizes. Many enums add alias names that reuse an existing value, so
 * several naming schemes map to the same numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace IxteTo
{
    namespace DataFeeds
    {
        /// <summary>
        /// Each member's value is the code of its character, so BASECODE_A is 97.
        /// </summary>
        public enum PriceScaleCodes 
        { 
            BASECODE_A = 'a', 
            BASECODE_B = 'b', 
            BASECODE_C = 'c', 
            BASECODE_D = 'd', 
            BASECODE_E = 'e', 
            BASECODE_F = 'f', 
            BASECODE_G = 'g', 
            BASECODE_H = 'h', 
            BASECODE_I = 'i', 
            BASECODE_J = 'j', 
            BASECODE_K = 'k', 
            BASECODE_L = 'l', 
            BASECODE_M = 'm', 
            BASECODE_N = 'n', 
            BASECODE_O = 'o', 
            BASECODE_P = 'p', 
            BASECODE_Q = 'q', 
            BASECODE_R = 'r', 
            BASECODE_S = 's', 
            BASECODE_T = 't', 
            BASECODE_U = 'u', 
            BASECODE_V = 'v', 
            BASECODE_W = 'w', 
            BASECODE_X = 'x', 
            BASECODE_Y = 'y', 
            /// <summary>
            /// These two continue the run after 'y' (121) with '{' (123) and '|' (124).
            /// </summary>
            BASECODE_Z = '{', 
            BASECODE_ZZ = '|',
            /// <summary>
            /// Both aliases equal BASECODE_I (105); Enum.ToString on 105 may return any of the
            /// three names.
            /// </summary>
            PSC_TICK_REAL8 = BASECODE_I, DecimalFraction8 = PSC_TICK_REAL8
        }

        public enum RequestMode
        {
            /// <summary>
            /// With implicit numbering, eRM_History is 0 and eRM_RealTime is 1; every later name
            /// reuses one of these.
            /// </summary>
            eRM_History,
            eRM_RealTime,
            History = eRM_History, RealTime = eRM_RealTime, eRM_HistoryAndRealtime = eRM_History
        }

        /// <summary>
        /// The bits are combined with OR; a real-time opening bar is eBS_BAR_OPEN |
        /// eBS_REAL_TIME_DATA = 3. eBS_BAR_INSIDE is 0, so HasFlag(eBS_BAR_INSIDE) is true for
        /// every value.
        /// </summary>
        [Flags]
        public enum BarStatus
        {
            eBS_BAR_OPEN = 1,
            eBS_BAR_INSIDE = 0,
            eBS_BAR_CLOSE = 8,
            eBS_REAL_TIME_DATA = 2,
            eBS_HISTORICAL_DATA = 4,
            eBS_BAR_TIME_WITH_MKS = 0x20,
            /// <summary>
            /// The trend bits and the trade-side bits (0x800 to 0x8000) are separate bits, so a
            /// bid-side historical bar is 0x1000 | 0x4 = 0x1004.
            /// </summary>
            eBS_BAR_TREND_UP = 0x10000,
            eBS_BAR_TREND_DOWN = 0x20000,
            eBS_BAR_TRADE_ASK = 0x800,
            eBS_BAR_TRADE_BID = 0x1000,
            eBS_BAR_TRADE_ABOVE_ASK = 0x2000,
            eBS_BAR_TRADE_BELOW_BID = 0x4000,
            eBS_BAR_TRADE_BETWEEN_ASK_BID = 0x8000
        }

        /// <summary>
        /// Only four values exist, 0 to 3. DelayedData shares 2 with eCS_CONNECTING and Error
        /// shares 3 with eCS_No_SYMBOL, so a switch cannot have both labels of a pair as cases.
        /// </summary>
        public enum ConnectionStatus
        {
            eCS_OFFLINE = 0,
            eCS_ONLINE = 1,
            eCS_CONNECTING = 2,
            eCS_No_SYMBOL = 3,
            Disconnected = eCS_OFFLINE, CS_DISCONNECTED = eCS_OFFLINE, Connected = eCS_ONLINE, Connecting = eCS_CONNECTING,
            Online = eCS_ONLINE, Offline = eCS_OFFLINE, DelayedData = eCS_CONNECTING, Error = eCS_No_SYMBOL,
            CONNECTED = eCS_ONLINE, DISCONNECTED = eCS_OFFLINE, CONNECTING = eCS_CONNECTING
        }

        /// <summary>
        /// Each base member is its own power of two, so masks combine with OR; eDOM_BestBidAsk is
        /// 0x80 | 0x100 = 0x180.
        /// </summary>
        public enum E_DOMFlag
        {
            DOMAsk = 1,
            DOMAskSize = 2,
            DOMAskTime = 4,
            DOMBid = 8, 
            DOMBidSize = 0x10,
            DOMBidTime = 0x20,
            DOMRowID = 0x40,
            DOMBestAsk = 0x80,
            DOMBestBid = 0x100,
            DOMLast = 0x200,
            DOMLastSize = 0x400,
            eDOM_Ask = DOMAsk, eDOM_Bid = DOMBid, eDOM_BestBidAsk = DOMBestAsk | DOMBestBid, eDOM_MarketMaker = DOMRowID,
            eDOM_LastTrade = DOMLast, eDOM_LastTradeSize = DOMLastSize
        }

        /// <summary>
        /// The feed fields run 200 to 202, while STATUS = 1 sits apart from them.
        /// </summary>
        public enum Field
        {
            eF_BID = 200,
            eF_TRADE = 201,
            eF_ASK = 202,
            Last = eF_TRADE, Bid = eF_BID, Ask = eF_ASK,
            INTRADAYDATA = eF_TRADE, CLOSE = eF_TRADE, OPEN = eF_BID, YESTERDAYCLOSE = eF_ASK, STATUS = 1
        }

        /// <summary>
        /// Size with Pack = 1 is 4+4 + 5×8 + 4 + 3×8 + 4 = 80 bytes. With default packing, Ask
        /// would move from offset 52 to 56.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SStatusLine
        {
            public Int32 Date;
            public Int32 Time;
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public double Last;
            public float TotalVolume;
            public double Ask;
            public double Bid;
            public double Prev;
            public float OpenInterest;
        }

        /// <summary>
        /// Each base member is a single bit. The SL_ names reuse those bits, for example
        /// SL_DAILY_LIMIT_MIN is the same 0x10 as TS_STATUS_LINE_LOW.
        /// </summary>
        [Flags]
        public enum StatusLineFields
        {
            TS_STATUS_LINE_DATE = 0x1,
            TS_STATUS_LINE_TIME = 0x2,
            TS_STATUS_LINE_OPEN = 0x4,
            TS_STATUS_LINE_HIGH = 0x8,
            TS_STATUS_LINE_LOW = 0x10,
            TS_STATUS_LINE_CLOSE = 0x20,
            TS_STATUS_LINE_TOTAL_VOLUME = 0x40,
            TS_STATUS_LINE_ASK = 0x80,
            TS_STATUS_LINE_BID = 0x100,
            TS_STATUS_LINE_PREV = 0x200,
            TS_STATUS_LINE_OPEN_INTEREST = 0x400,
            TS_STATUS_LINE_LAST = 0x800,
            TS_STATUS_LINE_ASK_SIZE = 0x1000,
            TS_STATUS_LINE_BID_SIZE = 0x2000,
            TS_STATUS_LINE_LOW_52_WEEK = 0x4000,
            TS_STATUS_LINE_HIGH_52_WEEK = 0x8000,
            TS_STATUS_LINE_CHANGE = 0x10000,
            TS_STATUS_LINE_PERCENT_CHANGE = 0x20000,
            TS_STATUS_LINE_LAST_SIZE = 0x40000,
            TS_STATUS_LINE_TIMESTAMP = 0x80000,
            TS_STATUS_LINE_DIRECTON = 0x10000000,
            SL_LAST_DATE = TS_STATUS_LINE_DATE, SL_LAST_TIME = TS_STATUS_LINE_TIME, SL_BEST_BID = TS_STATUS_LINE_BID,
            SL_BEST_BID_SIZE = TS_STATUS_LINE_BID_SIZE, SL_BEST_ASK = TS_STATUS_LINE_ASK, SL_BEST_ASK_SIZE = TS_STATUS_LINE_ASK_SIZE,
            SL_LAST = TS_STATUS_LINE_LAST, SL_LAST_SIZE = TS_STATUS_LINE_LAST_SIZE, SL_DAILY_LIMIT_MIN = TS_STATUS_LINE_LOW,
            SL_DAILY_LIMIT_MAX = TS_STATUS_LINE_HIGH, SL_CURRENT_TIME = TS_STATUS_LINE_TIMESTAMP
        }

        /// <summary>
        /// The fixed buffers are stored inline in the struct, which is why it must be declared
        /// unsafe.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct SymbolInfo
        {
            public fixed sbyte root[32];
            public fixed sbyte description[80];
            public fixed sbyte secType[10];
            public fixed sbyte expiry[32];
            public fixed sbyte interval[32];
            public Double strike;
            public fixed sbyte option_type[16];
            public fixed sbyte exchange[32];
            public fixed sbyte currency[10];
            public fixed sbyte symbol_name[32];
            public fixed sbyte market_name[32];
            public Int32 sessions_num;
            public SSessionInfo session0;
            /// <summary>
            /// The length expression evaluates to 372 bytes.
            /// </summary>
            public fixed byte __sessions[396 - 4 - 20];
            public Int32 priceScale;
            public double pointValue;
            public double minMovement;
            public Int32 dailyLimit;
            public fixed sbyte scusip[15];
            public fixed sbyte country[16];
        };

        #region SYMBOL CATEGORY ENUM

        /// <summary>
        /// Values are explicit and have gaps; CFD = 13 has no e-prefixed twin, and eSC_UNKNOWN is
        /// -1.
        /// </summary>
        public enum SymbolCategory
        {
            eSC_FUTURE = 0,
            eSC_FUTUREOPTION = 1,
            eSC_STOCK = 2,
            eSC_STOCKOPTION = 3,
            eSC_INDEX = 4,
            eSC_CURROPTION = 5,
            eSC_INDEXOPTION = 8,
            eSC_CASH = 9,
            eSC_BOND = 10,
            eSC_FOREX = 12,
            eSC_CRYPTO = 20,
            Stock = eSC_STOCK, SC_CRYPTOCCY = eSC_CRYPTO, CryptoData = eSC_CRYPTO,
            Cash = eSC_CASH, CFD = 13,
            FutureOption = eSC_FUTUREOPTION, StockOption = eSC_STOCKOPTION, IndexOption = eSC_INDEXOPTION, CurrencyOption = eSC_CURROPTION, eSC_UNKNOWN = -1
        }

        #endregion

        #region RESOLUTION ENUM

        /// <summary>
        /// Chart resolution
        /// </summary>
        public enum Resolution
        {
            /// <summary>
            /// Tick
            /// </summary>
            eR_TICK = 1,
            /// <summary>
            /// Minute
            /// </summary>
            eR_MINUTE = 2,
            /// <summary>
            /// Hour
            /// </summary>
            eR_HOUR = 3,
            /// <summary>
            /// Day
            /// </summary>
            eR_DAY = 4,
            /// <summary>
            /// Week
            /// </summary>
            eR_WEEK = 5,
            /// <summary>
            /// Month
            /// </summary>
            eR_MONTH = 6,
            /// <summary>
            /// Years
            /// </summary>
            eR_YEAR = 7,
            /// <summary>
            /// Value
            /// </summary>
            eR_VALUE = 8,
            /// <summary>
            /// Seconds
            /// </summary>
            eR_SECOND = 9,
            /// <summary>
            /// Quarter
            /// </summary>
            eR_QUARTER = 10,
            /// <summary>
            /// Points
            /// </summary>
            eR_POINTS = 11,
            TICK = eR_TICK, MINUTE = eR_MINUTE, DAILY = eR_DAY,
            Tick = eR_TICK, Minute = eR_MINUTE, Hour = eR_HOUR, Day = eR_DAY, Min = eR_MINUTE,
            /// <summary>
            /// DepthOfMarket takes 12, the next value after eR_POINTS (11); the other names here
            /// are aliases.
            /// </summary>
            MIN = eR_MINUTE, DAY = eR_DAY, DepthOfMarket = 12
        }
        #endregion RESOLUTION ENUM

        /// <summary>
        /// Size with Pack = 1 is 8 + 8 + 4 + 4 + 4 = 28 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct STick2
        {
            public Int64 Ticks;
            public double Price;
            public UInt32 Volume;
            public Int32 Status;
            public UInt32 Stub;
            /// <summary>
            /// Ticks is read as DateTime ticks of 100 ns, with Kind Unspecified; a value outside
            /// DateTime's range throws ArgumentOutOfRangeException. As a property, it adds nothing
            /// to the layout.
            /// </summary>
            public DateTime AsDateTime { get { return new DateTime(Ticks); } }
        }

        /// <summary>
        /// Size is 8 + 4×8 + 8×4 + 4 + 4 = 80 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBarEx2
        {
            public Int64 Ticks;
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public UInt32 UpVolume;
            public UInt32 DownVolume;
            public UInt32 UnchangedVolume;
            public UInt32 TotalVolume;
            public UInt32 UpTicks;
            public UInt32 DownTicks;
            public UInt32 UnchangedTicks;
            public UInt32 TotalTicks;
            public Int32 Status;
            public float OpenInterest;
            public DateTime AsDateTime { get { return new DateTime(Ticks); } }
            /// <summary>
            /// The totals are not kept up to date by themselves, so call these after changing the
            /// parts. For example, ticks of 3 up, 2 down and 1 unchanged give 6. Sums wrap past
            /// UInt32.MaxValue unless the build runs in a checked context.
            /// </summary>
            public void CalcTotalTicks() { TotalTicks = UpTicks + DownTicks + UnchangedTicks; }
            public void CalcTotalVolume() { TotalVolume = UpVolume + DownVolume + UnchangedVolume; }
        }

        /// <summary>
        /// Size is 8 + 4×8 + 3×8 + 3×4 + 4 + 8 = 88 bytes. Unlike SBarEx2, it has no
        /// unchanged-volume field and no total helpers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SBarEx4
        {
            public Int64 Ticks;
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public UInt64 UpVolume;
            public UInt64 DownVolume;
            public UInt64 TotalVolume;
            public UInt32 UpTicks;
            public UInt32 DownTicks;
            public UInt32 TotalTicks;
            public Int32 Status;
            public UInt64 OpenInterest;
        }
    }
}
