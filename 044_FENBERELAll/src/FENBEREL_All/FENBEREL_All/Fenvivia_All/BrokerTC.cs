using System.Windows.Forms;
using System.Resources;
using FENBEREL.President.Properties;

namespace Fenvivia
{
    public enum enuComponentName
    {
        MC = 0, BK = 1, DF = 2
    }
    public enum WashOrderStatus
    {
        /// <summary>
        /// 沒有訊息
        /// </summary>
        None,
        /// <summary>
        /// 正在送出刪單訊息
        /// </summary>
        CancelSending,
        /// <summary>
        /// 刪單已送出
        /// </summary>
        Canceled,
        /// <summary>
        /// 新單正在傳送
        /// </summary>
        NewOrderSending,
        /// <summary>
        /// 新單已傳送
        /// </summary>
        PreSubmitted,
        /// <summary>
        /// 已送出交易所
        /// </summary>
        Submitted,
        /// <summary>
        ///部份成交、取消剩餘單
        /// </summary>
        PartialFilled,
        /// <summary>
        /// 全部成交
        /// </summary>
        FullFilled,
        /// <summary>
        /// 交易所拒絕了此單
        /// </summary>
        Rejected,
        Triggered = CancelSending, Filled = FullFilled, ChgOrderFilled = 9
    }

}
