// The broker-API (ITS_API) types BRILEREXClass uses beside those of BRILEREX_Structs.cs: a copy of 025 PRILEDEX/Logic.cs
// (namespace PRILEDEX) in namespace BRILEREX, as this plug-in carries its own; with the members 041 uses that Logic.cs
// lacks (OrderFilledPartially, m_ContFut, DOMAdd/DOMRemove, OnOrderHistoryStateDelegate, LogLevel, ITS_API_enResults).
using System;
using System.Runtime.InteropServices;

namespace BRILEREX
{
    public enum ITS_API_enResults
    {   RES_FAIL = 0,
        RES_OK   = 1
    }

    public enum LogLevel
    {   LogLevel_Error = 0,
        All            = 1,
        OnlyLogon      = 2,
        NoRTCalc       = 3
    }

    public enum E_DOMOperation
    {   DOMAdd         = 1,
        DOMUpdate      = 2,
        DOMRemove      = 3
    }

    public enum TORLAFENHistoryType
    {   TickHistory              = 0,
        MinuteHistory            = 1,
        DayHistory               = 2,
        AskTickHistory           = 3,
        AskMinuteHistory         = 4,
        AskDayHistory            = 5,
        BidTickHistory           = 6,
        BidMinuteHistory         = 7,
        BidDayHistory            = 8,
        OrderHistory             = 9
    };

    public enum TORLAFENReplayType
    {   ReplayType_PnL     = 1,
        ReplayType_Orders  = 2,
        ReplayType_All     = 3
    };

    public enum TORLAFENOrderTIF
    {   OrderDAY      = 0,
        OrderGTC      = 1,
        OrderFOK      = 2,
        OrderIOC      = 3,
        OrderAON      = 4,
        OrderGTD      = 5
    };

    public enum TORLAFENOrderState
    {   OrderNone      = 0,  OrderSent      = 1,
        OrderAccepted  = 2,  OrderHeld      = 3,
        OrderWorking   = 4,  OrderCompleted = 5,
        OrderCancelled = 6,  OrderRejected  = 7,
        OrderUnknown   = 8,  OrderFilledPartially = 9
    }

    public enum TORLAFENOrderCollType
    {   OrderBatch = 0,
        OCOBatch   = 1
    };

    public enum TORLAFENOrderType
    {   MarketOrder    = 0,
        LimitOrder     = 1,
        StopOrder      = 2,
        StopLimitOrder = 3
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENAvgPositionChangedEvent
    {   [MarshalAs(UnmanagedType.BStr)] public String m_Contract;
        [MarshalAs(UnmanagedType.BStr)] public String m_Account;
        [MarshalAs(UnmanagedType.I4)] public int m_Size;
        public double m_OpenPL;
        public double m_AvgOpenFillPrice;
        public double m_AccountNetLiq;
        public double m_AccountCash;
        public double m_AccountOpenPL;
        public double m_PurchasingPower;
        public double m_TotalMargin;
        [MarshalAs(UnmanagedType.BStr)] public String m_Currency;
        public double m_RealizedPL;
        [MarshalAs(UnmanagedType.I4)] public int m_Flags;
        [MarshalAs(UnmanagedType.BStr)] public String m_AccountCurrency;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENBarData
    {   public DateTime[]       m_Time;
        public double[]         m_Open;
        public double[]         m_High;
        public double[]         m_Low;
        public double[]         m_Close;
        public double[]         m_Volume;
        public double[]         m_UpVolume;
        public double[]         m_DownVolume;
        public int[]            m_Ticks;
        public int[]            m_UpTicks;
        public int[]            m_DownTicks;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENTickData
    {   public DateTime[]       m_Time;
        public double[]         m_Price;
        public int[]            m_Size;
        public int[]            m_Type;
        public double[]         m_AskPrice;
        public double[]         m_BidPrice;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENConnectParams
    {    [MarshalAs(UnmanagedType.BStr)] public String m_Server;
         public Int32 m_numPort;
         [MarshalAs(UnmanagedType.BStr)] public String m_Login;
         [MarshalAs(UnmanagedType.BStr)] public String m_Password;
         public bool m_bAllowRemoting;
         public bool m_bNativeStopPrice;
         public bool m_bConvertSTLToLMT;
         public bool m_bCalcStatusLine;
    };

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct OECDOMRowArr
    {   public int[]            Id;
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] public String[] MarketMaker;
        public double[]         Ask;
        public float[]          AskSize;
        public double[]         BestAsk;
        public DateTime[]       AskTime;
        public double[]         Bid;
        public float[]          BidSize;
        public double[]         BestBid;
        public DateTime[]       BidTime;
        public double[]         Last;
        public float[]          LastSize;
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I4)] public E_DOMOperation[] Operation;
        public int[]            Flags;
        public short[]          bDepthL2;
    }

    [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode,Pack=1)]
    public struct TORLAFENHistoryRequestParams
    {
        public int m_ID;
        public TORLAFENHistoryType m_Type;
        [MarshalAs(UnmanagedType.BStr)] public String m_Contract;
        public DateTime m_StartTime;
        public DateTime m_FinishTime;
        public bool m_ContFut;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderAddParams
    {   public TORLAFENOrderTIF m_Flags;
        [MarshalAs(UnmanagedType.BStr)] public String m_Account;
        public DateTime m_Expiry;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderBaseData
    {   [MarshalAs(UnmanagedType.I4)] public int m_IntOrderID;
        [MarshalAs(UnmanagedType.I4)] public int m_BrokerOrderID;
        [MarshalAs(UnmanagedType.I4)] public int m_OCOID;
        [MarshalAs(UnmanagedType.BStr)] public String m_Contract;
        [MarshalAs(UnmanagedType.BStr)] public String m_Account;
        [MarshalAs(UnmanagedType.I4)] public int m_FilledQuantity;
        [MarshalAs(UnmanagedType.I4)] public int m_TotalQuantity;
        public double m_AvgPrice;
        public bool m_IsEntry;
        public bool m_IsBuy;
        public TORLAFENOrderType m_Type;
        public double m_Price;
        public double m_Price2;
        public TORLAFENOrderTIF m_Flags;
        public DateTime m_Expiry;
        public bool m_IsManual;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderCollParams
    {   public TORLAFENOrderCollType m_CollType;
        public TORLAFENOrderParams[] m_Params;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderFill
    {   public bool m_Active;
        [MarshalAs(UnmanagedType.BStr)] public String m_Comments;
        public double m_Commission;
        public double m_Price;
        public int m_Quantity;
        public DateTime m_Timestamp;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderFilledEvent
    {   public TORLAFENOrderBaseData m_BaseData;
        public TORLAFENOrderFill m_OrderFill;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderParams
    {   [MarshalAs(UnmanagedType.I4)] public int m_IntOrderID;
        public TORLAFENOrderType m_Type;
        public bool m_bBuy;
        public double m_Price1;
        public double m_Price2;
        [MarshalAs(UnmanagedType.I4)] public int m_Quantity;
        public TORLAFENOrderAddParams m_AddParams;
        public bool m_bEntry;
        public bool m_bModify;
        public bool m_bManualTrading;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderStateEvent
    {   public TORLAFENOrderBaseData m_BaseData;
        public TORLAFENOrderState m_OrderState;
        public TORLAFENOrderState m_OldOrderState;
        [MarshalAs(UnmanagedType.BStr)] public String m_Text;
    }

    public delegate void OnAccountListDelegate(string[] Accounts, string[] AccountNames);
    public delegate void OnAvgPositionChangedDelegate(TORLAFENAvgPositionChangedEvent AvgPositionChangedEvent);
    public delegate void OnBarsReceivedDelegate(TORLAFENDataInfo DataInfo, TORLAFENBarData BarData);
    public delegate void OnConnectedDelegate();
    public delegate void OnContractDataDelegate(TORLAFENContractData ContractData);
    public delegate void OnContractStatusDelegate(string Contr, string FullName, bool bReady);
    public delegate void OnDOMChangedDelegate(string Contr, OECDOMRowArr DOMData);
    public delegate void OnDisconnectedDelegate(bool Unexpected);
    public delegate void OnErrorDelegate(string strMessage);
    public delegate void OnOrderFilledDelegate(TORLAFENOrderFilledEvent OrderFilledEvent);
    public delegate void OnOrderStateDelegate(TORLAFENOrderStateEvent OrderStateEvent);
    public delegate void OnPriceChangedDelegate(OECRTDataArr RTData);
    public delegate void OnTicksReceivedDelegate(TORLAFENDataInfo DataInfo, TORLAFENTickData TickData);
    public delegate void OnOrderHistoryStateDelegate(long TransID, TORLAFENOrderStateEvent[] OrderStateEvent);
}
