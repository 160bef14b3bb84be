/*
 * Declares the codes and fixed-layout records for market data exchanged with native code: quote
 * fields, request modes, bar resolutions, connection status, bit masks for status-line fields and
 * bar states, symbol-add results, depth-of-market flags, and packed tick, bar and status-line
 * structs. Many enums carry alias names that share values with their main members, so comparisons
 * by value treat them as the same.
 */
using System;
using System.Runtime.InteropServices;

namespace IxteTo.DataFeeds
{
    /// <summary>
    /// The values start at 200. Each alias equals one of the three, for example Trade equals
    /// EField_Last equals 201.
    /// </summary>
    public enum Field
    {
        eF_BID = 200,
        eF_TRADE = 201,
        eF_ASK = 202,

        EField_Bid = eF_BID, EField_Last = eF_TRADE, EField_Ask = eF_ASK,
        Bid = eF_BID, Trade = eF_TRADE, Ask = eF_ASK,
    }

    public enum RequestMode
    {
        eRM_History,
        eRM_RealTime,
    }

    /// <summary>
    /// Members count up from eR_TICK = 1, so eR_MINUTE is 2 and eR_POINTS is 11. Resolution_Unknown
    /// is 0, the default value.
    /// </summary>
    public enum Resolution
    {
        eR_TICK = 1,
        eR_MINUTE,
        eR_HOUR,
        eR_DAY,
        eR_WEEK,
        eR_MONTH,
        eR_YEAR,
        eR_VALUE,
        eR_SECOND,
        eR_QUARTER,
        eR_POINTS,

        Resolution_Unknown = 0,
        RESOLUTION_TICK = eR_TICK, RESOLUTION_MINUTE = eR_MINUTE, RESOLUTION_HOURLY = eR_HOUR, RESOLUTION_DAILY = eR_DAY,
        Resolution_Tick = eR_TICK, Resolution_Min = eR_MINUTE, Resolution_Hour = eR_HOUR, Resolution_Day = eR_DAY,
        Tick = eR_TICK, Minute = eR_MINUTE, Hour = eR_HOUR, Day = eR_DAY,
    }

    /// <summary>
    /// Disconnected and ConnStatTCP both have the value 2, the same as eCS_CONNECTING, while
    /// NotConnected is 0.
    /// </summary>
    public enum ConnectionStatus
    {
        eCS_OFFLINE = 0,
        eCS_ONLINE = 1,
        eCS_CONNECTING = 2,
        eCS_No_SYMBOL = 3,

        ConnStatDisconnected = eCS_OFFLINE, ConnStatConnected = eCS_ONLINE, ConnStatTCP = eCS_CONNECTING,
        NotConnected = eCS_OFFLINE, Connected = eCS_ONLINE, Disconnected = eCS_CONNECTING,
    }

    // Each member is a single bit, so fields combine with |. For example, DATE | TIME gives
    // 0x0003. Bits 0x4000 through 0x20000 are unused, and LAST_SIZE comes next at 0x40000.
    [Flags]
    #region Fields flags
    public enum StatusLineFields
    {
        TS_STATUS_LINE_DATE = 0x0001,
        TS_STATUS_LINE_TIME = 0x0002,
        TS_STATUS_LINE_OPEN = 0x0004,
        TS_STATUS_LINE_HIGH = 0x0008,
        TS_STATUS_LINE_LOW = 0x0010,
        TS_STATUS_LINE_CLOSE = 0x0020,
        TS_STATUS_LINE_TOTAL_VOLUME = 0x0040,
        TS_STATUS_LINE_ASK = 0x0080,
        TS_STATUS_LINE_BID = 0x0100,
        TS_STATUS_LINE_PREV = 0x0200,
        TS_STATUS_LINE_OPEN_INTEREST = 0x0400,
        TS_STATUS_LINE_LAST = 0x0800,
        TS_STATUS_LINE_ASK_SIZE = 0x1000,
        TS_STATUS_LINE_BID_SIZE = 0x2000,
        TS_STATUS_LINE_LAST_SIZE = 0x40000,
        TS_STATUS_LINE_TIMESTAMP = 0x80000,

        slfLastUpdateTime = TS_STATUS_LINE_TIMESTAMP, slfOpen = TS_STATUS_LINE_OPEN, slfHigh = TS_STATUS_LINE_HIGH, slfLow = TS_STATUS_LINE_LOW,
        slfVolume = TS_STATUS_LINE_TOTAL_VOLUME, slfLastPrice = TS_STATUS_LINE_LAST, slfLastSize = TS_STATUS_LINE_LAST_SIZE,
        slfAskPrice = TS_STATUS_LINE_ASK, slfAskSize = TS_STATUS_LINE_ASK_SIZE, slfBidPrice = TS_STATUS_LINE_BID, slfBidSize = TS_STATUS_LINE_BID_SIZE,
    }
    #endregion Fields flags

    #region BarStatus flags
    /// <summary>
    /// eBS_BAR_INSIDE is 0, so testing it with HasFlag is always true. An inside bar is one with
    /// neither the OPEN nor the CLOSE bit set. For example, a closing real-time bar is 0x0008 |
    /// 0x0002, which is 0x000A.
    /// </summary>
    [Flags]
    public enum BarStatus
    {
        eBS_BAR_OPEN = 0x0001,
        eBS_BAR_INSIDE = 0x0000,
        eBS_BAR_CLOSE = 0x0008,
        eBS_REAL_TIME_DATA = 0x0002,
        eBS_HISTORICAL_DATA = 0x0004,
    }
    #endregion DataStatus

    /// <summary>
    /// Success is 0 and failures are negative.
    /// </summary>
    public enum AddSymbolResults
    {
        E_AS_SUCCESS = 0,
        E_AS_EXCHANGE_NOT_FOUND = -1,
        E_AS_SYMBOL_ALREADY_EXIST = -2,
    }

    /// <summary>
    /// The enum has no Flags attribute, but each member is a separate bit, so several can still be
    /// combined with |.
    /// </summary>
    public enum EDOMFlag
    {
        DOMAsk = 0x00000001,
        DOMAskSize = 0x00000002,
        DOMAskTime = 0x00000004,
        DOMBid = 0x00000008,
        DOMBidSize = 0x00000010,
        DOMBidTime = 0x00000020,
        DOMRowID = 0x00000040,
        DOMBestAsk = 0x00000080,
        DOMBestBid = 0x00000100,
        DOMLast = 0x00000200,
        DOMLastSize = 0x00000400
    };
    /// <summary>
    /// With Pack = 1 the offsets are Date 0, Time 4, Price 8, Volume 16 and Status 20, for 24 bytes
    /// in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct STick
        {
            public int Date;
            public int Time;
            public double Price;
            public float Volume;
            /// <summary>
            /// Holds a BarStatus bit combination stored as an int.
            /// </summary>
            public int Status; /* BarStatus */
         };

    /// <summary>
    /// The packed size is 76 bytes: two ints (8), four doubles (32), eight floats (32) and Status
    /// (4).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SBar {
            public int Date;
            public int Time;
            public double Open;
            public double High;
            public double Low;
            public double Close;
            public float UpVolume;
            public float DownVolume;
            public float UnchangedVolume;
            public float TotalVolume;
            public float UpTicks;
            public float DownTicks;
            public float UnchangedTicks;
            public float TotalTicks;
            public int Status; // BarStatus
        }

    /// <summary>
    /// The first 76 bytes match SBar field for field. OpenInterest adds 4 bytes at offset 76, for
    /// 80 in total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SBarEx
    {
        public int Date;
        public int Time;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public float UpVolume;
        public float DownVolume;
        public float UnchangedVolume;
        public float TotalVolume;
        public float UpTicks;
        public float DownTicks;
        public float UnchangedTicks;
        public float TotalTicks;
        public int Status; // BarStatus
        public float OpenInterest;
    }

    /// <summary>
    /// The packed size is 80 bytes. Ask starts at offset 52, straight after the float TotalVolume,
    /// so the later doubles are unaligned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SStatusLine
        {
            public int Date;
            public int Time;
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

            /// <summary>Valid-field mask of a status line (bits as StatusLineFields; ST_MODE: real-time values).</summary>
            public enum VALID
            {
                ST_OPEN = StatusLineFields.TS_STATUS_LINE_OPEN, ST_HIGH = StatusLineFields.TS_STATUS_LINE_HIGH,
                ST_LOW = StatusLineFields.TS_STATUS_LINE_LOW, ST_TOTAL_VOL = StatusLineFields.TS_STATUS_LINE_TOTAL_VOLUME,
                ST_ASK = StatusLineFields.TS_STATUS_LINE_ASK, ST_BID = StatusLineFields.TS_STATUS_LINE_BID,
                ST_LAST = StatusLineFields.TS_STATUS_LINE_LAST, ST_TIME_STAMP = StatusLineFields.TS_STATUS_LINE_TIMESTAMP,
                /// <summary>
                /// 0x100000 lies above the highest StatusLineFields bit (0x80000), so this bit can
                /// be OR-ed with the field bits without overlapping any of them.
                /// </summary>
                ST_MODE = 0x100000,
            }
    }

    /// <summary>
    /// BASECODE_A is 97 and each following member adds one, so BASECODE_Y is 121 (25 codes).
    /// </summary>
    public enum PriceScaleCodes
    {
        BASECODE_A = 97,
        BASECODE_B,
        BASECODE_C,
        BASECODE_D,
        BASECODE_E,
        BASECODE_F,
        BASECODE_G,
        BASECODE_H,
        BASECODE_I,
        BASECODE_J,
        BASECODE_K,
        BASECODE_L,
        BASECODE_M,
        BASECODE_N,
        BASECODE_O,
        BASECODE_P,
        BASECODE_Q,
        BASECODE_R,
        BASECODE_S,
        BASECODE_T,
        BASECODE_U,
        BASECODE_V,
        BASECODE_W,
        BASECODE_X,
        BASECODE_Y,

        // 013 spelling: whole and decimal scales, then fractions
        ps_Whole = BASECODE_A, ps_Dec = BASECODE_B, ps_Tenth = BASECODE_B, ps_C = BASECODE_C, ps_Price_0_01 = BASECODE_C,
        /// <summary>
        /// Several aliases share one value, for example ps_Thousands and ps_Price_0_001 both equal
        /// BASECODE_D. Converting such a value back to a name can return either alias.
        /// </summary>
        ps_Thousands = BASECODE_D, ps_Price_0_001 = BASECODE_D, ps0 = BASECODE_E, ps_Price_0_0001 = BASECODE_E,
        ps_Price_0_00001 = BASECODE_F, ps_Price_0_000001 = BASECODE_G, ps_Half = BASECODE_H, ps_Quarter = BASECODE_I,
        ps_Eighth = BASECODE_J, ps_Sixteenth = BASECODE_K, ps_ThirtySecond = BASECODE_L, ps_SixtyFourth = BASECODE_M,
        ps_Price_16_ths_of_32nds = BASECODE_N, ps_Price_OANDA_Style = BASECODE_O,
    };
}
