/*
 * Defines a COM interface that clients reach late-bound through IDispatch, with a login dialog
 * that hands back a username and password through out parameters, and a month query.
 */
namespace BelnoNo.Concord
{
    using System;
    using System.Security.Principal;
    using System.Windows.Forms;
    using System.IO.Compression;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Security;
    using System.Security.Cryptography;
    using Fenvivia;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;


    /// <summary>
    /// Clients bind by this Guid and by the DispId numbers, so changing either breaks existing
    /// callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("A639CDBB-CC98-4826-8FBA-B52D70001EFB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBelnoNo
    {
        /// <summary>
        /// 登入方法
        /// </summary>
        /// <param name="MCusername"></param>
        /// <param name="MCpassword"></param>
        /// <returns></returns>
        [DispId(1)]
        Boolean ShowLoginDialog(out String MCusername, out string MCpassword);

        [DispId(2)]
        int getmonth();
    }
}
