// The framework's enumerations, with every spelling its callers use (044, 034, 026, 046, 054); aliases share a value.
using System;

namespace Fenvivia
{
    /// <summary>Log levels. Bit 32 forwards a message to the platform as error/warning (33/34), bit 16 as a notice (16-19);
    /// the other levels are written to the log only. 026 also combines and compares them as a detail level.</summary>
    [Flags]
    public enum MessageLevel
    {
        Msg_DEBUG = 1, Debug = 1, msg_Normal = 1, mlDebug = 1,
        Detail = 2,
        Info = 4, mlInfo = 4,
        MessageComm = 8,
        Msg_Success = 16,
        Error = 33, msg_Error = 33, Msg_Error = 33, mlError = 33,
        Msg_Warning = 34, Warning = 34, mlWarning = 34,
        Critical = 64, mlCritical = 64,
        KeyMonitor = 128,
        Forced = 256,
    }

    /// <summary>Detail levels of the broker log (compared with BrokerConnection.LogDetailFlag).</summary>
    public static class LogDetailFlags
    {
        public const MessageLevel LogOrderSend = MessageLevel.Info;
    }

    /// <summary>Detail level of the plug-in log (CommonSettings.LogDetailFlag).</summary>
    public enum PluginLogDetailFlag { No_LOG = 0, No_RT_LOG = 1, No_DEEP_LOG = 2, ALL_LOG = 3 }

    /// <summary>Price type of an order.</summary>
    public enum OrderPType
    {
        Limit = 0, OPT_LIMIT = 0, LimitPrice = 0,
        Market = 1, OPT_MARKET = 1, MarketPrice = 1,
        Stop = 2, OPT_STOP = 2,
        StopLimit = 3, OPT_STOP_LIMIT = 3,
        AllLimit = 4,
        Chase = 5,
        Reverse = 6,
    }

    /// <summary>Entry/exit (new/cover/auto) kind of an order.</summary>
    public enum OrderEType
    {
        Auto = 0, OET_AUTO = 0, Default = 0,
        New = 1, OET_ENTRY = 1,
        Cover = 2, OET_EXIT = 2, Offset = 2,
        Reverse = 3,
    }

    public enum OrderSide { OS_BUY = 0, OT_Buy = 0, Buy = 0, OS_SELL = 1, OT_Sell = 1, Sell = 1 }

    public enum BrokerConnectionState
    {
        Initializing, Connecting, LoginSuccessful, LoginError, Connected, eConnected, ConnectionLost, eConnectionLost,
        WaitingForReconnect, Reconnecting, Disconnecting, Disconnected,
    }

    public enum BrokerCancelState { Canceling, Canceled, NotFound, Finished, Rejected }

    public enum BrokerResultType { Requested, Cancel, ErrorResult, Result }

    /// <summary>Result codes of a broker request (0 = ok).</summary>
    public enum BrokerResultCode : long
    {
        Okay = 0,
        IssuerReject = 0xff000001,
        SendFail = 0xff000002,
        UnknownBroker = 0xff000003,
    }

    public enum BrokerSymbolKind { Unknown = 0, Stock, Future, Option, Call, Put, Spot, Index, CallOption = Call, PutOption = Put }

    public enum CreateBrokerOrderResult { Okay, InvalidAccMarket, NotSupportComplexSymbol, NoOrderCreater, InvalidSymbol }

    public enum InventoryRollOverMethod { Abandon, MoveByMarket, MoveToNew, MoveByCust, MoveByCustDeal }

    public enum MatchRptType { OrderMatch, Summary }

    public enum InventoryKind { Normal, OutsideOrder }

    [Flags]
    public enum AccMarket { None = 0, TwStk = 1, TwFut = 2, FrFut = 4 }

    [Flags]
    public enum SymbolMarketFlags { None = 0, High = 1, Low = 2, Middle = 4 }

    [Flags]
    public enum APOrderType { OT_NORMAL = 0, OT_ENTRY = 1, OT_EXIT = 2, OT_NORMAL_ALGO = 4, OT_DRIVEN = 8 }

    public enum APOrderStatus { NEW, SENDING, WORKING, PARTIALLY_FILLED, FILLED, CANCELED, REJECTED, ERROR_MODIFIED_BUT_NORMALLY_FILLED }
}
