/*
 * Declares callback signatures for quotation updates and connection progress messages, plus
 * enumerations naming value types and the stages of connecting, logging on, logging out and pipe
 * links.
 */
using FENBEREL.President.Properties;
using System.Windows.Forms;
using System.Runtime.Remoting;
using SvcGuide;
using MdcCSApi;

namespace FENBEREL
{
    public delegate void ArkOnChange(Mdcs_Quotation Quotation);
    public delegate void ConnectionGuideMessage(GuideState state, string Msg);
    public enum GvType
    {
        Gv_bool,
        Gv_int,
        Gv_float,
        Gv_double,
        Gv_string
    }

    /// <summary>
    /// Members take implicit values counting up from zero, so inserting or reordering entries
    /// shifts the number any stored or compared state carries.
    /// </summary>
    public enum GuideState
    {
        None,               // 無任何訊息
        Connecting,         // 正在進行連線
        ConnectSuccess,     // 連線成功 (可是有登入稽核)
        Connected,          // 連線登入都完成了
        ConnectFail,
        Logoning,           // 正在稽核
        LogonSuccess,
        LogonFail,
        Logouting,
        LogoutSuccess,
        LogoutFail,
        ConnectComplete,
        Disconnecting,
        Disconnected,
        ServerCutline,
        ConnectBroken,
        QuotationCreate,
        QutationaReady,
        BeginPipeConnect,
        PipeConnectFail,
        PipeConnectOK,
        PipeDisconnect,
        KickOut
    }
}
