namespace FENBEREL
{
    //////////////////////////////////////////////////////////////////////

    public delegate void ConnectionGuideMessage(GuideState state, string Msg);

    //////////////////////////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// 連線程序狀態
    /// </summary>
    public enum GuideState: int
    {
        /// <summary>
        /// 無狀態
        /// </summary>
        None = 0
        ,
        /// <summary>
        /// 連線中
        /// </summary>
        Connecting = 1
        ,
        /// <summary>
        /// 連線成功
        /// </summary>
        ConnectSuccess = 2
        ,
        /// <summary>
        /// 已經連線，同等於ConnSuccess
        /// </summary>
        Connected = 3
        ,
        /// <summary>
        /// 連線失敗
        /// </summary>
        ConnectFail = 4
        ,
        /// <summary>
        /// 登入中
        /// </summary>
        Logoning = 5
        ,
        /// <summary>
        /// 登入成功
        /// </summary>
        LogonSuccess = 6
        ,
        /// <summary>
        /// 登入失敗
        /// </summary>
        LogonFail = 7
        ,
        /// <summary>
        /// 登出中
        /// </summary>
        Logouting = 8
        ,
        /// <summary>
        /// 登出成功
        /// </summary>
        LogoutSuccess = 9
        ,
        /// <summary>
        /// 登出失敗
        /// </summary>
        LogoutFail = 10
        ,
        /// <summary>
        /// 連線完成
        /// </summary>
        ConnectComplete = 11
        ,
        /// <summary>
        /// 解除連線中
        /// </summary>
        Disconnecting = 12
        ,
        /// <summary>
        /// 連線已解除
        /// </summary>
        Disconnected = 13
        ,
        /// <summary>
        /// 連線中斷
        /// </summary>
        ServerCutline = 14
        ,
        /// <summary>
        /// 由於某種因素，連線不中斷，但是無法交易
        /// </summary>
        ConnectBroken = 15
        ,
        /// <summary>
        /// 報價物件已創建
        /// </summary>
        QuotationCreate = 16
        ,
        /// <summary>
        /// 報價物件已獲得初始化的報價
        /// </summary>
        QutationaReady = 17
        ,
        /// <summary>
        /// 開始建立Pipe連線
        /// </summary>
        BeginPipeConnect = 18
        ,
        /// <summary>
        /// PIPE連線失敗
        /// </summary>
        PipeConnectFail = 19
        ,
        /// <summary>
        /// Pipe連線成功
        /// </summary>
        PipeConnectOK = 20
        ,
        /// <summary>
        /// Pipe連線中斷
        /// </summary>
        PipeDisconnect = 21
        ,
        /// <summary>
        /// 被強制登出
        /// </summary>
        KickOut = 22
    }
}

namespace Fenvivia
{

    //////////////////////////////////////////////////////////////////

    /// <summary>
    /// 委託單狀態
    /// </summary>
    public enum WashOrderStatus : int
    {
        /// <summary>
        /// 預設狀態
        /// </summary>
        None = 0
        ,
        /// <summary>
        /// 已發送刪單
        /// </summary>
        CancelSending = 1
        ,
        /// <summary>
        /// 已刪除
        /// </summary>
        Canceled = 2
        ,
        /// <summary>
        /// 已發送新單
        /// </summary>
        NewOrderSending = 3
        ,
        /// <summary>
        /// 已發單
        /// </summary>
        PreSubmitted = 4
        ,
        /// <summary>
        /// 已經下單
        /// </summary>
        Submitted = 5
        ,
        /// <summary>
        /// 部分成交
        /// </summary>
        PartialFilled = 6
        ,
        /// <summary>
        /// 全部成交
        /// </summary>
        FullFilled = 7
        ,
        /// <summary>
        /// 被拒單
        /// </summary>
        Rejected = 8
        ,
        Triggered = CancelSending, Filled = FullFilled, ChgOrderFilled = 9
    }
    //////////////////////////////////////////////////////////////////

    /// <summary>
    /// 元件名稱
    /// </summary>
    public enum enuComponentName : int
    {
        /// <summary>
        /// FENBEREL 主程式
        /// </summary>
        MC,
        /// <summary>
        /// 驗證程式
        /// </summary>
        BK,
        /// <summary>
        /// 報價程式
        /// </summary>
        DF
    }

    //////////////////////////////////////////////////////////////////

    public struct SYSTEMTIME
    {
        /// <summary>
        /// 年份
        /// </summary>
        public ushort wYear;
        /// <summary>
        /// 月份
        /// </summary>
        public ushort wMonth;
        /// <summary>
        /// 星期
        /// </summary>
        public ushort wWeek;
        /// <summary>
        /// 日期
        /// </summary>
        public ushort wDay;
        /// <summary>
        /// 小時
        /// </summary>
        public ushort wHour;
        /// <summary>
        /// 分鐘
        /// </summary>
        public ushort wMin;
        /// <summary>
        /// 秒數
        /// </summary>
        public ushort wSec;
        /// <summary>
        /// 微秒數
        /// </summary>
        public ushort wMiSec;
    }
}
