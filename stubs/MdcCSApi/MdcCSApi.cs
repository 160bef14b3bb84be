// Stand-in for MdcCSApi, the market-data client library of the Taiwanese quote service (its records and codes):
// the quotation of a commodity (basic, deal, depth and their extras, each with the flags of the columns that exist
// and that changed), history records (ticks, candlesticks, depth), the request/response pair and the enums the
// quote SDK (SvcGuide) and its callers use. The simulated market that fills these records is in stubs/SvcGuide.
using System;
using System.Collections.Generic;

namespace MdcCSApi
{
    public enum ConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        DataReadyRecover = 3,
        RecoverComplete = 4,
        ConnectionLost = 5,
        Kickout = 6,
    }

    /// <summary>Which parts of a quotation a subscription asks for (bits); DepthQuote is the whole quotation.</summary>
    [Flags]
    public enum QuotationType
    {
        Trade = 0x1,
        DealExtra = 0x2,
        DepthExtra = 0x4,
        BidPrice1 = 0x10,
        BidPrice2 = 0x20,
        BidPrice3 = 0x40,
        BidPrice4 = 0x80,
        BidPrice5 = 0x100,
        AskPrice1 = 0x200,
        AskPrice2 = 0x400,
        AskPrice3 = 0x800,
        AskPrice4 = 0x1000,
        AskPrice5 = 0x2000,
        QT_INDEX = 0x4000,
        QT_STOCK_INDEX = 0x8000,
        QT_TOP_5 = BidPrice1 | BidPrice2 | BidPrice3 | BidPrice4 | BidPrice5 | AskPrice1 | AskPrice2 | AskPrice3 | AskPrice4 | AskPrice5,
        DepthQuote = Trade | QT_TOP_5,
    }

    /// <summary>Why a quotation event came: the first (snapshot) one, basic data, depth/deal data, or still waiting.</summary>
    [Flags]
    public enum QuotationState
    {
        QS_INITIAL = 0x1,
        eMdQsBasic = 0x2,
        eMdQsDepth = 0x4,
        eMdQsWaited = 0x8,
    }

    public enum TradeSessionState
    {
        TS_UNKNOWN = -1,
        eTsNone = 0,
        eTsBefore = 1,
        eTsTrading = 2,
        eTsCompleted = 3,
        TS_CLEARBEFORE = 4,
        TS_CLEARING = 5,
        Remove = 9,
        NoConnect = 10,
    }

    public enum DataType
    {
        Last = 0,
        MinuteBar = 1,
        DayBar = 2,
        Quotation = 3,
        eBase = 10,
        eBid = 11, eBid2, eBid3, eBid4, eBid5,
        eAsk = 21, eAsk2, eAsk3, eAsk4, eAsk5,
    }

    public enum ResponseDataType
    {
        eBase = 0,
        eTickData,
        eCandlestickData,
        eTenDepth,
        eDeep,
        eTenDepthMbp,
        eDeepMbp,
        ePriceLine,
        eMarketDepth,
        ePriceLineTAIFEX,
        eRequestRightsLimit,
        ePxLvPxUpDown,
        eTotal,
    }

    /// <summary>Where a trade price lies against the book.</summary>
    public enum PriceInDepth
    {
        BidToAsk = 0,
        LeBid,
        EqBid,
        EqAsk,
        GeAsk,
    }

    /// <summary>Request/symbol condition: rolled over from a continuous code, time order of the answer, clear-before.</summary>
    public enum Condition
    {
        None = 0,
        Rollover = 1,
        eCdKeepTmAscd = 2,
        eCdKeepTmDescStart = 3,
        C_CLEARBEFORE = 4,
    }

    /// <summary>How minute bars are stamped: UTC or Taiwan minute, forward (bar end) or backward.</summary>
    public enum DockMode
    {
        eDmUtc = 0,
        eDmTw = 1,
        forward = 2,
        backward = 3,
    }

    [Flags]
    public enum QuotColumnBasic
    {
        TsState = 0x1,
        ReferencePrice = 0x2,
        eMdQcbState = TsState,
    }

    [Flags]
    public enum QuotColumnDeal
    {
        Time = 0x1,
        LastPrice = 0x2,
        Volume = 0x4,
        TotalVolume = 0x8,
        OpenInterest = 0x10,
        OpenPrice = 0x20,
        HighestPrice = 0x40,
        LowestPrice = 0x80,
        BidPrice = 0x100,
        AskPrice = 0x200,
        eMdQcdDatetime = Time,
    }

    [Flags]
    public enum QuotColumnDepth : long
    {
        Time = 0x1,
        Price = 0x2,
        BidPrice1 = 1L << 2, BidVolume1 = 1L << 3, AskPrice1 = 1L << 4, AskVolume1 = 1L << 5,
        BidPrice2 = 1L << 6, BidVolume2 = 1L << 7, AskPrice2 = 1L << 8, AskVolume2 = 1L << 9,
        BidPrice3 = 1L << 10, BidVolume3 = 1L << 11, AskPrice3 = 1L << 12, AskVolume3 = 1L << 13,
        BidPrice4 = 1L << 14, BidVolume4 = 1L << 15, AskPrice4 = 1L << 16, AskVolume4 = 1L << 17,
        BidPrice5 = 1L << 18, BidVolume5 = 1L << 19, AskPrice5 = 1L << 20, AskVolume5 = 1L << 21,
        BidPrice6 = 1L << 22, BidVolume6 = 1L << 23, AskPrice6 = 1L << 24, AskVolume6 = 1L << 25,
        BidPrice7 = 1L << 26, BidVolume7 = 1L << 27, AskPrice7 = 1L << 28, AskVolume7 = 1L << 29,
        BidPrice8 = 1L << 30, BidVolume8 = 1L << 31, AskPrice8 = 1L << 32, AskVolume8 = 1L << 33,
        BidPrice9 = 1L << 34, BidVolume9 = 1L << 35, AskPrice9 = 1L << 36, AskVolume9 = 1L << 37,
        BidPrice10 = 1L << 38, BidVolume10 = 1L << 39, AskPrice10 = 1L << 40, AskVolume10 = 1L << 41,
        /// <summary>Every depth column.</summary>
        eMdQcdDgAll = (1L << 42) - 1,
    }

    [Flags]
    public enum QuotColumnDealExtra
    {
        Time = 0x1,
        Price = 0x2,
        eMdQcdPrLast = Price,
    }

    [Flags]
    public enum QuotColumnDepthExtra
    {
        Time = 0x1,
        Price = 0x2,
        eMdQcdDgAll = Time | Price,
    }

    /// <summary>Which columns of a quotation part exist and which changed in the last event.</summary>
    public struct QuotFlag<T> where T : struct
    {
        public T Exist;
        public T Update;

        static long L(T v) { return Convert.ToInt64(v); }

        public void Set(T columns)
        {
            Exist = (T)Enum.ToObject(typeof(T), L(Exist) | L(columns));
            Update = (T)Enum.ToObject(typeof(T), L(Update) | L(columns));
        }

        public void ClearUpdate() { Update = default(T); }

        public bool IsExistAll(T columns) { return (L(Exist) & L(columns)) == L(columns); }
        public bool IsExistSome(T columns) { return (L(Exist) & L(columns)) != 0; }
        public bool IsUpdateAll(T columns) { return (L(Update) & L(columns)) == L(columns); }
        public bool IsUpdateSome(T columns) { return (L(Update) & L(columns)) != 0; }
    }

    public struct QuotBasic
    {
        public QuotFlag<QuotColumnBasic> _flag;
        public TradeSessionState TsState;
        public double ReferencePrice;
    }

    public struct QuotDeal
    {
        public QuotFlag<QuotColumnDeal> _flag;
        public DateTime DateTime;
        public double LastPrice;
        public long Volume;
        public long Amount;
        public long TotalVolume;
        public long TotalAmount;
        public double OpenPrice;
        public double HighestPrice;
        public double LowestPrice;
        public double BidPrice;
        public long BidVolume;
        public double AskPrice;
        public long AskVolume;
        public double OpenInterest;
        public PriceInDepth PriceInDepth;
    }

    /// <summary>Five levels of the book (Mdcs_Depth also stands alone as a history record).</summary>
    public struct Mdcs_Depth
    {
        public QuotFlag<QuotColumnDepth> _flag;
        public DateTime DateTime;
        public double BidPrice1, BidPrice2, BidPrice3, BidPrice4, BidPrice5;
        public uint BidVolume1, BidVolume2, BidVolume3, BidVolume4, BidVolume5;
        public double AskPrice1, AskPrice2, AskPrice3, AskPrice4, AskPrice5;
        public uint AskVolume1, AskVolume2, AskVolume3, AskVolume4, AskVolume5;
    }

    public struct QuotDealExtra
    {
        public QuotFlag<QuotColumnDealExtra> _flag;
        public DateTime DateTime;
        public long BidCount, AskCount, InnVolume, OutVolume;
        public long OpenBidCount, OpenAskCount, OpenInnVolume, OpenOutVolume;
    }

    public struct QuotDepthExtra
    {
        public QuotFlag<QuotColumnDepthExtra> _flag;
        public DateTime DateTime;
        public long BidCount, AskCount, BidVolume, AskVolume;
        public long OpenBidCount, OpenAskCount, OpenBidVolume, OpenAskVolume;
    }

    /// <summary>The quotation of one commodity as the quote service pushes it.</summary>
    public struct Mdcs_Quotation
    {
        public string Exchange;
        public string Commodity;
        public QuotBasic Basic;
        public QuotDeal Deal;
        public Mdcs_Depth Depth;
        public QuotDealExtra Deal_Extra;
        public QuotDepthExtra Depth_Extra;
    }

    public struct Mdcs_Tick
    {
        public DateTime DateTime;
        public double Price;
        public long Volume;
        public long Amount;
        public PriceInDepth PriceInDepth;
    }

    public struct Mdcs_Candlestick
    {
        public DateTime DateTime;
        public double OpenPrice, HighestPrice, LowestPrice, ClosePrice;
        public uint UpTicks, DownTicks, UnchangedTicks;
        public long UpVolume, DownVolume, UnchangedVolume, TotalVolume;
        public long TotalAmount;
        public double OpenInterest;
    }

    /// <summary>What a history request asked for.</summary>
    public class RequestArgument
    {
        public string Exchange;
        public string Commodity;
        public DataType DataType;
        public DockMode DockMode;
        public DateTime Start;
        public DateTime End;
        public Condition Condition;

        public override string ToString()
        {
            return string.Format("{0}.{1} {2} {3:yyyy/MM/dd HH:mm}-{4:yyyy/MM/dd HH:mm}", Exchange, Commodity, DataType, Start, End);
        }
    }

    /// <summary>The answer to a history request: the kind of record and the records (Mdcs_Tick, Mdcs_Candlestick or Mdcs_Depth).</summary>
    public class HistoryResponse
    {
        public ResponseDataType RespDataType;
        public List<object> Datas = new List<object>();
    }
}
