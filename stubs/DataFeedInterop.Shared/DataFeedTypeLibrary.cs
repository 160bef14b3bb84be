// Stand-in for the platform core's data-feed type library (the "tsSupplier" interfaces a data-feed plug-in implements
// and the listener interfaces the core hands to it), as each feed imports it under its own interop name. One source,
// compiled by every import project with a different namespace (DefineConstants in the .csproj):
//   PoloniexDataFeedProxy.interop, LMAXDataFeedProxy.interop, TTDataFeedInterop, BridaRoDataFeedInterop,
//   kwFendetroProxyInterop, BittrexDataFeedProxy.interop (047 holds EDOMOperation, ItsDOMListener and ILogWriter itself).
// Declarations only, as tlbimp would make them. Members are the ones the feeds use; where feeds spell one enum member
// in several ways, the others are aliases with the same value. Interfaces a plug-in implements hold the members every
// implementing feed has; listener interfaces (implemented by the core) hold every member any feed calls.
// The IIDs of ItsDOMListener and ILogWriter are 047's; the others are the stand-in's own.
using System;
using System.Runtime.InteropServices;

#if FEED_POLONIEX
namespace PoloniexDataFeedProxy.interop
#elif FEED_LMAX
namespace LMAXDataFeedProxy.interop
#elif FEED_TT
namespace TTDataFeedInterop
#elif FEED_BRIDARO
namespace BridaRoDataFeedInterop
#elif FEED_KWFENDETRO
namespace kwFendetroProxyInterop
#elif FEED_BITTREX
namespace BittrexDataFeedProxy.interop
#endif
{
    // ---- what a data-feed plug-in implements ----

    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2001")]
    public interface ItsSupplier
    {
        void Advise([In, MarshalAs(UnmanagedType.IUnknown)] object pSink);
        void Unadvise();
        void ShowProperties(int Datafeed);
        void AdviseConnectionsStatus(int Datafeed, [In, MarshalAs(UnmanagedType.IUnknown)] object pSink);
        void UnadviseConnectionsStatus(int Datafeed, [In, MarshalAs(UnmanagedType.IUnknown)] object pSink);
        void IsProvide(int _Mode, int Symbol, int _Category, int ResolutionSize, int _Resolution, int _Field, out int pVal);
        void AdviseTransaction(int Id, int Datafeed, int Symbol, [MarshalAs(UnmanagedType.BStr)] string SymbolName, [MarshalAs(UnmanagedType.BStr)] string _Description,
            int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, [MarshalAs(UnmanagedType.BStr)] string ExchangeName,
            int StartDate, int StartTime, int FinishDate, int FinishTime,
            [MarshalAs(UnmanagedType.BStr)] string Sessions, [MarshalAs(UnmanagedType.BStr)] string SessionsTimeZoneInformation, [MarshalAs(UnmanagedType.BStr)] string ExchangeTimeZoneInformation);
        void UnadviseTransaction(int Id);
        void GetResolutions(int _Mode, int Datafeed, int Symbol, [MarshalAs(UnmanagedType.BStr)] string SymbolName, [MarshalAs(UnmanagedType.BStr)] string _Description,
            int _Category, int Exchange, [MarshalAs(UnmanagedType.BStr)] string ExchangeName, [MarshalAs(UnmanagedType.Struct)] out object Answer);
        void GetResolutionSizes(int Mode, int Datafeed, int Symbol, [MarshalAs(UnmanagedType.BStr)] string SymbolName, [MarshalAs(UnmanagedType.BStr)] string _Description,
            int Category, int Resolution, int Exchange, [MarshalAs(UnmanagedType.BStr)] string ExchangeName, [MarshalAs(UnmanagedType.Struct)] out object Answer);
        void GetFields(int _Mode, int Datafeed, int Symbol, [MarshalAs(UnmanagedType.BStr)] string SymbolName, [MarshalAs(UnmanagedType.BStr)] string _Description,
            int _Category, int ResolutionSize, int _Resolution, int Exchange, [MarshalAs(UnmanagedType.BStr)] string ExchangeName, [MarshalAs(UnmanagedType.Struct)] out object Answer);
        void AdviseStatusLine(int Id, int Datafeed, int Symbol, [MarshalAs(UnmanagedType.BStr)] string SymbolName, [MarshalAs(UnmanagedType.BStr)] string _Description,
            int _Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, [MarshalAs(UnmanagedType.BStr)] string ExchangeName,
            [MarshalAs(UnmanagedType.BStr)] string _Sessions, [MarshalAs(UnmanagedType.BStr)] string SessionsTimeZoneInformation);
        void UnadviseStatusLine(int Id);
        void IsProvideAddingSymbols(out int pVal);
        void DoAddingSymbols(int Datafeed, [In, MarshalAs(UnmanagedType.IUnknown)] object Portfolio);
        int CanSaveToStorage();
        int CanReadFromStorage();
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string ShortName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string Description { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string Version { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string Vendor { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int ConnectionsNumber { get; }
        int ProvideStatusLine { get; }
        int IsAscDataFeed { get; }
        /// <summary>The typelib's indexed property ConnectionName[Index], as its accessor.</summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ConnectionName(int Index);
    }

    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2002")]
    public interface ItsSupplierEx
    {
        void AdviseHistory(int TransactionId, int Id, int Datafeed, int Symbol, [MarshalAs(UnmanagedType.BStr)] string SymbolName, [MarshalAs(UnmanagedType.BStr)] string Description,
            int Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, [MarshalAs(UnmanagedType.BStr)] string ExchangeName,
            int StartDate, int StartTime, int FinishDate, int FinishTime,
            [MarshalAs(UnmanagedType.BStr)] string Sessions, [MarshalAs(UnmanagedType.BStr)] string SessionsTimeZoneInformation, [MarshalAs(UnmanagedType.BStr)] string ExchangeTimeZoneInformation);
        void AdviseRealtime(int TransactionId, int Id, int Datafeed, int Symbol, [MarshalAs(UnmanagedType.BStr)] string SymbolName, [MarshalAs(UnmanagedType.BStr)] string Description,
            int Category, int ResolutionSize, int _Resolution, int _Field, int Exchange, [MarshalAs(UnmanagedType.BStr)] string ExchangeName,
            int FinishDate, int FinishTime,
            [MarshalAs(UnmanagedType.BStr)] string Sessions, [MarshalAs(UnmanagedType.BStr)] string SessionsTimeZoneInformation, [MarshalAs(UnmanagedType.BStr)] string ExchangeTimeZoneInformation);
        void GetProperty(tagSupplierProperties Property, [MarshalAs(UnmanagedType.Struct)] out object Value);
    }

    /// <summary>Configuration wizard access to the feed's connection settings.</summary>
    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2003")]
    public interface ItsSupplierCFG
    {
        void IsInitialized(out int pVal);
        void SetProperty(tagSupplierCFGProperties Property, [MarshalAs(UnmanagedType.Struct)] object Value);
        void GetProperty(tagSupplierCFGProperties Property, [MarshalAs(UnmanagedType.Struct)] out object Value);
        void Update();
    }

    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2004")]
    public interface ItsSymbolListSupplier
    {
        void AdviseSymbolList([In, MarshalAs(UnmanagedType.IUnknown)] object pSink);
        void UnadviseSymbolList();
        void AdviseSymbolListTransaction(int Id, [MarshalAs(UnmanagedType.Struct)] object Fields, [MarshalAs(UnmanagedType.Struct)] object FieldValues);
        void UnadviseSymbolListTransaction(int Id);
        void IsAllSymbolsLookupSupported([MarshalAs(UnmanagedType.BStr)] string Category);
        void IsFilterFieldSupported([MarshalAs(UnmanagedType.BStr)] string Category, [MarshalAs(UnmanagedType.BStr)] string Field);
        void IsFilterSupported([MarshalAs(UnmanagedType.BStr)] string Category, [MarshalAs(UnmanagedType.Struct)] object Fields);
        void IsMaskLookupSupported([MarshalAs(UnmanagedType.BStr)] string Category);
        void IsShortSymbolNames([MarshalAs(UnmanagedType.BStr)] string Category);
        void IsSymbolCategorySupported([MarshalAs(UnmanagedType.BStr)] string Category);
    }

    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2005")]
    public interface ItsSupplierDOM
    {
        void SubscribeDOM([In, MarshalAs(UnmanagedType.IUnknown)] object pSink, SDOMRequest DOMRequest);
        void UnsubscribeDOM(int TransactionId);
    }

    // ---- what the core implements and hands to the plug-in ----

    /// <summary>Transaction listener (the sink given to Advise). Update/Complete/DataChanged/StatusLine are the
    /// older per-call form (TT, BridaRo); ItsSupplierListener2.OnEvent the newer one.</summary>
    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2011")]
    public interface ItsSupplierListener
    {
#if FEED_TT
        void Status(int Id, int Mode, int Date, int Time, uint Status); // TT's import: unsigned status
#else
        void Status(int Id, int Mode, int Date, int Time, int Status);
#endif
        void Update(int Id);
        void Complete(int Id);
        void DataChanged(int Id, [MarshalAs(UnmanagedType.Struct)] object Data);
        void StatusLine(int Id, [MarshalAs(UnmanagedType.Struct)] object Data, int ValidFields);
    }

    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2012")]
    public interface ItsSupplierListener2
    {
        void OnEvent(int Id, tagSupplierEvent Event, [MarshalAs(UnmanagedType.Struct)] object Data);
    }

    /// <summary>Status-line listener: Data is object[2, n] of (field code, value).</summary>
    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2013")]
    public interface ItsStatusLineListener
    {
        void StatusLine(int Id, [MarshalAs(UnmanagedType.Struct)] object Data);
    }

    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2014")]
    public interface ItsConnectionsListener
    {
        void Status(int Date, int Time, int Index, int Status);
    }

    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2015")]
    public interface ItsSymbolListSupplierListener
    {
        void DataChanged(int Id, [MarshalAs(UnmanagedType.Struct)] object Data);
        void StatusChanged(int Id, int Code, [MarshalAs(UnmanagedType.Struct)] object Data);
    }

    /// <summary>The core's portfolio given to DoAddingSymbols: the feed's add-symbols dialog adds the symbols chosen.</summary>
    [ComImport, Guid("5D0E2A61-4C1B-4B7E-9F3A-1E0C6B7A2016")]
    public interface IqmAddingSymbol
    {
        /// <summary>Adds a symbol of the feed to the core's symbol list; 0 or an AddSymbolResults code.</summary>
        [DispId(1)]
        int AddSymbol([In][MarshalAs(UnmanagedType.BStr)] string SymbolName, [In][MarshalAs(UnmanagedType.BStr)] string Description,
            [In][MarshalAs(UnmanagedType.BStr)] string ExchangeName, [In] int Category);
    }

#if !FEED_BITTREX
    [ComImport]
    [Guid("8C33F618-E08E-4449-B1DC-6579E0C3A5AE")]
    public interface ItsDOMListener
    {
        [DispId(1)]
        void UpdateDOM([In] int TransactionId, [In] SDOMRow[] DOMData);
    }

    [ComImport]
    [Guid("0782038F-24DA-43DB-AA64-EAA02DBCFFC1")]
    public interface ILogWriter
    {
        [DispId(1)]
        void Initialize([In][MarshalAs(UnmanagedType.BStr)] string Category, [In][MarshalAs(UnmanagedType.BStr)] string Id);

        [DispId(2)]
        void LogText([In][MarshalAs(UnmanagedType.BStr)] string s);
    }

    [ComVisible(true)]
    public enum EDOMOperation
    {
        DOMInsert = 1,
        DOMUpdate = 2,
        DOMDelete = 3,
        /// <summary>The rows replace the whole book (sent without row ids).</summary>
        DOM_REPLACE = 4,
        doUpdate = DOMUpdate,
        E_DOMUpdate = DOMUpdate,
    }
#endif

    // ---- structures ----

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SDOMRequest
    {
        public int TransactionId;
        [MarshalAs(UnmanagedType.BStr)] public string SymbolName;
        [MarshalAs(UnmanagedType.BStr)] public string Description;
        public int Category;
        [MarshalAs(UnmanagedType.BStr)] public string ExchangeName;
        [MarshalAs(UnmanagedType.BStr)] public string ExchangeTimeZoneInformation;
        public int NumRows;
    }

    /// <summary>One depth-of-market row; Flags tells which fields are valid (EDOMDataFlags).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SDOMRow
    {
        public int Id;
        public EDOMOperation Operation;
        public int Flags;
        [MarshalAs(UnmanagedType.BStr)] public string MarketMaker;
        public double BestAsk;
        public double BestBid;
        public double Last;
        public float LastSize;
        public double Ask;
        public DateTime AskTime;
        public float AskSize;
        public double Bid;
        public DateTime BidTime;
        public float BidSize;
        /// <summary>1: ECN level II row, 0: price aggregation.</summary>
        public int bDepthL2;
    }

    // ---- enums ----

    public enum tagSupplierEvent
    {
        /// <summary>The transaction's last data changed: the chart should repaint.</summary>
        TS_SUPPLIER_EVENT_UPDATE = 1,
        /// <summary>The transaction finished (no more data).</summary>
        TS_SUPPLIER_EVENT_COMPLETE = 2,
        /// <summary>Data appended, in the feed's tick/bar records.</summary>
        TS_SUPPLIER_EVENT_APPEND = 3,
        /// <summary>Data changed, as STick2 records.</summary>
        TS_SUPPLIER_EVENT_DATA_CHANGED_V3 = 4,
        /// <summary>Data changed, as SBarEx4 records.</summary>
        TS_SUPPLIER_EVENT_DATA_CHANGED_V4 = 5,

        SE_LASTINFOUPDATED = TS_SUPPLIER_EVENT_UPDATE,
        SE_COMPLETE = TS_SUPPLIER_EVENT_COMPLETE,
        TS_SUPPLIER_SENTENCE_ENDING = TS_SUPPLIER_EVENT_COMPLETE,
        SE_LASTDATAUPDATED = TS_SUPPLIER_EVENT_APPEND,
    }

    public enum tagSupplierProperties
    {
        TS_SUPPLIER_PROPERTY_SUPPORT_TICK_TREND = 1,
        SISTRUE_PROVIDE_ADDING_SYMBOL = 2,
        kwLoadHistoryAlwaysReverseDirection = 3,
    }

    public enum tagSupplierCFGProperties
    {
        CFG_USER_NAME = 1,
        CFG_PW = 2,
        CFG_ACCOUNT_TYPE = 3,
    }

    /// <summary>The _Mode argument of IsProvide/GetResolutions/GetFields.</summary>
    public enum RunMode
    {
        rmHistoricalAndRealTime = 0,
        rmRealTime = 1,
    }

    /// <summary>SDOMRow.Flags bits, as the type library's module constants (003 adds them up as ints).</summary>
    public static class EDOMDataFlags
    {
        public const int DOM_ASK = 0x1;
        public const int DOM_ASKSIZE = 0x2;
        public const int DOM_ASKTIME = 0x4;
        public const int DOM_BID = 0x8;
        public const int DOM_BIDSIZE = 0x10;
        public const int DOM_BIDTIME = 0x20;
        public const int DOM_MMID = 0x40;
        public const int DOM_BESTASK = 0x80;
        public const int DOM_BESTBID = 0x100;
        public const int DOM_LAST = 0x200;
        public const int DOM_LASTSIZE = 0x400;
    }

    /// <summary>SDOMRow.Flags bits (047's spelling of EDOMDataFlags).</summary>
    [Flags]
    public enum EDOMFlags
    {
        DOMF_ASK = EDOMDataFlags.DOM_ASK,
        DOMF_ASK_SIZE = EDOMDataFlags.DOM_ASKSIZE,
        DOMF_ASK_TIME = EDOMDataFlags.DOM_ASKTIME,
        DOMF_BID = EDOMDataFlags.DOM_BID,
        DOMF_BID_SIZE = EDOMDataFlags.DOM_BIDSIZE,
        DOMF_BID_TIME = EDOMDataFlags.DOM_BIDTIME,
        DOMF_MM = EDOMDataFlags.DOM_MMID,
        DOMF_BEST_ASK = EDOMDataFlags.DOM_BESTASK,
        DOMF_BEST_BID = EDOMDataFlags.DOM_BESTBID,
        DOMF_LAST = EDOMDataFlags.DOM_LAST,
        DOMF_LAST_SIZE = EDOMDataFlags.DOM_LASTSIZE,
    }

    /// <summary>SDOMRow.Flags bits (042's spelling of EDOMDataFlags).</summary>
    [Flags]
    public enum E_DOM_Flags
    {
        EDOM_AskChanged = EDOMDataFlags.DOM_ASK,
        EDOM_AskSizeChanged = EDOMDataFlags.DOM_ASKSIZE,
        EDOM_BidChanged = EDOMDataFlags.DOM_BID,
        EDOM_BidSizeChanged = EDOMDataFlags.DOM_BIDSIZE,
        EDOM_BestAskChanged = EDOMDataFlags.DOM_BESTASK,
        EDOM_BestBidChanged = EDOMDataFlags.DOM_BESTBID,
        EDOM_LastChanged = EDOMDataFlags.DOM_LAST,
    }

    /// <summary>Status-line field codes (the first row of ItsStatusLineListener.StatusLine's data, ProvideStatusLine bits).</summary>
    public enum Constants
    {
        FIELD_DATE = 0x1,
        FIELD_TIME = 0x2,
        FIELD_SESS_1_OPEN = 0x4,
        FIELD_SESS_1_HIGH = 0x8,
        FIELD_SESS_1_LOW = 0x10,
        FIELD_LAST = 0x20,
        FIELD_DAILY_VOLUME = 0x40,
        FIELD_ASK = 0x80,
        FIELD_FIXED_ASK = 0x100,
        FIELD_CLOSE_YESTERDAY = 0x200,
        FIELD_LAST_SIZE = 0x400,
        FIELD_FIXED_PRICE = 0x800,
        FIELD_ASK_SIZE = 0x1000,
        FIELD_FIXED_ASK_SIZE = 0x2000,
        FIELD_LAST_SIZE_EX = 0x40000,
        FIELD_LAST_TIME_EX = 0x80000,
    }
}
