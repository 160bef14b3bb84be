using System;
using System.Linq;
using System.Windows.Forms;
using Fenvivia;
using Xunit;

namespace FENBEREL.President.Tests
{
    public class LoginDialogTests
    {
        [Fact]
        public void LoginOpenerShowsTheLoginDialog()
        {
            using (var server = new LicenceServer.LicenceServer())
            {
                Environment.SetEnvironmentVariable(LicenceUrl.SETTING, server.BaseUrl);
                BrokerLoginDlg shown = null;
                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    shown = Application.OpenForms.OfType<BrokerLoginDlg>().FirstOrDefault(f => f.Visible);
                    if (shown != null) { timer.Stop(); shown.Close(); }
                };
                timer.Start();
                try
                {
                    string name, pwd;
                    Assert.False(new BelnoNo.PreSident.BelnoNo().ShowLoginDialog(out name, out pwd));
                }
                finally { timer.Dispose(); Environment.SetEnvironmentVariable(LicenceUrl.SETTING, null); }
                Assert.NotNull(shown);
            }
        }
    }
}
