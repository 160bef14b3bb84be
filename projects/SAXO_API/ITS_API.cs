// The platform core's broker-API type library (ITS_API) as SAXO_API imports it: copied from 025 PRILEDEX/Logic.cs
// (an older, smaller import) and completed with the members, enum values and constants the SAXO plug-in uses.
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SAXO_API
{
    public struct PriceTrendInfo{
        public double m_PrevTrade;
        public TORLAFENTradeType m_PriceTrend;

        public PriceTrendInfo(double PrevTrade)
        {
            m_PriceTrend = TORLAFENTradeType.TradeType_Unknown;
            m_PrevTrade = PrevTrade;
        }
        public bool IsInited() 
        {
            return 0.0 != m_PrevTrade;
        }
        public int Update(float Ask,float Bid,float Trade)
        {
            if(IsInited())
            {
                if(Trade > m_PrevTrade)
                    m_PriceTrend = TORLAFENTradeType.TradeType_TREND_UP;
                else if(Trade < m_PrevTrade)
                    m_PriceTrend = TORLAFENTradeType.TradeType_TREND_DOWN;
            }
            float	fDistAsk = System.Math.Abs(Ask - Trade);
            float	fDistBid = System.Math.Abs(Bid - Trade);
            TORLAFENTradeType tradeLocation = (fDistAsk < fDistBid) ? TORLAFENTradeType.TradeType_TREND_UP: (fDistAsk > fDistBid) ? TORLAFENTradeType.TradeType_TREND_DOWN : m_PriceTrend;
            TORLAFENTradeType	nTradeType;
            if(Trade == Bid && (TORLAFENTradeType.TradeType_TREND_DOWN == tradeLocation || Trade != Ask))
                nTradeType = TORLAFENTradeType.TradeType_BID;
            else if(Trade == Ask)
                nTradeType = TORLAFENTradeType.TradeType_ASK;
            else if(Trade > Ask)
                nTradeType = TORLAFENTradeType.TradeType_ABOVE_ASK;
            else if(Trade < Bid)
                nTradeType = TORLAFENTradeType.TradeType_BELOW_BID;
            else
                nTradeType = TORLAFENTradeType.TradeType_BETWEEN_ASK_BID;

            int retVal = (int)nTradeType | (int)tradeLocation; 

            m_PrevTrade = Trade;
            return retVal;
        }
    }

    public enum E_DOMFlag
    {   DOMAsk         = 0x1,
        DOMAskSize     = 0x2,
        DOMAskTime     = 0x4,
        DOMBid         = 0x8,
        DOMBidSize     = 0x10,
        DOMBidTime     = 0x20,
        DOMRowID       = 0x40,
        DOMBestAsk     = 0x80,
        DOMBestBid     = 0x100,
        DOMLast        = 0x200,
        DOMLastSize    = 0x400
    }

    public enum E_DOMOperation
    {   DOMInsert      = 1,
        DOMUpdate      = 2,
        DOMDelete      = 3
    }

    public enum E_PositionChanged_Type
    {   PosChangedAccount     = 1,
        ClearingPosClosedPnL  = 2
    }

    [Guid("a8b40262-6fea-449d-93a9-409fb8730d9c")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITS_APIEvents : IDisposable
    {
        void OnConnected();
        void OnConnectFailed(string strReason);
        void OnDisconnected(bool Unexpected);
        void OnAccountList(string[] Accounts, string[] AccountNames);
        void OnPriceChanged(OECRTDataArr RTData);
        void OnTicksReceived(TORLAFENDataInfo DataInfo, TORLAFENTickData TickData);
        void OnBarsReceived(TORLAFENDataInfo DataInfo, TORLAFENBarData BarData);
        void OnError(string strMessage);
        void OnContractData(TORLAFENContractData ContractData);
        void OnOrderState(TORLAFENOrderStateEvent OrderStateEvent);
        void OnOrderFilled(TORLAFENOrderFilledEvent OrderFilledEvent);
        void OnOrderConfirmed(TORLAFENOrderConfirmedEvent OrderConfirmedEvent);
        void OnAvgPositionChanged(TORLAFENAvgPositionChangedEvent AvgPositionChangedEvent);
        void OnDOMChanged(string Contr, OECDOMRowArr DOMData);
        void OnContractStatus(string Contr, string FullName, bool bReady);
        void OnSymbolList(long TransID, TORLAFENContractData[] ContrData);
        void OnOrderHistoryState(long TransID, TORLAFENOrderStateEvent[] OrderStateEvent);
    }

    [Guid("4e3008c1-0608-4bd9-b473-65d60aaaf5f6")]
    public interface ITS_APIInterface
    {
        int Initialize(TORLAFENConnectParams ConnectParams);
        int UnInitialize();
        int RequestAccountList();
        int Connect();
        int Disconnect();
        int IsContractReady(string strContract);
        int Subscribe(TORLAFENDataInfo SubscrInfo);
        int Unsubscribe(TORLAFENDataInfo SubscrInfo);
        int RequestHistory(TORLAFENHistoryRequestParams HistoryRequestParams);
        int RequestSymbolList(long TransID, string strSymbol, string strExchange, TORLAFENContractType ContrType);
        int RequestContractList(TORLAFENContractData ContractData);
        int PlaceOrder(string strContract, TORLAFENOrderParams OrderParams);
        int PlaceOrderColl(string strContract, TORLAFENOrderCollParams OrderCollParams);
        int CancelOrder(long IntOrderID);
        int RequestPositionInfo(string strContract);
        int SendCurrentPrices();
        int StartReplay(TORLAFENReplayType ReplayType);
        int SetReconnectPeriod(int ReconnectPeriod);
        int IsRemoteHostingEnabled();
        int IsConnectionClosed();
        int GetConfigValue(string Name, ref string Value);
        int GetCurPrices(string strContract, ref OECRTDataArr RTData);
        int RequestOrderListHistory(TORLAFENHistoryRequestParams HistoryRequestParams);
        int SetCalcStatusLine(bool CalcStatusLine);
        int SetConvertOptions(bool bNativeStopPrice, bool bConvertSTLToLMT);
    }

    [Guid("e1275d52-3fea-46d3-a089-ee55b039880e")]
    [ComVisible(true)]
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

    [Guid("dcd24f7c-8a05-4eaa-ab5a-377fe3c18285")]
    [ComVisible(true)]
    public enum TORLAFENReplayType 
    {   ReplayType_PnL     = 1,
        ReplayType_Orders  = 2,
        ReplayType_All     = 3,
        ReplayType_ClosedOrders = 4
    };
        
    [Guid("e7ee25b1-db58-4a52-816b-1cc400ddeae8")]
    [ComVisible(true)]
    public enum TORLAFENSubscrType
    {   SubscrType_Status            = 0,
        SubscrType_Tick              = 1,
        SubscrType_Minute            = 2,
        SubscrType_DOM               = 3,
        SubscrType_TickFromStatus    = 4,
        SubscrType_AskMinute         = 5,
        SubscrType_BidMinute         = 6,
        SubscrType_AccountRT         = 7,
        SubscrType_DefaultStatus     = 8
    };

    [Guid("67954da3-b263-402f-87b4-0c3577491c33")]
    [ComVisible(true)]
    public enum TORLAFENOrderTIF
    {   OrderDAY      = 0,
        OrderGTC      = 1,
        OrderFOK      = 2,
        OrderIOC      = 3,
        OrderAON      = 4, //- all or none
        OrderGTD      = 5
    };

    [Guid("accce8e8-2f15-40c0-8ca1-d3328c6ca583")]
    [ComVisible(true)]
    public enum TORLAFENContractType 
    {   BaseContract    = 0, FutureContract      = 1, 
        OptionContract  = 2, ForexContract       = 3, 
        EquityContract  = 4,  IndexContract       = 5,
        CFDContract     = 6,  BondContract        = 7
    };

    [Guid("a1989816-b5a3-42f8-96fb-b390375787d7")]
    [ComVisible(true)]
    public enum TORLAFENOrderState
    {   OrderNone      = 0,  OrderSent      = 1,
        OrderAccepted  = 2,  OrderHeld      = 3,
        OrderWorking   = 4,  OrderCompleted = 5,
        OrderCancelled = 6,  OrderRejected  = 7,
        OrderUnknown   = 8,  OrderActive    = 9
    }

    [Guid("666762fe-3d6e-4bf1-8bed-b9282351398a")]
    [ComVisible(true)]
    public enum TORLAFENOrderCollType 
    {   OrderBatch = 0,
        OCOBatch   = 1
    };

    [Guid("711be032-35ec-4279-a2d7-f78bd44a4311")]
    [ComVisible(true)]
    public enum TORLAFENOrderType   
    {   MarketOrder    = 0,
        LimitOrder     = 1,
        StopOrder      = 2,
        StopLimitOrder = 3,
        Unknown        = 4
    }

    [Guid("a33a627b-5c0c-42b0-aa0c-1a8a4ed7f301")]
    [ComVisible(true)]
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

    /// <summary>
    /// The historical bar types
    /// </summary>
    [Guid("d7b973e1-b5f1-4523-95fb-8be2f47b1b19")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENBarData
    {   public DateTime[]       m_Time;
        public double[]         m_Open;
        public double[]         m_High;
        public double[]         m_Low;
        public double[]         m_Close;
        public double[]         m_Volume;
        public double[]	        m_UpVolume;
        public double[]         m_DownVolume;
        public int[]            m_Ticks;
        public int[]	        m_UpTicks;
        public int[]            m_DownTicks;
    }

    /// <summary>
    /// The historical tick types
    /// </summary>
    [Guid("a61c66dd-a928-489f-83ff-89cecbcfea6c")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENTickData
    {   public DateTime[]       m_Time;
        public double[]         m_Price;
        public int[]            m_Size;
        public int[]            m_Type;
        public double[]         m_AskPrice;
        public double[]         m_BidPrice;
    }

    [Guid("50e89ee7-6df4-4500-a876-99e050e902d6")]
    [ComVisible(true)]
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
         public Int32 m_AuthDayOfWeek;
         public Int32 m_AuthTime;
    };


    /// <summary>
    /// The contract information
    /// </summary>
    [Guid("387543fc-2571-4a3c-a20c-653f2d27e099")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode, Pack=1)]
    public struct TORLAFENContractData
    {  public TORLAFENContractType m_Type;
       [MarshalAs(UnmanagedType.BStr)]public String m_Symbol;
       [MarshalAs(UnmanagedType.BStr)]public String m_BaseSymbol;
       [MarshalAs(UnmanagedType.BStr)]public String m_Description;
       public DateTime m_ExpDate;
       [MarshalAs(UnmanagedType.BStr)]public String m_Exchange;
       public int m_PriceScale;
       public double m_TickSize;
       public double m_ContrSize;
       public float m_Strike;
       public bool m_bPut;
       [MarshalAs(UnmanagedType.I4)] public int m_ID;
    }

    [Guid("b8d9600d-df96-48e5-9940-0ed6af4ff091")]
    [ComVisible(true)]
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

    [Guid("6d55ba9e-f70b-4351-9692-a976c6ee73d5")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENDataInfo
    {   public TORLAFENHistoryType m_Type;
        [MarshalAs(UnmanagedType.BStr)] public String m_Contract;
        public DateTime m_StartRange;
        public DateTime m_EndRange;
        public bool m_bUpdatable;
        [MarshalAs(UnmanagedType.I4)] public int m_ID;
        [MarshalAs(UnmanagedType.I4)] public int m_Interv;
        public TORLAFENSubscrType m_SubscrType;
        [MarshalAs(UnmanagedType.I4)] public int m_Field;
        [MarshalAs(UnmanagedType.BStr)] public String m_Account;
    }

    [Guid("4ce629ed-307a-4a35-85cf-7aedc27f64e5")]
    [ComVisible(true)]
    public enum TORLAFENTradeType
    {   TradeType_Unknown       = 0x0,
        TradeType_ASK           = 0x800,
        TradeType_BID           = 0x1000,
        TradeType_ABOVE_ASK     = 0x2000,
        TradeType_BELOW_BID     = 0x4000,
        TradeType_BETWEEN_ASK_BID = 0x8000,
        TradeType_TREND_UP      = 0x10000,
        TradeType_TREND_DOWN    = 0x20000
    }

    [Guid("8fb23bda-2073-4188-a01c-b005d137cec8")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode,Pack=1)]
    public struct TORLAFENHistoryRequestParams
    {
        public int m_ID;
        public TORLAFENHistoryType m_Type;
        [MarshalAs(UnmanagedType.BStr)] public String m_Contract;
        public DateTime m_StartTime;
        public DateTime m_FinishTime;
    }

    [Guid("4ffed6e3-c18d-4db3-8aec-277e95950f35")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderAddParams
    {   public TORLAFENOrderTIF m_Flags;
        [MarshalAs(UnmanagedType.BStr)] public String m_Account;
        public DateTime m_Expiry;
    }

    [Guid("10ec177e-cacd-4f33-bcda-f8d0b52cf29a")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderBaseData
    {   [MarshalAs(UnmanagedType.I8)] public long m_IntOrderID;
        [MarshalAs(UnmanagedType.I8)] public long m_BrokerOrderID;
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

    [Guid("b35f8858-b26b-404d-b788-42ec78e16ee8")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderCollParams
    {   public TORLAFENOrderCollType m_CollType;
        public TORLAFENOrderParams[] m_Params;
    }

    [Guid("4ec07b1a-ca6a-45b2-b8dd-647c8e689804")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderConfirmedEvent
    {   public TORLAFENOrderBaseData m_BaseData;
        [MarshalAs(UnmanagedType.I4)] public int m_OldOrderID;
    }

    [Guid("798839bf-e885-4dd0-8f76-ac572f633f9e")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderFill
    {   public bool m_Active;
        [MarshalAs(UnmanagedType.BStr)] public String m_Comments;
        public double m_Commission;
        public double m_Price;
        public int m_Quantity;
        public DateTime m_Timestamp;
    }

    [Guid("5e11cd6f-f7f5-4906-a4b5-c70cbe64f47e")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderFilledEvent
    {   public TORLAFENOrderBaseData m_BaseData;
        public TORLAFENOrderFill m_OrderFill;
    }

    [Guid("893cfdf2-0fb7-4929-8286-7678017a9464")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderParams
    {   [MarshalAs(UnmanagedType.I8)] public long m_IntOrderID;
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

    [Guid("9fb1bfd8-05a7-4414-8fd4-cc6e66525184")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct TORLAFENOrderStateEvent
    {   public TORLAFENOrderBaseData m_BaseData;
        public TORLAFENOrderState m_OrderState;
        public TORLAFENOrderState m_OldOrderState;
        [MarshalAs(UnmanagedType.BStr)] public String m_Text;
    }

    public struct OECRTData
    {   [MarshalAs(UnmanagedType.BStr)] public String m_ContractID;
        public double m_Last;
        public int m_LastVol;
        public double m_Ask;
        public int m_AskVol;
        public double m_Bid;
        public int m_BidVol;
        public double m_Open;
        public double m_High;
        public double m_Low;
        public double m_Prev;
        public int m_TotalVol;
        public DateTime m_LastTime;
        public int m_OpenInt;
        public DateTime m_LastTimeLocal;
        public double m_Change;
        public double m_ChangePercent;
        public bool m_RTTick;
        public int m_Interval;
        public TORLAFENSubscrType m_SubscrType;
        public int m_UpVol;
        public int m_DownVol;
        public int m_UpTicks;
        public int m_DownTicks;
        [MarshalAs(UnmanagedType.BStr)] public String m_Account;
    }

    [Guid("b0aaf9c4-e4ec-45b0-ac31-7c0878dd04ef")]
    [ComVisible(true)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct OECRTDataArr
    {   [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] public String[] m_ContractID;
        public double[]         m_Last;
        public int[]            m_LastVol;
        public double[]         m_Ask;
        public int[]            m_AskVol;
        public double[]         m_Bid;
        public int[]            m_BidVol;
        public double[]         m_Open;
        public double[]         m_High;
        public double[]         m_Low;
        public double[]         m_Prev;
        public int[]            m_TotalVol;
        public DateTime[]       m_LastTime;
        public int[]            m_OpenInt;
        public DateTime[]       m_LastTimeLocal;
        public double[]         m_Change;
        public double[]         m_ChangePercent;
        public bool[]           m_RTTick;
        public int[]            m_Interval;
        public int[]            m_SubscrType;
        public int[]            m_UpVol;
        public int[]            m_DownVol;
        public int[]            m_UpTicks;
        public int[]            m_DownTicks;
        [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] public String[] m_Account;
    }

    public enum OPERATION_RESULT
    {   ORES_Failed  = 0,
        ORES_Success = 1
    }

    public enum TORLAFENBrokerStatus
    {   SCHANNEL_DISCONNECTED = 0,
        SCHANNEL_CONNECTED    = 1
    }

    // The price field of a subscription or history request (ChartRec_v1 BID_FIELD/TRADE_FIELD/ASK_FIELD).
    public enum TORLAFENField
    {   FLD_BID_PRC = 200,
        FLD_TRD_PRC = 201,
        FLD_ASK_PRC = 202
    }

    // TORLAFENAvgPositionChangedEvent.m_Flags of an account update
    [Flags]
    public enum TORLAFENAvgFlags
    {   ACCOUNT_CASH_DEF        = 0x1,
        ACCOUNT_OPEN_PL_AVG_POS = 0x2,
        ACCOUNT_OPEN_PL_MARKIN  = 0x8
    }

    // TORLAFENAvgPositionChangedEvent.m_Flags of a position update
    [Flags]
    public enum TORLAFENMarketVarBitMask
    {   MarketVarBitMask_PositionCashNetting         = 0x100,
        MarketVarBitMask_PositionIntradayNetting     = 0x200,
        MarketVarBitMask_PositionChangedOnFullUpdate = 0x400
    }

    public delegate void OnAccountListDelegate(string[] Accounts, string[] AccountNames);
    public delegate void OnAvgPositionChangedDelegate(TORLAFENAvgPositionChangedEvent AvgPositionChangedEvent);
    public delegate void OnBarsReceivedDelegate(TORLAFENDataInfo DataInfo, TORLAFENBarData BarData);
    public delegate void OnConnectFailedDelegate(string strReason);
    public delegate void OnConnectedDelegate();
    public delegate void OnContractDataDelegate(TORLAFENContractData ContractData);
    public delegate void OnContractStatusDelegate(string Contr, string FullName, bool bReady);
    public delegate void OnDOMChangedDelegate(string Contr, OECDOMRowArr DOMData);
    public delegate void OnDisconnectedDelegate(bool Unexpected);
    public delegate void OnErrorDelegate(string strMessage);
    public delegate void OnOrderConfirmedDelegate(TORLAFENOrderConfirmedEvent OrderConfirmedEvent);
    public delegate void OnOrderFilledDelegate(TORLAFENOrderFilledEvent OrderFilledEvent);
    public delegate void OnOrderStateDelegate(TORLAFENOrderStateEvent OrderStateEvent);
    public delegate void OnPriceChangedDelegate(OECRTDataArr RTData);
    public delegate void OnTicksReceivedDelegate(TORLAFENDataInfo DataInfo, TORLAFENTickData TickData);
}
