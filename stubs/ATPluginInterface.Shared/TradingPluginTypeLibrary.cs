// Stand-in for the platform core's trading-plugin type library (the MTPA_* interfaces a broker/trading plug-in implements,
// the core's host objects it is given, their structures and enums), as the plug-ins import it. One source, compiled by
//   stubs/ATPluginInterfaceInterop (namespace ATPluginInterfaceInterop: BridaRo_ATPlugin, TTATPlugin, LMAXTradingPlugin,
//     PaperTradingCommon, PaperTradingPlugin) and
//   stubs/ATPluginInterface (namespace ATPluginInterface, define MTPA_V1_MEMBERS: FENBEREL.President, FENBEREL.Concord).
// Declarations only, as tlbimp would make them. Interfaces a plug-in implements hold the members every implementing plug-in
// has: the first-version members (PlaceOrder/ModifyOrder with MTPA_SOrder, get_BrokerSymbolName(MTPA_MCSymbolInfo),
// RequestMarketPosition) are in the FENBEREL import only, since TTATPlugin and BridaRo_ATPlugin implement those
// interfaces without them. The host interfaces hold every member any plug-in calls. Where plug-ins spell one enum member
// in several ways, the type library has one member and the other spellings are aliases with the same value.
// The IIDs are the stand-in's own.
using System;
using System.Runtime.InteropServices;

#if MTPA_V1_MEMBERS
namespace ATPluginInterface
#else
namespace ATPluginInterfaceInterop
#endif
{
    // ---- what a trading plug-in implements ----

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3001")]
    public interface MTPA_ITradingPlugin
    {
        void Initialize(MTPA_HOST_ITradingPluginEvents Host);
        void Uninitialize();
        void Connect([MarshalAs(UnmanagedType.Struct)] object ConnectionParams);
        void Disconnect();
        void CreateTrader([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, int TraderID);
        void DeleteTrader(int TraderID);
#if MTPA_V1_MEMBERS
        int PlaceOrder(int TraderID, [MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.Struct)] object AdditionalParams, MTPA_SOrder Order);
#endif
        void CancelOrder(int TraderID, int OrderID);
        bool IsConnected { get; }
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3002")]
    public interface MTPA_ITradingPlugin3 : MTPA_ITradingPlugin
    {
        int PlaceOrder(int TraderId, [MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.BStr)] string Account,
            [MarshalAs(UnmanagedType.Struct)] object AdditionalParams, MTPA_SOrder3 Order);
        void RequestUpdates(MTPA_UpdatableItems UpdateCategory);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3003")]
    public interface MTPA_ITradingPluginInfo
    {
        MTPA_OrdrsProcessingBasis OrdresProcessingBasis { get; }
        string PropertyWindowCLSID { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3004")]
    public interface MTPA_ITradingPluginInfo2 : MTPA_ITradingPluginInfo
    {
        string[] Accounts { get; }
        string[] AccountNames { get; }
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3005")]
    public interface MTPA_ITradingPluginInfo3 : MTPA_ITradingPluginInfo2
    {
        /// <summary>The typelib's indexed property SupportedTIFs[OrderCategory] (MTPA_OrdrTimeInForce values), as its accessor.</summary>
        int[] get_SupportedTIFs(MTPA_OrdrCtgry OrderCategory);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3006")]
    public interface MTPA_ITradingPluginSymbology
    {
#if MTPA_V1_MEMBERS
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_BrokerSymbolName(MTPA_MCSymbolInfo MCSymbolInfo);
        void RequestMarketPosition([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
#endif
        void SubscribeToRT([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
        void UnsubscribeFromRT([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3007")]
    public interface MTPA_ITradingPluginSymbology2 : MTPA_ITradingPluginSymbology
    {
        MTPA_MCSymbolCategories get_SymbolCategory([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3008")]
    public interface MTPA_ITradingPluginSymbology3 : MTPA_ITradingPluginSymbology
    {
        MTPA_MCSymbolInfo2 get_MCSymbolInfo([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName);
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_BrokerSymbolName(MTPA_MCSymbolInfo2 MCSymbolInfo);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3009")]
    public interface MTPA_ITradingPluginOrdersModify
    {
        MTPA_ModifiableOrderFields ModifiableFields { get; }
#if MTPA_V1_MEMBERS
        void ModifyOrder(int TraderId, int OrderID, [MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.BStr)] string Account,
            [MarshalAs(UnmanagedType.Struct)] object AdditionalParams, MTPA_SOrder Order, MTPA_ModifiableOrderFields fFields);
#endif
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F300A")]
    public interface MTPA_ITradingPluginOrders3Modify : MTPA_ITradingPluginOrdersModify
    {
        void ModifyOrder(int TraderId, int OrderID, [MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.BStr)] string Account,
            [MarshalAs(UnmanagedType.Struct)] object AdditionalParams, MTPA_SOrder3 Order, MTPA_ModifiableOrderFields fFields);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F300B")]
    public interface MTPA_ITraderPropertiesInfo
    {
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Property(int TraderId, [MarshalAs(UnmanagedType.Struct)] object AdditionalParams, MTPA_TraderProperties Property);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F300C")]
    public interface MTPA_IPluginPropertiesInfo
    {
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Property(MTPA_PluginProperties Property);
    }

    /// <summary>Saving the plug-in's connection and trader parameters in the core's workspace.</summary>
    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F300D")]
    public interface MTPA_ITPSerializable
    {
        byte[] SerializeConnectionParams([MarshalAs(UnmanagedType.Struct)] object Val);
        [return: MarshalAs(UnmanagedType.Struct)]
        object DeSerializeConnectionParams(byte[] Stream);
        byte[] SerializeTraderAdditionalParams([MarshalAs(UnmanagedType.Struct)] object Val);
        [return: MarshalAs(UnmanagedType.Struct)]
        object DeSerializeTraderAdditionalParams(byte[] Stream);
    }

    /// <summary>The plug-in's settings window (a COM class of its own, CLSID from PropertyWindowCLSID).</summary>
    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F300E")]
    public interface MTPA_ITradingPluginPropertiesWindow
    {
        bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo);
        bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F300F")]
    public interface MTPA_ITradingPluginPropertiesWindow2
    {
        bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo);
        bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo);
    }

    /// <summary>Per-plug-in values of the core's e-mail notification settings.</summary>
    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3010")]
    public interface IEmailSettingsLocal
    {
        void get_LocalValue([MarshalAs(UnmanagedType.BStr)] string bsKey, [MarshalAs(UnmanagedType.Struct)] ref object pVal);
        void put_LocalValue([MarshalAs(UnmanagedType.BStr)] string bsKey, [MarshalAs(UnmanagedType.Struct)] ref object pVal);
    }

    // ---- what the core implements and hands to the plug-in ----

    /// <summary>The core's e-mail dialog and sender (CLSID a812e02b-99da-4420-9c5c-af0bdb65b1bd).</summary>
    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3020")]
    public interface ILocalEmailSettingsDlgShow
    {
        void Show(int ParentHWND, [MarshalAs(UnmanagedType.BStr)] string Caption, [MarshalAs(UnmanagedType.IUnknown)] object LocalSettings);
        void SendMail([MarshalAs(UnmanagedType.BStr)] string Subject, [MarshalAs(UnmanagedType.BStr)] string Text, [MarshalAs(UnmanagedType.Struct)] object Attachments);
    }

    /// <summary>The core's side given to the settings window: the parameters it edits.</summary>
    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3021")]
    public interface MTPA_HOST_ITradingPlugin
    {
        object ConnectionParams { [return: MarshalAs(UnmanagedType.Struct)] get; [param: MarshalAs(UnmanagedType.Struct)] set; }
        object TraderAdditionalParams { [return: MarshalAs(UnmanagedType.Struct)] get; [param: MarshalAs(UnmanagedType.Struct)] set; }
    }

    /// <summary>The core's event sink given to Initialize.</summary>
    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3022")]
    public interface MTPA_HOST_ITradingPluginEvents
    {
        void OnRealTime([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price);
        void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, [MarshalAs(UnmanagedType.BStr)] string Message);
    }

    [ComImport, Guid("3A6B1C20-7E41-4F0C-8D52-6C1B0E9F3023")]
    public interface MTPA_HOST_ITradingPluginEvents3 : MTPA_HOST_ITradingPluginEvents
    {
        void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, [MarshalAs(UnmanagedType.BStr)] string Message);
        void OnConnectionState(MTPA_ConnectionState State, [MarshalAs(UnmanagedType.BStr)] string Message);
        void OnOrderState([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.BStr)] string Account, int OrderID,
            MTPA_SOrder3 Order, MTPA_OrdrsStatus Status, int FilledContracts, double AvgFillPrice, double LastFillPrice,
            [MarshalAs(UnmanagedType.BStr)] string BrokerOrderID, [MarshalAs(UnmanagedType.BStr)] string ErrorMessage);
        void OnAccountUpdates([MarshalAs(UnmanagedType.BStr)] string Account, MTPA_AccountAttribites Attribute, double Value);
        void OnAccountUpdatesEx([MarshalAs(UnmanagedType.BStr)] string Account, [MarshalAs(UnmanagedType.BStr)] string Attribute, [MarshalAs(UnmanagedType.BStr)] string Value);
        void OnAccountListChanged(string[] Accounts);
        void OnPositionUpdates([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.BStr)] string Account, MTPA_PositionAttribites Attribute, double Value);
        void OnPositionUpdates2([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.BStr)] string Account, MTPA_PositionAttribites Attribute, double Value,
            [MarshalAs(UnmanagedType.BStr)] string Currency);
        void OnMarketPosition([MarshalAs(UnmanagedType.BStr)] string BrokerSymbolName, [MarshalAs(UnmanagedType.BStr)] string Account, int Position, double AvgPrice);
    }

    // ---- structures ----

    /// <summary>An order (first version).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct MTPA_SOrder
    {
        public MTPA_OrdrActn Action;
        public MTPA_OrdrCtgry Category;
        public MTPA_OrdrType Type;
        public int Quantity;
        public double LimitPrice;
        public double StopPrice;
    }

    /// <summary>An order as the core places, modifies and reports it.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct MTPA_SOrder3
    {
        public MTPA_OrdrActn Action;
        public MTPA_OrdrCtgry Category;
        public MTPA_OrdrType Type;
        public int Quantity;
        public double LimitPrice;
        public double StopPrice;
        public MTPA_OrdrTimeInForce TIFType;
        public DateTime TIFGTDDate;
        /// <summary>Id of the order this one replaces (0: none).</summary>
        public int ReplacedOrderID;
        /// <summary>Id of the entry order an exit order belongs to (0: none).</summary>
        public int FromEntryID;
        public long tag;
    }

    /// <summary>A symbol as the core describes it (first version).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct MTPA_MCSymbolInfo
    {
        [MarshalAs(UnmanagedType.BStr)] public string SymbolName;
        [MarshalAs(UnmanagedType.BStr)] public string SymbolRoot;
        [MarshalAs(UnmanagedType.BStr)] public string SymbolDescription;
        [MarshalAs(UnmanagedType.BStr)] public string SymbolExchange;
        public MTPA_MCSymbolCategories SymbolCategory;
        public DateTime SymbolExpiry;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct MTPA_MCSymbolInfo2
    {
        [MarshalAs(UnmanagedType.BStr)] public string SymbolName;
        [MarshalAs(UnmanagedType.BStr)] public string SymbolRoot;
        [MarshalAs(UnmanagedType.BStr)] public string SymbolDescription;
        [MarshalAs(UnmanagedType.BStr)] public string SymbolExchange;
        public MTPA_MCSymbolCategories SymbolCategory;
        public MTPA_MCSymbolCurrency SymbolCurrency;
        public double PriceScale;
        public double MinMove;
        public double BigPointValue;
        public DateTime SymbolExpiry;
        public double StrikePrice;
        public MTPA_PutOrCall PutOrCall;
        /// <summary>Fields of this structure the plug-in does not fill.</summary>
        public MTPA_SymbolFields UnsupportedFields;
    }

    // ---- enums ----

    public enum MTPA_ConnectionState
    {
        csDisconnected = 0,
        csConnecting = 1,
        csConnected = 2,
        /// <summary>The connection failed or was lost.</summary>
        csProblems = 3,

        MTPA_Disconnected = csDisconnected, MTPA_CON_DISCONNECTED = csDisconnected, csProviderDisconnected = csDisconnected,
        MTPA_Connecting = csConnecting, MTPA_CON_CONNECTING = csConnecting,
        MTPA_Connected = csConnected, MTPA_CON_CONNECTED = csConnected, csProviderConnectionSuccessful = csConnected,
    }

    /// <summary>Order states (numbered as IxteTo.Broker.EOrderState of the shared sources).</summary>
    public enum MTPA_OrdrsStatus
    {
        osPending = 0,
        /// <summary>Accepted by the broker and working.</summary>
        osSubmitted = 1,
        osCanceled = 2,
        osFilled = 3,
        osRejected = 4,
        /// <summary>Sent to the broker, not yet acknowledged.</summary>
        osSent = 5,
        osPartFilled = 7,
        osDoneForDay = 9,

        MTPA_Pending = osPending,
        MTPA_OS_SUBMITTED = osSubmitted, MTPA_OrdrStatusRecieved = osSubmitted, MTPAORSTATUS_WORKING = osSubmitted,
        MTPA_Cancelled = osCanceled, MTPA_OS_CANCELLED = osCanceled, MTPA_OrdrStatusCancled = osCanceled, MTPAORSTATUS_CANCELED = osCanceled,
        MTPA_Filled = osFilled, MTPA_OS_FILLED = osFilled, MTPA_OrdrStatusFilled = osFilled, MTPAORSTATUS_FILLED = osFilled,
        MTPA_Rejected = osRejected, MTPA_OS_REJECTED = osRejected, MTPA_OrdrStatusRejected = osRejected, MTPAORSTATUS_REJECTED = osRejected,
        eMTPA_OS_Rejected = osRejected, ordRejected = osRejected,
        MTPAORSTATUS_NEW = osSent,
        MTPA_OS_PARTIAL_FILLED = osPartFilled, MTPA_OrdrStatusPartFilled = osPartFilled, MTPAORSTATUS_PARTIALLY_FILLED = osPartFilled,
        MTPA_OrdrStatusDoneForDay = osDoneForDay,
    }

    public enum MTPA_OrdrActn
    {
        oaBuy = 1,
        oaSell = 2,

        MTPA_OA_Buy = oaBuy, MTPA_ORACT_BUY = oaBuy, MTPA_OrdrActnBuy = oaBuy, MTPA_BUY_OPEN = oaBuy,
        MTPA_ORACT_SELL = oaSell, MTPA_OrdrActnSell = oaSell,
    }

    public enum MTPA_OrdrCtgry
    {
        /// <summary>Unknown or other category.</summary>
        ocOther = 0,
        ocMarket = 1,
        ocStop = 2,
        ocLimit = 3,
        ocStopLimit = 4,
        ocOCO = 5,
        MTPA_OC_RFQ = 6,
        /// <summary>Market once the stop price is touched, the limit price as reference.</summary>
        MTPA_STOP_MARKET = 7,
        MTPA_OrdrCtgrySimulatedLimit = 8,
        MTPA_OrdrCtgrySimulatedMarket = 9,

        MTPA_OC_Unknown = ocOther,
        MTPA_OC_Simple = ocMarket, MTPA_MARKET = ocMarket, MTPA_ORCAT_MARKET = ocMarket, MTPAORCAT_FIRST_MARKET = ocMarket, MTPA_OrdrCtgryMarket = ocMarket,
        MTPA_OC_Stop = ocStop, MTPA_STOP = ocStop, MTPA_ORCAT_STOP = ocStop, MTPAORCAT_STOP = ocStop, MTPA_OrdrCtgryStop = ocStop,
        MTPA_OC_Limit = ocLimit, MTPA_ORCAT_LIMIT = ocLimit, MTPAORCAT_SECOND_LIMIT = ocLimit, MTPA_OrdrCtgryLimit = ocLimit,
        MTPA_OC_StopLimit = ocStopLimit, MTPA_STOP_LIMIT = ocStopLimit, MTPA_OrdrCtgryStopLimit = ocStopLimit,
    }

    public enum MTPA_OrdrType
    {
        otRegular = 0,
        MTPA_SimulatedOrder = 1,
        /// <summary>An entry order (FENBEREL tells entries from exits).</summary>
        MTPA_ENTRY = 2,

        MTPA_OT_Normal = otRegular, MTPA_ORTP_SIMPLE = otRegular,
    }

    public enum MTPA_OrdrTimeInForce
    {
        MTPA_TIF_NONE = 0,
        otfDay = 1,
        MTPA_TIF_GTC = 2,
        otfOpen = 3,
        otfGoodTillDate = 4,
        otfImmediateOrCancel = 5,
        MTPA_TIF_FillOrKill = 6,
        otfAllOrNone = 7,

        MTPA_OTIF_DAY = otfDay, MTPA_TIF_Day = otfDay,
        MTPA_TIF_IOC = otfImmediateOrCancel,
        MTPA_OrdrTimeInForceFillOrKill = MTPA_TIF_FillOrKill,
    }

    /// <summary>PaperTradingPlugin's name of MTPA_OrdrTimeInForce (same values).</summary>
    public enum MTPA_TimeInForce
    {
        tifDay = MTPA_OrdrTimeInForce.otfDay,
    }

    [Flags]
    public enum MTPA_ModifiableOrderFields
    {
        moOrdrQuantity = 0x1,
        moOrdrCategory = 0x2,
        ModifyStopPrice = 0x4,
        ModifyLimitPrice = 0x8,
        /// <summary>The plug-in modifies by sending a new order.</summary>
        MTPA_MOF_SEND_ORDER = 0x10,
        /// <summary>The plug-in modifies by cancelling the order.</summary>
        MTPA_MOF_CANCEL_ORDER = 0x20,

        MOF_QTY = moOrdrQuantity, MTPA_ChangeOrderSize = moOrdrQuantity,
        MTPA_Modify_Stop = ModifyStopPrice,
        MTPA_Modify_Limit = ModifyLimitPrice,
        MOF_PRICE = ModifyStopPrice | ModifyLimitPrice, MTPA_ChangeOrderPrice = ModifyStopPrice | ModifyLimitPrice,
    }

    /// <summary>How the core hands out orders: per trader, as they come in real time, or per order ticket.</summary>
    public enum MTPA_OrdrsProcessingBasis
    {
        obTrader = 0,
        obRealtime = 1,
        MTPA_OPB_OrderTicket = 2,

        MTPA_PROCESS_PER_TRADER = obTrader,
    }

    /// <summary>Message kinds (numbered as IxteTo.Common.EMessageCodes: Info, Warning, Error).</summary>
    public enum MTPA_MessageType
    {
        mtInformation = 0,
        mtWarning = 1,
        mtError = 2,
        MTPA_MSG_DEBUG = 3,
        /// <summary>A message for the trader (shown with the trader's orders).</summary>
        mtTrader = 4,

        MTPA_Info = mtInformation,
        MTPA_Warning = mtWarning, MTPA_MSG_WARNING = mtWarning,
        MTPA_Error = mtError, MTPA_MSG_ERROR = mtError,
    }

    public enum MTPA_ErrorCodes
    {
        MTPA_NoError = 0,
        ecUnknownError = 1,
        ecConnectionFailed = 2,
        ecTwsLostConnection = 3,
        MTPA_ERR_TO_BE_DONE = 4,

        MTPA_ERR_NO_ERROR = MTPA_NoError,
        MTPA_ERR_UNDEFINED = ecUnknownError,
        MTPA_ConnectionFailed = ecConnectionFailed,
        MTPA_ConnectionLost = ecTwsLostConnection,
    }

    /// <summary>Who a broker message is for (numbered as IxteTo.Common.EMessageAddressee: All, BrokerProfile, Datafeed).</summary>
    public enum MTPA_CallAddressee
    {
        MTPA_CA_Trading = 1,
    }

    public enum MTPA_RTPriceType
    {
        ptTrade = 0,
        ptBid = 1,
        ptOffer = 2,

        MTPA_RT_Last = ptTrade, MTPA_RT_LAST_SALE = ptTrade, MTPA_RT_TRADE = ptTrade, rtLast = ptTrade,
        MTPA_RT_Bid = ptBid, MTPA_RT_BID = ptBid, rtBid = ptBid,
        MTPA_RT_Ask = ptOffer, MTPA_RT_ASK = ptOffer, rtAsk = ptOffer,
    }

    public enum MTPA_AccountAttribites
    {
        MTPA_AccountBalance = 0,
        aaEquity = 1,
        aaEquityWithLoanValue = 2,
        aaAvailFunds = 3,
        aaTotalPositionsPNL = 4,

        MTPA_AC_CASH_BALANCE = MTPA_AccountBalance,
        MTPA_AC_AVAILABLE_FUNDS = aaAvailFunds,
        MTPA_AC_UNREALIZED_PL = aaTotalPositionsPNL,
    }

    public enum MTPA_PositionAttribites
    {
        MTPA_PositionQuantity = 0,
        MTPA_PositionAvgPrice = 1,
        paOpenPL = 2,
        paClosedPL = 3,

        paOpenPNL = paOpenPL, MTPA_PositionPL = paOpenPL, MTPA_PA_OPENPL = paOpenPL,
        paRealizedPNL = paClosedPL,
    }

    [Flags]
    public enum MTPA_UpdatableItems
    {
        uiAccountSummary = 0x1,
        uiPositions = 0x2,
        uiOrders = 0x4,

        uiAccounts = uiAccountSummary, MTPA_UpdAccounts = uiAccountSummary, MTPA_UI_ACCOUNTS = uiAccountSummary,
        uiMarketPosition = uiPositions, MTPA_UpdPositions = uiPositions, MTPA_UI_POSITIONS = uiPositions,
        MTPA_UpdOrdersStates = uiOrders, MTPA_UI_ORDERS = uiOrders,
    }

    public enum MTPA_TraderProperties
    {
        tpAccount = 0,

        tpSelectedAccount = tpAccount, MTPA_TP_Account = tpAccount, MTPA_TRADER_PROP_ACCOUNT = tpAccount,
    }

    public enum MTPA_PluginProperties
    {
        plBroker = 0,
        pDataFeed = 1,
    }

    public enum MTPA_MCSymbolCategories
    {
        mcFutures = 0,
        mcStocksCFD = 1,
        CATEGORY_CFD = 2,
        CATEGORY_CASH = 3,
        MTPA_ForexSpot = 4,
        MTPA_ForexReal = 5,
        MTPA_ForexNDF = 6,
        MTPA_MCSYMCAT_Commodities = 7,
        MTPA_MCSYMCAT_HardAssets = 8,
        MTPA_MCSYMCAT_Unspecified = 9,
        MTPA_SCTYPE_ETF = 10,
        MTPA_SCTYPE_STOCK_OPTION = 11,

        MTPA_GGCT_Futures = mcFutures, CATEGORY_FUTURE = mcFutures,
        MTPA_GGCT_Equities = mcStocksCFD, CATEGORY_STOCK = mcStocksCFD, MTPA_SCTYPE_STOCK = mcStocksCFD,
        CATEGORY_FOREX = MTPA_ForexSpot,
    }

    public enum MTPA_MCSymbolCurrency
    {
        MTPA_SymbolCodeNone = 0,
        MTPA_SymbolUSD = 1,
        MTPA_SymbolEUR = 2,
        MTPA_SymbolGBP = 3,
        MTPA_SymbolJPY = 4,
        MTPA_SymbolCHF = 5,
        MTPA_SymbolCAD = 6,
        MTPA_SymbolAUD = 7,
        MTPA_SymbolNZD = 8,
        MTPA_SymbolHKD = 9,
        MTPA_SymbolSGD = 10,
        MTPA_SymbolSEK = 11,
        MTPA_SymbolNOK = 12,
        MTPA_SymbolTRY = 13,
        MTPA_SymbolZAR = 14,
    }

    public enum MTPA_PutOrCall
    {
        MTPA_Put = 0,
        MTPA_Call = 1,
    }

    /// <summary>MTPA_MCSymbolInfo2 fields, as bits of UnsupportedFields.</summary>
    [Flags]
    public enum MTPA_SymbolFields
    {
        mcExpiry = 0x1,
        mcStrikePrice = 0x2,
        mcOptionRight = 0x4,
        mcMinMove2 = 0x8,
        norvoTorSign = 0x10,
        MTPA_SF_Cusip = 0x20,
        MTPA_SF_Isin = 0x40,
        MTPA_SF_AlternateExchanges = 0x80,
        MTPA_SF_TradingHours = 0x100,
        MTPA_SF_Country = 0x200,
    }
}
