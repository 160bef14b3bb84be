/*
 * Exposes a COM-visible class under a fixed GUID and ProgID. Its login method shows the broker
 * login dialog after showing a 1×1 top-most helper form, and returns the dialog's result and
 * credentials unchanged; another method returns the current month.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Windows.Forms;
using Fenvivia;
using System.Drawing;

namespace BelnoNo.PreSident
{
    [Guid("8FA424EC-E254-4865-ACA2-733306A5F8D1"), ProgId("BelnoNo.President64.12"), ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class BelnoNo : IBelnoNo
    {
        public BelnoNo()
        {
           
        }
        #region IBelnoNo 成員
        public bool ShowLoginDialog(out string MCusername, out string MCpassword)
        {
            Form parent = new Form();//參考播放器解法
            //解決opener第一次開啟登入畫面位置偏移問題
            parent.Size = new Size(1, 1);
            parent.StartPosition = FormStartPosition.Manual;
            Rectangle rctWorkingArea = SystemInformation.VirtualScreen;//解除工作列影響 不用SCREEN
            // X is taken from the virtual screen's Bottom and Y from its Right, each plus 10
            // pixels.
            parent.Location = new Point(rctWorkingArea.Bottom + 10, rctWorkingArea.Right + 10);
            parent.Show();
            parent.Focus();
            parent.BringToFront();
            parent.ShowInTaskbar = false;
            parent.TopMost = true;
            BrokerLoginDlg fFrm = new BrokerLoginDlg();
            // The out values and result come straight from the dialog; both forms are disposed
            // after it returns.
            bool bLogOn = fFrm.ShowLoginDialog(out MCusername, out MCpassword);
            fFrm.Dispose();
            parent.Dispose();
            return bLogOn;
        }

        #endregion

        #region IBelnoNo 成員
        /// <summary>
        /// 取得電腦月份，後續用來找版本所對應的deploy folder
        /// </summary>
        /// <returns></returns>
        public int getmonth()
        {           
            // Returns 1 to 12 from the local date.
            return DateTime.Today.Month;
        }

        #endregion
    }
}
